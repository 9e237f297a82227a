using UnityEngine;

namespace Delta.Ui.AnimatorEvent
{
    /// <summary>
    /// アニメーションのイベント
    /// </summary>
    public class AnimationEventTrigger : MonoBehaviour
    {
        /// <summary>
        /// アニメーションのイベント
        /// </summary>
        public virtual void AnimationEvent()
        {

        }
    }
}
