/*
 * Month calendar popup: it spawns one node per day of the shown month and positions each node by
 * weekday offset. Initialize stores the starting date and draws that month. MonthAgo and
 * MonthLater shift selectTime, destroy the existing nodes and redraw. Picking a day sends a
 * DateTime built from the shown year and month to OnSelectDay, then closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// カレンダーポップアップ
	/// </summary>
	public class CalendarPopup : PopupBase
    {
		/// <summary>
		/// Slot positions laid out in weekday order. Day d uses slot d + firstWeekday - 1, so a
		/// 31-day month starting on Saturday (6) reaches slot 36.
		/// </summary>
		[SerializeField] List<RectTransform> nodePosList = new List<RectTransform>();

		[SerializeField] Text yearUi;
		[SerializeField] Text monthUi;
		[SerializeField] GameObject nodeObj;
		[SerializeField] Transform nodeParent;

		/// <summary>
		/// The month being shown; moved by MonthAgo and MonthLater.
		/// </summary>
		DateTime selectTime;

		DayOfWeek startDate;
		/// <summary>
		/// The date passed to Initialize. Regenerate keeps highlighting it, so it is only marked
		/// when the shown month matches.
		/// </summary>
		int year;
		int month;
		int day;

		//外部に選択された日付を渡す処理
		public Action<DateTime> OnSelectDay;

		public void Initialize(DateTime time)
		{
			selectTime = time;
			year = selectTime.Year;
			month = selectTime.Month;
			day = selectTime.Day;

			yearUi.text = year.ToString();
			monthUi.text = month.ToString();

			startDate = SearchStartDate(year, month);

			StartCoroutine(InitializeNode(selectTime));
		}

		/// <summary>
		/// カレンダーを再生成
		/// </summary>
		void Regenerate()
		{
			yearUi.text = selectTime.Year.ToString();
			monthUi.text = selectTime.Month.ToString();

			startDate = SearchStartDate(selectTime.Year, selectTime.Month);

			// Uses the stored initial year/month/day, not selectTime, as the date to highlight.
			StartCoroutine(InitializeNode(new DateTime(year, month, day)));
		}

		/// <summary>
		/// ノードの初期化
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		IEnumerator InitializeNode(DateTime dateTime)
		{
			// Waits for the end of the frame before creating nodes.
			yield return new WaitForEndOfFrame();

			// Day count comes from the shown month, e.g. 29 for February 2024.
			var endDate = DateTime.DaysInMonth(selectTime.Year, selectTime.Month);

			for (int i = 1; i <= endDate; i++)
			{
				bool enabled = false;
				// A node is enabled only when year, month and day all match dateTime; every other
				// node is created disabled.
				if (dateTime.Year.Equals(selectTime.Year))
				{
					if (dateTime.Month.Equals(selectTime.Month))
					{
						if (dateTime.Day.Equals(i))
						{
							enabled = true;
						}
					}
				}

				var obj = Instantiate(nodeObj, Vector3.zero, Quaternion.identity);
				var node = obj.GetComponent<NodeCalendar>();
				// Example: a month whose 1st is a Wednesday (DayOfWeek 3) puts day 1 in slot 3,
				// after the Sunday–Tuesday slots.
				node.GetComponent<RectTransform>().position = nodePosList[i + (int)startDate - 1].position;
				node.SetInfo(i, OnSelect, enabled);
				node.transform.SetParent(nodeParent);
			}
		}

		/// <summary>
		/// 今月の開始日を計算する
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <returns></returns>
		DayOfWeek SearchStartDate(int year, int month)
		{
			var time = new DateTime(year, month, 1);
			return time.DayOfWeek;
		}

		/// <summary>
		/// 日付を選んだとき
		/// </summary>
		/// <param name="data"></param>
		public void OnSelect(string data)
		{
			if(OnSelectDay != null)
			{
				// data is the day number sent by the node and parsed as an int. The year and month
				// come from the shown month.
				OnSelectDay(new DateTime(selectTime.Year, selectTime.Month, int.Parse(data)));
			}

			Close();
		}

		public void MonthAgo()
		{
			selectTime = selectTime.AddMonths(-1);

			// Removes the current month's nodes before Regenerate adds the new ones.
			foreach (Transform tr in nodeParent)
			{
				Destroy(tr.gameObject);
			}

			Regenerate();
		}

		public void MonthLater()
		{
			selectTime = selectTime.AddMonths(1);

			foreach (Transform tr in nodeParent)
			{
				Destroy(tr.gameObject);
			}

			Regenerate();
		}

		public void Cancel()
		{
			Close();
		}
	}
}
