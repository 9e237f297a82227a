/*
 * Lets the player pick a local picture, position it under a mask and save it as their profile
 * image. Initialize localizes the labels, builds the local JPG path for the current character and
 * starts the parameterless LoadImage, which shows any thumbnail already on the server; choosing a
 * file through the file panel runs the path overload instead. Move buttons, drag, scroll and the
 * two sliders change the preview's position, scale and rotation, tracked in imagePosition and
 * imageScale. SaveImage crops a screenshot to the mask area and writes it as a JPG. It then asks
 * the server to delete the thumbnail when no sprite is shown, or uploads the crop, and on success
 * refreshes profile data and notifies the room.
 */
using UnityEngine;
using UnityEngine.UI;
using SFB;
using System.IO;
using Coffee.UIExtensions;
using System.Collections;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using UnityEngine.Events;

namespace Delta.Ui.GameMenu
{
    public class ProfileImage : PopupBase
    {
        /// <summary>
        /// The inspector array is labelled with the TEXT_UI_PROFILE_IMAGE names and Initialize
        /// passes those same names to SetUITexts, so entry order should follow that enum.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PROFILE_IMAGE))]
        private Text[] localizeTexts = null;
        /// <summary>
        /// The RectTransform of its Unmask child sets both the crop area in SaveImage and the
        /// preview size when a server thumbnail loads; SaveImage switches the whole object off
        /// during capture.
        /// </summary>
        [SerializeField] private GameObject imageMask;
        [SerializeField] private Button buttonToSetParameter;
        [SerializeField] private Button buttonImageClear;
        [SerializeField] private Button buttonImageMoveUp;
        [SerializeField] private Button buttonImageMoveDown;
        [SerializeField] private Button buttonImageMoveLeft;
        [SerializeField] private Button buttonImageMoveRight;
        [SerializeField] private Button buttonScaleMinus;
        [SerializeField] private Button buttonScalePlus;
        [SerializeField] private Button buttonScaleReset;
        [SerializeField] private Button buttonRotationMinus;
        [SerializeField] private Button buttonRotationPlus;
        [SerializeField] private Button buttonRotationReset;
        [SerializeField] private Slider scaleSlider;
        [SerializeField] private Slider rotateSlider;
        [SerializeField] private Text textScaleValue;
        [SerializeField] private Text textRotateValue;
        [SerializeField] private Image imagePreview;
        [SerializeField] private GameObject notice;

        /// <summary>
        /// Passed to the file panel so only png, jpg and jpeg files are offered.
        /// </summary>
        private readonly ExtensionFilter[] imageExtensionFilters = new[] { new ExtensionFilter("Image Files", "png", "jpg", "jpeg") };
        /// <summary>
        /// Move buttons and drag add to this and write it back to the preview, so it has to match
        /// the RectTransform; SetImageEditActive keeps them matched by zeroing both.
        /// </summary>
        private Vector3 imagePosition;
        /// <summary>
        /// Only x and y follow the scale slider; z keeps whatever Initialize read from the preview.
        /// </summary>
        private Vector3 imageScale;
        private GameObject statusWindow;
        /// <summary>
        /// Local-space units per move-button press, e.g. three Up presses raise y by 30.
        /// </summary>
        private const int ImageMoveDistance = 10;

        /// <summary>
        /// Set in Initialize to UserDataPath/&lt;characterUuid&gt;/profile_image.jpg; SaveImage
        /// writes the cropped JPG here.
        /// </summary>
        private string createImagePath;
        private Vector2 mouseCurrentPos;
        /// <summary>
        /// Pointer position from the previous drag step; OnBeginDrag seeds it so the first OnDrag
        /// delta is measured from where the drag began.
        /// </summary>
        private Vector3 mouseLastPos;
        /// <summary>
        /// Mirrors the last SetEditActive call and gates OnDrag and OnScroll.
        /// </summary>
        private bool isEditable;


