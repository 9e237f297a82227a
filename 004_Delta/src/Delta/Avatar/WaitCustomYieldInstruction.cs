/*
 * Yield instructions for coroutines. WaitForFPS holds while the frame rate stays below
 * OtherAvatarManager's threshold, for at most its maximum seconds; NotWait never holds.
 */
using System.Runtime.CompilerServices;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Avatar
{
    public class WaitForFPS : CustomYieldInstruction
    {
        private float timer = 0f;

        public override bool keepWaiting
        {
            get
            {
                // Example: a deltaTime of 0.05 gives 20 fps. The timer resets on release, so the
                // instance can be reused.
                var fps = 1.0f/Time.deltaTime;

                timer += Time.deltaTime;

                if ( fps < OtherAvatarManager.Instance.instantiateKeepWaitingFPS && timer < OtherAvatarManager.Instance.instantiateKeepWaitingTimeMaxSecond)
                {
                    return true;
                }

                timer = 0f; // 初期化
                return false;
            }
        }
    }

    public class NotWait : CustomYieldInstruction
    {
        public override bool keepWaiting
        {
            get
            {
                return false;
            }
        }
    }
}
