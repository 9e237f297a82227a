/*
 * Accumulates frame time and, once it passes the interval, calls CallOnTimer on the IW_GimmickBase
 * found by FindGimmickBaseAttached. It can fire once or repeatedly, and can draw each interval at
 * random between its base value and intervalRange. Awake subscribes HolderUpdate to an
 * IW_HolderSynchronize on that object. Update also calls it when there is no holder or the holder
 * has NoNeedTryHold set. SetDurationTimeCount seeds the count from a synced start time.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　
    /// 主権者（プレイヤー内で興味距離の高い人）が各自で実行する点に注意
    /// Awake()で一度GimmickBaseを探すため、Start以前にアタッチする事
    /// （注入や生成時はいちいち実行しないのでスキップする。その場合、Start以前に実行の必要がある）
    /// </summary>
    public class IW_GimmickTrigger_OnTimer : IW_GimmickTriggerCluster
    {
        public const float MINIMUM = 0.01f;
        public const float MAXIMUM = 3600f;
        [SerializeField]
        private float interval = MINIMUM;
        /// <summary>
        /// Base value from which random intervals are drawn; Awake and the Interval setter copy
        /// interval into it, while the random re-roll writes only interval.
        /// </summary>
        private float intervalMin_ = MINIMUM;
        /// <summary>
        /// タイマーの間隔 最小値は IW_GimmickTrigger_OnTimer.MINIMUM 最大値はIW_GimmickTrigger_OnTimer.MAXIMUM
        /// 現状optionより秒単位で指定してください
        /// </summary>
        [SerializeField]
        private float intervalRange = MINIMUM;
        ///<summary>
        /// intervalからintervalrangeの範囲でランダムに定めた時間の経過でタイマーが発火する。
        /// </summary>
        [SerializeField]
        private bool useIntervalRange;
        ///<summary>
        /// intervalRangeスケジュール設定を起動するたびに判定させる場合に有効にしてください
        /// </summary>
        [SerializeField]
        private bool useIntervalRangeEvery;
        [SerializeField]
        private bool repeat;
        /// <summary>
        /// Count of firings; a non-repeating timer fires only while it is 0.
        /// </summary>
        private int repeatCounter_;

        private double counter_;
        public double Counter { get { return counter_; } }
        private double execTime_;
        private IW_HolderSynchronize holder;
        private bool isHolderUpdateSet_;
        /// <summary>
        /// -1 until SetDurationTimeCount stores a sync time, which IsEnableSyncTimer detects.
        /// </summary>
        private double syncTimer = -1;
        public double SyncTimer
        {
            get { return syncTimer; }
            set { syncTimer = value; }
        }
        public bool IsEnableSyncTimer
        {
            get { return 0 <= syncTimer; }
        }
        public double ExecTime { get => execTime_; set => execTime_ = value; }
        public float Interval { get => interval; set { interval = value; intervalMin_ = value; } }
        public bool Repeat { get => repeat; set => repeat = value; }
        public float IntervalRange { get => intervalRange; set => intervalRange = value; }
        public bool UseIntervalRange { get => useIntervalRange; set => useIntervalRange = value; }
        public bool UseIntervalRangeEvery { get => useIntervalRangeEvery; set => useIntervalRangeEvery = value; }
        private IW_GimmickTrigger_OnTimer() : base() { NeedExtraReceiver = true; }
        protected override void OnReset()
        {
            base.OnReset();

            MakeActionCluster(IW_GimmickActionType.OnTimer, true);
        }

        private void Awake()
        {
            // Captures the serialized interval before any random re-roll changes it.
            intervalMin_ = interval;
            SetHoldrUpdate();
            OnTimerReset();
        }

        private void Update()
        {
            // Without a holder, or when the holder sets NoNeedTryHold, the timer is ticked here;
            // otherwise only the holder's OnHolderUpdate event drives it.
            if (holder == null || (holder != null && holder.NoNeedTryHold))
            {
                HolderUpdate(holder);
            }
        }

        private void OnEnable()
        {
            OnTimerReset();
        }

        private void OnDisable()
        {
            OnTimerReset();
        }

        private void OnTimerReset()
        {
            counter_ = 0d;
            execTime_ = 0;
            // A repeating timer keeps its firing count across enable and disable; a one-shot timer
            // is re-armed.
            if (!repeat)
            {
                repeatCounter_ = 0;
            }
        }
        public void SetDurationTimeCount(double syncTime, double nowTime)
        {
            double diff = nowTime - syncTime;
            if (diff < 0d)
            {
                diff = 0d;
            }
            counter_ = diff;
            // Splits elapsed time into whole intervals and a remainder: interval 5, syncTime 100
            // and nowTime 112 give repeatCounter_ 2 and counter_ 2. A nonzero count stops a
            // non-repeating timer from firing again.
            repeatCounter_ = counter_ == 0d ? 0 : (int)(diff / interval);
            if (0 < repeatCounter_)
            {
                counter_ = diff - (interval * repeatCounter_);
            }
            SyncTimer = syncTime;
        }

        /// <summary>
        /// 配布対象なら毎フレーム更新
        /// 対象でないなら毎フレームオブジェクトを探さない
        /// </summary>
        public void SetHoldrUpdate()
        {
            // The search runs until it first succeeds; if no holder is found, a later call
            // searches again.
            if (!isHolderUpdateSet_)
            {
                GameObject holderobj = FindGimmickBaseAttached(transform);
                if (holderobj != null)
                {
                    holder = holderobj.GetComponent<IW_HolderSynchronize>();
                    if (holder)
                    {
                        // Local-cast gimmicks set NoNeedTryHold, which makes Update tick the
                        // timer.
                        if (holderobj.TryGetComponent<IW_GimmickBase>(out var gb) && gb.CastType == IW_CastType.Local)
                        {
                            holder.NoNeedTryHold = true;
                        }
                        holder.OnHolderUpdate += HolderUpdate;
                        holder.OnHolderChanged += SetHolderId;
                        isHolderUpdateSet_ = true;
                    }
                }
            }
        }
        private void OnDestroy()
        {
            if (holder)
            {
                holder.OnHolderChanged -= SetHolderId;
                holder.OnHolderUpdate -= HolderUpdate;
            }
        }

        private void SetHolderId(IW_GimmickSynchronize sync)
        {
            // Only the client that is now holder reports this timer to the parent gimmick base,
            // which is searched for including inactive objects.
            if (IW_GimmickSynchronize.IsHolder(holder))
            {
                IW_GimmickBase gimm = base.GetComponentInParent<IW_GimmickBase>(true);
                if (gimm != null)
                {
                    gimm.CallonTimerHolderSetTimer(this);
                }
            }
        }
        private void HolderUpdate(IW_HolderSynchronize sync)
        {
            // No counting happens while GetServerTime returns 0.
            if (IW_GimmickBase.GetServerTime() == 0)
            {
                return;
            }
            //実績のある場合は新規が入っても更新しない
            if (execTime_ != 0 && !repeat)
            {
                // A one-shot timer stops once ExecTime is nonzero; this class itself only ever
                // sets it to 0.
                return;
            }

            //現在値が０ スケジュール設定有効 という条件を満たすので、インターバルはいわばトリガー発火のスケジュールする
            if (useIntervalRangeEvery && counter_ == 0 && intervalMin_ < intervalRange)
            {
                // Re-rolled only while counter_ is 0, so once per cycle: at the start and after
                // each repeat reset.
                interval = UnityEngine.Random.Range(intervalMin_, intervalRange);
            }
            //経過時間
            counter_ += Time.deltaTime;

            // Fires on the frame where counter_ first exceeds Interval: interval 1 with frames of
            // 0.3 fires on the fourth frame at 1.2, and the repeat reset to 0 drops the 0.2
            // overshoot.
            if (repeatCounter_ == 0 || repeat)
            {
                if (counter_ > Interval)
                {
                    //実行アクションの登録
                    GameObject holderobj = FindGimmickBaseAttached(transform);
                    if (holderobj != null)
                    {
                        holderobj.GetComponent<IW_GimmickBase>().CallOnTimer(this);
                    }
                    //終了
                    repeatCounter_++;
                    if (repeat)
                    {
                        counter_ = 0;
                    }
                }
            }
        }
    }
}
