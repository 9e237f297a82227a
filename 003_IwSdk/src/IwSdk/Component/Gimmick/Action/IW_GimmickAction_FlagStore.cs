/*
 * Flag-store action that describes a write to a flag: the value kind, the target slot, int, float
 * and string values, an operation, and two extra flags. Its one piece of logic sizes the sync
 * data. When the receiver carries an IW_ValueCheckFlagStore, the size follows that store's byte
 * total. Otherwise it falls back to the fixed size for the FlagStore action type.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_FlagStore : IW_GimmickActionCluster
  {
    [SerializeField] private IW_ValueCheckBase.CheckTarget targetType_ = IW_ValueCheckBase.CheckTarget.Int;
    public IW_ValueCheckBase.CheckTarget TargetType
    {
      get { return targetType_; }
      set { this.targetType_ = value; }
    }
    /// <summary>
    /// No initializer, so the target slot starts at 0.
    /// </summary>
    [SerializeField] private int targetAssign_;
    public int TargetAssign
    {
      get { return targetAssign_; }
      set { this.targetAssign_ = value; }
    }

    [SerializeField] private int intValue_;
    public int IntValue
    {
      get { return intValue_; }
      set { this.intValue_ = value; }
    }

    [SerializeField] private float floatValue_;
    public float FloatValue
    {
      get { return floatValue_; }
      set { this.floatValue_ = value; }
    }

    [SerializeField] private string stringValue_ = "";
    public string StringValue
    {
      get { return stringValue_; }
      set { this.stringValue_ = value; }
    }

    /// <summary>
    /// Each second name is an alias with the same underlying value, so for example Switch equals
    /// LocalExec and both serialize as the same number. Reordering the first six members would
    /// change the numbers already stored in existing assets.
    /// </summary>
    public enum OperateType
    {
      Assign,
      Add,
      Sub,
      Or,
      Clr,
      LocalExec,
      // The same values under the names the app uses.
      Same = Assign, ProcessingRate = Add, DifferenceFrom = Sub, BitON = Or, BitOFF = Clr, Switch = LocalExec,
    }

    /// <summary>
    /// Only a getter is exposed, so the operation can be chosen only through serialization.
    /// </summary>
    [SerializeField] private OperateType operate_ = OperateType.Assign;
    public OperateType Operate
    {
      get { return operate_; }
    }

    //! オア演算フラグ
    [SerializeField] bool orFlag_ = false;
    public bool OrFlag
    {
      get { return this.orFlag_; }
    }
    //! クリア演算フラグ
    [SerializeField] bool clrFlag_ = false;
    public bool ClrFlag
    {
      get { return this.clrFlag_; }
    }
    /// <summary>
    /// receiver is optional; both a null receiver and one without the component get the type-based
    /// size.
    /// </summary>
    public override int GetSynchroDataSize( GameObject receiver = null )
    {
      
      IW_ValueCheckFlagStore flag;
      //! 指定するフラグが数値フラグの場合は、指定フラグのフラグサイズを送る。
      if (receiver != null && receiver.TryGetComponent<IW_ValueCheckFlagStore>(out flag) == true)
      {
        // One byte on top of the store's total; a store with TotalByte 8 gives 9.
        return (1 + flag.TotalByte);
      }
      return IW_GimmickActionCluster.GetSynchroDataSize(GetActionType());
    }
    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.FlagStore;
    }
    /// <summary>
    /// Adds no checks beyond those of the base class.
    /// </summary>
    public override void ErrorCheck(List<string> errorList)
    {
      base.ErrorCheck(errorList);
    }
  }
}