        public void Initialize()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILE_IMAGE)));
            // Runs before the transform is read below, so the scale label and preview scale
            // already match the slider's current value.
            OnSliderScaleValueChange();

            // Inside a room whose event ticket info forbids face pictures, a three-second toast is
            // shown, but loading still continues.
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null && !SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.isUseFacePicture)
            {
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_2_1"), 3.0f);
            }
            
            createImagePath = SaveDataManager.UserDataPath + "/" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid + "/profile_image.jpg";

            imagePosition = imagePreview.rectTransform.localPosition;
            imageScale = imagePreview.rectTransform.localScale;

            // Shows the server-side thumbnail if one exists; editing stays off until a local file
            // is chosen.
            StartCoroutine(this.LoadImage());
        }

        public void OnButtonCancel()
        {
            this.Close();
        }

        /// <summary>
        /// Reads a local file through WWW with a file URL. On a read error it stops silently; above
        /// 10485760 bytes (10 MiB) it opens an OK popup and stops without touching the preview.
        /// Otherwise the preview takes the texture's pixel size and a sprite with a bottom-left
        /// pivot.
        /// </summary>
        IEnumerator LoadImage(string path) {
            var www = new WWW("file:///" + path);
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) 
            {
                yield break;
            }
            if (www.bytesDownloaded > 10485760) {
                ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_3_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_3_2"));
                yield break;
            }
            var loadedTexture = www.texture;
            this.imagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(loadedTexture.width, loadedTexture.height);
            this.imagePreview.sprite = Sprite.Create(loadedTexture, new Rect(0, 0, loadedTexture.width, loadedTexture.height), Vector2.zero);
            // Resets position, scale and rotation so each newly chosen picture starts at the local
            // origin, 100% and 0°, then turns editing on.
            SetImageEditActive(true);
            this.buttonToSetParameter.interactable = true;
            this.buttonImageClear.interactable = true;
            this.notice.SetActive(false);
        }
        /// <summary>
        /// Runs to completion in its first step despite being a coroutine. It switches editing off,
        /// then makes the clear button non-interactable when faceIconVersion is blank or
        /// ThumbnailManager refuses the request. When the request is accepted, the preview takes
        /// the mask's size and the save button is enabled.
        /// </summary>
        IEnumerator LoadImage() {
            SetEditActive(false);

            // プロフィールバージョンが空(画像未設定)ならクリアボタンを無効に
            if (string.IsNullOrWhiteSpace(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.faceIconVersion))
            {
                this.buttonImageClear.interactable = false;
            } else
            {
                var result = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, imagePreview);
                if (!result)
                {
                    this.buttonImageClear.interactable = false;
                }
                else
                {
                    Vector2 size = imageMask.GetComponentInChildren<Unmask>().GetComponent<RectTransform>().sizeDelta;
                    this.imagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y);
                    this.buttonToSetParameter.interactable = true;
                    this.notice.SetActive(false);
                }
            }
            yield break;
        }
        /// <summary>
        /// Removes the sprite and resets transforms, then shows the notice; the save button is left
        /// as it was, so saving now takes SaveImage's delete branch because the sprite is null.
        /// </summary>
        public void OnButtonClearImage() {
            SetImageEditActive(false);
            this.buttonImageClear.interactable = false;
            this.notice.SetActive(true);
        }

        /// <summary>
        /// Hides the mask and move buttons, waits for end of frame so the capture reflects that,
        /// grabs the screen and crops the area covered by the Unmask rect before branching on
        /// whether a sprite is shown.
        /// </summary>
        IEnumerator SaveImage() {
            // ぼかし対象から外す
            imageMask.SetActive(false);

            // 移動ボタンをスクリーンショットすると表示されてしまうので非表示にする
            buttonImageMoveUp.gameObject.SetActive(false);
            buttonImageMoveDown.gameObject.SetActive(false);
            buttonImageMoveLeft.gameObject.SetActive(false);
            buttonImageMoveRight.gameObject.SetActive(false);

            // UIの描画が終わるまで待たないとダメっぽい
            yield return new WaitForEndOfFrame();

            // スクリーンショットを撮る
            var image = ScreenCapture.CaptureScreenshotAsTexture();
            var rectTransform = imageMask.GetComponentInChildren<Unmask>().GetComponent<RectTransform>();
            // Rect size times lossyScale gives the on-screen pixel size, e.g. a 200×200 rect under
            // a scale of 1.5 gives 300×300; the transform's world position, truncated to ints, is
            // then used as the lower-left corner of the GetPixels block.
            var realSize = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
            int width = (int)realSize.x;
            int height = (int)realSize.y;
            int x = (int)rectTransform.transform.position.x;
            int y = (int)rectTransform.transform.position.y;
            var colors = image.GetPixels(x, y, width, height);
            var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            texture.SetPixels(colors);
            // Each save overwrites the same file for this character.
            File.WriteAllBytes(createImagePath, texture.EncodeToJPG());
            Debug.Log("ProfileImage.SaveImage: Save image path : " + createImagePath);

            // Editing controls and move buttons stay off after capture in both branches.
            SetEditActive(false);

            // ぼかし対象に戻す
            imageMask.SetActive(true);

            // 画像が表示されていないなら画像を削除
            if(imagePreview.sprite == null)
            {
                // On "OK" a confirmation popup closes this window when dismissed and profile data
                // is refetched; in this branch the just-written local JPG is also deleted.
                var thumbnailDeleteRequestData = ThumbnailDeleteContainer.GetRequestData(4, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "/thumbnail/delete",
                    WebRequestManager.ReceiveType.Json,
                    thumbnailDeleteRequestData,
                    async () => {
                        var thumbnailDeleteResponse = ThumbnailDeleteContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        if (thumbnailDeleteResponse.__bas.result == "OK")
                        {
                            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_2"), null, () => { this.Close(); }, true);
                            // The room update runs inside GetMyProfileData's callback so the RPC
                            // carries the refreshed faceIconVersion; outside a room only the
                            // profile data is refreshed.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.GetMyProfileData(new UnityAction(() => { 
                                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                                {
                                    MunObjSync SelfAvatar = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
                                    if (SelfAvatar != null)
                                    {
                                        SelfAvatar.RpcSend_FaceIconVersion(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.faceIconVersion);
                                    }
                                    SingletonMonoBehaviour<Delta.Avatar.Default.FacePictureLoader>.Instance.Request(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                                }
                            }));
                            File.Delete(createImagePath);
                        }
                        else
                        {
                            // Any result other than "OK" closes the popup and shows an API error
                            // popup with the server's message and code.
                            this.Close();
                            ErrorPopup.CreateTypeAPI(thumbnailDeleteResponse.__err.errMsg, thumbnailDeleteResponse.__err.errCode);
                            Debug.Log("Thumbnail Delete Response Err");
                        }
                    }
                );
            }
            // 画像が表示されているなら画像をアップロード
            else
            {
                // The upload body is encoded again from the cropped texture rather than read back
                // from the file.
                var thumbnailUploadRequestData = ThumbnailUploadContainer.GetRequestData(4, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, texture.EncodeToJPG());
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "thumbnail/upload",
                    WebRequestManager.ReceiveType.Json,
                    thumbnailUploadRequestData,
                    async () => {
                        var thumbnailUploadResponse = ThumbnailUploadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        if (thumbnailUploadResponse.__bas.result == "OK")
                        {
                            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profileimage_1_2"), null, () => { this.Close(() => { ThumbnailManager.Instance.TryUnloadCache(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, true); }); }, true);
                            SingletonMonoBehaviour<UserInfoManager>.Instance.GetMyProfileData(new UnityAction(() => { 
                                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                                {
                                    MunObjSync SelfAvatar = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
                                    if (SelfAvatar != null)
                                    {
                                        SelfAvatar.RpcSend_FaceIconVersion(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.faceIconVersion);
                                    }
                                    SingletonMonoBehaviour<Delta.Avatar.Default.FacePictureLoader>.Instance.Request(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                                }
                            }));
                        }
                        else
                        {
                            this.Close();
                            ErrorPopup.CreateTypeAPI(thumbnailUploadResponse.__err.errMsg, thumbnailUploadResponse.__err.errCode);
                            Debug.Log("Thumbnail Upload Response Err");
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The reset handlers only assign slider values; the preview changes through the slider
        /// change handlers when setting the value fires them. With active false the sprite is
        /// removed, which drag, scroll and save treat as having no image.
        /// </summary>
        void SetImageEditActive(bool active) {
            // Set Initializer
            this.imagePreview.rectTransform.localPosition = this.imagePosition = Vector3.zero;
            OnButtonScaleReset();
            OnButtonRotateReset();
            if (!active) {
                this.imagePreview.sprite = null;
            }

            SetEditActive(active);
        }

        /// <summary>
        /// Toggles interactability of the sliders and scale/rotation buttons and shows or hides the
        /// move buttons entirely; the save and clear buttons are left to callers.
        /// </summary>
        void SetEditActive(bool active)
        {
            this.isEditable = active;
            this.scaleSlider.interactable = active;
            this.rotateSlider.interactable = active;
            this.buttonScaleMinus.interactable = active;
            this.buttonScalePlus.interactable = active;
            this.buttonScaleReset.interactable = active;
            this.buttonRotationMinus.interactable = active;
            this.buttonRotationPlus.interactable = active;
            this.buttonRotationReset.interactable = active;
            this.buttonImageMoveUp.gameObject.SetActive(active);
            this.buttonImageMoveDown.gameObject.SetActive(active);
            this.buttonImageMoveLeft.gameObject.SetActive(active);
            this.buttonImageMoveRight.gameObject.SetActive(active);
        }


        public void OnButtonSelectImage() {
            // Single-file, async dialog; an empty result leaves the popup unchanged, otherwise
            // only the first path is loaded.
            StandaloneFileBrowser.OpenFilePanelAsync ("Select Photo", "", imageExtensionFilters, false, paths => {
                if (paths.Length > 0) {
                    this.StartCoroutine (this.LoadImage (paths[0]));
                }
            });
        }
        public void OnButtonToSetProfileImageParameterStep() {
            // SaveImage has to run as a coroutine because it waits for end of frame before
            // capturing.
            this.StartCoroutine (this.SaveImage ());
        }

        public void OnButtonImageMoveUp() {
            this.imagePosition.y += ImageMoveDistance;
            this.imagePreview.rectTransform.localPosition = this.imagePosition;
        }
        public void OnButtonImageMoveDown() {
            this.imagePosition.y -= ImageMoveDistance;
            this.imagePreview.rectTransform.localPosition = this.imagePosition;
        }
        public void OnButtonImageMoveLeft() {
            this.imagePosition.x -= ImageMoveDistance;
            this.imagePreview.rectTransform.localPosition = this.imagePosition;
        }
        public void OnButtonImageMoveRight() {
            this.imagePosition.x += ImageMoveDistance;
            this.imagePreview.rectTransform.localPosition = this.imagePosition;
        }

        public void OnSliderScaleValueChange() {
            Debug.Log("Scale Value Changed. Scale: " + this.scaleSlider.value.ToString());
            // A slider value of 1 means 100%; e.g. 1.25 shows "125%" and scales x and y to 1.25.
            this.textScaleValue.text = (this.scaleSlider.value * 100).ToString() + "%";
            this.imageScale.x = this.scaleSlider.value;
            this.imageScale.y = this.scaleSlider.value;
            this.imagePreview.rectTransform.localScale = this.imageScale;
        }
        public void OnButtonScaleMinus() {
            // Steps of 0.1 clamped to the slider's own range, e.g. 0.95 with a maximum of 1
            // becomes 1.
            this.scaleSlider.value = Mathf.Clamp(this.scaleSlider.value - 0.1f, this.scaleSlider.minValue, this.scaleSlider.maxValue);
        }
        public void OnButtonScalePlus() {
            this.scaleSlider.value = Mathf.Clamp(this.scaleSlider.value + 0.1f, this.scaleSlider.minValue, this.scaleSlider.maxValue);
        }
        public void OnButtonScaleReset() {
            this.scaleSlider.value = 1.0f;
        }

        public void OnSliderRotateValueChange() {
            Debug.Log("Rotate Value Changed. Rotate: " + this.rotateSlider.value.ToString());
            this.textRotateValue.text = this.rotateSlider.value.ToString() + "°";
            // Sets world rotation outright to a z-only angle in degrees, so it does not
            // accumulate.
            this.imagePreview.rectTransform.rotation = Quaternion.Euler(0, 0, this.rotateSlider.value);
        }
        public void OnButtonRotateMinus() {
            // Clamped to ±180 degrees here; the slider also clamps to its own limits when
            // assigned.
            this.rotateSlider.value = Mathf.Clamp(this.rotateSlider.value - 1.0f, -180.0f, 180.0f);
        }
        public void OnButtonRotatePlus() {
            this.rotateSlider.value = Mathf.Clamp(this.rotateSlider.value + 1.0f, -180.0f, 180.0f);
        }
        public void OnButtonRotateReset() {
            this.rotateSlider.value = 0.0f;
        }

        /// <summary>
        /// Only records the start point; OnDrag's guards decide whether any movement applies.
        /// </summary>
        public void OnBeginDrag() {
            this.mouseLastPos = Input.mousePosition;
        }

        /// <summary>
        /// Adds the screen-space pointer delta since the last step to imagePosition, e.g. moving
        /// from (100,50) to (110,45) shifts the image by (+10,-5).
        /// </summary>
        public void OnDrag() {
            if (!isEditable) return;
            if (this.imagePreview.sprite == null)
            {
                return;
            }
            mouseCurrentPos = Input.mousePosition;
            this.imagePosition.x += mouseCurrentPos.x - mouseLastPos.x;
            this.imagePosition.y += mouseCurrentPos.y - mouseLastPos.y;
            mouseLastPos = mouseCurrentPos;
            this.imagePreview.rectTransform.localPosition = this.imagePosition;
        }

        public void OnScroll()
        {
            if (!isEditable) return;
            if (this.imagePreview.sprite == null)
            {
                return;
            }
            // One scroll event is one 0.1 scale step whatever the delta size; a zero or
            // horizontal-only scroll falls through to zooming out.
            if (Input.mouseScrollDelta.y > 0)
            {
                OnButtonScalePlus();
                return;
            }
            OnButtonScaleMinus();
        }
    }
}
