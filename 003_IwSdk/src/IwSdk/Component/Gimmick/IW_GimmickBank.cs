/*
 * Holds a serialized array of gimmicks and runs the one chosen by index, taken either from a plain
 * integer or from a dropdown's value. GetGimmick does the bounds check, and both entry points call
 * Interact on whatever gimmick it returns.
 */
using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Bank考え方ギミック
    /// トリガーは外部から受付。条件考慮なし
    /// イメージとしてコールボタンの様な仕組み
    /// </summary>
    public class IW_GimmickBank : MonoBehaviour
    {

        /// <summary>
        /// 自分が持っているGimmickオブジェクトのリスト
        /// </summary>
        [SerializeField]
        private IW_GimmickBase[] gimmicks;

        /// <summary>
        /// 実行対象を取り出す
        /// </summary>
        public IW_GimmickBase GetGimmick(int assign)
        {
            // An unassigned array, or an index outside 0..Length-1, yields null; an array slot
            // left empty also yields null, and callers then do nothing.
            if (gimmicks == null) { return null; }
            if (0 <= assign && assign < gimmicks.Length)
            {
                return gimmicks[assign];
            }
            return null;
        }

        /// <summary>
        /// 実行する
        /// 実行対象を指定して実行する
        /// </summary>
        public void Interact(int assign)
        {
            IW_GimmickBase gimmick = GetGimmick(assign);
            if (gimmick != null)
            {
                gimmick.Interact();
            }
        }


        /// <summary>
        /// 実行する
        /// 実行対象を指定して実行する
        /// </summary>
        /// <param name="dropdown">GetValueメソッドが実装されたMonoBehaviourを継承した物を渡す</param>
        /// <remarks>将来的にはUIComponentのPrefabに組み込んでいくため、rootにキャストではなくMonobehaviourにキャストする</remarks>
        public void InteractDropdown(GameObject dropdown)
        {
            int assign = 0;
            // assign receives the dropdown value only when this returns true; otherwise no gimmick
            // runs.
            if (IW_GimmickBase.CallUISupport_DropDownValue(dropdown, ref assign))
            {
                IW_GimmickBase gimmick = GetGimmick(assign);
                if (gimmick != null)
                {
                    gimmick.Interact();
                }
            }
        }
    }
}
