/*
 * Handles several gimmick features of the bridge. It shows textures in a full-screen popup and
 * routes inquiry-server results into receivers' flag stores, either locally or as synchronized
 * byte packets. It also syncs live-video operation times, gates local-notify actions behind a
 * permission request in edit mode, resets all per-world state, and requests network entities for
 * created objects. Inquiry results are queued in waitingInquiryList_: Arrive_NFT fills in a result
 * and CheckInquiryServer later dispatches it. Entity creation is two-step: CreateRequestEntity or
 * RequestDynamicObjectEntity queues a REQUESTRIST_, and CreateEntityResult matches each server
 * reply to it by data size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;
using UnityEngine.UI;
using Valve.Newtonsoft.Json.Linq;
using Debug = UnityEngine.Debug;


namespace Delta.VtClient.Gimmick{

	public partial class IW_BridgeGimmick :MonoBehaviour{
		/// <summary>
		/// Forwards the content and optional close callback to the ShareContentManager singleton,
		/// which builds the popup.
		/// </summary>
		private void SetSharaContentsView(ShareContentManager.ContentParam contentParam, System.Action closeAction = null)
		{
			SingletonMonoBehaviour<ShareContentManager>.Instance.CreateShareContentPopup(contentParam, closeAction);
		}

		/// <summary>
		/// The popup is created once and cached in imageFullView, so Initialize runs only on that
		/// first call. Later calls reuse the popup, and their closeAction and bankId are not
		/// applied.
		/// </summary>
		public void SetSingleImageView(Texture2D putTexture, System.Action closeAction = null, int bankId = -1, string path = "")
		{
			if (imageFullView == null)
			{
				imageFullView = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/Popup_FullScreenTexture", false, false);
				imageFullView.GetComponentInChildren<Popup_FullScreenTexture>().Initialize(bankId, null, closeAction, true);
			}

			// The texture update runs only when Popup_FullScreenTexture sits on the popup root
			// itself, whereas Initialize above searched the children too.
			if (imageFullView != null && imageFullView.TryGetComponent<Popup_FullScreenTexture>(out Popup_FullScreenTexture imageFullViewItem))
			{
				// Rebuilds the sprite only if none exists yet or it shows a different texture, so
				// repeating the same texture does no work.
				if (imageFullViewItem.Replace.sprite == null || imageFullViewItem.Replace.sprite.texture != putTexture)
				{
					// A null texture falls back to a 1x1 size for the rect and scale below.
					Vector2 texSize = putTexture == null ? Vector2.one : new Vector2(putTexture.width, putTexture.height);

					Vector3 putPosition = new Vector3(0.0f, 0.0f, 0.0f);
					Transform parent = imageFullView.transform.Find("BG");
					float convScale = 1.0f;
					if (parent != null && parent.gameObject.TryGetComponent<Image>(out Image background))
					{
						Vector2 bgSize = new Vector2(background.rectTransform.rect.width, background.rectTransform.rect.height);
						// Fits the longer side to the background. Landscape 2000x1000 on a
						// 1920x1080 BG gives 1920/2000 = 0.96, and the height becomes 960, which
						// fits. Portrait 1000x2000 gives 1080/2000 = 0.54. Square textures take
						// the height branch.
						if (texSize.x > texSize.y)
						{
							convScale = bgSize.x / texSize.x;
						}
						else
						{
							convScale = bgSize.y / texSize.y;
						}
					}
					else
					{
						// Without a BG image, convScale stays 1 and the texture is shown at its
						// native pixel size.
						Debug.LogError("BG missing");
					}
					// The pivot is Vector2.zero, i.e. bottom-left. The image keeps its pixel size,
					// and the fit scale goes on its parent, which is also moved back to the
					// origin.
					imageFullViewItem.Replace.sprite = Sprite.Create(putTexture, new Rect(0, 0, texSize.x, texSize.y), Vector2.zero);
					imageFullViewItem.Replace.GetComponent<RectTransform>().sizeDelta = new Vector2(texSize.x, texSize.y);

					imageFullViewItem.Replace.transform.parent.localScale = new Vector3(convScale, convScale, 1.0f);
					imageFullViewItem.Replace.transform.parent.localPosition = putPosition;
				}
			}
		}
		#region ※InquiryServer
		/// <summary>
		/// Write-only; the list is supplied from outside and dropped by ExitInquiryServer.
		/// </summary>
		public List<IW_GimmickAction_InquiryServer> InquiryServerActionList { set { inquiryServerActions_ = value; } }

		void ExitInquiryServer()
		{
			inquiryServerActions_ = null;
		}

		/// <summary>
		/// Counts each active, enabled action's RequestIntervalCounter down by Time.deltaTime and
		/// clamps at zero; for example, 0.01 minus 0.016 becomes 0. Inactive actions keep their
		/// counter frozen. Then every waiting inquiry whose ResultJSON has been filled is
		/// dispatched and removed, while empty ones stay for a later call.
		/// </summary>
		void CheckInquiryServer()
		{
			if(inquiryServerActions_ != null)
			{
				for(int ix = 0; ix < inquiryServerActions_.Count; ix++)
				{
					if(inquiryServerActions_[ix] != null && inquiryServerActions_[ix].isActiveAndEnabled && inquiryServerActions_[ix].RequestIntervalCounter > 0.0f)
					{
						inquiryServerActions_[ix].RequestIntervalCounter -= Time.deltaTime;
						if(inquiryServerActions_[ix].RequestIntervalCounter <= 0.0f) { inquiryServerActions_[ix].RequestIntervalCounter = 0.0f; }
					}
				}
			}
			
			// Runs backwards so RemoveAt does not shift entries that are still unvisited.
			for(int ix = waitingInquiryList_.Count - 1; ix >= 0; ix--)
			{
				if(!string.IsNullOrEmpty(waitingInquiryList_[ix].ResultJSON))
				{
					waitingInquiryList_[ix].function_?.Invoke(waitingInquiryList_[ix].ResultJSON, waitingInquiryList_[ix].waitingAction_, waitingInquiryList_[ix].CastType);
					// Removed even when function_ is null, so a result without a handler is
					// discarded.
					waitingInquiryList_.RemoveAt(ix);
				}
			}
		}

		/// <summary>
		/// Resets each receiver's flag-store temporary values and then pushes them. Over the
		/// network this happens only for non-Local cast types while in a room, with broadcast only
		/// for Broadcast; otherwise the values are stored locally.
		/// </summary>
		void InquiryServerClearOperation(IW_GimmickBase gimmick, IW_GimmickAction_InquiryServer action)
		{
			foreach(GameObject child in action.GetReceiver())
			{
				if(child == null) { continue; }
			
				if(child.TryGetComponent<IW_ValueCheckFlagStore>(out IW_ValueCheckFlagStore flagStoreItem))
				{
					flagStoreItem.SetTemporaryInitializeValue();
					if(gimmick.CastType != IW_CastType.Local && IWClient.Instance.inRoom)
					{
						SendInquiryServer(child, flagStoreItem.TemporaryArray, gimmick.CastType == IW_CastType.Broadcast);
					}
					else
					{
						SetInquiryServer(child, flagStoreItem.TemporaryArray);
					}
				}
			}
		}

		/// <summary>
		/// Looks up only keyName and logs the token at error level; no flag store is touched.
		/// </summary>
		void ApplyFlagFromresult(IW_GimmickAction_InquiryServer rThis, JObject jsonData, string keyName, int arrayIndex, string flagName)
		{
			if(jsonData.TryGetValue(keyName, out JToken token))
			{
				Debug.LogError("token = " + token.ToString());
			}
		}

		/// <summary>
		/// Null objects or objects without IW_ValueCheckFlagStore are ignored.
		/// </summary>
		void SetInquiryServer(GameObject obj, byte[] data)
		{
			if(obj != null && obj.TryGetComponent<IW_ValueCheckFlagStore>(out IW_ValueCheckFlagStore gimmickComponent))
			{
				gimmickComponent.StoreValue(data);
			}
		}

		/// <summary>
		/// Packet layout: byte 0 is a true marker, and the payload is copied from offset 1. The
		/// buffer size comes from sync.GetEachSize, so Array.Copy throws if send.Length + 1 exceeds
		/// it.
		/// </summary>
		void SendInquiryServer(GameObject obj, byte[] send, bool isBroadCast)
		{
			if(obj != null)
			{
				IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
				if(sync)
				{
					byte[] buffer = new byte[sync.GetEachSize(IW_GimmickActionType.InquiryServer)];
					MrsGen.set_bool(buffer, 0, true);
					Array.Copy(send, 0, buffer, 1, send.Length);
					SendSynchronize(sync, IW_GimmickActionType.InquiryServer, buffer, isBroadCast);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetScheduleOffset : " + obj);
				}
			}
		}

		/// <summary>
		/// A true marker means a payload follows. At most 128 bytes are copied after the marker:
		/// 129 bytes give 128, 65 give 64, and 200 give 128 with the rest ignored. A false marker
		/// instead calls FirstDirty on the object's flag store.
		/// </summary>
		void RecieveInquiryServer(IW_GimmickSynchronize obj, byte[] data)
		{
			if(MrsGen.get_bool(data, 0) == true)
			{
				int length = 128;
				if(data.Length < 129) { length = data.Length - 1; }
				
				byte[] received = new byte[length];
				Array.Copy(data, 1, received, 0, length);
				SetInquiryServer(obj.gameObject, received);
			}
			else
			{
				if(obj != null && obj.TryGetComponent<IW_ValueCheckFlagStore>(out IW_ValueCheckFlagStore flagStoreItem))
				{
					flagStoreItem.FirstDirty();
				}
			}
		}

		/// <summary>
		/// For each receiver with a flag store, finds the named slot for the given type and reads
		/// its current value. Only when the read succeeds and the value differs is the slot
		/// rewritten and the whole temporary array sent or stored. The val argument must be boxed
		/// as exactly int, float or string to match paramType, or the unboxing cast throws
		/// InvalidCastException.
		/// </summary>
		void ApplyInquiryResult(IW_ValueCheckBase.CheckTarget paramType, IW_GimmickAction_InquiryServer rThis, string flagName, object val, IW_CastType casttype)
		{
			foreach (GameObject child in rThis.GetReceiver())
			{
				if(child == null) { continue; }

				if(child.TryGetComponent<IW_ValueCheckFlagStore>(out IW_ValueCheckFlagStore flagStoreItem))
				{
					int assign = -1;
					bool isComapre_valid = false;
					bool isComapre_isSame = false;
					switch(paramType)
					{
						case IW_ValueCheckBase.CheckTarget.Int:
							assign = flagStoreItem.GetIntFlagAssignByName(flagName, false);
							int intTmp = 0;
							isComapre_valid = flagStoreItem.GetInt(out intTmp, assign);
							isComapre_isSame = (intTmp == ((int)val));
							break;
						case IW_ValueCheckBase.CheckTarget.Float:
							assign = flagStoreItem.GetFloatFlagAssignByName(flagName, false);
							float floatTmp = 0.0f;
							isComapre_valid = flagStoreItem.GetFloat(out floatTmp, assign);
							isComapre_isSame = (floatTmp == ((float)val));
							break;
						case IW_ValueCheckBase.CheckTarget.String:
							assign = flagStoreItem.GetStringFlagAssignByName(flagName, false);
							string stringTmp = "";
							isComapre_valid = flagStoreItem.GetString(out stringTmp, assign);
							isComapre_isSame = (stringTmp == ((string)val));
							break;
						// Any other CheckTarget leaves isComapre_valid false, so the receiver is
						// skipped.
						default:
							break;
					}

					if(isComapre_valid == true)
					{
						if(!isComapre_isSame)
						{
							// Refreshes the temporary array from the stored values first, so only
							// the slot at assign differs from what is stored when the array goes
							// out below.
							flagStoreItem.LoadValueToTemporary();
							switch(paramType)
							{
								case IW_ValueCheckBase.CheckTarget.Int:
									flagStoreItem.SetTemporaryInt((int)val, assign);
									break;
								case IW_ValueCheckBase.CheckTarget.Float:
									flagStoreItem.SetTemporaryFloat((float)val, assign);
									break;
								case IW_ValueCheckBase.CheckTarget.String:
									flagStoreItem.SetTemporaryString((string)val, assign);
									break;
								default:
									break;
							}

							// Uses the same local-versus-network rule as
							// InquiryServerClearOperation.
							if(casttype != IW_CastType.Local && IWClient.Instance.inRoom)
							{
								SendInquiryServer(child, flagStoreItem.TemporaryArray, casttype == IW_CastType.Broadcast);
							}
							else
							{
								SetInquiryServer(child, flagStoreItem.TemporaryArray);
							}
						}
						else
						{
							Debug.Log("同じ状態なので送信しません");
						}
					}
				}
			}
		}

		/// <summary>
		/// Hands the JSON to the waiting entry whose WaitID equals nft_waitId_ and resets that id
		/// to 0. CheckInquiryServer dispatches it on a later call. With duplicate ids, the
		/// highest-index entry wins. If nothing matches, the JSON is dropped and nft_waitId_ is
		/// kept. An empty json is never dispatched, because CheckInquiryServer skips empty results.
		/// </summary>
		public void Arrive_NFT(string json)
		{
			for(int ix = waitingInquiryList_.Count - 1; ix >= 0; ix--)
			{
				if(waitingInquiryList_[ix].WaitID == nft_waitId_)
				{
					waitingInquiryList_[ix].ResultJSON = json;
					nft_waitId_ = 0;
					return;
				}
			}
		}

		/// <summary>
		/// JSON shape read by Execute_NFT through JsonUtility; the field name must equal the JSON
		/// key.
		/// </summary>
		public class NFTCollision
		{
			public bool is_allowed;
		}

		/// <summary>
		/// Its parameters match the function_ call in CheckInquiryServer. A missing is_allowed key
		/// keeps the default false and so yields 2. The int is boxed as int, which matches the
		/// (int)val cast in ApplyInquiryResult. It is written to every flag listed in
		/// QueryDataField.
		/// </summary>
		void Execute_NFT(string json, IW_GimmickAction_InquiryServer rThis, IW_CastType castType)
        {
			NFTCollision www_data = JsonUtility.FromJson<NFTCollision>(json);

			//0: none, 1: true 2: false.
			int flag = www_data.is_allowed ? 1 : 2;


			foreach (IW_GimmickAction_InquiryServer.QueryData item in rThis.QueryDataField)
            {
				ApplyInquiryResult(IW_ValueCheckBase.CheckTarget.Int, rThis, item.flagName_, flag, castType);
            }
		}
		#endregion

		#region IW_WebVideoPlayer

		/// <summary>
		/// Only records the operation time on the IW_WebVideoPlayer component.
		/// </summary>
		void SetLiveVideoPlayer(GameObject obj, double operationTime)
		{
			IW_WebVideoPlayer item = null;
			if(obj != null && obj.TryGetComponent<IW_WebVideoPlayer>(out item))
			{
				item.LiveStreamingOperateTime = operationTime;
				Debug.Log("@todo LiveStreaming");
			
			}
		}

		/// <summary>
		/// Packet layout: byte 0 is a true marker, and the operation time follows as a double at
		/// offset 1; the buffer size is fixed per action type.
		/// </summary>
		void SendLiveVideoPlayer(GameObject obj, double operationTime, bool isBroadCast)
		{
			if(obj != null)
			{
				IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
				if(sync)
				{
					byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.LiveVideoPlayer)];
					MrsGen.set_bool(buffer, 0, true);
					MrsGen.set_f64(buffer, 1, operationTime);

					SendSynchronize(sync, IW_GimmickActionType.LiveVideoPlayer, buffer, isBroadCast);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_LiveVideoPlayer : " + obj);
				}
			}
		}

		/// <summary>
		/// Packets whose marker is false are ignored.
		/// </summary>
		void RecieveLiveVideoPlayer(IW_GimmickSynchronize obj, byte[] data)
		{
			bool isOperated = MrsGen.get_bool(data, 0);
			if(isOperated == true)
			{
				double operationTime = MrsGen.get_f64(data, 1);
				SetLiveVideoPlayer(obj.gameObject, operationTime);
			}
		}
		#endregion

		public List<IW_Thumbnail> ShareCameraList { get { return shareCameraList_; } }

		public System.Action ExternalOpenWebviewExec { get { return callbackOpenWebviewAction_; } set { callbackOpenWebviewAction_ = value; } }

		public GameObject PreGimmickObj { get { return preGimmickObj; } }

		/// <summary>
		/// Outside gimmick edit mode, the notify runs at once. In edit mode, it runs only after the
		/// server answers "OK" with isPermission true, inside the callback and so after this method
		/// returns. A refusal shows a localized OK popup, and any other result is only logged.
		/// </summary>
		void LocalNotifyPermissionCheck(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
		{
			if(!SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
			{
				LocalNotifyAction(gimmick, action);
				return;
			}

			// Reads GimmickName by reflection; a gimmick type without that property makes
			// GetProperty return null and this line throw.
			string gimmickName = (string)gimmick.GetType().GetProperty("GimmickName").GetValue(gimmick);
			BaseRequestData requestData = GimmickContentPermissionContainer.GetRequestData((int)SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId, gimmickName);
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentPermissionContainer.URL, WebRequestManager.ReceiveType.Json, requestData, () =>
			{
				GimmickContentPermissionResponse response = GimmickContentPermissionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
				if(response.__bas.result == "OK")
				{
					if(!response.__dat.isPermission)
					{
						PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
						string title = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_1");
						string message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_2");
						popup.Initialize(title, message, null, null, true);
						return;
					}
					LocalNotifyAction(gimmick, action);
					return;
				}
				Debug.Log("失敗" + response.__err.errMsg);
			}, null);
		}

		/// <summary>
		/// The three named parameters are checked independently and in this order, so one action
		/// can trigger any combination. Only the presence of the ride-on and get-off parameters
		/// matters. Any exception stops the remaining steps and is logged instead of propagating.
		/// </summary>
		void CallPrescribed(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
		{
			try
			{
				if(rThis.FindParameter("CallActiveSelectCall", out IW_GimmickAction_LocalNotify.Parameter activeSelectParam))
				{
					foreach(GameObject child in rThis.GetReceiver())
					{
						// Inactive receivers are skipped, and each receiver gets its own copy of
						// the int parameters.
						if(child != null && child.activeSelf && child.TryGetComponent<IW_ActiveSelectCall>(out IW_ActiveSelectCall activeSelectCall))
						{
							List<int> interactList = new List<int>();
							foreach(int param in activeSelectParam.IntParams)
							{
								interactList.Add(param);
							}
							activeSelectCall.InteractList(interactList);
						}
					}
				}
				if(rThis.FindParameter("CallRideOn", out IW_GimmickAction_LocalNotify.Parameter rideOnParam))
				{
					LocalNotify_RideOn(rBase, rThis);
				}
				if(rThis.FindParameter("CallGetOff", out IW_GimmickAction_LocalNotify.Parameter getOffParam))
				{
					LocalNotify_RideOff(rBase, rThis);
				}
			}
			catch(Exception ex)
			{
				Debug.LogError("Mikuworld runtime error  " + ex.ToString());
			}
		}

		/// <summary>
		/// Returns the bridge to an empty state: it re-enables the device camera, calls each
		/// feature's Exit method, clears every collection, nulls cached objects, resets IW_Bridge
		/// flags and zeroes the registered timers. Any new per-world field needs its reset added
		/// here.
		/// </summary>
		public void CleanupBridgeGimmick()
		{
			SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.enabled = true;
			ExitSaveDataUpdate();
			ExitInquiryServer();
			ExitPDFObject();
			ExitThumbnail();
			ExitChangeSound();
			recieveCache.Clear();
			waitChatComplete_.Clear();
			DynamicCreateDestroy();
			dynamicCreateBuffer_.Clear();
			scheduleTriggers_.Clear();
			valueTriggers_.Clear();
			webViewDictionary_.Clear();
			pickupList_.Clear();
			// -1 marks the chat and game-board assignments as unset, matching the nulled objects.
			pickupChatAssign_ = -1;
			pickupChatObject_ = null;
			gameBoardAssign_ = -1;
			gameBoardObject_ = null;
			rideOnTargetList_.Clear();
			staticInWorld_ = null;
			selectChatUI_ = null;
			boothTeleport_ = null;
			ClearChatAreaList();
			keyupDic_.Clear();
			keyDownDic_.Clear();
			autoTriggerList_.Clear();
			webVideoPlayerList_.Clear();
			shareCameraList_.Clear();
			shareCameraPlayerMenuInsList.Clear();
			shareCameraPlayAreaIntoCheckedList.Clear();
			shareCameraPlayAreaIntoUserUuidDict.Clear();
			rankingBoardUI_.Clear();
			saveRankingBoardList_.Clear();
			saveRankingList_.Clear();
			saveDataList_.Clear();
			pointPalenList_.Clear();
			webVideoPlayerMenuInsList.Clear();
			webVideoScreenInsList.Clear();
			worldChanges_.Clear();
			pdfDisplayList_.Clear();
			worldThumnails_.Clear();
			pollings_.Clear();
			gimmicks_.Clear();
			worldRequested_ = false;
			playables_.Clear();
			IW_GimmickSynchronize.Clear();
			VideoSelector.Cleanup();
			SingletonMonoBehaviour<IW_Bridge>.Instance.videoSelectorInitCoroutine = null;
			SingletonMonoBehaviour<IW_Bridge>.Instance.EndReceivePDFInfo = false;
			SingletonMonoBehaviour<IW_Bridge>.Instance.EndGimmickSetting = false;
			SingletonMonoBehaviour<IW_Bridge>.Instance.isEndMonitorSearch = false;
			SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFirstTimeThumbnailOnOffCheck = false;
			SingletonMonoBehaviour<IW_Bridge>.Instance.eventWebFilteringInfo = null;
			registedSliceTime_ = 0.0f;
			registedCurrentTime_ = 0.0;
			registedBuiltinSliceTime_ = 0.0f;
			registedBuiltinCurrentTime_ = 0.0;
			allRootObject_ = null;
			allTag_ = null;
			allContainer_ = null;
			arObject_ = null;
			thumbnailLossyScales_.Clear();
		}

		/// <summary>
		/// Outside a room, this only instantiates createRef, without the given position, and
		/// returns null. Inside a room, it returns null if createRef has no IW_GimmickBase or
		/// CheckEnableExecuteGimmick refuses it. Otherwise it issues one CreateEntity call per
		/// IW_GimmickSynchronize in createRef's hierarchy and queues a request for
		/// CreateEntityResult to match.
		/// </summary>
		REQUESTRIST_ RequestDynamicObjectEntity(GameObject createRef, int assinInWorldparam, Vector3 position, bool entdel = true)
		{
			REQUESTRIST_ request = null;
			if(!IWClient.Instance.inRoom)
			{
				Instantiate(createRef);
				return null;
			}

			IW_GimmickBase gimmick = createRef == null ? null : createRef.GetComponent<IW_GimmickBase>();
			if(createRef != null && gimmick != null)
			{
				if(!CheckEnableExecuteGimmick(gimmick)) { return null; }

				if(createObjectBuffer_ == null)
				{
					createObjectBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ObjectCreate)];
				}

				request = new REQUESTRIST_() { actionListId_ = assinInWorldparam };
				IW_GimmickSynchronize[] syncs = createRef.GetComponentsInChildren<IW_GimmickSynchronize>(true);
				IW_GimmickSynchronize rootSync = GetGimmickSynchronize(createRef);
				for(int ix = 0; ix < syncs.Length; ix++)
				{
					// The ushort cast wraps totals above 65535.
					ushort totalByte = (ushort)syncs[ix].TotalByte;
					// Each requested entity size includes SERVER_ADD_BYTE on top of the sync's own
					// bytes, so CreateEntityResult matches on the padded length. CreateEntity is
					// given the same padded size.
					ushort dataSize = (ushort)(totalByte + SERVER_ADD_BYTE);
					if(syncs[ix] != rootSync)
					{
						// recieverID is the index in syncs, so the child order must be the same
						// when replies are resolved.
						request.Childs.Add(new REQUESTRIST_.ChildData() { dataSize = dataSize, recieverID = ix });
					}
					else
					{
						request.dataSize = dataSize;
					}

					int posX = 0;
					int posY = 0;
					int posZ = 0;
					IW_GimmickSynchronize.ConvertNearcastPosition(position, ref posX, ref posY, ref posZ);
					IWClient.Instance.CreateEntity(0.0f, posX, posY, posZ, new byte[1], dataSize, entdel);
				}
				entityRequestList_.Add(request);
			}
			return request;
		}

		/// <summary>
		/// Builds synchronization once per action, adding a holder with transform sync when
		/// isSyncPosition_ is set. IsBuilt is set even after an exception, so a failed build is not
		/// retried.
		/// </summary>
		void CheckCreateObjectSynchronize(IW_GimmickAction_ObjectCreate act)
		{
			try
			{
				if(!act.IsBuilt)
				{
					IW_GimmickBase.BuildSynchronize(act.createObject_);
					if(act.isSyncPosition_)
					{
						IW_HolderSynchronize.AddHolderSynchronize(act.createObject_).EnableSyncTransform();
					}
				}
			}
			catch
			{
				Debug.LogError("CheckCreateObjectSynchronize Error");
			}
			act.IsBuilt = true;
		}

		/// <summary>
		/// Does nothing if the object or transform is missing. When NeedCast is false, it
		/// instantiates a local copy at createTransform_'s pose. Otherwise it requests one entity
		/// per sync with the unpadded TotalByte, and the request is remembered as lastRequest_.
		/// </summary>
		void CreateRequestEntity(IW_GimmickAction_ObjectCreate act, GameObject actGimmick, IW_GimmickBase gmk)
		{
			if(createObjectBuffer_ == null)
			{
				createObjectBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ObjectCreate)];
			}

			if(act.createObject_ == null || act.createTransform_ == null) { return; }

			if(!NeedCast(gmk))
			{
				GameObject created = Instantiate(act.createObject_);
				if(act.createTransform_ != null)
				{
					created.transform.position = act.createTransform_.position;
					created.transform.rotation = act.createTransform_.rotation;
				}
				return;
			}

			CheckCreateObjectSynchronize(act);
			REQUESTRIST_ request = new REQUESTRIST_() { actionListId_ = act.listId_ };
			IW_GimmickSynchronize[] syncs = act.createObject_.GetComponentsInChildren<IW_GimmickSynchronize>(true);
			IW_GimmickSynchronize rootSync = GetGimmickSynchronize(act.createObject_);
			int posX = 0;
			int posY = 0;
			int posZ = 0;
			IW_GimmickSynchronize.ConvertNearcastPosition(act.createTransform_, ref posX, ref posY, ref posZ);
			for(int ix = 0; ix < syncs.Length; ix++)
			{
				ushort dataSize = (ushort)syncs[ix].TotalByte;
				if(syncs[ix] != rootSync)
				{
					// syncType depends only on whether an IW_HolderSynchronize sits on the same
					// object, since synchronizer is the sync itself.
					SYNC_TYPE syncType = SYNC_TYPE.SYNCHRONIZER;
					IW_GimmickSynchronize synchronizer = syncs[ix].GetComponent<IW_GimmickSynchronize>();
					IW_HolderSynchronize holder = syncs[ix].GetComponent<IW_HolderSynchronize>();
					if(synchronizer != null && holder != null)
					{
						syncType = SYNC_TYPE.SYNCHRONIZERtoHOLDER;
					}
					else
					{
						syncType = SYNC_TYPE.SYNCHRONIZER;
					}
					request.Childs.Add(new REQUESTRIST_.ChildData() { dataSize = dataSize, recieverID = ix, syncType = syncType, isHolderSync = holder != null });
				}
				else
				{
					request.dataSize = dataSize;
				}
				IWClient.Instance.CreateEntity(0.0f, posX, posY, posZ, new byte[1], dataSize, act.destoyOnLeave_);
			}
			entityRequestList_.Add(request);
			lastRequest_ = request;
		}

		/// <summary>
		/// Matches a server reply by length to the first queued request whose root or any child has
		/// that dataSize. Example with root 48 and child 32: reply 32 arrives first while EntityID
		/// is 0, so it is parked in Waits, and reply 48 then goes to SendObjectCreate. If a root
		/// and a child share a size, the first reply counts as the root. Two pending requests with
		/// equal sizes resolve to the earlier one.
		/// </summary>
		public void CreateEntityResult(ulong entityId, double create_time, ushort len)
		{
			REQUESTRIST_ request = entityRequestList_.FirstOrDefault(e => e.dataSize == len || e.Childs.Exists(c => c.dataSize == len));
			if(request != null)
			{
				if(request.dataSize == len && request.EntityID == 0)
				{
					SendObjectCreate(entityId, create_time, request);
				}
				else if(request.EntityID > 0)
				{
					SendChildCreate(entityId, len, request);
				}
				else
				{
					request.Waits.Add(new REQUESTRIST_.WaitData() { entityId = entityId, len = len });
				}

				// The request leaves the queue once it has an EntityID and no children remain.
				if(request.EntityID > 0 && request.Childs.Count == 0)
				{
					entityRequestList_.Remove(request);
				}
			}
			else
			{
				Debug.LogError("CreateEntityResult no Request.");
			}
		}

		/// <summary>
		/// worldAssign indexes createActionList directly, so an out-of-range value throws. For
		/// create actions whose object carries IW_DynamicCreateObjectBase, the entity id is set on
		/// cb if still unset, cb is buffered, and 1 is written as an i32 at offset 21.
		/// createObjectBuffer_ is allocated only in RequestDynamicObjectEntity and
		/// CreateRequestEntity, not here.
		/// </summary>
		void CheckDynamicObjectCreate(ulong entityId, int worldAssign, IW_DynamicCreateObjectBase.DynamicObjectBuffer cb)
		{
			if(cb == null) { return; }

			GameObject actionObject = worldParamter_.createActionList[worldAssign];
			if(actionObject == null) { return; }

			IW_GimmickAction_ObjectCreate createAction = actionObject.GetComponent<IW_GimmickAction_ObjectCreate>();
			if(createAction != null && createAction.createObject_.GetComponent<IW_DynamicCreateObjectBase>() != null)
			{
				int dynamicFlag = 1;
				if(cb.entityID_ == 0)
				{
					cb.entityID_ = entityId;
				}
				else
				{
					Debug.LogError("既にEntityあるのおかしい");
				}
				dynamicCreateBuffer_.Add(cb);
				MrsGen.set_i32(createObjectBuffer_, 21, dynamicFlag);
			}
		}
	}
}
