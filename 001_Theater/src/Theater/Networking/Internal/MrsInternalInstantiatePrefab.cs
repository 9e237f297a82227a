/*
 * Tracks one pending prefab instantiation and decides on each Update whether it has finished. It
 * succeeds as soon as an object has been set, even after an earlier FAILD. It fails when SetResult
 * marked it FAILD, or when no object arrived within the timeout counted from construction.
 * Otherwise it stays WAIT_INSTATIATED. On either final state it logs any failure, invokes the done
 * callback with InstantiateId and returns true.
 */
using System;
using UnityEngine;
using mrs;

namespace Theater.Networking.Internal {
    public class MrsInternalInstantiatePrefab : MrsInstantiatePrefab
    {
        private const double TIME_OUT_INTERVAL = 3000; // [msec]

        private GameObject m_obj;
        private State m_state;
        private DateTime m_startTime;
        private OnDoneRequest onDoneRequest;

        protected uint id;
        public override GameObject InstantiateObject => m_obj;
        public override State Result => m_state;
        public uint InstantiateId { get => id; set => id = value; }

        public delegate bool OnDoneRequest(uint id);

        public MrsInternalInstantiatePrefab(OnDoneRequest setEvent) {
            m_startTime = System.DateTime.Now;
            onDoneRequest = setEvent;
        }

        public void SetInstantiateObject(GameObject obj) {
            m_obj = obj;
        }

        public void SetResult(State state) {
            m_state = state;
        }

        protected override bool Update() {
            // Stays "Error" when the failure came from SetResult rather than from the timeout.
            var message = "Error";
            if (InstantiateObject != null) {
                m_state = State.SUCCESS;
            } else if (m_state != State.FAILD) {
                // タイムアウト判定
                var ellapsedMsec = (System.DateTime.Now - m_startTime).TotalMilliseconds;
                // With 3500 ms elapsed the state becomes FAILD; with 1200 ms it stays
                // WAIT_INSTATIATED and Update returns false.
                m_state = ellapsedMsec > TIME_OUT_INTERVAL ? State.FAILD : State.WAIT_INSTATIATED;
                if (m_state == State.FAILD) {
                    // エラーログ
                    message = "Timeout";
                } 
            }
            if (m_state == State.FAILD) {
                Mrs.MRS_LOG_ERR("Mrs Instantiate Fail." + message + ".");
            }

            bool result = false;
            switch (m_state) {
                case State.SUCCESS:
                case State.FAILD:
                    result = true;
                    if (onDoneRequest != null) {
                        onDoneRequest(this.InstantiateId);
                    }
                    break;
                default:
                    break;
            }
            return result;
        }
    }
}
