namespace Delta.Core.Language
{
    /// <summary>The labels of the screens under Delta.Ui that name an enum of their own.</summary>
    public static partial class LocalizeTextLabel
    {
        public static partial class TEXT_SYSTEM_COMMON { }
        public enum TEXT_UI_ACCOUNTLOGINPOPUP { }
        public enum TEXT_UI_AGELIMITPOPUP { }
        public enum TEXT_UI_AREADETAIL { }
        public enum TEXT_UI_AREAMEMBER { }
        public enum TEXT_UI_AVATARLISTVIEWPOPUP { }
        public enum TEXT_UI_AVATARTERMSOFSERVICE { }
        public enum TEXT_UI_CAMERAUI { }
        public enum TEXT_UI_COMMONINPUT { }
        public enum TEXT_UI_EDITMENUCANVAS { }
        public enum TEXT_UI_GIMMICKSETTINGPOPUP { }
        public enum TEXT_UI_HOSTFUNCTIONPOPUP { }
        public enum TEXT_UI_LOADSCREEN { }
        public enum TEXT_UI_LOUDSPEAKERMICROPHONEADDED { }
        public enum TEXT_UI_MAINMENU { }
        public enum TEXT_UI_MOVEBOOTHWINDOW { }
        public enum TEXT_UI_NAMECHANGEPOPUP { }
        public enum TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP { }
        public enum TEXT_UI_NEWACCOUNTENTRYPOPUP { CUSTOM_POPUPENTRYIW_3_1 }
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
