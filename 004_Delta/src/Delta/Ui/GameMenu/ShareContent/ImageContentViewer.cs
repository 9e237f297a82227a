/*
 * Shows one texture as a sprite in a screen image sized to a fixed fraction of this object's own
 * rect, and routes the close collider to an action supplied by the caller. Initialize must run
 * first, because it creates the tracking lists and builds the sprite. UnloadResources later
 * destroys both that sprite and the texture that was passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// IW の再現用
    /// </summary>
    public class ImageContentViewer : MonoBehaviour
    {
        /// <summary>
        /// These fractions of this object's rect set the screen image's size; a 1000x600 rect gives
        /// an 800x480 screen.
        /// </summary>
        private float screenWidthRate_ = 0.8f;
        private float screenHeightRate_ = 0.8f;

        [SerializeField] private Image screen_;
        [SerializeField] private UiColliderCallbacker callbackerClose;

        private Texture2D viewImage;
        private System.Action parentCloseAction_;

        // 生成して保持しているテクスチャ、スプライトのリスト
        private List<Sprite> createSpriteList_;
        private List<Texture2D> createTexture2DList_;

        public class ImageParam
        {
            public Texture2D image;

            public ImageParam(Texture2D texture)
            {
                image = texture;
            }
        }

        public void Initialize(Texture2D texture, System.Action closeAction = null)
        {
            // The lists are created only here, so calling UnloadResources before Initialize hits a
            // null list.
            createSpriteList_ = new List<Sprite>();
            createTexture2DList_ = new List<Texture2D>();

            viewImage = texture;
            parentCloseAction_ = closeAction;
            SetupUI();
        }

        /// <summary>
        /// View に必要な情報を追加する
        /// </summary>
        private void SetupUI()
        {
            callbackerClose.Callback = OnClickedClose;

            // 自身の大きさに合わせた大きさにする
            var rt = transform.GetComponent<RectTransform>();
            var rect = rt.rect;
            screen_.rectTransform.sizeDelta = new Vector2(rect.width * screenWidthRate_, rect.height * screenHeightRate_);

            // The rect covers the whole texture, and a pivot of Vector2.zero puts the sprite's
            // pivot at its bottom-left corner.
            var sprite = Sprite.Create(viewImage, new Rect(0, 0, viewImage.width, viewImage.height), Vector2.zero);
            screen_.sprite = sprite;

            // The caller's texture is tracked as well, so UnloadResources destroys it along with
            // the sprite built from it.
            createTexture2DList_.Add(viewImage);
            createSpriteList_.Add(sprite);
        }

        public void OnClickedClose()
        {
            parentCloseAction_?.Invoke();
        }

        public void UnloadResources()
        {
            foreach (var it in createSpriteList_)
            {
                Destroy(it);
            }
            foreach (var it in createTexture2DList_)
            {
                Destroy(it);
            }

            createSpriteList_.Clear();
            createTexture2DList_.Clear();
        }
    }
}
