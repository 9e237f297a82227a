/*
 * Defines a grid list of pending requests in which each row shows a character's name and UUID and
 * has detail, reject and approve buttons. Binding a cell sets localized button labels and rebinds
 * all three callbacks: detail stores the UUID and opens the profile view, while reject and approve
 * pass the entry to delegates set on the data. The view can also show or hide a text for an empty
 * list.
 */
using Cysharp.Threading.Tasks;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// リクエストオペレータスクロールセル
    /// </summary>
    public class RequestOperatorGridScrollCell : GridScrollCell<RequestOperatorGridScrollData>
    {
        /// <summary>
        /// Shows Character.name.
        /// </summary>
        [SerializeField]
        private Text userName;

        /// <summary>
        /// Shows Character.characterUuid.
        /// </summary>
        [SerializeField]
        private Text userUUID;

        [SerializeField]
        private UiColliderCallbacker detail;        //!< 詳細ボタン : プロフィール詳細

        [SerializeField]
        private UiColliderCallbacker reject;        //!< 却下ボタン

        [SerializeField]
        private UiColliderCallbacker approve;       //!< 承認ボタン

        /// <summary>
        /// データ更新
        /// </summary>
        /// <param name="_index"></param>
        /// <param name="_data"></param>
        public override void UpdateData(int _index, RequestOperatorGridScrollData _data)
        {
            // Stores the entry before the callbacks below read it through mData and data.
            base.UpdateData(_index, _data);

            // 詳細ボタン
            detail.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_button_detail");
            // Assigning Callback replaces the handler of the previous bind.
            detail.Callback = () =>
            {
                // uuidを設定
                ProfilePageDataManager.Instance.RequestUUID = mData.Character.characterUuid;

                // マイインフォメーションを開く
                MenuInstance.Instance.MyInfo.SetDisplayType(MenuMyInfomationPage.DisplayType.Other);
                // ProfilePageDataManager.RequestUUID and the display type are set first, so the
                // profile opens for this character in Other mode along with the entry's Log.
                MenuInstance.Instance.OpenMyInfo(MyInfoGroup.MyInfoType.Profile, mData.Log);
            };

            // 却下ボタン
            reject.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_button_reject");
            // Passes this row's entry to RejectAction, which the data provider supplies.
            reject.Callback = () =>
            {
                // 却下送信
                data.RejectAction(this.mData);
            };

            // 承認ボタン
            approve.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_button_approval");
            // Passes this row's entry to ApproveAction.
            approve.Callback = () =>
            {
                // 承認送信
                data.ApproveAction(this.mData);
            };

            // Character is read without a null check, so every entry needs one.
            userName.text = mData.Character.name;
            // The UUID shown here is the same value the detail button sends.
            userUUID.text = mData.Character.characterUuid;
        }
    }

    /// <summary>
    /// リクエストオペレータスクロールデータ
    /// </summary>
    public class RequestOperatorGridScrollData : GridScrollData
    {

        /// <summary>
        /// Handler signature shared by the reject and approve buttons.
        /// </summary>
        public delegate void RequestButtonDelegate(RequestOperatorGridScrollData data);
        public RequestButtonDelegate RejectAction { get; set; }
        public RequestButtonDelegate ApproveAction { get; set; }
        /// <summary>
        /// The character whose name and UUID the row shows.
        /// </summary>
        public CharacterData Character { get; set; }
        /// <summary>
        /// Log object passed to OpenMyInfo when the detail button is pressed.
        /// </summary>
        public PageGroup.Log Log { get; set; }
    }

    /// <summary>
    /// リクエストオペレータスクロールビュー
    /// </summary>
    public class RequestOperatorGridScrollView : GridScrollView<RequestOperatorGridScrollCell, RequestOperatorGridScrollData>
    {
        /// <summary>
        /// Text shown in place of rows when there is nothing to list.
        /// </summary>
        [SerializeField]
        private Text emptyText;

        /// <summary>
        /// 空テキストを設定して表示
        /// </summary>
        /// <param name="text"></param>
        public void SetEmptyText(string text)
        {
            // The text is made visible before it is set, and it stays visible until HideEmptyText
            // is called.
            this.emptyText.gameObject.SetActive(true);
            // Each call replaces the earlier text.
            this.emptyText.text = text;
        }

        /// <summary>
        /// 空テキストを非表示
        /// </summary>
        public void HideEmptyText()
        {
            // Only hides the text. Its content stays for the next SetEmptyText call.
            emptyText.gameObject.SetActive(false);
        }
    }
}
