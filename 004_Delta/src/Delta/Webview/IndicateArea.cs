/*
 * Holds references to the webview panel's UI parts. It toggles the title bar buttons, which it
 * finds by child path under titleArea. It also reshapes the webviewArea RectTransform, either all
 * at once or one property group at a time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Webview
{
    public class IndicateArea : MonoBehaviour
    {
        [SerializeField]
        public RectTransform head;

        [SerializeField]
        public RectTransform titleArea;

        [SerializeField]
        public RectTransform webviewArea;

        [SerializeField]
        public GameObject hoverCloseButton;

        [SerializeField]
        public GameObject Mask;

        [SerializeField]
        public GameObject Blind;

        public GameObject buttonBack = null;
        public GameObject buttonForward = null;
        public GameObject buttonReload = null;

        void OnValidate()
        {
        }

        public void InteractableTitleCloseButton(bool enable)
        {
            if( titleArea == null ) return;
            // The path is relative to titleArea. If the title area or the Close child is absent,
            // the call does nothing.
            var target = titleArea.Find("ButtonArea/Close");
            if( target == null ) return;

            target.GetComponent<Button>().interactable = enable;
        }

        /// <summary>
        /// Only the Left, Right and Reload children are hidden. Close keeps its state, and any
        /// missing child is skipped.
        /// </summary>
        public void DisableButtonsExceptClose()
        {
            if( titleArea == null ) return;
            var target = titleArea.Find("ButtonArea/Left");
            if( target != null ) target.gameObject.SetActive(false);

            target = titleArea.Find("ButtonArea/Right");
            if( target != null ) target.gameObject.SetActive(false);

            target = titleArea.Find("ButtonArea/Reload");
            if( target != null ) target.gameObject.SetActive(false);
        }

        public void EnableTitleArea(bool enable)
        {
            if( titleArea == null ) return;
            titleArea.gameObject.SetActive(enable);
        }

        /// <summary>
        /// A null argument leaves that property as it is. sizeDelta is measured relative to the
        /// current anchors, so the same size looks different with stretched and point anchors.
        /// </summary>
        public void SetAreaSize(Vector2? areaSize, Vector2? anchore)
        {
            if ( areaSize != null )
                webviewArea.sizeDelta = new Vector2(areaSize.Value.x,areaSize.Value.y);
            if ( anchore != null )
                webviewArea.anchoredPosition = anchore.Value;
        }

        /// <summary>
        /// Anchors and pivot are set before the offsets. Changing anchors later would shift the
        /// resulting offsets, so setting the offsets last makes them end exactly as passed.
        /// </summary>
        public void SetAreaSize(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 offsetMin, Vector2 offsetMax)
        {
            webviewArea.anchorMin = anchorMin;
            webviewArea.anchorMax = anchorMax;
            webviewArea.pivot = pivot;
            webviewArea.offsetMin = offsetMin;
            webviewArea.offsetMax = offsetMax;
        }

        /// <summary>
        /// This partial setter, and the ones below, only change the values whose arguments are
        /// non-null. The nullable overloads let callers change one property group without restating
        /// the others.
        /// </summary>
        public void SetAnchor(Vector2? anchorMin, Vector2? anchorMax)
        {
            if( anchorMin != null )
                webviewArea.anchorMin = anchorMin.Value;
            
            if( anchorMax != null )
                webviewArea.anchorMax = anchorMax.Value;
        }

        public void SetPivot(Vector2? pivot)
        {
            if( pivot != null )
                webviewArea.pivot = pivot.Value;
        }

        /// <summary>
        /// Offsets are interpreted against whatever anchors are current when this runs, so call
        /// SetAnchor first if both change.
        /// </summary>
        public void SetOffset(Vector2? offsetMin, Vector2? offsetMax)
        {
            if( offsetMin != null )
                webviewArea.offsetMin = offsetMin.Value;
            
            if( offsetMax != null )
                webviewArea.offsetMax = offsetMax.Value;
        }
    }
}
