/*
 * Maps times onto sections defined by child ScheduleElement objects, each with a start timing_, a
 * mark_ label and a GameObject holding its own trigger cluster. CheckTimeInSection turns a time
 * into a section index and an offset within that section. It uses absolute element timings when
 * designation_ is set and a loop of maxTime_ otherwise. SetRegistTime runs each new time through
 * that mapping and fires registered callbacks whose offsets were crossed. Elements must be in
 * ascending timing order, which SortElement provides.
 */
using IwSdk.Common.Constant;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// ギミックの起点　スケジュールシーケンス
    /// </summary>
    public class IW_GimmickTrigger_OnSchedule : IW_GimmickTriggerCluster
    {
        public delegate void ExecDelegate();
        /// <summary>
        /// Pairs an offset within a section with a delegate that SetRegistTime calls once that
        /// offset is passed.
        /// </summary>
        public class CallBackDelegate
        {
            public ExecDelegate exec_;
            /// <summary>
            /// -1 fails the preTime &lt;= timing_ test, so such an entry can fire only from the
            /// section-change branch of SetRegistTime.
            /// </summary>
            public float timing_ = -1f;

            public CallBackDelegate() { }
            public CallBackDelegate(float tim, ExecDelegate delg)
            {
                timing_ = tim;
                exec_ = delg;
            }
        }

        [SerializeField] string title_ = "";
        /// <summary>
        /// Loop length for non-designation mode; 0 or less makes CheckTimeInSection and
        /// GetCurrentFreq return -1.
        /// </summary>
        [SerializeField] long maxTime_;
        [SerializeField] bool execFirstFrame_;
        [SerializeField] bool execPreviousFrame_;

        [SerializeField] bool designation_; //指定時間ごと（デフォが時間経過で設定）に実行する
        [SerializeField] long epochTime_; //起源
        [SerializeField] bool useBuiltinClock_;
        public long EpochTime { get { return epochTime_; } }
        double registTime_ = 0;
        public double RegistTime { get { return registTime_; } }
        public double CurrentSectionTime { get { return currentSectionTime_; } }
        public int CurrentSection { get { return currentSection_; } }
        /// <summary>
        /// The first call fires nothing, since the previous offset is still -1.
        /// </summary>
        public void SetRegistTime(double now)
        {
            // The old offset is the lower bound of the crossed range, so it is read before it is
            // overwritten.
            var preTime = currentSectionTime_;
            currentSectionTime_ = CheckTimeInSection(now, out var sec);
            currentSection_ = sec;
            registTime_ = now;
            foreach (var cbdelg in callBackList_)
            {
                // Same section, moving forward: timings in [preTime, current) fire, so going from
                // 2 to 5 fires 3 but not 5. If the offset went down, a new section began and every
                // timing below the new offset fires, so going from 8 to 1 fires 0.5.
                if (0 <= preTime && preTime <= cbdelg.timing_ && cbdelg.timing_ < currentSectionTime_)
                {
                    cbdelg?.exec_();
                }
                else if (0 <= preTime && preTime > currentSectionTime_) //超えた場合はセクション終了とみなす
                {
                    if (cbdelg.timing_ < currentSectionTime_)
                    {
                        cbdelg?.exec_();
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the loop phase in GetCurrentFreq: basis 10, time 55 and maxTime_ 60 give 5.
        /// </summary>
        float basisTime_ = 0;
        public float BasisTime { get { return basisTime_; } set { basisTime_ = value; } }
        float skipTime_ = float.NaN;
        public float SkipTime { get { return skipTime_; } set { skipTime_ = value; } }
        float lastSkipTime_ = 0;
        public float LastSkipTime { get { return lastSkipTime_; } set { lastSkipTime_ = value; } }
        int execSection_ = -1;
        public int ExecSection { get { return execSection_; } set { execSection_ = value; } }
        bool useSkip_ = false;
        public bool UseSkip { get { return useSkip_; } set { useSkip_ = value; } }
        bool isReady_ = false;
        public bool IsReady { get { return isReady_; } set { isReady_ = value; } }
        /// <summary>
        /// -1 before the first SetRegistTime and whenever CheckTimeInSection finds no section;
        /// callbacks fire only when the previous value is at least 0.
        /// </summary>
        double currentSectionTime_ = -1f;
        int currentSection_ = -1;

        List<CallBackDelegate> callBackList_ = new List<CallBackDelegate>();


        public long GetMaxTime()
        {
            return maxTime_;
        }
        public void SetMaxTime(long tm)
        {
            maxTime_ = tm;
        }
        /// <summary>
        /// timing is compared with the section offsets CheckTimeInSection returns, not with
        /// absolute times.
        /// </summary>
        public void AddCallBack(float timing, ExecDelegate delg)
        {
            callBackList_.Add(new CallBackDelegate(timing, delg));
        }

        public string GetTitle() { return title_; }

        public bool UseBuiltinClock { get { return useBuiltinClock_; } }
        public bool IsUseFirstFrame()
        {
            return execFirstFrame_;
        }
        public bool IsUsePreviousFrame()
        {
            return execPreviousFrame_;
        }

        public void SetUseFirstFrame(bool isFirst)
        {
            execFirstFrame_ = isFirst;
        }
        public bool IsDesignation()
        {
            return designation_;
        }
        [SerializeField] public List<GameObject> elements_ = new List<GameObject>();

        protected override void OnReset()
        {
            base.OnReset();

            // Walks backwards because DestroyImmediate detaches the child at once, which would
            // shift the indices of a forward loop.
            for (int i = transform.childCount - 1; 0 <= i; i--)
            {
                Transform child = transform.GetChild(i);
                if (child.gameObject.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out _))
                {
                    DestroyImmediate(child.gameObject);
                }
            }
            elements_.Clear();
        }

        /// <summary>
        /// Returns a detached element with timing_ -1 whose child carries a new
        /// IW_GimmickTriggerCluster of type None, also set as gimmickTrigger_. It is neither
        /// parented nor added to elements_ here.
        /// </summary>
        public GameObject MakeNewElement()
        {
            GameObject newSchedule = new GameObject("IW_GimmickTriggerCluster");
            newSchedule.AddComponent<IW_GimmickTriggerCluster>().trigger_ = IwSdk.Common.Constant.IW_GimmickTriggerType.None;
            GameObject newElement = new GameObject("IW_GimmickTrigger_ScheduleElement");
            IW_GimmickTrigger_ScheduleElement elem = newElement.AddComponent<IW_GimmickTrigger_ScheduleElement>();
            elem.gimmickTrigger_ = newSchedule;
            elem.timing_ = -1;
            newSchedule.transform.parent = newElement.transform;

            return newElement;
        }

        public void AddNewScheduleElement(GameObject newElem)
        {
            elements_.Add(newElem);
        }

        /// <summary>
        /// Returns -1 for an out-of-range index, a null slot or a missing ScheduleElement, the same
        /// value as an unset timing_.
        /// </summary>
        public long CheckStartElementTime(int number)
        {
            if (number < 0 || elements_.Count <= number)
            {
                return -1;
            }
            if (elements_[number] != null && elements_[number].TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var component))
            {
                return component.timing_;
            }

            return -1;
        }

        public void SortElement()
        {
            // List.Sort is not stable, so equal timings may swap; objects lacking a
            // ScheduleElement compare equal to all others.
            elements_.Sort((a, b) =>
            {
                return DiffElement(a, b);
            });
        }

        /// <summary>
        /// 大小比較
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        int DiffElement(GameObject a, GameObject b)
        {
            if (a.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var ae) &&
                b.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var be))
            {
                return (int)(ae.timing_ - be.timing_);
            }

            return 0;
        }

        public double CheckTimeInSection(double regist, out int section)
        {
            if (IsDesignation()) //矢印
            {
                // Designation mode: timings are absolute section starts, so an empty list or a
                // time before the first start has no section.
                if (elements_.Count == 0 || !elements_[0].TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var first) || first.timing_ > regist)
                {
                    section = -1;
                    return -1;
                }
                long preTime = first.timing_;
                // Timings 10, 20, 30 with regist 25 stop the loop at 30, giving section 1 and
                // offset 5; elements without a ScheduleElement are skipped.
                for (int i = 1; i < elements_.Count; i++)
                {
                    if (elements_[i].TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var wcurren))
                    {
                        if (regist < wcurren.timing_)
                        {
                            section = i - 1;
                            return regist - preTime;
                        }
                        else
                        {
                            preTime = wcurren.timing_;
                        }
                    }
                }
                // The last section has no end: regist 35 gives section 2 and offset 5.
                if (elements_[elements_.Count - 1].TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var last))
                {
                    section = elements_.Count - 1;
                    return regist - last.timing_;
                }
                section = -1;
                return -1;
            }

            // Loop mode needs regist in [0, maxTime_). Section 0 starts at 0 whatever the first
            // timing_, and each section ends at the next element's timing_ or at maxTime_. With
            // maxTime_ 60 and timings 0, 20, 40, regist 45 gives section 2 and offset 5.
            if (0 <= regist && regist < (float)GetMaxTime())
            {
                long preTime = 0;
                for (int i = 0; i < elements_.Count; i++)
                {
                    int nowIndex = i + 1;
                    long nowTime = 0;
                    if (nowIndex == elements_.Count)
                    {
                        nowTime = GetMaxTime();
                    }
                    else
                    {
                        nowTime = elements_[nowIndex].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                    }
                    if ((float)preTime <= regist && regist < (float)nowTime)
                    {
                        section = i;
                        return regist - preTime;
                    }
                    preTime = nowTime;
                }
            }
            section = -1;
            return -1;
        }

        /// <summary>
        /// Null or component-less elements are skipped, so indices of the result need not match
        /// section numbers.
        /// </summary>
        public string[] GetElementTitles()
        {
            List<string> ret_strs = new List<string>();
            foreach (GameObject go in elements_)
            {
                if (go != null && go.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var elementComponent))
                {
                    ret_strs.Add(elementComponent.mark_);
                }
            }
            return ret_strs.ToArray();
        }

        public double GetCurrentFreq(double currentTime)
        {
            // Designation mode does no wrapping: currentTime comes back unchanged from the first
            // element's timing_ on, and -1 before it.
            if (IsDesignation())
            {
                if (elements_.Count == 0)
                {
                    return -1;
                }
                var element = elements_[0];

                if (!element.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var ele))
                {
                    return -1;
                }
                else if (currentTime - ele.timing_ < 0)
                {
                    return -1;
                }
                else
                {
                    return currentTime;
                }
            }
            double one = maxTime_;
            double baseTime = basisTime_;
            if (one <= 0)
            {
                return -1;
            }
            // A nonzero epoch shifts the axis, and earlier times give -1.
            if (epochTime_ != 0)
            {
                if (currentTime < epochTime_) return -1;

                currentTime -= epochTime_;
            }

            double value = baseTime + currentTime;
            // Manual modulo: maxTime_ 60, epoch 1000, basis 0 and currentTime 1130 give value 130,
            // divint 2 and a result of 10.
            int divint = (int)(value / one);
            return (float)(value - (divint * one));
        }

        public List<GameObject> GetAllActionObject()
        {
            List<GameObject> rets = new List<GameObject>();

            foreach (var ele in elements_)
            {
                if(ele != null && 
                    ele.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var schedule) &&
                    schedule.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var trigger)
                    )
                {
                    rets.AddRange(trigger.GetActionList());
                }
            }

            return rets;
        }

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------
        public static long GetNowUnixTime()
        {
            // DateTime.Now carries the local offset, so the result counts seconds from the Unix
            // epoch in UTC.
            var now = new DateTimeOffset(DateTime.Now);
            return now.ToUnixTimeSeconds();
        }

        public static DateTime ConvertDateTime(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }
        /// <summary>
        /// 与えられたunixtimeをもとにして、指定したループでいつ起動したかを取得する
        /// </summary>
        /// <param name="oneLoop">1ループの時間 ex)1000ms = 1s</param>
        /// <param name="epoch">基準のunixtime 時間軸の起点にも使用する</param>
        /// <param name="modulo">１サイクルのうち何秒か？</param>
        /// <returns>実行のソケットとなったunixtime</returns>
        public static long GetLoopStartTime(long oneLoop, long epoch, out long modulo)
        {
            // A loop of 0 or less returns 0 for both outputs instead of dividing by zero.
            if(oneLoop <= 0)
            {
                modulo = 0;
                return 0;
            }
            long nowUnixTime = GetNowUnixTime();
            if (epoch != 0)
            {
                nowUnixTime -= epoch;
            }
            // With loop 60, epoch 1000 and now 1130, the relative time is 130, the modulo 10, and
            // the return 120, which stays relative to the epoch when one is given.
            var soketRest = nowUnixTime % oneLoop;
            modulo = soketRest;
            return nowUnixTime - soketRest;
        }
        public static bool ConvertUnixTime(string date, int diffHour, int diffMin,int diffSec , out long result)
        {
            result = 0;
            bool ret = false;
            try
            {
                // Parses with the current culture; a parse error, or an offset that DateTimeOffset
                // rejects such as one with seconds, returns false with result 0.
                var dt = DateTime.Parse(date);
                // The parsed wall-clock time is read at the given offset: diffHour 9 gives 32400
                // seconds less than diffHour 0.
                var dto = new DateTimeOffset(dt.Ticks, new TimeSpan(diffHour,diffMin,diffSec));
                result = dto.ToUnixTimeSeconds();
                ret = true;
            }
            catch
            {

            }

            return ret;
        }

        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------
    }

    /// <summary>
    /// スケジュール　要素
    /// </summary>
    [Serializable]
    public class IW_GimmickTrigger_ScheduleElement : MonoBehaviour
    {
        [SerializeField] public GameObject gimmickTrigger_;
        /// <summary>
        /// Absolute section start in designation mode; in loop mode it ends the previous section.
        /// </summary>
        [SerializeField] public long timing_ = -1;
        [SerializeField] public string mark_ = "";
    }
}
