using Delta.Core.Utility;

namespace Delta.Core.Language
{
    /// <summary>
    /// A label's text in the current language, read from the label itself.
    /// </summary>
    public static class LocalizeTextExtensions
    {
        public static string UIText(this string label, params object[] args)
        {
            return Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(label, args);
        }

        public static string SystemText(this string label, params object[] args)
        {
            return Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(label, args);
        }
    }
}
