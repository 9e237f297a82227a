/*
 * Fires gimmick actions from watched values: Polling asks each value check whether it fired and
 * gathers the integer ids it reports. The lookup methods take one such id and match it against the
 * id_ of IW_GimmickTrigger_ValueElement objects listed in targetAction_. Each element's
 * gimmickTrigger_ object carries the trigger cluster whose actions are returned. So an id found by
 * polling only leads to actions through an element with the same id.
 */
using IwSdk.Common.Class;
using IwSdk.Common.Constant;
using System;
using System.Collections.Generic;
using UnityEngine;
using ValueCheck = IwSdk.Component.Gimmick.Trigger.ValueCheck;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　数値を管理して、特定の状態になったら発火
    /// </summary>
    public class IW_GimmickTrigger_OnValue : IW_GimmickTriggerCluster
    {
        /// <summary>
        /// Null entries are skipped by Polling.
        /// </summary>
        [SerializeField] public List<ValueCheck.IW_ValueCheckBase> watchingValue_ = new List<ValueCheck.IW_ValueCheckBase>();
        /// <summary>
        /// この変数にギミックを追加登録祖すること
        /// </summary>
        [SerializeField] public List<GameObject> targetAction_ = new List<GameObject>();

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------
        protected override void OnReset()
        {
            // Unlike the schedule trigger, reset leaves watchingValue_ and targetAction_ as they
            // are.
            base.OnReset();
        }

        /// <summary>
        /// Returns the ids whose checks fired this poll, without duplicates and in first-seen
        /// order.
        /// </summary>
        public List<int> Polling()
        {
            List<int> ret = new List<int>();
            foreach (var watching in watchingValue_)
            {
                if (watching == null)
                {
                    continue;
                }
                // SearchExecute runs only for a check whose PollingCheck is true. A check that
                // fires but reports no ids adds nothing.
                if (watching.PollingCheck())
                {
                    // Each check fills a new list, so ids from earlier checks are never passed
                    // into SearchExecute.
                    List<int> tmp = new List<int>();
                    watching.SearchExecute(ref tmp);
                    if (tmp.Count > 0)
                    {
                        foreach (var s in tmp)
                        {
                            // Example: check A reports 3 and 1, then check B reports 1 and 2; the
                            // result is 3, 1, 2.
                            if (!ret.Contains(s))
                            {
                                ret.Add(s);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public List<IW_GimmickActionCluster> SearchActions(int exec)
        {
            List<IW_GimmickActionCluster> ret = new List<IW_GimmickActionCluster>();
            foreach (var target in targetAction_)
            {
                // A matching element also needs a cluster on its gimmickTrigger_; a null
                // gimmickTrigger_ throws here.
                if (target != null
                    && target.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var trigger)
                    && trigger.id_ == exec
                    && trigger.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var triggerCas)
                    )
                {
                    // Clusters from every matching element are joined. Several elements with the
                    // same id all add theirs, and repeats are kept.
                    ret.AddRange(triggerCas.GetActionListComponent());
                }
            }

            return ret;
        }
        /// <summary>
        /// Dictionary.Add throws if two elements with the same id point at the same cluster.
        /// </summary>
        public Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]> SearchActionsDictionary(int exec)
        {
            Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]> ret = new Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]>();
            foreach (var target in targetAction_)
            {
                if (target != null
                    && target.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var trigger)
                    && trigger.id_ == exec
                    && trigger.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var triggerCas)
                    )
                {
                    // Each cluster's actions are copied into an array when the dictionary is
                    // built.
                    ret.Add(triggerCas, triggerCas.GetActionListComponent().ToArray());
                }
            }

            return ret;
        }

        /// <summary>
        /// Includes every element with the id, even when it has no cluster.
        /// </summary>
        public List<string> GetExecuteNames(int exec)
        {
            List<string> ret = new List<string>();
            foreach (var target in targetAction_)
            {
                if (target != null
                    && target.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var trigger)
                    && trigger.id_ == exec)
                {
                    // mark_ defaults to an empty string, so unnamed elements still add an entry.
                    ret.Add(trigger.mark_);
                }
            }

            return ret;
        }

        public List<GameObject> GetAllActionObject()
        {
            List<GameObject> rets = new List<GameObject>();

            // Unlike SearchActions, id_ is not checked here: action objects from every element
            // with a cluster are collected.
            foreach (var ele in targetAction_)
            {
                if (ele != null &&
                    ele.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var schedule) &&
                    schedule.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var trigger)
                    )
                {
                    rets.AddRange(trigger.GetActionList());
                }
            }

            return rets;
        }
        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------
    }

    /// <summary>
    /// 数値比較 要素
    /// </summary>
    [Serializable]
    public class IW_GimmickTrigger_ValueElement : MonoBehaviour
    {
        /// <summary>
        /// Matched against the ids returned by Polling.
        /// </summary>
        [SerializeField] public int id_;
        [SerializeField] public GameObject gimmickTrigger_;
        [SerializeField] public string mark_ = "";
    }
}
