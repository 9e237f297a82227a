/*
 * Shows one favorite slot: it keeps a SlotDetails, mirrors its name in a Text label, and passes
 * load and edit presses to the preset editor along with itself.
 */
using Delta.Network.Container;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Avatar.Default
{
    public class DefaultAvatarFavorite : MonoBehaviour
    {
        /// <summary> お気に入りスロット名のテキスト </summary>
        [SerializeField]
        private Text uiText;

        /// <summary> 編集画面のマネージャー </summary>
        [SerializeField]
        private DefaultAvatarPresetEditor editor;
        
        /// <summary> お気に入りスロットの名前 </summary>
        public string slotName
        {
            get { return uiText.text; }
            // The setter writes the slot too, so slot must be assigned first, as Initialize does.
            set { uiText.text = value; slot.slotName = value; }
        }
        /// <summary> スロットの情報 </summary>
        public DefaultAvatarContainer.SlotDetails slot;

        /// <summary>
        /// スロットの初期化
        /// </summary>
        /// <param name="_slot"></param>
        public void Initialize(DefaultAvatarContainer.SlotDetails _slot)
        {
            slot = _slot;
            // A null or empty stored name leaves the label's existing text as it is.
            if(!string.IsNullOrEmpty(slot.slotName))
            {
                slotName = slot.slotName;
            }
        }
        /// <summary> ロードボタンが押された時の処理 </summary>
        public void OnLoad()
        {
            editor.Load_Press(this);
        }
        /// <summary> 編集ボタンが押された時の処理 </summary>
        public void OnEdit()
        {
            editor.Edit_Press(this);
        }
    }
}
