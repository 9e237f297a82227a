using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// The main scene's menu root (Prefab/Menu/_Main/MainMenu): reaches the HUD parts it holds and
    /// hides or shows them all at once. Exists only while the main scene's menu does.
    /// </summary>
    public partial class MainMenu : MonoBehaviour
    {
        private static MainMenu instance;

        public static MainMenu Instance
        {
            get { return instance; }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        public static bool IsExist
        {
            get { return HasInstance; }
        }

        /// <summary>
        /// Set by HideAllUI; the parts stay hidden until it is called with false.
        /// </summary>
        public static bool IsHidingUI { get; private set; }

        [SerializeField]
        public HUDBottom Bottom;

        [SerializeField]
        public GameMenu GameMenu;

        [SerializeField]
        public PileUpArea PileUp;

        public static void HideAllUI(bool hide)
        {
            IsHidingUI = hide;
            if (!HasInstance)
            {
                return;
            }
            foreach (Component part in new Component[] { instance.Bottom, instance.GameMenu, instance.PileUp })
            {
                if (part != null)
                {
                    part.gameObject.SetActive(!hide);
                }
            }
        }

        protected virtual void Awake()
        {
            instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
