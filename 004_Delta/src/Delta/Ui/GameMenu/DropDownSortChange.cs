/*
 * Sets the Canvas on the same GameObject to a configured sorting order each time the component is
 * enabled, caching the Canvas and destroying itself if there is none.
 */
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class DropDownSortChange : MonoBehaviour
    {
        [Header("設定したい描画順番")]
        [SerializeField]
        int setSortOrder = 5;

        private Canvas myCanvas;
        void OnEnable()
        {
            if (myCanvas == null) {
                myCanvas = GetComponent<Canvas>();
                if (myCanvas == null) {
                    Destroy(this);
                    return;
                }
            }
            myCanvas.sortingOrder = setSortOrder;
        }
    }
}
