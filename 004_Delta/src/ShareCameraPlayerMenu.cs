/*
 * Shows a control menu for a shared camera or monitor-screen feed, attached as a child of the
 * monitor object that carries an IW_Thumbnail. CreateShareCameraPlayerMenu instantiates and
 * parents the menu, and Initialize must follow. Initialize records the monitor name and parent,
 * finds a local notify action in the parent's triggers, moves the menu to its layer, wires the
 * stop, close and full-screen buttons, and starts closed. Each frame, Update closes the menu when
 * the local player leaves the play area, edit mode is on, or the monitor has no send/receive info.
 * SetShareCameraMenu2DUI chooses between opening the menu and closing it in favour of full screen;
 * Open and Close also add or remove a red outline on the monitor.
 */
using UnityEngine;
using System;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Avatar;
using Delta.Ui.Common;
using Newtonsoft.Json.Linq;
using ImageDistribution;

/// <summary>
/// 画面共有カメラプレイヤーメニューコンポーネント
/// </summary>
public class ShareCameraPlayerMenu : MonoBehaviour
{
    /// <summary>
    /// Gimmick name passed to Initialize, exposed by monitorName and used by Update's play-area
    /// check.
    /// </summary>
    private string monitorName_ = "";
    /// <summary>
    /// Layer given to the menu object and its direct children in Initialize.
    /// </summary>
    private readonly string layerName = "Delta_System1";

    // メニューボタンゲームオブジェクト
    [SerializeField]
    [Delta.Core.Utility.EnumNamedArray(typeof(ButtonType))]
    private GameObject[] playerMenuButtons_;

