/*
 * Action that reports the Pickup type; its constructor sets NeedHolder, and Start resets HandType
 * to None. OnReset appends the nearest gimmick base object, found by
 * IW_GimmickTriggerCluster.FindGimmickBaseAttached, to receiver_. WarningCheck repeats the same
 * lookup and warns when that object is no longer among the receivers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Common.Constant;


namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_Pickup : IW_GimmickActionCluster
    {
        [HideInInspector] public Transform defaultParent_ { get; set; }
        [HideInInspector] public HandType HandType = HandType.None;
        private IW_GimmickAction_Pickup() { NeedHolder = true; }
        private void Start()
        {
            HandType = HandType.None;
        }

        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.Pickup;

        protected override void OnReset()
        {
            base.OnReset();

            GameObject go = IW_GimmickTriggerCluster.FindGimmickBaseAttached(base.transform); //直近のオブジェクト取得
            receiver_.Add(go);
        }
        public override void ErrorCheck(List<string> errorList)
        {
            base.ErrorCheck(errorList);
        }
        public override void WarningCheck(List<string> warningList)
        {
            base.WarningCheck(warningList);

            GameObject go = IW_GimmickTriggerCluster.FindGimmickBaseAttached(base.transform); //直近のオブジェクト取得
            // The warning fires when receiver_ was edited after reset so that it no longer holds
            // the object found from this transform.
            if (!receiver_.Contains(go))
            {
                warningList.Add($"Pickup {go.name} にあるReceiverが誤っています");
            }
        }
    }
}
