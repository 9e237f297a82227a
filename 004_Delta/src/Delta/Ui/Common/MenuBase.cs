/*
 * Base class for menu screens. Each menu owns two object sets, and the device type and the 3D-UI
 * flag on DeviceTypeManager decide which set is used. Open disables the unused set, enables the
 * chosen one and then activates the menu itself. Close only deactivates the menu. Protected
 * helpers clear children, rebind button listeners and reset a scroll view, and the virtual hooks
 * are left empty for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Delta.Ui;
using Delta.Ui.Const;
using Delta.Ui.GameMenu;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using DeviceType = Delta.Device.DeviceTypeManager.Device;

namespace Delta.Ui.Common
{
    public class MenuBase : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] nonVrObj = null;  // MENU_OPEN方式を使用しない場合(WORLD-X_DELTA-45等)

        [SerializeField]
        private GameObject[] vrObj = null;  // MENU_OPEN方式を使用する場合(WORLD-X_DELTA-35等)

        public GameObject[] GetMenuBaseObj()
        {
            // Relies on the declaration order of the device enum: any device at or after LEARN
            // with ui3D off uses nonVrObj, and every other case uses vrObj.
            if ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceType.LEARN && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                return nonVrObj;
            }

            return vrObj;
        }

        /// <summary>
        /// 終了
        /// </summary>
        public virtual void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 閲覧開始
        /// </summary>
        public virtual void Open()
        {
            // Uses the same test as GetMenuBaseObj, so Open and GetMenuBaseObj always agree on the
            // active set. The other set is switched off first, and null entries in either array
            // are skipped.
            if ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceType.LEARN && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                foreach (var g in vrObj)
                {
                    if (g)
                    {
                        g.SetActive(false);
                    }
                }
                foreach (var g in nonVrObj)
                {
                    if (g)
                    {
                        g.SetActive(true);
                    }
                }
            }
            else
            {
                foreach (var g in nonVrObj)
                {
                    if (g)
                    {
                        g.SetActive(false);
                    }
                }
                foreach (var g in vrObj)
                {
                    if (g)
                    {
                        g.SetActive(true);
                    }
                }
            }
            // The menu itself is activated last, after its child sets are configured.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="option"></param>
        public virtual void Initialize(string option = null)
        {
            // メソッドオーバーライド用
        }

        /// <summary>
        /// 初回に実行する処理
        /// </summary>
        protected virtual void Once()
        {

        }

        /// <summary>
        /// 全ての子削除
        /// </summary>
        protected void DeleteContent(Transform parent)
        {
            // Unity defers Destroy to the end of the frame, so the children are still listed under
            // the parent for the rest of the frame.
            foreach (Transform n in parent)
            {
                Destroy(n.gameObject);
            }
        }

        /// <summary>
        /// ボタン初期化
        /// </summary>
        protected void ButtonInit(Button button, UnityAction action)
        {
            // Clearing the listeners first means a repeated ButtonInit replaces the handler
            // instead of adding a second one.
            button.onClick.RemoveAllListeners();           // ボタンのイベント全消去
            button.onClick.AddListener(action);            // ボタンをクリックした時に呼び出される関数を追加
        }

        protected void ButtonInit(Button button, UnityAction<int> action, int buttonNum)
        {
            button.onClick.RemoveAllListeners();           // ボタンのイベント全消去
            // buttonNum is captured per call, so each button passes its own number to the shared
            // handler.
            button.onClick.AddListener(() => { action(buttonNum); });            // ボタンをクリックした時に呼び出される関数を追加
        }

        protected void ScrollReset(Transform view)
        {
            // Expects the Scrollbar at child index 1 of the view and sets it to 1, the end of its
            // range.
            var v = view.GetChild(1);
            v.GetComponent<Scrollbar>().value = 1;
        }

        /// <summary>
        /// Inspectorのボタンに関連付けする関数
        /// </summary>
        public virtual void MenuButton()
        {
            // メソッドオーバーライド用
        }
    }

}
