/*
 * Decodes incoming sync packets for one networked entity and hands each one to the handler for its
 * NearcastType. It also builds and reads voice-chat debug messages sent by unicast, and forwards
 * name-plate and voice-chat display calls to the namePlate component. ReceiveInitData slices one
 * initial buffer by each type's numeric value and feeds every slice through ReceiveData, the same
 * path that live packets take. Outgoing state goes through EntityNearcastwithPF, which asks
 * priorityFactor whether to send, and then through EntityNearcast or EntityBroadcast, which raise
 * OnNearcast. The display methods share the isNamePlateActive flag: SetNamePlateActive and
 * SetVoiceChatIconActive write it, and the camera-distance toggle reads it.
 */
using System.Linq; // Skip, ToArray
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.World;
using Delta.Avatar;

using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.VtClient.Gimmick;
using ImageDistribution;
using System.Linq.Expressions;

namespace Delta.Network.RealTime
{
	public partial class MunObjSync : MonoBehaviour
	{
		/// <summary>
		/// サブゲームプレイヤーライン共有カメラからの
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_ofs"></param>
		private void RpcReceive_ShareCameraStop(byte[] _data, uint _ofs)
		{
			// Layout from _ofs: u16, 64-byte uuid, 64-byte target uuid, i32 name length, device
			// name of that length, then an i32 source value. With _ofs 0 and a 10-byte name, the
			// length is read at 130, the name at 134 and the source value at 144.
			var uuid = "";
			var targetUuid = "";
			var deviceName = "";
			var len = 0u;
			var resultLen = 0;//共有カメラソースのサイズ
			// resultLen is replaced by the trailing i32 below, so only that later value reaches
			// the source type.
			resultLen = (int)MrsGen.get_u16(_data, _ofs);	_ofs += 2;
			MrsGen.get_str(_data, _ofs, ref uuid, 64);			_ofs += 64;
			MrsGen.get_str(_data, _ofs, ref targetUuid, 64);	_ofs += 64;//共有カメラ送信先
			len = (uint)MrsGen.get_i32(_data, _ofs);		_ofs += 4;
			MrsGen.get_str(_data, _ofs, ref deviceName, len);	_ofs += len;//デバイス名
			resultLen = (int)MrsGen.get_i32(_data, _ofs);   _ofs += 4;  //ソースサイズ
			// The device name is recorded before any uuid check, so the sender's own packet
			// updates it as well.
			SingletonMonoBehaviour<ShareContentManager>.Instance.curSharedCameraAndScreenGimmickName = deviceName;

            var myUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			// The client whose login uuid matches the sender does nothing further.
			if (myUUID != uuid)
            {
				// A device name with no matching gimmick ends the handling here.
				var gimmickObj = IW_BridgeGimmick.instance.GetTargetShareCameraGimmick(deviceName);
				if (gimmickObj != null)
				{
					// Only clients other than the target may close the view. The target skips
					// straight to stopping the stream below.
					if (myUUID != targetUuid)
                    {
						//自分が共有先じゃなかったら共送ストップ
						var targetList = IW_BridgeGimmick.instance.shareCameraPlayAreaIntoUserUuidDict;

                        if (targetList.ContainsKey(deviceName))
                        {
							// The view closes only when the dictionary entry for this device name
							// holds this client's uuid. A missing key or another uuid leaves the
							// view open.
							if (targetList[deviceName] == myUUID)
                            {
								//共有カメラのソースタイプ変更
								var contents = new ShareContentManager.LiveCameraAndScreenParam((ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType)resultLen);
								var param = new ShareContentManager.ContentParam(ShareContentManager.ContentType.ShareCamera, contents);
								SingletonMonoBehaviour<ShareContentManager>.Instance.ShareStopView(param);
							}
                        }
                    }

					// This runs for every non-sender client that has the gimmick, including the
					// target.
					var imageDistribution = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;

					// Webcam sharing is checked first. Screen sharing is stopped only when webcam
					// sharing is not enabled, so at most one stop call runs per packet.
					if (imageDistribution.IsShareWebCamEnabled(gimmickObj))
					{
						SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareWebCam(gimmickObj);
					}
					else if (imageDistribution.IsShareMonitorScreenEnabled(gimmickObj))
					{
						SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareMonitorScreen(gimmickObj);
					}
				}
            }		
		}

		/// <summary>
		/// Voicechat Send
		/// </summary>
		public void RpcSend_VoiceChatDebug_Request(string to_uuid,VoiceChatDebugger.DebugId debugId)
        {
			//リクエストを送付してきた対象
			var from_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			// 70 bytes is the leading u16 (2), the 64-byte uuid slot and the 4-byte debug id.
			byte[] data = new byte[70];
			uint offset = 0;

			//フォーマット情報用リモートプロシージャイベント番号分
			MrsGen.set_u16(data, offset, 0);
			offset += 2;
			//送信元UUID 64byte
			MrsGen.set_str(data, offset, from_uuid, 64);
			offset += 64;
			MrsGen.set_i32(data, offset, (int)debugId);
			offset += sizeof(Int32);
			// A target uuid with no room entry means the request is not sent, and nothing reports
			// it.
			var info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
			if (info != null)
			{
				// The room entry's characterId is widened to ulong to address the unicast.
				OnUserUnicast((ulong)info.characterId, 995, data);
			}
		}

