/*
 * Shows a read-only summary of room settings before the room is created and passes the player's
 * choice to the caller's callbacks. Initialize copies each setting into its label. It shows the
 * fixed text なし for a missing password, wish, guest list or category list, and lists guests and
 * categories one name per line. It also builds a short ticket summary from the ticket flags and
 * numbers. Decision and Cancel both close the popup and invoke the stored callback, but Decision
 * closes first and Cancel calls back first.
 */
namespace Delta.Ui.GameMenu
{
    using Core.Language;
    using Core.Utility;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Delta.Network.Container;

    /*
     * @brief 部屋作成待合室の確認画面
     */
    public class RoomCreateCheckDetail : RoomCreatePopupBase
    {
        [SerializeField]
        private Text roomName;

        [SerializeField]
        private Text profile;

        [SerializeField]
        private Text joinMaxNum;

        [SerializeField]
        private Text worldName;

        [SerializeField]
        private Text publicStartTime;

        [SerializeField]
        private Text password;

        [SerializeField]
        private Text publicGrade;

        [SerializeField]
        private Text guest;

        [SerializeField]
        private Text category;

        [SerializeField]
        private Image thumbnail;

        [SerializeField]
        private Text wish;

        [SerializeField]
        private Text ticketSetting;

        /// <summary>
        /// Stored by Initialize; it may be null, and Decision then only closes the popup.
        /// </summary>
        private Action onOkFunc;

        /// <summary>
        /// Stored by Initialize; it may be null, and Cancel then only closes the popup.
        /// </summary>
        private Action onCancelFunc;

        /*
         * @brief 初期化
         * @param roomName 部屋名
         * @param profile 説明
         * @param joinMaxNum 定員
         * @param worldName ワールド名
         * @param password パスワード
         * @param guestList 招待客リスト
         * @param onOk OKボタンを押した際の処理
         * @param onCancel キャンセルボタンを押した際の処理
         */
        public void Initialize(
            string roomName,
            string profile,
            int joinMaxNum,
            string worldName,
            DateTime publicStartTime,
            string password,
            Dropdown publicGrade,
            List<CharacterData> guestList,
            List<CategoryInfo> categoryList,
            Image thumbnail,
            string wish,
            bool useTicket,
            bool useTicketLottery,
            DateTime ticketLotteryResultTime,
            int ticketNum,
            int ticketPrice,
            Action onOk = null,
            Action onCancel = null
        )
        {
            this.roomName.text = roomName;
            this.profile.text = profile;
            this.joinMaxNum.text = joinMaxNum.ToString();
            this.worldName.text = worldName;
            // The format puts the Japanese year, month, day, hour and minute markers literally
            // between the numbers, in 24-hour time.
            this.publicStartTime.text = publicStartTime.ToString("yyyy年MM月dd日HH時mm分");
            // Only the exact string "-1" is shown as なし; any other value, including an empty
            // string, is displayed as given.
            this.password.text = password.Equals("-1") ? "なし" : password;
            // Reuses the sprite from the passed Image rather than the Image itself.
            this.thumbnail.sprite = thumbnail.sprite;
            this.wish.text = string.IsNullOrEmpty(wish) ? "なし" : wish;
            // Shows the text of the option currently selected in the dropdown, not its index.
            this.publicGrade.text = publicGrade.options[publicGrade.value].text;

            // Names are appended to whatever the label already holds, each followed by a newline;
            // for guests A and B this adds "A\nB\n".
            foreach(var guest in guestList)
            {
                this.guest.text = this.guest.text + guest.name + "\n";
            }

            // An empty list replaces the label with なし; a non-empty list keeps the accumulated
            // names.
            if (guestList.Count <= 0)
            {
                this.guest.text = "なし";
            }

            // Categories are appended the same way as guests, one name per line after any existing
            // label text.
            foreach (var category in categoryList)
            {
                this.category.text = this.category.text + category.name + "\n";
            }
            if (categoryList.Count <= 0)
            {
                this.category.text = "なし";
            }

            // チケットの表示
            string strTicket = "";
            // With tickets enabled and no lottery, 50 tickets priced at 300 give
            // "抽選設定：なし\n発行数：50\n価格：300". With a lottery, the first line shows the result time
            // instead, and with tickets disabled the whole field is なし.
            if (useTicket)
            {
                if (useTicketLottery)
                {
                    strTicket += string.Format("当選発表時間：{0}\n", ticketLotteryResultTime.ToString("yyyy年MM月dd日HH時mm分"));
                }
                else
                {
                    strTicket += "抽選設定：なし\n";
                }

                strTicket += string.Format("発行数：{0}\n", ticketNum);
                strTicket += string.Format("価格：{0}", ticketPrice);
            }
            else
            {
                strTicket = "なし";
            }
            this.ticketSetting.text = strTicket;

            // Either callback may be null; Decision and Cancel check for this before calling.
            this.onOkFunc = onOk;
            this.onCancelFunc = onCancel;
        }

        /*
         * @biref 決定
         */
        public void Decision()
        {
            // Closes before running the callback, the reverse of Cancel, which runs its callback
            // first.
            Close();

            if (onOkFunc != null)
            {
                onOkFunc();
            }
        }

        /*
         * @brief キャンセル
         */
        public void Cancel()
        {
            // Runs before the popup is closed, so the callback executes while this screen is still
            // open.
            if (onCancelFunc != null)
            {
                onCancelFunc();
            }

            Close();
        }
    }
}
