/*
 * Rebuilds one toggle node per sub-category record under a shared ToggleGroup, destroying the
 * previous nodes first. Each node gets its record, the group and the current CallBackMethod, so
 * the delegate must be set before CreateSubCategoryNodes for nodes to receive it. The node at
 * position selectIdx is switched on. Disabling the object clears the delegate and destroys the
 * nodes.
 */
using System.Collections.Generic;
using Delta.MainUI;
using Delta.Network.Master;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class CategorySubController : MonoBehaviour
    {
        [SerializeField]
        private ToggleGroup toggleParent;
        [SerializeField]
        private GameObject nodeCategory;
        public UiColliderBase.BtnActionDelegate CallBackMethod { set; get; }
        /// <summary>
        /// サブカテゴリのNodeを作る
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="selectIdx"></param>
        public void CreateSubCategoryNodes(List<CategoryRecord> dataList, int selectIdx = 0)
        {
            //削除
            DeleteContent(toggleParent.transform);

            //作る
            int idx = 0;
            foreach (var data in dataList) {
                var go = Instantiate(nodeCategory, toggleParent.transform);
                var script = go.GetComponent<NodeCategory>();
                // A prefab instance without NodeCategory stays in the hierarchy and still advances
                // idx, so selectIdx counts positions in dataList rather than working nodes.
                if (script) {
                    script.Callbacker.GetToggle.group = toggleParent;
                    script.SetInfo(data);
                    //デリゲート引き渡し
                    script.Callbacker.ButtonAction = this.CallBackMethod;
                    //最初の0
                    if(idx == selectIdx) {
                        script.Callbacker.SetOn();
                    }
                }
                ++idx;
            }
        }
        private void DeleteContent(Transform parent)
        {
            foreach (Transform child in parent) {
                GameObject.Destroy(child.gameObject);
            }
        }

        private void OnDisable()
        {
            CallBackMethod = null;
            DeleteContent(toggleParent.transform);
        }
    }
}
