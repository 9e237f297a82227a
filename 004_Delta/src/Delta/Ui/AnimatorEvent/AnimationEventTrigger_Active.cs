/*
 * Animation-event handler that switches each assigned GameObject on or off, using the single
 * serialized setActive value, whenever the animation fires its event.
 */
using UnityEngine;

namespace Delta.Ui.AnimatorEvent
{
    /// <summary>
    /// アニメーションのオンオフイベント
    /// </summary>
    public class AnimationEventTrigger_Active : AnimationEventTrigger
    {
        /// <summary>設定するタイミングの有効</summary>
        [SerializeField] private bool setActive = false;
        /// <summary>オンオフするブジェクト</summary>
        [SerializeField] private GameObject[] objs = null;

        /// <summary>
        /// アニメーションのイベント
        /// </summary>
        public override void AnimationEvent()
        {
            for (int i = 0; i < objs.Length; i++)
            {
                // Skips empty or destroyed array slots instead of failing.
                if (objs[i])
                {
                    objs[i].SetActive(setActive);
                }
            }
        }
    }
}
