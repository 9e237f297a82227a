/*
 * Keeps one bool per target object, first captured from each object's activeSelf. The values are
 * then overwritten from a byte array or one index at a time. These methods only record states and
 * never apply them to the objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Mark
{
    public class IW_ActivateObjectBundleList : MonoBehaviour
    {
        [SerializeField] private List<GameObject> activeTarget_ = new List<GameObject>();

        /// <summary>
        /// Null until InitializeActiveState runs, and both setters require it.
        /// </summary>
        private bool[] stateList_;

        public bool[] StateList
        {
            get { return stateList_; }
        }

        public void InitializeActiveState()
        {
            stateList_ = new bool[activeTarget_.Count];
            for (int i = 0; i < activeTarget_.Count; ++i)
            {
                GameObject obj = activeTarget_[i];

                // Missing targets count as inactive.
                bool state = obj == null ? false : obj.activeSelf;

                stateList_[i] = state;
            }
        }

        public void SetStateList(byte[] states)
        {
            // The array length must match the target list exactly. On any mismatch or null, the
            // error is logged and nothing changes.
            if (states == null || stateList_ == null || activeTarget_.Count != states.Length)
            {
                Debug.LogError("IW_ActivateObjectBundleList.MakeStateList " + activeTarget_.Count);
                return;
            }

            for (int i = 0; i < states.Length; ++i)
            {
                // Any nonzero byte is true; for example, {0,2,1} gives false, true, true.
                stateList_[i] = states[i] == 0 ? false : true;
            }
        }

        public void SetState(int assign, bool state)
        {
            if (stateList_ == null || activeTarget_.Count != stateList_.Length)
            {
                Debug.LogError("IW_ActivateObjectBundleList.SetState " + activeTarget_.Count);
                return;
            }

            // An out-of-range index is logged and ignored.
            if (assign < 0 || stateList_.Length <= assign)
            {
                Debug.LogError("IW_ActivateObjectBundleList.SetState " + activeTarget_.Count);
                return;
            }

            stateList_[assign] = state;
        }

        public List<GameObject> ActiveTarget
        {
            get { return activeTarget_; }
        }

        public int GetActiveTargetNum()
        {
            return activeTarget_.Count;
        }
    }
}
