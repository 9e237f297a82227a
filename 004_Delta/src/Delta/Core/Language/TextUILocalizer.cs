/*
 * Unity component that replaces the contents of a UI Text with localized text. The text already in
 * the component is used as the label, and the font can optionally be swapped by name. Lookup goes
 * through ApplicationLanguage, and nothing changes until it reports that it is set up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Core.Language
{
    public class TextUILocalizer : MonoBehaviour
    {
        [Header("Font名(記載がない場合はTextに設定されているFontそのまま)")]
        public string fontName;
        [Header("Textには言語ラベルを記入してください。")]
        public Text text;
        [Header("基本的にはUIを指定してください。(DG用コンポーネントの為、基本SystemとかMasterは使わない想定")]
        public Localizer.Type type = Localizer.Type.UI;

        private void Start()
        {
            // The Text's current content serves as the label, so the component must hold a label,
            // not display text, when Start runs.
            SetText(fontName, type, text.text);
        }

        /// <summary>
        /// 表示文言の設定
        /// </summary>
        /// <param name="_type">文言カテゴリ</param>
        /// <param name="_label">文言ラベル</param>
        /// <param name="_args">置換文字列</param>
        public void SetText(Localizer.Type _type, string _label, params object[] _args)
        {
            SetText(fontName, _type, _label, _args);
        }

        /// <summary>
        /// 表示文言の設定
        /// </summary>
        /// <param name="_fontName">フォント名</param>
        /// <param name="_type">文言カテゴリ</param>
        /// <param name="_label">文言ラベル</param>
        /// <param name="_args">置換文字列</param>
        public void SetText(string _fontName, Localizer.Type _type, string _label, params object[] _args)
        {
            if (text == null)
            {
                // Falls back to a Text on the same GameObject when none has been assigned.
                Reset();
            }

            if (text == null)
            {
                Debug.LogWarning("TextUILocalizer: Text Component not found");
                return;
            }

            // If the language is not set up, the call returns after a warning and the label stays
            // on screen; Start does not try again.
            if (!ApplicationLanguage.Instance.IsSetup)
            {
                Debug.LogWarning("TextUILocalizer: ApplicationLanguage is not Setup");
                return;
            }

            if (!string.IsNullOrEmpty(_fontName))
            {
                var font = LanguageFont.Instance.GetFont(_fontName);
                if (font != null)
                    text.font = font;
            }

            text.text = ApplicationLanguage.Instance.Localiz.GetText(_type, _label, _args);
        }

        private void Reset()
        {
            text = this.GetComponent<Text>();
        }
    }
}
