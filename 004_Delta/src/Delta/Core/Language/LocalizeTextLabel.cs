namespace Delta.Core.Language
{
    /// <summary>
    /// The localized text labels of each screen. An enum's member names are the labels its
    /// screen's Text array is filled with (SetUITexts, in order); a class holds labels looked up
    /// one by one, named as the label with its TEXT_ prefix and screen part. Screens whose labels
    /// are not known here have empty enums: their Text arrays are left as the prefab has them.
    /// </summary>
    public static partial class LocalizeTextLabel
    {
        public static partial class TEXT_SYSTEM_COMMON
        {
            public const string CONFIRM = "text_system_common_confirm";
        }

        public static class TEXT_UI_CUSTOM_ROOMEXITCOUNTDOWN
        {
            public const string _1 = "text_ui_custom_roomexitcountdown_1";
            public const string _2_1 = "text_ui_custom_roomexitcountdown_2_1";
            public const string _2_2 = "text_ui_custom_roomexitcountdown_2_2";
            public const string _2_3 = "text_ui_custom_roomexitcountdown_2_3";
        }

        public static class TEXT_UI_CUSTOM_AREA_EXIT_COUNTDOWN
        {
            public const string _1 = "text_ui_custom_area_exit_countdown_1";
        }

        /// <summary>ErrorPopup: its title, body and button texts are set by code, none by label.</summary>
        public enum TEXT_UI_ERRORPOPUP { }

        public enum TEXT_UI_TITLE2D { }

        public enum TEXT_UI_TITLE3D { }

        public enum TEXT_UI_INFONODEBASE { }
        public enum TEXT_UI_MOVEBOOTHICON { }
        public enum TEXT_UI_PRIVATESPEAKAREABAR { }
        public enum TEXT_UI_PRIVATEVOICECHATBAR { }
    }
}
