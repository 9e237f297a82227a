namespace Delta.Sound
{
    /// <summary>
	/// サウンドフォルダの参照パス
	/// </summary>
    public class SoundPath
    {
        /// <summary>
		/// 決定ボタン
		/// </summary>
		public const string se_common_ok = "se_common_ok";

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public const string se_common_cancel = "se_common_cancel";

        /// <summary>
		/// フォーカス
		/// </summary>
		public const string se_common_focus = "se_common_focus";

        /// <summary>
        /// エモートサウンド:1
        /// </summary>
        public const string se_emote_001 = "se_emote_001";

        /// <summary>
        /// バディーチャット入室
        /// </summary>
        public const string se_VoicechatJoin = "se_privatevoicechatjoin";

        /// <summary>
        ///  バディーチャット退出
        /// </summary>
        public const string se_VoicechatOut = "se_privatevoicechatout";

        /// <summary>
        ///  スピーク入室
        /// </summary>
        public const string se_SpeakJoin = "se_speakjoin_001";

        /// <summary>
        ///  スピーク切断
        /// </summary>
        public const string se_SpeakOut = "se_speakout_001";

        /// <summary>
        ///  拍手_8人用
        /// </summary>
        public const string se_applause_8_people = "se_applause_8_people";

        /// <summary>
        ///  拍手_16人用
        /// </summary>
        public const string se_applause_16_people = "se_applause_16_people";

        /// <summary>
        ///  拍手_32人用
        /// </summary>
        public const string se_applause_32_people = "se_applause_32_people";

        /// <summary>
        /// 拍手(短)
        /// </summary>
        public const string se_emote_applause_short_1 = "se_emote_applause_short_1";

        /// <summary>
        /// 拍手(短)
        /// </summary>
        public const string se_emote_applause_short_2 = "se_emote_applause_short_2";

        /// <summary>
        /// 拍手(短)
        /// </summary>
        public const string se_emote_applause_short_3 = "se_emote_applause_short_3";

        /// <summary>
        /// インターホン
        /// </summary>
        public const string se_intercom = "se_intercom";
    }
}
