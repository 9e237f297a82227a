/*
 * Defines the row data and the reusable cell for the messages of one direct-message session. Awake
 * caches the unread badge's Text and the Image and Button components under the delete object.
 * UpdateData fills the date and body, enables deletion only for the user's own messages, and shows
 * the unread badge for incoming messages with status 1. OnDelete asks for confirmation, then
 * deletes through the DirectMessage singleton and calls the row's deleteCallback before showing a
 * completion notice.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージスクロールのデータ.
    /// </summary>
    public class DirectMessageGridScrollData : GridScrollData
    {
        /// <summary>
        /// 識別子.
        /// </summary>
        public int id;

        /// <summary>
        /// ダイレクトメッセージの情報.
        /// </summary>
        public DirectMessageInfo dmInfo;

        /// <summary>
        /// ダイレクトメッセージのセッション相手のキャラクター名.
        /// </summary>
        public string sessionCharacterName = "";

        /// <summary>
        /// ダイレクトメッセージのセッション相手のキャラクターID.
        /// </summary>
        public string sessionCharacterUuid = "";

        /// <summary>
        /// 削除時のコールバック
        /// </summary>
        public Action deleteCallback = null;
    }

    /// <summary>
    /// ダイレクトメッセージスクロールのセル.
    /// </summary>
    public class DirectMessageGridScrollCell : GridScrollCell<DirectMessageGridScrollData>
    {
        #region inspecter

        /// <summary>
        /// キャラクターの画像.
        /// </summary>
        [SerializeField]
        private Image charaImage = null;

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
        /// 未読通知オブジェクト.
        /// </summary>
        [SerializeField]
        private GameObject notification = null;

        /// <summary>
        /// 削除ボタンオブジェクト.
        /// </summary>
        [SerializeField]
        private GameObject deleteBtnObj = null;

        /// <summary>
        /// UIのコライダー.
        /// </summary>
        [SerializeField]
        private UiColliderDirectMessage[] uicol;

        /// <summary>
        /// 未読通知テキスト.
        /// </summary>
        private Text noticeText = null;

        /// <summary>
        /// 削除ボタンイメージ.
        /// </summary>
        private Image[] deleteButtonImages;

        /// <summary>
        /// 削除ボタン部分のボタン.
        /// </summary>
        private Button[] deleteButtons;

        #endregion

        /// <summary>
        /// DirectMessageGridScrollCell生成時の処理.
        /// </summary>
        public void Awake()
        {
            DMSwitch.InitUICollider(this.uicol, this.transform);

            if (this.notification != null)
            {
                // The badge's Text is cached once, and the badge starts hidden until UpdateData
                // shows it.
                this.noticeText = this.notification.GetComponentInChildren<Text>();
                this.notification.SetActive(false);
            }

            // Both arrays stay null when there is no delete object; SetDeleteButton checks for
            // that.
            deleteButtonImages = deleteBtnObj?.GetComponentsInChildren<Image>();
            deleteButtons = deleteBtnObj?.GetComponentsInChildren<Button>();
        }

        /// <summary>
        /// ダイレクトメッセージ削除時の処理.
        /// </summary>
        public void OnDelete()
        {
            //メッセージを削除しますか？
            var title = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_directmessagegridscrollcell_1_1");

            //この操作ではブロックされません。
            var message = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_directmessagegridscrollcell_1_2");

            // The confirmation popup does nothing until OK is pressed; the deletion starts from
            // that button's callback.
            Common2ButtonPopup popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false) as Common2ButtonPopup;
            popup.Initialize(title, message, new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
            {
                // The message is identified by the session partner's id and the message's id. The
                // success callback runs deleteCallback before the completion popup, and no failure
                // callback is given.
                SingletonMonoBehaviour<DirectMessage>.Instance.Delete(this.data.sessionCharacterUuid, this.data.dmInfo.dataDirectMessageId, (DirectMessageDeleteDat _dat) =>
                {
                    if(this.data.deleteCallback !=null)
                    {
                        this.data.deleteCallback();
                    }

                    //削除が完了しました。
                    var doneTitle = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_directmessagegridscrollcell_2_1");
                    //該当のメッセージを削除しました。
                    var doneMessage = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_directmessagegridscrollcell_2_2");
                    PopupCommonOk ok = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
                    ok.Initialize(doneTitle, doneMessage, null, null, true);
                }, null);
            }, true, ""), null, 1000);
        }

        /// <summary>
        /// グリッドセルのデータを更新する。
        /// </summary>
        /// <param name="_index">対象のインデックス</param>
        /// <param name="_data">対象のデータ</param>
        public override void UpdateData(int _index, DirectMessageGridScrollData _data)
        {
            base.UpdateData(_index, _data);

            // isMyMessage decides both whether deletion is possible and whether the unread badge
            // can show.
            bool isMyMessage = _data.dmInfo.isMyMessage;

            if (this.date != null)
            {
                this.date.text = DMSwitch.GetDisplayTime(_data.dmInfo.sendTimestamp, _data.dmInfo.elapsedTimestamp);
            }
            if (this.bodyOf != null)
            {
                this.bodyOf.text = WordChecker.Replace(_data.dmInfo.directMessageText);
            }

            // 削除可能の場合（自分のメッセージの場合）は削除ボタンフラグを立てる
            if (this.deleteBtnObj != null)
            {
                // The Image and Button components are switched on or off instead of the object, so
                // the delete object itself stays active.
                SetDeleteButton(isMyMessage);
            }

            if (this.notification != null)
            {
                // 自分のメッセージでなく、ステータスが未読の場合.
                if (!isMyMessage)
                {
                    // Only incoming messages with status 1 show the badge, with the unread text.
                    if (_data.dmInfo.status == 1)
                    {
                        //届きました
                        if (this.noticeText != null)
                        {
                            this.noticeText.text = DMSwitch.DM_NOTICE_TEXT_UNREAD;
                        }
                        this.notification.SetActive(true);
                        // The early return keeps the badge from being hidden by the line below.
                        return;
                    }
                }
                // Every other case hides the badge, so a cell that showed it for earlier data does
                // not keep it.
                this.notification.SetActive(false);
            }
        }

        /// <summary>
        /// 削除ボタンイメージと削除ボタンのアクティブフラグをセットする.
        /// </summary>
        /// <param name="enable">アクティブフラグ</param>
        private void SetDeleteButton(bool enable)
        {
            // Null entries in the cached arrays are skipped.
            if (deleteButtonImages != null)
            {
                foreach (var image in deleteButtonImages)
                {
                    if (image != null) image.enabled = enable;
                }
            }
            if (deleteButtons != null)
            {
                foreach (var button in deleteButtons)
                {
                    if (button != null) button.enabled = enable;
                }
            }
        }
    }
}
