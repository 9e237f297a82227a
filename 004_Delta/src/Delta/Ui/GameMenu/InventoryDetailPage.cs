/*
 * Shows the detail view for one inventory entry. The scroll page first calls GetID with a master
 * id and a possession count, then opens this page. EnterAction wires the cancel button to reopen
 * the ScrollList page of the same group. It then fills the text fields and the thumbnail from
 * InventoryMasterManager using the stored id.
 */
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Network.Inventory;
using Delta.Network.Master;
using System.Collections;
using Delta.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class InventoryDetailPage : PageBase
    {
        #region InspectorVariable
        [SerializeField]
        private Image thumbnail = default;
        [SerializeField]
        private Text nameText = default;
        [SerializeField]
        private Text possession = default;
        [SerializeField]
        private Text profile = default;
        [SerializeField]
        private Text smallCategoryName = default;
        [SerializeField]
        private Text largeCategoryName = default;
        #endregion
        /// <summary>
        /// Master id and count set by GetID; they must be set before the page is entered, because
        /// SetViewData reads them at that point.
        /// </summary>
        private int mstId = 0;
        private int possessionNum = 0;
        public void GetID(int mstId,int count)
        {
            this.mstId = mstId;
            this.possessionNum = count;
        }
        private IEnumerator SetViewData()
        {
            var data = Singleton<InventoryMasterManager>.Instance.GetDetailData(mstId);

            nameText.text = data.name;
            possession.text = possessionNum.ToString();
            profile.text = data.profile;

            // The category name holds the large and small category joined by a full-width colon,
            // so "A：B" puts A in the large label and B in the small one; at least one separator is
            // required for index 1 to exist.
            string[] categoryNames = Singleton<InventoryMasterManager>.Instance.GetCategoryMatchData(data.categoryId).name.Split('：');
            largeCategoryName.text = categoryNames[0];
            smallCategoryName.text = categoryNames[1];

            // With no thumbnail path the image keeps whatever sprite it last showed.
            if(!string.IsNullOrEmpty(data.thumbnailPath))
            {
                SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle<Sprite>(data.thumbnailPath, (sprite) =>
                {
                    if(sprite)
                    {
                        thumbnail.sprite = sprite;
                    }
                }, true, false);
            }
            yield return null;
        }
        [SerializeField]
        private Delta.Ui.Common.UiColliderCallbacker cancel;
        private void SetButton()
        {
            cancel.Callback = () =>
            {
                BelongGroup.Open(InventoryPage.InventoryRightGroup.ScrollList.ToString());
            };
        }
        protected override IEnumerator EnterAction()
        {
            SetButton();
            yield return StartCoroutine(SetViewData());
        }
        protected override IEnumerator LeaveAction()
        {
            bool isActive = this.gameObject.activeSelf;
            yield break;
        }
    }
}
