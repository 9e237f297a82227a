/*
 * Shows and swaps the avatar in a menu preview. Start creates a loading indicator from Resources
 * when a render-texture camera is assigned and registers it with LoadManager. Callers set
 * InitPreviewLoadFlg or PreviewLoadFlg before passing a spawned avatar to SetMenuAvatarView. That
 * method parents the avatar under previewAvatarParent, turns it to face the same way as CommonMenu
 * and moves the camera to fit it. It then keeps the avatar either as the initial avatar or as the
 * current menu avatar, destroying the previous menu avatar, and clears both flags. Deleting
 * content destroys every child of the parent except the initial avatar, which CancelPreview shows
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using IwSdk.Component.Gimmick.Avatar;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Core;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Cache;
using Delta.Ui.Common.Loading;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Device;
using Delta.VtClient;
/// <summary>
/// アバター機能用プレビュー管理クラス
/// </summary>
namespace Delta.Ui.Common
{
    public class UiPreviewAvatar : MonoBehaviour
    {
        #region Measure

        /// <summary>
        /// SetMenuAvatarView resolves this name with LayerMask.NameToLayer for every transform of a
        /// previewed avatar.
        /// </summary>
        private const string PLAYER_LOCAL_LAYER = "Delta_PlayerLocal";

        #endregion


        #region SerializattionField

        /// <summary>
        /// アバター機能プレビュー本体のオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject previewAvatarObject;

        /// <summary>
        /// プレビュー用アバターの親オブジェクト
        /// </summary>
        [SerializeField]
        private Transform previewAvatarParent;

        /// <summary>
        /// ハットに撮影しているカメラオブジェクト
        /// </summary>
        [SerializeField]
        private Transform renderTexCamera;


        #endregion

        #region PrivateField

        /// <summary>
        /// Start loads the prefab at this Resources path and instantiates it as a child of this
        /// component's transform.
        /// </summary>
        private readonly string NOWLOADING_AVATAR_PATH = "Prefab/Utility/Loading/AvatarNowloading";

        /// <summary>
        /// 最初に表示するアバター
        /// </summary>
        private GameObject initPreviewAvatar;

        /// <summary>
        /// メニュー内で表示したオブジェクト
        /// </summary>
        private GameObject prevMenuAvatar;

        /// <summary>
        /// 前に決定したアバターの情報
        /// </summary>
        private AvatarInfo oldInfo;

        /// <summary>
        /// 前に決定したアバターオブジェクト
        /// </summary>
        private Transform oldObj;

        /// <summary>
        /// ロード画面
        /// </summary>
        private AvatarNowloading avatarNowLoading;

        #endregion


        #region Properties

        /// <summary>
        /// プレビューオブジェクトが読み込み中かどうかをのフラグ
        /// </summary>
        public bool IsPrevAvatarLoad { get => PreviewLoadFlg || InitPreviewLoadFlg; }

        /// <summary>
        /// プレビューのロードフラグ
        /// </summary>
        public bool PreviewLoadFlg { get; set; }

        /// <summary>
        /// 最初に表示するアバターのロードフラグ
        /// </summary>
        public bool InitPreviewLoadFlg { get; set; }

        /// <summary>
        /// Null when no renderTexCamera is assigned or the loaded prefab has no AvatarNowloading
        /// anywhere in its hierarchy.
        /// </summary>
        public AvatarNowloading AvatarNowLoadind => avatarNowLoading;

        #endregion


        #region MonoBehavoiur Event

        /// <summary>
        /// 初期化処理
        /// </summary>
        void Start()
        {
            // Without a render camera no indicator is created, avatarNowLoading stays null and
            // LoadManager.AvatarLoading is left unchanged.
            if (renderTexCamera != null)
            {
                GameObject loadingObj = Instantiate(Resources.Load(NOWLOADING_AVATAR_PATH) as GameObject, transform);
                // GetComponentInChildren searches the instantiated object itself and then its
                // descendants.
                avatarNowLoading = loadingObj.GetComponentInChildren<AvatarNowloading>();

                if (avatarNowLoading != null)
                {
                    // Passes false before registering, so LoadManager receives the indicator with
                    // loading switched off.
                    avatarNowLoading.SetAvatarLoading(false);
                    // UiPreviewMenu.SetUpLoadingUi writes the same static slot, so whichever of
                    // the two runs last owns it.
                    LoadManager.AvatarLoading = avatarNowLoading;
                }
            }
        }

        #endregion


        #region Puublic Method

        /// <summary>
        /// アバターのプレビューオブジェクトを有効にする
        /// ※メニュー画面有効時に使用
        /// </summary>
        public void ActivePreviewAvatar()
        {
            // Unity's implicit bool check is false both for null and for a destroyed GameObject.
            if (!previewAvatarObject)
                return;
            previewAvatarObject.SetActive(true);
        }

        /// <summary>
        /// アバターのプレビューオブジェクトを無効にする
        /// ※メニュー画面終了時に使用
        /// </summary>
        public void InactivePreviewAvatar()
        {
            // Both the initial and the content avatars are removed before hiding, so the parent is
            // empty the next time the preview opens.
            DeleteInitPreview();
            DeleteContentPreviewAvatar();

            if (!previewAvatarObject)
                return;
            previewAvatarObject.SetActive(false);
        }

        /// <summary>
        /// 最初に表示しているアバターの削除
        /// </summary>
        public void DeleteInitPreview()
        {
            // 最初に表示しているアバターの削除
            if (initPreviewAvatar != null)
                Destroy(initPreviewAvatar);
            // Destroy only takes effect at the end of the frame, so the reference is cleared at
            // once for later null checks.
            initPreviewAvatar = null;
        }

        /// <summary>
        /// 現在表示しているプレビューオブジェクトの削除
        /// </summary>
        public void DeleteContentPreviewAvatar()
        {
            // DeleteAvatarContent spares the initial avatar, so only content avatars are removed
            // here.
            DeleteAvatarContent();
        }

        /// <summary>
        /// 選択前のアバター情報のセット
        /// </summary>
        /// <param name="info"></param>
        public void SetOldAvatarInfo(AvatarInfo info)
        {
            // The stored value is what GetPreviewAvatarInfo returns and what ChangeAvatar uploads
            // and applies.
            oldInfo = info;
        }

        /// <summary>
        /// アバターのプレビュー終了時に使用
        /// </summary>
        public void CancelPreview()
        {
            // 表示していたアバターの削除
            DeleteContentPreviewAvatar();
            // アバター情報の上書き
            SetOldAvatarInfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo);
            // 最初に表示するアバターの表示
            if (initPreviewAvatar != null)
                initPreviewAvatar.SetActive(true);
        }

        /// <summary>
        /// アバター情報の取得
        /// </summary>
        /// <returns></returns>
        public AvatarInfo GetPreviewAvatarInfo()
        {
            // Null until SetOldAvatarInfo or CancelPreview runs, and null again once
            // ChangeAvatar's request callback has run.
            return oldInfo;
        }

        /// <summary>
        /// UIに表示するアバターのセット
        /// </summary>
        /// <param name="gObj"></param>
        public void SetMenuAvatarView(GameObject gObj)
        {
            // If either object is null nothing is placed, but the load flags below are still
            // cleared.
            if (gObj != null && previewAvatarParent != null)
            {
                // 初期化
                gObj.transform.SetParent(previewAvatarParent, false);
                // SetParent with worldPositionStays false keeps the old local values, so the world
                // position is set explicitly to put the avatar on the parent's origin.
                gObj.transform.position = previewAvatarParent.position;
                // カメラフレームの回転に合わせて回転
                gObj.transform.eulerAngles = GetMenuRotation();

                // メニュー用プレビューのカメラ位置調整
                SetPrevMenuAvatarCamera(gObj.GetComponent<IW_AvatarCustom>());

                // クリック判定用のレイヤー設定
                foreach (Transform child in gObj.GetComponentsInChildren<Transform>())
                    child.gameObject.layer = LayerMask.NameToLayer(PLAYER_LOCAL_LAYER);

                //前アバター情報を保持
                oldObj = gObj.transform;

                // 初期化フラグがある場合
                if (InitPreviewLoadFlg)
                {
                    //初期化オブジェクトとして保持
                    initPreviewAvatar = gObj;
                    //処理終了
                }
                else
                {
                    // 前回最初に表示したオブジェクトは非表示に
                    if (initPreviewAvatar != null)
                        initPreviewAvatar.SetActive(false);
                    // 前回表示したアバターがあったら削除
                    if (prevMenuAvatar != null)
                    {
                        // Only one content avatar besides the initial one is kept, so the previous
                        // menu avatar is destroyed before it is replaced.
                        Destroy(prevMenuAvatar);
                        prevMenuAvatar = null;
                    }
                    // 今回表示したオブジェクトを保持
                    prevMenuAvatar = gObj;
                }
            }

            // Both flags are cleared on every call, even when gObj was not placed, so
            // IsPrevAvatarLoad becomes false afterwards.
            PreviewLoadFlg = false;
            InitPreviewLoadFlg = false;
        }

        /// <summary>
        /// アバターを変更するメソッド
        /// </summary>
        public void ChangeAvatar()
        {
            // Logs at error level on every call, before any checks.
            Debug.LogError("ここはもう全く使われていないですか？");
            //アバターの表示を更新
            if (oldInfo != null && oldObj != null)
            {
                // 同期オブジェクトがあるか確認
                if (NetworkPlayerManager.Instance.GetMyMunObjSync() != null)
                {
                    // The request carries the avatar's binary code, the save-data slot from the
                    // login info and an empty string.
                    int saveDataSlot = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum;
                    BaseRequestData data = LastAvatarUpdateContainer.GetRequestData(oldInfo.binaryCode, saveDataSlot, "");
                    // Relies on a user-defined implicit conversion from BaseRequestData to
                    // WWWForm.
                    WWWForm dataForm = data;
                    Debug.Log(oldInfo.binaryName + "_" + oldInfo.binaryCode);

                    // The callback parses WebRequestManager.JsonText. On "NG" it shows an API
                    // error popup; otherwise it stores oldInfo as the original avatar and clears
                    // the trial avatar. Either way it nulls oldInfo.
                    WebRequestManager.Instance.StartRequest("my/last_avatar/update", WebRequestManager.ReceiveType.Json, dataForm, () =>
                    {
                        LastAvatarUpdateResponse container = LastAvatarUpdateContainer.GetResponse(WebRequestManager.Instance.JsonText);
                        if (container.__bas.result == "NG")
                        {
                            ErrorPopup.CreateTypeAPI(container.__err.errMsg, container.__err.errCode);
                        }
                        else
                        {
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(oldInfo);
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.ClearTryalAvatarInfo();
                        }
                        // Cleared on both branches, so a second ChangeAvatar call after the
                        // callback only logs a warning.
                        oldInfo = null;
                    }, null);

                    // 同期するオブジェクトを再クローンして同期を再開
                    Instantiate(oldObj, previewAvatarParent);
                    // Reads oldInfo as it stands now; the request callback that nulls it has no
                    // effect on this call until it runs.
                    NetworkPlayerManager.Instance.SetMyAvatarInfo(oldInfo);
                    // oldObj itself becomes the local model, while the copy made by Instantiate
                    // stays under previewAvatarParent.
                    MoveManager.Instance.SetLocalModel(oldObj.gameObject);

                    // 現在のオブジェクトのピックアップ物取得アイテムを削除する
                    IW_Bridge.Instance.BridgeGimmick.RemovePickupObject();

                    // アバターのカスタムパラメータの処理を行う場合は、パラメータを削る処理を行う
                    if(UserInfoManager.Instance.IsAvatarParam())
                        UserInfoManager.Instance.AvatarInfo.AvatarParameter.NonVRHandRelease();
                    // アバター情報の適用処理
                    UserInfoManager.Instance.SetupAvatar( oldObj.gameObject );
                    
                    // 前オブジェクトのクリア
                    oldObj = null;
                }
                else
                {
                    // Nothing is sent or applied when the player has no own sync object.
                    Debug.LogWarning("Not found self-synchronization object. ");
                }
            }
            else
            {
                // Reached when either oldInfo or oldObj is null.
                Debug.LogWarning("Can not change because not fuond avatar. ");
            }
        }
        #endregion


        #region Privaite Method

        /// <summary>
        /// アバターの取得に応じたカメラの角度
        /// </summary>
        /// <returns></returns>
        private Vector3 GetMenuRotation()
        {
            // メニューのパネルと同じ角度にする
            Vector3 eulerAngle = new Vector3(
                CommonMenu.Instance.transform.eulerAngles.x,
                CommonMenu.Instance.transform.eulerAngles.y,
                0
                );
            // Z is zeroed so the avatar follows only the menu's pitch and yaw; a menu at (10, 200,
            // 5) gives (10, 200, 0).
            return eulerAngle;
        }

        /// <summary>
        /// メニュー用プレビューのカメラ位置調整
        /// </summary>
        /// <param name="iwAvatarCustom"></param>
        private void SetPrevMenuAvatarCamera(IW_AvatarCustom iwAvatarCustom)
        {
            // With no render camera there is nothing to position.
            if (renderTexCamera == null)
                return;
            // If the avatar component or its CameraTransform is missing, the camera falls back to
            // the fixed local position in the else branch.
            if ( iwAvatarCustom && iwAvatarCustom.CameraTransform)
            {
                // カメラの位置から、カメラの位置を図る
                Vector3 pos = iwAvatarCustom.CameraTransform.position;

                // Assigned only in the branch for device values below AppMobile_Portrait.
                Vector3 avatarCameraOffset;
                DeviceTypeManager.Device device = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
                switch (device)
                {
                    // Mobile layouts derive the camera from the world height of the avatar's
                    // camera transform; pos.y = 1.6 gives (0, 1.04, 2.4).
                    case DeviceTypeManager.Device.AppMobile_Portrait:
                    case DeviceTypeManager.Device.AppMobile_Landscape:
                        renderTexCamera.localPosition = new Vector3(0, pos.y * 0.65f, pos.y * 1.5f);
                        break;
                    default:
                        // Depends on the enum order: values declared before AppMobile_Portrait use
                        // the lossy scale, and later non-mobile values leave the camera where it
                        // is.
                        if (device < DeviceTypeManager.Device.AppMobile_Portrait)
                        {
                            //カメラがスケールで調整される物で対応
                            avatarCameraOffset = iwAvatarCustom.CameraTransform.lossyScale;
                            //カメラがスケールで調整される物で対応
                            renderTexCamera.localPosition = new Vector3(0, avatarCameraOffset.y * 0.9f, avatarCameraOffset.y * 2);
                        }
                        // For scale y = 1 the desktop branch places the camera at (0, 0.9, 2).
                        break;
                }
            }
            else
            {
                // カメラの位置をアバターのデフォルトに戻す
                renderTexCamera.localPosition = new Vector3(0, 1f, 1.7f);
            }
        }

        /// <summary>
        /// 現在表示しているアバターを削除
        /// </summary>
        private void DeleteAvatarContent()
        {
            // With no parent assigned there are no children to remove.
            if(previewAvatarParent != null)
            {
                // Iterating a Transform yields only its direct children; Destroy waits until the
                // end of the frame, so children stay in the enumeration while the loop runs.
                foreach (Transform avatar in previewAvatarParent)
                {
                    // The initial avatar is skipped so CancelPreview can show it again.
                    if (initPreviewAvatar != null && initPreviewAvatar.transform == avatar)
                        continue;
                    Destroy(avatar.gameObject);
                }
            }
        }

        #endregion
    }
}
