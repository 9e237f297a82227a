/*
 * Keeps a game clock in Unix seconds that is seeded from a time supplied from outside and then
 * advanced with Unity's Time.time, plus static helpers that convert between DateTime and Unix
 * seconds. SetRequestTimeByUnixTime stores the seed and the Time.time at which it arrived.
 * GetGameUnixTime adds the whole seconds that have passed since then, and GetNow formats that
 * value in the device's local time. Once Start runs, the object survives scene loads.
 */
using System;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Core.GameTime
{
    /// <summary>
    /// ゲーム時刻管理
    /// </summary>
    public class GameTimeManager : SingletonMonoBehaviour<GameTimeManager>
    {
        /// <summary>
        /// Unixエポック時間
        /// </summary>
        private static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        private TimeZoneInfo timeZoneInfo_JP;
        /// <summary>
        /// Built on first read and then cached; the fixed +9 hour offset and the empty
        /// adjustment-rule array mean it never shifts for daylight saving.
        /// </summary>
        public TimeZoneInfo TimeZoneInfo_JP
        {
            get
            {
                if (this.timeZoneInfo_JP == null)
                {
                    var adjustments = new System.Collections.Generic.List<TimeZoneInfo.AdjustmentRule>();
                    this.timeZoneInfo_JP = TimeZoneInfo.CreateCustomTimeZone(
                        "Tokyo Standard Time",
                        new TimeSpan(9, 0, 0),
                        "(UTC+09:00) 大阪、札幌、東京",
                        "東京 (標準時)",
                        "",
                        adjustments.ToArray(), false);
                }

                return this.timeZoneInfo_JP;
            }
        }

        void Start()
        {
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// 時刻からUnixタイムスタンプを取得
        /// </summary>
        public static long GetUnixTimeByDataTime(DateTime dateTime)
        {
            // The cast truncates toward zero, so a time 1.9 seconds past the epoch gives 1.
            return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// Unixタイムスタンプから時刻取得
        /// </summary>
        public static DateTime GetDateTimeByUnixTime(long unixTime)
        {
            // Converts to the device's local zone, not to TimeZoneInfo_JP.
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }


        //---------------------------------------------

        /// <summary>
        /// リクエストした時刻
        /// バックグラウンドだとgetDateが帰ってこないし、アプリ再開時に戻ってくるのがめんどくさいため
        /// リクエスト時の取得をUnityのTimeでなんとか進めていく
        /// </summary>
        long requestUTC;

        /// <summary>
        /// リクエストしてから進んだ時間
        /// </summary>
        float progressTime = 0f;

        /// <summary>
        /// リクエストした時刻(unix time)を設定する
        /// </summary>
        public void SetRequestTimeByUnixTime(long time)
        {
            requestUTC = time;
            progressTime = Time.time;
        }

        /// <summary>
        /// ゲーム用の時刻(unix time)を取得する
        /// </summary>
        public long GetGameUnixTime()
        {
            // Example: if it was seeded with 1000 when Time.time was 5.0, then at Time.time 8.7
            // this returns 1000 + 3 = 1003. Time.time follows Time.timeScale, so slowing or
            // pausing the game slows this clock too. Before any seed, both fields are zero and the
            // result is the seconds since startup.
            return requestUTC + (long)(Time.time - progressTime);
        }

        
        // 時刻を取得
        public string GetNow()
        {
            // HH is the 24-hour clock, so morning and afternoon print distinctly.
            return GetDateTimeByUnixTime(this.GetGameUnixTime()).ToString("yyyy年MM月dd日HH時mm分ss秒");
        }
    }
}
