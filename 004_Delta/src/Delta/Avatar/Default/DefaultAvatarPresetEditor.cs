/*
 * Drives the avatar preset panel. It binds each favorite button to a saved slot, renames a slot
 * through an edit popup, and loads either a saved slot or a separately chosen avatar into the
 * shared DefaultAvatarMenu after a two-button confirmation. Initialize must run before either load
 * handler, because it fills the localizer those handlers use for popup text. Loading changes the
 * menu's avatarSetting singleton rather than any state held in this component.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Core.Language;
using Delta.Utility.ShareRule;
using Delta.Ui;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Misc;
using Delta.Model.Avatar;

namespace Delta.Avatar.Default
{
    public class DefaultAvatarPresetEditor : MonoBehaviour
    {
        #region 定数
        private const string LOCALIZED_OK_LABEL               = "text_system_common_button_ok";
        private const string LOCALIZED_CANCEL_LABEL           = "text_system_common_button_cancel";
        private const string LOCALIZED_FAVORITE_LOAD_LABEL    = "text_ui_avatar_name_favorite_load";
        private const string LOCALIZED_ORIGINAL_AVATAR_LOAD_LABEL = "text_ui_avatar_name_original_avatar_load";
        private const string LOCALIZED_CONFIRM_LABEL     = "text_ui_avatar_name_confirm";
        #endregion
        /// <summary>
        /// Assigned at the end of Initialize. Load_Press and Load_OriginalAvatar dereference it
        /// when building popup text, so it stays null until Initialize has run.
        /// </summary>
        private Localizer localizer_;

        public delegate void OnEvent(DefaultAvatarFavorite favorite);

        [SerializeField]
        public DefaultAvatarFavorite[] favorites;

        /// <summary>
        /// Pairs slotDetails[i] with favorites[i] by index. Extra slot details beyond the favorites
        /// array are skipped, and favorites with no matching detail are left untouched. With three
        /// favorites and five details, only indices 0 to 2 are initialized.
        /// </summary>
        public void Initialize(DefaultAvatarContainer.SlotDetails[] slotDetails)
        {
            for (int i = 0; i < slotDetails.Length; i++)
            {
                if (favorites.Length <= i)
                {
                    continue;
                }

                favorites[i].Initialize(slotDetails[i]);
            }

            localizer_ = ApplicationLanguage.Instance.Localiz;
        }

        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }

        public void SetActive(bool isActive)
        {
            this.gameObject.SetActive(isActive);
        }

        #region 編集ボタン関数
        /// <summary>
        /// The rename callback stores the new name on the favorite itself, not on its slot record,
        /// which is the field Load_Press falls back to.
        /// </summary>
        public void Edit_Press(DefaultAvatarFavorite favoriteButtonObj)
        {        
            int slotNum = favoriteButtonObj.slot.slotNo;
            string name = favoriteButtonObj.slot.slotName;

            var popup = PopupManager.Instance.OpenPopup<DefaultAvatarFavoriteEditPopup>("Prefab/Menu/PopUp/DefaultAvatarFavoriteEditPopup");
            popup.Initialize(slotNum, name, renameFav =>
            {
                favoriteButtonObj.slotName = renameFav;
            });
        }
        #endregion

        #region 読込ボタン関数
        /// <summary>
        /// Asks for confirmation, then loads the slot into the menu's avatar. The displayed name
        /// prefers slot.slotName and falls back to the name Edit_Press stored on the favorite when
        /// the slot name is null or empty.
        /// </summary>
        public void Load_Press(DefaultAvatarFavorite favoriteButtonObj)
        {
            int slotNum = favoriteButtonObj.slot.slotNo;
            string slotName = favoriteButtonObj.slot.slotName;
            if (string.IsNullOrEmpty(slotName))
            {
                slotName = favoriteButtonObj.slotName;
            }

            var popup2 = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button");
            popup2?.Initialize(
               localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
               localizer_.GetUIText(LOCALIZED_FAVORITE_LOAD_LABEL, "「" + slotName + "」"),
               new Common2ButtonPopup.Param(localizer_.GetSystemText(LOCALIZED_OK_LABEL), () =>
            {
                // On OK, the kept slot is copied to the work slot and made the reference slot
                // before saveData is read and applied. Then the preset label takes the slot name
                // and the gender button highlight is refreshed.
                var avatar = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting;
                avatar?.CopyKeepSlotToWorkSlot(slotNum);
                avatar?.SetReferenceSlot(slotNum);
                var saveData = avatar?.saveData;

                // ApplySaveData runs as a coroutine on this component, so the label and highlight
                // updates below do not wait for it to finish.
                StartCoroutine(avatar?.ApplySaveData(null, saveData));
                MenuSingleton<DefaultAvatarMenu>.Instance.presetName.text = slotName;

                MenuSingleton<DefaultAvatarMenu>.Instance.ChangeMiddleBtnHighlightGender();
            }, true, "se_common_ok"),
             new Common2ButtonPopup.Param(localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL), null, true, "se_common_cancel"), 1000);
        }
        #endregion

        /// <summary>
        /// Opens the avatar list, and a null selection ends the flow with no confirmation.
        /// Otherwise a confirm popup names the chosen avatar's binaryName, and OK applies it to the
        /// preview target only and hides the other middle menus.
        /// </summary>
        public void Load_OriginalAvatar()
        {
            var popup = PopupManager.Instance.OpenPopup<PopupAvatarListView>("Prefab/Menu/PopUp/AvatarListViewPopup");
            popup.Initialize(selectData =>
            {
                if (selectData == null)
                {
                    return;
                }

                var popup2 = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button");
                popup2.Initialize(
                   localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
                   localizer_.GetUIText(LOCALIZED_ORIGINAL_AVATAR_LOAD_LABEL, selectData.avatarInfo.binaryName),
                   new Common2ButtonPopup.Param(localizer_.GetSystemText(LOCALIZED_OK_LABEL), () =>
                   {
                       MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting?.ApplyOriginalAvatar(DefaultPreviewAvatarControl.ApplyAvatarTarget.Preview, selectData.avatarInfo, null);
                       MenuSingleton<DefaultAvatarMenu>.Instance.AllHideOtherMiddleMenu();
                   }, true, "se_common_ok"),
                 new Common2ButtonPopup.Param(localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL), null, true, "se_common_cancel"), 1000);

            });
        }
    } // end : DefaultAvatarPresetEditor
}
