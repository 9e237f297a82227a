/*
 * Base component for action-control elements, plus static helpers the elements share. Each element
 * reports its kind through GetControlType, which subclasses override; the base returns None.
 * GetBelongControlAction links an element to the IW_GimmickAction_ActionControl on its direct
 * parent. GetGotoAssign turns a target cluster into an index in an action array. The array
 * overload of CheckFlag combines the results of the single-comparison overload under an And/Or
 * rule.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action.Control
{
    public class IW_ActionControlElement : MonoBehaviour
    {
        public virtual IW_ActionControlType GetControlType()
        {
            return IW_ActionControlType.None;
        }

        // 所属しているActionControlを取得
        public IW_GimmickAction_ActionControl GetBelongControlAction()
        {
            // Only the immediate parent is searched, not further ancestors. An element at the
            // scene root, or under a parent without that component, gets null.
            var parent = gameObject.transform.parent;
            if (parent == null)
            {
                return null;
            }
            return parent.gameObject.GetComponent<IW_GimmickAction_ActionControl>();
        }

        /// <summary>
        /// Returns the first index in targetActions whose entry equals aimAction, skipping null
        /// entries. Returns -1 when aimAction is null or not in the array. For [A, null, B] with
        /// aimAction B, the result is 2.
        /// </summary>
        public static int GetGotoAssign(IW_GimmickActionCluster[] targetActions, IW_GimmickActionCluster aimAction)
        {
            if (aimAction != null)
            {
                for (int ii = 0; ii < targetActions.Length; ii++)
                {
                    var action = targetActions[ii];
                    if (action == null)
                    {
                        continue;
                    }

                    if (aimAction == action)
                    {
                        return ii;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns false as soon as a comparison cannot be evaluated, leaving result false;
        /// otherwise returns true with the combined outcome in result. The loop stops early: under
        /// And at the first false comparison, under Or at the first true one, so later items are
        /// never checked. An empty array gives true for And and false for Or, the starting value of
        /// compResult.
        /// </summary>
        public static bool CheckFlag(out bool result, IW_ValueCheckFlagStore flag, IW_ValueCheckBase.AndOr andOr, IW_ValueCheckBase.CompareData[] compareDatas)
        {
            result = false;
            bool compResult = (IW_ValueCheckBase.AndOr.And == andOr);

            foreach (var compData in compareDatas)
            {
                bool compare = false;
                if (!CheckFlag(out compare, flag, compData))
                {
                    return false;
                }
                if (!compare)
                {
                    if (IW_ValueCheckBase.AndOr.Or == andOr)
                    {
                        continue;
                    }
                    else
                    {
                        compResult = false;
                        break;
                    }
                }

                if (IW_ValueCheckBase.AndOr.Or == andOr)
                {
                    compResult = true;
                    break;
                }
            }
            result = compResult;
            return true;
        }

        public static bool CheckFlag(out bool compare, IW_ValueCheckFlagStore flag, IW_ValueCheckBase.CompareData compareData)
        {
            compare = false;
            if ((null == compareData) || (null == flag))
            {
                Debug.LogError("IW_ActionControlElement_Flag_Flow compareData or flag");
                return false;
            }

            // Stays true unless a value was both read and compared. A failed lookup, or a check
            // target other than Int, Float or String, therefore makes the method return false. Of
            // the three lookups, only an Int failure logs an error.
            bool invalid = true;
            var checkTarget = compareData.checkTarget_;
            switch (checkTarget)
            {
                case IW_ValueCheckBase.CheckTarget.Int:
                    int castInt;
                    if (flag.GetInt(out castInt, compareData.checkFlagAssign_))
                    {
                        compare = flag.CheckCompare<int>(castInt, compareData);
                        invalid = false;
                    }
                    else
                    {
                        Debug.LogError("IW_ActionControlElement_Flag_Flow int assign " + compareData.checkFlagAssign_);
                    }
                    break;

                case IW_ValueCheckBase.CheckTarget.Float:
                    float castFloat;
                    if (flag.GetFloat(out castFloat, compareData.checkFlagAssign_))
                    {
                        compare = flag.CheckCompare<float>(castFloat, compareData);
                        invalid = false;
                    }
                    break;

                case IW_ValueCheckBase.CheckTarget.String:
                    string castString;
                    if (flag.GetString(out castString, compareData.checkFlagAssign_))
                    {
                        compare = flag.CheckCompare<string>(castString, compareData);
                        invalid = false;
                    }
                    break;
            }

            if (invalid)
            {
                return false;
            }

            return true;
        }
    }
}
