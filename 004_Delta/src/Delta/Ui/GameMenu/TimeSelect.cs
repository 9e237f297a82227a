/*
 * Lets the user pick a time of day with two dropdowns and a date from a calendar popup, and keeps
 * the result in the public dateTime field with seconds set to 0. Initialize must run first: it
 * fills the hour and minute options, selects the current time and stores an optional CheckTime
 * validator. The dropdown handlers and the calendar's day callback each build a candidate from the
 * stored date and the dropdown values. They keep the candidate only when there is no validator or
 * it returns true, and a rejected dropdown change is undone by restoring the previous index.
 * OpenCalendar must come before SelectCalendarFunc, which hooks the popup's selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ドロップダウンを使用した時間選択
    /// </summary>
    public class TimeSelect : MonoBehaviour
    {
        [SerializeField]
        private Dropdown hour;
        [SerializeField]
        private Dropdown minute;
        private CalendarPopup calendar;
        public DateTime dateTime;


        private CheckTime checkFunc;
        /// <summary>
        /// These are the last accepted dropdown indexes, used to undo a change that the validator
        /// rejects.
        /// </summary>
        private int prevMinuteValue;
        private int prevHourValue;

        /// <summary>
        /// Returns true to accept a candidate date and time.
        /// </summary>
        public delegate bool CheckTime(DateTime time);

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="checkFunc">選択した日時の判定処理</param>
        /// <param name="minuteTimeStep">分の選択間隔</param>
        public void Initialize(CheckTime checkFunc = null, int minuteTimeStep = 1)
        {
            //--- 時間の初期化 ---
            for (var h = 0; h <= 23; ++h)
            {
                hour.options.Add(new Dropdown.OptionData(h.ToString()));
            }

            // For example, a step of 15 gives the options 0, 15, 30 and 45.
            for (var m = 0; m <= 59; m += minuteTimeStep)
            {
                minute.options.Add(new Dropdown.OptionData(m.ToString()));
            }

            var currentTime = DateTime.Now;
            // Options are matched by their text, so the index equals the hour.
            hour.value = hour.options.FindIndex(s=>s.text.Equals(currentTime.Hour.ToString()));
            if (minuteTimeStep != 1)
            {
                // Integer division picks the option at or below the current minute. For example,
                // 37 with a step of 15 gives index 2, which is the option 30, and dateTime below
                // is rounded down the same way.
                var m = currentTime.Minute / minuteTimeStep; 
                minute.value = m;
            }
            else
            {
                minute.value = minute.options.FindIndex(s => s.text.Equals(currentTime.Minute.ToString()));
            }
            //--- 値の初期化 ---
            dateTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day,
                  currentTime.Hour, int.Parse(minute.options[minute.value].text), 0);
            this.checkFunc = checkFunc;
            prevHourValue = hour.value;
            prevMinuteValue = minute.value;
        }
        /// <summary>
        /// カレンダーを開く
        /// </summary>
        public void OpenCalendar()
        {
            // Stacked, as the create popup's other pickers: a plain first open closed the popup this picker sits on.
            calendar = (CalendarPopup)Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/CalendarPopup", true);
            // Only the date part is passed. The chosen time stays in the dropdowns.
            calendar.Initialize(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day));
        }
        /// <summary>
        /// 日付の選択
        /// </summary>
        public void SelectCalendarFunc()
        {
            // Does nothing if OpenCalendar has not created the popup yet. The callback joins the
            // picked day with the current dropdown time, and a rejected date leaves dateTime
            // unchanged.
            if (calendar != null)
            {
                calendar.OnSelectDay = (selectedDate) =>
                {
                    var date = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day,
                                            GetHour(), GetMinute(), 0);
                    if (checkFunc != null)
                    {
                        if(checkFunc(date))dateTime = date;
                    }
                    else
                    {
                        dateTime = date;
                    }
                };
            }
        }

        public void OnValueChangeHour(int value)
        {
            // This check also stops re-entry: setting hour.value back to prevHourValue on
            // rejection can raise this handler again with the same index.
            if (value == prevHourValue)
                return;

            // The candidate keeps the stored date and minute and takes the hour from the option
            // text.
            var date = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                                          int.Parse(hour.options[value].text), GetMinute(), 0);
            if (checkFunc != null)
            {
                if (checkFunc(date))
                {
                    dateTime = date;
                    prevHourValue = value;
                }
                else
                {
                    hour.value = prevHourValue;
                }
            }
            else
            {
                dateTime = date;
                prevHourValue = value;
            }
        }


        public void OnValueChangeMinute(int value)
        {
            // Same re-entry guard as OnValueChangeHour, for the minute dropdown.
            if (value == prevMinuteValue)
                return;

            var date = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                                        GetHour(), int.Parse(minute.options[value].text), 0);
            if (checkFunc != null)
            {
                if (checkFunc(date))
                {
                    dateTime = date;
                    prevMinuteValue = value;
                }
                else
                {
                    minute.value = prevMinuteValue;
                }
            }
            else
            {
                dateTime = date;
                prevMinuteValue = value;
            }
        }

        /// <summary>
        /// 時刻(時)を取得
        /// </summary>
        /// <returns>時刻(時)</returns>
        public int GetHour()
        {
            // Parses the text of the selected option, so it relies on the option list built in
            // Initialize.
            return int.Parse(hour.options[hour.value].text);
        }

        /// <summary>
        /// 時刻(分)を取得
        /// </summary>
        /// <returns>時刻(分)</returns>
        public int GetMinute()
        {
            return int.Parse(minute.options[minute.value].text);
        }
    }
}
