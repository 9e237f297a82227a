/*
 * Watches the room's end time every frame, shows a countdown near the end, and forces the player
 * out when it runs out. Update picks the earlier of the ticket end date and the current event area
 * end date. It reads that time as Japan time, converts it to local time and passes the remaining
 * span to CountDown. A background timer only sets a volatile flag, so EndTimeCheck, which
 * refetches a missing ticket end date, runs on the main thread from Update. CountDown sets
 * requestShow_, which Update clears at the start of each frame and uses at the end to hide the
 * attention text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;

using UnityEngine;
using UnityEngine.UI;

using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.FailureLog;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Popup;

public class RoomExitCountDown : MonoBehaviour
{
    /// <summary>有効期限のカウントダウンの表示開始時間</summary>
    [SerializeField, Tooltip("カウントダウン表示を開始(分)")]
    private int ACTIVE_COUNT_TIME = 10;
    /// <summary>有効期限のカウントダウンの表示開始時間</summary>
    [SerializeField, Tooltip("時秒単位でのカウントダウン表示を開始(分)")]
    private int ACTIVE_COUNT_SECOND_TIME = 3;

    /// <summary>有効期限のカウントダウンの表示用テキスト</summary>
    [SerializeField]
    Text countDownText;
    /// <summary>有効期限のカウントダウンの表示オブジェクト</summary>
    [SerializeField]
    CanvasGroup countDownUI;

    /// <summary>終演後処理を開始しているかどうか</summary>
    private bool isEndTimeCheck = false;
    /// <summary>カウントダウン表示を行うか否か</summary>
    private bool requestShow_ = false;

    /// <summary>
    /// Set when the area end date is the one being counted down; it chooses the exit message and is
    /// cleared after the exit popup opens.
    /// </summary>
    private bool isAreaEnd = false;

    /// <summary> 終演チェック間隔(10分ごとに終演チェシクを行う) </summary>
    private System.Timers.Timer timer = new System.Timers.Timer(10 * 60 * 1000);

    /// <summary>Set by the timer thread; Update runs the end check on the main thread.</summary>
    private volatile bool timerElapsed_ = false;

    /// <summary>
    /// 初回登録
    /// </summary>
    public void Initialize()
    {
        // Each call also adds another Elapsed handler to the same timer, but every handler only
        // sets the same flag.
        gameObject.SetActive(true);

        // Each call adds another handler to the same timer; each handler only sets the flag
        // that Update reads.
        timer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
        {
            timerElapsed_ = true;
        });
        // A System.Timers.Timer repeats by default, so the flag is raised every 10 minutes for as
        // long as the timer runs.
        timer.Start();
    }

    /// <summary>
    /// 定期処理
    /// </summary>
    private void Update()
    {
        // Starts each frame as hidden; only CountDown can set it, and the check at the end of
        // Update hides the text when it stays false.
        requestShow_ = false;

        // Elapsed fires on a pool thread, so the flag is consumed here and EndTimeCheck runs on
        // the main thread.
        if (timerElapsed_)
        {
            timerElapsed_ = false;
            EndTimeCheck();
        }

        //ロールバック済みか
        if (!RoomInfoManager.Instance.IsEnteredRoom)
        {
            // Returning here also skips the hide at the end of Update, so the attention text keeps
            // whatever state it had.
            return;
        }

        string endDateString = "";

        //日付情報を取得する
        if (UserInfoManager.Instance.eventTicketInfo != null
           && !String.IsNullOrEmpty(UserInfoManager.Instance.eventTicketInfo.endDate))
        {
            endDateString = UserInfoManager.Instance.eventTicketInfo.endDate;
        }

        if (!String.IsNullOrWhiteSpace(RoomInfoManager.Instance._nowEventAreaInfo?.endDate))
        {
            if (!String.IsNullOrWhiteSpace(endDateString))
            {
                var areaEndTime = DateTime.Parse(RoomInfoManager.Instance._nowEventAreaInfo?.endDate);
                var endTime = DateTime.Parse(endDateString);

                // The earlier of the two dates wins. For example, a ticket ending at 18:00 and an
                // area ending at 17:30 counts down to 17:30 and marks isAreaEnd.
                if(areaEndTime < endTime)
                {
                    endDateString = RoomInfoManager.Instance._nowEventAreaInfo?.endDate;
                    isAreaEnd = true;
                }
            }
            else
            {
                endDateString = RoomInfoManager.Instance._nowEventAreaInfo?.endDate;
                isAreaEnd = true;
            }
        }

        if (!String.IsNullOrWhiteSpace(endDateString))
        {
            //esのタイムスタンプから終わる時間を計算して残り時間(DateTimeOffset)を取得
            DateTime dateTime = DateTime.ParseExact(endDateString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The stored string carries no offset, so the Japan base offset is attached and the
            // value is converted to the device's local zone. For example, 20:00 at +9 becomes
            // 12:00 on a device at +1.
            DateTimeOffset usaTime = new DateTimeOffset(dateTime, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
            DateTimeOffset japanTIme = TimeZoneInfo.ConvertTime(usaTime, TimeZoneInfo.Local);

            //現在の日本時間を取得
            DateTime nowTime = GameTimeManager.GetDateTimeByUnixTime(GameTimeManager.Instance.GetGameUnixTime());

            // The countdown is considered only once the current date has reached the end's
            // calendar date.
            if (nowTime.Date >= japanTIme.Date)
            {
                //現在の日本時間と入場期限の差を計算
                CountDown(japanTIme - nowTime);
            }

            //時刻のみで、分まで一致しているか
            if (((japanTIme - nowTime).Minutes == ACTIVE_COUNT_TIME && (japanTIme - nowTime).Seconds == 0)
                || ((japanTIme - nowTime).Minutes == ACTIVE_COUNT_SECOND_TIME && (japanTIme - nowTime).Seconds == 0))
            {
                //開始チェックの場合は、終演後処理を開始する
                if (!isEndTimeCheck)
                {
                    // isEndTimeCheck latches, so EndTimeCheck runs once when a threshold second
                    // begins, not on every frame of that second. Minutes and Seconds are
                    // components, so a span of 1h10m00s also matches the 10 minute threshold.
                    EndTimeCheck();
                }
                isEndTimeCheck = true;
            }
            else
            {
                // Any non-matching frame clears the latch, so the next exact threshold triggers
                // again.
                isEndTimeCheck = false;
            }
        }

        //カウントダウン表示を行っていなければ、非表示にする
        if (!requestShow_)
        {
            // Hides the countdown on frames with no end date, outside the final day, or when
            // CountDown declined to show it.
            AttentionManager.Instance.SetActive(AttentionManager.TextId.CountDown, false);
        }
    }

    /// <summary>
    /// 終演後処理
    /// </summary>
    private void EndTimeCheck()
    {
        //フリー入場が、日付が既に無い場合は、取得を開始する
        if (UserInfoManager.Instance.eventTicketInfo != null
            && UserInfoManager.Instance.eventTicketInfo.periodSetting == 0)
        {
            //終演日の取得を開始
            var req = EventPublishDateContainer.GetRequestData(UserInfoManager.Instance.eventTicketInfo.eventId);
            // Only tickets with periodSetting 0 refetch the date. The cached endDate is then
            // picked up by the next Update, and no error callback is passed.
            WebRequestManager.Instance.StartRequest(EventPublishDateContainer.URL, WebRequestManager.ReceiveType.Json, req, () =>
            {
                var res = EventPublishDateContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if (res.__bas.result == "OK")
                {
                    //終演日をキャッシュ
                    UserInfoManager.Instance.eventTicketInfo.endDate = res.__dat.endDate;
                }
            });
        }

        //エリア演出の終了日をデバッグで確認
        if (!String.IsNullOrWhiteSpace(RoomInfoManager.Instance._nowEventAreaInfo?.endDate))
        {
            // The area end date is only logged here; it is not refetched.
            Debug.Log("area end date : " + RoomInfoManager.Instance._nowEventAreaInfo.endDate);
        }
    }

    /// <summary>
    /// カウントダウン
    /// </summary>
    /// <param name="time"></param>
    private void CountDown(TimeSpan time)
    {
        // A span of an hour or more, judged by the Hours component, shows nothing, and
        // requestShow_ stays false.
        if (time.Hours > 0) return;

        // This default text is set but stays hidden unless one of the thresholds below sets
        // requestShow_.
        var text = ApplicationLanguage.Instance.Localiz.GetUIText(LocalizeTextLabel.TEXT_UI_CUSTOM_ROOMEXITCOUNTDOWN._2_1);

        // With the defaults of 10 and 3, a span of 7m30s shows text _2_2 with 7.
        if (time.Minutes <= ACTIVE_COUNT_TIME)
        {
            text = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText(LocalizeTextLabel.TEXT_UI_CUSTOM_ROOMEXITCOUNTDOWN._2_2), time.Minutes);
            
            requestShow_ = true;
        }

        // Under 3 minutes, or exactly 3m00s, the text switches to minutes and seconds. For
        // example, 2m15s shows _2_3 with 2 and 15.
        if (time.Minutes < ACTIVE_COUNT_SECOND_TIME
            || time.Minutes <= ACTIVE_COUNT_SECOND_TIME && time.Seconds == 0)
        {
            text = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText(LocalizeTextLabel.TEXT_UI_CUSTOM_ROOMEXITCOUNTDOWN._2_3), time.Minutes, time.Seconds);
            requestShow_ = true;
        }

        AttentionManager.Instance.SetText(AttentionManager.TextId.CountDown, text, -1);

        //photomodeなら非表示
        if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
        {
            // Photo mode only hides the text; the timeout handling below still runs.
            requestShow_ = false;
        }

        //0秒以下
        if ((time.Minutes) > 0 || (time.Seconds) > 0)
        {
            // Once the end has passed, the components go negative. A negative span passes the
            // Hours check above and falls through here, so an overdue end also forces the exit.
            return;
        }


        requestShow_ = false;

        //背景を黒くする
        if (ClickBlocker.HasInstance)
        {
            ClickBlocker.Instance.Open(ClickBlocker.LayerId.Back, Color.black);
        }

        // The voice service is logged out before the popup, while the background is already black.
        MMVVServiceManager.Instance.Logout();

        var area_text = "";

        //予想外の状態だった場合は、ルーム退室のメッセージを表示
        if (isAreaEnd)
        {
            // An area end gets the area exit message; the other two branches both use the room
            // exit message.
            area_text = ApplicationLanguage.Instance.Localiz.GetUIText(LocalizeTextLabel.TEXT_UI_CUSTOM_AREA_EXIT_COUNTDOWN._1);
        }
        else if(time.Minutes == 0 && time.Seconds == 0)
        {
            area_text = ApplicationLanguage.Instance.Localiz.GetUIText(LocalizeTextLabel.TEXT_UI_CUSTOM_ROOMEXITCOUNTDOWN._1);
        }
        else
        {
            area_text = ApplicationLanguage.Instance.Localiz.GetUIText(LocalizeTextLabel.TEXT_UI_CUSTOM_ROOMEXITCOUNTDOWN._1);
        }

        // This key blocks movement until the popup's OK handler removes the same key after all
        // popups close.
        MoveController.Instance.EnableControlStacker.Add("RoomExitPopupCreate");

        PopupCommonOk popupOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
        popupOk.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText(LocalizeTextLabel.TEXT_SYSTEM_COMMON.CONFIRM), area_text, null, () =>
        {
            if (ClickBlocker.HasInstance)
            {
                ClickBlocker.Instance.Close(ClickBlocker.LayerId.Back);
            }

            //フォト画面なら強制的に戻す
            if (CameraModeManager.CurrentCameraMode == CameraMode.Photo
                && MainMenu.Instance != null
                && DeviceTypeManager.Instance.device >= DeviceTypeManager.Device.Smartphone
                && !DeviceTypeManager.Instance.ui3D)
            {
                // On smartphone-class devices without the 3D UI, photo mode hides the top and
                // bottom UIs, so they are restored before leaving.
                MainMenu.Instance.ShowBottomUIs();
                MainMenu.Instance.ShowTopUIs();
            }

            PopupManager.Instance.CloseAllPopup(() =>
            {
                MoveController.Instance.EnableControlStacker.Remove("RoomExitPopupCreate");
                MainScene.Instance.BackToTicketMenu();
            });
        }, true);

        // Clearing both end dates leaves the next Update with no date to count down, so the exit
        // cannot trigger twice.
        UserInfoManager.Instance.eventTicketInfo = null;

        //配置されているエリア演出から終演日情報を消す
        if(RoomInfoManager.Instance._nowEventAreaInfo != null)
        {
            RoomInfoManager.Instance._nowEventAreaInfo.endDate = "";
        }

        isAreaEnd = false;
    }
}
