#if true
using UnityEngine;
using System;

using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// ギミックシステムが提供する機能の拡張などを実装するためのクラスです。
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        #region アクション

        /// <summary>
        /// ギミック情報を取得して対応するギミックを起動します。
        /// </summary>
        /// <param name="gimmick">The gimmick.</param>
        private void SetTouchPlayer(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_TouchPlayer l_parentGimmickAction = action as IW_GimmickAction_TouchPlayer;

            if (NeedCast( gimmick ))
            {
                SendTouchPlayerData(gimmick.gameObject);
            }
            else
            {
                SetTouchPlayerData(gimmick.gameObject, IWClient.Instance.PlayerEntityID);
            }
        }

        /// <summary>
        /// ギミック情報を取得してアンビエントライトを変更します。
        /// </summary>
        /// <param name="gimmick">The gimmick.</param>
        private void SetAmbientLightAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AmbientLight l_parentGimmickAction = (IW_GimmickAction_AmbientLight)action;

            if (NeedCast( gimmick ))
            {
                SendAmbientLightData(
                    gimmick.gameObject,
                    l_parentGimmickAction.useColor_,
                    l_parentGimmickAction.color_,
                    gimmick.CastType == IW_CastType.WorldRent);
            }
            else
            {
                SetAmbientLightData(gimmick.gameObject, l_parentGimmickAction.useColor_, l_parentGimmickAction.color_);
            }
        }

        /// <summary>
        /// ギミック情報を取得してディレクショナルライトを変更します。
        /// </summary>
        /// <param name="gimmick">The gimmick.</param>
        private void SetDirectionalLightAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_DirectionalLight l_parentGimmickAction = (IW_GimmickAction_DirectionalLight)action;

            SetDirectionalLightData(
                gimmick.gameObject,
                l_parentGimmickAction.useLight_,
                l_parentGimmickAction.useColor_,
                l_parentGimmickAction.color_,
                l_parentGimmickAction.useIntensity_,
                l_parentGimmickAction.intensity_);

            foreach (var l_child in l_parentGimmickAction.GetReceiver())
            {
                if (NeedCast( gimmick ))
                {
                    SendDirectionalLightData(
                        l_child,
                        l_parentGimmickAction.useLight_,
                        l_parentGimmickAction.useColor_,
                        l_parentGimmickAction.color_,
                        l_parentGimmickAction.useIntensity_,
                        l_parentGimmickAction.intensity_,
                        gimmick.CastType == IW_CastType.WorldRent);
                }
                else
                {
                    SetDirectionalLightData(
                        l_child,
                        l_parentGimmickAction.useLight_,
                        l_parentGimmickAction.useColor_,
                        l_parentGimmickAction.color_,
                        l_parentGimmickAction.useIntensity_,
                        l_parentGimmickAction.intensity_);
                }
            }

        }
            //IW_GimmickAction_RoomDoor
            private void SetRoomDoor( IW_GimmickBase gimmick, IW_GimmickActionCluster action )
	{
            IW_Door doorGimmick = gimmick as IW_Door;
            IW_GimmickAction_RoomDoor roomDoorAction = action as IW_GimmickAction_RoomDoor;
	    if(doorGimmick == null || roomDoorAction == null) {
	      return;
	    }

            string selfUserId = SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
	      var chkList = doorGimmick.CheckUserList;
            switch (doorGimmick.DoorCheckType )
            {
	    case IW_Door.eCheckType.OnlyChecked:
	      if( chkList != null &&
	          !string.IsNullOrEmpty(chkList.Find( (string userID) => { return userID.Equals( selfUserId ); } ) ) ) {
		ChangeRoomCheck( doorGimmick );
	      }
	      break;
	    case IW_Door.eCheckType.Other:
	      if( chkList != null &&
	          !string.IsNullOrEmpty(chkList.Find( (string userID) => { return userID.Equals( selfUserId ); } ) ) ) {
		ChangeRoomCheck( doorGimmick );
	      }
	      break;
	    default:
	      break;
	    }
	}

	//IW_GimmickAction_RoomPresent
	private void SetRoomPresent( IW_GimmickBase gimmick, IW_GimmickActionCluster action )
	{
	    IW_Present presentGimmick = gimmick as IW_Present;
	    IW_GimmickAction_RoomPresent presentAction = action as IW_GimmickAction_RoomPresent;
	    if(presentGimmick == null || presentAction == null) {
	      return;
	    }

	    if (presentAction.TargetUserId != SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid) {
	      return;
	    }

            if (NeedCast( gimmick ))
	    {
	      long box_id = presentAction.PresentBoxId;
	      long gimmick_id = presentAction.PresentGimmickId;
	      string target_user_id = presentAction.TargetUserId;
	      var sync_type = presentAction.SyncType;
	      //受け手
	      PresentOpen(
		  box_id, gimmick_id, target_user_id, sync_type, gimmick.gameObject);

	      //送り手
	      SendPresentOpen(
		  presentGimmick,
		  box_id,
		  gimmick_id,
		  target_user_id,
		  sync_type );

	      //非同期の場合のみここから消す
	      if( sync_type == IW_GimmickAction_RoomPresent.eSyncType.ASync ) {
		if( presentGimmick.ActObjectDestroy != null ) {
		  DestoryObjectAction(
		      gimmick, presentGimmick.ActObjectDestroy );
		}
	      }
            }
            else
	    {
	      PresentOpen(
		  presentAction.PresentBoxId,
		  presentGimmick.PresentGimmickId,
		  presentAction.TargetUserId,
		  presentAction.SyncType,
		  gimmick.gameObject
		);
            }
        }

	//IW_GimmickLocalNotify
        private void LocalNotifyAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_LocalNotify l_parentGimmickAction = (IW_GimmickAction_LocalNotify)action;

            var notifyType = l_parentGimmickAction.NotifyType;
            switch (notifyType) {
            case IW_LocalNotifyType.View3D:
	      LocalNotify_View3D( gimmick, l_parentGimmickAction );
	      break;
            case IW_LocalNotifyType.RideOn:
              LocalNotify_RideOn( gimmick, l_parentGimmickAction );
	      break;
            case IW_LocalNotifyType.RideOff:
              LocalNotify_RideOff( gimmick, l_parentGimmickAction );
	      break;
            case IW_LocalNotifyType.ActiveSelect:
              LocalNotify_ActiveSelect( gimmick, l_parentGimmickAction );
	      break;
            case IW_LocalNotifyType.OpenBrowser:
	      var l_openBrowser = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = l_openBrowser.GimmickName;
	      }
	      if (ShareContentManager.Instance.isGimmickEditMode && ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
		ShareContentManager.Instance.CreateGimmickSettingPopup();
	      }
              break;
            case IW_LocalNotifyType.OpenWebView:
	      var l_openWebView = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = l_openWebView.GimmickName;
	      }
	      if (ShareContentManager.Instance.isGimmickEditMode) {
                if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                        ShareContentManager.Instance.CreateGimmickSettingPopup();
                }
		return;
	      }
	      GameObject obj = gimmick.transform.gameObject;
	      if (preGimmickObj && preGimmickObj != obj) {
		if (preGimmickObj.GetComponentInChildren<WebVideoPlayerMenu>()) {
		  preGimmickObj.GetComponentInChildren<WebVideoPlayerMenu>().Close();
		}
		else if (preGimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>()) {
		  preGimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>().Close();
		}
	      }
	      gimmick.GetComponentInChildren<WebVideoPlayerMenu>().SetVideoPlayer2DUI();
	      preGimmickObj = obj;
	      break;
            case IW_LocalNotifyType.WildCard_OpenWebView:
	      var l_openWebView2 = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = l_openWebView2.GimmickName;
	      }
	      if (ShareContentManager.Instance.isGimmickEditMode) {
                if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                  ShareContentManager.Instance.CreateGimmickSettingPopup();
                }
		return;
              }
	      else {
		LocalNotify_WildCard_OpenWebView( gimmick, l_parentGimmickAction );
	      }
              break;
            case IW_LocalNotifyType.WildCard_OpenBrowser:
	      var l_openBrowser2 = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = l_openBrowser2.GimmickName;
	      }
	      if (ShareContentManager.Instance.isGimmickEditMode) {
                if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                  ShareContentManager.Instance.CreateGimmickSettingPopup();
                }
		return;
              }
	      else {
		LocalNotify_WildCard_OpenBrowser( gimmick, l_parentGimmickAction );
	      }
              break;
	    case IW_LocalNotifyType.WildCard_OpenPdf:
	      var l_openPdf = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = l_openPdf.GimmickName;
	      }
	      if (ShareContentManager.Instance.isGimmickEditMode) {
		string gimmickName = ShareContentManager.Instance.curSharedPdfGimmickName;

		var request = GimmickContentSharePdfStatusContainer.GetRequestData(Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);

		SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentSharePdfStatusContainer.URL, WebRequestManager.ReceiveType.Json, request,
										() =>
										{
										  var container = GimmickContentSharePdfStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
										  if (container.__bas.result == "OK") {
										    if (container.__dat.status == 1) {
										      var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
										      string title = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
										      string text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_3");

										      popup.Initialize(
											          title,
												  text,
												  new Common2ButtonPopup.Param(
                                                                                                              Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                                                                                              () =>
                                                                                                                {
                                                                                                                  ShareContentManager.Instance.SendStopSharePDFContent( () =>
                                                                                                                    {
						                                        if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                                                                                                                          ShareContentManager.Instance.CreateGimmickSettingPopup();
                                                                                                                        }
                                                                                                                    } );
								                },
                                                                                                              true),
                                                                                                              new Common2ButtonPopup.Param(
                                                                                                              Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                                                                                                              null,
                                                                                                              true ),
                                                                                                              2000
                                                                                                              );
								    }else{
								      if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
					                                ShareContentManager.Instance.CreateGimmickSettingPopup();
					                              }
								    }
								  }
										}
);
	      }
	      else {
                LocalNotify_WildCard_OpenPDF(gimmick, l_parentGimmickAction);
	      }
              break;
	    case IW_LocalNotifyType.WildCard_OpenImage:
	      var l_openImage = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = l_openImage.GimmickName;
	      }
	      if (ShareContentManager.Instance.isGimmickEditMode) {
                if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                  ShareContentManager.Instance.CreateGimmickSettingPopup();
                }
		return;
              }
	      else {
		LocalNotify_WildCard_OpenImage( gimmick, l_parentGimmickAction );
	      }
              break;
	    case IW_LocalNotifyType.WildCard_ShareCamera:
	      var monitorScreen = gimmick.GetComponent<IW_Thumbnail>();
	      if (ShareContentManager.Instance.GetShareContentPopup == null) {
		ShareContentManager.Instance.curWatchGimmickName = monitorScreen.GimmickName;
	      }
	      string curGimmickName;
	      BaseRequestData data;

	      if (ShareContentManager.Instance.isGimmickEditMode) {
		curGimmickName = monitorScreen.GimmickName;
		data = GimmickContentShareCameraStatusContainer.GetRequestData( Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), curGimmickName );
		SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest( GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, data,
										 () =>
										 {
										   var container = GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
										   if (container.__bas.result == "OK")
										   {
										     if (container.__dat.status == 1)
										     {
										       var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
										       ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType sourceType = (ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType)container.__dat.sourceType;
										       if( sourceType == ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare ) {
											 string title = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
											 string text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_4");
											 popup.Initialize(
												  title,
												  text,
												  new Common2ButtonPopup.Param(
                                                                                                              Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                                                                                              () =>
                                                                                                              {
                                                                                                                  SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.StopShareWebCam(monitorScreen.gameObject, true);
						                                  if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                                                                                                                    ShareContentManager.Instance.CreateGimmickSettingPopup();
                                                                                                                  }
						                                }    ,
                                                                                                              true),
                                                                                                              new Common2ButtonPopup.Param(
                                                                                                              Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                                                                                                              null,
                                                                                                              true ),
                                                                                                              2000
                                                                                                              );
										     }
										     else if(sourceType == ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen) {
											 string title = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
											 string text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_5");
											 popup.Initialize(
											          title,
												  text,
												  new Common2ButtonPopup.Param(
                                                                                                              Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                                                                                              () =>
                                                                                                                {
                                                                                                                  SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.StopShareMonitorScreen(monitorScreen.gameObject, true);
						                                  if( ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                                                                                                                    ShareContentManager.Instance.CreateGimmickSettingPopup();
                                                                                                                  }
						                                }    ,
                                                                                                              true),
                                                                                                              new Common2ButtonPopup.Param(
                                                                                                              Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                                                                                                              null,
                                                                                                              true ),
                                                                                                              2000
                                                                                                              );
										     }
										   }
								    else {
						                     if (ShareContentManager.Instance.IsExistGimmickSettingPopup == false) {
                                                                       ShareContentManager.Instance.CreateGimmickSettingPopup();
                                                                     }
								    }
								  }
										 }
);
	      }
	      else {
		string gimmickName = monitorScreen.GimmickName;
		data = GimmickContentShareCameraStatusContainer.GetRequestData( Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName );
		if( IsEnterShareCameraPlayArea( gimmickName ) == false) {
		  break;
		}
		SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest( GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, data,
										 () =>
										 {
										   var container = GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
										   if (container.__bas.result == "OK")
										   {
										     var imagrDistMng = SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance;
										     if (container.__dat.status == 1) {
						                             GameObject cameraObj = gimmick.transform.gameObject;
						                             if (preGimmickObj && preGimmickObj != cameraObj) {
                                                               if (preGimmickObj.GetComponentInChildren<WebVideoPlayerMenu>()) {
                                                                 preGimmickObj.GetComponentInChildren<WebVideoPlayerMenu>().Close();
                                                               }
						                               else if (preGimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>()) {
                                                                 preGimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>().Close();
						                               }
                                                             }
						             gimmick.GetComponentInChildren<ShareCameraPlayerMenu>().SetShareCameraMenu2DUI();
						             preGimmickObj = cameraObj;
										     }
										     else {
										       // カメラストリーミング終了時、VideoPlayerをとめる
                                                                       if (Delta.Core.Utility.AppConfig.IsCloudGaming) {
                                                                           return;
                                                                       }
										       if (imagrDistMng.IsShareWebCamEnabled(monitorScreen.gameObject)) {
											 imagrDistMng.StopShareWebCam(monitorScreen.gameObject, false);
										       }
										       if (imagrDistMng.IsShareWebCamSenderEnabled() || imagrDistMng.IsChatWebCamSenderEnabled()) {
											  PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
										         string title = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
											 string text = "他で画面共有が使用されているので起動できません。";
											 popup.Initialize(title, text, null, null, true);
											 return;
										       }
										       IW_GimmickAction_LocalNotify hitLocalNotify = null;
										       foreach (var component in instance.shareCameraPlayerMenuInsList) {
											 if (component.monitorName == monitorScreen.GimmickName) {
											   hitLocalNotify = component.GetParentLocalNotify;
											   break;
                                                                                         }
										       }

										       if (hitLocalNotify != null) {
											 int bitrate = hitLocalNotify.GetShareCameraBitrate();
											 if (Convert.ToBoolean(hitLocalNotify.GetShareCameraAvailableToAllUser())) {
											   imagrDistMng.PlayShareWebCamSender(monitorScreen.gameObject, bitrate);
										         }
										         else {
											   string myUserId = SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
											   StaffInfo staff = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo( myUserId );
											   if( staff != null ) {
											     StaffInfo.GradeId gradeId = staff.gradeId;
											     if (gradeId == StaffInfo.GradeId.Exhibitor || gradeId == StaffInfo.GradeId.Staff || gradeId == StaffInfo.GradeId.Owner || gradeId == StaffInfo.GradeId.Master)
											     {
											       imagrDistMng.PlayShareWebCamSender(monitorScreen.gameObject, bitrate);
											     }
											   }
											 }
										       }
										     }
										   }
										 },
										 ( int i, Delta.Network.Container.ErrorContainer container ) =>
										 {
										   Debug.Log( string.Format("GimmickContentShareCameraStatus　ErrCode: {0}", i.ToString()) );
										 }
										 );
	      }
	      break;
	    default:
              CallPrescribed(gimmick, l_parentGimmickAction );
              break;
            }
        }
#endregion
    }
}
#endif
