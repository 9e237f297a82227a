/*
 * Keeps one clickable regex pattern for a hypertext component. OnClick stores the pattern, color
 * and callback as the only entry. When the base class calls AddListeners, every match of that
 * pattern in the current text is registered as a clickable span through the base OnClick overload
 * that takes an index and a length. Initialized installs a URL pattern whose clicks open the
 * matched address.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Hypertext {
    /// <summary>
    /// 正規表現を使用してハイパーテキストを扱うクラス。
    /// </summary>
    public class RegexHypertext : HypertextBase {
        /// <summary>
        /// [!-~] covers every printable ASCII character except space, so a match ends at whitespace
        /// or at a non-ASCII character.
        /// </summary>
        private readonly string RegexUrl = @"https?://(?:[!-~]+\.)+[!-~]+";
        private readonly Color UrlColor = Color.cyan;
        private readonly List<Entry> entries = new List<Entry>();

        /// <summary>
        /// 指定された正規表現パターンに一致する部分をクリックした際のイベントを登録する。
        /// </summary>
        /// <param name="regexPattern">クリックイベントのトリガーとなる正規表現パターン。</param>
        /// <param name="onClick">正規表現パターンに一致する部分がクリックされた際のコールバック関数。関数は、クリックされた要素を受け取る。</param>
        /// <remarks>このメソッドは、指定されたイベントを登録する際に、<see cref="Color"/>プロパティの値を適用する。</remarks>
        public void OnClick(string regexPattern, Action<string> onClick) {
            OnClick(regexPattern, color, onClick);
        }

        /// <summary>
        /// 指定された正規表現パターンに一致する部分をクリックした際のイベントを登録する。
        /// </summary>
        /// <param name="regexPattern">クリックイベントのトリガーとなる正規表現パターン。</param>
        /// <param name="color">クリックイベントの色。</param>
        /// <param name="onClick">正規表現パターンに一致する部分がクリックされた際のコールバック関数。関数は、クリックされた要素を受け取る。</param>
        public void OnClick(string regexPattern, Color color, Action<string> onClick) {
            // A null or empty pattern or a null callback is ignored, and the current entry stays
            // in place.
            if (string.IsNullOrEmpty(regexPattern) || onClick == null) return;

            // 重複を防ぐ
            entries.Clear();
            // The list was just cleared, so each call replaces the previous registration and only
            // the latest pattern is matched.
            entries.Add(new Entry(regexPattern, color, onClick));
        }

        /// <summary>
        /// 現在登録されている全てのクリックイベントを削除する。
        /// </summary>
        public override void RemoveListeners() {
            base.RemoveListeners();
            // After this, AddListeners registers nothing until OnClick is called again.
            entries.Clear();
        }

        /// <inheritdoc/>
        protected override void AddListeners() {
            foreach (var entry in entries) {
                foreach (Match match in Regex.Matches(text, entry.RegexPattern)) {
                    OnClick(match.Index, match.Value.Length, entry.Color, entry.Callback);
                }
            }
        }

        public void Initialized() {
            // This replaces any pattern registered earlier, and a later OnClick call replaces it
            // in turn.
            OnClick(RegexUrl, UrlColor, url => Application.OpenURL(url));
        }

        private struct Entry {
            public readonly string RegexPattern;
            public readonly Color Color;
            public readonly Action<string> Callback;
            public Entry(string regexPattern, Color color, Action<string> callback) => (RegexPattern, Color, Callback) = (regexPattern, color, callback);
        }
    }
}
