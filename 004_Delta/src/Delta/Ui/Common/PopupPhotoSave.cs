/*
 * Shows a photo in a RawImage inside a save popup; SetImage replaces the photo and PhotoImage
 * hands it back. On Start the localized labels are applied, every configured button is initialized
 * and the stamp button is hidden.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupPhotoSave : PopupBase
    {
        [SerializeField]
        private UiColliderBase[] buttons = null;

        [SerializeField]
        private GameObject stampButton = null;

        [SerializeField]
        private RawImage photoImage = null;

        /// 保存する画像
        public Texture2D PhotoImage
        {
            // The as cast returns null when the assigned texture is not a Texture2D.
            get { return photoImage.texture as Texture2D; }
        }

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PHOTOSAVEPOPUP))]
        private Text[] localizeTexts = null;

        private void Start()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PHOTOSAVEPOPUP)));

            foreach (var button in buttons)
                button.Initialize();

            stampButton.SetActive(false);
        }

        public void SetImage(Texture2D image)
        {
            photoImage.texture = image;
        }
    }
}
