/*
 * Manages the popup page stack on top of PageGroup. Opening a popup records the current thumbnail
 * request limit, pushes the page under popupParent and layers the dimming mask between it and the
 * page below. Closing reverses this: it restores the saved limit, then re-layers or hides the
 * mask. Every placement step has two modes. The world-space mode applies when the device ranks
 * below TPS or ui3D is set; it also sets depth offsets and keeps the canvas in front of the head
 * object. Callers reach the object through the static Instance.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Thumbnail;
using Delta.Webview;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DeviceType = Delta.Device.DeviceTypeManager.Device;

namespace Delta.Ui.Common
{
    //POPUP用のページ制御マネージャ機能を追加するクラス
    public class PopupManager : PageGroup
    {
        /// <summary>
        /// Cached singleton. It is filled only by the Instance getter, so HasInstance stays false
        /// until Instance has been read once.
        /// </summary>
        private static PopupManager instance;

        // ポップアップ親オブジェクト
        [SerializeField]
        private Transform popupParent;
        // ポップアップマスク
        [SerializeField]
        private GameObject popupMask;
        //ポップアップ表示時のアニメーション中を判定するフラグ
        public bool PopupAnimation = false;

        //メニューを開閉可能かを返すプロパティ
        public bool CanOpenAndCloseMenu { get; set; } = true;

        /// <summary>
        /// Component that keeps the popup canvas in front of the head object in world-space mode.
        /// It is fetched in Initialize and fetched again in SetPopupMenueFront.
        /// </summary>
        private HeadFrontMove headFront;

        //ポップアップ表示時の背景下地の不透明度
        private const float defaultMaskAlpha = 130.0f / 255.0f;

        /// <summary>
        /// Saved thumbnail request limits, with the newest at index 0. Each OpenPopup pushes one
        /// entry, and ClosePopup and RemovePopup each pop one, so the two calls must stay paired.
        /// </summary>
        private List<int> requestMaxStack = new List<int>();

        // インスタンスの取得
        public static PopupManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Searches the scene only while the cache is empty. If no PopupManager exists,
                    // this returns null and the search repeats on every access.
                    instance = (PopupManager)FindObjectOfType(typeof(PopupManager));
                }

                return instance;
            }
        }

        /// <summary>
        /// インスタンスの生死を返す
        /// </summary>
        public static bool HasInstance
        {
            get { return instance != null; }
        }

        //初期処理
        public void Initialize()
        {
            // World-space mode only. It reads the static instance rather than this, so Instance
            // must already have been read, or instance.gameObject throws.
            if ((DeviceTypeManager.Instance.device < DeviceType.TPS || DeviceTypeManager.Instance.ui3D) )
            {
                // A 1920x1080 rect at scale 0.001 gives a canvas 1.92 by 1.08 world units, with
                // the content placed 4 units toward negative z.
                MenuWorldSpaceParam appFrontMenuParam = new MenuWorldSpaceParam()
                {
                    menu_position = Vector3.zero,
                    menu_sizeDelta = new Vector2(1920, 1080),
                    menu_scale = new Vector3(0.001f, 0.001f, 0.001f),
                    position = new Vector3(0.0f, 0.0f, -4.0f),
                    rotation = new Vector3(0, 0.0f, 0.0f),
                    scale = new Vector3(1.0f, 1.0f, 1.0f)
                };
                SetWorldSpaceMenu(instance.gameObject, DeviceTypeManager.Instance.TargetCamera, appFrontMenuParam);
                headFront = GetComponent<HeadFrontMove>();
                if (popupMask.GetComponent<RectTransform>() is RectTransform mask)
                {
                    // Setting both offsets to -40 shifts the mask 40 units left while keeping its
                    // stretched width.
                    mask.offsetMin = new Vector2(-40, 0);
                    mask.offsetMax = new Vector2(-40, 0);
                }
            }
        }

        /// <summary>
        /// Runs after the frame's Update calls, so the head object has already moved when the
        /// canvas follows it.
        /// </summary>
        private void LateUpdate()
        {
            if ((DeviceTypeManager.Instance.device < DeviceType.TPS || DeviceTypeManager.Instance.ui3D) )
            {
                if (headFront)
                {
                    headFront.UpdatePosition();
                }
            }
            
        }


        //マスクのアルファ値調節処理
        public void SetMaskAlpha(float alpha)
        {
            // Only the colour's alpha is caller-controlled; the tint is always black. OpenPopup
            // resets it to the default.
            if (popupMask.TryGetComponent(out Image rawImage))
            {
                rawImage.color = new Color(0f, 0f, 0f, alpha);
            }
        }
 

        /// <summary>Opens a popup as its own type; null when the prefab's popup is of another type.</summary>
        public T OpenPopup<T>(string pathName, bool isStack = false, bool isVRMenuMoveFront = false) where T : PopupBase
        {
            // The `as` cast yields null on a type mismatch, while the popup itself still stays
            // open.
            return OpenPopup(pathName, isStack, isVRMenuMoveFront) as T;
        }

        //ポップアップを開く処理
        public PopupBase OpenPopup(string pathName, bool isStack = false, bool isVRMenuMoveFront = false)
        {
            // Clears the front click-blocker layer and stops TPS camera movement so input goes to
            // the new popup.
            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
            {
                ClickBlocker.Instance.Close(ClickBlocker.LayerId.Front);
            }

            MoveManager move = SingletonMonoBehaviour<MoveManager>.Instance;
            if (move != null)
            {
                move.TPSCameraMoveStop();
            }

            // Resets any custom alpha from SetMaskAlpha to 130/255, about 0.51.
            if (popupMask.TryGetComponent(out Image rawImage))
            {
                rawImage.color = new Color(0f, 0f, 0f, defaultMaskAlpha);
            }
            // The page key is the file name without extension. For example,
            // "Ui/PopupSetWorld.prefab" becomes "PopupSetWorld", so two paths with the same file
            // name share a key.
            string key = System.IO.Path.GetFileNameWithoutExtension(pathName);

            PopupAnimation = true;
            // Saves the limit before Open so that the matching PopRequestMax restores whatever
            // value was in place before this popup.
            PushRequestMax();

            if ((DeviceTypeManager.Instance.device < DeviceType.TPS || DeviceTypeManager.Instance.ui3D) )
            {
                PageBase current = GetCurrent();
                if (current)
                {
                    // Moves the lower page back to z -2. The new popup goes to -10 and the mask to
                    // -6, so in depth the mask sits between the two.
                    current.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
                }
            }
            // A direct cast, so a prefab whose page is not a PopupBase throws here.
            PopupBase popup = (PopupBase)Open(key, pathName, popupParent, isStack);
            popup.keyName = key;
            if ((DeviceTypeManager.Instance.device < DeviceType.TPS || DeviceTypeManager.Instance.ui3D) )
            {
                popup.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);

                SetPopupMask();
            }

            if ((DeviceTypeManager.Instance.device < DeviceType.TPS|| DeviceTypeManager.Instance.ui3D) )
            {
                if (isVRMenuMoveFront)
                {
                    // Moves the popup canvas, the common menu and the webview (when it has an
                    // indicate area) in front of the head together, so they stay aligned.
                    MenuButton();
                    if (MenuSingleton<CommonMenu>.Instance)
                    {
                        MenuSingleton<CommonMenu>.Instance.SetCommonMenueFront();
                    }
                    if (WebviewControl.Instance.IndicateAreaObj)
                    {
                        WebviewControl.Instance.SetWebviewFront();
                    }
                }
            }
            return popup;
        }

        //ポップアップを閉じる処理
        public void ClosePopup(Action onClose = null)
        {
            PopupAnimation = true;
            // Everything in the callback runs after the base Close finishes. The saved limit is
            // restored and the mask is re-layered under whichever page is current.
            Close(() =>
            {
                onClose?.Invoke();
                PopRequestMax();
                PageBase current = GetCurrent();
                if (current != null)
                {
                    if ((DeviceTypeManager.Instance.device < DeviceType.TPS || DeviceTypeManager.Instance.ui3D))
                    {
                        // The page now on top takes the front depth, matching the value OpenPopup
                        // gave it.
                        current.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
                    }
                    SetPopupMask();
                    if (!current.gameObject.activeSelf)
                    {
                        // SetPopupMask may have shown the mask, but an inactive page would leave
                        // only the mask visible, so it is hidden again.
                        HidePopupMask();
                    }
                }
                else
                {
                    HidePopupMask();
                }
            });
        }

        //現在のポップアップを取得
        public PopupBase GetPopup()
        {
            return GetCurrent() as PopupBase;
        }

        //ポップアップを削除
        public void RemovePopup(PopupBase popup)
        {
            // Restores the thumbnail limit and drops the page without any closing animation. The
            // mask is not re-layered here.
            PopRequestMax();
            RemovePage(popup.keyName);
            Destroy(popup.gameObject);
        }

        //サムネイルリクエスト最大数情報をクリア
        public void ClearThumbnailList()
        {
            ClearRequestMaxStack();
        }


        //ポップアップを全開放
        public void CloseAllPopup(Action action = null)
        {
            // With pages open, clearing waits for the close to finish; with none, Clear and the
            // action run at once. Only the first path restores the thumbnail limit and hides the
            // mask.
            if (IsExistsPage() != false)
            {
                Close(() =>
                {
                    Clear();
                    //スタック内をクリア
                    ClearThumbnailList();
                    HidePopupMask();
                    action?.Invoke();
                });
            }
            else
            {
                Clear();
                action?.Invoke();
            }
        }

        //最大サムネイルリクエスト数の情報をスタックに追加
        private void PushRequestMax()
        {
            // Inserting at index 0 makes the list behave as a stack whose top is the first
            // element.
            requestMaxStack.Insert(0, ThumbnailManager.Instance.GetRequestMax());
        }

        //サムネイルリクエスト最大数情報をスタックから削除
        private void PopRequestMax()
        {
            if (requestMaxStack.Count == 0)
                return;

            // Example: the limit is 10 and popup A opens, giving [10]. A changes it to 3 and popup
            // B opens, giving [3, 10]. Popping restores 3 and leaves [10].
            ThumbnailManager.Instance.SetRequestMax(requestMaxStack[0]);
            requestMaxStack.RemoveAt(0);
        }

        //サムネイルリクエスト最大数情報をスタックをクリア
        private void ClearRequestMaxStack()
        {
            if (requestMaxStack.Count == 0)
                return;

            // Restores the oldest entry, the limit from before the first popup. In the example
            // above, the result is 10 and the list empties.
            ThumbnailManager.Instance.SetRequestMax(requestMaxStack[requestMaxStack.Count - 1]);
            requestMaxStack.Clear();
        }
        
        //ポップアップマスクを表示する処理
        public void SetPopupMask()
        {
            PageBase current = GetCurrent();
            if (current == null)
                return;
            // With one child or none under popupParent, the mask state is left as it is.
            if (popupParent.childCount <= 1)
                return;
            if (!popupMask.activeSelf)
            {
                popupMask.SetActive(true);
            }
            // The mask is moved to last and then the current page after it. In draw order the page
            // renders above the mask, and every other child renders below it.
            popupMask.transform.SetAsLastSibling();
            current.transform.SetAsLastSibling();
            if ((DeviceTypeManager.Instance.device < DeviceType.TPS || DeviceTypeManager.Instance.ui3D) )
            {
                popupMask.transform.localPosition = new Vector3(0.0f, 0.0f, -6.0f);
            }
        }

        //ポップアップマスクを非表示にする処理
        public void HidePopupMask()
        {
            if (popupMask.activeSelf)
            {
                popupMask.SetActive(false);
            }
        }

        //ポップアップ親オブジェクトを非表示にする処理
        public void HidePopupArea()
        {
            if(popupParent.gameObject.activeSelf)
            {
                popupParent.gameObject.SetActive(false);
            }
        }

        //ポップアップ親オブジェクトを表示にする処理
        public void ShowPopupArea()
        {
            if (!popupParent.gameObject.activeSelf)
            {
                popupParent.gameObject.SetActive(true);
            }
        }

        //ポップアップ子オブジェクトを非表示にする処理
        public void HidePopupChild()
        {
            //子オブジェクトの数
            if (IsExistsPage())
            {
                // Toggles every direct child of popupParent, including the mask if it is parented
                // there. Nothing happens when no page is open.
                int childNum = popupParent.childCount;
                for (int i = 0; i < childNum; i++)
                {
                    popupParent.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        //ポップアップ子オブジェクトを表示にする処理
        public void ShowPopupChild()
        {
            //子オブジェクトの数
            if (IsExistsPage())
            {
                int childNum = popupParent.childCount;
                for (int i = 0; i < childNum; i++)
                {
                    popupParent.GetChild(i).gameObject.SetActive(true);
                }
            }
        }

        //メニューオブジェクトワールド表示
        public static void SetWorldSpaceMenu(GameObject menuObj, Camera cam, MenuWorldSpaceParam param = default)
        {
            // Needs both a RectTransform and a Canvas on menuObj. The default param leaves every
            // vector at zero, including both scales.
            if (menuObj && cam)
            {
                if (menuObj.GetComponent<RectTransform>() is RectTransform menuRect &&
                    menuObj.GetComponent<Canvas>() is Canvas menuCanvas)
                {
                    menuCanvas.renderMode = RenderMode.WorldSpace;
                    menuCanvas.worldCamera = cam;
                    menuRect.localPosition = param.menu_position;
                    menuRect.localScale = param.menu_scale;
                    menuRect.sizeDelta = param.menu_sizeDelta;
                    // Only the first child is laid out. It is centred by anchors and pivot, then
                    // placed with the inner position, rotation and scale.
                    if (menuRect.GetChild(0) is RectTransform rect)
                    {
                        rect.localPosition = param.position;
                        rect.sizeDelta = param.menu_sizeDelta;
                        rect.rotation = Quaternion.Euler(param.rotation);
                        rect.localScale = param.scale;
                        rect.anchorMax = new Vector2(0.5f, 0.5f);
                        rect.anchorMin = new Vector2(0.5f, 0.5f);
                        rect.pivot = new Vector2(0.5f, 0.5f);
                    }
                }
            }
            else
            {
                Debug.Log("World space mode failure. Not found menu object or camera. ");
            }
        }

        //パラメータ
        public struct MenuWorldSpaceParam
        {
            public Vector3 menu_position;
            public Vector2 menu_sizeDelta;
            public Vector3 menu_scale;
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale;
        }

        //ワールドスペース表示のメニュー画面のスケールを設定
        public void SetWorldSpaceMenuScale(float scale)
        {
            // Scales relative to the 0.001 base used in Initialize. For example, scale 2 gives
            // 0.002, so a 1920x1080 rect spans 3.84 by 2.16 units.
            var menuObj = instance.gameObject;
            if (menuObj)
            {
                if (menuObj.GetComponent<RectTransform>() is RectTransform menuRect)
                {
                    menuRect.localScale = new Vector3(0.001f, 0.001f, 0.001f) * scale;
                }
            }
        }

        // メニュー画面ボタン受付処理
        public void MenuButton()
        {
            SetPopupMenueFront();
        }

        //画面外クリックでポップアップを閉じるボタン生成処理
        public void CreateCancelScreen(Transform parent, UnityAction func)
        {
            //全画面を検知できるように当たり判定を生成し子に入れる
            GameObject cancelScreen = new GameObject("CancelScreen");
            // A fully transparent Image still receives raycasts, so it acts as an invisible hit
            // area.
            var cancelImage = cancelScreen.AddComponent<Image>();
            cancelImage.color = new Color(0, 0, 0, 0);
            var callback = cancelScreen.AddComponent<UiColliderUnityEvent>();
            callback.AddAction(() =>
            {
                func.Invoke();
            });
            // No transition and no navigation mode, so the area never shows highlight states or
            // takes controller focus.
            callback.ColliderButton.transition = Selectable.Transition.None;
            var naviObj = callback.ColliderButton.navigation;
            naviObj.mode = Navigation.Mode.None;
            callback.ColliderButton.navigation = naviObj;

            cancelScreen.transform.SetParent(parent, false);
            RectTransform rectTransform = cancelScreen.GetComponent<RectTransform>();
            // Stretches across the whole parent with zero extra size.
            rectTransform.anchorMin = new Vector2(0f, 0f);
            rectTransform.anchorMax = new Vector2(1f, 1f);
            rectTransform.sizeDelta = new Vector2(0, 0);
            // As the first sibling it renders behind the parent's other children, so it only gets
            // clicks that land outside them.
            cancelScreen.transform.SetAsFirstSibling();
        }

        // ポップアップボタンを前方に出現させる処理
        public void SetPopupMenueFront()
        {
            headFront = GetComponent<HeadFrontMove>();
            if (headFront)
            {
                // Places the canvas 1.2 units in front of the head object, at the head's height.
                headFront.SetMoveFront(MoveManager.Instance.HeadObj, distance: 1.2f, height: MoveManager.Instance.HeadObj.position.y);
            }
        }

    }
}
