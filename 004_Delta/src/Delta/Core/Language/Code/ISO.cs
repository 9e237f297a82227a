/*
 * Maps Unity SystemLanguage values to short language code strings, and maps a code string back to
 * a small integer. GetCode and SupportedLanguages cover the same five languages, while
 * GetLanguageCode only recognises the Japanese and English codes.
 */
using UnityEngine;

namespace Delta.Core.Language.Code
{
    /// <summary>
    /// ISO
    /// </summary>
    public class ISO : ILanguageCode
    {
        /// <summary>
        /// ja
        /// </summary>
        public const string Japanese = "ja";
        /// <summary>
        /// en
        /// </summary>
        public const string English = "en";
        /// <summary>
        /// zh
        /// </summary>
        public const string Chinese = "zh";
        /// <summary>
        /// zh_cn
        /// </summary>
        public const string ChineseSimplified = "zh_cn";
        /// <summary>
        /// zh_tw
        /// </summary>
        public const string ChineseTraditional = "zh_tw";

        /// <summary>
        /// GetCode
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetCode(SystemLanguage language)
        {
            // Starting from the Japanese code makes it the result for every language without a
            // case below; SystemLanguage.French, for example, yields "ja".
            string code = Japanese;
            switch (language)
            {
                case SystemLanguage.Japanese:
                    {
                        code = ISO.Japanese;
                        break;
                    }
                case SystemLanguage.English:
                    {
                        code = ISO.English;
                        break;
                    }
                case SystemLanguage.Chinese:
                    {
                        code = ISO.Chinese;
                        break;
                    }
                case SystemLanguage.ChineseSimplified:
                    {
                        code = ISO.ChineseSimplified;
                        break;
                    }
                case SystemLanguage.ChineseTraditional:
                    {
                        code = ISO.ChineseTraditional;
                        break;
                    }
            }
            return code;
        }
        /// <summary>
        /// The languages GetCode has a code of their own for.
        /// </summary>
        public SystemLanguage[] SupportedLanguages()
        {
            // Lists the same five values as the switch in GetCode, in the same order.
            return new[] { SystemLanguage.Japanese, SystemLanguage.English, SystemLanguage.Chinese, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional };
        }
        /// <summary>
        /// GetLanguageCode
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static int GetLanguageCode(string language)
        {
            // The match is exact and case-sensitive: "ja" gives 1 and "en" gives 2. Anything else,
            // including "zh", "zh_cn", "JA" and null, falls to default and gives 0.
            switch (language)
            {
                case Japanese:
                    return 1;
                case English:
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
