/*
 * Holds the large-category header of a game menu: search and sort collider buttons, a category
 * dropdown and two labels. Other code reaches the buttons and dropdown through get/set properties
 * to wire them up. It pushes display state in through a write-only sort flag and a search-text
 * setter. The class attaches no handlers of its own.
 */
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class CategoryLargeController : MonoBehaviour
    {
        [SerializeField]
        private UiColliderCallbacker search;
        [SerializeField]
        private UiColliderCallbacker sort;
        [SerializeField]
        private Dropdown largeCategoryDropdown;
        [SerializeField]
        private Text sortText;
        [SerializeField]
        private Text searchText;
        /// <summary>
        /// 検索ボタンの初期化のため
        /// </summary>
        public UiColliderCallbacker searchButton
        {
            get { return search; }
            set { search = value; }
        }
        /// <summary>
        /// ソート順ボタンの初期化のため
        /// </summary>
        public UiColliderCallbacker sortButton
        {
            get { return sort; }
            set { sort = value; }
        }
        public Dropdown LargeCategoryropdown
        {
            get { return largeCategoryDropdown; }
            set { largeCategoryDropdown = value; }
        }
        /// <summary>
        /// ソート順設定
        /// </summary>
        public bool SetSortElevating
        {
            set
            {
                // Write-only: true shows the ascending label and false the descending one, and the
                // flag itself is not stored anywhere.
                sortText.text = value ? "昇順" : "降順";
            }
        }
        public void SetSearchText(string text)
        {
            searchText.text = text;
        }
    }
}
