/*
 * Calls whatever action is assigned to OnLateUpdate from Unity's LateUpdate, and does nothing
 * while none is set.
 */
using System;
using UnityEngine;

namespace Delta.Avatar.Benchmark
{
    public class BenchmarkLateUpdateListener : MonoBehaviour
    {
        public Action OnLateUpdate;

        private void LateUpdate()
        {
            if (OnLateUpdate != null)
            {
                OnLateUpdate();
            }
        }
    }
}
