namespace Delta.Core.Language
{
    /// <summary>
    /// LocalizerUIProfileDefine
    /// </summary>
    public class LocalizerUIProfileDefine
    {
        //--------------------- ローカライズキー ---------------------//
        //　プロフィール
        /// <summary>
        /// PROFILE_TITLE
        /// </summary>
        public const string PROFILE_TITLE = "text_ui_profile_title_profile";
        /// <summary>
        /// FRIEND_REQUEST_TITLE
        /// </summary>
        public const string FRIEND_REQUEST_TITLE = "text_ui_profile_title_friend_request";
        /// <summary>
        /// CIRCLE_REQUEST_TITLE
        /// </summary>
        public const string CIRCLE_REQUEST_TITLE = "text_ui_profile_title_circle_request";
        /// <summary>
        /// PARTY_LOG_TITLE
        /// </summary>
        public const string PARTY_LOG_TITLE = "text_ui_profile_title_party_log";
        /// <summary>
        /// NAME_CHANGE_TITLE
        /// </summary>
        public const string NAME_CHANGE_TITLE = "text_ui_profile_title_rename";
        /// <summary>
        /// NAME_MAX_LENGTH
        /// </summary>
        public const string NAME_MAX_LENGTH = "text_ui_profile_text_rename_character_limit";
        /// <summary>
        /// DEFAULT_PROFILE
        /// </summary>
        public const string DEFAULT_PROFILE = "text_ui_profile_text_default_comment";
        /// <summary>
        /// NAME_BLANK_TITLE
        /// </summary>
        public const string NAME_BLANK_TITLE = "text_ui_profile_error_rename_blank_title";
        /// <summary>
        /// NAME_BLANK
        /// </summary>
        public const string NAME_BLANK = "text_ui_profile_error_rename_blank";
        /// <summary>
        /// COMMENT_BLANK_TITLE
        /// </summary>
        public const string COMMENT_BLANK_TITLE = "text_ui_profile_error_comment_blank_title";
        /// <summary>
        /// COMMENT_BLANK
        /// </summary>
        public const string COMMENT_BLANK = "text_ui_profile_error_comment_blank";
        /// <summary>
        /// COMMENT_INPUT_TITLE
        /// </summary>
        public const string COMMENT_INPUT_TITLE = "text_ui_profile_title_comment";
        /// <summary>
        /// COMMENT_MAX_LENGTH
        /// </summary>
        public const string COMMENT_MAX_LENGTH = "text_ui_profile_text_comment_character_limit";
        /// <summary>
        /// FRIEND_NUM
        /// </summary>
        public const string FRIEND_NUM = "text_ui_profile_button_friend_number";
        /// <summary>
        /// CIRCLE_NAME
        /// </summary>
        public const string CIRCLE_NAME = "text_ui_profile_button_circle_name";
        /// <summary>
        /// FRIEND_ACCEPT_TITLE
        /// </summary>
        public const string FRIEND_ACCEPT_TITLE = "text_ui_profile_friend_request_accept_title";
        /// <summary>
        /// FRIEND_ACCEPT
        /// </summary>
        public const string FRIEND_ACCEPT = "text_ui_profile_friend_request_accept";
        /// <summary>
        /// FRIEND_REJECT_TITLE
        /// </summary>
        public const string FRIEND_REJECT_TITLE = "text_ui_profile_friend_request_reject_title";
        /// <summary>
        /// FRIEND_REJECT
        /// </summary>
        public const string FRIEND_REJECT = "text_ui_profile_friend_request_reject";

        /// <summary>
        /// CIRCLE_ACCEPT_TITLE
        /// </summary>
        public const string CIRCLE_ACCEPT_TITLE = "text_ui_profile_circle_request_accept_title";
        /// <summary>
        /// CIRCLE_ACCEPT
        /// </summary>
        public const string CIRCLE_ACCEPT = "text_ui_profile_circle_request_accept";
        /// <summary>
        /// CIRCLE_REJECT_TITLE
        /// </summary>
        public const string CIRCLE_REJECT_TITLE = "text_ui_profile_circle_request_reject_title";
        /// <summary>
        /// CIRCLE_REJECT
        /// </summary>
        public const string CIRCLE_REJECT = "text_ui_profile_circle_request_reject";

        /// <summary>
        /// BUTTON_APPROVAL
        /// </summary>
        public const string BUTTON_APPROVAL = "text_ui_profile_button_approval";
        /// <summary>
        /// BUTTON_REJECT
        /// </summary>
        public const string BUTTON_REJECT = "text_ui_profile_button_reject";
        /// <summary>
        /// BUTTON_DETAIL
        /// </summary>
        public const string BUTTON_DETAIL = "text_ui_profile_button_detail";

        /// <summary>
        /// NO_REQUEST
        /// </summary>
        public const string NO_REQUEST = "text_ui_profile_text_circle_no_application";

