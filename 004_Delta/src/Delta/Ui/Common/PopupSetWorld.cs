/*
 * Shows an event area's details with up to four configurable buttons. Initialize fills the texts,
 * starts the thumbnail download and stores the button settings. EnterAction binds the four button
 * callbacks to Event1 through Event4. Each EventN plays the stored sound, runs the stored action
 * either after closing or with the popup still open, and just closes when no setting was given.
 * SetInfo converts the event's stored times to local time for the date line and hides the line
 * when the data is incomplete.
 */
using Delta.Core.Language;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Network.Container;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Network.Thumbnail;
using Delta.Sound;

namespace Delta.Ui.Common
{
    //ワールド設定画面
    public class PopupSetWorld : PopupBase
    {
        [SerializeField] protected UiColliderCallbacker eventButton1;       // イベントボタン１
        [SerializeField] protected UiColliderCallbacker eventButton2;       // イベントボタン２
        [SerializeField] protected UiColliderCallbacker eventButton3;       // イベントボタン３
        [SerializeField] protected UiColliderCallbacker eventButton4;       // 閉じるボタン
        [SerializeField] Text mTitle;                                       // タイトル
        [SerializeField] protected Text mEventName;                         // イベント名
        [SerializeField] protected Text mDate;                              // 日付
        [SerializeField] protected Text mAreaName;                          // エリア名
        [SerializeField] protected Text mJoin;                              // 参加可能数/定員
        [SerializeField] protected Text mTicket;                            // 再入場チケット
        [SerializeField] protected Image mThumbnailImage = default;
        /// <summary>
        /// Each entry is null when no setting was passed for that button; EventN then only closes
        /// the popup.
        /// </summary>
        private Param mButtonParam1;                                        // eventButton1の詳細
        private Param mButtonParam2;                                        // eventButton2の詳細
        private Param mButtonParam3;                                        // eventButton3の詳細
        private Param mButtonParam4;                                        // eventButton4の詳細

        // パラメータ
        public class Param
        {
            public string title;                                            // ボタンのタイトル
            public string se;                                               // 再生するSE名（未入力ならば、再生しない）
            public Action action;                                           // ボタン押下時の処理
            public bool isClose;                                            // 閉じるかどうか

