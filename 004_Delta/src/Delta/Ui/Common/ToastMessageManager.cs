/*
 * Shows one text toast at a time and animates it in and out through a small state machine run by
 * Update. Show fills the text, stamps an id and starts the Entering phase. Update then scales and
 * fades the window in, counts the display time down while Entered, and fades it out while Leaving.
 * At the end of Leaving it calls Clear, which hides the window and returns to Leaved. Nothing runs
 * until Initialize has succeeded, which Setup does right after instantiating the prefab. A newer
 * Show takes over the window at once, and the id it returns lets a caller clear only its own
 * toast.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;

namespace Delta.Ui.Common
{
    // 画面下部に表示されるトーストにメッセージ表示をする管理クラス.
    public class ToastMessageManager : SingletonMonoBehaviour<ToastMessageManager>
    {
        /// <summary>
        /// Root object that is shown and hidden. Initialize does not mark the manager ready while
        /// this or message is unassigned.
        /// </summary>
        [SerializeField]
        private GameObject window;

        [SerializeField]
        private Text message;

        public const float DefaultDisplayTime = 10.0f;

        public const float mediumDisplayTime = 7.0f;

        public const float ShortDisplayTime = 3.0f;

        public bool initialized
        {
            get
            {
                return initialized_;
            }
        }

        /// <summary>
        /// Taken from the manager's own GameObject in Initialize. Its alpha drives both the fade in
        /// and the fade out.
        /// </summary>
        private CanvasGroup canvasGroup_;

        private WindowStatus windowStatus_ = WindowStatus.Leaved;

        private bool initialized_ = false;
        /// <summary>
        /// Counts down only in the Entered phase. The toast is visible for WindowEnterTime plus the
        /// requested time plus WindowLeaveTime, so 0.25 + 3 + 0.25 = 3.5 seconds for
        /// ShortDisplayTime.
        /// </summary>
        private float displayTimer_;

        public const float WindowEnterTime = 0.25f;
        private float      windowEnterTimer_;

        public const float WindowLeaveTime = 0.25f;
        private float      windowLeaveTimer_;

        /// <summary>
        /// Holds the ticks of the last successful Show. It is zero when nothing is showing or when
        /// Show ran before initialization.
        /// </summary>
        private long showId_; //引数Textの同時呼び出し対策に使う

        private enum WindowStatus
        {
            Leaved = 0,
            Leaving,
            Entering,
            Entered
        };

        private void Start()
        {
        }

        private void Update()
        {
            if (initialized)
            {
                if (windowStatus_ == WindowStatus.Entering)
                {
                    windowEnterTimer_ -= Time.deltaTime;
                    if (windowEnterTimer_ < 0.0f)
                    {
                        windowEnterTimer_ = 0.0f;
                        windowStatus_ = WindowStatus.Entered;
                    }

                    // t runs from 30 degrees down to 0 as the timer drains. At the start sin(30°)
                    // = 0.5 gives scale 1.25, at half time sin(15°) ≈ 0.26 gives about 1.13, and
                    // on the last frame the window ends at scale 1 with alpha 1.
                    float t = (windowEnterTimer_ / WindowEnterTime) * 30.0f;
                    float sin = Mathf.Sin(Mathf.Deg2Rad * t);
                    float scaleRate = 0.5f * sin;

                    window.transform.localScale = new Vector3(1.0f + scaleRate, 1.0f + scaleRate, 1.0f);

                    canvasGroup_.alpha = 1.0f - windowEnterTimer_ / WindowEnterTime;
                }
                else if (windowStatus_ == WindowStatus.Entered)
                {
                    displayTimer_ -= Time.deltaTime;
                    if (displayTimer_ < 0.0f)
                    {
                        // The leave timer starts full, so the alpha computed below falls from 1 to
                        // 0.
                        windowLeaveTimer_ = WindowLeaveTime;
                        windowStatus_ = WindowStatus.Leaving;
                    }
                }
                else if (windowStatus_ == WindowStatus.Leaving)
                {
                    windowLeaveTimer_ -= Time.deltaTime;
                    if (windowLeaveTimer_ < 0.0f)
                    {
                        windowLeaveTimer_ = 0.0f;
                        // Clear has already hidden the window, emptied the text and set Leaved.
                        // The line below then writes alpha 0.
                        Clear();
                        windowStatus_ = WindowStatus.Leaved;
                    }

                    canvasGroup_.alpha = windowLeaveTimer_ / WindowLeaveTime;
                }
            }
        }

        public void Initialize()
        {
            if (window != null && message != null)
            {
                canvasGroup_ = GetComponent<CanvasGroup>();
                initialized_ = true;

                // A freshly initialized manager starts hidden, in the Leaved state.
                Clear();
            }
        }

        public void Clear(long showId)
        {
            if (initialized)
            {
                // A zero id clears unconditionally. A nonzero id is ignored when a later Show now
                // owns the window, so a caller holding an old id cannot remove a newer message.
                if (showId != 0)
                {
                    if (showId_ != 0 && showId_ != showId)
                    {
                        return;
                    }
                }
                window.SetActive(false);
                message.text = "";
                displayTimer_ = 0.0f;
                showId_ = 0;
                windowStatus_ = WindowStatus.Leaved;
            }
        }

        public void Clear()
        {
            Clear(0);
        }

        public long Show(string text, float time = DefaultDisplayTime)
        {
            // Reset first, so a call made before initialization returns zero. Clear(long) treats
            // zero as "clear whatever is shown".
            showId_ = 0;
            if (initialized)
            {
                window.SetActive(true);
                message.text = text;
                displayTimer_ = time;
                // The current time in ticks becomes the id handed back to the caller for
                // Clear(long).
                showId_ = DateTime.Now.Ticks;
                windowStatus_ = WindowStatus.Entering;
                // Alpha starts at zero and is raised by Update, so the window is active but
                // invisible until the next frame.
                canvasGroup_.alpha = 0.0f;
                windowEnterTimer_ = WindowEnterTime;
            }
            return showId_;
        }
        
        /// <summary>
        /// Toast生成
        /// </summary>
        public static bool Setup()
        {
            // Returns false when this prefab cannot be loaded or instantiated.
            GameObject prefab = Resources.Load<GameObject>("Prefab/Utility/ToastMessageManager");
			if(prefab!=null)
			{
				GameObject instance = Instantiate<GameObject>(prefab);
				if (instance != null)
				{
					// Keeps the toast object alive across scene loads.
					DontDestroyOnLoad(instance);
					// The singleton accessor is expected to resolve to the new instance, which is
					// initialized before Setup reports success.
					SingletonMonoBehaviour<ToastMessageManager>.Instance.Initialize();
					return true;
				}
			}
            return false;
        }
    }
}