        /// <summary>
        /// NO_CIRCLE
        /// </summary>
        public const string NO_CIRCLE = "text_ui_profile_text_no_circle";
        /// <summary>
        /// CIRCLE_BOTTON_NO_CIRCLE
        /// </summary>
        public const string CIRCLE_BOTTON_NO_CIRCLE = "text_ui_profile_button_no_circle";
        /// <summary>
        /// LOOK_MORE
        /// </summary>
        public const string LOOK_MORE = "text_ui_profile_button_look_you";
        /// <summary>
        /// NGWORD_TITLE
        /// </summary>
        public const string NGWORD_TITLE = "text_ui_profile_error_input_ngword_title";
        /// <summary>
        /// NGWORD_ERROR
        /// </summary>
        public const string NGWORD_ERROR = "text_ui_profile_error_input_ngword";
        /// <summary>
        /// MUTE
        /// </summary>
        public const string MUTE = "text_ui_profile_button_mute";
        /// <summary>
        /// UNMUTE
        /// </summary>
        public const string UNMUTE = "text_ui_profile_button_mute_release";
        /// <summary>
        /// BLOCK
        /// </summary>
        public const string BLOCK = "text_ui_profile_button_block";
        /// <summary>
        /// UNBLOCK
        /// </summary>
        public const string UNBLOCK = "text_ui_profile_button_block_release";
        /// <summary>
        /// REPORT
        /// </summary>
        public const string REPORT = "text_ui_profile_button_report";
        /// <summary>
        /// KICK
        /// </summary>
        public const string KICK = "text_ui_profile_button_kick";

        /// <summary>
        /// MUTE_POPUP_TITLE
        /// </summary>
        public const string MUTE_POPUP_TITLE = "text_ui_profile_title_mute";
        /// <summary>
        /// MUTE_POPUP_BODY
        /// </summary>
        public const string MUTE_POPUP_BODY = "text_ui_profile_text_mute";

        /// <summary>
        /// UNMUTE_POPUP_TITLE
        /// </summary>
        public const string UNMUTE_POPUP_TITLE = "text_ui_profile_title_mute_release";
        /// <summary>
        /// UNMUTE_POPUP_BODY
        /// </summary>
        public const string UNMUTE_POPUP_BODY = "text_ui_profile_text_mute_release";

        /// <summary>
        /// BLOCK_POPUP_TITLE
        /// </summary>
        public const string BLOCK_POPUP_TITLE = "text_ui_profile_title_block";
        /// <summary>
        /// BLOCK_POPUP_BODY
        /// </summary>
        public const string BLOCK_POPUP_BODY = "text_ui_profile_text_block";

        /// <summary>
        /// UNBLOCK_POPUP_TITLE
        /// </summary>
        public const string UNBLOCK_POPUP_TITLE = "text_ui_profile_title_block_release";
        /// <summary>
        /// UNBLOCK_POPUP_BODY
        /// </summary>
        public const string UNBLOCK_POPUP_BODY = "text_ui_profile_text_block_release";

        // ---------------------------
        // 完了ダイアログ　

        /// <summary>
        /// MUTE_POPUP_COMPLETE_TITLE
        /// </summary>
        public const string MUTE_POPUP_COMPLETE_TITLE = "text_ui_profile_title_mute_complete";
        /// <summary>
        /// MUTE_POPUP_COMPLETE_BODY
        /// </summary>
        public const string MUTE_POPUP_COMPLETE_BODY = "text_ui_profile_text_mute_complete";

        /// <summary>
        /// UNMUTE_POPUP_COMPLETE_TITLE
        /// </summary>
        public const string UNMUTE_POPUP_COMPLETE_TITLE = "text_ui_profile_title_mute_release_complete";
        /// <summary>
        /// UNMUTE_POPUP_COMPLETE_BODY
        /// </summary>
        public const string UNMUTE_POPUP_COMPLETE_BODY = "text_ui_profile_text_mute_release_complete";

        /// <summary>
        /// BLOCK_POPUP_COMPLETE_TITLE
        /// </summary>
        public const string BLOCK_POPUP_COMPLETE_TITLE = "text_ui_profile_title_block_complete";
        /// <summary>
        /// BLOCK_POPUP_COMPLETE_BODY
        /// </summary>
        public const string BLOCK_POPUP_COMPLETE_BODY = "text_ui_profile_text_block_complete";

        /// <summary>
        /// UNBLOCK_POPUP_COMPLETE_TITLE
        /// </summary>
        public const string UNBLOCK_POPUP_COMPLETE_TITLE = "text_ui_profile_title_block_release_complete";
        /// <summary>
        /// UNBLOCK_POPUP_COMPLETE_BODY
        /// </summary>
        public const string UNBLOCK_POPUP_COMPLETE_BODY = "text_ui_profile_text_block_release_complete";
    }
}
