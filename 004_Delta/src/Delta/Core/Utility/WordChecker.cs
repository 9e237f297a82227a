/*
 * Downloads comma-separated NG word and white word lists from two server endpoints on Awake, and
 * uses them to check or censor text. Verify masks white words, then reports whether any NG word
 * remains, ignoring case. Replace normalises newlines, strips formatting tags and swaps white
 * words for numbered placeholders. It then masks NG words with one * per character and puts the
 * white words back with string.Format. Both give false or an empty string until both lists have
 * loaded. Static helpers also mask URLs against the event web-filtering lists, join and split
 * @`-delimited fields, and classify characters.
 */
using iw.Component;
using iw.Ui.Common.Api;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Delta.VtClient;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Network.Container;

namespace Delta.Core.Utility
{
    /// <summary>
    /// NGワード・ホワイトワードによる文字列チェック
    /// </summary>
    public class WordChecker : MonoBehaviour
    {
        /// <summary>
        /// Relative path appended to WebRequestManager.URL; the response body is split on commas.
        /// </summary>
        private static readonly string API_GET_NG_WORDS = "csv/ng_words";

        /// <summary>
        /// Stays null until its download succeeds, and becomes an empty array when the server
        /// returns empty text; while null, Verify returns false and Replace returns "".
        /// </summary>
        private string[] ngWords;

        private static readonly string API_GET_WHITE_WORDS = "csv/white_words";

        private string[] whWords;

        /// <summary>
        /// Field separator used by AddFieldString and SplitFieldString; Verify rejects text
        /// containing it, and Replace keeps only the text before it.
        /// </summary>
        private static readonly string DELIMITER = "@`";

        /// 置換する文字
        public static readonly string REPLACEMENT_STRING = "*";

        /// <summary>
        /// Holds white words in placeholder order for a single Replace call: WhiteTemp appends to
        /// it, and EvacuationCheck consumes and clears it.
        /// </summary>
        private List<string> tempWords = new List<string>();

        /// 改行コード
        public const string NewlineCode = @"\r\n|\n|\r";
        /// <summary>
        /// 装飾タグ [ b,i, color, size ]
        /// <para>
        /// ※ タグジェネレーターなどが対応してないと動かないので、
        /// <br/>
        /// こちらが指定しても意味はあまりないが、一応確認しておく
        /// </para>
        /// </summary>
        public const string Tags = @"(</?)(b|i|color|size)(=.*)?(>)";

        /// インスタンス
        private static WordChecker instance_ = null;

        /// <summary>
        /// Any WordChecker that wakes, including the one Instance creates, starts both downloads
        /// and survives scene loads; Awake does not assign instance_, which only Instance sets.
        /// </summary>
        private void Awake()
        {
            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            //download NG & WHITE Words
            GetWords();
        }

