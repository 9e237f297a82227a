/*
 * Shows a message inside a frame: text that fits is centred and stays still, while longer text
 * becomes a looping ticker made of two copies placed end to end. The ticker tweens textRootRect
 * from 0 to minus one text width with iTween, and ResetPosition snaps back and restarts while
 * runAnimation is set. scrollRequest counts stops, so a start delayed in SetMessage can tell it
 * was cancelled.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Utility
{
    public class TextAutoScroll : MonoBehaviour
    {
        [SerializeField]
        private RectTransform frameRect;

        [SerializeField]
        private RectTransform textRootRect;

        [SerializeField]
        private Text textOriginal;

        [SerializeField]
        private Text textDuplicate;

        private Vector2 startPosition;
        private Vector2 endPosition;

        private float scrollTime;

        /// <summary>
        /// Checked by the tween callbacks so an update or completion arriving after StopScroll
        /// neither moves nor restarts the text.
        /// </summary>
        private bool runAnimation = false;

        private int scrollRequest = 0;

        /// <summary>
        /// async void, so the 2 s delay cannot be awaited by callers. A later StopScroll or
        /// SetMessage during the delay discards the pending start; a second call during the delay
        /// still starts its own scroll afterwards.
        /// </summary>
        public async void SetMessage(string message)
        {
            StopScroll();
            textOriginal.text = message;
            textDuplicate.text = message;

            var textWidth = textOriginal.preferredWidth;

            if (textWidth < frameRect.sizeDelta.x)
            {
                // Centres the short text by offsetting it half its width to the left, so text 300
                // wide sits at -150.
                textOriginal.rectTransform.localPosition = new Vector3(-0.5f * textWidth, 0, 0);
                textOriginal.gameObject.SetActive(true);
                textDuplicate.gameObject.SetActive(false);
            }
            else
            {
                // Leading spaces leave a gap between the end of one copy and the start of the
                // next; the width is measured again with them.
                textOriginal.text = "                                              " + message;
                textDuplicate.text = "                                              " + message;
                textWidth = textOriginal.preferredWidth;
                // A fixed 0.02 seconds per unit of width keeps the speed constant at 50 units a
                // second, so text 1000 wide scrolls in 20 seconds.
                scrollTime = textWidth*0.02f;
                startPosition = new Vector2(0, 0);
                endPosition = new Vector2(-textWidth, 0);
                float baseRectX = frameRect.sizeDelta.x * -0.5f;
                textOriginal.rectTransform.localPosition = new Vector3(baseRectX, 0, 0);
                // The copy starts one text width to the right, so after the root moves by
                // -textWidth it sits where the original began and the snap back is not visible.
                textDuplicate.rectTransform.localPosition = new Vector3(baseRectX + textWidth, 0, 0);
                textOriginal.gameObject.SetActive(true);
                textDuplicate.gameObject.SetActive(true);

                int request = scrollRequest;
                await Task.Delay(2000); //2000msec 대기
                if (request == scrollRequest)
                {
                    StartScroll();
                }
            }
        }

        private void StartScroll()
        {
            runAnimation = true;

            // iTween calls OnUpdatePosition and ResetPosition by name on this object, so renaming
            // them stops the updates without a compile error.
            iTween.ValueTo(this.gameObject, new System.Collections.Hashtable()
            {
                { "from", startPosition },
                { "to", endPosition },
                { "time", scrollTime },
                { "onupdate", "OnUpdatePosition" },
                { "onupdatetarget", this.gameObject },
                { "oncomplete", "ResetPosition" }
            });

            Debug.Log("animation start");
        }

        public void StopScroll(string message = "")
        {
            iTween.Stop(this.gameObject);
            runAnimation = false;
            scrollRequest++;
            textRootRect.localPosition = Vector3.zero;
            textOriginal.rectTransform.localPosition = Vector3.zero;
            textDuplicate.rectTransform.localPosition = Vector3.zero;
            textOriginal.gameObject.SetActive(false);
            textDuplicate.gameObject.SetActive(false);
            textOriginal.text = message;
            textDuplicate.text = message;
        }

        private void OnUpdatePosition(Vector2 position)
        {
            if (!runAnimation)
            {
                return;
            }

            textRootRect.anchoredPosition = position;
        }

        private void ResetPosition()
        {
            textRootRect.anchoredPosition = startPosition;
            
            if (runAnimation)
            {
                StartScroll();
            }
        }
    }
}
