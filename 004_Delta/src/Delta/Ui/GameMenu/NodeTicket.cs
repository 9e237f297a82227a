/*
 * Fills one cell of a reusable scrolling grid with an event ticket: a colored type label and name,
 * the held period, the entry button state and a thumbnail. UpdateData hands the cell its row and
 * calls SetInfo, which reads data.eventTicketInfo, reads the start and end strings as Japan time,
 * shows them in local time, and decides whether the entry button is shown, disabled or replaced by
 * an ended marker. The end instant stays in endDateUtc so Update can switch the cell to ended once
 * game time passes it. The thumbnail code is kept so the reference can be swapped or released
 * later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using UnityEngine.EventSystems;
using Delta.Webview;
using Delta.Network.Thumbnail;
using Delta.Core.GameTime;

namespace Delta.Ui.GameMenu
{
    public class NodeTicket : GridScrollCell<NodeTicketGridScrollData>
    {
        [SerializeField]
        private Image thumbnailImage;
        [SerializeField]
        private Text roomName;
        [SerializeField]
        private GameObject official;
        [SerializeField]
        private Text date;
        [SerializeField]
        private Text joinNum;
        [SerializeField]
        private GameObject passwordIcon;
        [SerializeField]
        private GameObject ticketIcon;
        [SerializeField]
        private Text details;
        [SerializeField]
        private Text join;
        [SerializeField]
        private GameObject ticketDisabled;
        [SerializeField]
        private GameObject buttonEntry;
        [SerializeField]
        private GameObject buttonDetail;
        [SerializeField]
        private GameObject advanceEntry;
        [SerializeField]
        private GameObject eventEnd;
        [SerializeField]
        private Text holdingPeriodText;
        /// <summary>
        /// Code of the thumbnail this cell holds a reference on in ThumbnailManager; empty until
        /// the first SetInfo, then compared with the new ticket's code so a reused cell keeps an
        /// unchanged thumbnail instead of releasing and requesting it again.
        /// </summary>
        private string thumbnailBinaryCode;

        /// <summary>
        /// End instant checked every frame by Update; the far-future default at +9 hours means a
        /// cell with no dates is never treated as ended. SetInfo replaces it for periodSetting 0
        /// and 1 and resets it to this same value for 2.
        /// </summary>
        DateTimeOffset endDateUtc = new DateTimeOffset(9999, 12, 30, 23, 59, 59, new TimeSpan(9, 0, 0));
        private bool isEventEnd = false;

        /// <summary>
        /// The three captions are localized before the null check, so they are set even when the
        /// cell has no ticket; everything after needs both roomName and data.eventTicketInfo.
        /// </summary>
        public void SetInfo()
        {
            join.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_3_1");
            details.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_3_2");
            holdingPeriodText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_4_1");
            if (roomName == null || data.eventTicketInfo == null)
            {
                return;
            }
            string labelString = "";
            // Official and other types keep this true; Organization and Exam clear it, so a
            // not-yet-started ticket of those two types keeps a clickable entry button instead of
            // a disabled one.
            bool actionAvailable = true;
            if (data.eventTicketType == EventTicketType.Official)
            {
                labelString = string.Format("<color=#46BFD4>[{0}]</color> ", Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_1_1"));  //公認[text_ui_custom_nodeticket_1_1]
            }
            else if (data.eventTicketType == EventTicketType.Organization)
            {
                labelString = string.Format("<color=#4ED66E>[{0}]</color> ", Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_1_2"));  //団体[text_ui_custom_nodeticket_1_2]
                actionAvailable = false;
            }
            else if (data.eventTicketType == EventTicketType.Exam)
            {
                labelString = string.Format("<color=red>[{0}]</color> ", Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_1_3"));  //試験[text_ui_custom_nodeticket_1_3]
                actionAvailable = false;
            }
            roomName.text = string.Format("{0}{1}", labelString, data.eventTicketInfo.name);
            gameObject.name = data.eventTicketInfo.name;
            if (official != null)
            {
                official.SetActive(data.eventTicketType == EventTicketType.Official);
            }
            string eventTicketStartDate_LocalT = data.eventTicketInfo.startDate;
            string eventTicketEndDate_LocalT = data.eventTicketInfo.endDate;
            // Set when a date string is empty, which hides the date line at the end; cases 1 and 2
            // clear it again.
            bool outPeriodText = false;
            isEventEnd = false;
            // An empty start or end is replaced with the earliest or latest date so both Parse
            // calls succeed; a non-empty string Parse can't read throws and ends SetInfo there.
            if (eventTicketStartDate_LocalT == "")
            {
                eventTicketStartDate_LocalT = "0001/01/01 0:00:00";
                outPeriodText = true;
            }
            if (eventTicketEndDate_LocalT == "")
            {
                eventTicketEndDate_LocalT = "9999/12/31 23:59:59";
                outPeriodText = true;
            }
            DateTime dateTime = DateTime.Parse(eventTicketStartDate_LocalT);
            DateTime dateTime2 = DateTime.Parse(eventTicketEndDate_LocalT);
            // Keeps the min fallback representable once the Japan offset is applied.
            if (dateTime < DateTime.MinValue.AddDays(1))
            {
                dateTime = DateTime.MinValue.AddDays(1);
            }
            switch (data.eventTicketInfo.periodSetting)
            {
                // Both strings are wall-clock times at the Japan base offset, converted to the
                // device zone. The same-day test uses the unconverted values: start 10:00 and end
                // 18:00 on one day prints the full start, then only "18:00".
                case 0:
                    {
                        //■期間設定あり
                        DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTime, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                        dateTimeOffset = TimeZoneInfo.ConvertTime(dateTimeOffset, TimeZoneInfo.Local);
                        endDateUtc = new DateTimeOffset(dateTime2, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                        endDateUtc = TimeZoneInfo.ConvertTime(endDateUtc, TimeZoneInfo.Local);
                        if (dateTime.Year != dateTime2.Year || dateTime.Month != dateTime2.Month || dateTime.Day != dateTime2.Day)
                        {
                            date.text = $"{dateTimeOffset.ToString("yyyy/MM/dd(ddd) HH:mm")} - {endDateUtc.ToString("yyyy/MM/dd(ddd) HH:mm")}";
                        }
                        else
                        {
                            date.text = $"{dateTimeOffset.ToString("yyyy/MM/dd(ddd) HH:mm")} - {endDateUtc.ToString("HH:mm")}";
                        }
                        break;
                    }
                // Only the start is printed, followed by a tilde; endDateUtc gets the ticket's end
                // only in the check below.
                case 1:
                    {
                        //■終了期限のみ
                        DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTime, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                        dateTimeOffset = TimeZoneInfo.ConvertTime(dateTimeOffset, TimeZoneInfo.Local);
                        date.text = $"{dateTimeOffset.ToString("yyyy/MM/dd(ddd) HH:mm")} ～";
                        if (eventTicketStartDate_LocalT != "")
                        {
                            outPeriodText = false;
                        }
                        date.text = $"{dateTimeOffset.ToString("yyyy/MM/dd(ddd) HH:mm")} ～";
                        break;
                    }
                // No period: the localized unspecified text is shown, the date line stays visible,
                // and endDateUtc goes back to the far-future default so neither this method nor
                // Update marks the ticket ended.
                case 2:
                    {
                        //■いつでも可能
                        eventTicketStartDate_LocalT = "0001/01/01 0:00:00";
                        eventTicketEndDate_LocalT = "9999/12/31 23:59:59";
                        outPeriodText = false;
                        endDateUtc = new DateTimeOffset(9999, 12, 30, 23, 59, 59, new TimeSpan(9, 0, 0));
                        date.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_2_1");   //指定なし
                        break;
                    }
            }
            date.gameObject.SetActive(!outPeriodText);
            advanceEntry.SetActive(false);
            // Whether the entry button accepts clicks; it is cleared only when an actionable
            // ticket has not reached its start.
            bool flag = true;
            if (data.eventTicketInfo.periodSetting != 2)
            {
                // Start and end are built at the Japan offset and compared as UTC against game
                // time, so the device time zone doesn't change the result.
                long gameUnixTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
                DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTime, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);

                endDateUtc = new DateTimeOffset(dateTime2, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                // Example: an end of 18:00 at +9 is 09:00 UTC, so game time one second past 09:00
                // UTC marks the ticket ended.
                if (gameUnixTime > GameTimeManager.GetUnixTimeByDataTime(endDateUtc.UtcDateTime))
                {
                    //終了済みイベント
                    ticketDisabled.SetActive(true);
                    buttonEntry.SetActive(false);
                    eventEnd.SetActive(true);
                    isEventEnd = true;
                }
                else
                {
                    //未終了イベント
                    ticketDisabled.SetActive(false);
                    buttonEntry.SetActive(true);
                    eventEnd.SetActive(false);
                    if (actionAvailable)
                    {
                        if (gameUnixTime < GameTimeManager.GetUnixTimeByDataTime(dateTimeOffset.UtcDateTime))
                        {
                            flag = false;
                        }
                    }
                    else
                    {
                        // Only Organization tickets get the advance-entry marker before their
                        // start; an Exam ticket before its start shows the normal, clickable entry
                        // button.
                        if (data.eventTicketType == EventTicketType.Organization && gameUnixTime < GameTimeManager.GetUnixTimeByDataTime(dateTimeOffset.UtcDateTime))
                        {
                            //団体公開前チケット
                            advanceEntry.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                //未終了イベント
                ticketDisabled.SetActive(false);
                buttonEntry.SetActive(true);
                eventEnd.SetActive(false);
            }
            buttonEntry.GetComponent<Button>().interactable = flag;
            bool flag2 = true;
            // One thumbnail reference per cell: a different code releases the old reference before
            // the new request, while the same code skips the request.
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
            {
                if (thumbnailBinaryCode != data.eventTicketInfo.thumbnailBinaryCode)
                {
                    ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                }
                else
                {
                    flag2 = false;
                }
            }
            if (flag2)
            {
                thumbnailImage.preserveAspect = true;
                thumbnailBinaryCode = data.eventTicketInfo.thumbnailBinaryCode;
                // A false return is only logged; the code is still stored, so a later change or
                // OnDestroy calls RemoveReference for it.
                bool flag3 = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.Event, thumbnailBinaryCode, thumbnailImage);
                if (!flag3)
                {
                    Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}", (object)thumbnailBinaryCode, (object)flag3);
                }
            }
        }

        /// <summary>
        /// Passes the cell index and row data to the delegate on the scroll data; nothing happens
        /// when none is set.
        /// </summary>
        public void OnSelectCellEntry()
        {
            if (mData.mSelectCellDlg != null)
            {
                mData.mSelectCellDlg(mIndex, mData);
            }
        }

        /// <summary>
        /// Opens the ticket preview URL with "/simple" appended in a full webview under the ticket
        /// content root of whichever ticket menu is active, trying the normal menu before the debug
        /// one; if neither is active nothing opens.
        /// </summary>
        public void OnSelectCellDetail()
        {
            if (mData.mSelectCellDlg != null) ;
            {
                MenuTicket obj = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Ticket) as MenuTicket;
                //モーダルレス
                if (obj.gameObject.activeSelf == false)
                {
                    obj = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.TicketDebug) as MenuTicket;
                    if (obj.gameObject.activeSelf == false)
                    {
                        obj = null;
                    }
                }

                if (obj != null)
                {
                    SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(data.eventTicketInfo.ticketPreviewURL + "/simple", null, null, obj.ticketContentInfo.root.transform, false);
                }
            }
        }

        /// <summary>
        /// base.UpdateData runs first and SetInfo then rebuilds the whole display, so every new
        /// index given to this cell redraws it.
        /// </summary>
        public override void UpdateData(int _index, NodeTicketGridScrollData _data)
        {
            base.UpdateData(_index, _data);
            SetInfo();
        }

        /// <summary>
        /// Once game time reaches endDateUtc the cell switches to the same ended state SetInfo
        /// uses, and isEventEnd stops further checks until the next SetInfo resets it.
        /// </summary>
        private void Update()
        {
            if (isEventEnd)
            {
                return;
            }

            DateTime dateTime = GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime());
            if (endDateUtc > dateTime)
            {
                return;
            }
            ticketDisabled.SetActive(true);
            buttonEntry.SetActive(false);
            eventEnd.SetActive(true);
            isEventEnd = true;
        }

        /// <summary>
        /// Releases the reference taken by StartRequest in SetInfo when the cell is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
            {
                ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
            }
        }
    }
}
