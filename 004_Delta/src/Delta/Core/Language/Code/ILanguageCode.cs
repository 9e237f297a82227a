/*
 * Maps a Unity SystemLanguage to a code string and lists the languages it supports.
 */
using UnityEngine;

namespace Delta.Core.Language.Code
{
    public interface ILanguageCode
    {
        string GetCode(SystemLanguage language);
        SystemLanguage[] SupportedLanguages();
    }
}
