/*
 * Holds what a present box gimmick needs: a RoomPresent action that receives the present's ids and
 * an ObjectDestroy action. OnReset creates these actions, placing RoomPresent under an OnInteract
 * trigger and ObjectDestroy under a None trigger; SetGimmick fills any still missing from child
 * components. An optional Animator and state name drive the opening animation, which PlayOpenAnim
 * starts and IsOpenEnd polls.
 */
using UnityEngine;

using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Gimmick.Gadget
{
  /// <summary>
  /// Boxからプレゼントを取った際の処理方法を集めた機能クラス.
  /// 
  /// 箱を取った際に箱を削除する為のギミックアクションの取得や、<br />
  /// 箱が持っているギミックアクションの中から箱の識別IDを元にプレゼント登録がされたギミックを発見して、エディタ上の繋がりを解消している.<br />
  /// ギミックアクションをプログラム上で設定するのではなく、エディタ上のみで繋がりを解消できるようになっている.
  /// </summary>
  public class IW_Present : IW_GimmickBase
  {
    /// <summary>
    /// プレゼントの生成方法を指定するユーザー定義値.
    /// </summary>
    public enum eCreateType
    {
      World,    // ワールド配置.
      Create,   // 生成配置.
    }

    [SerializeField] private IW_GimmickAction_RoomPresent actRoomPresent_ = null;
    [SerializeField] private IW_GimmickAction_ObjectDestroy actObjectDestroy_ = null;
    [SerializeField] private uint gmkPresentId_ = 0;
    [SerializeField] private Animator gmkOpenAnimator_ = null;

    [SerializeField] private string gmkOpenPlay_ = "";
    /// <summary>
    /// Not serialized, so it starts as World on each load and is changed at runtime only through
    /// PresentCreateType.
    /// </summary>
    private eCreateType gmkCreateType_ = eCreateType.World;

    /// <summary>
    /// プレゼントの生成方法の同期.
    /// </summary>
    /// <remarks>
    /// <b>プレゼント生成時はEditor上で設定、プレゼント発見時はWorld上で設定され、</b><br />
    /// <b>プレゼントの取得時に参照する.</b>
    /// </remarks>
    public eCreateType PresentCreateType { get { return gmkCreateType_; } set { gmkCreateType_ = value; } }

    /// <summary>
    /// 宝箱を削除する際に必要なアクション機能の同期.
    /// </summary>
    public IW_GimmickAction_ObjectDestroy ActObjectDestroy { get { return actObjectDestroy_; } }

    /// <summary>
    /// サーバーにプレゼントを参照する為に必要なアクション機能の同期.
    /// </summary>
    public IW_GimmickAction_RoomPresent ActRoomPresent { get { return actRoomPresent_; } set { actRoomPresent_ = value; } }

    /// <summary>
    /// プレゼントが登録してあるギミックIDの同期.
    /// </summary>
    public uint PresentGimmickId { get { return gmkPresentId_; } set { gmkPresentId_ = value; } }

    /// <summary>
    /// 宝箱を開けるアニメーション.
    /// </summary>
    public Animator OpenAnimator { get { return gmkOpenAnimator_; } }

    /// <remarks>
    /// 宝箱に用意してある <paramref name="OpenAnimator" /> が再生されたかの判定.
    /// </remarks>
    /// <returns>
    /// <list type="bullet">
    /// <item><description>宝箱の<paramref name="OpenAnimator" />が再生されているかの判定.</description></item>
    /// <item><description>宝箱オブジェクトに<paramref name="OpenAnimator" />が登録されていない場合はtrue.</description></item>
    /// </list>
    /// </returns>
    public bool IsOpenEnd()
    {
      // A box with no animator counts as finished. normalizedTime on layer 0 counts completed
      // plays in its whole part; for example, 0.6 is mid-play, and 1.0 or more means the state has
      // reached its end at least once.
      if (OpenAnimator == null) return true;
      // ステートの標準時間を0～1で返すので、再生完了している時間は1.0fとなる.
      return (1.0f <= gmkOpenAnimator_.GetCurrentAnimatorStateInfo(0).normalizedTime);
    }

    protected override void OnReset()
    {
      base.OnReset();
      MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
      MakeTriggerCluster(IW_GimmickTriggerType.None, true);

      // Index 0 and index 1 are taken as the OnInteract and None clusters in creation order. The
      // as casts below leave a field null if the cluster made is not of the expected class.
      IW_GimmickTriggerCluster tri = GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>();
      IW_GimmickTriggerCluster tri_deferred = GetTriggerList()[1].GetComponent<IW_GimmickTriggerCluster>();

      actRoomPresent_ = (object)tri.MakeActionCluster(IW_GimmickActionType.RoomPresent, true)
        as IW_GimmickAction_RoomPresent;
      actObjectDestroy_ = (object)tri_deferred.MakeActionCluster(IW_GimmickActionType.DestroyObject, true)
        as IW_GimmickAction_ObjectDestroy;
    }

    /// <remarks>
    /// アニメーターと実行アニメーション名が登録されている場合のみ動作する.
    /// </remarks>
    public void PlayOpenAnim()
    {
      // Plays the named state on layer 0 from normalized time 0, so a second call restarts the
      // animation.
      if (gmkOpenAnimator_ != null && string.IsNullOrEmpty(gmkOpenPlay_) == false)
        gmkOpenAnimator_.Play(gmkOpenPlay_, 0, 0);
    }

    /// <remarks>
    /// 起動時には、箱上に登録されているアクション機能が登録されている場合、現在方法ではデータ取得が出来ない為、<br />
    /// ギミックで箱とプレゼントの設定をする際には、本メソッドを使用する必要がある.<br />
    /// <b>本関数はプレゼント登録以外で使用しない事</b>
    /// </remarks>
    public void SetGimmick(long gmkId, long boxId, string userId)
    {
      // アクション機能やアニメーターが登録されていない場合は検索.
      if (actRoomPresent_ == null)
        actRoomPresent_ = this.transform.GetComponentInChildren<IW_GimmickAction_RoomPresent>();
      // Only null references are filled. GetComponentInChildren checks this object and then its
      // children, returning the first match or null.
      if (actObjectDestroy_ == null)
        actObjectDestroy_ = this.transform.GetComponentInChildren<IW_GimmickAction_ObjectDestroy>();

      // アクション機能が登録されている場合はプレゼントの設定.
      if (actRoomPresent_ != null)
        actRoomPresent_.SetGimmick(gmkId, boxId, userId);

      // アニメーターが登録されていない場合は検索.
      if (gmkOpenAnimator_ == null)
      {
        // The state name is cleared even when no Animator is found. After that, PlayOpenAnim does
        // nothing until a name is set again, because it needs a non-empty name.
        gmkOpenAnimator_ = this.transform.GetComponentInChildren<Animator>();
        // アニメーター再検索実行時は対象アニメーションも削除しておく.
        // ※:宝箱の形状が変われば、再生アニメーションが違うので、設定記入状態を維持することは出来ない.
        gmkOpenPlay_ = "";
      }
    }
  }
}
