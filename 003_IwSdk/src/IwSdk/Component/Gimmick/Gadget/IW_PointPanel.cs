/*
 * Decides whether a panel gimmick may be used by comparing an unlock level, read through a
 * serialized IW_SaveUnlock reference, with a set threshold. IsExternalFactorForbidden reports the
 * inverse of that check.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.SaveData;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
  public class IW_PointPanel : IW_GimmickBase
  {
    /// <summary>
    /// 参照シェルからアンロックレベルを参照するための情報.
    /// </summary>
    [SerializeField] private IW_SaveUnlock unlockReference_ = null;

    /// <summary>
    /// 参照シェルのアンロックレベルがこの値以上の場合にアンロック判定.
    /// </summary>
    /// 記入した値以上のアンロックレベルを保持している場合、<br />
    /// 参照しているアンロックレベルがアンロックされたアイテムになっている為、使用できる.
    [SerializeField] private int unlockLevel_ = -1;

    /// <summary>
    /// アンロック参照者.
    /// </summary>
    /// 参照しているシェルに保存してあるアイテムレベルを参照する事が出来る.
    public IW_SaveUnlock SaveUnlock { get { return unlockReference_; } }

    public Material OldMaterial { get; set; }
    public bool IsChangeUnlocked { get; set; }
    public Material UnlockedMaterial { get { return unlockedMaterial_; } }
    [SerializeField] private Material unlockedMaterial_ = null;

    public bool IsPassCheck()
    {
      if (unlockReference_ == null) return false;
      // ホストはどんな状態であれ、チェックを通過できる.
      // ※:ホストと判定しているのは、セーブデータ自体を参照できないから.
      if (ClientAuthority == IW_AuthorityType.Host) return true;
      // Host authority has already returned true before this read. Example: with unlockLevel_ at
      // 2, a level of 2 or 3 passes and 1 fails. With the default of -1, any level of 0 or more
      // passes, and a negative level always fails.
      int unlock = unlockReference_.GetUnlockLevel();
      if (unlock < 0) return false;
      return (unlock >= unlockLevel_);
    }

    public override bool IsExternalFactorForbidden()
    {
      // アイテムアンロック判定が可能である場合は、外部要因無し.
      return !IsPassCheck();
    }
  }
}