		/// <summary>
		/// Reads the same 70-byte layout written by RpcSend_VoiceChatDebug_Request. The 64-byte
		/// uuid is the requester's, which VoiceChatDebugger.Request receives with the debug id.
		/// </summary>
		private void RpcRecv_VoiceChatDebug_Request(byte[] _data, uint _ofs)
		{
			var uuid = "";
			var format_num = 0u;
			format_num = MrsGen.get_u16(_data, _ofs);
			_ofs += 2;
			MrsGen.get_str(_data, _ofs, ref uuid, 64);//リクエスト送信先
			_ofs += 64;
			VoiceChatDebugger.DebugId debugId = (VoiceChatDebugger.DebugId)MrsGen.get_i32(_data, _ofs);
			_ofs += 4;
			VoiceChatDebugger.Request(uuid,debugId);
		}

		public void RpcSend_VoiceChatDebug_Info(string to_uuid, string debugInfo)
		{
			// The declared size is the UTF-8 byte count plus 4. For "abc" that is 3 + 4 = 7, and
			// the buffer below is 2 + 64 + 4 + 7 = 77 bytes.
			uint debugInfoSize = (uint)(MrsGen.UTF8.GetByteCount(debugInfo) + sizeof(Int32));
			//レスポンスの送り先
			var from_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			byte[] data = new byte[sizeof(Int16) + 64 + sizeof(UInt32) + debugInfoSize];
			uint offset = 0;

			//フォーマット情報用リモートプロシージャイベント番号分
			MrsGen.set_u16(data, offset, 0);
			offset += 2;
			//送信元UUID 64byte
			MrsGen.set_str(data, offset, from_uuid, 64);
			offset += 64;
			// The size field holds the padded figure, and the text is written into a slot of that
			// same size.
			MrsGen.set_u32(data, offset, debugInfoSize);
			offset += sizeof(UInt32);
			MrsGen.set_str(data, offset, debugInfo, debugInfoSize);

			var info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
			if (info != null)
			{
				OnUserUnicast((ulong)info.characterId, 996, data);
			}
		}

		private void RpcRecv_VoiceChatDebug_Info(byte[] _data, uint _ofs)
		{
			var fromUuid = "";
			var format_num = 0u;
			format_num = MrsGen.get_u16(_data, _ofs);
			_ofs += 2;
			MrsGen.get_str(_data, _ofs, ref fromUuid, 64);//リクエスト送信先
			_ofs += 64;
			// The reader takes the size field as the slot length for the text, matching the
			// writer.
			var size = MrsGen.get_u32(_data, _ofs);
			_ofs += sizeof(Int32);
			var info = "";
			MrsGen.get_str(_data, _ofs, ref info, size);
			VoiceChatDebugger.OutDebugInfo(info);
		}


		/*No277対応
		 *NearCast、BroadCastで送られてくる名前はUUIDに変換する
		*/
		private string NameToUUIDConvert(string uuid)
        {
            // Returns a display name, not a uuid: the room entry's name when one exists. With no
            // room entry, a uuid equal to the login uuid returns the local name plate's name. Any
            // other case logs an error and returns "".
            var characterName = "";
            var roomUserInfo = RoomInfoManager.Instance.GetRoomUserinfo(uuid);
            if (roomUserInfo == null)
            {
                //datasenderから送られてくるのは、自身のユーザーネームで来てるので、変換
                var myUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                if (myUUID == uuid)
                    return GetPlayerName();
            }
            // Reached with a null room entry only for uuids that are not the login uuid, so
            // characterName becomes "" and the error path follows.
            characterName = roomUserInfo?.name ?? "";
            if (!string.IsNullOrEmpty(characterName))
            {
                return characterName;
            }

            Debug.LogError("ユーザー名取得失敗");
            return "";
        }
 
		/// <summary>
		/// facre等のシンクに使う　アバターのパラメーターを取得する
		/// </summary>
		protected void SetAvatarParam(GameObject gObj)
		{
			// The AvatarParameter search runs once. After it is cached, later calls skip it, and a
			// null gObj does nothing.
			if (gObj && avatarParam == null)
				avatarParam = gObj.GetComponentInChildren<AvatarParameter>();
		}


		protected void SetOtherPlayer()
		{
            // OtherPlayer is fetched only for a plate that is not the self player, and only once.
            // The plate is then given the same reference.
            if (namePlate != null &&
                namePlate.isSelfPlayer == false && otherPlayer == null)
			{
                otherPlayer = GetComponent<Avatar.OtherPlayer>();
                namePlate.otherPlayer = otherPlayer;
			}
		}

