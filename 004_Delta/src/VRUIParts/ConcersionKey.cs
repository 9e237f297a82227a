/*
 * Triggering this key asks the assigned KanjiConvertionPresenter for conversion candidates via
 * OnClickGetCandidateAsync.
 */
#region

using UnityEngine;

#endregion

namespace VRUIParts {
    public class ConcersionKey : Key {
        public KanjiConvertionPresenter KanjiConvertionPresenter;
        public override void HandleTriggerEnter() {
            // Nothing awaits this call, because HandleTriggerEnter itself is synchronous.
            KanjiConvertionPresenter.OnClickGetCandidateAsync();
        }
    }
}
