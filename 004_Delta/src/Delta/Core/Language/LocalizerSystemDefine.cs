namespace Delta.Core.Language
{
    /// <summary>
    /// LocalizerSystemDefine
    /// </summary>
    public class LocalizerSystemDefine
    {
        //--------------------- 共通メッセージ ---------------------//
        /// <summary>
        /// OK
        /// </summary>
        public const string OK_LABEL = "text_system_common_button_ok";
        /// <summary>
        /// CANCEL
        /// </summary>
        public const string CANCEL_LABEL = "text_system_common_button_cancel";

        //--------------------- NGワードエラー ---------------------//
        /// <summary>
        /// NG_ERROR
        /// </summary>
        public const string NG_WORD_ERROR = "text_system_error_text-chat_ngword_input-error";
    }
}
