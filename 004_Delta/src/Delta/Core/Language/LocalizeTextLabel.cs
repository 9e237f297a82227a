namespace Delta.Core.Language
{
    /// <summary>
    /// The localized text labels of each screen. An enum's member names are the labels its
    /// screen's Text array is filled with (SetUITexts, in order); a class holds labels looked up
    /// one by one. Screens add their own nested types in partial files.
    /// </summary>
    public static partial class LocalizeTextLabel
    {
        /// <summary>ErrorPopup: its title, body and button texts are set by code, none by label.</summary>
        public enum TEXT_UI_ERRORPOPUP
        {
        }

        public enum TEXT_UI_TITLE2D
        {
        }

        public enum TEXT_UI_TITLE3D
        {
        }
    }
}
