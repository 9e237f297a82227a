// Stand-in for UnityEngine.Canvas: keeps its settings; a root screen-space canvas spans the screen (in its own
// scaled units), refitted each frame; nothing is drawn. (A MonoBehaviour here so the frame loop updates it.)
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : MonoBehaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public static event WillRenderCanvases preWillRenderCanvases;

        private float scale = 1f;
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int renderOrder { get { return sortingOrder; } }
        public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }
        public float scaleFactor
        {
            get { return isRootCanvas ? scale : rootCanvas.scaleFactor; }
            set { scale = value > 0f ? value : 1f; Fit(); }
        }
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        // A root canvas in screen space covers the screen: its rect is the screen over the scale, centred on it.
        internal void Fit()
        {
            if (!isRootCanvas || renderMode == RenderMode.WorldSpace || !(transform is RectTransform rt)) return;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            var cam = worldCamera;
            if (renderMode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                // Placed planeDistance in front of the camera, scaled to fill its view there.
                float world = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float s = world / Mathf.Max(1f, Screen.height / scale);
                rt.localScale = new Vector3(s, s, s);
                rt.rotation = cam.transform.rotation;
                rt.position = cam.transform.position + cam.transform.forward * planeDistance;
            }
            else
            {
                rt.localScale = new Vector3(scale, scale, scale);
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
        }
        private void OnEnable() { Fit(); }
        private void LateUpdate() { Fit(); }
        public static void ForceUpdateCanvases() { preWillRenderCanvases?.Invoke(); willRenderCanvases?.Invoke(); }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
}
