using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Action.Control;
using UnityEngine;

namespace Delta.VtClient.Gimmick
{
    // Action control: a trigger whose actions hold action-control steps runs them one after another
    // on the frame loop. A wait step holds the next action back; a flow step jumps to another action
    // of the same trigger.
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        private Dictionary<IW_GimmickBase, Coroutine> actionFlows_ = new Dictionary<IW_GimmickBase, Coroutine>();

        /// <summary>
        /// Starts the flow when the actions hold a control step; false when they hold none and run
        /// at once. A gimmick whose flow is still running ignores the new one, restarts it or runs
        /// both, as its ActionControlPolicy says.
        /// </summary>
        private bool StartActionControl(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
        {
            if (!actions.Any(a => a is IW_GimmickAction_ActionControl))
            {
                return false;
            }
            if (actionFlows_.TryGetValue(gimmick, out Coroutine running) && running != null)
            {
                if (gimmick.ActionControlPolicy == IW_ActionControlPolicy.Ignore)
                {
                    return true;
                }
                if (gimmick.ActionControlPolicy == IW_ActionControlPolicy.ReExecute)
                {
                    StopCoroutine(running);
                }
            }
            actionFlows_[gimmick] = StartCoroutine(ActionControlFlow(gimmick, actions));
            return true;
        }

        private IEnumerator ActionControlFlow(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
        {
            for (int i = 0; i < actions.Length; i++)
            {
                var control = actions[i] as IW_GimmickAction_ActionControl;
                if (control == null)
                {
                    if (actions[i] != null)
                    {
                        ExecuteActions(gimmick, new[] { actions[i] });
                    }
                    continue;
                }

                foreach (var element in control.ControlList)
                {
                    int jump = -1;
                    switch (element == null ? IW_ActionControlType.None : element.GetControlType())
                    {
                        case IW_ActionControlType.Time_Wait:
                            yield return new WaitForSeconds(((IW_ActionControlElement_Time_Wait)element).WaitSeconds);
                            break;
                        case IW_ActionControlType.Frame_Wait:
                            for (int f = 0; f < ((IW_ActionControlElement_Frame_Wait)element).WaitFrame; f++)
                            {
                                yield return null;
                            }
                            break;
                        case IW_ActionControlType.Flag_Wait:
                            var wait = (IW_ActionControlElement_Flag_Wait)element;
                            yield return new WaitUntil(() => IW_ActionControlElement.CheckFlag(out bool ok, wait.Flag, wait.GetAndOr(), wait.CompareData) && ok);
                            break;
                        case IW_ActionControlType.Goto_Flow:
                            jump = ((IW_ActionControlElement_Goto_Flow)element).GetAssign();
                            break;
                        case IW_ActionControlType.Flag_Flow:
                            var flow = (IW_ActionControlElement_Flag_Flow)element;
                            if (IW_ActionControlElement.CheckFlag(out bool pass, flow.Flag, flow.GetAndOr(), flow.CompareData) && pass)
                            {
                                jump = IW_ActionControlElement.GetGotoAssign(actions, flow.ToElement);
                            }
                            break;
                    }
                    if (jump >= 0)
                    {
                        // The loop's ++ lands on the target.
                        i = jump - 1;
                        break;
                    }
                }
            }
            actionFlows_.Remove(gimmick);
        }
    }
}
