using UnityEngine;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Condition;
using IwSdk.Component.Gimmick.Area;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// GimmickTriggerを持つだけのギミック
    /// </summary>
    public class IW_Trigger : IW_GimmickBase
    {
    }
}
