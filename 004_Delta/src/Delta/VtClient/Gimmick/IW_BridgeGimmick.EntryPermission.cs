/*
 * Moves gimmick state between clients and gates travel to another event room. Velocity,
 * camera-switch and render-texture-camera commands are packed into byte buffers at fixed offsets
 * with MrsGen and sent through SendSynchronize; matching receive methods read the same offsets
 * back. Holder transforms and velocities are sent through per-holder priority factors that reuse
 * the shared holderTransform and holderVelocity fields, which the receive side also unpacks into.
 * Room travel runs as a callback chain: CheckAreaLogin calls CheckPassword, then EntryPermission,
 * then CheckPeriod, and only then joins the room, while ErrorHandling turns server error codes
 * into popups or a retry.
 */
using System.Collections.Generic;

using System;
using UnityEngine;
using UnityEngine.UI;
using MessagePack;

using ICSharpCode.SharpZipLib.Zip;

using IwSdk.Component.Gimmick;
using IwSdk.Common;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Environment;
using IwSdk.Anything;
using IwSdk.Common.Constant;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.AI;
using DG.Tweening;
using Random = UnityEngine.Random;
using Cinemachine;
using Valve.Newtonsoft.Json;
using UniRx;
using static IWPriorityFactor;
using Delta.Ui.Sequence;
using Delta.Network.Container;

namespace Delta.VtClient.Gimmick
{
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		#region Velocity

		/// <summary>
		/// 速度を取得する
		/// </summary>
		/// <param name="act"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		private Vector3 GetVelocity(IW_GimmickAction_SetVelocity act, GameObject target)
		{
			// A missing action or target yields a zero vector, so the caller gets no motion.
			if (act == null || target == null)
			{
				return Vector3.zero;
			}

			// dir stays zero if a transform direction is requested but the direction object is
			// null or the enum value matches no case; Add then returns the current velocity
			// unchanged and Replace returns zero.
			Vector3 dir = Vector3.zero;

			// Dir が指定されているかを見る
			if (act.isTransformDir_ == true)
			{
				// With isAnyTargetDir_ the axes come from the configured setDirTargetObject;
				// otherwise the target's own axes are used.
				GameObject dirTarget = (act.isAnyTargetDir_ == true) ? act.setDirTargetObject : target;
				if (dirTarget != null)
				{
					switch (act.velocityDirType_)
					{
						case IW_GimmickAction_SetVelocity.eTransFormDir.Forward: dir = dirTarget.transform.forward; break; // 前後
						case IW_GimmickAction_SetVelocity.eTransFormDir.Back: dir = -dirTarget.transform.forward; break; // 前後
						case IW_GimmickAction_SetVelocity.eTransFormDir.Right: dir = dirTarget.transform.right; break;   // 左右
						case IW_GimmickAction_SetVelocity.eTransFormDir.Left: dir = -dirTarget.transform.right; break;   // 左右
						case IW_GimmickAction_SetVelocity.eTransFormDir.Up: dir = dirTarget.transform.up; break;      // 上下
						case IW_GimmickAction_SetVelocity.eTransFormDir.Down: dir = -dirTarget.transform.up; break;      // 上下
					}
				}
			}
			else
			{
				dir = act.setVelocityDir_;
			}
			// setVelocityDir_ is not normalised here, so its length scales the result along with
			// setVelocityForce_.
			dir *= act.setVelocityForce_;

			// Example: Forward axis (0,0,1), force 5 and current velocity (1,0,0) give (1,0,5) in
			// Add mode and (0,0,5) in Replace mode. Without a Rigidbody the base is zero, so both
			// modes return dir.
			Rigidbody rigid = target.GetComponent<Rigidbody>();
			Vector3 vel = (rigid == null) ? Vector3.zero : rigid.velocity;

			// Any other set type leaves vel as the body's current velocity.
			switch (act.setVelocityType_)
			{
				case IW_GimmickAction_SetVelocity.eSetType.Add:				// 加算
					vel += dir;
					break;

				case IW_GimmickAction_SetVelocity.eSetType.Replace:			// 置き換え
					vel = dir;
					break;
			}

			return vel;
		}

