/*
 * Shared direct-message helpers, plus a component that opens the right DM popup. DMSwitch keeps
 * the character last passed to SetUserInfo. On Open it shows either the session list or the
 * conversation with that character, and UiColliderDirectMessage buttons reach it through the
 * transform handed out by InitUICollider. PopupDMLog calls InitUICollider, and PopupDirectMessage
 * also calls SetInteractable, CheckMessage, AdjustInputTextWithPC and ErrorSet to lock its buttons
 * and to validate outgoing text. The remaining static members turn Unix-second timestamps into
 * display strings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class DMSwitch : MonoBehaviour
    {

        /// <summary>
        /// Buttons under this object; Awake gives each one this transform so its click can reach
        /// Open.
        /// </summary>
        [SerializeField]
        private UiColliderDirectMessage[] uicol;

        /// <summary>
        /// Popup selectors for Open(int); any other value only logs an error.
        /// </summary>
        public const int DM_POPUP_TYPE_SESSION_LIST = 1;
        public const int DM_POPUP_TYPE_MESSAGE = 2;

        /// <summary>
        /// PopupDirectMessage shows DM_NOTICE_TEXT_BLOCKED in its banner and placeholder when it is
        /// opened with _blockUser set.
        /// </summary>
        public static readonly string DM_NOTICE_TEXT_UNREAD = "未読メッセージ";
        public static readonly string DM_NOTICE_TEXT_BLOCKING = "ブロックしています";
        public static readonly string DM_NOTICE_TEXT_BLOCKED = "ブロックされています";

        /// <summary>
        /// PopupDirectMessage treats a message from the partner with DM_STATUS_USUAL as unread and
        /// requests that it be marked read.
        /// </summary>
        public const int DM_STATUS_USUAL = 1;
        public const int DM_STATUS_READ = 2;
        public const int DM_STATUS_BLOCK = 8;
        public const int DM_STATUS_DELETE = 9;

        /// <summary>
        /// Target of the message popup; ResetUserInfo clears these, after which Open() picks the
        /// session list because isOtherUser is false.
        /// </summary>
        private string characterName = "";
        private string characterUuid = "";
        private bool isOtherUser = false;
        private bool isBlockUser = false;


        private void Awake()
        {

            InitUICollider( uicol, transform );

        }

        public void Open()
        {

            // After SetUserInfo with _isOtherUser true the conversation opens; otherwise the
            // session list opens.
            var popupType = isOtherUser ? DM_POPUP_TYPE_MESSAGE : DM_POPUP_TYPE_SESSION_LIST;
            Open( popupType );
        }

        public void Open( int dmPopupType )
        {
            switch ( dmPopupType )
            {
                case DM_POPUP_TYPE_SESSION_LIST:
                    PopupDMLog.Open();
                    break;

                case DM_POPUP_TYPE_MESSAGE:
                    // Name, uuid and block flag come from the last SetUserInfo; if it was never
                    // called they are empty strings and false.
                    PopupDirectMessage.Open( characterName, characterUuid, isBlockUser );
                    break;

                default:
                    Debug.LogError( "DMSwitch.Open Not found direct message popup type. " + dmPopupType );
                    break;
            }
        }



        public static void InitUICollider( UiColliderDirectMessage[] _uicol, Transform _parent )
        {
            // Null or empty arrays are skipped; Unity's bool conversion also skips unassigned or
            // destroyed entries.
            if ( _uicol != null && 0 < _uicol.Length )
            {
                for ( int i = _uicol.Length, j = 0; j < i; j++ )
                {
                    if ( _uicol[j] )
                    {
                        // Each button stores this parent so its BtAction can look up DMSwitch,
                        // PopupDMLog, PopupDirectMessage or a grid cell on it.
                        _uicol[j].Initialize( _parent );
                    }
                }
            }
        }

        public static void SetInteractable( UiColliderDirectMessage[] _uicol, bool _interactable )
        {

            if ( _uicol != null && 0 < _uicol.Length )
            {
                for ( int i = _uicol.Length, j = 0; j < i; j++ )
                {
                    UiColliderDirectMessage ui = _uicol[j];

                    // Close buttons are never touched, so a locked conversation can still be
                    // closed; entries without a Button component are skipped as well.
                    if ( ui == null || ui.IsButtonState( UiColliderDirectMessage.State.POPUP_CLOSE ) )
                        continue;

                    Button ui_button = ui.GetComponent<Button>();
                    if ( ui_button )
                    {
                        ui_button.interactable = _interactable;
                    }
                }
            }
        }

        public void SetUserInfo( string _characterName, string _characterUuid, bool _isOtherUser, bool _isBlockUser )
        {
            characterName = _characterName;
            characterUuid = _characterUuid;
            isOtherUser = _isOtherUser;
            isBlockUser = _isBlockUser;
        }

        public void ResetUserInfo()
        {
            characterName = "";
            characterUuid = "";
            isOtherUser = false;
            isBlockUser = false;
        }

        public const int ERROR_DM_NONE = 0;
        public const int ERROR_DM_EMPTY_MESSAGE = -101;
        public const int ERROR_DM_LIMIT_CHARACTERS_OVER = -102;
        public const int ERROR_DM_NG_WORD = -103;
        public const int ERROR_DM_CONTINUOUS_INPUT = -104;

        public static int CheckMessage(string _msg)
        {
            // Only the exact empty string counts as empty, so whitespace-only text passes. This
            // method returns only EMPTY_MESSAGE, LIMIT_CHARACTERS_OVER or NONE; the other codes
            // reach ErrorSet from elsewhere.
            if (_msg == string.Empty) return ERROR_DM_EMPTY_MESSAGE;
            // The limit of 10000 is in width units as counted by IsLimitCharactersOver, not in
            // characters.
            if (IsLimitCharactersOver(_msg, 10000)) return ERROR_DM_LIMIT_CHARACTERS_OVER;

            return ERROR_DM_NONE;
        }

        private static bool IsLimitCharactersOver(string _str, int _limit)
        {
            // Fullwidth characters, as judged by WordChecker.IsCharFullwidth, add 2 and all others
            // add 1. For example, 5000 fullwidth characters total 10000 and pass, while 5001 total
            // 10002 and fail, as do 10001 halfwidth ones. Counting goes per UTF-16 char, so each
            // half of a surrogate pair is judged on its own.
            int count = 0;
            if (_str.Length > 0)
            {
                foreach (char c in _str.ToCharArray())
                {
                    if (WordChecker.IsCharFullwidth(c))
                    {
                        count += 2;
                    }
                    else
                    {
                        count++;
                    }
                }
            }

            return count > _limit;
        }

        /// <summary>
        /// PCの時限定で、
        /// 「SHIFTと改行が同時に押された時になぜかEnterが2個押されたような挙動になってしまう」
        /// という現象に対処する
        /// </summary>
        public static string AdjustInputTextWithPC(string text)
        {
            // Other devices get the text back unchanged.
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Pc)
            {
                return text;
            }

            var dest = text;

            // Text of even length made of two identical halves is cut to its first half. For
            // example, "abab" becomes "ab" and "aa" becomes "a", while "aba" and "abcd" are
            // returned as they are. The check applies to any such text, not only to doubled line
            // breaks.
            if (text.Length > 1 && 0 == text.Length % 2)
            {
                var length = text.Length / 2;
                if (text.Substring(0, length) == text.Substring(length, length))
                {
                    dest = text.Substring(0, length);
                }

            }

            return dest;
        }





        public static void ErrorSet( int _dmerr )
        {
            // ERROR_DM_NONE and any unlisted code show nothing; each listed error code opens an
            // error popup with its own localized text.
            switch ( _dmerr )
            {
                case ERROR_DM_NONE:
                    break;
                case ERROR_DM_EMPTY_MESSAGE:
                    ErrorPopup.CreateTypeLocaliz( "text_system_error_dmswitch_1", "ERROR" );
                    break;
                case ERROR_DM_LIMIT_CHARACTERS_OVER:
                    ErrorPopup.CreateTypeLocaliz( "text_system_error_dmswitch_2", "ERROR" );
                    break;
                case ERROR_DM_NG_WORD:
                    ErrorPopup.CreateTypeLocaliz( "text_system_error_dmswitch_3", "ERROR" );
                    break;
                case ERROR_DM_CONTINUOUS_INPUT:
                    ErrorPopup.CreateTypeLocaliz( "text_system_error_dmswitch_4", "ERROR" );
                    break;
            }
        }




        /// <summary>
        /// Unix epoch in UTC, the base that ToDateTime adds seconds to.
        /// </summary>
        static readonly DateTime UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

        /// <summary>
        /// unixタイムからDateTimeに変換(LocalTime)
        /// </summary>
        public static DateTime ToDateTime( long unixTime )
        {
            // unixTime is in seconds; the UTC result is shifted into the device's time zone, so
            // the same value can fall on a different day on different devices.
            var utc = UnixEpoch.AddSeconds( unixTime );
            return utc.ToLocalTime();
        }


        /// <summary>
        /// 曜日を短縮文字で取得
        /// </summary>
        public static string DayOfWeek_ja( DateTime dt )
        {
            // The initial value is replaced for each of the seven DayOfWeek values, and the result
            // is one fixed Japanese character whatever the app language.
            string youbi = "o";

            switch ( dt.DayOfWeek )
            {
                case DayOfWeek.Sunday:
                    youbi = "日";
                    break;
                case DayOfWeek.Monday:
                    youbi = "月";
                    break;
                case DayOfWeek.Tuesday:
                    youbi = "火";
                    break;
                case DayOfWeek.Wednesday:
                    youbi = "水";
                    break;
                case DayOfWeek.Thursday:
                    youbi = "木";
                    break;
                case DayOfWeek.Friday:
                    youbi = "金";
                    break;
                case DayOfWeek.Saturday:
                    youbi = "土";
                    break;
            }

            return youbi;
        }

        /// <summary>
        /// 曜日をローカライズ文字で取得
        /// </summary>
        public static string DayOfWeek_full( DateTime dt )
        {
            // Same mapping as DayOfWeek_ja, but each day is looked up in the localized UI texts,
            // with keys numbered 1 to 7 from Sunday to Saturday.
            string youbi = "o";

            switch ( dt.DayOfWeek )
            {
                case DayOfWeek.Sunday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_1" );
                    break;
                case DayOfWeek.Monday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_2" );
                    break;
                case DayOfWeek.Tuesday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_3" );
                    break;
                case DayOfWeek.Wednesday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_4" );
                    break;
                case DayOfWeek.Thursday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_5" );
                    break;
                case DayOfWeek.Friday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_6" );
                    break;
                case DayOfWeek.Saturday:
                    youbi = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_2_7" );
                    break;
            }

            return youbi;
        }


        /// <summary>
        /// Thresholds in seconds: one minute, one hour, one day, two days and seven days.
        /// </summary>
        const long T1M = 60L;
        const long T1H = 3600L;
        const long T24H = 86400L;
        const long T48H = 172800L;
        const long T168H = 604800L;
        /// <summary>
        /// 送信された時間から経過時間を算出して表示用の時間を取得
        /// </summary>
        public static string GetDisplayTime( long sendTime, long elapsedTime )
        {
            // 1週間以上は日付
            if ( elapsedTime >= T168H )
            {
                // Branches run from the longest threshold down and the first match wins. For
                // example, elapsedTime 700000 shows sendTime's local date, 200000 its weekday and
                // 90000 the fixed one-day text. In .NET format strings, "/" is replaced by the
                // current culture's date separator.
                return ToDateTime( sendTime ).ToString( "yyyy/MM/dd" );
            }
            // 2日以上は曜日
            else if ( elapsedTime >= T48H )
            {
                return DayOfWeek_full( ToDateTime( sendTime ) );
            }
            // 1日以上は固定文言
            else if ( elapsedTime >= T24H )
            {
                return Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_3_1" );
            }
            // 1時間以上は「%d 時間前」
            else if ( elapsedTime >= T1H )
            {
                // Integer division truncates: 7200 gives 2, and 7199 gives 1, not 2.
                return string.Format( Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_4_1" ), ( elapsedTime / T1H ).ToString() );
            }
            // 1分以上は「%d 分前」
            else if ( elapsedTime >= T1M )
            {
                // For example, 150 seconds gives 2, because the leftover 30 seconds are dropped.
                return string.Format( Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_5_1" ), ( elapsedTime / T1M ).ToString() );
            }
            // それ以下は「%d 秒前」
            else
            {
                // Anything under 60, including negative values, lands here and is formatted
                // unchanged.
                return string.Format( Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_dmswitch_6_1" ), ( elapsedTime ).ToString() );
            }
        }



    }

}
