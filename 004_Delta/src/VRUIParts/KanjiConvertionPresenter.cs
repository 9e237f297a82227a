/*
 * Connects the VR keyboard to a web conversion service. A button handler starts a coroutine that
 * fetches candidates for the keyboard's current composition and labels the candidate buttons.
 * While the component is enabled, a subscription to the shared candidate-click stream passes the
 * clicked label to the keyboard and hides every button.
 */
#region

using System;
using System.Collections;
using Delta.Core.Utility;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

#endregion

namespace VRUIParts {
    /// <summary>
    /// Kana-kanji conversion of the VR keyboard: the composition is sent to the conversion service
    /// (GET conversionUrl?langpair=ja-Hira|ja&amp;text=..., answering [[reading,[candidate,...]]]), its
    /// candidates are put on the candidate buttons, and the candidate clicked replaces the composition.
    /// </summary>
    public class KanjiConvertionPresenter : MonoBehaviour {
        public string conversionUrl;
        public Image[] candidateButtons;

        private IDisposable subscription;

        private void OnEnable() {
            // Disposed in OnDisable, so clicks are handled only while the component is enabled;
            // each enable makes a new subscription.
            subscription = ClickCandidate.OnClickCandidateButton.Subscribe(OnClickCandidate);
        }

        private void OnDisable() {
            subscription?.Dispose();
        }

        public void OnClickGetCandidateAsync() {
            string reading = SingletonMonoBehaviour<UI_Keyboard>.Instance.Composition;
            if (!string.IsNullOrEmpty(reading)) StartCoroutine(GetCandidates(reading));
        }

        private IEnumerator GetCandidates(string reading) {
            // A comma is appended to the reading before it is escaped.
            using (UnityWebRequest request = UnityWebRequest.Get(conversionUrl + "?langpair=ja-Hira%7Cja&text=" + UnityWebRequest.EscapeURL(reading + ","))) {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success) {
                    Debug.LogWarning("Kanji conversion failed: " + request.error);
                    yield break;
                }
                // A reply of another shape throws here, and the buttons keep their earlier labels.
                JArray candidates = (JArray)JArray.Parse(request.downloadHandler.text)[0][1];
                for (int i = 0; i < candidateButtons.Length; i++) {
                    // Extra buttons are hidden and extra candidates are dropped: 3 candidates on 5
                    // buttons leave buttons 3 and 4 hidden.
                    bool shown = i < candidates.Count;
                    candidateButtons[i].gameObject.SetActive(shown);
                    if (shown) candidateButtons[i].GetComponentInChildren<Text>().text = (string)candidates[i];
                }
            }
        }

        private void OnClickCandidate(Image button) {
            // The click stream is shared, so buttons that are not in this presenter's array are
            // ignored.
            if (Array.IndexOf(candidateButtons, button) < 0) return;
            SingletonMonoBehaviour<UI_Keyboard>.Instance.Convert(button.GetComponentInChildren<Text>().text);
            foreach (Image b in candidateButtons) b.gameObject.SetActive(false);
        }
    }
}
