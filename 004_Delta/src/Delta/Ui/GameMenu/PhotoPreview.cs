/*
 * Shows a captured photo in a preview window that hides itself after a countdown or when either
 * the close button or the image is touched. Awake stores the default image size, wires both
 * collider callbacks and starts hidden. Update counts lastPreviewTime down, using a negative value
 * to mean no countdown is running. Each hide fires OnEndPreview. A hide caused by a touch also
 * asks the scene's CameraShutter to save the photo, while a timeout does not.
 */
using System;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// カメラのプレビュー表示
    /// </summary>
    public class PhotoPreview : MonoBehaviour
    {
        /// <summary>
        /// 画像を表示する場所
        /// </summary>
        [SerializeField]
        private RawImage previewImage;
        /// <summary>
        /// プレビューを終了させるボタン
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker closeButton;
        /// <summary>
        /// プレビュー画像を触ると終了させる
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker previewImageButton;
        /// <summary>
        /// プレビューのウィンドウ
        /// </summary>
        [SerializeField]
        private GameObject uiObject;
        /// <summary>
        /// プレビューの表示時間,0の場合は表示され続ける
        /// </summary>
        [SerializeField]
        private float previewTime = 3f;

        /// <summary>
        /// プレビュー画像のデフォルトサイズ
        /// </summary>
        private Vector2 previewImageSize;
        /// <summary>
        /// プレビュー画像のRectTransform
        /// </summary>
        private RectTransform rectTransform;
        /// <summary>
        /// 残りのプレビュー時間
        /// </summary>
        private float lastPreviewTime = -1f;

        /// <summary>
        /// プレビュー画像を閉じたときに発動する処理
        /// カメラを消す前に撮影モードか確認したい時に使用
        /// ActをaddするとCloseButton側でtrueを返す
        /// </summary>
        public Action<bool, bool> OnEndPreview;

        public float PreviewTime
        {
            get { return previewTime; }
        }

        void Awake()
        {
            // The RectTransform on this object is taken as the preview image's rect, and its size
            // at startup becomes the base for later aspect changes.
            rectTransform = GetComponent<RectTransform>();
            previewImageSize = rectTransform.sizeDelta;
            closeButton.Callback = OnCloseButton;
            previewImageButton.Callback = OnClickPreviewImage;

            // Hiding at startup also fires OnEndPreview once, before any photo is shown.
            HidePreviewImage();
        }

        void Update()
        {
            // A negative value means no preview is counting down, so frames do nothing until
            // ShowPreviewImage sets a new time.
            if (lastPreviewTime < 0)
            {
                return;
            }

            // With previewTime 3, the value falls by each frame's deltaTime and hides the preview
            // on the first frame where it drops below zero, about 3 seconds after showing.
            lastPreviewTime -= Time.deltaTime;

            if (lastPreviewTime < 0)
            {
                HidePreviewImage();
            }
        }

        /// <summary>
        /// プレビュー画像のアスペクトを変更する
        /// </summary>
        /// <param name="aspect"></param>
        public void SetPreviewImageAspect(float aspect)
        {
            // The width is scaled from the stored default rather than the current size, so
            // repeated calls don't compound. For example, a default of 400x300 with aspect 1.5
            // gives 600x300.
            rectTransform.sizeDelta = new Vector2(previewImageSize.x * aspect, previewImageSize.y);
        }

        /// <summary>
        /// プレビュー画像を取得する
        /// </summary>
        /// <returns></returns>
        public Texture2D GetPreviewTexture()
        {
            // The as cast yields null when the shown texture is not a Texture2D.
            return previewImage.texture as Texture2D;
        }

        /// <summary>
        /// プレビュー画像を変更する
        ///　SSとか保存した時に保存した画像を入れる
        /// </summary>
        /// <param name="image"></param>
        public void SetPreviewImage(Texture2D image)
        {
            previewImage.texture = image;
        }

        /// <summary>
        /// プレビュー画像を表示する
        /// </summary>
        public void ShowPreviewImage()
        {
            uiObject.SetActive(true);
            // Calling this again while the preview is visible restarts the countdown from the full
            // time.
            lastPreviewTime = previewTime;
        }

        /// <summary>
        ///  プレビュー画像を非表示にする
        /// </summary>
        /// /// <param name="onCloseButton"> プレビュー画像切る場合に用いる</param>
        private void HidePreviewImage(bool onCloseButton = false)
        {
            uiObject.SetActive(false);
            lastPreviewTime = -1;
            // Fired on every hide, whether from startup, timeout or a touch.
            OnEndPreview?.Invoke(closeButton, false);
        }

        /// <summary>
        /// スクショ取った画像を非表示に変更する
        /// </summary>
        /// <param name="screenshot">SS保存するならon</param>
        public void HidePreview(bool screenshot)
        {
            // The hide comes first; the save only follows when screenshot is true. If no
            // CameraShutter exists in the scene, the null-conditional call skips the save.
            HidePreviewImage();
            if (!screenshot)
            {
                return;
            }

            var cameraShutter = (CameraShutter)FindObjectOfType(typeof(CameraShutter));
            cameraShutter?.SavePhoto();
        }

        /// <summary>
        /// スクショ取った画像を非表示に変更する独自関数
        /// SSの保存機能をもつ
        /// </summary>
        public void OnCloseButton()
        {
            // Both touch handlers pass true, so closing by touch always attempts a save.
            HidePreview(true);
        }

        /// <summary>
        /// プレビュー画像を触ったら閉じる独自関数
        /// </summary>
        public void OnClickPreviewImage()
        {
            HidePreview(true);
        }
    }
}
