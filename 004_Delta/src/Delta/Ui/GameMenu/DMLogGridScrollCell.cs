/*
 * Defines the row data and the reusable cell for a list of direct-message sessions. UpdateData
 * fills the cell from the session's user and last message, and OnSelect opens the message popup
 * for that user.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージスクロールのデータ.
    /// </summary>
    public class DMLogGridScrollData : GridScrollData
    {
        /// <summary>
        /// 識別子.
        /// </summary>
        public int id;

        /// <summary>
        /// メッセージのセッションユーザー情報.
        /// </summary>
        public DirectMessageUserInfo sessionInfo;
    }

    /// <summary>
    /// ダイレクトメッセージスクロールのセル.
    /// </summary>
    public class DMLogGridScrollCell : GridScrollCell<DMLogGridScrollData>
    {
        #region inspecter

        /// <summary>
        /// キャラクターの画像.
        /// </summary>
        [SerializeField]
        private Image charaImage = null;

        /// <summary>
        /// キャラクター名.
        /// </summary>
        [SerializeField]
        private Text charaName = null;

        /// <summary>
        /// キャラID.
        /// </summary>
        [SerializeField]
        private Text charaUuid = null;

        /// <summary>
        /// 日時.
        /// </summary>
        [SerializeField]
        private Text date = null;

        /// <summary>
        /// 内容.
        /// </summary>
        [SerializeField]
        private Text bodyOf = null;

        /// <summary>
        /// オンライン中アイコン.
        /// </summary>
        [SerializeField]
        private Image onlineIcon = null;

        /// <summary>
        /// UIのコライダー.
        /// </summary>
        [SerializeField]
        private UiColliderDirectMessage[] uicol;

        #endregion

        /// <summary>
        /// DMLogGridScrollCell生成時の処理.
        /// </summary>
        public void Awake()
        {
            // The cell's UI colliders are set up once, when the cell is created.
            DMSwitch.InitUICollider(this.uicol, this.transform);
        }

        /// <summary>
        /// 選択時の処理.
        /// </summary>
        public void OnSelect()
        {
            // Passes the partner's name, character id and blocked flag from the session bound in
            // the last UpdateData.
            PopupDirectMessage.Open(this.data.sessionInfo.sessionUser.name, this.data.sessionInfo.sessionUser.characterUuid, this.data.sessionInfo.sessionUser.isBlocked);
        }

        /// <summary>
        /// グリッドセルのデータを更新する。
        /// </summary>
        /// <param name="_index">対象のインデックス</param>
        /// <param name="_data">対象のデータ</param>
        public override void UpdateData(int _index, DMLogGridScrollData _data)
        {
            base.UpdateData(_index, _data);

            // Each inspector reference is optional; an unassigned Text is skipped, not filled.
            if (this.charaName != null)
            {
                this.charaName.text = _data.sessionInfo.sessionUser.name;
            }
            if (this.charaUuid != null)
            {
                this.charaUuid.text = _data.sessionInfo.sessionUser.characterUuid;
            }
            if (this.date != null)
            {
                var lastMessage = _data.sessionInfo.lastMessage;
                // A session with no last message shows an empty date and body, not the previous
                // row's values.
                this.date.text = lastMessage != null ? DMSwitch.GetDisplayTime(lastMessage.sendTimestamp, lastMessage.elapsedTimestamp) : "";
            }
            if (this.bodyOf != null)
            {
                var lastMessage = _data.sessionInfo.lastMessage;
                // The message text is passed through WordChecker.Replace before it is shown.
                this.bodyOf.text = lastMessage != null ? WordChecker.Replace(lastMessage.directMessageText) : "";
            }
        }
    }
}