            /// <summary>
            /// By default the popup closes before the action runs and no sound plays, because the
            /// sound name is empty.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se="")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        // 初期化処理
        public void Initialize(
            string title,
            EventTicketInfo eventTicketInfo,
            EventAreaInfo eventAreaInfo,
            string ticket,
            Param btn1 = null,
            Param btn2 = null,
            Param btn3 = null,
            Param btn4 = null)
        {
            // Applies localized strings to the localizeTexts array, matched by the enum's names.
            Singleton<LocalizeTextManager>.Instance.SetUITexts
                (transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPSETWORLD)));
            //タイトルを引数の値をもとに表示
            if (mTitle)
            {
                mTitle.text = title;
            }
            //イベント名を引数の値をもとに表示
            if (mEventName)
            {
                mEventName.text = eventTicketInfo.name;
            }
            // SetInfo also writes mAreaName and the object name from the event name, so the
            // area-name assignment below must come after this call.
            if (mDate)
            {
                //日付を引数の値をもとに表示
                SetInfo(eventTicketInfo, eventAreaInfo);
            }
            //エリアの名前を引数の値をもとに表示
            if (mAreaName)
            {
                mAreaName.text = eventAreaInfo.name;
            }
            //参加可能数と定員を引数の値をもとに表示
            if (mJoin)
            {
                // For example, joinRealNum 12 and joinMax 50 display as "12/50".
                mJoin.text = eventAreaInfo.joinRealNum.ToString() + "/" + eventAreaInfo.joinMax.ToString();
            }
            //再入場チケットを引数の値をもとに表示
            if (mTicket)
            {
                mTicket.text = ticket;
            }
            // サムネイルの取得を開始
            if (mThumbnailImage && eventAreaInfo.thumbnailBinaryCode != null)
            {
                // ThumbnailManagerのStartRequestを呼び出して、画像データをmThumbnailImageのTextureに貼り付けてもらう
                bool requested = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, eventAreaInfo.thumbnailBinaryCode, mThumbnailImage, "world", false);
                // When the request is refused, only a warning is logged and the image keeps its
                // current sprite.
                if (!requested)
                {
                    Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}", eventAreaInfo.thumbnailBinaryCode, requested);
                }
            }
            //UIのボタンにタイトルを設定
            //閉じるボタンの情報が引数で渡されていなかったら非表示
            if (btn1 != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }
            if (btn2 != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }
            if (btn3 != null && eventButton3)
            {
                eventButton3.SetText = btn3.title;
            }
            if(btn4 == null)
            {
                // Button 4 is the only one hidden when its setting is null. Its reference is used
                // without a check.
                eventButton4.gameObject.SetActive(false);
            }
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
            mButtonParam4 = btn4;
        }

        // 各情報文字列の設定処理
        public void SetInfo(EventTicketInfo eventTicketInfo, EventAreaInfo eventAreaInfo)
        {
            // Returns without touching mDate when mAreaName is missing or there is no ticket info.
            if (mAreaName == null || eventTicketInfo == null)
                return;

            string areaName = "";
            mAreaName.text = string.Format("{0}{1}", areaName, eventTicketInfo.name);
            gameObject.name = eventTicketInfo.name;

            string startDate = eventTicketInfo.startDate;
            string endDate = eventTicketInfo.endDate;
            
            bool flag = false;
            // An empty date is replaced by a fixed date so that parsing succeeds, and the flag is
            // raised so the date line can be hidden at the end.
            if (startDate == "")
            {
                startDate = "0001/01/02 0:00:00";
                flag = true;
            }
            if (endDate == "")
            {
                endDate = "9999/12/31 23:59:59";
                flag = true;
            }
            DateTime startTimeJP = DateTime.Parse(startDate);
            DateTime endTimeJP = DateTime.Parse(endDate);

            // Values 0, 1 and 2 set the text. Any other value leaves mDate unchanged, and a raised
            // flag still hides it.
            switch (eventTicketInfo.periodSetting)
            {
                //期間で設定
                case 0:
                    //内部データは日本時刻なので、現地時間日付に変換する
                    var startTime = new DateTimeOffset(startTimeJP, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                    // The stored time is read at Japan's base offset and then converted. For
                    // example, 20:00 at +9:00 shows as 12:00 on a machine at UTC+1. DST rules of
                    // the JP zone are not applied, because only BaseUtcOffset is used.
                    startTime = TimeZoneInfo.ConvertTime(startTime, TimeZoneInfo.Local);
                    var endTime = new DateTimeOffset(endTimeJP, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                    endTime = TimeZoneInfo.ConvertTime(endTime, TimeZoneInfo.Local);
                    // The same-day test uses the unconverted times, so a range can show only the
                    // end time even if conversion moves it onto another local day.
                    if (startTimeJP.Year == endTimeJP.Year && startTimeJP.Month == endTimeJP.Month && startTimeJP.Day == endTimeJP.Day)
                    {
                        mDate.text = string.Format("{0} - {1}",
                            startTime.ToString("yyyy/MM/dd(ddd) HH:mm"),
                            endTime.ToString("HH:mm"));
                    }
                    else
                    {
                        mDate.text = string.Format("{0} - {1}",
                            startTime.ToString("yyyy/MM/dd(ddd) HH:mm"),
                            endTime.ToString("yyyy/MM/dd(ddd) HH:mm"));
                    }
                    break;
                //開始日時～
                case 1:
                    //内部データは日本時刻なので、現地時間日付に変換する
                    var startTimeCase1 = new DateTimeOffset(startTimeJP, GameTimeManager.Instance.TimeZoneInfo_JP.BaseUtcOffset);
                    startTimeCase1 = TimeZoneInfo.ConvertTime(startTimeCase1, TimeZoneInfo.Local);
                    mDate.text = string.Format("{0} ～",
                        startTimeCase1.ToString("yyyy/MM/dd(ddd) HH:mm"));
                    // startDate was already replaced when empty, so this test holds here, and case
                    // 1 never hides the date line.
                    if (startDate != "")
                    {
                        flag = false;
                    }
                    mDate.text = string.Format("{0} ～",
                        startTimeCase1.ToString("yyyy/MM/dd(ddd) HH:mm"));
                    break;
                //無期限
                case 2:
                    // An open-ended period always shows the localized text, even with empty dates.
                    flag = false;
                    mDate.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeticket_2_1");
                    break;
            }
            //何らかのエラーで値がおかしくなっていたときの回避（おかしい状態がなくても問題ないようにする）
            if (flag) mDate.gameObject.SetActive(false);
        }

        // アクションボタン
        public void Event1()
        {
            // ボタン情報が渡されていたら、
            if (mButtonParam1 != null)
            {
                // SE再生
                if (!string.IsNullOrEmpty((mButtonParam1.se)))
                {
                    // Sound plays before closing, so it is heard even while the popup animates
                    // out.
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                }

                // ポップアップを閉じるなら、
                if (mButtonParam1.isClose)
                {
                    // 閉じる
                    Close(() =>
                    {
                        // 処理を行う
                        mButtonParam1.action?.Invoke();
                    });
                }
                else
                {
                    // 処理を行う
                    mButtonParam1.action?.Invoke();
                }
            }
            // ボタン情報が無ければ、
            else
            {
                // 閉じる（特に処理は要らない）
                Close();
            }
        }
        // アクションボタン
        public void Event2()
        {
            // ボタン情報が渡されていたら、
            if (mButtonParam2 != null)
            {
                // SE再生
                if (!string.IsNullOrEmpty((mButtonParam2.se)))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                }

                // ポップアップを閉じるなら、
                if (mButtonParam2.isClose)
                {
                    // 閉じる
                    Close(() =>
                    {
                        // 処理を行う
                        mButtonParam2.action?.Invoke();
                    });
                }
                else
                {
                    // 処理を行う
                    mButtonParam2.action?.Invoke();
                }
            }
            // ボタン情報が無ければ、
            else
            {
                // 閉じる（特に処理は要らない）
                Close();
            }
        }
        // アクションボタン
        public void Event3()
        {
            // ボタン情報が渡されていたら、
            if (mButtonParam3 != null)
            {
                // SE再生
                if (!string.IsNullOrEmpty((mButtonParam3.se)))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam3.se);
                }

                // ポップアップを閉じるなら、
                if (mButtonParam3.isClose)
                {
                    // 閉じる
                    Close(() =>
                    {
                        // 処理を行う
                        mButtonParam3.action?.Invoke();
                    }); 
                }
                else
                {
                    // 処理を行う
                    mButtonParam3.action?.Invoke();
                }
            }
            // ボタン情報が無ければ、
            else
            {
                // 閉じる（特に処理は要らない）
                Close();
            }
        }
        // アクションボタン
        public void Event4()
        {
            // ボタン情報が渡されていたら、
            if (mButtonParam4 != null)
            {
                // SE再生
                if (!string.IsNullOrEmpty((mButtonParam4.se)))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam4.se);
                }

                // ポップアップを閉じるなら、
                if (mButtonParam4.isClose)
                {
                    // 閉じる
                    Close(() =>
                    {
                        // 処理を行う
                        mButtonParam4.action?.Invoke();
                    });
                }
                else
                {
                    // 処理を行う
                    mButtonParam4.action?.Invoke();
                }
            }
            // ボタン情報が無ければ、
            else
            {
                // 閉じる（特に処理は要らない）
                Close();
            }
        }

        // 表示演出
        protected override IEnumerator EnterAction()
        {
            // Clearing first keeps exactly one handler per button when the popup enters more than
            // once.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;
            eventButton3.ClearCallback();
            eventButton3.Callback = Event3;
            eventButton4.ClearCallback();
            eventButton4.Callback = Event4;

            yield return base.EnterAction();
        }
        
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPSETWORLD))]
        private Text[] localizeTexts;
    }
}
