/*
 * Bridges game code and MMVVEngineManager for voice and camera chat. It turns the ConnectionType
 * enum into the string keys the manager uses, then forwards connect, disconnect, transmission,
 * microphone, mute and volume calls to it. Start creates the manager only when voice chat is
 * enabled, and most methods check that field for null, so they return defaults when voice chat is
 * off. While logged in, each frame runs queued delayed connects and, once a second, refreshes
 * other avatars' locations. It then syncs every engine's participants, positions and arrival
 * flags, and ends with the speaking detector and the muted-microphone warning.
 */
using System.Collections;
using System.Collections.Generic;
using Delta;
using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.VtClient;
using cyvevik;
using static Mrs3;
using Delta.Webview;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Core.Utility
{
	/// <summary>
	/// Start calls DontDestroyOnLoad on this singleton, so one instance and its engine manager
	/// persist across scene loads.
	/// </summary>
	public class MMVVServiceManager : SingletonMonoBehaviour<MMVVServiceManager>
	{
		/// <summary>
		/// The type of connection.
		/// </summary>
		public enum ConnectionType
		{
			/// <summary>
			/// Value 0. ParseConnectionType and GetConnectionTypeOfTransmitting return it whenever
			/// no name matches or nothing is transmitting.
			/// </summary>
			None,
			/// <summary>
			/// その他人（エリア）との会話に使用
			/// チャンネルを跨ぐ会話には使用できない
			/// 後方集音あり
			/// </summary>
			Normal,
			/// <summary>
			/// Echo test に使用
			/// 後方集音なし
			/// </summary>
			Echo,
			/// <summary>
			/// 拡声(ワールド)に使用
			/// </summary>
			LoudspeakerWorld,
			/// <summary>
			/// 拡声(エリア)に使用
			/// </summary>
			LoudspeakerArea,
			/// <summary>
			/// プライベートワールド通信に使用
			/// 送信・受信ともプライベートワールド内でのみ送受信可能となる
			/// 後方集音あり
			/// </summary>
			PrivateWorld,
			/// <summary>
			/// プライベートエリア通信に使用
			/// 送信・受信ともプライベートエリア内でのみ送受信可能となる
			/// 後方集音あり
			/// </summary>
			PrivateArea,
			/// <summary>
			/// Echo test(画像) に使用
			/// </summary>
			ImageDistributionEcho,
			/// <summary>
			/// Web カメラ画像配信（ダミー会話）に使用
			/// </summary>
			ImageDistribution,
			/// <summary>
			/// Web カメラ画像配信（チャット専用ダミー会話）に使用
			/// </summary>
			WebCameraForChat,
			/// <summary>
			/// Web カメラ画像配信（シェア・コンテンツ専用ダミー会話）に使用
			/// </summary>
			WebCameraForShare,
			/// <summary>
			/// ミックス用サーバに接続する場合に使用
			/// </summary>
			ServerMix,
		}

		/// <summary>
		/// Indexed by the enum's integer value, so this array must list names in exactly the
		/// ConnectionType order. GetConnectionTypeString reads it by (int)type, and
		/// ParseConnectionType returns the matching position cast back to the enum. A new enum
		/// member without a matching entry here breaks both directions.
		/// </summary>
		private static string[] connectionTypeString = new string[]
		{
			"None",
			"Normal",
			"Echo",
			"LoudspeakerWorld",
			"LoudspeakerArea",
			"PrivateWorld",
			"PrivateArea",
			"ImageDistributionEcho",
			"ImageDistribution",
			"WebCameraForChat",
			"WebCameraForShare",
			"ServerMix"
		};

		/// <summary>
		/// MMVVAudio を設定する ID
		/// </summary>
		public enum MMVVAudioControllerId
		{
			/// <summary>
			/// 拡声器 AudioMixerController 用
			/// </summary>
			Loudspeaker,
			/// <summary>
			/// 通信用 AudioMixerController 用
			/// </summary>
			Transmission,
			/// <summary>
			/// サーバーミックス用 AudioMixerController 用
			/// </summary>
			ServerMix,
		}

		/// <summary>
		/// Raised from Update when an engine's members list holds an appUserId not yet in its
		/// participants list. This only happens for the PrivateWorld, ImageDistribution,
		/// WebCameraForChat and WebCameraForShare connections.
		/// </summary>
		public delegate void ParticipantAddedEventHandler(string roomId, RoomMember roomMember);
		public event ParticipantAddedEventHandler OnParticipantAddedEvent;

		/// <summary>
		/// Raised from Update, for the same connection types, when a recorded participant no longer
		/// appears in the engine's members list.
		/// </summary>
		public delegate void ParticipantRemovedEventHandler(string roomId, string appUserId);
		public event ParticipantRemovedEventHandler OnParticipantRemovedEvent;

		/// <summary>
		/// Fallback server table for every connection type except Normal when SetServerInfos has
		/// registered nothing. It is one row with an MRU and a TCP entry on port 3478.
		/// </summary>
		private readonly ServerInfo[,] serverInfos1_ = new ServerInfo[,]
		{
			{
				new ServerInfo(
					"null"
					, 3478
					, Mrs3.MrsConnectionType.MRU
				)
				,
				new ServerInfo(
					"null"
					, 3478
					, Mrs3.MrsConnectionType.TCP
				)
			}
		};

		/// <summary>
		/// Fallback server table used only for Normal. It has two rows, on ports 3479 and 3480, and
		/// each row has an MRU and a TCP entry.
		/// </summary>
		private readonly ServerInfo[,] serverInfos2_ = new ServerInfo[,]
		{
			{
				new ServerInfo(
					"null"
					, 3479
					, Mrs3.MrsConnectionType.MRU
				)
				,
				new ServerInfo(
					"null"
					, 3479
					, Mrs3.MrsConnectionType.TCP
				)
			}
			,
			{
				new ServerInfo(
					"null"
					, 3480
					, Mrs3.MrsConnectionType.MRU
				)
				,
				new ServerInfo(
					"null"
					, 3480
					, Mrs3.MrsConnectionType.TCP
				)
			}
		};

		/// <summary>
		/// 開発用サーバ
		/// </summary>
		private const string ServerIp_Dev = "203.0.113.10";

		/// <summary>
		/// 本番用サーバ
		/// </summary>
		private const string ServerIp_Product = "voice-relay.example";

		/// <summary>
		/// Keyed by ConnectionType.ToString(); an entry here overrides the built-in tables. Logout,
		/// ResetParam and DisconnectForMoveBetweenAreas all clear it, so any registration must be
		/// made again after those calls and before connecting.
		/// </summary>
		private Dictionary<string, ServerInfo[,]> serverInfoDic_ = new Dictionary<string, ServerInfo[,]>();

		/// <summary>
		/// アプリケーション終了かどうか
		/// </summary>
		private bool applicationQuitted_   = false;

		/// <summary>
		/// Stays null unless voice chat was enabled when Start ran. The null checks throughout this
		/// class depend on that.
		/// </summary>
		private MMVVEngineManager mmvvEngineManager_ = null;
		/// <summary>
		/// Update enables microphone polling only while this stacker reports zero entries.
		/// </summary>
		public Delta.Device.KeyStacker InputVolumeAdjustmentStacker => InputVolumeAdjustmentStacker_;

		/// <summary>
		/// Serialized array indexed by MMVVAudioControllerId: slot 0 is Loudspeaker, 1 is
		/// Transmission, 2 is ServerMix. ResetParam relies on these positions when it assigns
		/// connection types to each controller.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(MMVVAudioControllerId))]
		private MMVVAudioController[] mmvvAudioControllers = null;
		/// <summary>
		/// Interval in seconds between location refreshes and avatar position samples in Update.
		/// </summary>
		private const float UpdateTimeSec = 1.0f;

		/// <summary>
		/// Created only in Start and only when voice chat is enabled. ResetParam and ConnectAsync
		/// read distances and audio settings from it.
		/// </summary>
		private MMVVAudioParam mmvvAudioParam_ = null;
		public MMVVAudioParam mmvvAudioParam
		{
			get
			{
				return mmvvAudioParam_;
			}
		}

		/// <summary>
		/// Last sampled position of the own avatar. Update compares against it once a second to
		/// decide whether a new 3D position must be sent. Resetting it to Vector3.zero makes the
		/// next sample count as a change unless the avatar stands at the origin.
		/// </summary>
		private Vector3 prevAvatarPosition_ = Vector3.zero;
		/// <summary>
		/// Dirty flag for sending the own 3D position. It starts true so the first logged-in frame
		/// sends a position, is set again when the avatar moves or state is reset, and is cleared
		/// at the end of every Update.
		/// </summary>
		private bool isUpdate3DPosition_ = true;
		private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);

		#region 発言チェック用

		/// <summary>
		/// Speaking detector state: 0 is idle, 1 is candidate speech, 2 is speaking.
		/// </summary>
		private int speakPhase_ = 0;
		/// <summary>
		/// In phase 1 this holds the 0.25 s gap allowed between loud frames; in phase 2 it holds
		/// the 2 s hang time before speaking ends.
		/// </summary>
		private float speakTimer1_ = 0.0f;
		/// <summary>
		/// Counts down the 0.5 s of uninterrupted loud input that phase 1 needs before switching to
		/// speaking.
		/// </summary>
		private float speakTimer2_ = 0.0f;
		/// <summary>
		/// Grows by the frame time every check and is set to zero whenever input crosses the
		/// threshold in phase 0 or 1.
		/// </summary>
		private float speakElapsedTimeSec_ = 0.0f;
		/// <summary>
		/// Result of the speaking detector, returned by IsSpeaking and reset by ResetParam.
		/// </summary>
		private bool isSpeaking_ = false;

		#endregion 発言チェック用

		#region 発声警告

		/// <summary>
		/// Set once the muted-microphone toast has been shown. It stops further checks until
		/// ResetParam runs or the microphone is muted again through SetMicIsMute(true).
		/// </summary>
		private bool isVocalizationOnce = false;                          // 発声チェック警告が表示されたかどうか
		private const float VocalizationCheckDurationTime = 2.0f;         // 発声チェック時間
		/// <summary>
		/// Seconds of detected microphone input accumulated while the microphone is muted or its
		/// sensitivity is zero.
		/// </summary>
		private float vocalizationCheckDurationTimer_ = 0.0f;
		/// <summary>
		/// Refilled to 4 on each frame that has input, so a warning needs more than four silent
		/// frames in a row before the accumulated time is discarded.
		/// </summary>
		private int vocalizationCheckDurationTimerResetSkipCounter_ = 0;  // 無音から音がマイクによって拾われた瞬間にタイマーをゼロにしてしまうと実際は喋りだしてから数フレームで警告文言が出力されてしまうので連続で無音になったことが数回連続したときに条件を満たしときはスキップするようにする。
		/// <summary>
		/// Toast id returned by ToastMessageManager.Show. SetMicIsMute(false) uses it to clear the
		/// warning, and 0 means nothing is recorded.
		/// </summary>
		private long vocalizationCheckShowId_ = 0;
		private const float VocalizationCheckMessageDisplayTime = 5.0f;   // メッセージの表示時間

		#endregion 発声警告

		/// <summary>
		/// Unity が起動している端末から入力された音声の音量判定スタック
		/// </summary>
		private Device.KeyStacker InputVolumeAdjustmentStacker_ = new Device.KeyStacker();

		/// <summary>
		/// Converts a type to its engine key by array index. For example, PrivateArea (6) gives
		/// "PrivateArea", while an out-of-range cast such as (ConnectionType)12 gives an empty
		/// string. None gives the string "None", not null.
		/// </summary>
		public string GetConnectionTypeString(ConnectionType type)
		{
			// 範囲外なら空文字
			if (type < ConnectionType.None || (int)ConnectionType.ServerMix < (int)type)
			{
				return "";
			}

			// 範囲外でないならそのまま型番号で文字列を選択して返す
			return connectionTypeString[(int)type];
		}

		/// <summary>
		/// Linear search by exact, case-sensitive comparison. The match index is cast back to the
		/// enum, so "PrivateArea" returns index 6. Null, unknown or differently cased names return
		/// None, which cannot be told apart from a real "None" key.
		/// </summary>
		public ConnectionType ParseConnectionType(string typeName)
		{
			int typeCount = 0;
			foreach (string str in connectionTypeString)
			{
				if (str == typeName)
				{
					return (ConnectionType)typeCount;
				}
				typeCount++;
			}
			return ConnectionType.None;
		}

		/// <summary>
		/// Reached from Logout, ResetParam and DisconnectForMoveBetweenAreas. Afterwards
		/// GetServerInfos falls back to the built-in tables.
		/// </summary>
		private void ClearServerInfos()
		{
			if (null != serverInfoDic_)
			{
				serverInfoDic_.Clear();
			}
		}

		/// <summary>
		/// Replaces any earlier table for the same type. ConnectAsync reads the table when its
		/// coroutine runs, so registration must happen before Connect or before a DelayConnect
		/// timer expires.
		/// </summary>
		public void SetServerInfos(ConnectionType connectionType, ServerInfo[,] serverInfos)
		{
			if (null != serverInfoDic_)
			{
				string key = connectionType.ToString();
				if (serverInfoDic_.ContainsKey(key))
				{
					serverInfoDic_.Remove(key);
				}
				serverInfoDic_.Add(key, serverInfos);
			}
		}

		/// <summary>
		/// Resolution order: a table registered with SetServerInfos first, then serverInfos2_ for
		/// Normal, then serverInfos1_ for every other type. The result is never null, because the
		/// fallback fields are readonly and set at construction.
		/// </summary>
		private ServerInfo[,] GetServerInfos(ConnectionType connectionType)
		{
			if (null != serverInfoDic_)
			{
				string key = connectionType.ToString();
				if (serverInfoDic_.ContainsKey(key))
				{
					return serverInfoDic_[key];
				}
			}
			if (connectionType == ConnectionType.Normal)
			{
				return serverInfos2_;
			}
			return serverInfos1_;
		}

		/// <summary>
		/// Returns null when the serialized array is unset or shorter than the id's index, so
		/// callers must expect null.
		/// </summary>
		private MMVVAudioController GetMMVVAudioController(MMVVAudioControllerId id)
		{
			if(mmvvAudioControllers != null)
			{
				int index = (int)id;
				if (0 <= index && index < mmvvAudioControllers.Length)
				{
					return mmvvAudioControllers[index];
				}
			}
			return null;
		}

		/// <summary>
		/// The server is chosen from WebRequestManager.URLtype: Release uses the production
		/// constant, and any other value uses the development one. When voice chat is disabled
		/// nothing is created, but DontDestroyOnLoad still runs.
		/// </summary>
		private void Start()
		{
			if (AppConfig.VoiceChatEnabled)
			{
				string serverIp = (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release)
					? ServerIp_Product
					: ServerIp_Dev;
				mmvvEngineManager_ = MMVVEngineManager.Instance;
				mmvvEngineManager_.Initialize(serverIp);
				mmvvEngineManager_.OnTransmissionChangedEvent += OnTransmissionChanged;

				mmvvAudioParam_ = new MMVVAudioParam();
				if (mmvvAudioControllers != null)
				{
					foreach (MMVVAudioController audioController in mmvvAudioControllers)
					{
						if (audioController != null)
						{
							audioController.Initialize();
						}
					}
				}
				// One ratio slot per ConnectionType member, currently 12, so indexing with
				// (int)type stays in range. ResetOutputVolumeRatioForEachConnection then fills
				// every slot with 1.0.
				outputVolumeRatios_ = new float[System.Enum.GetNames(typeof(ConnectionType)).Length];
				ResetOutputVolumeRatioForEachConnection();
			}
			DontDestroyOnLoad(this);
		}

		/// <summary>
		/// Logout runs first, while the engine manager still exists. Only then is the transmission
		/// handler detached and the manager destroyed.
		/// </summary>
		private void OnDestroy()
		{
			if (mmvvEngineManager_ != null)
			{
				Logout();
				mmvvEngineManager_.OnTransmissionChangedEvent -= OnTransmissionChanged;
				mmvvEngineManager_.Destroy();
			}
		}

		/// <summary>
		/// Frame-rate work on the game side. FixedUpdate separately drives the engine manager's own
		/// update.
		/// </summary>
		private void Update()
		{
			if (mmvvEngineManager_ == null || mmvvEngineManager_.loginState != MMVVEngineManager.LoginState.LoggedIn)
			{
				return;
			}
			// Delayed connects count down only while logged in, so their timers pause during
			// logout.
			UpdateDelayConnectInfo();

			bool isUpdate3DPosition = false;
			bool isUpdateLocationInfos = false;
			// Once per UpdateTimeSec this sets both the local arrival flag and the location
			// refresh flag, then samples the own avatar's position.
			if (updateTimeMeasurer_.HasPassed(UpdateTimeSec))
			{
				updateTimeMeasurer_.Reset();
				isUpdate3DPosition = true;
				isUpdateLocationInfos = true;
				if (NetworkPlayerManager.HasInstance)
				{
					MunObjSync selfAvatar = NetworkPlayerManager.Instance.SelfAvatar;
					if (selfAvatar != null && selfAvatar.transform != null)
					{
						// Only an actual change in position sets the persistent dirty flag. A
						// standing avatar therefore does not resend its position to the engines.
						if (prevAvatarPosition_ != selfAvatar.transform.position)
						{
							prevAvatarPosition_ = selfAvatar.transform.position;
							isUpdate3DPosition_ = true;
						}
					}
				}
			}

			Dictionary<uint, MMVVEngine.LocationInfo> dicLocationInfo = null;
			if (isUpdateLocationInfos)
			{
				// Pushes all other avatars' locations to every engine and keeps the dictionary for
				// the distance checks below. On other frames it stays null.
				dicLocationInfo = UpdateLocationInfos();
			}

			// Microphone polling starts each frame from the stacker state. Later steps in this
			// method can force it back on.
			if (InputVolumeAdjustmentStacker_.IsZero())
			{
				mmvvEngineManager_.pollMicEnabled = true;
			}
			else
			{
				mmvvEngineManager_.pollMicEnabled = false;
			}

			// マイク AudioMixerController の処理(発言者状態などの参照状態が変わる処理を行う)
			ConnectionType transmittingType = GetConnectionTypeOfTransmitting();

			// 拡声の場合は transmission 中でも Peek してタイプ確認
			if (transmittingType == ConnectionType.LoudspeakerWorld ||
				transmittingType == ConnectionType.LoudspeakerArea)
			{
				// While a loudspeaker holds the transmission, the top of the transmission stack
				// decides which type counts as transmitting for arrival bookkeeping. Polling stays
				// on so the speaking detector keeps receiving input.
				transmittingType = PeekStackTransmittingConnectionType();
				// 発言者状態を更新するために
				mmvvEngineManager_.pollMicEnabled = true;
			}

			// Engine keys are the ConnectionType strings and are parsed back to the enum. An
			// unrecognised key becomes None, which skips every typed branch below but still
			// receives listener updates.
			foreach (KeyValuePair<string, MMVVEngine> engineKVP in mmvvEngineManager_.mmvvEngines)
			{
				MMVVEngine mmvv = engineKVP.Value;
				if (mmvv == null)
				{
					continue;
				}
				ConnectionType connectionType = ParseConnectionType(engineKVP.Key);

				// Echo engines force microphone polling and skip participant, position, listener
				// and arrival work entirely.
				if (connectionType == ConnectionType.Echo)
				{
					mmvvEngineManager_.pollMicEnabled = true;
					continue;
				}

				// Two-pass diff between members and participants. For example, with members {A,B}
				// and participants {A,C}, the first pass adds B and raises Added(B). The second
				// pass removes C and raises Removed(C).
				if (connectionType == ConnectionType.PrivateWorld
					|| connectionType == ConnectionType.ImageDistribution
					|| connectionType == ConnectionType.WebCameraForChat
					|| connectionType == ConnectionType.WebCameraForShare)
				{
					// 通信パーティーの更新（追加分）
					foreach (RoomMember roomMember in mmvv.members)
					{
						if (!mmvv.participants.Contains(roomMember.appUserId))
						{
							mmvv.participants.Add(roomMember.appUserId);
							OnParticipantAddedEvent?.Invoke(mmvv.appRoomId, roomMember);
						}
					}
					// 通信パーティーの更新（削除分）
					for (int i = mmvv.participants.Count - 1; i >= 0; i--)
					{
						string participant = mmvv.participants[i];
						// Membership is matched by appUserId. Find returns null when no current
						// member carries that id.
						if (null == mmvv.members.Find(x => participant == x.appUserId))
						{
							mmvv.participants.RemoveAt(i);
							OnParticipantRemovedEvent?.Invoke(mmvv.appRoomId, participant);
						}
					}
				}

				// ３Ｄ音設定を更新
				if (connectionType == ConnectionType.Normal
					|| connectionType == ConnectionType.PrivateWorld
					|| connectionType == ConnectionType.PrivateArea
					|| connectionType == ConnectionType.ServerMix)
				{
					if(isUpdate3DPosition_ == true)
					{
						Update3DPosition(mmvv);							
					}
				}

				// The listener position and direction are sent every frame to every engine except
				// Echo.
				UpdateListenerPosition(mmvv);

				// Arrival bookkeeping runs only on the once-per-second tick frames, when the
				// location dictionary has been filled.
				if (isUpdate3DPosition)
				{
					// Only runs when Normal is the transmitting type. A member has arrived when
					// its distance is strictly below the engine's audibleDistance: with
					// audibleDistance 20, a distance of 19.5 arrives and exactly 20 does not.
					if (connectionType == transmittingType
						&& connectionType == ConnectionType.Normal
						)
					{
						OtherAvatarManager otherAvatarManager = OtherAvatarManager.Instance;
						foreach (RoomMember roomMember in mmvv.members)
						{
							// Dictionary keys are (uint)CharacterID.GetHashCode() values from
							// UpdateLocationInfos. A member only matches if its appUserIntId holds
							// that same value; a member with no entry is marked not arrived.
							if (dicLocationInfo != null && dicLocationInfo.ContainsKey(roomMember.appUserIntId))
							{
								MMVVEngine.LocationInfo locationInfo = dicLocationInfo[roomMember.appUserIntId];
								float distance = locationInfo.distance;
								bool prevHasArrived = roomMember.hasArrived;
								roomMember.hasArrived = (distance < mmvv.audibleDistance) ? true : false;
								// arrivalTime is stamped only on the false-to-true transition, so
								// a member who stays in range keeps the first timestamp.
								if (prevHasArrived == false && roomMember.hasArrived == true)
								{
									// 状態遷移 OFF → ON 時に Arrival Time 更新
									roomMember.arrivalTime = GameTimeManager.Instance.GetGameUnixTime();
								}
							}
							else
							{
								roomMember.hasArrived = false;
							}
						}
					}

					// プライベート通信では全員を到達済みとする
					if (connectionType == ConnectionType.PrivateWorld ||
						connectionType == ConnectionType.PrivateArea)
					{
						foreach (RoomMember roomMember in mmvv.members)
						{
							if (roomMember.hasArrived == false)
							{
								// 状態遷移 OFF → ON 時に Arrival Time 更新
								roomMember.arrivalTime = GameTimeManager.Instance.GetGameUnixTime();
							}
							roomMember.hasArrived = true;
						}
					}
				}
			}

			// 発言チェック
			UpdateSpeakingCheck();

			// 発声チェック
			UpdateVocalizationCheck();

			// Cleared after all engines were processed, so one avatar movement sends the position
			// once to every positional engine.
			isUpdate3DPosition_ = false;
		}

		/// <summary>
		/// Advances the engine manager on the fixed timestep, only while logged in.
		/// </summary>
		private void FixedUpdate()
		{
			if (mmvvEngineManager_ != null && mmvvEngineManager_.loginState == MMVVEngineManager.LoginState.LoggedIn)
			{
				mmvvEngineManager_.Update();
			}
		}

		/// <summary>
		/// Repeats the server choice made in Start after the URL type changes. It only sets the
		/// manager's serverIp and does not touch existing connections here.
		/// </summary>
		public void UpdateServerIp()
		{
			if (mmvvEngineManager_ != null)
			{
				string serverIp = (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release)
									? ServerIp_Product
									: ServerIp_Dev;
				mmvvEngineManager_.serverIp = serverIp;
			}
		}

		/// <summary>
		/// 発言チェック
		/// </summary>
		private void UpdateSpeakingCheck()
		{
			if (mmvvEngineManager_ == null)
			{
				return;
			}

			// 発言判定の入力閾値
			const float inputThreshold = 0.04f;
			// 発言状態の判定待機時間（秒）
			const float duration1 = 0.250f;
			// 発言状態が続いたときに「発言中」とするまでの時間（秒）
			const float duration2 = 0.500f;
			// 最後の発言からこの時間が経過するまで「発言中」
			const float durationEnd = 2.0f;

			// Engine manager energy with input threshold off, volume control off and the
			// send-disabled flag on. It is forced to zero when the transmitting engine's mic level
			// multiplier is zero, so a muted level never counts as speech.
			float input = mmvvEngineManager_.AudioEnergySelf(false, false, true);
			ConnectionType transmitting = GetConnectionTypeOfTransmitting();
			MMVVEngine audioEnergySelfMMVV = GetMMVVEngine(transmitting);
			if (audioEnergySelfMMVV != null && audioEnergySelfMMVV.micLevelMultiplier == 0.0f)
			{
				input = 0.0f;
			}

			speakElapsedTimeSec_ += Time.deltaTime;

			// Phase 0 waits for input above 0.04, then enters phase 1 with 0.25 s and 0.5 s
			// timers. In phase 1, each loud frame refills the 0.25 s gap timer, and a gap longer
			// than that returns to idle.
			if (speakPhase_ == 0)
			{
				if (input > inputThreshold)
				{
					speakElapsedTimeSec_ = 0.0f;
					speakTimer1_ = duration1;
					speakTimer2_ = duration2;
					speakPhase_ = 1;
				}
			}
			else if (speakPhase_ == 1)
			{
				speakTimer1_ -= Time.deltaTime;
				if (speakTimer1_ < 0.0f)
				{
					speakTimer1_ = 0.0f;
					speakPhase_ = 0;
				}
				else if (input > inputThreshold)
				{
					speakElapsedTimeSec_ = 0.0f;
					speakTimer1_ = duration1;
					speakPhase_ = 1;
				}

				// The 0.5 s timer counts down on every phase 1 frame but is refilled by any frame
				// below the threshold. Reaching speaking therefore needs about 0.5 s of
				// uninterrupted loud input: at 60 fps, 31 loud frames take it below zero.
				speakTimer2_ -= Time.deltaTime;
				if (speakTimer2_ < 0.0f)
				{
					speakTimer1_ = durationEnd;
					speakTimer2_ = 0.0f;
					speakPhase_ = 2;
					isSpeaking_ = true;
				}
				else if (input < inputThreshold)
				{
					speakTimer2_ = duration2;
				}
			}
			else
			{
				// In speaking, any input above zero, not just above the threshold, refills the 2 s
				// hang time. Speaking ends and the phase returns to 0 only after 2 s of exactly
				// zero input.
				speakTimer1_ -= Time.deltaTime;
				if (input > 0.0f)
				{
					speakTimer1_ = durationEnd;
				}
				if (speakTimer1_ < 0.0f)
				{
					speakTimer1_ = 0.0f;
					speakPhase_ = 0;
					isSpeaking_ = false;
				}
			}
		}

		/// <summary>
		/// 発声チェック
		/// </summary>
		void UpdateVocalizationCheck()
		{
			// マイクがミュートでなく、マイク感度も 0 でなければチェックしない
			if (!GetMicIsMute() &&
				0 != AppConfig.Instance.soundVolumeMicSensitive)
			{
				// The check only runs while the microphone is muted or its sensitivity is zero. In
				// every other state the timers are left as they are.
				return;
			}

			// Once the mute toast has been shown, checking stops until the flag is cleared by
			// ResetParam or by muting again.
			if (isVocalizationOnce)
			{
				return;
			}

			// Energy with the input threshold applied. On a silent frame the timer is kept while
			// the skip counter lasts. After 1 s of voice the counter is 4, so four silent frames
			// count it down to 0 and the fifth resets the timer.
			if (AudioEnergySelf(true, false, true) <= 0.0f)
			{
				if (vocalizationCheckDurationTimerResetSkipCounter_ <= 0)
				{
					vocalizationCheckDurationTimer_ = 0.0f;
					return;
				}
				
				vocalizationCheckDurationTimerResetSkipCounter_ -= 1;
				return;
			}
			
			// Voice has to accumulate more than VocalizationCheckDurationTime, that is 2 s, before
			// a warning is considered. While under that limit, each voiced frame refills the skip
			// counter.
			vocalizationCheckDurationTimer_ += Time.deltaTime;
			if (vocalizationCheckDurationTimer_ <= VocalizationCheckDurationTime)
			{
				// 条件が途切れてしまっても数フレームだけは監視を継続する
				vocalizationCheckDurationTimerResetSkipCounter_ = 4;
				return;
			}
			
			// The timer restarts here. If VocalizationCheckMessageDisplay suppresses the toast,
			// the flag stays false and the warning can fire again after another 2 s of voice.
			vocalizationCheckDurationTimer_ = 0.0f;
			// ミュート中の場合
			if (GetMicIsMute())
			{
				VocalizationCheckMessageDisplay();
			}
			// マイク感度が 0 の場合
			else if (AppConfig.Instance.soundVolumeMicSensitive == 0)
			{
				// The zero-sensitivity toast does not set isVocalizationOnce, so it can repeat
				// after every further 2 s of detected voice.
				vocalizationCheckShowId_ = ToastMessageManager.Instance.Show(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_sound_volume_mic_sensitive_zero"), VocalizationCheckMessageDisplayTime);
			}
		}

		/// <summary>
		/// Suppresses the mute toast while the game menu is active, or while any popup is open
		/// other than a share-contents popup the user is hosting with content. It is also
		/// suppressed for a gimmick camera, photo mode, a full-size webview or a fullscreen video.
		/// Only when none of these apply is the toast marked as shown.
		/// </summary>
		void VocalizationCheckMessageDisplay()
		{
			// メニュー起動中は表示を行わない
			if (MainMenu.HasInstance && MainMenu.Instance.GameMenu != null && MainMenu.Instance.GameMenu.isActiveAndEnabled)
			{
				return;
			}

			// 展開中のポップアップから判別
			if (PopupManager.HasInstance && PopupManager.Instance.GetPopup() != null)
			{
				// シェアコンテンツポップアップ以外の展開中は表示を行わない
				if (PopupManager.Instance.GetPopup().keyName != "ShareContentsPopup")
				{
					return;
				}

				if (!ShareContentManager.Instance.IsSharing())
				{
					// シェア停止中は表示を行わない
					return;
				}

				if (!ShareContentManager.Instance.IsShareHostByMySelf())
				{
					// シェア者以外は表示を行わない
					return;
				}

				if (!ShareContentManager.Instance.IsSharingContentParam())
				{
					// シェア中のコンテンツがない場合は表示を行わない
					return;
				}
			}


			// 疑似カメラ起動中は表示を行わない
			if (IW_Bridge.HasInstance && IW_Bridge.Instance.GetSelectedGimmickCamera() != null)
			{
				return;
			}

			// フォト撮影モードなら表示を行わない
			if (CameraModeManager.HasInstance && CameraModeManager.CurrentCameraMode == CameraMode.Photo)
			{
				return;
			}

			// フルサイズのブラウザ起動中は表示を行わない
			if (WebviewControl.HasInstance && WebviewControl.Instance.GetFullSizeWebview())
			{
				return;
			}

			if (VideoSelector.fullsizeScreen != null)
			{
				return;
			}
			
			// 表示済みにする
			isVocalizationOnce = true;

			// Under cloud gaming the label comes from the deep-link device type, otherwise from
			// the local device type. An empty label shows nothing, but the shown flag is already
			// set.
			string messageLabel = AppConfig.IsCloudGaming ? GetMuteToastLabel(UniversalDeepLinkManager.Instance.deviceType) : GetMuteToastLabel(DeviceTypeManager.Instance.device);
			if(!string.IsNullOrEmpty(messageLabel))
			{
				// The toast stays up for twice VocalizationCheckMessageDisplayTime, that is 10 s.
				vocalizationCheckShowId_ = Delta.Ui.Common.ToastMessageManager.Instance.Show(ApplicationLanguage.Instance.Localiz.GetSystemText(messageLabel, VocalizationCheckMessageDisplayTime), VocalizationCheckMessageDisplayTime * 2 /* テキストの倍表示しておく */);
			}
		}
		/// <summary>
		/// Pc and Smartphone map to their cloud-gaming localization keys; any other device type
		/// yields string.Empty.
		/// </summary>
		private string GetMuteToastLabel(Ui.Common.UniversalDeepLinkManager.DeviceType deviceType)
		{
			string messageLabel = string.Empty;
			switch (UniversalDeepLinkManager.Instance.deviceType)
			{
				case Ui.Common.UniversalDeepLinkManager.DeviceType.Pc:
					messageLabel = "text_system_cloudgaming_sound_volume_mic_mute";
					break;
				case Ui.Common.UniversalDeepLinkManager.DeviceType.Smartphone:
					messageLabel = "text_system_smartphone_sound_volume_mic_mute";
					break;
			}

			return messageLabel;
		}
		/// <summary>
		/// Pc and Smartphone map to local localization keys; any other device type yields
		/// string.Empty, which the caller treats as no toast.
		/// </summary>
		private string GetMuteToastLabel(DeviceTypeManager.Device deviceType)
		{
			string messageLabel = string.Empty;
			switch (DeviceTypeManager.Instance.device)
			{
				case DeviceTypeManager.Device.Pc:
					messageLabel = "text_system_win_sound_volume_mic_mute";
					break;
				case DeviceTypeManager.Device.Smartphone:
					messageLabel = "text_system_smartphone_sound_volume_mic_mute";
					break;
			}

			return messageLabel;
		}

		private void OnApplicationQuit()
		{
			applicationQuitted_ = true;
		}

		/// <summary>
		/// Any change of transmitting engine re-sends this user's voice chat state. The type and
		/// alias arguments are not passed on.
		/// </summary>
		private void OnTransmissionChanged(string type, string alias)
		{
			UserInfoManager.Instance.SendVoiceChatState(null);
		}

		/// <summary>
		/// Kept here as well as on the engine, so ConnectAsync can copy it into
		/// sendVoiceDataDisabled for each new Normal connection.
		/// </summary>
		private bool is3dVoiceDisabled_ = false;

		public bool is3dVoiceDisabled
		{
			get
			{
				return is3dVoiceDisabled_;
			}

			// Applies at once to the current Normal engine with no alias. If no such engine
			// exists, only the stored flag changes.
			set
			{
				is3dVoiceDisabled_ = value;
				MMVVEngine mmvv = GetMMVVEngine(ConnectionType.Normal);
				if (mmvv != null)
				{
					mmvv.sendVoiceDataDisabled = is3dVoiceDisabled_;
				}
			}
		}

		/// <summary>
		/// Returns false without touching the engine manager when voice chat is off or either id is
		/// null or empty. ResetParam runs only after the manager reports a successful login.
		/// </summary>
		public bool Login(
			  string character_uuid
			, string room_uuid
		)
		{
			ActionLogger.DebugLogFormat("MMVVServiceManager:Login() character_uuid={0} : room_uuid={1}",
				character_uuid, room_uuid);
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return false;
			}
			if (string.IsNullOrEmpty(character_uuid))
			{
				return false;
			}
			if (string.IsNullOrEmpty(room_uuid))
			{
				return false;
			}

			string userName = UserInfoManager.Instance.myProfileData.accountName;

			if (mmvvEngineManager_.Login(
				  userName
				, character_uuid
				, room_uuid
			))
			{
				ResetParam();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Clears position state, server tables and any pending microphone restart before the
		/// manager logs out. With voice chat disabled it returns early.
		/// </summary>
		public void Logout()
		{
			ActionLogger.DebugLog("MMVVServiceManager:Logout()");
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return;
			}
			prevAvatarPosition_ = Vector3.zero;
			isUpdate3DPosition_ = true;
			ClearServerInfos();
			StopMicDeviceChangeAsync();
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.Logout();
			}
		}

		/// <summary>
		/// Same validation as Login, but switches ids on the existing session and does not look up
		/// the account name. ResetParam runs only on success.
		/// </summary>
		public bool SwitchUUID(
			  string character_uuid
			, string room_uuid
		)
		{
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return false;
			}
			if (string.IsNullOrEmpty(character_uuid))
			{
				return false;
			}
			if (string.IsNullOrEmpty(room_uuid))
			{
				return false;
			}

			if (mmvvEngineManager_.SwitchUUID(
				  character_uuid
				, room_uuid
			))
			{
				ResetParam();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reapplies per-room settings: distances from the current RoomInfo, controller connection
		/// types, speaking and warning state, static audio parameters and volume ratios. Server mix
		/// flags are turned off, and the local mute list is cleared.
		/// </summary>
		public void ResetParam()
		{
			RoomInfo roomInfo = RoomInfoManager.Instance.roomInfo;
			if (roomInfo != null)
			{
				mmvvAudioParam.audibleDistance = roomInfo.audibleDistance;
				mmvvAudioParam.conversationalDistance = roomInfo.conversationalDistance;
			}

			// AudioMixerController
			if (mmvvAudioControllers != null)
			{
				for (int index = 0; index < mmvvAudioControllers.Length; index++)
				{
					MMVVAudioController mmvvAudioController = mmvvAudioControllers[index];
					if (mmvvAudioController != null)
					{
						// Cleared outside the lock; only the additions that follow run while
						// connectionTypesLock is held.
						mmvvAudioController.ClearConnectionTypes();

						lock (mmvvAudioController.connectionTypesLock)
						if (index == (int)MMVVAudioControllerId.Loudspeaker)
						{
							mmvvAudioController.connectionTypes1.Add(ConnectionType.LoudspeakerWorld);
							mmvvAudioController.connectionTypes1.Add(ConnectionType.LoudspeakerArea);
						}
						else if (index == (int)MMVVAudioControllerId.Transmission)
						{
							mmvvAudioController.connectionTypes2.Add(ConnectionType.Normal);
							mmvvAudioController.connectionTypes2.Add(ConnectionType.Echo);
							mmvvAudioController.connectionTypes2.Add(ConnectionType.PrivateWorld);
							mmvvAudioController.connectionTypes2.Add(ConnectionType.PrivateArea);
						}
						else if (index == (int)MMVVAudioControllerId.ServerMix)
						{
							mmvvAudioController.connectionTypes3.Add(ConnectionType.ServerMix);
						}
					}
				}
			}

			prevAvatarPosition_ = Vector3.zero;
			isUpdate3DPosition_ = true;
			ClearServerInfos();
			mmvvEngineManager_.localMuteUsers.Clear();

			speakPhase_ = 0;
			speakTimer1_ = 0.0f;
			speakTimer2_ = 0.0f;
			isSpeaking_ = false;

			// 発声チェック
			isVocalizationOnce = false;
			vocalizationCheckDurationTimer_ = 0.0f;
			vocalizationCheckShowId_ = 0;

			// These are static fields on MMVVEngine, so the values are shared by every engine
			// rather than set per connection.
			MMVVEngine.micFrequency = mmvvAudioParam.micFrequency;
			MMVVEngine.opusDelay = mmvvAudioParam.opusDelay;
			MMVVEngine.samplingRate = mmvvAudioParam.samplingRate;
			ResetOutputVolumeRatioForEachConnection();

			mmvvEngineManager_.serverMixEnabled = false;
			mmvvEngineManager_.sendServerMixEnabled = false;
			mmvvEngineManager_.recvServerMixEnabled = false;
		}

		/// <summary>
		/// None is pushed as null rather than as the string "None". GetMic relies on this to record
		/// that no type was transmitting before a loudspeaker took over.
		/// </summary>
		public void PushStackTransmittingConnectionType(ConnectionType type = ConnectionType.None)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.PushStackTransmittingConnectionType(
					type == ConnectionType.None
						? null
						: GetConnectionTypeString(type));
			}
		}

		public void PopStackTransmittingConnectionType()
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.PopStackTransmittingConnectionType();
			}
		}

		/// <summary>
		/// 現在 あるいは次回の transmission 通信タイプを調べる（現在の transmission 状態は関与しない）
		/// </summary>
		/// <returns></returns>
		public ConnectionType PeekStackTransmittingConnectionType()
		{
			// Reads the top of the transmission stack without removing it. An empty or null entry
			// gives None.
			ConnectionType connectionType = ConnectionType.None;
			if (mmvvEngineManager_ != null)
			{
				string type = mmvvEngineManager_.PeekStackTransmittingConnectionType();
				if (!string.IsNullOrEmpty(type))
				{
					connectionType = ParseConnectionType(type);
				}
			}
			return connectionType;
		}

		/// <summary>
		/// 拡声器について形式変換
		/// </summary>
		/// <param name="isWorldChannel"></param>
		/// <returns></returns>
		public ConnectionType GetLoudspeakerType(bool isWorldChannel)
		{
			// true selects LoudspeakerWorld and false selects LoudspeakerArea. All the bool-taking
			// loudspeaker overloads go through this mapping.
			return (isWorldChannel) ? ConnectionType.LoudspeakerWorld : ConnectionType.LoudspeakerArea;
		}

		//----- MMVVEngine -----

		public MMVVEngine CreateMMVVEngine(ConnectionType type, string alias, MMVVEngine.UseMode useMode, ServerInfo[,] serverInfos)
		{
			// Returns null when voice chat was disabled at Start. Otherwise the enum is passed on
			// as its string key.
			if (mmvvEngineManager_ == null)
			{
				return null;
			}
			return mmvvEngineManager_.CreateMMVVEngine(GetConnectionTypeString(type), alias, useMode, serverInfos);
		}

		/// <summary>
		/// A null alias looks up the default engine of that type.
		/// </summary>
		public MMVVEngine GetMMVVEngine(ConnectionType type, string alias = null)
		{
			if (mmvvEngineManager_ == null)
			{
				return null;
			}
			return mmvvEngineManager_.GetMMVVEngine(GetConnectionTypeString(type), alias);
		}

		public void RemoveMMVVEngine(ConnectionType type, string alias = null)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.RemoveMMVVEngine(GetConnectionTypeString(type), alias);
			}
		}

		/// <summary>
		/// 拡声器の MMVVEngine を取得する
		/// </summary>
		/// <param name="isWorldChannel"></param>
		/// <returns></returns>
		public MMVVEngine GetLoudspeakerMMVVEngine(bool isWorldChannel)
		{
			// Returns null when that loudspeaker channel is not connected. The microphone holder
			// methods below depend on this.
			return GetMMVVEngine(GetLoudspeakerType(isWorldChannel));
		}

		public RoomMember GetRoomMember(ConnectionType type, string alias, string character_uuid)
		{
			if (mmvvEngineManager_ == null)
			{
				return null;
			}

			// The member id is the character string's hash cast to uint, the same conversion
			// AudioEnergy and UpdateLocationInfos use. A null character_uuid throws when
			// GetHashCode is called.
			return mmvvEngineManager_.GetRoomMember(
				GetConnectionTypeString(type)
				, alias
				, (uint)character_uuid.GetHashCode()
				);
		}

		public RoomMember GetRoomMember(ConnectionType type, string character_uuid)
		{
			return GetRoomMember(type, null, character_uuid);
		}

		/// <summary>
		/// Joins the URL type name, the current room id and an optional channel with hyphens. For
		/// example, URL type X, room R and channel C give "X-R-C", and with no channel "X-R".
		/// </summary>
		public string MakeChannelName(string channelId = null)
		{
			string channelName;
			if (string.IsNullOrEmpty(channelId))
			{
				channelName = string.Format(
					"{0}-{1}"
					, WebRequestManager.URLtype.ToString()
					, mmvvEngineManager_.room_uuid
				);
			}
			else
			{
				channelName = string.Format(
					"{0}-{1}-{2}"
					, WebRequestManager.URLtype.ToString()
					, mmvvEngineManager_.room_uuid
					, channelId
				);
			}
			return channelName;
		}

		/// <summary>
		/// Same format, but with an explicit room id instead of the engine manager's current room.
		/// </summary>
		public string MakeChannelName(string roomUUID, string channelId)
		{
			return string.Format("{0}-{1}-{2}", WebRequestManager.URLtype.ToString(), roomUUID, channelId);
		}

		//----- MMVVEngine / Connect -----

		private class DelayConnectInfo
		{
			public ConnectionType type;
			public string alias;
			public string roomId;
			public bool transmission;
			public UnityAction onJoinCallback;
			public UnityAction micHolderUpdateCallback;
			public UnityAction afterRegistrationCallback;
			/// <summary>
			/// Seconds remaining before the connect starts. UpdateDelayConnectInfo subtracts the
			/// frame time each logged-in frame.
			/// </summary>
			public float delayTimeSec;
			public DelayConnectInfo(ConnectionType type,
									string alias,
									string roomId,
									bool transmission,
									UnityAction onJoinCallback,
									UnityAction micHolderUpdateCallback,
									UnityAction afterRegistrationCallback,
									float delayTimeSec)
			{
				this.type = type;
				this.alias = alias;
				this.roomId = roomId;
				this.transmission = transmission;
				this.onJoinCallback = onJoinCallback;
				this.micHolderUpdateCallback = micHolderUpdateCallback;
				this.afterRegistrationCallback = afterRegistrationCallback;
				this.delayTimeSec = delayTimeSec;
			}
		}
		/// <summary>
		/// Holds at most one pending entry per type and alias pair, because DelayConnect removes
		/// any existing match before adding.
		/// </summary>
		private List<DelayConnectInfo> delayConnectInfos_ = new List<DelayConnectInfo>();

		/// <summary>
		/// Builds the connect properties for the type and hands them to the engine manager.
		/// Connect, and the delayed path through UpdateDelayConnectInfo, both run it as a
		/// coroutine, so the connection starts at least one frame after the call whenever a
		/// microphone must first be selected.
		/// </summary>
		private IEnumerator ConnectAsync(
			  ConnectionType type
			, string alias
			, string roomId
			, bool transmission
			, UnityAction onJoinCallback
			, UnityAction micHolderUpdateCallback
			, UnityAction afterRegistrationCallback)
		{
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				yield break;
			}

			if (string.IsNullOrEmpty(MMVVEngineManager.selectMicDeviceName))
			{
				// With no microphone chosen yet, it waits for SetupMicrophone to copy the active
				// device name before connecting.
				yield return SetupMicrophone();
			}

			MMVVEngineManager.ConnectProperties connectProperties = new MMVVEngineManager.ConnectProperties();
			connectProperties.audibleDistance = mmvvAudioParam.audibleDistance;
			connectProperties.conversationalDistance = mmvvAudioParam.conversationalDistance;
			// Read at connect time, so tables registered with SetServerInfos must exist before
			// this coroutine runs.
			connectProperties.serverInfos = GetServerInfos(type);

			switch (type)
			{
				case ConnectionType.Normal:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.NEARCAST;
					connectProperties.enableMemberEvents = true;
					connectProperties.distanceAttenuationEnabled = true;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Stereo;
					connectProperties.sendVoiceDataDisabled = is3dVoiceDisabled;
					break;
				case ConnectionType.Echo:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.ECHOBACK;
					// エコーテスト時は距離で遮断しない
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					break;
				case ConnectionType.ImageDistributionEcho:
					connectProperties.useMode = MMVVEngine.UseMode.Video;
					connectProperties.castMode = MMVVEngine.CastMode.ECHOBACK;
					// エコーテスト時は距離で遮断しない
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					break;
				case ConnectionType.LoudspeakerWorld:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.OTHERCAST;
					// ワールド拡声器は遮断条件がない
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					break;
				case ConnectionType.LoudspeakerArea:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.OTHERCAST;
					connectProperties.enableMemberEvents = true;
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					break;
				case ConnectionType.PrivateWorld:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.NEARCAST;
					connectProperties.enableMemberEvents = true;
					connectProperties.skipNearcastDistanceCheck = true;
					// NEARCAST でも近接チェックをしない
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					break;
				case ConnectionType.PrivateArea:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.NEARCAST;
					connectProperties.enableMemberEvents = true;
					connectProperties.skipNearcastDistanceCheck = true;
					// NEARCAST でも近接チェックをしない
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					// If this user holds a loudspeaker microphone in either channel, the private
					// area connection joins without transmitting.
					bool hasSelectMic = HasMic(mmvvEngineManager_.user_uuid, true);
					bool hasWorldMic = HasMic(mmvvEngineManager_.user_uuid, false);
					if (hasSelectMic || hasWorldMic)
					{
						transmission = false;
					}
					break;
				case ConnectionType.ImageDistribution:
				case ConnectionType.WebCameraForChat:
				case ConnectionType.WebCameraForShare:
					connectProperties.useMode = MMVVEngine.UseMode.Video;
					connectProperties.castMode = MMVVEngine.CastMode.OTHERCAST;
					connectProperties.enableMemberEvents = true;
					// ダミー会話なので距離は関係ない
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = false;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					break;
				case ConnectionType.ServerMix:
					connectProperties.useMode = MMVVEngine.UseMode.Sound;
					connectProperties.castMode = MMVVEngine.CastMode.NEARCAST;
					connectProperties.distanceAttenuationEnabled = false;
					connectProperties.recvCastVoiceEnabled = true;
					connectProperties.listenerPlaybackMethod = MMVVEngine.PlaybackMethod.Monaural;
					connectProperties.serverMix = true;
					break;
			}

			// None and any type outside the switch reach here with default properties.
			// GetConnectionTypeString turns them into "None" or an empty key.
			mmvvEngineManager_.Connect(
				  GetConnectionTypeString(type)
				, alias
				, roomId
				, transmission
				, connectProperties
				, onJoinCallback
				, micHolderUpdateCallback
				, afterRegistrationCallback
			);
		}

		/// <summary>
		/// Returns immediately; the actual connection happens inside the coroutine, and the
		/// callbacks are forwarded to the engine manager. Transmission defaults to true.
		/// </summary>
		public void Connect(
			  ConnectionType type
			, string roomId
			, bool transmission = true
			, UnityAction onJoinCallback = null
			, UnityAction micHolderUpdateCallback = null
			, UnityAction afterRegistrationCallback = null)
		{
			StartCoroutine(ConnectAsync(type, null, roomId, transmission, onJoinCallback, micHolderUpdateCallback, afterRegistrationCallback));
		}

		/// <summary>
		/// Alias variant. Callbacks after onJoinCallback are optional.
		/// </summary>
		public void Connect(
			  ConnectionType type
			, string alias
			, string roomId
			, bool transmission
			, UnityAction onJoinCallback
			, UnityAction micHolderUpdateCallback = null
			, UnityAction afterRegistrationCallback = null)
		{
			StartCoroutine(ConnectAsync(type, alias, roomId, transmission, onJoinCallback, micHolderUpdateCallback, afterRegistrationCallback));
		}

		/// <summary>
		/// Clears the same position, server table and microphone restart state as Logout, but stays
		/// logged in and only disconnects the engines.
		/// </summary>
		public void DisconnectForMoveBetweenAreas()
		{
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return;
			}

			prevAvatarPosition_ = Vector3.zero;
			isUpdate3DPosition_ = true;
			ClearServerInfos();
			StopMicDeviceChangeAsync();
			DisconnectAll();
		}

		public void DisconnectAll()
		{
			// Pending delayed connects are dropped first, so none of them fires after the
			// disconnect. The saved mute stack is discarded afterwards.
			ClearDelayConnectInfo();
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.DisconnectAll();
			}

			ClearMuteState();
		}

		public void Disconnect(ConnectionType type, string alias = null)
		{
			// Also cancels a pending delayed connect for the same type and alias, even when no
			// engine exists yet.
			RemoveDelayConnectInfo(type, alias);
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.Disconnect(GetConnectionTypeString(type), alias);
			}
		}

		/// <summary>
		/// Disconnects the world or area loudspeaker engine.
		/// </summary>
		public void Disconnect(bool isWorldChannel)
		{
			Disconnect(GetLoudspeakerType(isWorldChannel));
		}

		/// <summary>
		/// Requires JOIN_SUCCESS. A null or empty roomId accepts any room; otherwise the engine's
		/// appRoomId must match exactly.
		/// </summary>
		public bool IsConnected(ConnectionType type, string alias, string roomId)
		{
			MMVVEngine mmvv = GetMMVVEngine(type, alias);
			if (string.IsNullOrEmpty(roomId))
			{
				return mmvv != null && mmvv.CompareState(MMVVEngine.State.JOIN_SUCCESS);
			}
			return mmvv != null && mmvv.CompareState(MMVVEngine.State.JOIN_SUCCESS) && mmvv.appRoomId == roomId;
		}
		/// <summary>
		/// Ignores the room id.
		/// </summary>
		public bool IsConnected(ConnectionType type, string alias)
		{
			return IsConnected(type, alias, null);
		}
		/// <summary>
		/// Checks only the default engine, with null alias, for the type.
		/// </summary>
		public bool IsConnected(ConnectionType type)
		{
			return IsConnected(type, null, null);
		}
		/// <summary>
		/// 拡声器への Connect
		/// </summary>
		/// <param name="isWorldChannel"></param>
		/// <returns></returns>
		public bool IsConnected(bool isWorldChannel)
		{
			// Checks the world or area loudspeaker engine.
			return IsConnected(GetLoudspeakerType(isWorldChannel));
		}

		/// <summary>
		/// Replaces any pending entry with the same type and alias. The countdown only advances
		/// while logged in.
		/// </summary>
		public void DelayConnect(
			ConnectionType type
			, string alias
			, string roomId
			, bool transmission
			, UnityAction onJoinCallback
			, UnityAction micHolderUpdateCallback
			, UnityAction afterRegistrationCallback
			, float delayTimeSec)
		{
			RemoveDelayConnectInfo(type, alias);
			delayConnectInfos_.Add(new DelayConnectInfo(type, alias, roomId, transmission
				, onJoinCallback, micHolderUpdateCallback, afterRegistrationCallback, delayTimeSec));
		}
		/// <summary>
		/// No-alias variant. It replaces only a pending entry whose alias is null.
		/// </summary>
		public void DelayConnect(
			  ConnectionType type
			, string roomId
			, bool transmission
			, UnityAction onJoinCallback
			, UnityAction micHolderUpdateCallback
			, UnityAction afterRegistrationCallback
			, float delayTimeSec)
		{
			RemoveDelayConnectInfo(type);
			delayConnectInfos_.Add(new DelayConnectInfo(type, null, roomId, transmission
				, onJoinCallback, micHolderUpdateCallback, afterRegistrationCallback, delayTimeSec));
		}

		/// <summary>
		/// Alias comparison is exact, so a null alias matches only entries that were queued with a
		/// null alias.
		/// </summary>
		public bool IsExistDelayConnectInfo(ConnectionType type, string alias = null)
		{
			return null != delayConnectInfos_.Find(x => { return type == x.type && alias == x.alias; });
		}
		/// <summary>
		/// Removes at most one entry, which matches the one-per-key rule DelayConnect keeps.
		/// </summary>
		private void RemoveDelayConnectInfo(ConnectionType type, string alias = null)
		{
			DelayConnectInfo delayConnectInfo = delayConnectInfos_.Find(x => { return type == x.type && alias == x.alias; });
			if (delayConnectInfo != null)
			{
				delayConnectInfos_.Remove(delayConnectInfo);
			}
		}
		/// <summary>
		/// Called from DisconnectAll.
		/// </summary>
		private void ClearDelayConnectInfo()
		{
			delayConnectInfos_.Clear();
		}

		/// <summary>
		/// Iterates backwards so RemoveAt does not skip entries. The entry is removed before its
		/// coroutine starts, so it fires once. A 0.5 s delay at 60 fps reaches exactly 0 after 30
		/// frames and fires on the 31st, because the test is strictly below zero.
		/// </summary>
		private void UpdateDelayConnectInfo()
		{
			for( int i = delayConnectInfos_.Count - 1; 0 <= i; --i )
			{
				DelayConnectInfo delayConnectInfo = delayConnectInfos_[i];
				if (delayConnectInfo != null)
				{
					delayConnectInfo.delayTimeSec -= Time.deltaTime;
					if (delayConnectInfo.delayTimeSec < 0.0f)
					{
						delayConnectInfos_.RemoveAt(i);
						StartCoroutine(ConnectAsync(
							  delayConnectInfo.type
							, delayConnectInfo.alias
							, delayConnectInfo.roomId
							, delayConnectInfo.transmission
							, delayConnectInfo.onJoinCallback
							, delayConnectInfo.micHolderUpdateCallback
							, delayConnectInfo.afterRegistrationCallback)
						);
					}
				}
			}
		}

		//----- MMVVEngine / Transmitting -----

		/// <summary>
		/// 送信状態を設定（type=None で送信停止）
		/// </summary>
		/// <param name="type"></param>
		public void SetTransmission(ConnectionType type, string alias = null)
		{
			// None is sent as the string "None" rather than as null.
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.SetTransmission(GetConnectionTypeString(type), alias);
			}
		}

		/// <summary>
		/// 送信状態を取得
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool IsTransmitting(ConnectionType type, string alias = null)
		{
			// false when the engine manager is missing.
			if (mmvvEngineManager_ == null)
			{
				return false;
			}
			return mmvvEngineManager_.IsTransmitting(GetConnectionTypeString(type), alias);
		}

		/// <summary>
		/// 送信中の通信タイプを取得（送信していなければ None）
		/// </summary>
		/// <returns></returns>
		public ConnectionType GetConnectionTypeOfTransmitting()
		{
			// An empty or null answer from the manager becomes None.
			ConnectionType connectionType = ConnectionType.None;
			if (mmvvEngineManager_ != null)
			{
				string type = mmvvEngineManager_.GetConnectionTypeOfTransmitting();
				if (!string.IsNullOrEmpty(type))
				{
					connectionType = ParseConnectionType(type);
				}
			}
			return connectionType;
		}

		//----- MMVVEngine / Microphone -----

		private static IEnumerator SetupMicrophone()
		{
			Debug.Log("Start SetupMicrophone");
			// Waits one frame before reading the active microphone device name from
			// SoundDeviceChangeManager.
			yield return null;
			MMVVEngineManager.selectMicDeviceName = SoundDeviceChangeManager.Instance.getNowPlayingMicDevice;

			Debug.Log("MMVVServiceManager.SetupMicrophone: selected microphone device name:" + MMVVEngineManager.selectMicDeviceName);
		}

		/// <summary>
		/// Only acts while logged in with a running microphone. It forces a stop and restart on the
		/// same device even though the name is unchanged.
		/// </summary>
		public void RestartMicDevice(string text)
		{
			if ((mmvvEngineManager_ != null) && (mmvvEngineManager_.loginState == MMVVEngineManager.LoginState.LoggedIn))
			{
				// 稼働中の場合のみ対象
				if (!string.IsNullOrEmpty(MMVVEngine.currentMicDevice))
				{   // 稼働中
					SetMicDeviceChange(MMVVEngine.currentMicDevice, true);
				}
			}
		}

		/// <summary>
		/// A repeated device name is ignored unless force is true. An empty name turns off
		/// transmission on every engine. Any microphone change already in progress is cancelled, so
		/// only the latest change completes.
		/// </summary>
		public void SetMicDeviceChange(string deviceName, bool force = false, UnityAction callback = null)
		{
			if(!force && MMVVEngineManager.selectMicDeviceName == deviceName)
			{
				return;
			}

			MMVVEngineManager.selectMicDeviceName = deviceName;

			if (string.IsNullOrEmpty(deviceName) && mmvvEngineManager_ != null)
			{
				// マイク離脱(None)なら送信対象としない
				foreach (MMVVEngine engine in mmvvEngineManager_.mmvvEngines.Values)
				{
					if (engine != null)
					{
						engine.transmission = false;
					}
				}
			}
			StopMicDeviceChangeAsync();
			StartMicDeviceChangeAsync(deviceName, callback);
		}

		/// <summary>
		/// Handle of the running change coroutine. Holding it lets a new change or Logout cancel
		/// the old one.
		/// </summary>
		private Coroutine micDeviceChangeAsyncCoroutine_ = null;
		/// <summary>
		/// Seconds between stopping the old microphone and starting the new one.
		/// </summary>
		private const float MicDeviceChangeWaitTime = 1.0f;

		private void StopMicDeviceChangeAsync()
		{
			if (micDeviceChangeAsyncCoroutine_ != null)
			{
				StopCoroutine(micDeviceChangeAsyncCoroutine_);
				micDeviceChangeAsyncCoroutine_ = null;
			}
		}
		private void StartMicDeviceChangeAsync(string deviceName, UnityAction callback = null)
		{
			micDeviceChangeAsyncCoroutine_ = StartCoroutine(MicDeviceChangeAsync(deviceName, callback));
		}
		/// <summary>
		/// If a newer change or Logout cancels this coroutine during the wait, neither
		/// StartMicDevice nor the callback runs.
		/// </summary>
		private IEnumerator MicDeviceChangeAsync(string deviceName, UnityAction callback = null)
		{
			MMVVEngine.EndMicDevice();
			yield return new WaitForSeconds(MicDeviceChangeWaitTime);
			MMVVEngine.StartMicDevice(deviceName);
			callback?.Invoke();
		}

		//----- MMVVUtility / Status -----

		public void SetInputThreshold(float value)
		{
			// Forwarded unchanged. The speaking detector uses its own fixed 0.04 threshold
			// instead.
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.SetInputThreshold(value);
			}
		}

		/// <summary>
		/// Updates the level of the engine for the given type and alias.
		/// </summary>
		public void UpdateMicLevel(ConnectionType type, string alias = null)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.UpdateMicLevel(GetConnectionTypeString(type), alias);
			}
		}

		/// <summary>
		/// Forwards the ratio to the engine manager without clamping.
		/// </summary>
		public void SetMicLevel(float ratio)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.SetMicLevel(ratio);
			}
		}

		/// <summary>
		/// Unmuting clears any warning toast and its timer. Muting re-arms the warning so it can
		/// show again.
		/// </summary>
		public void SetMicIsMute(bool micIsMute)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.SetMicIsMute(micIsMute);
			}

			// 発声チェック
			if(!micIsMute)
			{
				ToastMessageManager.Instance.Clear(vocalizationCheckShowId_);
				vocalizationCheckDurationTimer_ = 0.0f;
				vocalizationCheckShowId_ = 0;
			}
			else
			{
				// ミュートにした場合は監視を再開する
				if (isVocalizationOnce)
				{
					isVocalizationOnce = false;
				}
			}
		}

		/// <summary>
		/// false when the engine manager is missing, which the vocalization check reads as not
		/// muted.
		/// </summary>
		public bool GetMicIsMute()
		{
			if (mmvvEngineManager_ == null)
			{
				return false;
			}
			return mmvvEngineManager_.GetMicIsMute();
		}

		/// <summary>
		/// Forwarded to the engine manager when it exists.
		/// </summary>
		public void SetCamIsMute(bool camIsMute)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.SetCamIsMute(camIsMute);
			}
		}

		/// <summary>
		/// Horizontal and vertical flips are forwarded together.
		/// </summary>
		public void SetCamIsFlip(bool camIsFlipH, bool camIsFlipV)
		{
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.SetCamIsFlip(camIsFlipH, camIsFlipV);
			}
		}

		/// <summary>
		/// Saved mute states for nested temporary mutes. Entries are restored in reverse order.
		/// </summary>
		private Stack<bool> stackMuteState_ = new Stack<bool>();
		/// <summary>
		/// Saves the current state without changing it.
		/// </summary>
		public void PushMuteState()
		{
			stackMuteState_.Push(GetMicIsMute());
		}
		/// <summary>
		/// Does nothing on an empty stack. Restoring goes through SetMicIsMute, so it also clears
		/// or re-arms the mute warning.
		/// </summary>
		public void PopMuteState()
		{
			if (stackMuteState_.Count > 0)
			{
				SetMicIsMute((bool)stackMuteState_.Pop());
			}
		}
		/// <summary>
		/// Called from DisconnectAll, which discards all saved states.
		/// </summary>
		public void ClearMuteState()
		{
			stackMuteState_.Clear();
		}

		//----- MMVVUtility / Multi Microphone Signaling -----
		public void GetMic(int micIndex, bool isWorldChannel)
		{
			// マイク選択が空ならスルー
			if (string.IsNullOrEmpty(MMVVEngineManager.selectMicDeviceName))
			{
				// Without a selected microphone device nothing is taken.
				return;
			}

			// 拡声器エンジンの取得
			MMVVEngine mmvvEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
			// Does nothing when the chosen loudspeaker channel is not connected.
			if (mmvvEngine == null)
			{
				return;
			}
			
			// If the loudspeaker is not already transmitting, it pushes None to record that
			// nothing was transmitting before, then takes the transmission. PutMic pops this entry
			// again.
			if (!mmvvEngine.IsTransmitting())
			{
				// transmission 取得していないときは transmission を取得する
				PushStackTransmittingConnectionType(ConnectionType.None);
				SetTransmission(GetLoudspeakerType(isWorldChannel));
			}

			// The index is cast to byte, so in the default unchecked context values above 255
			// wrap; for example, 256 becomes 0.
			mmvvEngine.GetMic((byte)micIndex);
		}
		/// <summary>
		/// The pop happens only while the engine is still transmitting after PutMic.
		/// </summary>
		public void PutMic(int micIndex, bool isWorldChannel)
		{
			// 拡声器エンジンの取得
			MMVVEngine mmvvEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
			if (mmvvEngine == null)
			{
				return;
			}

			mmvvEngine.PutMic((byte)micIndex);

			// マイクから手を放したら送信元スタックを pop する
			if (mmvvEngine.IsTransmitting())
			{
				PopStackTransmittingConnectionType();
			}
		}
		/// <summary>
		/// true only for an index inside micHolders whose user_id is non-zero. A negative index or
		/// a missing engine gives false.
		/// </summary>
		public bool MicIsUsed(int micIndex, bool isWorldChannel)
		{
			// 拡声器エンジンの取得
			MMVVEngine mmvvEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
			return (mmvvEngine != null
				&& (0 <= micIndex && micIndex < mmvvEngine.micHolders.Length)
				&& (mmvvEngine.micHolders[micIndex].user_id != 0)
				);
		}
		/// <summary>
		/// false when that loudspeaker channel is not connected.
		/// </summary>
		public bool HasMic(string characterUuid, bool isWorldChannel)
		{
			// 拡声器エンジンの取得
			MMVVEngine mmvvEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
			return (mmvvEngine != null && mmvvEngine.HasMic(characterUuid));
		}
		/// <summary>
		/// -1 when the channel's engine is missing.
		/// </summary>
		public int FindMicHolder(string characterUuid, bool isWorldChannel)
		{
			// 拡声器エンジンの取得
			MMVVEngine mmvvEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
			return (mmvvEngine == null) ? -1 : mmvvEngine.FindMicHolder(characterUuid);
		}
		/// <summary>
		/// An empty string when the channel's engine is missing.
		/// </summary>
		public string GetMicOwnerCharacterUuid(int micIndex, bool isWorldChannel)
		{
			// 拡声器エンジンの取得
			MMVVEngine mmvvEngine = GetLoudspeakerMMVVEngine(isWorldChannel);
			return (mmvvEngine == null) ? "" : mmvvEngine.GetMicOwnerCharacterUuid(micIndex);
		}

		//----- MMVVUtility / 3D Audio -----

		/// <summary>
		/// 自分の位置を送信する
		/// </summary>
		/// <returns>送信できたか</returns>
		private bool Update3DPosition(MMVVEngine mmvv)
		{
			// Only NEARCAST engines receive a position. It is the own avatar's position passed
			// through AdjustAreaDist, and the result is whatever SetCurrentPosition returns; false
			// when nothing was sent.
			bool result = false;
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return result;
			}

			if (mmvv != null)
			{
				if (mmvv.castMode == MMVVEngine.CastMode.NEARCAST
					&& NetworkPlayerManager.HasInstance)
				{
					MunObjSync avatar = NetworkPlayerManager.Instance.SelfAvatar;
					if (avatar != null && avatar.transform != null)
					{
						Vector3 worldPosition = avatar.AdjustAreaDist(avatar.transform.position, true);
						result = mmvv.SetCurrentPosition(worldPosition);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// 自分の位置を送信する
		/// </summary>
		/// <param name="type"></param>
		/// <param name="alias"></param>
		/// <returns>送信できたか</returns>
		private bool Update3DPosition(ConnectionType type, string alias = null)
		{
			bool result = false;
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return result;
			}

			// Looks up the engine by type and alias and then uses the engine overload, so a
			// missing engine gives false.
			MMVVEngine mmvv = GetMMVVEngine(type, alias);

			result = Update3DPosition(mmvv);

			return result;
		}

		/// <summary>
		/// Sends the camera position, adjusted through the own avatar's AdjustAreaDist when one
		/// exists, and the camera's world forward vector. Multiplying by a Vector3 treats it as w
		/// 0, so translation is ignored and only the direction remains. Without a camera, zero
		/// position and zero direction are sent.
		/// </summary>
		private void UpdateListenerPosition(MMVVEngine mmvv)
		{
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return;
			}

			if (mmvv != null)
			{
				Vector3 position = Vector3.zero;
				Vector3 direction = Vector3.zero;

				if (DeviceTypeManager.HasInstance)
				{
					// カメラオブジェクトの取得
					Camera cameraObject = DeviceTypeManager.Instance.Camera_;
					if(cameraObject != null)
					{
						// 位置情報の保存
						var avatar = NetworkPlayerManager.Instance.SelfAvatar;
						position = avatar != null ? avatar.AdjustAreaDist(cameraObject.transform.position, true) : cameraObject.transform.position;
						// 向きベクトルの保存
						direction = (cameraObject.transform.localToWorldMatrix * new Vector3(0f, 0f, 1f)).normalized;
					}
				}

				mmvv.SetListenerPosition(position, direction);
			}
		}

		private void UpdateListenerPosition(ConnectionType type)
		{
			// メタデータチェック
			if (!AppConfig.VoiceChatEnabled)
			{
				return;
			}

			// Only the default engine, with null alias, of the type is updated.
			MMVVEngine mmvv = GetMMVVEngine(type, null);

			UpdateListenerPosition(mmvv);
		}

		/// <summary>
		/// Key for each other player is (uint)CharacterID.GetHashCode(); if two players hash alike,
		/// the first one wins. The same dictionary instance is given to every engine and returned.
		/// With no other-avatar manager or list it stays empty and no engine is updated.
		/// </summary>
		public Dictionary<uint, MMVVEngine.LocationInfo> UpdateLocationInfos()
		{
			Dictionary<uint, MMVVEngine.LocationInfo> dicLocationInfo = new Dictionary<uint, MMVVEngine.LocationInfo>();
			if (OtherAvatarManager.HasInstance)
			{
				OtherPlayerList playerList = OtherAvatarManager.Instance.OtherList;
				if (playerList != null)
				{
					foreach (KeyValuePair<string, OtherPlayer> kvp in playerList.UserDic)
					{
						OtherPlayer otherPlayer = kvp.Value;
						if (otherPlayer && otherPlayer.SyncObj)
						{
							// キャラクタ ID のハッシュ化
							int character_uuid = otherPlayer.SyncObj.CharacterID.GetHashCode();
							if (!dicLocationInfo.ContainsKey((uint)character_uuid))
							{
								Vector3 worldPosition = otherPlayer.SyncObj.AdjustAreaDist(otherPlayer.Position, true);
								dicLocationInfo.Add((uint)character_uuid, new MMVVEngine.LocationInfo(worldPosition, otherPlayer.distance));
							}
						}
					}
					if (mmvvEngineManager_ != null)
					{
						foreach (MMVVEngine mmvv in mmvvEngineManager_.mmvvEngines.Values)
						{
							if (mmvv != null)
							{
								mmvv.SetLocationInfos(dicLocationInfo);
							}
						}
					}
				}
			}
			return dicLocationInfo;
		}

		//----- MMVVUtility / Mute -----

		public void LocalMute(string character_uuid, bool mute)
		{
			// ResetParam clears the engine manager's local mute list, so local mutes end with each
			// room change.
			if (mmvvEngineManager_ != null)
			{
				mmvvEngineManager_.LocalMute(character_uuid, mute);
			}
		}

		/// <summary>
		/// false when the engine manager is missing.
		/// </summary>
		public bool IsExistLocalMuteUser(string character_uuid)
		{
			if (mmvvEngineManager_ == null)
			{
				return false;
			}
			return mmvvEngineManager_.IsExistLocalMuteUser(character_uuid);
		}

		//----- MMVVUtility / Sound Controller -----

		public void SetOutputVolume(float volume)
		{
			// Applies the same volume to every serialized controller.
			foreach (MMVVAudioController audioController in mmvvAudioControllers)
			{
				audioController.SetOutputVolume(volume);
			}
		}

		/// <summary>
		/// Reflects the last UpdateSpeakingCheck result.
		/// </summary>
		public bool IsSpeaking()
		{
			return isSpeaking_;
		}

		/// <summary>
		/// Returns 0 when the engine manager is missing.
		/// </summary>
		public float AudioEnergySelfRaw()
		{
			if (mmvvEngineManager_ == null)
			{
				return 0.0f;
			}
			return mmvvEngineManager_.AudioEnergySelfRaw();
		}
		/// <summary>
		/// The three flags are forwarded unchanged. The speaking detector and the vocalization
		/// check call this with different flag combinations.
		/// </summary>
		public float AudioEnergySelf(bool enableInputThreshold, bool enableVolumeControl, bool enableSendVoiceDataDisabled)
		{
			if (mmvvEngineManager_ == null)
			{
				return 0.0f;
			}
			return mmvvEngineManager_.AudioEnergySelf(enableInputThreshold, enableVolumeControl, enableSendVoiceDataDisabled);
		}

		public float AudioEnergy(ConnectionType type, string character_uuid = null)
		{
			if (mmvvEngineManager_ == null)
			{
				return 0.0f;
			}
			// A null or empty uuid asks for user 0. Otherwise the uuid is hashed the same way as
			// in GetRoomMember.
			uint user_uuid = 0;
			if (!string.IsNullOrEmpty(character_uuid))
			{
				user_uuid = (uint)character_uuid.GetHashCode();
			}
			return mmvvEngineManager_.AudioEnergy(GetConnectionTypeString(type), user_uuid);
		}

		//----- MMVVEngine / Buffer -----

		public void ClearRecvBuffer(ConnectionType type, string alias = null)
		{
			// A missing engine is ignored.
			MMVVEngine mmvv = GetMMVVEngine(type, alias);
			if (mmvv != null)
			{
				mmvv.ClearRecvBuffer();
			}
		}
		/// <summary>
		/// Clears receive buffers on every engine the manager holds.
		/// </summary>
		public void ClearRecvBufferAll()
		{
			if (mmvvEngineManager_ != null)
			{
				foreach (MMVVEngine mmvv in mmvvEngineManager_.mmvvEngines.Values)
				{
					if (mmvv != null)
					{
						mmvv.ClearRecvBuffer();
					}
				}
			}
		}

		//----- MMVVEngine / 全体出力ボリューム -----

		float[] outputVolumeRatios_ = null;

		/// <summary>
		/// Stores the ratio at (int)type and applies it to the engine with that type and a null
		/// alias. Nothing happens before Start has allocated the array, that is when voice chat is
		/// disabled.
		/// </summary>
		public void SetOutputVolumeRatioForEachConnection(ConnectionType type, float volumeRatio)
		{
			if (outputVolumeRatios_ != null)
			{
				outputVolumeRatios_[(int)type] = volumeRatio;

				MMVVEngine mmvv = GetMMVVEngine(type, null);
				if (mmvv != null)
				{
					mmvv.outputVolRatio = volumeRatio;
				}
			}
		}

		/// <summary>
		/// Returns 0 before the array exists, and otherwise the last stored value, which defaults
		/// to 1.0.
		/// </summary>
		public float GetOutputVolumeRatioForEachConnection(ConnectionType type)
		{
			float volumeRatio = 0f;
			if (outputVolumeRatios_ != null)
			{
				volumeRatio = outputVolumeRatios_[(int)type];
			}
			return volumeRatio;
		}

		/// <summary>
		/// Called from Start and ResetParam. It sets every ratio and every existing engine's
		/// outputVolRatio to 1.0 and restores the default world sound volume.
		/// </summary>
		public void ResetOutputVolumeRatioForEachConnection()
		{
			if (outputVolumeRatios_ != null)
			{
				for (int i = 0; i < outputVolumeRatios_.Length; i++)
				{
					outputVolumeRatios_[i] = 1.0f;
				}

				WorldSoundVolumeAutomaticController.SetDefaultVolume();

				foreach (MMVVEngine mmvv in MMVVEngineManager.Instance.mmvvEngines.Values)
				{
					mmvv.outputVolRatio = 1.0f;
				}
			}
		}

		//----- MMVVEngine / デバッグ -----
		public void UpdateSendConfigAudibleDistance()
		{
			// Resends the audible distance only for engines that already have a send connection.
			if (mmvvEngineManager_ != null)
			{
				foreach (MMVVEngine mmvv in mmvvEngineManager_.mmvvEngines.Values)
				{
					if (mmvv != null && mmvv.sendConnectionInfo != null)
					{
						mmvv.SendConfigAudibleDistance(mmvv.sendConnectionInfo);
					}
				}
			}
		}
	}
}