    /// <summary>
    /// ボタンタイプ
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// The enum values 0, 1 and 2 index uis, so that array's inspector order must follow Stop,
        /// Close, FullScreen.
        /// </summary>
        Stop       // カメラ映像受信停止
       ,Close      // 10番の「閉じる or もっと見る」
       ,FullScreen // 全画面表示
    }

    /// <summary>
    /// Button colliders indexed by ButtonType; Initialize assigns each one's Callback.
    /// </summary>
    [SerializeField]
    [Delta.Core.Utility.EnumNamedArray(typeof(ButtonType))]
    private UiColliderCallbacker[] uis;

    /// <summary>
    /// Root of the visible menu; its active state is what Open and Close test and toggle.
    /// </summary>
    [SerializeField]
    private GameObject ShareCameraMenuUI;

    /// <summary>
    /// モニター名取得
    /// </summary>
    /// <returns></returns>
    public string monitorName
    {
        get { return monitorName_; }
    }

    /// <summary>
    /// The monitor object, which is this menu's parent. It is the key for every
    /// ImageDistributionServiceManager query and the holder of the outline.
    /// </summary>
    private GameObject shareTargetObj;

    private IW_Thumbnail parentThumbnail_;

    /// <summary>
    /// Local notify action of the first trigger cluster found under the parent thumbnail. It stays
    /// null if none is found, and SetShareCameraMenu2DUI then does nothing.
    /// </summary>
    private IW_GimmickAction_LocalNotify parentLocalNotify_;

    /// <summary>
    /// 親サムネ取得
    /// </summary>
    public IW_Thumbnail GetParentThumbnail => parentThumbnail_;

    /// <summary>
    /// 親ローカル通知取得
    /// </summary>
    public IW_GimmickAction_LocalNotify GetParentLocalNotify => parentLocalNotify_;

    /// <summary>
    /// インスタンス生成
    /// </summary>
    /// <returns></returns>
    public static ShareCameraPlayerMenu CreateShareCameraPlayerMenu(Transform parent)
    {
        var prefab = Resources.Load("Prefab/ShareContent/ShareCameraPlayerMenu");
        var playerMenuObj = (GameObject)GameObject.Instantiate(prefab
            , parent.position, parent.rotation);
        // Parenting is required because Initialize reads the parent's IW_Thumbnail and treats the
        // parent as the share target.
        playerMenuObj.transform.SetParent(parent);

        return playerMenuObj.GetComponent<ShareCameraPlayerMenu>();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize(string gimmickName)
    {
        monitorName_ = gimmickName;
        // The parent must carry an IW_Thumbnail, because its trigger list is searched next.
        parentThumbnail_ = this.transform.parent.GetComponent<IW_Thumbnail>();
        shareTargetObj = this.transform.parent.gameObject;

        // The loop stops at the first trigger that has a cluster, even if that cluster has no
        // local notify action; the cast then yields null.
        foreach (var trigger in parentThumbnail_.GetTriggerList())
        {
            IW_GimmickTriggerCluster triggerCluster;
            if (trigger.TryGetComponent(out triggerCluster))
            {
                parentLocalNotify_ = triggerCluster.FindActionFirst(IW_GimmickActionType.LOCAL_NOTIFY) as IW_GimmickAction_LocalNotify;
                break;
            }
        }
        this.gameObject.layer = LayerMask.NameToLayer(layerName);
        // Iterating a Transform visits only direct children, so deeper descendants keep their own
        // layer.
        foreach (Transform t in this.transform)
        {
            t.gameObject.layer = LayerMask.NameToLayer(layerName);
        }
        // Assigning replaces the callbacks rather than adding to them, so repeated Initialize
        // calls do not fire twice.
        uis[(int)ButtonType.Stop].Callback = Stop;
        uis[(int)ButtonType.Close].Callback = Close;
        uis[(int)ButtonType.FullScreen].Callback = FullScreen;
        // Starts hidden. Close acts only if the menu UI is active, and then also removes the
        // monitor's outline.
        Close();
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        //描画エリア抜け時はメニュー項目を閉じる
        if (!IW_BridgeGimmick.instance.IsEnterShareCameraPlayArea(monitorName_) ||
        SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode ||
        SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetSendAndReceiveInfo(shareTargetObj) == null)
        {
            // Close does nothing while the menu is already hidden, so calling it every frame
            // repeats no work.
            Close();
        }
    }

    /// <summary>
    /// 閉じる/もっと見るポップアップ生成
    /// </summary>
    void CreateStopShareCameraPopup()
    {
        // With the web camera share feature turned off, pressing Stop shows nothing.
        if (AppConfig.WebCameraForShareEnabled)
        {
            ImageDistributionServiceManager imageDistributionServiceManager = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;

            // Sender id comes from the web camera info. If the share info or its web camera info
            // is null, it falls back to 0 and is passed to the loudspeaker checks as is.
            uint senderAppUserIntId = imageDistributionServiceManager.GetSendAndReceiveInfo(shareTargetObj)?.shareWebCameraInfo?.senderAppUserIntId ?? 0u;
            // The popup is opened before the case is known and is then filled in by whichever
            // branch below matches.
            var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
            string content = "";
            // Web camera sharing is checked first and returns after setting up its popup, so a
            // target with both kinds enabled gets the web camera text and stop action.
            if (imageDistributionServiceManager.IsShareWebCamEnabled(shareTargetObj))
            {
                string title = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecameraplayermenu_1_1");
                // Body text differs when the sender is on loudspeaker.
                if (SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsLoudSpeaker(senderAppUserIntId))
                {
                    content = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecameraplayermenu_1_5");
                } else
                {
                    content = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecameraplayermenu_1_2");
                }
                popup.Initialize(
                    title: title,
                    body: content,
                    btn1: new Common2ButtonPopup.Param(
                        _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        _action: () =>
                        {
                            // OK stops the web camera share and hides this menu; the Cancel button
                            // is given no action.
                            imageDistributionServiceManager.StopShareWebCam(shareTargetObj, true);
                            // OFFボタンを閉じるボタンに変更
                            Close();
                        }
                    ),
                    btn2: new Common2ButtonPopup.Param(
                        _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel")
                    ),
                    maxWord : 1000
                    );
                     return;
            }

            if (imageDistributionServiceManager.IsShareMonitorScreenEnabled(shareTargetObj))
            {

                 string title = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecameraplayermenu_1_3");
                if (SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsLoudSpeaker(senderAppUserIntId))
                {
                    content = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecameraplayermenu_1_6");
                }
                else
                {
                    content = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecameraplayermenu_1_4");
                }
                popup.Initialize(
                    title: title,
                    body: content,
                    btn1: new Common2ButtonPopup.Param(
                        _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        _action: () =>
                        {
                            // Same flow for monitor-screen sharing: stop it, then hide the menu.
                            imageDistributionServiceManager.StopShareMonitorScreen(shareTargetObj, true);
                            // OFFボタンを閉じるボタンに変更
                            Close();
                        }
                    ),
                    btn2: new Common2ButtonPopup.Param(
                        _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel")
                    ),
                    maxWord : 1000
                    );
            }

        }
    }

    /// <summary>
    /// コンポーネント破棄
    /// </summary>
    public void Destroy()
    {
        // The one-argument call resolves to UnityEngine.Object.Destroy, removing the menu object.
        Destroy(this.gameObject);
    }

    /// <summary>
    /// 2D UI表示設定
    /// </summary>
    public void SetShareCameraMenu2DUI()
    {
        // キャラクターuuid
        string myCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

        // Nothing happens when Initialize found no local notify action.
        if (parentLocalNotify_ != null)
        {
            //画面共有を全ユーザーに公開しているか
            var isWebCamShare = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsShareWebCamSenderEnabled(shareTargetObj);
            var isMonitorShare = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsShareMonitorScreenSenderEnabled(shareTargetObj);
            // "Open to everyone" counts only when the share target reports an enabled web camera
            // or monitor-screen sender. Otherwise the decision falls to
            // CheckOperationPermissionOfShareCameraMenu.
            if (Convert.ToBoolean(parentLocalNotify_.GetShareCameraAvailableToAllUser()) && (isWebCamShare || isMonitorShare))
            {
                // 全員に画面共有を公開設定の場合
                this.Open();
            } else {
                if (CheckOperationPermissionOfShareCameraMenu())
                {
                    // 権限を持っている場合
                    this.Open();
                }
                else {
                    // Without permission, the menu is hidden and the feed goes straight to full
                    // screen.
                    this.Close();
                    this.FullScreen();
                }

            }           
        }
    }

    /// <summary>
    /// 停止ボタン押下処理
    /// </summary>
    private void Stop()
    {
        // Stopping goes through a confirmation popup rather than acting at once.
        CreateStopShareCameraPopup();
    }

    /// <summary>
    /// 全画面ボタン押下処理
    /// </summary>
    private void FullScreen()
    {
        ImageDistributionServiceManager imageDistributionServiceManager = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;

        // Without send/receive info, full screen does nothing.
        var info = imageDistributionServiceManager.GetSendAndReceiveInfo(shareTargetObj);

        if (info != null)
        {
            // いつものUIの準備
            ShareContentManager.LiveCameraAndScreenParam screenParam = new ShareContentManager.LiveCameraAndScreenParam(info.imageSourceType_);
            ShareContentManager.ContentParam param = new ShareContentManager.ContentParam(ShareContentManager.ContentType.ShareCamera, screenParam);
            // The share content popup is created with an empty completion callback. The routing
            // below runs only if the manager then reports IsShareCameraFullScreen and returns a
            // screen object.
            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateShareContentPopup(param, () =>
            {
            });

            // いつものUIを開き、その後で、カメラ共有を全画面へ移動して、共有しているさんがカメラ共有を止めるとき、カメラ共有機能を終了する
            if (SingletonMonoBehaviour<ShareContentManager>.Instance.IsShareCameraFullScreen)
            {
                var getScreen = SingletonMonoBehaviour<ShareContentManager>.Instance.GetShareCameraScreen;
                if (getScreen != null)
                {
                    // カメラ共有機能をどこに表示するか
                    if (info.imageSourceType == ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                    {
                        if (info.senderEnabled)
                        {
                            imageDistributionServiceManager.SetFullScreenViewObjectSenderForWebCamera(getScreen);
                        }
                        else if (info.receiverEnabled)
                        {
                            // Sender setters take only the screen, while the receiver setter also
                            // takes the share target.
                            imageDistributionServiceManager.SetFullScreenViewObjectReceiver(getScreen, shareTargetObj);
                        }

                    }
                    else if (info.imageSourceType == ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                    {
                        if (info.senderEnabled)
                        {
                            imageDistributionServiceManager.SetFullScreenViewObjectSenderForMonitorScreen(getScreen);
                        }
                        else if (info.receiverEnabled)
                        {
                            imageDistributionServiceManager.SetFullScreenViewObjectReceiver(getScreen, shareTargetObj);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// プレイヤーメニュー開く
    /// </summary>
    private void Open()
    {
        // Acts only when the menu is hidden, so the outline settings are applied once per opening.
        if (!ShareCameraMenuUI.activeInHierarchy)
        {
            ShareCameraMenuUI.SetActive(true);

            /// アウトライン開く
            Outline outline = shareTargetObj.GetComponent<Outline>() ?? shareTargetObj.AddComponent<Outline>();
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.OutlineColor = Color.red;
            outline.OutlineWidth = 5f;
            outline.IsDestroy = false;

        }
    }

    /// <summary>
    /// プレイヤーメニュー閉じる
    /// </summary>
    public void Close()
    {
        // Acts only when the menu is shown. Hiding it also destroys whichever Outline component
        // the monitor carries.
        if (ShareCameraMenuUI.activeInHierarchy)
        {
            ShareCameraMenuUI.SetActive(false);

            /// アウトライン閉じる
            Destroy(shareTargetObj.GetComponent<Outline>());
        }
    }

    /// <summary>
    /// プレイヤーメニュー項目の操作権限があるか判定
    /// </summary>
    private bool CheckOperationPermissionOfShareCameraMenu()
    {
        bool isPermission;
        // With no share info, only staff have permission.
        var info = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetSendAndReceiveInfo(shareTargetObj);
        // キャラクターuuid
        string myCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
        // 該当キャラはカメラの所有権を持っているかどうか
        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsPlayerMenuControlStaff(myCharacterUuid) || (info != null && info.senderEnabled) )
        {
            isPermission = true;
        }
        else {
            isPermission = false;
        }
        return isPermission;
    }
}
