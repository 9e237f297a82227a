/*
 * Server-inquiry action that describes an API call: its name, a list of key/value parameters, and
 * a list mapping response fields to numbered flags. It also holds two timing values with matching
 * counters. The counters are plain auto-properties that Unity does not serialize, so they start at
 * 0 and hold only run-time state. As in the flag-store action, the sync size follows an
 * IW_ValueCheckFlagStore on the receiver when one is present.
 */
using System.Collections.Generic;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.WebAPI;
using UnityEngine;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;

namespace IwSdk.Component.Gimmick.Action
{
  public class IW_GimmickAction_InquiryServer : IW_GimmickActionCluster
  {
    /// <summary>
    /// INTEGER and STRING share their values with Int and String, so either name serializes as the
    /// same number.
    /// </summary>
    public enum FieldValueType
    {
      Int,
      String,
      INTEGER = Int, STRING = String,
    }

    //! APIパラメータのデータフィールドのクラス
    [System.Serializable]
    public class FieldData
    {
      //! フィールド入力方法
      [SerializeField]
      public FieldValueType valueType_ = FieldValueType.Int;

      //! キー名
      [SerializeField]
      public string keyName_ = "";

      //! caseがIntだった時に有効になるプロパティ
      [SerializeField]
      public int valueInt_ = 0;

      //! caseがStringだった時に有効になるプロパティ
      [SerializeField]
      public string valueString_ = "";
    }

    //! レスポンスのデータフィールドのクラス。
    [System.Serializable]
    public class QueryData
    {
      //! 数値フラグ番目
      [SerializeField]
      public int assign_ = 0;

      //! クエリのフィールド
      [SerializeField]
      public string queryParameterName_ = "";

      //! 格納するフラグ箇所
      [SerializeField]
      public string flagName_ = "";
    }

    //! APIの名前
    [SerializeField] private string apiName_= "";
    //! APIパラメータ
    [SerializeField] private List<FieldData> apiParameter_ = new List<FieldData>();
    //! レスポンスのデータ群
    [SerializeField] private List<QueryData> queryData_ = new List<QueryData>();
    //! 照会間隔
    [SerializeField] private float requestInterval_ = 5f;
    //! 最低待機時間
    [SerializeField] private float minimumResponseInterval_ = 0f;
    public string APIName
    {
      get { return apiName_; }
      set { this.apiName_ = value; }
    }
    /// <summary>
    /// The setter replaces the list object itself, so code still holding the old list does not see
    /// later additions.
    /// </summary>
    public List<FieldData> ParameterField
    {
      get { return apiParameter_; }
      set { this.apiParameter_ = value; }
    }
    public List<QueryData> QueryDataField
    {
      get { return queryData_; }
      set { this.queryData_ = value; }
    }
    /// <summary>
    /// Defaults to 5, while MinimumInterval defaults to 0.
    /// </summary>
    public float RequestInterval
    {
      get { return requestInterval_; }
      set { this.requestInterval_ = value; }
    }
    /// <summary>
    /// Has no serialized backing field, so its value is lost when the object is reloaded and always
    /// starts at 0; the same holds for MinimumIntervalCounter.
    /// </summary>
    public float RequestIntervalCounter
    { get; set; }
    public float MinimumInterval
    {
      get { return minimumResponseInterval_; }
      set { this.minimumResponseInterval_ = value; }
    }
    public float MinimumIntervalCounter
    { get; set; }

    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.InquiryServer;
    }
    /// <summary>
    /// Same rule as the flag-store action: 1 byte plus the receiver store's TotalByte, otherwise
    /// the fixed size for InquiryServer.
    /// </summary>
    public override int GetSynchroDataSize(GameObject receiver = null)
    {

      IW_ValueCheckFlagStore flag;
      //! 指定するフラグが数値フラグの場合は、指定フラグのフラグサイズを送る。
      if (receiver != null && receiver.TryGetComponent<IW_ValueCheckFlagStore>(out flag) == true)
      {
        return (1 + flag.TotalByte);
      }
      return IW_GimmickActionCluster.GetSynchroDataSize(GetActionType());
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
