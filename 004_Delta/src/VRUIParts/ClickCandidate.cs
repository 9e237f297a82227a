/*
 * Candidate buttons report clicks through one static stream shared by every instance, so a single
 * subscriber hears all buttons.
 */
#region

using UnityEngine.UI;
using UniRx;
using System;

#endregion

namespace VRUIParts {
    public class ClickCandidate : Key {
        // Property
        public static IObservable<Image> OnClickCandidateButton => _OnClickCandidateButton;

        // フィールド
        private static Subject<Image> _OnClickCandidateButton = new Subject<Image>();

        // メソッド
        override public void HandleTriggerEnter() {
            // The button's own Image is sent so subscribers can tell which candidate was hit.
            Image image = GetComponent<Image>();
            _OnClickCandidateButton.OnNext(image);
        }
    }
}
