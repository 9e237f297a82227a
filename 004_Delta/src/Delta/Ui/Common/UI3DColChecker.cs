/*
 * Tracks which UiColliderBase and which Key a VR pointer ray is on, through ref variables the
 * caller keeps between frames. GetRayHit is given each raycast hit and sends on, stay and release
 * to UI elements as the target changes. NullRay releases everything when the ray hits nothing.
 * ActionUp fires the pointed element when the trigger is let go, and a UI element takes priority
 * over a key.
 */
using Delta.Core.Utility;
using UnityEngine;
using VRUIParts;

namespace Delta.Ui.Common
{
    public class UI3DColChecker
    {
        public static void ActionUp(ref UiColliderBase ui, ref Key vrKey)
        {
            if (CheckHitUI(ui, vrKey))
            {
                //---HandleUI
                if (ui)
                {
                    // Any open text-input keyboard is hidden before the element's play action
                    // runs.
                    VRKeybordDeactivate();
                    ui.ButtonAction_play();

                }
                //---VRKeyUI
                else if (vrKey)
                {
                    vrKey.HandleTriggerEnter();
                }
            }
            // Both references are dropped without a release call. The next GetRayHit on the same
            // element therefore sees a new target and calls ButtonAction_on again.
            ui = null;
            vrKey = null;
        }

        /// <summary>
        /// Uses Unity object truthiness, so destroyed components count as absent.
        /// </summary>
        public static bool CheckHitUI(UiColliderBase ui, Key vrKey)
        {
            if (ui || vrKey)
                return true;
            return false;
        }




        public static void GetRayHit(RaycastHit hit, ref UiColliderBase ui, ref Key vrKey)
        {
            UiColliderBase hitUi = hit.transform.GetComponent<UiColliderBase>();
            Key hitVrKey = hit.transform.GetComponent<Key>();

            if (hitUi)
            {
                // 前にある壁判定
                Vector3 dir = hit.point - hit.transform.position;
                Vector3 aim = dir.normalized;
                int layer = ~LayerMask.GetMask("UI");
                // Casts from the element's origin toward the hit point on every layer except UI.
                // Any other collider in between blocks the element, which is then released as if
                // the ray had missed it.
                bool isHit = Physics.Raycast(hit.transform.position, aim, dir.magnitude, layer);

                if (!isHit)
                {
                    // Hit is stored and stay is sent on every unblocked frame. On the first frame
                    // on a new element, stay comes before on.
                    hitUi.Hit = hit;

                    // 現参照状態で不変なら継続
                    hitUi.ButtonAction_stay();
                    // The same element as last frame gets no on or release.
                    if (ui == hitUi)
                        return;

                    // 以前の参照が存在していたらrelease
                    if (ui)
                    {
                        ui.ButtonAction_release();
                    }

                    // hitUiのonを呼ぶ
                    if (hitUi)
                    {
                        hitUi.ButtonAction_on();
                    }
                    ui = hitUi;
                }
                else
                {
                    // 以前の参照が存在していたらrelease
                    if (ui)
                    {
                        ui.ButtonAction_release();
                    }
                    ui = null;
                }
            }
            else
            {
                // 以前の参照が存在していたらrelease
                if (ui)
                {
                    ui.ButtonAction_release();
                }
                ui = null;
            }

            // Keys are tracked without the wall check used for UI elements.
            if (hitVrKey)
            {
                vrKey = hitVrKey;
            }
            else
            {
                vrKey = null;
            }
        }

        //ui null
        public static void NullRay(ref UiColliderBase ui, ref Key vrKey)
        {
            if (ui)
                ui.ButtonAction_release();
            ui = null;
            vrKey = null;
        }

        /// <summary>
        /// ターゲットテキスト入力キーボード非アクティブ化
        /// </summary>
        public static void VRKeybordDeactivate()
        {
            // Only an active keyboard is switched off.
            if (SingletonMonoBehaviour<UI_Keyboard>.Instance.gameObject.activeSelf)
            {
                SingletonMonoBehaviour<UI_Keyboard>.Instance.gameObject.SetActive(false);
            }
        }
    }
}
