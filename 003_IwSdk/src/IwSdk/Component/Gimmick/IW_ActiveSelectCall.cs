/*
 * Turns an index or a set of indexes into a one-off selection for SetActive actions and then runs
 * it. The gimmicks come from the GameObjects in targetActiveList_ plus the optional
 * targetActiveListAction_. For each SetActive action on them, the Set… methods write ActiveList
 * with 1 at chosen receiver indexes and -1 everywhere else. Interact, InteractList, AllHide and
 * InteractDropdown all follow the same order: write the list, call ExecuteAction on every gimmick
 * with its SetActive actions, then reset ActiveList to null through ClearActiveList.
 * CorrectGimmicks rebuilds the gimmick set on every call instead of caching it, so changes to the
 * serialized fields apply at the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// アクティブ専用、コール可能なギミック
    /// </summary>
    public class IW_ActiveSelectCall : MonoBehaviour
    {
        /// <summary>
        /// アクティブ変更対象
        /// </summary>
        [SerializeField]
        private List<GameObject> targetActiveList_ = new List<GameObject>();

        /// <summary>
        /// 発動する表示配列
        /// </summary>
        [SerializeField]
        private GameObject targetActiveListAction_ = null;

        /// <summary>
        /// 対象となるギミックを特定する
        /// </summary>
        /// <returns></returns>
        private IW_GimmickBase[] CorrectGimmicks()
        {
            List<IW_GimmickBase> results = new List<IW_GimmickBase>();
            foreach (GameObject obj in targetActiveList_)
            {
                // GetComponents returns every IW_GimmickBase on the object, so an object with
                // several gimmicks adds all of them; entries from this list are not checked for
                // duplicates.
                results.AddRange(obj.GetComponents<IW_GimmickBase>());
            }

            // The extra object is optional; when it is null, only the list supplies gimmicks.
            if (targetActiveListAction_ != null)
            {
                IW_GimmickBase[] gimmickActionList = targetActiveListAction_.GetComponents<IW_GimmickBase>();
                foreach (IW_GimmickBase obj in gimmickActionList)
                {
                    // Gimmicks already gathered from the list are skipped, so a
                    // targetActiveListAction_ that also appears in targetActiveList_ does not add
                    // its gimmicks a second time.
                    if (results.Contains(obj) == false)
                    {
                        results.Add(obj);
                    }
                }
            }

            return results.ToArray();
        }


        /// <summary>
        /// 表示する１つを選択する
        /// </summary>
        /// <param name="assign">選択時きに発動するギミックのindex</param>
        public void SetActiveAssign(int assign)
        {
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                // Only actions of type SetActive are touched; the foreach casts each returned
                // cluster to IW_GimmickAction_SetActive.
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                foreach (IW_GimmickAction_SetActive setActive in list)
                {
                    List<GameObject> receiver = setActive.GetReceiver();
                    // A null receiver list leaves that action's ActiveList as it was.
                    if (receiver != null)
                    {
                        List<int> result = new List<int>();
                        // There is one entry per receiver, in receiver order. Example: 3 receivers
                        // and assign 1 give [-1, 1, -1]; an assign that is negative or not below
                        // the receiver count matches no index, so every entry is -1.
                        for (int i = 0; i < receiver.Count; i++)
                        {
                            if (i == assign)
                            {
                                result.Add(1);
                            }
                            else
                            {
                                result.Add(-1);
                            }
                        }
                        // The new list replaces any earlier one on the action and stays there
                        // until ClearActiveList sets it back to null.
                        setActive.ActiveList = result;
                    }
                }
            }
        }

        /// <summary>
        /// すべて非表示する
        /// </summary>
        public void SetAllHide()
        {
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                foreach (IW_GimmickAction_SetActive setActive in list)
                {
                    List<GameObject> receiver = setActive.GetReceiver();
                    if (receiver != null)
                    {
                        List<int> result = new List<int>();
                        // This has the same shape as SetActiveAssign but with no selected index: 4
                        // receivers give [-1, -1, -1, -1], and an empty receiver list gives an
                        // empty list.
                        for (int i = 0; i < receiver.Count; i++)
                        {
                            result.Add(-1);
                        }
                        setActive.ActiveList = result;
                    }
                }
            }
        }


        /// <summary>
        /// 表示する対象を複数選択する
        /// </summary>
        /// <param name="doActiveList">発動するindexリスト</param>
        public void SetActiveAssignList(List<int> doActiveList)
        {
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                foreach (IW_GimmickAction_SetActive setActive in list)
                {
                    List<GameObject> receiver = setActive.GetReceiver();
                    if (receiver != null)
                    {
                        List<int> result = new List<int>();
                        for (int i = 0; i < receiver.Count; i++)
                        {
                            // Each receiver index is looked up in the caller's list, so order and
                            // duplicates in doActiveList make no difference, and indexes outside
                            // 0..Count-1 are ignored. Example: [0, 2] with 4 receivers gives [1,
                            // -1, 1, -1].
                            if (doActiveList.Contains(i))
                            {
                                result.Add(1);
                            }
                            else
                            {
                                result.Add(-1);
                            }
                        }
                        setActive.ActiveList = result;
                    }
                }
            }
        }


        /// <summary>
        /// 表示指定をクリアする
        /// </summary>
        public void ClearActiveList()
        {
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                foreach (IW_GimmickAction_SetActive setActive in list)
                {
                    // Null is written to every SetActive action found, including those whose
                    // receiver list is null, so no selection is left behind after a run.
                    setActive.ActiveList = null;
                }
            }
        }


        /// <summary>
        /// 表示する１つを選択する
        /// </summary>
        /// <param name="assign">選択時きに発動するギミックのindex</param>
        public void Interact(int assign)
        {
            // The selection must be written before ExecuteAction runs and cleared afterwards;
            // without the clear, the last selection would stay on the actions for any later
            // execution of them. Each of the three steps rebuilds the gimmick set through
            // CorrectGimmicks.
            SetActiveAssign(assign);
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                // Only the SetActive actions found on this gimmick are passed to ExecuteAction.
                gimmick.ExecuteAction(list.ToArray());
            }
            ClearActiveList();
        }


        /// <summary>
        /// 表示する対象を複数選択する
        /// </summary>
        /// <param name="actives">発動するindexリスト</param>
        public void InteractList(List<int> actives)
        {
            // This uses the same write, execute, clear order as Interact, with several indexes
            // marked 1.
            SetActiveAssignList(actives);
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                gimmick.ExecuteAction(list.ToArray());
            }
            ClearActiveList();
        }


        /// <summary>
        /// 全てを非表示にする
        /// </summary>
        public void AllHide()
        {
            // This uses the same order as Interact, with every entry -1.
            SetAllHide();
            IW_GimmickBase[] gimmics = CorrectGimmicks();
            foreach (IW_GimmickBase gimmick in gimmics)
            {
                List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                gimmick.ExecuteAction(list.ToArray());
            }
            ClearActiveList();
        }


        /// <summary>
        /// UI Supportのドロップダウンが変更したときに呼び出す
        /// </summary>
        /// <param name="dropdown">GetValueメソッドが実装されたMonoBehaviourを継承した物を渡す</param>
        /// <remarks>将来的にはUIComponentのPrefabに組み込んでいくため、rootにキャストではなくMonobehaviourにキャストする</remarks>
        public void InteractDropdown(GameObject dropdown)
        {
            int assign = 0;
            // assign starts at 0 and receives the dropdown value through ref; when the call
            // returns false, nothing is written, executed or cleared.
            if (IW_GimmickBase.CallUISupport_DropDownValue(dropdown, ref assign))
            {
                SetActiveAssign(assign);
                IW_GimmickBase[] gimmics = CorrectGimmicks();
                foreach (IW_GimmickBase gimmick in gimmics)
                {
                    List<IW_GimmickActionCluster> list = gimmick.FindAction(IW_GimmickActionType.SetActive);
                    gimmick.ExecuteAction(list.ToArray());
                }
                ClearActiveList();
            }
        }
    }
}
