using System;
using UnityEngine;

namespace IwSdk.Component.Utility
{
    /// <summary>
    /// Keeps a looping animator state at the same point on every client: the state's time is taken
    /// from the shared clock the app gives through UnitTimeFunction.
    /// </summary>
    public class IW_AnimatorSetWatch : MonoBehaviour
    {
        public Func<double> UnitTimeFunction;

        [SerializeField] private Animator animator_;
        [SerializeField] private string stateName_ = "";
        [SerializeField] private float cycleSeconds_ = 1f;

        private void Update()
        {
            if (UnitTimeFunction == null || animator_ == null || string.IsNullOrEmpty(stateName_) || cycleSeconds_ <= 0f)
            {
                return;
            }
            double time = UnitTimeFunction();
            if (time <= 0d)
            {
                return;
            }
            animator_.Play(stateName_, 0, (float)(time % cycleSeconds_ / cycleSeconds_));
        }
    }
}
