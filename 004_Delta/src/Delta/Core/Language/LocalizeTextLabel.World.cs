namespace Delta.Core.Language
{
    public static partial class LocalizeTextLabel
    {
        /// <summary>DefaultAvatarMenu: the shipped text files hold none of its labels.</summary>
        public enum TEXT_UI_DEFAULTAVATARMENUUI
        {
        }
    }
}
