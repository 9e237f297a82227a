/*
 * Watches a serialized integer. PollingCheck reports whether it has changed since the last poll.
 * SearchExecute checks the integer against the ExecuteInteger lists through the base CheckValue.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
    public class IW_ValueCheckInteger : IW_ValueCheckBase
    {
        [Serializable]
        public class ExecuteInteger : Execute
        {
            [SerializeField] public List<CompareData>   condition_ = new List<CompareData>();
            public override CompareData[] GetConditions() {
                // Builds a new array from the list on each call.
                return condition_.ToArray();
            }
        }

        [SerializeField] public List<ExecuteInteger>    execute_ = new List<ExecuteInteger>();

        [SerializeField] protected int targetInteger_;
        /// <summary>
        /// Snapshot of the value at the last poll; it has no SerializeField, so Unity does not save
        /// it.
        /// </summary>
        protected int oldInteger_;

        private void Awake() {
            // Seeding the snapshot makes the first poll compare against the inspector value, so
            // that starting value is not reported as a change.
            oldInteger_ = targetInteger_;
        }

        /// <summary> ポーリングでのチェック </summary>
        public override bool PollingCheck() {
            bool result = false;

            if( targetInteger_ != oldInteger_ ) {
                result = true;
            }
            // Updated on every poll, so a change is reported once: going from 3 to 5 returns true
            // on one poll and false on the next, unless always_ is set.
            oldInteger_ = targetInteger_;
            return ( result || always_ );
        }
        /// <summary> 実行とチェック </summary>
        public override bool SearchExecute( ref List<int> execId ) {
            int data = targetInteger_;
            Execute[] exec = execute_.ToArray();
            return CheckValue( data, exec, ref execId );
        }
    }
}
