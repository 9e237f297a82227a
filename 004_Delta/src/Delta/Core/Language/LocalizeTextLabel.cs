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
        public static class TEXT_SYSTEM_COMMON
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

        public enum TEXT_UI_NEWACCOUNTENTRYPOPUP { CUSTOM_POPUPENTRYIW_3_1 }

        public enum TEXT_UI_ACCOUNTLOGINPOPUP { }
        public enum TEXT_UI_AGELIMITPOPUP { }
        public enum TEXT_UI_AREADETAIL { }
        public enum TEXT_UI_AREAMEMBER { }
        public enum TEXT_UI_AVATARLISTVIEWPOPUP { }
        public enum TEXT_UI_AVATARTERMSOFSERVICE { }
        public enum TEXT_UI_CAMERAUI { }
        public enum TEXT_UI_COMMONINPUT { }
        public enum TEXT_UI_DEFAULTAVATARMENUUI { }
        public enum TEXT_UI_EDITMENUCANVAS { }
        public enum TEXT_UI_GIMMICKSETTINGPOPUP { }
        public enum TEXT_UI_HOSTFUNCTIONPOPUP { }
        public enum TEXT_UI_INFONODEBASE { }
        public enum TEXT_UI_LOADSCREEN { }
        public enum TEXT_UI_LOUDSPEAKERMICROPHONEADDED { }
        public enum TEXT_UI_MAINMENU { }
        public enum TEXT_UI_MOVEBOOTHICON { }
        public enum TEXT_UI_MOVEBOOTHWINDOW { }
        public enum TEXT_UI_NAMECHANGEPOPUP { }
        public enum TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP { }
        public enum TEXT_UI_NODEAREA { }
        public enum TEXT_UI_NODEPROFILESMALL { }
        public enum TEXT_UI_NOWLOADING3D { }
        public enum TEXT_UI_OPTION { }
        public enum TEXT_UI_OPTION_TUTRIAL { }
        public enum TEXT_UI_PHOTOSAVEPOPUP { }
        public enum TEXT_UI_POPUPCOMMON2BUTTON { }
        public enum TEXT_UI_POPUPCOMMON3BUTTON { }
        public enum TEXT_UI_POPUPCOMMONNAMETRADEBUTTON { }
        public enum TEXT_UI_POPUPCOMMONOK { }
        public enum TEXT_UI_POPUPCOMMONPDF { }
        public enum TEXT_UI_POPUPCOMMONPROGRESS { }
        public enum TEXT_UI_POPUPFULLSCREENMOVIE { }
        public enum TEXT_UI_POPUPFULLSCREENTEXTURE { }
        public enum TEXT_UI_POPUPSETWORLD { }
        public enum TEXT_UI_PRIVATESPEAKAREABAR { }
        public enum TEXT_UI_PRIVATEVOICECHATBAR { }
        public enum TEXT_UI_PROFILEEDITREGISTRATION { }
        public enum TEXT_UI_PROFILEUSER { }
        public enum TEXT_UI_PROFILE_EDIT { }
        public enum TEXT_UI_PROFILE_IMAGE { }
        public enum TEXT_UI_REPORT { }
        public enum TEXT_UI_ROOMUSERLIST { }
        public enum TEXT_UI_RTLOGNODE { }
        public enum TEXT_UI_SHARERESTARTINFO { }
        public enum TEXT_UI_SHARESTOPINFO { }
        public enum TEXT_UI_TUTRIALPOPUP { }
        public enum TEXT_UI_USERPOLICYPOPUP { }
        public enum TEXT_UI_WAITINGFORAVATARLOADINGPOPUP { }
        public enum TEXT_UI_WEBVIEWINPUT { }
    }
}