        public static WordChecker Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = FindObjectOfType(typeof(WordChecker)) as WordChecker;
                    if (instance_ == null)
                    {
                        var wordChecker = new GameObject("__WordChecker");
                        instance_ = wordChecker.AddComponent<WordChecker>();

                    }
                }
                return instance_;
            }
        }

        /// <summary>
        /// IsNullなど、インスタンスを取得せずに実行する
        /// </summary>
        public static bool isNull { get { return instance_ == null; } }
        #region == 判定の主要な物 ==

        /// <summary>
        /// テキストチェック
        /// </summary>
        /// <param name="_text"></param>
        /// <returns></returns>
        public static bool Verify(string _text)
        {
            // 単語リスト取得出来ているか
            if (Instance.whWords == null ||
                Instance.ngWords == null)
            {
                //単語リスト取得に失敗しました
                Debug.LogWarning("WordChecker.Verify Not found word list.");
                // While either list is still downloading or has failed, text is treated as not
                // passing.
                return false;
            }

            // Nullチェック
            if (null == _text)
            {
                // なんか引数が変なのでNGとみなす
                Debug.LogWarning("WordChecker.Verify Is null.");
                return false;
            }

            // 分割用文字列が入っていた
            if (_text.Contains(DELIMITER))
            {
                Debug.LogWarning("WordChecker.Verify Delimiter in the string.");
                return false;
            }

            // White words are replaced with * before the NG test, so an NG word found only inside
            // a white word is not flagged. For example, with white word abcd and NG word bc,
            // xabcdx becomes x*x and passes.
            var exclude = string.Empty;
            // NG判定ホワイトリストチェック
            Instance.White(_text, REPLACEMENT_STRING, ref exclude);
            // NG判定NGワードチェック
            return !Instance.Ng(exclude);
        }

        /// <summary>
        /// 実際の文字列に自動修正をかける
        /// </summary>
        /// <param name="_text"></param>
        /// <returns></returns>
        public static string Replace(string _text)
        {
            // Stays empty for unloaded lists or null or empty input, and is otherwise filled by
            // NgToUnderprint.
            string result = "";

            // 単語リスト取得出来ているか
            if (Instance.whWords == null ||
                Instance.ngWords == null)
            {
                //単語リスト取得に失敗しました
                Debug.LogWarning("WordChecker.Verify Not found word list.");
                return result;
            }

            // Nullチェック
            if (string.IsNullOrEmpty(_text))
            {
                // なんか引数が変なのでNGとみなす
                Debug.LogWarning("WordChecker.Verify Is null or empty.");
                return result;
            }

            // 分割用文字列が入っていた
            if (_text.Contains(DELIMITER))
            {
                // Only the first field is kept; for example, hi@`there becomes hi.
                string[] temp = SplitFieldString(_text);
                if (temp != null)
                {
                    _text = temp.Length != 0 ? temp[0] : string.Empty;
                }
            }

            var exclude = string.Empty;

            // Steps run in this order. For example, a\r\nb becomes a\nb, then gains a leading
            // newline to give \na\nb, and then tags are removed before the word checks.
            _text = UnifyNewlineCode(_text);
            _text = IncludeNewlineCode(_text);
            _text = RemoveTag(_text);

            // NGホワイトリストチェック
            Instance.WhiteTemp(_text, ref exclude);
            // NGワードチェック
            Instance.NgToUnderprint(exclude, REPLACEMENT_STRING, ref result);

            return Instance.EvacuationCheck( result);

        }

        /// <summary>
        /// ホワイトリストチェック
        /// </summary>
        /// <param name="_text"></param>
        /// <param name="_result"></param>
        /// <returns></returns>
        private bool White(string _text, string _repword, ref string _result)
        {
            // The bool only says whether any white word matched; Verify ignores it and uses the
            // replaced text in _result.
            if (null == whWords)
            {
                Debug.LogError("WordChecker.White Not Found white words.");
                return false;
            }

            _result = _text;

            // NGチェック
            int checkCount = 0;
            int wordWidth = whWords.Length;
            for (int i = 0; i < wordWidth; ++i)
            {
                // Words are replaced one after another, so each later white word is matched
                // against text already changed by earlier ones.
                if (_result.Contains(whWords[i]))
                {
                    _result = _result.Replace(whWords[i], _repword);
                    checkCount++;
                }
            }

            return checkCount > 0;
        }

        /// <summary>
        /// NGワードリストチェック
        /// </summary>
        /// <param name="_text">検査する文字列</param>
        /// <returns></returns>
        private bool Ng(string _text)
        {
            if (null == ngWords)
            {
                Debug.LogError("WordChecker.Ng Not found ng words.");
                return false;
            }

            // NGワード検査
            int hitCount = 0;
            int count = ngWords.Length;
            for (int i = 0; i < count; ++i)
            {
                // NGワードと完全一致はアウト
                if (_text.IndexOf(ngWords[i], StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    ++hitCount;
                }
            }

            // 引っかかったワードがある
            return (hitCount > 0);
        }
        #endregion

        #region == 置き換えの主要な物 ==

        /// <summary>
        /// 改行の文字を共通化する
        /// </summary>
        private static string UnifyNewlineCode(string _textMessage)
        {
            // The alternation tries \r\n first, so a CRLF pair becomes one \n rather than two.
            return Regex.Replace(_textMessage, NewlineCode, ("\n"));
        }

        /// <summary>
        /// 改行文字がない場合、改行を入れる
        /// </summary>
        private static string IncludeNewlineCode(string _textMessage)
        {
            string textMessage = _textMessage;
            // Only text that contains a newline but does not already start with one gets a leading
            // \n; single-line text is unchanged.
            if (textMessage.Contains("\n") && !textMessage.StartsWith("\n"))
            {
                textMessage = "\n" + textMessage;
            }
            return textMessage;
        }

        /// <summary>
        /// 指定したタグを除外する
        /// </summary>
        /// <param name="_textMessage"></param>
        /// <returns></returns>
        private static string RemoveTag(string _textMessage)
        {
            // Removes opening and closing b, i, color and size tags, including forms with an =
            // value such as a color tag.
            return Regex.Replace(_textMessage, Tags, string.Empty);
        }

        /// <summary>
        /// URLを判定して、WebFilteringの状況によって置き換えをする
        /// </summary>
        /// <param name="_textMessage"></param>
        /// <param name="_replaceWord"></param>
        /// <returns></returns>
        public static string ReplaceUnavailableURL(string _textMessage, string _replaceWord)
        {
            string str = _textMessage;

            // Matches http or https followed by printable ASCII with at least one dot; a match
            // ends at a space or any non-ASCII character.
            MatchCollection matchCollect = Regex.Matches(str, "https?://(?:[!-~]+\\.)+[!-~]+");

            var info = SingletonMonoBehaviour<IW_Bridge>.Instance.eventWebFilteringInfo;
            // When there is no filtering info, URLs are left unmasked.
            if (info == null)
            {
                return str;
            }

            foreach (Match m in matchCollect)
            {
                bool blackHit = false;
                foreach (var b in info.blackList)
                {
                    if (m.Value.Contains(b))
                    {
                        blackHit = true;
                        break;
                    }
                }

                // An empty whitelist lets every URL through the white check; otherwise the URL
                // must contain some whitelist entry. A blacklist hit masks the URL either way.
                bool whiteHit = (info.whiteList.Length == 0);
                foreach (var w in info.whiteList)
                {
                    if (m.Value.Contains(w))
                    {
                        whiteHit = true;
                        break;
                    }
                }

                if (blackHit || !whiteHit)
                {
                    var replaceString = "";
                    // Every occurrence of the URL is replaced, ignoring case, with one replace
                    // word per character; a 20-character URL with * becomes 20 asterisks.
                    var replaceTarget = Regex.Escape(m.Value);
                    foreach (var n in Enumerable.Range(0, m.Value.Length))
                    {
                        replaceString += _replaceWord;
                    }
                    str = Regex.Replace(str, replaceTarget, replaceString, RegexOptions.IgnoreCase);
                }
            }

            return str;
        }

        /// <summary>
        /// NGホワイトリストチェック（一次置換）
        /// </summary>
        /// <param name="_text"></param>
        /// <param name="_result"></param>
        /// <returns></returns>
        private void WhiteTemp(string _text, ref string _result)
        {
            if (null == whWords)
            {
                Debug.LogError("WordChecker.White Not Found white words.");
                return;
            }

            // Braces are doubled so that string.Format in EvacuationCheck turns them back into
            // single braces, and braces typed by the user are not read as placeholders.
            _result = _text.Replace("{", "{{").Replace("}", "}}");
            // NGチェック
            int count = whWords.Length;
            int checkCount = 0;
            for (int i = 0; i < count; ++i)
            {
                if (_result.Contains(whWords[i]))
                {
                    // The placeholder number matches the word's index in tempWords. For example,
                    // with white words ab and cd, the text ab cd becomes {0} {1} and tempWords
                    // becomes [ab, cd].
                    _result = _result.Replace(whWords[i], "{" + checkCount.ToString() + "}");
                    tempWords.Add(whWords[i]);
                    ++checkCount;
                }
            }
        }

        /// <summary>
        /// ホワイトリストチェック（メイン）
        /// </summary>
        /// <param name="_text"></param>
        /// <returns></returns>
        private string EvacuationCheck(string _text)
        {
            string result = _text;

            if (null == tempWords)
            {
                Debug.LogError("text Not Found Evacuation words.");
                return result;
            }

            // Format replaces each {n} with tempWords[n] and turns doubled braces back into single
            // ones.
            result = string.Format(result, tempWords.ToArray());
            // Clearing restarts numbering at {0} for the next Replace call.
            tempWords.Clear();
           
            return result;
        }


        /// <summary>
        /// NGワードリストチェック（二次置換）
        /// </summary>
        /// <param name="_text">検査する文字列</param>
        /// <returns></returns>
        private void NgToUnderprint(string _text, string _repword, ref string _result)
        {
            if (null == ngWords)
            {
                Debug.LogError("WordChecker.Ng Not found ng words.");
                return;
            }

            _result = _text;
            // NGワード検査
            int count = ngWords.Length;

            for (int i = 0; i < count; ++i)
            {
                // NGワードと完全一致はアウト
                if (_text.IndexOf(ngWords[i], StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    var replaceString = "";
                    foreach (var n in Enumerable.Range(0, ngWords[i].Length))
                    {
                        replaceString += _repword;
                    }
                    // Regex.Escape makes the NG word match literally; every occurrence is masked
                    // ignoring case, so a 3-character word becomes ***.
                    _result = Regex.Replace(_result, Regex.Escape(ngWords[i]), replaceString, RegexOptions.IgnoreCase);

                    continue;
                }
            }
        }
        #endregion

        public static bool IsCharFullwidth(char c)
        {
            // Printable ASCII 0x20–0x7E and halfwidth katakana 0xFF61–0xFF9F count as half-width;
            // everything else, including tab and other control characters, counts as full-width.
            if ((c >= ' ' && c <= '~') /* ASCII文字 */ ||
                (c >= 0xff61 && c <= 0xff9f) /* 半角カタカナ */) return false; /* 半角 */
            else return true; /* 全角 */
        }

        /// <summary>
        /// NGワードリストを取得（外部API）
        /// </summary>
        /// <returns></returns>
        public void GetWords()
        {
            // Two independent POST coroutines; either may finish first, and each callback fills
            // only its own list.
            var form = new WWWForm();

            StartCoroutine(CoWebRequest(API_GET_NG_WORDS, form,
                text =>
                {
                    // An empty response still sets an empty array, so checks can run with no words
                    // instead of staying blocked.
                    if (!string.IsNullOrEmpty(text))
                    {
                        ngWords = text.Split(',');
                        return;
                    }
                    // 空文字で戻って来たら、空っぽの配列を代入しておく
                    ngWords = new string[0];
                    return;
                },
                (url, errString, responseCode) =>
                {
                    // エラーPopUp表示
                    ErrorPopup.CreateTypeAPI(errString, responseCode);

                    Debug.Log("WordChecker.GetWords WebRequest failed (get_ng_words) url: " + url + " error: " + errString);
                }));

            var White_form = new WWWForm();

            StartCoroutine(CoWebRequest(API_GET_WHITE_WORDS, White_form,
                text =>
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        whWords = text.Split(',');
                        return;
                    }
                    // 空文字で戻って来たら、空っぽの配列を代入しておく
                    whWords = new string[0];
                    return;
                },
                (url, errString, responseCode) =>
                {
                    // エラーPopUp表示
                    ErrorPopup.CreateTypeAPI(errString, responseCode);

                    Debug.Log("WordChecker.GetWords WebRequest failed (get_white_words) url: " + url + " error: " + errString);
                }));
        }

        #region == デバッグコルーチン ==
        /// <summary>
        /// テストケース
        /// </summary>
        /// <returns></returns>
        private IEnumerator CoTest()
        {
            // ワードリスト取得まで待つ
            var wait = false;
            // Polls once per frame until both lists are loaded, then logs Verify results for three
            // sample strings.
            do
            {
                yield return null;
                wait = (whWords == null || ngWords == null);
            } while (wait);

            var exsample1 = Verify("おしえろおしえろオシエロあいうえお");
            Debug.Log("case1: " + exsample1);

            var exsample2 = Verify("えろおしえろオシエロあいうえお");
            Debug.Log("case2: " + exsample2);

            var exsample3 = Verify("教オシエロあいうえお");
            Debug.Log("case3: " + exsample3);
        }
        #endregion

        #region == 内部処理 ==

        /// <summary>
        /// 通信（汎用）
        /// </summary>
        /// <param name="_apiName"></param>
        /// <param name="_form"></param>
        /// <param name="_success"></param>
        /// <param name="_failure"></param>
        /// <returns></returns>
        private IEnumerator CoWebRequest(string _apiName, WWWForm _form = null,
            Action<string> _success = null, Action<string, string,int> _failure = null)
        {
            var url = WebRequestManager.URL + _apiName;
            var text = "";
            // Sends a POST with the given form, even an empty one, to the base URL plus the API
            // path.
            UnityWebRequest request = UnityWebRequest.Post(url, _form);
            yield return request.SendWebRequest();

            var responseCode =(int)request.responseCode ;

            // Success means neither an HTTP error status nor a network error was reported.
            if (!request.isHttpError && !request.isNetworkError)
            {
                if (request.downloadHandler != null)
                {
                    // When the handler text is empty, the raw bytes are passed through
                    // WebRequest.PreParseResponse instead.
                    if (request.downloadHandler.text == ""||request.downloadHandler.text == null)
                    {
                        text = WebRequest.PreParseResponse(request.downloadHandler.data);
                    }
                    else
                    {
                        text = request.downloadHandler.text;
                    }
                }

                if (_success != null)
                {
                    // The success callback receives an empty string when there is no download
                    // handler.
                    _success(text);
                }
            }
            else
            {
                if (_failure != null)
                {
                    _failure(url, request.error,responseCode);
                }
            }
        }


        /// <summary>
        /// byte列変換ラッパー
        /// </summary>
        /// <param name="s">変換したい文字</param>
        /// <returns>文字列のbyte値</returns>
        public static byte[] GetBytes(string s)
        {
            // Encodes as UTF-8 without a byte-order mark.
            return new System.Text.UTF8Encoding(false)?.GetBytes(s);
        }

        /// <summary>
        /// 渡された文字列を連結する
        /// </summary>
        /// <param name="target">連結したい元の文字列</param>
        /// <param name="value">連結したい文字列</param>
        public static void AddFieldString(ref string target, string value)
        {
            // When target is null or empty, value is not added and target stays unchanged.
            if (!string.IsNullOrEmpty(target))
            {
                target += DELIMITER + value;
            }
        }

        /// <summary>
        /// 渡された文字列を分割する
        /// </summary>
        /// <param name="value">分割したい文字列</param>
        /// <returns>分割したstring配列</returns>
        public static string[] SplitFieldString(string value)
        {
            // Empty fields are kept: a@`@`b gives a, an empty string, and b. Text without the
            // delimiter, including null, is returned as a single-element array.
            if (!string.IsNullOrEmpty(value) && value.Contains(DELIMITER))
            {
                return value.Split(new string[] { DELIMITER }, StringSplitOptions.None);
            }
            return new string[] { value };
        }

        /// <summary>
        /// 描画可能か
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public static bool IsDisplayable(char character)
        {
            // Control characters, line and paragraph separators, and space characters return
            // false; every other category, such as letters or symbols, returns true.
            var unicodeCategory = char.GetUnicodeCategory(character);
            if (unicodeCategory == System.Globalization.UnicodeCategory.Control)
            {
                return false;
            }
            if (unicodeCategory == System.Globalization.UnicodeCategory.LineSeparator ||
                unicodeCategory == System.Globalization.UnicodeCategory.ParagraphSeparator ||
                unicodeCategory == System.Globalization.UnicodeCategory.SpaceSeparator)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
