/*
 * Static callbacks for server messages, each keyed by a connection ID that is resolved to an
 * engine with GetEngineByConn; when no engine matches, the message is dropped without effect. Cast
 * audio passes through filters and is given a sender position, left/right volumes and a distance
 * attenuation before ReceiveEncodedBytes decodes it. Join, list-entry, position and app-data
 * messages create or update room members on that engine. A successful join calls OnJoin and then
 * requests the mic holder list, whose reply arrives in recv_mic_holder_list.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;

namespace cyvevik {
	public class ClientReceiver {


		public static void recv_pong (long conn, uint seq, ulong ts)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null) return;

			// Handing the sequence number and timestamp back to the engine is this callback's only
			// work.
			engine.ReceivePong (seq, ts);

		}

		/*
		 * cast送信データを受け取るコールバック
		 * 
		 * conn 接続ID
		 * senderUserId サーバ管理の送信者ユーザID
		 * senderUserAppIntId ユーザ識別用整数ID
		 * mag10cm
		 * seqnum シーケンス番号
		 * seqnum_sub シーケンス番号
		 * video_width
		 * video_height
		 * options 送信者側の音声コーデックタイプ
		 * data
		 */
		public static void recv_cast (long conn, uint senderUserId, uint senderUserAppIntId, short mag10cm, ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height, byte options, byte[] data)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null) return;

			// Server-mix connections drop cast data while the manager has server mix or server-mix
			// receive switched off.
			if (engine.sendConnectionInfo.serverMix) {
				if (engine.mmvvEngineManager != null) {
					if (!engine.mmvvEngineManager.serverMixEnabled || !engine.mmvvEngineManager.recvServerMixEnabled) {
						return; // serverMix の受信無効時は その同期だけだとデータが余っていくので、トンネルの受信も破棄する
					}
				}
			}

			// A registered callback takes the raw packet and skips all later filtering, including
			// the mute check and the counters.
			if (engine.RecvDataCallback != null) {
				engine.RecvDataCallback.Invoke (engine, data, seqnum, seqnum_sub, video_width, video_height, senderUserId, senderUserAppIntId);
				return;
			}
			if (engine.IsExistLocalMuteUser(senderUserAppIntId)) {
				return;
			}

			// A sender with no receive buffer index is dropped before any position or volume work.
			if (engine.FindRecvBufferIndex (senderUserId) < 0) { // recvAudioBuffer がなくても nearcast は全ての送信者からくる
				return;
			}

			if (engine.recvCastVoiceEnabled) {
				// When recvCastVoiceEnabled is set but the sender has no receive buffer, only
				// packets of at least 32 bytes go on. With it unset, every packet is dropped.
				if (!engine.IsExistRecvBuffer (senderUserId)) {
					if (data.Length < 32) { // indexing パケットは、RoomMember が見つからない状態でも受け付ける
						return;
					}
				}
			} else {
				return;
			}

			// 送信者情報検索
			RoomMember rm = null;
			// Matches by the app integer ID, the same key used for location lookup. A null result
			// affects both the stereo and the distance branches below.
			for (int i = 0; i < engine.members.Count; i++) {
				if (engine.members [i].appUserIntId == senderUserAppIntId) {
					rm = engine.members [i];
					break;
				}
			}
			// 位置情報検索
			Dictionary<uint, MMVVEngine.LocationInfo> locationInfos = engine.GetLocationInfos ();


			MMVVEngine.LocationInfo locationInfo = null;
			Vector3 senderPos;
			// The sender position comes from location info if present, then the member's own
			// position, and otherwise the origin.
			if (locationInfos != null && locationInfos.ContainsKey (senderUserAppIntId)) { // userIdだと再接続したときにkey mismatch になる
				locationInfo = locationInfos [senderUserAppIntId];
				senderPos = locationInfo.pos; // 外の方が良いと思ったが 位置情報がなくても聞こえてくるが、外だと初期位置に張り付く
			} else if(rm != null) {
				senderPos = rm.pos;
			} else {
				senderPos = Vector3.zero;
			}


			// stereoモードの場合の、左右音量計算
			float listenerLeftVolume = 0;
			float listenerRightVolume = 0;
			// Monaural gives full volume to both ears. Stereo with no known member leaves both at 0,
			// and so does any other method, which silences the packet.
			if (engine.listenerPlaybackMethod == MMVVEngine.PlaybackMethod.Monaural) {
				listenerLeftVolume = 1;
				listenerRightVolume = 1;
			} else if (engine.listenerPlaybackMethod == MMVVEngine.PlaybackMethod.Stereo && rm != null) {
				// cross 計算でやる
				Vector3 v1 = engine.listenerAtOrient.normalized;
				Vector3 v2 = (senderPos - engine.listenerPos).normalized;
				// The Y component of the cross product of the facing and sender directions in the
				// XZ plane; its sign picks which ear is reduced. For example, cross = -0.25 gives
				// left 1 - 0.5 = 0.5 and right 1.
				float cross = v1.x * v2.z - v1.z * v2.x;
				if (cross < 0) {
					listenerLeftVolume = 1.0f - Mathf.Abs (cross) * 2.0f;
					listenerRightVolume = 1.0f;
				} else {
					listenerLeftVolume = 1.0f;
					listenerRightVolume = 1.0f - Mathf.Abs (cross) * 2.0f;
				}
			}

			// パケット受信数をカウント
			engine.totalCastReceived++;
			engine.totalCastReceivedBytes += (uint)data.Length;

			// 存在距離による減衰の計算
			float distanceAttenuation = 0;
			if (engine.distanceAttenuationEnabled) {
				float audibleDistance = engine.audibleDistance;
				float conversationalDistance = engine.conversationalDistance;
				if (engine.mmvvEngineManager != null) {
					// With server mix on, the engine's distances are replaced by 1.0 and 0.8.
					if (engine.mmvvEngineManager.serverMixEnabled) { // サーバMIXありの場合は固定にしてる
						audibleDistance = 1.0f;
						conversationalDistance = 0.8f;
					}
				}

				// With attenuation enabled, an unknown sender keeps attenuation at 0, which
				// silences it.
				if (rm != null) {
					float distance = 0;
					if (locationInfo != null) {
						// The precomputed location distance takes precedence over the one computed
						// from positions.
						distance = locationInfo.distance;
					} else {
						distance = (senderPos - engine.listenerPos).magnitude; 
					}
					if (distance < audibleDistance) {
						if (distance < conversationalDistance) {
							distanceAttenuation = 1.0f;
						} else {
							if (audibleDistance > conversationalDistance) {
								// Linear falloff between the two distances. With conversational
								// 0.8 and audible 1.0, a distance of 0.9 gives 1 - 0.1 / 0.2 =
								// 0.5. At or beyond audibleDistance the value stays 0.
								distanceAttenuation = 1.0f - (distance - conversationalDistance) / (audibleDistance - conversationalDistance);
								if (distanceAttenuation < 0)
									distanceAttenuation = 0;
							}
						}
					}
				}
			} else {
				distanceAttenuation = 1;
			}

			AudioFormat castFormat = AudioFormat.AUDIOFORMAT_OPUS_40MS_24KHZ_MONO;
			// Any option value other than 0 to 3 keeps the Opus 40 ms default set above.
			if (options == 0) {
				castFormat = AudioFormat.AUDIOFORMAT_OPUS_40MS_24KHZ_MONO;
			} else if (options == 1) {
				castFormat = AudioFormat.AUDIOFORMAT_PCM_S16LE_24KHZ_MONO;
			} else if (options == 2) {
				castFormat = AudioFormat.AUDIOFORMAT_PCM_S8_24KHZ_MONO;
			} else if (options == 3) {
				castFormat = AudioFormat.AUDIOFORMAT_PCM_S16_12KHZ_MONO;
			}
			// Attenuation is passed once on its own and once multiplied into each ear's volume.
			engine.ReceiveEncodedBytes (senderUserId, senderUserAppIntId, seqnum, castFormat, data, distanceAttenuation, distanceAttenuation * listenerLeftVolume, distanceAttenuation * listenerRightVolume);
		}
			


		/*
		 * ユーザ位置情報変更を通知するメッセージのコールバック
		 * 
		 * conn 接続ID
		 * user_id サーバに接続に割り振られたユーザID
		 * x x m 1/10 で送られてくるので 10 で割った数字が その位置
		 * y y m 1/10 で送られてくるので 10 で割った数字が その位置
		 * z z m 1/10 で送られてくるので 10 で割った数字が その位置
		 */
		public static void recv_position_changed (long conn, uint user_id, uint user_app_int_id, int x, int y, int z)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null) return;

			// The member is created first so that the position update has an entry to act on.
			engine.EnsureRoomMember (user_id, -100, null, user_app_int_id, 3.0f); // 登録前に到着してちゃった場合があるので
			// Each coordinate arrives in tenths, so x = 25 becomes 2.5.
			engine.UpdateRoomMemberPosition (user_id, new Vector3(x / 10f, y / 10f, z / 10f));

		}

		/*
		 * サーバにJOINした時のコールバック (成功したとき)
		 * 
		 * conn 接続ID
		 * userId 接続に割り振られたパラメータ
		 * result 成功した時は OK またはそれ以外
		 */
		public static void recv_join_result (long conn, uint userId, ResultCode result)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if(engine == null) return;
			
			ActionLogger.DebugLogFormat ("recv_join_result() conn={0} : userId={1} : result={2}", conn, userId, result);
			
			// Only a successful result runs OnJoin, followed by the mic holder request. Any other
			// result is logged and otherwise ignored.
			if(result == ResultCode.RESULTCODE_OK){
				
				// MIC保持者リスト
				engine.OnJoin(conn, userId);
				// The reply to this request arrives in recv_mic_holder_list.
				Client.send_request_mic_holder_list(conn);
			}
		}

		/*
		 * MIC保持者リストを受け取るコールバック
		 * 
		 * conn 接続ID
		 * 対応するもののリスト
		 * struct MicHolder {
		 * 		uint user_id   ユーザID サーバ内部
		 *		byte[] app_user_id ユーザアプリ側用ID
		 * };
		 */
		public static void recv_mic_holder_list (long conn, MicHolder[] holders)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null)
				return;

			StringBuilder log = new StringBuilder ("recv_mic_list len:" + holders.Length);
			// The log is capped at the first four holders, but the whole array goes to
			// UpdateMicHolders.
			for (int i = 0; i < holders.Length && i < 4; i++) {
				log.Append (" ").Append (holders[i].user_id).Append (":")
					.Append (holders[i].app_user_id != null ? Encoding.UTF8.GetString (holders[i].app_user_id) : "");
			}
			ActionLogger.DebugLog (log.ToString ());
			engine.UpdateMicHolders(holders);

		}

		public static void recv_count_result (long conn, byte[] app_uid, uint member_num)
		{
		}

		/*
		 * 他のユーザがサーバに入ってきたとき通知するメッセージのコールバック (成功したとき)
		 * 
		 * conn 接続ID
		 * userId サーバに接続に割り振られたユーザID
		 * app_user_id ユーザが送信時に登録した文字列
		 * app_user_int_id ユーザが送信時に登録した整数
		 * app_data ユーザのアプリデータ (JSON)
		 */
		public static void recv_user_joined (long conn, uint user_id, byte[] app_user_id, uint app_user_int_id, byte[] app_data)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null)
				return;

			ActionLogger.DebugLog ("recv_user_joined " + user_id + " str:" + app_user_id);
			// 少し怪しい 送られて来る順番が不明だと
			engine.EnsureRoomMember (user_id, -100, Encoding.ASCII.GetString (app_user_id), app_user_int_id, 3.0f);
			// If the JSON fails to parse, the exception is logged and the member keeps its
			// previous appData.
			try {
				RoomMember rm = engine.GetRoomMember (user_id);
				if (rm != null) {
					if (app_data != null) {
						string json = Encoding.UTF8.GetString (app_data); 
						rm.appData = JsonUtility.FromJson<MMVVEngine.AppData> (json);
					}
				}
			} catch (System.Exception ex) {
				Debug.LogException (ex);
			}

		}

		/*
		 * ユーザが退出したことを通知するメッセージのコールバック
		 *
		 */
		public static void recv_user_left (long conn, uint user_id, byte[] app_user_id, uint app_user_int_id)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null)
				return;

			ActionLogger.DebugLog ("recv_user_left " + user_id);
			
			engine.DeleteRoomMember (user_id); // engine.list の書き換え

		}

		public static void recv_user_list_entry (long conn, uint uid, byte[] app_uid, uint app_user_int_id, byte[] app_data)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null)
				return;

			// The string app ID is read as ASCII, while app_data is read as UTF-8 JSON.
			string s = Encoding.ASCII.GetString (app_uid);

			ActionLogger.DebugLogFormat ("recv_user_list_entry() conn={0} : uid={1} : s={2}", conn, uid, s);

			// Each list entry is registered the same way as a joining user, so list entries and
			// join notices can arrive in either order.
			engine.EnsureRoomMember (uid, -100, s, app_user_int_id, 3.0f);
			try {
				RoomMember rm = engine.GetRoomMember (uid);
				if (rm != null) {
					if (app_data != null) {
						string json = Encoding.UTF8.GetString (app_data); 
						rm.appData = JsonUtility.FromJson<MMVVEngine.AppData> (json);
					}
				}
			} catch (System.Exception ex) {
				Debug.LogException (ex);
			}

		}


		public static void recv_app_data_updated (long conn, uint user_id, byte[] app_user_id, uint app_user_int_id, byte[] app_data)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null)
				return;

			ActionLogger.DebugLog ("recv_app_data_updated len:" + (app_data != null ? app_data.Length : 0));

			try {
				// Unlike the join handlers, this one does not create members, so updates for
				// unknown user IDs are ignored.
				RoomMember rm = engine.GetRoomMember (user_id);
				if (rm != null) {
					if (app_data != null) {
						string json = Encoding.UTF8.GetString (app_data); 
						rm.appData = JsonUtility.FromJson<MMVVEngine.AppData> (json);
					}
				}
			} catch (System.Exception ex) {
				Debug.LogException (ex);
			}

		}



		public static void recv_nearcast_circle_change(long conn, uint circle, uint ratio)
		{
			MMVVEngine engine = MMVVEngine.GetEngineByConn (conn);
			if (engine == null)
				return;

			// The ratio arrives in thousandths. For example, ratio = 500 gives 0.5, and a circle
			// of 100 then yields a revised radius of 50.
			engine.nearcastCircleRatio = (float)ratio / 1000f;

			// The original radius is stored before the revised radius is computed from it.
			engine.nearcastCircleRadiusOrg = circle;
			engine.nearcastCircleRadiusRev = engine.nearcastCircleRadiusOrg * engine.nearcastCircleRatio;
			Debug.Log (string.Format("recv_nearcast_circle_change() : circle={0} : ratio={1} ({2}) : circleRev={3}", circle, ratio, engine.nearcastCircleRatio, engine.nearcastCircleRadiusRev));
		}
	}
}
