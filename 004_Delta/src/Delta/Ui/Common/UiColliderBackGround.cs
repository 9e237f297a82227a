/*
 * Background variant of the collider setup in UiColliderBase. On device types up to Vr it swaps
 * any BoxCollider2D for a BoxCollider that matches the rect or the parent grid's cell size. It
 * differs from the base only in giving the collider a depth of 0.5 instead of 1.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class UiColliderBackGround : UiColliderBase
    {
        /// <summary>
        /// コライダーのチェック
        /// </summary>
        public override void CheckCollider()
        {
            // Compares by enum order, so every device value at or below Vr takes this path.
            if(SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.device <= Device.DeviceTypeManager.Device.Vr)
            {
                //Raycast用のColliderがあれば削除する
                if (GetComponent<BoxCollider2D>())
                {
                    DestroyImmediate(GetComponent<BoxCollider2D>());
                }

                //3DRaycastように作成する
                if (!GetComponent<BoxCollider>() && this.GetComponent<RectTransform>())
                {
                    BoxCollider col = this.gameObject.AddComponent<BoxCollider>();

                    GridLayoutGroup grid = null;
                    if (this.transform.parent)
                    {
                        grid = this.transform.parent.GetComponent<GridLayoutGroup>();
                    }

                    // Inside a GridLayoutGroup the grid's cell size is used instead of the rect's
                    // own size.
                    RectTransform rcTrans = this.GetComponent<RectTransform>();
                    //--レクトサイズを代入
                    Vector2 size = (grid) ? grid.cellSize : new Vector2(rcTrans.rect.width, rcTrans.rect.height);

                    //--レクトサイズとピボットからコライダーの位置を決定
                    Vector2 pivotOffset = rcTrans.pivot;
                    // Moves the center from the pivot to the middle of the rect. A 200 by 100 rect
                    // with pivot (0, 0) gives center (100, 50), and pivot (0.5, 0.5) gives (0, 0).
                    float pivotPosX = size.x * (0.5f - pivotOffset.x);
                    float pivotPosY = size.y * (0.5f - pivotOffset.y);
                    
                    col.center = new Vector3(pivotPosX, pivotPosY, 0.0f);
                    col.size = new Vector3(size.x, size.y, 0.5f);

                }
            }
        }
    }
}
