/*
 * Drives the preview menu that renders avatars or gimmick objects. Init must run first: if
 * UiPreviewControll fails to initialize, isFatalError makes both activation methods return at
 * once; otherwise the serialized loading UI is registered with LoadManager. Each activation places
 * the preview root, resets the camera and starts a coroutine. The coroutine shows loading, waits
 * for the controller to build the avatar or object, sets the BODY or OBJ camera and hides loading.
 * Instance finds the component in the scene the first time it is read.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using IwSdk.Component.Gimmick.Avatar;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Core;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Cache;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.Common.Loading;
using Delta.Device;
using Delta.VtClient;

namespace Delta.Ui.Common
{
    public class UiPreviewMenu : MonoBehaviour
    {
        /// <summary>
        /// Cached by the Instance getter after the first lookup that finds a component.
        /// </summary>
        private static UiPreviewMenu instance;

        #region Measure

        private const string PLAYER_LOCAL_LAYER = "Delta_PlayerLocal";

        #endregion

        #region PrivateField
        /// <summary>
        /// 前に決定したアバターの情報
        /// </summary>
        private AvatarInfo oldInfo;

        /// <summary>
        /// 前に決定したアバターオブジェクト
        /// </summary>
        private Transform oldObj;
        #endregion


        #region SerializableField

        /// <summary>
        /// プレビュー管理
        /// </summary>
        [SerializeField]
        private UiPreviewControll previewSetting;

        /// <summary>
        /// カメラ管理
        /// </summary>
        [SerializeField]
        private UiPreviewCamera cameraSetting;

        /// <summary>
        /// プレビューカメラRenderテクスチャ出力用
        /// </summary>
        [SerializeField]
        private RawImage previewRenderTexture;

        /// <summary>
        /// ローディング
        /// </summary>
        [SerializeField]
        private AvatarNowloading nowloadingUi;

        #endregion

        /// <summary>
        /// Set only when Init fails and never reset here, so a failed Init turns off previews for
        /// the life of this component.
        /// </summary>
        private bool isFatalError;


        #region Property

        public static UiPreviewMenu Instance
        {
            get
            {
                // FindObjectOfType returns null when there is no active instance, so the lookup is
                // repeated on the next access.
                if (instance == null)
                    instance = (UiPreviewMenu)FindObjectOfType(typeof(UiPreviewMenu));
                return instance;
            }
        }

        /// <summary>
        /// PreviewController
        /// </summary>
        public UiPreviewControll PreviewControll { get => previewSetting; }

        /// <summary>
        /// プレビューカメラ管理
        /// </summary>
        public UiPreviewCamera PreviewCamera { get => cameraSetting; }

        #endregion

        /// <summary>
        /// 必要になるコンポーネントの初期化
        /// </summary>
        public void Init()
        {
            // 内部初期化
            if (!previewSetting.Initialize())
            {
                // Returning here also skips SetUpLoadingUi, so LoadManager keeps whatever
                // indicator it had before.
                isFatalError = true;
                return;
            }

            // NowloadingUiのセットアップ
            SetUpLoadingUi();
        }
        #region PublicMethod

        /// <summary>
        /// アバター用の生成
        /// </summary>
        public void ActivateAvatarPreview()
        {
            // Blocks activation after a failed Init; nothing is positioned and no coroutine
            // starts.
            if (isFatalError)
                return;
            // 編集中アバター情報のセット
            previewSetting?.SetEditAvatarInfo();

            // プレビューオブジェクトの親オブジェクトの位置調整 (アバターの足元あたりに配置する)
            previewSetting.SetPreviewTransformToWorld();

            // カメラ位置調整
            cameraSetting?.Initialize();

            // アバター用の生成
            StartCoroutine(SetUpAvatarCoroutine);
        }

        /// <summary>
        /// ギミック用の生成
        /// </summary>
        public void ActivateObjectPreview(string binaryCode, int binaryVersion)
        {
            // Unlike the avatar path, no edit-avatar info is set before creating the object.
            if (isFatalError)
                return;
            // プレビューオブジェクトの親オブジェクトの位置調整 (自分の真正面へ配置する)
            previewSetting.SetPreviewTransformToWorld();

            // カメラ位置調整
            cameraSetting?.Initialize();

            // ギミック用の生成
            StartCoroutine(SetupPreviewObj(binaryCode, binaryVersion));
        }

        #endregion


        #region Privaite Method

        /// <summary>
        /// NowloadingUiのセットアップ
        /// </summary>
        private void SetUpLoadingUi()
        {
            // A null nowloadingUi leaves LoadManager.AvatarLoading unchanged.
            if (nowloadingUi != null)
                LoadManager.AvatarLoading = nowloadingUi;
        }

        /// <summary>
        /// The indicator object is activated first when inactive, so SetAvatarLoading always runs
        /// on an active object; passing false deactivates it again right after.
        /// </summary>
        public void SetLoadingState(bool isStart)
        {
            if (nowloadingUi != null)
            {
                if (nowloadingUi.gameObject.activeSelf)
                {
                    nowloadingUi.SetAvatarLoading(isStart);
                }
                else
                {
                    nowloadingUi.gameObject.SetActive(true);
                    nowloadingUi.SetAvatarLoading(isStart);
                }

                // After a stop call the indicator stays hidden until the next
                // SetLoadingState(true).
                if (!isStart)
                    nowloadingUi.gameObject.SetActive(false);
            }
        }

        #region CoroutineMethod

        /// <summary>
        /// アバターの生成
        /// </summary>
        private IEnumerator SetUpAvatarCoroutine
        {
            // A getter that contains yield is an iterator, so each read of SetUpAvatarCoroutine
            // creates a new enumerator for StartCoroutine.
            get
            {
                // Loading is shown before the wait, so it stays visible for the whole CreateAvatar
                // wait.
                SetLoadingState(true);
                //Coroutineでロード完了待ち
                yield return previewSetting?.CreateAvatar();

                // カメラ位置をアバター用に変更
                cameraSetting?.SetCamera(UiPreviewCamera.Type.BODY);
                // Runs only after the camera is switched, so the indicator hides once the framed
                // avatar is ready.
                SetLoadingState(false);

            }
        }

        /// <summary>
        /// ギミックの生成
        /// </summary>
        private IEnumerator SetupPreviewObj(string binaryCode, int binaryVersion)
        {
            // Mirrors the avatar coroutine, but passes the binary code and version to CreateObj.
            SetLoadingState(true);
            //Coroutineでロード完了待ち
            yield return previewSetting?.CreateObj(binaryCode, binaryVersion);

            // カメラ位置をアバター用に変更
            cameraSetting?.SetCamera(UiPreviewCamera.Type.OBJ);

            // Hidden after the OBJ camera is set.
            SetLoadingState(false);

        }


        #endregion

        #endregion

        /// <summary>
        /// アバターを変更するメソッド
        /// </summary>
        public void ChangeAvatar()
        {
            // Logs at error level on every call, before any checks.
            Debug.LogError("ここはもう全く使われていないですか？");
            //アバターの表示を更新
            if(oldInfo!=null && oldObj != null)
            {
                // 同期オブジェクトがあるか確認
                if (NetworkPlayerManager.Instance.GetMyMunObjSync() != null)
                {
                    // The request carries the avatar's binary code, the save-data slot and an
                    // empty string.
                    int saveDataSlot = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum;
                    BaseRequestData data = LastAvatarUpdateContainer.GetRequestData(oldInfo.binaryCode, saveDataSlot, "");
                    WWWForm dataForm = data;
                    Debug.Log(oldInfo.binaryName + "_" + oldInfo.binaryCode);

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
                        oldInfo = null;
                    }, null);

                    // 同期するオブジェクトを再クローンして同期を再開
                    NetworkPlayerManager.Instance.SetMyAvatarInfo(oldInfo);
                    // Unlike UiPreviewAvatar.ChangeAvatar, no copy of oldObj is instantiated; the
                    // object itself becomes the local model.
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
    }
}
