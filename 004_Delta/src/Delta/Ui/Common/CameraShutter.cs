/*
 * Drives the camera UI's shutter: a button press either captures at once or starts a countdown
 * coroutine, then captures into a single shared photo texture. The capture source is resolved on
 * every access: the AR service's screenshot component in real-camera mode, otherwise a ScreenShot
 * component on the chosen camera. After a capture, the preview is shown and Update counts
 * saveWaitTime down before saving; with no preview the photo is saved at once. Closing the preview
 * by its close button or by clicking the image cancels the pending save.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;
using Delta.Utility;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class CameraShutter : MonoBehaviour
    {
        [SerializeField]
        private UiColliderCallbacker shutter;
        [SerializeField]
        private PhotoTextureGenerator photoTextureGenerator = null;

        private PhotoPreview photoPreview;
        private bool isPreparingPhotoImage;
        /// <summary>
        /// -1 (or any value not above zero) means no save is pending; a positive value is the
        /// seconds left before Update saves the shown photo.
        /// </summary>
        private float saveWaitTime = -1;

        private Texture2D photoImage = null;

        private PhotoSave photoSave;
        private ScreenShot virtualScreenShot;
        private Coroutine timerCoroutine;
        private bool isWaitTimedPhotoShot = false;

        [SerializeField]
        private Camera vrPhotoCamera;

        public Camera VRPhotoCamera
        {
            get
            {
                return vrPhotoCamera;
            }
            set
            {
                vrPhotoCamera = value;
            }
        }

        /// <summary>
        /// Re-evaluated on each read, so a switch between real and virtual camera mode changes the
        /// capture source without re-running Start.
        /// </summary>
        private ScreenShot screenShot
        {
            get
            {
                if (ARServiceManager.HasInstance && ARServiceManager.Instance.cameraMode == ARServiceManager.CameraMode.Real)
                {
                    return ARServiceManager.Instance.serialize.screenShot;
                }
                else
                {
                    return virtualScreenShot;
                }
            }
        }

        [Header("タイムゲージ画像")]
        [SerializeField]
        UnityEngine.UI.Image _timerGauge;
        // Use this for initialization
        void Start()
        {
            shutter.Callback = TakePhoto;

            Camera camera = DeviceTypeManager.Instance.Camera_;
            //vrタイプはアスペクト比と座標が違うからvrのカメラを使う
            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VrEdit
                || DeviceTypeManager.Instance.ui3D)
            {
                // Device types ordered below VrEdit, and any 3D UI, capture through the serialized
                // VR camera instead of the device camera.
                camera = VRPhotoCamera;
            }

            // An existing ScreenShot on the camera is reused; one is added only when absent.
            virtualScreenShot = camera.gameObject.GetComponent<ScreenShot>();
            if (virtualScreenShot == null)
            {
                virtualScreenShot = camera.gameObject.AddComponent<ScreenShot>();
            }

            photoSave = PhotoSave.Instance;

            photoPreview = CameraUIManager.Instance.PhotoPreview;
            if (photoPreview != null)
            {
                photoPreview.OnEndPreview += (onCloseButton, onCliclPreviewImage) =>
                {
                    // Only endings caused by the close button or by clicking the image clear the
                    // pending save; any other ending leaves saveWaitTime running, so Update still
                    // saves.
                    if (!onCloseButton &&
                        !onCliclPreviewImage)
                    {
                        return;
                    }
                    saveWaitTime = -1;
                };
            }

            if (photoTextureGenerator == null)
            {
                photoTextureGenerator = GetComponent<PhotoTextureGenerator>();
            }
            // Without a generator, photoImage stays null and SavePhoto does nothing.
            if (photoTextureGenerator != null)
            {
                //写真撮影用テクスチャの作成
                SetPhotoImageTexture(photoTextureGenerator.GenerateRenderTexture());
            }
        }

        void Update()
        {
            ShutterButtonUpdate();
            if (saveWaitTime > 0)
            {
                saveWaitTime -= Time.deltaTime;
                // Example: PreviewTime 3 counts down over about 3 seconds of frames, then saves
                // once and resets to -1 so it does not repeat.
                if (saveWaitTime > 0)
                {
                    return;
                }

                SavePhoto();
                saveWaitTime = -1;
            }
        }

        public void ShutterButtonUpdate()
        {
            if (CameraUIManager.Instance == null || screenShot == null)
            {
                return;
            }

            // The shutter is locked while pixels are still being read in parts or a timed shot is
            // counting down.
            if (screenShot.isSplitReadingPixels || isWaitTimedPhotoShot)
            {
                CameraUIManager.Instance.DisableShutterButton();
            }
            else
            {
                CameraUIManager.Instance.EnableShutterButton();
            }
        }

        public void TakePhoto()
        {
            int waitSec = 0;
            waitSec = CameraUIManager.Instance.GetCurrentShutterTimerSec();
            // A negative timer setting is treated as "no shot".
            if (waitSec < 0)
            {
                return;
            }

            if (waitSec == 0)
            {
                TakeScreenShot();
            }
            else
            {
                timerCoroutine = StartCoroutine(TakeTimedPhoto(waitSec));
            }

        }

        IEnumerator TakeTimedPhoto(int waitSec)
        {
            isWaitTimedPhotoShot = true;
            CameraUIManager.Instance.DisableShutterTimerButton();
            float waittime = waitSec;
            while (waittime > 0)
            {
                waittime -= Time.deltaTime;

                if (_timerGauge != null)
                {
                    // The gauge shows the fractional part of the remaining time: 2.4 s gives 0.4;
                    // on the last frame waittime can drop below zero, e.g. -0.02, and the sign
                    // flip gives 0.02.
                    int totalSec = (int)waittime;
                    float num = waittime;
                    num -= totalSec;
                    if (num < 0) num *= -1;

                    _timerGauge.fillAmount = num;
                }

                // Steps the on-screen seconds down once each time a whole second passes: starting
                // at 3, when waittime reaches 1.9, 3 > 2.9 holds and the text becomes 2.
                if (waitSec > (waittime + 1))
                {
                    CameraUIManager.Instance.ChangeShutterTimerSecText(--waitSec);
                }

                yield return new WaitForEndOfFrame();
            }

            if (_timerGauge != null)
            {
                _timerGauge.fillAmount = 1f;
            }

            // Capture happens before the timer text and button are restored and before the busy
            // flag clears, so the shutter stays locked until the shot is requested.
            TakeScreenShot();
            CameraUIManager.Instance.SetCurrentShutterTimerSecText();
            CameraUIManager.Instance.EnableShutterTimerButton();
            isWaitTimedPhotoShot = false;
            timerCoroutine = null;
        }

        void TakeScreenShot()
        {
            // Every capture writes into the same photoImage texture, so a photo still waiting in
            // preview is saved first instead of being overwritten unsaved.
            if (saveWaitTime > 0)
            {
                SavePhoto();
            }

            screenShot.TakeScreenShot(photoImage, () =>
            {
                if (photoPreview == null)
                {
                    SavePhoto();
                    return;
                }
                // Starts the preview countdown that Update turns into a save.
                saveWaitTime = photoPreview.PreviewTime;
                photoPreview.ShowPreviewImage();
            });
        }

        public void SavePhoto()
        {
            if (photoImage == null)
            {
                return;
            }
            photoSave.Save(photoImage, null);
        }

        //写真撮影テクスチャの設定
        private void SetPhotoImageTexture(Texture2D texture)
        {
            photoImage = texture;
            if (photoPreview == null)
            {
                return;
            }
            // The preview shows the capture texture itself, so each new capture appears in it
            // without setting the image again.
            photoPreview.SetPreviewImage(photoImage);
            photoPreview.SetPreviewImageAspect(photoTextureGenerator.TextureAspect);
        }

        /// <summary>
        /// カメラモードを抜けるとき
        /// </summary>
        public void OnExitCameraMode()
        {
            // カメラボタンは非表示にしておく
            if (MainMenu.IsExist)
            {
                MainMenu.Instance.Bottom.SetButtonEnabled(HUDBottom.FooterType.Camera, false);
            }

            // timerCoroutine is non-null only while a countdown runs, since the coroutine clears
            // it when it finishes.
            if (timerCoroutine == null)
            {
                return;
            }

            CameraUIManager.Instance.SetCurrentShutterTimerSecText();
            CameraUIManager.Instance.EnableShutterTimerButton();

            if (isWaitTimedPhotoShot)
            {
                isWaitTimedPhotoShot = false;
            }

            if (_timerGauge != null)
            {
                _timerGauge.fillAmount = 1f;
            }

            // Stopping the coroutine here prevents a capture from firing after the camera mode has
            // been left.
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
    }
}
