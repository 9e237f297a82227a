/*
 * Plays a fixed movie file from the deployed world data folder of the current character. It plays
 * into a RawImage through a render texture. Initialize adds and starts a VideoPlayer. Update
 * copies its texture to Replace once the player is prepared. The popup closes either when playback
 * ends or when the button is pressed; the button also runs the OK callback first.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta.Sound;

namespace Delta.Ui.Common
{
    public class Popup_FullScreenMovie : PopupBase
    {
        [SerializeField] UiColliderCallbacker callbacker;               // ボタン
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENMOVIE))]
        private Text[] localizeTexts;
        private UnityEngine.Video.VideoPlayer videoPlayer_;
        

        public UnityEngine.UI.RawImage Replace;

        public Action<bool> OnUpdate;
        private Action onOkFunc;

        public void Initialize(
            Action onOk = null,
            Action afterClose = null, bool buttonActive = true)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts
    (transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENMOVIE)));
            // The player is created, set up and started here.
            videoPlayer_ = this.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
            videoPlayer_.source = UnityEngine.Video.VideoSource.Url;
            // The path joins the deploy folder path for the character UUID with a fixed relative
            // movie path, so the folder path must end with a separator.
            videoPlayer_.url = "file://" + IW_WorldBuffer.GetDeployWorldDataFilePath(SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.getInstance.CharacterUUID) + "Assets/DelMovie/砂の惑星_144p.mp4";
            videoPlayer_.playOnAwake = false;
            videoPlayer_.isLooping = false;
            videoPlayer_.waitForFirstFrame = true;
            videoPlayer_.renderMode = UnityEngine.Video.VideoRenderMode.RenderTexture;
            videoPlayer_.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitOutside;
            // 再生が終了した際にコールバックで呼ばれるメソッドを登録しておきます
            videoPlayer_.loopPointReached += OnLoopPointReached;
            videoPlayer_.Play();

            onOkFunc = onOk;
            afterCloseAnimationCallback = afterClose;

            if (!buttonActive)
            {
                callbacker.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Polls every frame. Once the player is prepared, Replace is enabled and shows the
        /// player's current texture.
        /// </summary>
        void Update()
        {
            if (videoPlayer_ != null)
            {
                if (videoPlayer_.isPrepared)
                {
                    if (Replace != null)
                    {
                        this.Replace.enabled = true;
                        this.Replace.texture = videoPlayer_.texture;
                    }
                }
            }
        }
        /// <summary>
        /// Runs the OK callback, if any, before closing.
        /// </summary>
        public void Decision()
        {
            if (onOkFunc != null)
            {
                onOkFunc();
            }
            Close();
        }

        protected override IEnumerator EnterAction()
        {
            callbacker.Callback = Decision;

            yield return base.EnterAction();
        }
        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }
        /// <summary>
        /// Ending playback closes the popup without running the OK callback.
        /// </summary>
        private void OnLoopPointReached(UnityEngine.Video.VideoPlayer vp)
        {
            // 再生終了！
            Close();
        }
    }
}
