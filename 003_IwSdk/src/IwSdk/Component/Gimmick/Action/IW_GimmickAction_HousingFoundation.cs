/*
 * Housing-foundation action carrying a list of instance IDs, a temporary gimmick ID and a server
 * time, all as public fields; only AddReduceTarget adds logic.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.WebAPI;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
  //! サーバー情報
  public class IW_GimmickAction_HousingFoundation : IW_GimmickActionCluster
  {
    //! インスタンスID
    [SerializeField] public List<ulong> deletedArray = new List<ulong>();

    //! 仮のID
    [SerializeField] public ulong gmkTemporaryId_;

    //! 配置判定時、サーバーで判定した時間
    [SerializeField] public double jsonServerTime_;

    //! プレビュー用のデータを追加します。
    public void AddReduceTarget( ulong reduceTarget )
    {
      // Contains is a linear scan, so adding n targets costs O(n²) in total. The check keeps IDs
      // unique only when they are added through this method, because the list is public and can be
      // edited directly.
      if (deletedArray.Contains(reduceTarget) == false)
      {
        deletedArray.Add(reduceTarget);
      }
    }
    //==========================================================================
    // API
    public override IW_GimmickActionType GetActionType()
    {
      return IW_GimmickActionType.HousingFoundation;
    }
    protected override void OnReset()
    {
      base.OnReset();
    }
  }
}
