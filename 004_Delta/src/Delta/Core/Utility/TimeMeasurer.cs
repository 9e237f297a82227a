/*
 * Wall-clock stopwatch based on DateTime.Now. Reset records the start point, GetElapsedTimeSec
 * measures seconds since then, and HasPassed compares that against a threshold. The force flag
 * makes the next HasPassed call report true once, regardless of elapsed time.
 */
using System;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 時間測定クラス.
    /// </summary>
    public class TimeMeasurer
    {
        // 前回時刻(年.月.日.時.分.秒.ms)
        private DateTime prevDateTime_;

        // 次回時刻の強制終了フラグ
        private bool force_;
        public bool force
        {
            get
            {
                return force_;
            }
            set
            {
                force_ = value;
            }
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="force">強制終了フラグ.</param>
        public TimeMeasurer(bool force = false)
        {
            // 時刻リセット
            Reset();
            // 強制終了フラグセット
            this.force = force;
        }

        /// <summary>
        /// 経過時刻取得.
        /// </summary>
        /// <returns></returns>
        public float GetElapsedTimeSec()
        {
            // Uses local DateTime.Now, so a system clock or daylight-saving change shifts the
            // result and can even make it negative.
            return (float)((DateTime.Now - prevDateTime_).TotalMilliseconds / 1000.0);
        }

        /// <summary>
        /// 指定された経過時間が経過したかどうか.
        /// forceがtrueのときは、毎回経過したかどうかを返し、forceをfalseにする.
        /// </summary>
        /// <param name="timeSec">秒.</param>
        /// <returns>timeSec以上経過した場合true.</returns>
        public bool HasPassed(float timeSec)
        {
            // The flag is consumed: one call returns true, and the start time is not reset.
            if (force)
            {
                force = false;
                return true;
            }
            // The comparison is strict and never resets the start point. After Reset, HasPassed(2)
            // returns true on every call once just over 2.0 s has elapsed, until Reset is called
            // again.
            if (GetElapsedTimeSec() > timeSec)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 時刻リセット.
        /// </summary>
        public void Reset()
        {
            prevDateTime_ = DateTime.Now;
        }
    }
}
