/*
 * Shows one purchase history item in the grid and handles its selection. The selected item is
 * stored as a SortNo in the main menu's purchaseHistory, and the cell's frame is on when it
 * matches. Adult items are masked and made unclickable unless the current world has the age-limit
 * flag.
 */
using NORMEREL.ReuseScroll;
using UnityEngine;
using Delta.Ui.Common;
using IwSdk.Component.Gimmick.World;
using Delta.Ui.GameMenu;

namespace Delta.Ui
{
    public class PurchaseHistoryScrollCell : GridScrollCell<PurchaseHistoryScrollData>
    {
		[SerializeField] private Delta.Ui.Common.UiColliderCallbacker mCollider;
		[SerializeField] private UnityEngine.UI.Image mIcon;
        [SerializeField] private GameObject mframe;
        
        public void Start()
        {
        }

        /// <summary>
        /// Overlay shown when the item is blocked by the age check.
        /// </summary>
        public GameObject Mask;

        public bool IsFrameActive
        {
            get { return mframe.gameObject.activeSelf; }
            set { mframe.gameObject.SetActive(value); }
        }

        bool adultArea;
        public override void UpdateData(int _index, PurchaseHistoryScrollData _data)
        {
            base.UpdateData(_index, _data);
            var master = mData.mMaster;
            // The selection key is SortNo, not ID.
            IsFrameActive = GameMenu.MainMenu.Instance.purchaseHistory.selectItem == _data.mMaster.SortNo;

            mCollider.Initialize();
            var world = IW_World.GetWorld();
            adultArea = world.GetAttributeFlag(IwSdk.Common.Constant.IW_WorldAttributeFlag.AgeLimit);
            // Blocked only when the item is adult and the world lacks the age-limit flag.
            bool check = master.Adult && !adultArea;
            Mask.SetActive(check);
            // Both the callback and the Button component are switched off, so a masked cell does
            // not react to clicks.
            mCollider.ButtonAction = check ? null : OnIconClick;
            mCollider.gameObject.GetComponent<UnityEngine.UI.Button>().enabled = !check;
        }

        public void OnIconClick(UiColliderBase _ui)
        {
            // Clicking the selected item clears the selection (-1); clicking any other item
            // selects it.
            if(GameMenu.MainMenu.Instance.purchaseHistory.selectItem != mData.mMaster.SortNo)
            {
                IsFrameActive = true;
                GameMenu.MainMenu.Instance.purchaseHistory.selectItem = mData.mMaster.SortNo;
                GameMenu.MainMenu.Instance.purchaseHistory.isAdultSelectItem = mData.mMaster.Adult;
            }
            else
            {
                GameMenu.MainMenu.Instance.purchaseHistory.selectItem = -1;
                GameMenu.MainMenu.Instance.purchaseHistory.isAdultSelectItem = false;
            }
            // The shared selection is updated before the view is notified, so the view's redraw
            // sees the new value; the frame is not turned off here on deselect.
            mData.ClickEvent?.Invoke(mIndex, mData);
        }
    }
}
