/*
 * Loads localized strings from JSON text assets in Resources into two dictionaries, System and UI,
 * keyed by label and language. It then resolves a label to text for the current application
 * language and substitutes arguments through a parser. Initialize must run first; until then
 * GetText hands back the label unchanged. Also provides an English-only greedy word wrap measured
 * with a Unity font's glyph advances, and a helper that fills arrays of UI Text components from
 * parallel label arrays, optionally checking each label against the component's hierarchy path.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Core.Parse;
using Delta.Core.Asset_Bundle;
using UnityEngine.Networking;

namespace Delta.Core.Language
{
    public class LocalizeTextManager : Singleton<LocalizeTextManager>
    {
        #region Method
        /// <summary>
        /// The values index textArray_, so System must stay 0 and UI 1 to match the two-element
        /// array built in Initialize.
        /// </summary>
        public enum Type
        {
            System,
            UI
        }
        /// <summary>
        /// initialized
        /// </summary>
        bool initialized_ = false;
        /// <summary>
        /// initialized
        /// </summary>
        public bool initialized { get { return initialized_; } }

        /// <summary>
        /// initialize
        /// </summary>
        public void Initialize()
        {
            // Both dictionaries must exist before Register runs, because Register returns at once
            // while textArray_ is null. Calling Initialize again discards every earlier entry.
            textArray_ = new Dictionary<string, string>[2];
            textArray_[(int)LocalizeTextManager.Type.System] = new Dictionary<string, string>();
            textArray_[(int)LocalizeTextManager.Type.UI] = new Dictionary<string, string>();
            // Files load in this order and the first entry for a key wins. A label that appears in
            // two UI files keeps the earlier file's text, and the later entry is logged as an
            // error.
            Register(Type.System, "Params/localize_text_system");
            Register(Type.UI, "Params/localize_text_ui");
            Register(Type.UI, "Params/localize_text_ui_custom");
            Register(Type.UI, "Params/localize_text_ui_ar");
            initialized_ = true;
        }
        /// <summary>
        /// register
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        void Register(LocalizeTextManager.Type type, string path)
        {
            if (textArray_ == null) return;
            // Each position here must match the position of that language's text in data.texts:
            // index 0 is read as Japanese and index 1 as English.
            string[] languageArray = new string[2] { "ja", "en" };
            Dictionary<string, string> register = textArray_[(int)type];
            // A missing resource is skipped without any log, and that dictionary is left
            // unchanged.
            TextAsset textAsset = Resources.Load<TextAsset>(path);
            if (textAsset != null)
            {
                LocalizeTextParam param = JsonUtility.FromJson<LocalizeTextParam>(textAsset.text);
                foreach (var data in param.datas)
                {
                    for (int i = 0; i < languageArray.Length; ++i)
                    {
                        string language = languageArray[i];

                        // Labels are stored URL-unescaped; an entry whose label unescapes to empty
                        // is skipped for both languages.
                        string label = UnityWebRequest.UnEscapeURL(data.label);
                        if (string.IsNullOrEmpty(label)) continue;

                        // Keys take the form label-language; for example, label
                        // text_system_common_button_ok in English gives
                        // text_system_common_button_ok-en. GetText builds keys the same way.
                        string key = string.Format("{0}-{1}", label, language);

                        if (!register.ContainsKey(key))
                        {
                            string text = UnityWebRequest.UnEscapeURL(data.texts[i]);
                            // After unescaping, both "?A" and a literal backslash followed by n
                            // become real line breaks.
                            text = text.Replace("?A", "\n");
                            text = text.Replace("\\n", "\n");
                            register[key] = text;
                        }
                        else
                        {
                            Debug.LogError(string.Format("LocalizeTextManager::Register():registered! (path={0}:key={1})", path, key));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// GetText
        /// </summary>
        /// <param name="type"></param>
        /// <param name="label"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string GetText(LocalizeTextManager.Type type, string label, params object[] args)
        {
            // The label itself is returned when the manager is not initialized, the label is
            // empty, or no text exists for the current language.
            string text = label;
            if (textArray_ != null)
            {
                // The language is read from ApplicationLanguage on every call, so switching
                // languages affects the next lookup without reloading.
                string language = Singleton<ApplicationLanguage>.Instance.Language;
                if (initialized_)
                {
                    if (!string.IsNullOrEmpty(label))
                    {
                        Dictionary<string, string> register = textArray_[(int)type];
                        string key = string.Format("{0}-{1}", label, language);
                        if (register.ContainsKey(key))
                        {
                            text = register[key];

                            if (!string.IsNullOrEmpty(text))
                            {
                                // Arguments are substituted only into non-empty text; an empty
                                // stored text comes back empty.
                                text = parser_.Parse(text, args);
                            }

                            // With the check enabled every resolved text is wrapped, so OK becomes
                            // $OK$, while labels that were not found stay unwrapped.
                            if (AppConfig.LocalizeCheckEnabled) text = string.Format("${0}$", text);
                        }
                    }
                }
            }
            return text;
        }
        /// <summary>
        /// GetSystemText
        /// </summary>
        /// <param name="label"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string GetSystemText(string label, params object[] args)
        {
            return GetText(LocalizeTextManager.Type.System, label, args);
        }
        /// <summary>
        /// GetUIText
        /// </summary>
        /// <param name="label"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string GetUIText(string label, params object[] args)
        {
            return GetText(LocalizeTextManager.Type.UI, label, args);
        }
        /// <summary>
        /// GetUIText
        /// </summary>
        /// <param name="label"></param>
        /// <param name="font"></param>
        /// <param name="size"></param>
        /// <param name="max"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string GetUIText(string label, Font font, int size, int max, params object[] args)
        {
            return GetText(LocalizeTextManager.Type.UI, label, args);
        }
        const char k_SeparatorChar = ' ';
        /// <summary>
        /// エントリーポイント
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textComponent"></param>
        /// <param name="maxWidth"></param>
        /// <returns></returns>
        public string LineBreakText(string text, Text textComponent, int maxWidth)
        {
            // Font, size and style are taken from the Text component itself, so measuring uses the
            // settings the component draws with.
            return LineBreakText(text, textComponent.font, textComponent.fontSize, textComponent.fontStyle, maxWidth);
        }
        public string LineBreakText(string text, Font font, int size, FontStyle fontStyle, int maxWidth)
        {
            // Only English text is wrapped; for any other language the input comes back unchanged.
            if (Singleton<ApplicationLanguage>.Instance.Language != "en") return text;
            // Splits on ASCII and full-width spaces and drops empty pieces, so words are rejoined
            // with single ASCII spaces or line breaks. Text made only of spaces is returned as is.
            var splitData = text.Split(new string[] { " ", "　" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitData.Length == 0) return text;
            string sendText = splitData[0];
            // A single word is returned without being measured, and it is not broken even if it is
            // wider than maxWidth.
            if (splitData.Length <= 1) return sendText;
            int from = GetWidthOfMessage(sendText, font, size, fontStyle);
            for (int i = 1; i < splitData.Length; i++)
            {
                // from counts the width of the current line, each word measured with its leading
                // space; after a break it restarts at the width of the word that begins the line.
                from += GetWidthOfMessage(" " + splitData[i], font, size, fontStyle);
                // A word with any character other than ASCII or full-width letters and digits,
                // such as "Hello," or "don't", always stays on the current line. Its width still
                // counts, so the next plain word may break.
                if (Regex.IsMatch(splitData[i], "[^0-9a-zA-Z０-９ａ-ｚＡ-Ｚ]"))
                {
                    sendText += " " + splitData[i];
                }
                else if (from > maxWidth)
                {
                    // Example with maxWidth 100, where "Hello" measures 40, " world" 50 and " foo"
                    // 30. After world, from is 90, so world stays on the line. Adding foo gives
                    // 120, so foo starts a new line and from restarts at the width of "foo" alone.
                    sendText += "\n" + splitData[i];
                    from = GetWidthOfMessage(splitData[i], font, size, fontStyle);
                }
                else
                {
                    sendText += " " + splitData[i];
                }
            }

            return sendText;
        }
        int GetWidthOfMessage(string text, Font font, int size, FontStyle fontStyle)
        {
            // The width is the sum of each character's advance at the given size and style, after
            // the glyph is requested so that GetCharacterInfo has data for it.
            int maxWidth = 0;
            CharacterInfo characterInfo = new CharacterInfo();
            foreach (var c in text.ToCharArray())
            {
                //この文字が使用されることをマークする
                font.RequestCharactersInTexture(c.ToString(), size, fontStyle);
                //文字の表示情報を取得する
                font.GetCharacterInfo(c, out characterInfo, size);
                // 切り出し幅分を足す
                maxWidth += characterInfo.advance;
            }
            return maxWidth;
        }

        #region Utility
        /// <summary>
        /// SetTexts
        /// </summary>
        /// <param name="localizeTexts"></param>
        /// <param name="labels"></param>
        public void SetTexts(Transform root, LocalizeTextManager.Type type, Text[] localizeTexts, string[] labels)
        {
            // Nothing is set when either array is null or when there are more Text components than
            // labels; labels beyond the last component are ignored.
            if (localizeTexts != null && labels != null)
            {
                if (localizeTexts.Length <= labels.Length)
                {
                    for (int i = 0; i < localizeTexts.Length; i++)
                    {
                        Text text = localizeTexts[i];
                        // A null slot is skipped, and labels stay paired to components by index.
                        if (text != null)
                        {
                            if (AppConfig.LocalizeCheckEnabled)
                            {
                                // Builds a name from the hierarchy path and logs an error when the
                                // label is not a substring of it. Root Profile(Clone) with child
                                // Title Text gives Profile(Clone)/Title Text, which becomes
                                // text_ui_profile_titletext. Underscores are stripped before
                                // slashes become underscores, so the only underscores left mark
                                // hierarchy levels.
                                string path2 = GetPath(root, text.transform);
                                path2 = path2.Replace("(Clone)", "");
                                path2 = path2.Replace(" ", "");
                                path2 = path2.Replace("_", "");
                                path2 = path2.Replace("(", "");
                                path2 = path2.Replace(")", "");
                                path2 = path2.Replace("/", "_");
                                path2 = path2.ToLower();
                                path2 = "text_ui_" + path2;
                                if (path2.IndexOf(labels[i]) < 0)
                                {
                                    Debug.LogError(string.Format("The localization link is different. {0}", labels[i]));
                                }
                            }
                            string label = labels[i];
                            // A label that is not found ends up shown as the label itself, through
                            // GetText's fallback.
                            string txt = GetText(type, label);
                            text.text = txt;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// SetUITexts
        /// </summary>
        /// <param name="localizeTexts"></param>
        /// <param name="labels"></param>
        public void SetUITexts(Transform root, Text[] localizeTexts, string[] labels)
        {
            SetTexts(root, LocalizeTextManager.Type.UI, localizeTexts, labels);
        }
        /// <summary>
        /// GetPath
        /// </summary>
        /// <param name="root"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        string GetPath(Transform root, Transform transform)
        {
            // Names are collected from the transform upward and include root once it is reached.
            // If root is null or not an ancestor, the walk runs to the top of the hierarchy. The
            // list is then joined in reverse, giving root-first paths such as Canvas/Panel/Label.
            List<string> parts = new List<string>();
            string path = "";
            while (transform != null)
            {
                parts.Add(transform.name);
                if (root != null && root == transform)
                {
                    break;
                }
                transform = transform.parent;
            }
            for (int i = parts.Count - 1; i >= 0; --i)
            {
                if (string.IsNullOrEmpty(path))
                {
                    path = parts[i];
                }
                else
                {
                    path = string.Format("{0}/{1}", path, parts[i]);
                }
            }
            return path;
        }
        #endregion
        /// <summary>
        /// One dictionary per Type value, mapping label-language keys to text; null until
        /// Initialize runs.
        /// </summary>
        Dictionary<string, string>[] textArray_;
        /// <summary>
        /// GetText uses this to substitute the caller's arguments into the stored text.
        /// </summary>
        LanguageParser parser_ = new LanguageParser();

        #endregion
    }
}