		/// <summary>
		/// 座標情報の送信
		/// </summary>
		/// <param name="obj"></param>
		private void SendAddVelocity(GameObject obj, Vector3 velocity, Vector3 pos, ulong playerId, bool isBroadCast)
		{
			// Without a synchronize component on the object, nothing is sent.
			var gimSync = GetGimmickSynchronize(obj);
			if (gimSync == null)
			{
				return;
			}

			// The buffer is sized by the Add action type, allocated on first use and overwritten
			// on each later call. Layout: bytes 0-7 player id (u64), 8-19 velocity x,y,z (f32),
			// 20-31 position x,y,z (f32).
			if (addVelosityBuff_ == null)
			{
				addVelosityBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Add)];
			}
			
			//*****パケットに加速度データをセットする*****
			MrsGen.set_u64(addVelosityBuff_, (uint)0, playerId);
			// 加速度
			MrsGen.set_f32(addVelosityBuff_, (uint)8, velocity.x);
			MrsGen.set_f32(addVelosityBuff_, (uint)12, velocity.y);
			MrsGen.set_f32(addVelosityBuff_, (uint)16, velocity.z);
			// 場所
			MrsGen.set_f32(addVelosityBuff_, (uint)20, pos.x);
			MrsGen.set_f32(addVelosityBuff_, (uint)24, pos.y);
			MrsGen.set_f32(addVelosityBuff_, (uint)28, pos.z);

			//*****値をサーバーに送る*****
			SendSynchronize(gimSync, IW_GimmickActionType.Add, addVelosityBuff_, isBroadCast);
		}

		/// <summary>
		/// 速度情報受取処理
		/// </summary>
		/// <param name="obj">対象ｵﾌﾞｼﾞｪｸﾄ</param>
		/// <param name="data">受信データ</param>
		private void ReceiveVelocityData(IW_GimmickSynchronize obj, byte[] data)
		{
			// Reads the layout written by SendAddVelocity. A player id of 0 is treated as no
			// sender, and the packet is dropped.
			ulong playerID = MrsGen.get_u64(data, (uint)0);     // id受取

			if (obj != null && 0 < playerID) // 送信者がいるかどうかチェック
			{
				Vector3 vel = Vector3.zero;
				Vector3 pos = Vector3.zero;

				// 力を受け取る
				vel.x = MrsGen.get_f32(data, (uint)8);
				vel.y = MrsGen.get_f32(data, (uint)12);
				vel.z = MrsGen.get_f32(data, (uint)16);

				// 場所を受け取る
				pos.x = MrsGen.get_f32(data, (uint)20);
				pos.y = MrsGen.get_f32(data, (uint)24);
				pos.z = MrsGen.get_f32(data, (uint)28);

				// The decoded velocity and position go to SetVelocityData with the sender id.
				SetVelocityData(obj.gameObject, vel, pos, playerID);
			}
		}

		/// <summary>
		/// 加速度情報処理
		/// </summary>
		/// <param name="obj">対象ｵﾌﾞｼﾞｪｸﾄ</param>
		/// <param name="velocity">速度</param>
		/// <param name="pos">場所</param>
		/// <param name="playerId">実行者id</param>
		private void SetVelocityData(GameObject obj, Vector3 velocity, Vector3 pos, ulong playerId)
		{
			// A null object, or one without a Rigidbody, makes this a no-op.
			Rigidbody rigidbody = ((obj == null) ? null : obj.GetComponent<Rigidbody>());
			if (rigidbody != null)
			{
				IWLog.Log(">. user Idx: " + playerId.ToString() + " / " + IWClient.Instance.PlayerEntityID.ToString(), 4294967296ul); // デバッグログ書き出し

				// isKinematic is cleared before the velocity is written, as a kinematic body ignores
				// velocity; the body becomes dynamic here, so the velocity takes effect even if it was kinematic before.
				rigidbody.isKinematic = false;
				rigidbody.velocity = velocity;                     // 速度を反映
			}
		}
		#endregion

		public bool IsSetWorldAction
		{
			get { return isSetWorldAction_; }
			set { isSetWorldAction_ = value; }
		}

		public List<IW_GimmickAction_WorldChange> WorldChanges
		{
			get { return worldChanges_; }
		}

		public ParallelWarpGimmics[] WorldChangesInfo
		{
			get
			{
				return worldChangesInfo_;
			}
			set
			{
				worldChangesInfo_ = value;
			}
		}

		/// <summary>
		/// Opens a two-button confirm popup whose body has the caution colour formatted into it.
		/// The first button opens ticketURL; the cancel button has no callback and only closes.
		/// </summary>
		private void NotHaveTicket(string ticketURL)
		{
			Ui.Common.Common2ButtonPopup popup = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Ui.Common.Common2ButtonPopup;

			popup.Initialize
			(
				Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
				string.Format(Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_body"), Core.Utility.AppConfig.CautionTextColor),

				new Ui.Common.Common2ButtonPopup.Param
				(
					Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_button"),
					() =>
					{
						Core.Utility.DeltaUtility.OpenUrl(ticketURL);
					},
					true
				),

				new Ui.Common.Common2ButtonPopup.Param
				(
					Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
					null,
					true
				)
			);
		}

		/// <summary>
		/// Each step runs only from the previous step's success callback: password entry, then the
		/// room/allow request, then the period check, then unloading all sub-scenes and joining. A
		/// failed request goes to ErrorHandling. No cancel callback is passed, so cancelling the
		/// password popup ends the chain.
		/// </summary>
		private void CheckAreaLogin()
		{
			CheckPassword
			(
				() =>
				{
					EntryPermission
					(
						() =>
						{
							bool isValidEventPeriod = CheckPeriod();

							if (isValidEventPeriod == true)
							{
								Delta.SubScene.SubSceneManager.Instance.UnloadAll();
								// The join uses the password stored by CheckPassword and the world
								// change's spawn point. The event ticket info is copied to
								// UserInfoManager only in the join callback.
								Ui.World.RoomManager.Join(nextRoomInfo, nextRoomInfo.eventId.ToString(), (objects) =>
								{
									Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.eventTicketInfo = nextEventTiketInfo;
								}, nextEventAreaInfo.roomPassword, getWorldChangeInfo.spawnPointName_);
							}
						},
						ErrorHandling
					);
				}
			);
		}

		/// <summary>
		/// When the room needs a password, OK stores the typed text in
		/// nextEventAreaInfo.roomPassword before invoking action, so EntryPermission sends it.
		/// </summary>
		private void CheckPassword(System.Action action = null, System.Action cancel = null)
		{
			if (nextRoomInfo.needPassword)
			{
				Ui.Common.PopupCommonInput popupPassword = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true) as Ui.Common.PopupCommonInput;
				popupPassword.Initialize
				(
					Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
					Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
					new Ui.Common.PopupCommonInput.Param
					(
						Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
						() =>
						{
							nextEventAreaInfo.roomPassword = popupPassword.GetInputString();
							action?.Invoke();
						},
						true
					),
					new Ui.Common.PopupCommonInput.Param
					(
						Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
						() =>
						{
							cancel?.Invoke();
						},
						true
					)
				);

				// Input is limited to integer numbers.
				popupPassword.SetInputContentType(InputField.ContentType.IntegerNumber);

				// When the current character matches the room's characterId, the room's own
				// password is filled in and the field is locked, so OK goes straight through.
				if (nextRoomInfo.characterId == Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterId)
				{
					popupPassword.SetInputString(nextRoomInfo.roomPassword);
					popupPassword.SetInputInteractable(false);
				}
			}
			else
			{
				// A room with no password proceeds at once.
				action?.Invoke();
			}
		}

		private void EntryPermission(System.Action success = null, System.Action<int, Network.Container.ErrorContainer> failure = null)
		{
			// Builds the allow request from the target room uuid, the event id as text and
			// whatever password CheckPassword stored.
			var req = Network.Container.RoomAllowContainer.GetRequestData(
					nextEventAreaInfo.roomUuid,
					nextRoomInfo.eventId.ToString(),
					nextEventAreaInfo.roomPassword);

			// The parallel room number is added only when a parallel area move is flagged.
			if (Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag)
				req.AddField("parallel_room_num", Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.nextParallelID);
			
			Core.Utility.SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.StartRequest(
				"room/allow",
				Network.WebRequest.WebRequestManager.ReceiveType.Json,
				req,
				success,
				failure
			);
		}

		/// <summary>
		/// Each recognised error code first calls FailedNextRequest and then shows its own popup.
		/// PasswordNotMatch offers a retry that restarts the whole CheckAreaLogin chain, so the
		/// password prompt appears again.
		/// </summary>
		private void ErrorHandling(int errCode, Network.Container.ErrorContainer container)
		{
			switch (errCode)
			{
				case Network.WebRequest.WebRequestErrorcode.PasswordNotMatch:
					{
						Core.Utility.SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.FailedNextRequest();
						Ui.Common.Common2ButtonPopup popup = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true) as Ui.Common.Common2ButtonPopup;
						popup.Initialize(
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_1_1"),
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_1_2"),
							new Ui.Common.Common2ButtonPopup.Param(
								Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_1_3"),
								() =>
								{
									CheckAreaLogin();
								},
								true
							),
							new Ui.Common.Common2ButtonPopup.Param(
								Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
								() =>
								{
								},
								true,
								"se_common_cancel"
							)
						);
					}

					break;
				case Network.WebRequest.WebRequestErrorcode.EventWasOver:
					{
						Core.Utility.SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.FailedNextRequest();
						Ui.Common.PopupCommonOk popup = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok") as Ui.Common.PopupCommonOk;
						popup.Initialize(
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_1"),
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_2"),
							() =>
							{
							}
						);
					}

					break;
				case Network.WebRequest.WebRequestErrorcode.SGuestRoomNotFound:
					{
						Core.Utility.SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.FailedNextRequest();
						Ui.Common.PopupCommonOk popup = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok") as Ui.Common.PopupCommonOk;
						popup.Initialize(
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_4_1"),
							() =>
							{
							}
						);
					}

					break;
				case Network.WebRequest.WebRequestErrorcode.NeedEventTicket:
					{
						Core.Utility.SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.FailedNextRequest();
						Ui.Common.PopupCommonOk popup = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok") as Ui.Common.PopupCommonOk;
						popup.Initialize(
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_5_1"),
							() =>
							{
							}
						);
					}
					break;
				default:
					// Unrecognised codes fall back to the manager's default failure handling.
					Network.WebRequest.WebRequestManager.DefaultFailureHandling(errCode, container);
					break;
			}
		}

		/// <summary>
		/// Compares the game unix time with the ticket's start and end dates. Null and empty
		/// strings count as unset. If only the end date is set, no check is made and the period
		/// counts as valid.
		/// </summary>
		private bool CheckPeriod()
		{
			long currentTime = Core.Utility.SingletonMonoBehaviour<Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime();
			bool isValidPeriod = true;

			EventStatus status = EventStatus.Hold;

			if ((nextEventTiketInfo.startDate ?? "") != "" && (nextEventTiketInfo.endDate ?? "") != "")
			{
				DateTime start = DateTime.Parse(nextEventTiketInfo.startDate);
				DateTime end = DateTime.Parse(nextEventTiketInfo.endDate);

				// Both bounds are inclusive failures. At exactly the start second the status is
				// Before, and at exactly the end second it is After. If both tests hit, After wins
				// because it is assigned last.
				if (currentTime <= Core.GameTime.GameTimeManager.GetUnixTimeByDataTime(start))
				{
					status = EventStatus.Before;
					isValidPeriod = false;
				}

				if (currentTime >= Core.GameTime.GameTimeManager.GetUnixTimeByDataTime(end))
				{
					status = EventStatus.After;
					isValidPeriod = false;
				}
			}
			else if ((nextEventTiketInfo.startDate ?? "") != "" && (nextEventTiketInfo.endDate ?? "") == "")
			{
				// With only a start date there is no upper bound.
				DateTime start = DateTime.Parse(nextEventTiketInfo.startDate);

				if (currentTime <= Core.GameTime.GameTimeManager.GetUnixTimeByDataTime(start))
				{
					status = EventStatus.Before;
					isValidPeriod = false;
				}
			}

			// The listed account grades may enter before the start. The grade is read from
			// UserInfoManager's current eventTicketInfo, not from nextEventTiketInfo. They get no
			// bypass once the status is After.
			if (status == EventStatus.Before)
			{
				switch ((Network.Container.AccountGrade)Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.eventTicketInfo.accountGrade)
				{
					case Network.Container.AccountGrade.PrecedeUser:
					case Network.Container.AccountGrade.Exhibitor:
					case Network.Container.AccountGrade.Developer:
					case Network.Container.AccountGrade.Staff:
					case Network.Container.AccountGrade.Owner:
					case Network.Container.AccountGrade.Master:

						return true;
				}
			}

			if (isValidPeriod == false)
			{
				// An invalid period shows an error popup and clears worldRequested_ before
				// returning false, and CheckAreaLogin then skips the join.
				Ui.Common.PopupCommonOk popup = Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as Ui.Common.PopupCommonOk;
				popup.Initialize(
					Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
					Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_6_3")
					);

				worldRequested_ = false;

				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs only when both singletons exist. The ticket info is placed in the static
		/// ReferenceTicketInfo just for the BackToTicketMenu call and reset to null right after.
		/// </summary>
		private void InLobby()
		{
			if (Core.Utility.SingletonMonoBehaviour<Ui.GameMenu.MainScene>.HasInstance && Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.HasInstance)
			{
				Ui.GameMenu.MainMenu.ReferenceTicketInfo = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.eventTicketInfo;
				Core.Utility.SingletonMonoBehaviour<Ui.GameMenu.MainScene>.Instance.BackToTicketMenu();
				Ui.GameMenu.MainMenu.ReferenceTicketInfo = null;
			}
		}

		/// <summary>
		/// For each entry in WorldChangesInfo, finds a WorldChanges gimmick with the same name that
		/// is placed in the current parallel room, and redirects it to the entry's destination room
		/// key and parallel id. The key is cleared to an empty string.
		/// </summary>
		public void SetWorldChangesGimmick()
		{
			if (WorldChangesInfo == null)
				return;

			bool parallelChanged = false;
			// The current parallel id falls back to 0 when the MoveManager instance or its room
			// allow data is missing.
			int currentParallelId = Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance?.roomAllowData?.parallelRoomNum ?? 0;
			foreach (var roomInfo in WorldChangesInfo)
			{
				foreach (var worldChangeGimmic in WorldChanges)
				{							
					if ((roomInfo.gimmickName == worldChangeGimmic.gimmickName_) && (roomInfo.gimmickPutRoomParallelId == currentParallelId))
					{
						worldChangeGimmic.changeWorldKey_ = "";
						worldChangeGimmic.changeWorldName_ = roomInfo.gimmickDestinationRoomKey;
						worldChangeGimmic.parallelId_ = roomInfo.gimmickDestinationRoomParallelId;
						parallelChanged = true;
					}
					// Only the first match per entry is rewritten. The flag is reset after the
					// inner loop so the next entry can match again.
					if (parallelChanged)
						break;
				}
				parallelChanged = false;
			}
		}

		/// <summary>
		/// スイッチカメラのカメラを指定して実行する
		/// </summary>
		/// <param name="gimmick"></param>
		/// <param name="id"></param>
		public void OverrideSwitchCameraAction(IW_GimmickBase gimmick, int id)
		{
			// Only the first trigger and its first SwitchCamera action are used. Setting current
			// before ExecuteTrigger makes that run use camera id.
			List<GameObject> triggerObjects = gimmick.GetTriggerList();

			if (triggerObjects != null && 0 < triggerObjects.Count)
			{
				List<IW_GimmickActionCluster> listGimAct = triggerObjects[0].GetComponent<IW_GimmickTriggerCluster>().FindAction(IW_GimmickActionType.SwitchCamera);

				if (listGimAct != null && 0 < listGimAct.Count)
				{
					IW_GimmickAction_SwitchCamera gimAct = (IW_GimmickAction_SwitchCamera)listGimAct[0];

					// ギミックのカメラをアクティブにする
					gimAct.current = id;

					ExecuteTrigger(gimmick, gimAct);
				}
			}
		}

		/// <summary>
		/// カメラ制御
		/// </summary>
		/// <param name="obj"></param>
		private void ActiveGimmickCamera(IW_GimmickAction_SwitchCamera obj, int opr)
		{
			// A negative opr resets the bank to its default camera. Nothing happens when the
			// action, cameraBank_ or its IW_SceneCameraBank is missing.
			if (obj != null)
			{
				if (cameraBank_ != null)
				{
					IW_SceneCameraBank bank = cameraBank_.GetComponent<IW_SceneCameraBank>();
					if (bank != null)
					{
						if (opr < 0)
						{
							bank.ResetGimmickActiveCamera();
						}
						else
						{
							bool bFind = false;
							// An index past the end or a null entry only logs a warning. Example:
							// with 3 cameras, opr 3 warns and leaves the active camera as it was.
							if (obj.cameras.Count > opr)
							{
								Camera obj_camera = obj.cameras[opr];
								if (obj_camera != null)
								{
									bank.SetGimmickActiveCamera(obj_camera);
									bFind = true;
								}
							}

							if (!bFind)
							{
								IWLog.Warning("IW_GimmickAction_SwitchCamera:Camera not found " + opr, 1ul);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// カメラ操作を送信する
		/// </summary>
		/// <param name="obj"></param>
		private void SendCameraOperate(GameObject obj, int id, uint seqId)
		{
			if (obj != null)
			{
				IW_GimmickSynchronize gimSync = GetGimmickSynchronize(obj);
				if (gimSync)
				{
					// Layout: byte 0 active flag, bytes 1-4 camera id (i32), bytes 5-8 seqId
					// (u32). Not broadcast.
					byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SwitchCamera)];

					MrsGen.set_bool(buffer, (uint)0, true);                 // アクティブかどうか
					MrsGen.set_i32(buffer, (uint)1, id);                    // idを送る
					MrsGen.set_u32(buffer, (uint)5, seqId);                 // seqIdを送る

					SendSynchronize(gimSync, IW_GimmickActionType.SwitchCamera, buffer, false);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SwitchCamera : " + obj);
				}
			}
		}

		/// <summary>
		/// カメラ情報受取処理
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="data"></param>
		private void RecieveSwitchCamera(IW_GimmickSynchronize obj, byte[] data)
		{
			// Reads the layout written by SendCameraOperate; the id and seqId are read only when
			// the active flag is set.
			bool isActive = MrsGen.get_bool(data, (uint)0);					// アクティブかどうか

			if (isActive)
			{
				int cameraId = MrsGen.get_i32(data, (uint)1);               // カメラIDを受け取る
				uint seqId = MrsGen.get_u32(data, (uint)5);                 // seqIdを受け取る

				List<GameObject> triggerObjects = obj.gameObject.GetComponent<IW_GimmickBase>().GetTriggerList();
				if (triggerObjects != null)
				{
					foreach (GameObject tObj in triggerObjects)
					{
						if (tObj.GetComponent<IW_GimmickTriggerCluster>() != null)
						{
						}
					}
				}
			}
		}

		#region Holder操作同期

		// Send
		private void SendTransform(IW_HolderSynchronize sync)
		{
			if (sync != null)
			{
				// The AttachHolder packet goes out once per holder, on the first call. Setting
				// HolderInfoChanged stops it from being sent again.
				if (sync.HolderInfoChanged == false)	// 送ttないと初回だけHolder情報が送れない
				{
					byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AttachHolder)];
					MrsGen.set_bool(buffer, (uint)0, true);                 // アクティブかどうか

					SendSynchronize(sync, IW_GimmickActionType.AttachHolder, buffer, false);
					sync.HolderInfoChanged = true;
				}

				IWPriorityFactor factor = null;
				// The transform and velocity factors are registered at the sync offsets of their
				// action types, so each update below writes into its own slot.
				ushort offsetTr = sync.GetOffset((IW_GimmickActionType)SERVER_ADD_BYTE);
				ushort offsetVel = sync.GetOffset(IW_GimmickActionType.SetPositionRotation);
				// One priority factor is created per holder and cached in holderPFs, so later
				// calls update the same factor.
				if (!holderPFs.ContainsKey(sync))
				{
					factor = new IWPriorityFactor();
					factor.AddFactor<IWPriorityFactor.Transform>(offsetTr, 0.1f);
					factor.AddFactor<IWPriorityFactor.TransformVelocity>(offsetVel, 0.1f);
					holderPFs.Add(sync, factor);
				}
				else
				{
					factor = holderPFs[sync];
				}

				// holderTransform is a shared scratch field. It is overwritten for each holder
				// before being pushed into that holder's factor.
				holderTransform.Pos = sync.transform.position;
				holderTransform.Rot = sync.transform.eulerAngles;
				factor.UpdateValue(offsetTr, holderTransform);
				SendSynchronizewithPF(sync, (IW_GimmickActionType)SERVER_ADD_BYTE, factor, false);

				// Velocity is sent only for holders with a Rigidbody; others send the transform
				// alone.
				if (sync.HolderRigidBody != null)
				{
					holderVelocity.Velocity = sync.HolderRigidBody.velocity;
					holderVelocity.AngularVelocity = sync.HolderRigidBody.angularVelocity;
					holderVelocity.MaxAngularVelocity = sync.HolderRigidBody.maxAngularVelocity;
					factor.UpdateValue(offsetVel, holderVelocity);
					SendSynchronizewithPF(sync, IW_GimmickActionType.SetPositionRotation, factor, false);
				}
			}
		}

		// Receive
		private void RecieveSyncHolderInfo(IW_GimmickSynchronize obj, byte[] data)
		{
			// Only IW_HolderSynchronize objects are handled; other sync objects are ignored.
			IW_HolderSynchronize holderSync = obj as IW_HolderSynchronize;

			if (holderSync)
			{
				bool isActive = MrsGen.get_bool(data, (uint)0);                 // アクティブかどうか

				if (isActive)
				{
					// The holder is told about its info only when the active flag is set.
					holderSync.RecieveHolderInfo();
				}
			}
		}

		// Receive
		private void RecieveTransform(IW_GimmickSynchronize obj, byte[] data)
		{
			IW_HolderSynchronize holderSync = obj as IW_HolderSynchronize;
			if (holderSync)
			{
				// Unpacks into the shared holderTransform field, which SendTransform also writes,
				// and passes its values on at once.
				Unpack(ref holderTransform, data);
				holderSync.RecieveTransform(holderTransform.Pos, holderTransform.Rot);
			}
		}

		// Receive
		private void RecieveTransformVelocity(IW_GimmickSynchronize obj, byte[] data)
		{
			IW_HolderSynchronize holderSync = obj as IW_HolderSynchronize;
			if (holderSync)
			{
				// Same pattern as RecieveTransform, using the shared holderVelocity field.
				Unpack(ref holderVelocity, data);
				holderSync.RecieveTransformVelocity(holderVelocity.Velocity, holderVelocity.AngularVelocity, holderVelocity.MaxAngularVelocity);
			}
		}


		#endregion


		#region ターゲットテクスチャーカメラを制御する(ギミック単位)
		/// <summary>
		/// ターゲットテクスチャーカメラのアクティブに関する操作を送る
		/// </summary>
		/// <param name="act"></param>
		/// <param name="isActive"></param>
		public void SetTargetTextureCameraActiveAction(IW_GimmickAction_TargetTextureCameraActive act, bool[] isActive)
		{
			// A null action or flag array returns without effect.
			if (act == null || isActive == null)
			{
				return;
			}

			// The gimmick is found from the action's transform; if none is attached, the call is
			// dropped before the flags are stored.
			GameObject triggerObject = IW_GimmickTriggerCluster.FindGimmickBaseAttached(act.transform);
			IW_GimmickBase gimmick = (triggerObject == null) ? null : triggerObject.GetComponent<IW_GimmickBase>();
			if (gimmick == null)
			{
				return;
			}

			// The flag array is stored on the action itself before the shared action path runs.
			act.active = isActive;
			TargetTextureCameraActiveAction(gimmick, act);

		}


		/// <summary>
		/// ターゲットテクスチャーカメラのアクティブに関する操作を実行する
		/// </summary>
		/// <param name="cameraList"></param>
		/// <param name="isActive"></param>
		private void ActiveTargetTextureCamera(List<Camera> cameraList, bool[] isActive, IW_GimmickAction_TargetTextureCameraActive act)
		{
			// At most 16 cameras are toggled, matching the send limit. isActive must have at least
			// that many entries. A null camera is skipped but still uses its index.
			for (int i = 0; i < cameraList.Count && i < 16; ++i)
			{
				if (cameraList[i] != null)
				{
					cameraList[i].enabled = isActive[i];
				}
			}

			// After toggling, the action's streaming target, if any, is told to refresh its
			// monitor render texture.
			if (act != null && act.TargetStreamingOBS != null)
			{
				act.TargetStreamingOBS.SetMonitorRenderTexture(act);
			}
		}


		/// <summary>
		/// ターゲットテクスチャーカメラの制御コマンドを送信する
		/// </summary>
		/// <param name="cameraList"></param>
		/// <param name="isActive"></param>
		private void SendTargetTextureCamera(List<Camera> cameraList, bool[] isActive, IW_GimmickAction_TargetTextureCameraActive action, bool isBroadCast)
		{
			if (action != null)
			{
				int triggerIdx = 0;
				int actionIdx = 0;

				// The trigger and action indices are sent instead of object references, so a
				// receiver can locate the same action. If they cannot be resolved, nothing is
				// sent.
				GameObject triggerObject = IW_GimmickTriggerCluster.FindGimmickBaseAttached(action.transform);
				IW_GimmickBase gimmick = (triggerObject == null) ? null : triggerObject.GetComponent<IW_GimmickBase>();
				if (gimmick == null || gimmick.GetGimmickActionListIdx(action, out triggerIdx, out actionIdx) == false)
				{
					return;
				}


				IW_GimmickSynchronize gimSync = GetGimmickSynchronize(triggerObject);
				if (gimSync)
				{
					byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.TargetTextureCameraActive)];

					MrsGen.set_bool(buffer, (uint)0, true);											// アクティブかどうか
					MrsGen.set_i32(buffer, (uint)1, triggerIdx);                                     // カメラid(先頭)
					MrsGen.set_i32(buffer, (uint)5, actionIdx);                                      // カメラid(前面)
					// Layout: byte 0 active flag, 1-4 trigger index, 5-8 action index, 9-12 camera
					// count capped at 16, then one bool per camera from byte 13. Example: 20
					// cameras send count 16, with flags in bytes 13-28.
					MrsGen.set_i32(buffer, (uint)9, (cameraList.Count > 16) ? 16 : cameraList.Count);       // カメラの数

					for (int i = 0; i < cameraList.Count && i < 16; i++)			// 送信できる最大数を考慮する
					{
						MrsGen.set_bool(buffer, (uint)13 + (uint)i, isActive[i]);	// 全部のアクティブをセットする
					}

					SendSynchronize(gimSync, IW_GimmickActionType.TargetTextureCameraActive, buffer, isBroadCast);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_TargetTextureCameraActive : " + triggerObject);
				}
			}
		}

		#endregion
	}
}
