/*
 * Base for UI elements that answer both to EventSystem pointer events and to the VR ray callbacks
 * named ButtonAction_*, which UI3DColChecker calls. On start it moves the object to the UI layer.
 * One frame later it builds a 3D BoxCollider on VR-class devices and, on smartphones, a
 * transparent enlarged touch area for small elements. The ButtonAction_* and pointer down and up
 * methods are empty here for subclasses to fill. Pointer enter and exit only play the focus sound
 * on PC.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Sound;

namespace Delta.Ui.Common
{
    /// <summary>
    /// The delegate type, the 80-unit minimum size and the fully transparent color below serve the
    /// VR callback and the smartphone touch area. An Image with that color stays invisible yet
    /// still receives pointer raycasts.
    /// </summary>
    public class UiColliderBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// ボタンアクションのコールバック
        /// </summary>
        /// <param name="_ui">呼び出し元</param>
        public delegate void BtnActionDelegate(UiColliderBase _ui);

        /// <summary>
        /// クリック範囲拡張用オブジェクトの名前
        /// </summary>
        private readonly string ExtendedClickRangeName = "ExtendedClickRange";

        /// <summary>
        /// クリック範囲拡張の最小サイズ
        /// </summary>
        private readonly float ExtendedClickRangeSize = 80f;

        /// <summary>
        /// クリック範囲拡張用の色
        /// </summary>
        private readonly Color ExtendedClickRangeColor = new Color(0f, 0f, 0f, 0f);

        /// <summary>
        /// 初期化済みかどうか
        /// </summary>
        private bool initF;

        /// <summary>
        /// 元の画像
        /// </summary>
        protected Sprite oldImage;

        /// <summary>
        /// コールバック
        /// </summary>
        protected BtnActionDelegate callback_;

        /// <summary>
        /// Rayのヒット情報
        /// </summary>
        public RaycastHit Hit { get; set; }

        /// <summary>
        /// ボタンアクションのコールバック
        /// </summary>
        public BtnActionDelegate ButtonAction
        {
            get { return callback_; }
            set { callback_ = value; }
        }

        /// <summary>
        /// ボタンが操作可能かどうか
        /// </summary>
        private bool ButtonIsInteractable
        {
            get
            {
                // An object without a Button counts as not interactable, which mutes the PC focus
                // sound on enter.
                Button button = gameObject.GetComponent<Button>();
                if (button == null)
                {
                    return false;
                }
                return button.interactable;
            }
        }

        /// <summary>
        /// 開始
        /// </summary>
        private IEnumerator Start()
        {
            // UI3DColChecker's wall check skips the UI layer, so elements on it never block rays
            // aimed at one another.
            gameObject.layer = LayerMask.NameToLayer("UI");
            // Collider and touch-area setup run one frame after the layer change.
            yield return null;
            CheckCollider();
            CreateExtendedClickRange();
        }

        /// <summary>
        /// スマートフォンで小さいボタンのクリック範囲を拡張する
        /// </summary>
        private void CreateExtendedClickRange()
        {
            // Nothing is added without a DeviceTypeManager instance or on any device other than a
            // smartphone.
            if (!SingletonMonoBehaviour<DeviceTypeManager>.HasInstance || SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Smartphone)
            {
                return;
            }

            RectTransform rcTrans = GetComponent<RectTransform>();
            // Rects of zero size are skipped.
            if (rcTrans != null && rcTrans.rect.width > 0f && rcTrans.rect.height > 0f)
            {
                if (rcTrans.rect.width < ExtendedClickRangeSize || rcTrans.rect.height < ExtendedClickRangeSize)
                {
                    // Skips when a child of that name already exists, so repeated calls add no
                    // second area.
                    if (!transform.Find(ExtendedClickRangeName))
                    {
                        GameObject rangeObject = new GameObject(ExtendedClickRangeName);
                        rangeObject.transform.SetParent(transform, false);
                        Graphic graphic = rangeObject.AddComponent<Image>();
                        // Each side is raised to at least 80 and never shrunk, so a 40 by 120
                        // element gets an 80 by 120 area. The new object's default anchors center
                        // it on the element.
                        Vector2 size = new Vector2(Mathf.Max(ExtendedClickRangeSize, rcTrans.rect.width), Mathf.Max(ExtendedClickRangeSize, rcTrans.rect.height));
                        graphic.rectTransform.sizeDelta = size;
                        graphic.color = ExtendedClickRangeColor;
                    }
                }
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns>初回の呼び出しかどうか</returns>
        public virtual bool Initialize()
        {
            // Returns true only on the first call, so an override can run one-time setup when
            // base.Initialize() returns true.
            if (initF)
            {
                return false;
            }
            initF = true;
            return true;
        }

        /// <summary>
        /// UiColliderにHandがChildされた時の挙動
        /// </summary>
        /// <param name="t">HandのTransform</param>
        public virtual void ButtonAction_pointerdown(Transform t = null)
        {
        }

        /// <summary>
        /// UiColliderにHandがTriggerを引かれた時の挙動
        /// </summary>
        /// <param name="t">HandのTransform</param>
        public virtual void ButtonAction_play(Transform t = null)
        {
        }

        /// <summary>
        /// UiColliderにPickされた時の挙動
        /// </summary>
        public virtual void ButtonAction_on()
        {
        }

        /// <summary>
        /// UiColliderにPickされた状態が継続の時の挙動
        /// </summary>
        public virtual void ButtonAction_stay()
        {
        }

        /// <summary>
        /// UiColliderからPickされた時の挙動
        /// </summary>
        public virtual void ButtonAction_release()
        {
        }

        /// <summary>
        /// コライダーのチェック
        /// </summary>
        public virtual void CheckCollider()
        {
            // Enum order again: every device value at or below Vr switches to a 3D collider.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device <= DeviceTypeManager.Device.Vr)
            {
                //Raycast用のColliderがあれば削除する
                if (GetComponent<BoxCollider2D>())
                {
                    // DestroyImmediate removes the 2D collider in the same frame, before the 3D
                    // one is added.
                    DestroyImmediate(GetComponent<BoxCollider2D>());
                }

                //3DRaycastように作成する
                if (!GetComponent<BoxCollider>() && GetComponent<RectTransform>())
                {
                    // Runs only when no BoxCollider exists yet, so an existing one keeps its size.
                    BoxCollider col = gameObject.AddComponent<BoxCollider>();

                    GridLayoutGroup grid = null;
                    if (transform.parent)
                    {
                        grid = transform.parent.GetComponent<GridLayoutGroup>();
                    }

                    RectTransform rcTrans = GetComponent<RectTransform>();
                    //--レクトサイズを代入
                    Vector2 size = (grid) ? grid.cellSize : new Vector2(rcTrans.rect.width, rcTrans.rect.height);

                    //--レクトサイズとピボットからコライダーの位置を決定
                    Vector2 pivotOffset = rcTrans.pivot;
                    float pivotPosX = size.x * (0.5f - pivotOffset.x);
                    float pivotPosY = size.y * (0.5f - pivotOffset.y);

                    col.center = new Vector3(pivotPosX, pivotPosY, 0.0f);
                    // Sized like the rect, or the grid cell, with a depth of 1. The center follows
                    // the same pivot rule as the background variant.
                    col.size = new Vector3(size.x, size.y, 1.0f);
                }
            }
        }

        /// <summary>
        /// ポインタが入って来た時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // On PC the focus sound plays on enter only for an interactable Button.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                if (!ButtonIsInteractable)
                {
                    return;
                }
                IWAudioManager.Instance.PlaySound("se_common_focus");
            }
        }

        /// <summary>
        /// ポインタが出て行った時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                // The exit sound plays even for non-interactable buttons and objects without a
                // Button.
                IWAudioManager.Instance.PlaySound("se_common_focus");
            }
        }

        /// <summary>
        /// ポインタがダウンした時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        /// <summary>
        /// ポインタが指を離した時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