        /// <summary>
        /// Fetches lazily. The result stays null for the self player or when there is no name
        /// plate.
        /// </summary>
        protected Avatar.OtherPlayer GetOtherPlayer()
		{
			if (otherPlayer == null)
			{
				SetOtherPlayer();
			}
			return otherPlayer;
		}
		
		
		public void ReceiveInitData(byte[] data)
		{
			// The flag is set before any slice is handled, so handlers called below already see it
			// as true.
			receivedInitData = true;
			// Enum.GetValues returns the members in ascending numeric order. The loop stops at
			// MAX_, so only types below it are fed in.
			foreach(NearcastType type in Enum.GetValues(typeof(NearcastType)))
			{
				if (type == NearcastType.MAX_)
					break;
				// The type's numeric value serves as the byte offset into the init buffer. A type
				// whose value is 10 receives data from byte 10 to the end, and an offset past the
				// end yields an empty array.
				ushort offset = (ushort)type;
				ReceiveData(offset, data.Skip(offset).ToArray());
			}
		}
		
		public void ReceiveData(ushort offset, byte[] data)
		{
			// For the local player's own entity, types listed in ignoreSelfNearcastTypes_ are
			// dropped before the switch.
			if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
			{
				if (ignoreSelfNearcastTypes_ != null && ignoreSelfNearcastTypes_.Contains((NearcastType)offset))
				{
					return;
				}
			}
			
			NearcastType type = (NearcastType)offset;
			switch (type)
			{
                // Layout: i32 character id, 50-byte public asset, 50-byte uuid, i32 gender,
                // 16-byte device type, 124 bytes in all.
                case NearcastType.AVATAR_BINCODE:
                    {
                        string deviceType = "";
                        string publicAsset = "";
                        string uuid = "";
                        uint ofs = 0;
                        int characterId = MrsGen.get_i32(data, ofs); ofs += 4;
                        MrsGen.get_str(data, ofs, ref publicAsset, 50); ofs += 50;
                        MrsGen.get_str(data, ofs, ref uuid, 50); ofs += 50;
                        int gender = MrsGen.get_i32(data, ofs); ofs += 4;
                        MrsGen.get_str(data, ofs, ref deviceType, 16); ofs += 16;
                        RpcRecv_CharacterCreate(characterId, publicAsset, uuid, gender, deviceType);
                        return;
                    }
                case NearcastType.AVATAR_TRANSFORM:
                    {
                        // The transform uses the last received avatarHeight, which is zero until a
                        // height packet arrives.
                        IWPriorityFactor.Unpack(ref avatarT, data);
                        RpcRecv_TransformSync(avatarT.Pos, Quaternion.Euler(avatarT.Rot), avatarT.moveType, avatarHeight);
                        return;
                    }
                case NearcastType.AVATAR_HEIGHT: // No.489 身長変更をⅰ系アクションに伝播させるため
                    {
                        // The height is read from byte 0. The last transform is then reapplied, so
                        // the new height takes effect without waiting for a transform packet.
                        avatarHeight = MrsGen.get_f32(data, 0);
                        avatarJumpProcess.OptimizeJumpHeight(MoveManager.DEFAULT_HEIGHT, avatarHeight);
                        RpcRecv_TransformSync(avatarT.Pos, Quaternion.Euler(avatarT.Rot), avatarT.moveType, avatarHeight);
                        return;
                    }
                case NearcastType.MOTION_PARAMS:		//動作量
                    {
                        RpcRecv_MotionParam(avatarObj, data);
						return;
                    }
                case NearcastType.FULL_SYNC_SIZE:
					{
						// When emotes are disabled, break leaves the switch, and the packet
						// reaches neither the emote handler nor the default branch.
						if (!AppConfig.Instance.EmoteEnabled) break;

						RpcRecv_EmoteMotion(avatarObj, data, 0);
						return;
					}
                case NearcastType.CAMERA_POS:			//顔カメラ
                    {
						// Position and rotation packets each update their own half. Each one
						// reapplies the camera using the last value of the other half.
						IWPriorityFactor.Unpack(ref cameraPos, data);
						RpcRecv_CameraSync(avatarObj, cameraPos, Quaternion.Euler(cameraEuler));
						return;
                    }
                case NearcastType.CAMERA_ROT:
                    {
						IWPriorityFactor.Unpack(ref cameraEuler, data);
						RpcRecv_CameraSync(avatarObj, cameraPos, Quaternion.Euler(cameraEuler));
						return;
                    }
                case NearcastType.LEFT_HAND_POS:
                    {
						// Limb values are offsets from the avatar: position adds to avatarT.Pos,
						// and the Euler angles add to avatarT.Rot before conversion. A hand at
						// (0,1,0) on an avatar at (5,0,5) is placed at (5,1,5).
						IWPriorityFactor.Unpack(ref leftHandPos, data);
						if (avatarParam && (leftHandPos != Vector3.zero)) // 最大-2桁で送信後、ズレを検出にすると、ゼロが来る
						    avatarParam.SetLeftHand(leftHandPos + avatarT.Pos, Quaternion.Euler(leftHandEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.LEFT_HAND_ROT:
                    {
						// The rotation packet is applied only once a non-zero position has been
						// stored, so a rotation received first waits for its position.
						IWPriorityFactor.Unpack(ref leftHandEuler, data);
						if (avatarParam && (leftHandPos != Vector3.zero))
						    avatarParam.SetLeftHand(leftHandPos + avatarT.Pos, Quaternion.Euler(leftHandEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.LEFT_FOOT_POS:
                    {
						// Same offset rule and zero-position gate as the hand cases.
						IWPriorityFactor.Unpack(ref leftFootPos, data);
						if (avatarParam && (leftFootPos != Vector3.zero)) 
						    avatarParam.SetLeftFoot(leftFootPos + avatarT.Pos, Quaternion.Euler(leftFootEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.LEFT_FOOT_ROT:
                    {
						IWPriorityFactor.Unpack(ref leftFootEuler, data);
						if (avatarParam && (leftFootPos != Vector3.zero))
						    avatarParam.SetLeftFoot(leftFootPos + avatarT.Pos, Quaternion.Euler(leftFootEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.RIGHT_HAND_POS:
                    {
						// Mirrors the left hand: a zero offset is skipped.
						IWPriorityFactor.Unpack(ref rightHandPos, data);
						if (avatarParam && (rightHandPos != Vector3.zero)) // 最大-2桁で送信後、ズレを検出にすると、ゼロが来る
						    avatarParam.SetRightHand(rightHandPos + avatarT.Pos, Quaternion.Euler(rightHandEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.RIGHT_HAND_ROT:
                    {
						IWPriorityFactor.Unpack(ref rightHandEuler, data);
						if (avatarParam && (rightHandPos != Vector3.zero))
						    avatarParam.SetRightHand(rightHandPos + avatarT.Pos, Quaternion.Euler(rightHandEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.RIGHT_FOOT_POS:
                    {
						// Same pairing as the other limbs. Each half reapplies with the latest
						// stored value of the other half.
						IWPriorityFactor.Unpack(ref rightFootPos, data);
						if (avatarParam && (rightFootPos != Vector3.zero)) 
						    avatarParam.SetRightFoot(rightFootPos + avatarT.Pos, Quaternion.Euler(rightFootEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.RIGHT_FOOT_ROT:
                    {
						IWPriorityFactor.Unpack(ref rightFootEuler, data);
						if (avatarParam && (rightFootPos != Vector3.zero))
						    avatarParam.SetRightFoot(rightFootPos + avatarT.Pos, Quaternion.Euler(rightFootEuler + avatarT.Rot));
						return;
                    }
                case NearcastType.IK_SYNC:			//手足IK
                    {
						// The IK flag is a single bool at byte 0.
						RpcRecv_IKSync(avatarObj, MrsGen.get_bool(data, 0));
						return;
                    }
                case NearcastType.MIC:					//マイク
                    {
						RpcRecv_MicIcon(data);
						return;
                    }
                case NearcastType.CAM:					//カメラ
                    {
						RpcRecv_CamIcon(data);
						return;
                    }
                case NearcastType.CAM_FLIP:				// カメラ反転
                    {
						RpcRecv_CamFlip(data);
						return;
                    }
                case NearcastType.CAM_RESOLUTION:		// カメラ解像度
				    {
						RpcRecv_CamResolution(data);
						return;
                    }
                case NearcastType.DEFAULTAVATAR_LASTUPDATETIME: //No.57
                    {
						// Handlers here receive the whole slice with offset 0, because each packet
						// type carries only its own payload.
						RpcRecv_DefaultAvatarLastUpdateTime(data, 0);
						return;
                    }
                case NearcastType.AR_MODE:
                    {
						RpcRecv_ARMode(data);
						return;
                    }
                case NearcastType.EMOTE_ACTION:	//モーション 
				    {
						if (!AppConfig.Instance.EmoteEnabled) break;

						RpcRecv_EmoteAction(data, 0);
						return;
				    }
                case NearcastType.TIP_EFFECT:
                    {
						RpcRecv_TipEffect(data, 0);
						return;
                    }
                case NearcastType.CHARACTER_INFO:
                    {
						// RpcRecv_CharacterInfo sets UserID and CharacterID before its first
						// await, so the cast check below uses the values just received.
						RpcRecv_CharacterInfo(data, 0);
						var myInfo = UserInfoManager.getInstance?.UserInfo;
						//ホストのみ行う
						if (myInfo != null && myInfo.IsCast(UserID))
						{
						    // Only a client whose user info counts this UserID as cast adds the
						    // entity's CharacterID to the display-limit ignore list.
						    SingletonMonoBehaviour<AvatarDisplayLimit>.Instance.AddIgnoreCharacterUuid(CharacterID);
						}
						return;
                    }
				case NearcastType.VELOCITY_INFO:
					{
						RpcRecv_ObjectVelocitySync(data);
						return;
					}
				case NearcastType.PARENT_INFO:
					{
						RpcRecv_ParentInfoSync(data);
						return;
					}
				case NearcastType.JUMP_INFO:
					{
						RpcRecv_JumpInfo(data);
						return;
					}
				case NearcastType.MOVE_LR_INPUT:
					{
						RpcRecv_MovelrInputInfo(data);
						return;
					}
				case NearcastType.CHANGE_AUTHORITY:
					{
						RpcRecv_ChangeAuthorityInfo(data);
						return;
					}
				case NearcastType.MOVE_SPEED_RATE:
					{
						RpcRecv_MoveSpeedRate(data);
						return;
					}
				case NearcastType.FACE_ICON_VERSION:
					{
						RpcRecv_FaceIconVersion(data);
						return;
					}
				case NearcastType.CHAIR_SYNC:
					{
						RpcRecv_ChairSync(data);
						return;
					}
                case NearcastType.VRM_SYNC:
                    {
                        RpcRecv_VRMIsSync(data, 0);
                        return;
					}
                case NearcastType.WAITING_LINE_HOST_SYNC:
                    {
                        RpcReceive_SyncHost(data, 0);
                        return;
					}
                case NearcastType.WAITING_LINE_JOIN_GUEST:// 待ち行列へ参加通知(NearCast送信）
                    {
                        RpcReceive_JoinWaitingLine(data, 0);
                        return;
					}
                case NearcastType.WAITING_LINE_EXIT:// 待機行列退場(NearCast送信）
                    {
                        RpcReceive_WaitingLineExit(data, 0);
                        return;
					}
                case NearcastType.WAITING_LINE_GUEST_REMOVE:// 待機行列から対象のゲストを削除(ホスト以外がホストへ依頼のNearCast送信）
                    {
                        RpcReceive_WaitingLineGuestRemove(data, 0);
                        return;
					}
                case NearcastType.CAST_LEVEL_UP:// 一時スタッフ権限昇格(NearCast送信）
                    {
                        RpcRecv_CastLevelUp(data, 0);
                        return;
					}
                case NearcastType.DEFAULT_AVATAR_CHANGED:
                    {
                        var uuid = "";
                        // The whole payload is the uuid string, and its slot length is the buffer
                        // length.
                        MrsGen.get_str(data, 0, ref uuid, (uint)data.Length);
                        RpcRecv_DefaultAvatarChanged(uuid);
                        return;
                    }
				case NearcastType.CHANGE_STAFF:// 運営ガード
				{
					// Layout: u64 time at 0, then a 64-byte slot at 8 holding a u32 length and the
					// uuid text from byte 12, then the staff bool at byte 72.
					uint sofs = 0;
					uint len = 0;
					string characterUuid = "";
					MrsGen.get_u64(data, sofs); sofs += 8;//時刻情報取得
					len = MrsGen.get_u32(data, sofs);
					// The offset moves a fixed 64 bytes past the slot start, whatever the length
					// says.
					characterUuid = MrsGen.UTF8.GetString(data, (int)sofs + 4, (int)len); sofs += 64;//uuid取得
					bool isStaff = MrsGen.get_bool(data,sofs);// データとしてスタッフステータスが送られてくる
					sofs += 1;

					// スタッフステータスが立った場合の処理
					if (isStaff)
					{
						// A user already in the room is registered at once under the room name.
						// Otherwise the name comes from a profile/detail request, and registration
						// happens in its callback.
						var info = RoomInfoManager.Instance.GetRoomUserinfo(characterUuid);
						if (info != null)
						{
							// 一時スタッフ情報登録(ゲストスタッフ)
							RoomInfoManager.Instance.AddStaffInfos(new StaffInfo(
								StaffInfo.RoleId.Cast,
								StaffInfo.GradeId.Guest,
								characterUuid,
								info.name
							));
						}
						else
						{
							BaseRequestData requestData = ProfileDetailContainer.GetRequestData(characterUuid);
							SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
								"profile/detail",
								WebRequestManager.ReceiveType.Json,
								requestData,
								delegate ()
								{
									// Registration is skipped when the response carries no
									// character.
									var detailInfo = ProfileDetailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText).__dat?.character;
									if (detailInfo != null)
									{
										// 一時スタッフ情報登録
										RoomInfoManager.Instance.AddStaffInfos(new StaffInfo(
											StaffInfo.RoleId.Cast,
											StaffInfo.GradeId.Guest,
											characterUuid,
											detailInfo.name
										));
									};
								});
						}
					}
					else
					{
						// 運営ガード情報削除
						RoomInfoManager.Instance.DeleteStaffInfos(characterUuid);
					}

					// ユーザー情報更新
					SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterUuid);
					// break rather than return, so the display update above runs for both the add
					// and the delete path.
					break;
				}
				// From here on, each case delegates with offset 0 and breaks.
				case NearcastType.PRIVATEVOICECHAT_APPLY:
					RpcReceive_PrivateVoiceChat_Apply(data, 0);
					break;
				case NearcastType.PRIVATEVOICECHAT_LEAVE:
					RpcReceive_PrivateVoiceChat_Leave(data, 0);
					break;
				case NearcastType.VOICECHATSTATE:
					RpcReceive_VoiceChatState(data, 0);
					break;
				case NearcastType.COMMUNICATION_HEART:
					RpcReceive_CommunicationHeart(data, 0);
					break;
				case NearcastType.PROFILE_TRADE_APP_SEND:
					RpcReceive_ProfileTradeApp(data, 0);
					break;
				case NearcastType.PROFILE_TRADE_APP_SEND_COMP:
					RpcReceive_ProfileTradeAppComp(data, 0);
					break;
				case NearcastType.LOUDSPEAKERVOICECHAT_GRANT:
					RpcReceive_LoudSpeakerVoiceChatGrant(data, 0);
					break;
				case NearcastType.LOUDSPEAKERVOICECHAT_RELEASE:
					RpcReceive_LoudSpeakerVoiceChatRelease(data, 0);
					break;	
				case NearcastType.PRIVATE_SPEAK_AREA_STATE:
					RpcReceive_PrivateSpeakAreaState(data, 0);
					break;
				case NearcastType.SHAREPDFCONTENTS_START:
					RpcReceive_StartSharePDFContents(data, 0);
					break;
				case NearcastType.SHAREPDFCONTENTS_START_BROADCAST:
					RpcReceive_StartSharePDFContentsByBroadCast(data, 0);
					break;
				case NearcastType.SHAREPDFCONTENTS_STOP:
					RpcReceive_StopSharePDFContents(data, 0);
					break;
				case NearcastType.SHAREPDFCONTENTS_STOP_BROADCAST:
					RpcReceive_StopSharePDFContentsByBroadcast(data, 0);
					break;
				case NearcastType.PRIVATETEXTCHAT_REQUEST:
					RpcReceive_PrivateTextChat_Request(data, 0);
					break;
				case NearcastType.PRIVATETEXTCHAT_ACCEPT:
					RpcReceive_PrivateTextChat_Accept(data, 0);
					break;
				case NearcastType.PRIVATETEXTCHAT_REJECT:
					RpcReceive_PrivateTextChat_Reject(data, 0);
					break;
				case NearcastType.LOUDSPEAKERVOICECHAT_CHATMESSAGE:
					RpcReceive_LoudSpeakerVoiceChatMessage(data, 0);
					break;
				case NearcastType.LOUDSPEAKERVOICECHAT_CHATCANCELMESSAGE:
					RpcReceive_LoudSpeakerVoiceCancelMessage(data, 0);
					break;
				case NearcastType.RAISEDHANDTEXT:
					RpcReceive_RaisedHandText(data, 0);
					break;
				case NearcastType.SHARECAMERA_PLAY:
					RpcReceive_ShareCameraPlay(data, 0);
					break;
				case NearcastType.SHARECAMERA_STOP:
					RpcReceive_ShareCameraStop(data, 0);
					break;
				case NearcastType.VOICECHATDEBUG_REQUEST:
					RpcRecv_VoiceChatDebug_Request(data, 0);
					break;
				case NearcastType.VOICECHATDEBUG_INFO:
					RpcRecv_VoiceChatDebug_Info(data, 0);
					break;
				// These VRM types are accepted and ignored, which keeps them out of the capture
				// handler in the default branch.
				case NearcastType.VRM_BLINKER_ENABLE:
                case NearcastType.VRM_FACERIG:
                case NearcastType.VRM_FACERIG_MOUTH:
				case NearcastType.VRM_HEAD:
					break;
				default:
				{
					// Any type not listed above goes to NetworkPlayerManager's CaptureMotion with
					// its original offset. With no capture component the packet is dropped.
					MunCaptureMotionSync captureMotion = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.CaptureMotion;
					if (captureMotion == null) return;
					captureMotion.RecieveData(offset, data);
				}
				break;
			}
		}
		
		private bool EntityNearcastwithPF(MunObjSync.NearcastType type, bool force=false)
		{
			// type→priorityFactorのshareType変換
			ushort shareType = (ushort)(type);
			float pf = 0;
			// SendRequest decides whether to send now and fills pf. force is passed through
			// unchanged.
			if (priorityFactor.SendRequest(shareType, ref pf, force))
			{
				var data = priorityFactor.GetSendBuffer(shareType);
				// A null send buffer counts as not sent, even after SendRequest agreed.
				if (data != null)
				{
					EntityNearcast(type, data, pf);
					return true;			// 送った
				}
			}
			return false;					// 送らない
		}

        public void EntityNearcast(NearcastType type, byte[] data, float pf = 0)
        {
			if (OnNearcast != null)				// delegate、登録されていない場合は[null]。データの無い初期化時にも行われる。
			{
				// isHost is true only when user info exists and counts this entity's UserID as
				// cast. Missing data gives false.
				bool isHost = UserInfoManager.getInstance == null ? false : 
					UserInfoManager.getInstance.UserInfo != null ? UserInfoManager.getInstance.UserInfo.IsCast(UserID) : false;

				// The fifth argument is true only for AVATAR_TRANSFORM packets.
				OnNearcast(this, (ushort)type, pf, data,
							type == NearcastType.AVATAR_TRANSFORM,
							isHost);
			}
		}
		
		public void EntityBroadcast(NearcastType type, byte[] data, float pf = 0)
		{
			if (OnNearcast != null)
			{
				// Same event as EntityNearcast, except the last argument is always true.
				OnNearcast(this, (ushort)type, pf, data,
							type == NearcastType.AVATAR_TRANSFORM,
							true);
			}
		}


		public void CreateVoiceChatInfo(string character_uuid)
		{
			// Passes the parallel-staff state, so the plate can build its voice-chat info with it.
			namePlate?.CreateVoiceChatInfo(character_uuid, IsParallelStaff());
		}

        public Image GetFacePicture()
		{
			return namePlate?.GetFacePicture();
		}

		public Image GetWebCamera()
        {
			return namePlate?.GetWebCamera();
        }

		public void SetPlayerNamePlateDataInfo()
        {
			namePlate?.SetPlayerNamePlateDataInfo();
        }

		/// <summary>
		/// 名前表示枠のアクティブ状態の更新
		/// </summary>
		/// <param name="active"></param>
		public void SetNamePlateFrameActive(bool active)
        {
			// The icon is refreshed from the stored isNamePlateActive, not from the active
			// argument, and with force left at true.
			namePlate?.SetNameFrameActive(active);
			SetVoiceChatIconActive(isNamePlateActive);
		}

		/// <summary>
		/// ボイスチャットの表示情報の作成
		/// </summary>
		/// <param name="voiceChatMode"></param>
		/// <param name="channelId"></param>
		/// <param name="primary_connectionType"></param>
		/// <param name="secondary_connectionType"></param>
		public void SetVoiceChatInfo(UserInfoManager.VoiceChatMode voiceChatMode, string channelId, MMVVServiceManager.ConnectionType primary_connectionType = MMVVServiceManager.ConnectionType.None, MMVVServiceManager.ConnectionType secondary_connectionType = MMVVServiceManager.ConnectionType.None)
        {
			// The same refresh runs after a voice-chat info change, so the parallel-staff hiding
			// below is reapplied.
			namePlate?.SetVoiceChatInfo(voiceChatMode, channelId, primary_connectionType, secondary_connectionType);
			SetVoiceChatIconActive(isNamePlateActive);
		}

		/// <summary>
		/// マイクのミュート状態の表示変更
		/// </summary>
		/// <param name="active"></param>
		/// <param name="force"></param>
		public void SetVoiceChatInfoMicMuted(bool active, bool force = false)
        {
			namePlate?.SetVoiceChatInfoMicMuted(active, force);
		}
		public void SetVoiceChatInfoCamMuted(bool active)
		{
			namePlate?.SetVoiceChatInfoCamMuted(active);
		}
		public void SetVoiceChatInfoCamFlip(bool flipH, bool flipV)
		{
			namePlate?.SetVoiceChatInfoCamFlip(flipH, flipV);
		}
		public void SetVoiceChatInfoCamResolution(int w, int h)
		{
			namePlate?.SetVoiceChatInfoCamResolution(w, h);
		}

		/// <summary>
		/// 共感ハート情報の設定
		/// </summary>
		/// <param name="heartId"></param>
		public void SetCommunicatorHeartId(Delta.Avatar.Communicator.HeartId heartId)
        {
			namePlate?.SetCommunicatorHeartId(heartId);
			SetVoiceChatIconActive(isNamePlateActive);
        }

		/// <summary>
		/// ボイスチャットアイコンの表示状態を返す
		/// </summary>
		/// <returns></returns>
		public bool IsVoiceChatIconActive()
        {
			return namePlate?.IsVoiceChatIconActive() ?? false;
		}

		/// <summary>
		/// ボイスチャットのアクティブ状態の更新
		/// </summary>
		/// <param name="active"></param>
		/// <param name="force"></param>
		public void SetVoiceChatIconActive(bool active, bool force = true)
        {
			// Only with force false is a repeat of the stored value skipped. The default force
			// true always proceeds.
			if (!force && active == isNamePlateActive)
            {
				return;
            }

			// The flag is stored before the staff check. A hidden staff icon therefore still
			// records the requested state, for callers that read the flag.
			isNamePlateActive = active;

			var partitionCount = 0;
			// partitionCount is non-zero only when the current event area is parallel and room
			// allow data exist. With parallelRoomNum 3 and IsParallelStaff true, the method
			// returns without touching the plate.
			if (RoomInfoManager.Instance._nowEventAreaInfo != null && RoomInfoManager.Instance._nowEventAreaInfo.isParallel && MoveManager.Instance.roomAllowData != null)
				partitionCount = MoveManager.Instance?.roomAllowData?.parallelRoomNum ?? 0;
			if (partitionCount > 0 && IsParallelStaff())
			{
				// 分室時のスタッフはアイコン非表示
				return;
			}
			namePlate?.SetVoiceChatIconActive(active);
		}

		/// <summary>
		/// 名前表示のアクティブ状態を返す
		/// </summary>
		/// <returns></returns>
		public bool IsNamePlateActive()
        {
			return namePlate?.IsNamePlateActive() ?? false;
		}

		/// <summary>
		/// 名前表示（全体メッセージ）のアクティブ状態の更新
		/// </summary>
		/// <param name="active"></param>
		public void SetNamePlateActive(bool active, bool force = true)
        {
			// The plate is updated first and the flag second. The default force true always
			// reapplies.
			if (force || active != isNamePlateActive)
			{
				SetNamePlateActiveOnly(active);
				isNamePlateActive = active;
			}
		}

		private void SetNamePlateActiveOnly(bool active)
        {

            //デバッグ情報
            if (namePlate == null && SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange && active == false)
            {
                Debug.Log("NamePlateToHide_Error：namePlate is null");
                ActionLogger.Message("NamePlateToHide_Error：namePlate is null");
            }

            //デバッグ情報
			var isNamePlateHideError = false;
            // The config flags are checked per entity type: other players against
            // showOtherNamePlate, the local player against showPlayerNamePlate.
            if ((AppConfig.Instance.showOtherNamePlate == false &&
				EntityType == ENTITY_TYPE.OtherPlayerCharacter) ||
				(AppConfig.Instance.showPlayerNamePlate == false &&
				EntityType == ENTITY_TYPE.MyPlayerCharacter))
            {
				//SetVoiceChatInfo(bool前でもnamePlateがfalseになるので、ボイスチャット内のAnchoredPositionの修正に対応できるよう別で追加
				namePlate?.SetVoiceChatIconActive(false);

				namePlate?.SetNamePlateActive(false,false);
				isNamePlateHideError = true;
			}

			//isSecondTimeをあまり使いたくないが、
			//もともとnamePlateのaciveがfalseのときに　そのまま強制的にtrueしている使い方しかできないので、
			//名前のshowオフのとき　たまにtrueにならんので、メンテナンスのときまで。
			//一度trueにしてから
			//falseするための二度押し用として使う。
			if (isNamePlateHideError && namePlate != null)
			{
				namePlate.isSecondTime = true;
			}

			// The requested state is applied after any forced hide, whether the config hides or
			// shows plates.
			namePlate?.SetNamePlateActive(active, false);
			namePlate?.SetVoiceChatIconActive(active);

			if (isNamePlateHideError && namePlate != null)
			{
				// isSecondTime is cleared again, so it is raised only for the two calls above.
				namePlate.isSecondTime = false;
			}
		}

		/// <summary>
		/// ユーザー名のアクティブ状態の更新
        /// ※カメラとの距離判定用
		/// </summary>
		/// <param name="active"></param>
		public void SetNamePlateActiveByCameraDistance(bool active)
		{
			// Distance changes the plate only while it is logically active. The flag is left as
			// is, so SetNamePlateActive still governs the stored state.
			if (isNamePlateActive == true)
            {
				namePlate?.SetNamePlateActive(active, false);
				namePlate?.SetVoiceChatIconActive(active);
			}
		}

		/// <summary>
		/// ユーザー名を返す
		/// </summary>
		/// <returns></returns>
		public string GetPlayerName()
        {
			// Returns null when there is no name plate.
			return namePlate?.GetName();
		}

        /// <summary>
        /// ユーザー名を設定する
        /// </summary>
        /// <param name="name"></param>
        /// <param name="uuid"></param>
		public void SetPlayerName(string name,string uuid)
        {
            namePlate?.SetName(name, uuid);
		}

		/// <summary>
		/// プロフィールコメントの設定
		/// </summary>
		/// <param name="comment"></param>
		public void SetPlayerComment(string comment)
        {
			namePlate?.SetCommentText(comment, true);
		}

		/// <summary>
		/// ARモード設定
		/// </summary>
		/// <param name="mode"></param>
		public void SetARMode(bool mode) 
		{
			namePlate?.SetARMode(mode);
		}

		/// <summary>
		/// ビルボード変更対応
		/// 名前使いまわし
		/// </summary>
        public void SetScalingOfBillboard()
        {
            // Does nothing when there is no billboard.
            billboard?.SizeScaling();
        }

		public void UpdateUserBaseInfoDisplay()
		{
			// Calls the plate's display controller directly. A null namePlate skips the call.
			namePlate?.userBaseInfoDisplayController.Update();
		}
	}
}
