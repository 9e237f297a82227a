/*
 * Wraps a single TouchScreenKeyboard in static state. Open creates the keyboard and stores it, and
 * callers then poll IsEnd, GetCurrentText or GetResultString to follow the input. Opening again
 * while one keyboard is visible is refused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Webview
{
    //ソフトウェアキーボード制御クラス
    public class SoftwareKeyboard
    {
        //ソフトウェアキーボードの状態を持つ
        static private TouchScreenKeyboard touchScreenKeyboard_;
        /// <summary>
        /// The setter lets other code replace or clear the stored keyboard, which changes what
        /// every other method here reports.
        /// </summary>
        static public TouchScreenKeyboard touchScreenKeyboard
        {
            get { return touchScreenKeyboard_; }
            set { touchScreenKeyboard_ = value; }
        }

        //OpenXRでアクティブになっていたらキーボードは出ない
        //XRを使う場合は別途対処必要
        static public bool Open(string initText, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
        {
            if (!TouchScreenKeyboard.isSupported)
            {
                //ソフトウェアキーボードが使えない機種ならfalseを返却
                Debug.Log("ソフトウェアキーボード未サポート");
                return false;
            }
            if (TouchScreenKeyboard.visible)
            {
                //既にキーボードが表示されている場合はfalseを返却
                Debug.Log("ソフトウェアキーボード表示済み");
                return false;
            }
            // The keyboard is kept so that later calls can read its status and text.
            touchScreenKeyboard_ = TouchScreenKeyboard.Open
            (
                initText,
                keyboardType
            );
            return true;
        }

        //キーボードが表示されていない時にtrueを返却
        static public bool IsEnd()
        {
            if (null == touchScreenKeyboard_)
            {
                return true;
            }
            // Any status other than Visible counts as ended, for example Done or Canceled.
            if (touchScreenKeyboard_.status != TouchScreenKeyboard.Status.Visible)
            {
                return true;
            }
            return false;
        }

        //現在のテキストを取得
        static public string GetCurrentText()
        {
            if ( null == touchScreenKeyboard_ ) return "";
            return touchScreenKeyboard_.text;
        }

        static public string GetResultString()
        {
            // キーボード入力完了を判定する
            if ( null == touchScreenKeyboard_ ) return "";
            // Only a Done status yields text. A canceled keyboard returns an empty string, the
            // same as empty input.
            if (touchScreenKeyboard_.status == TouchScreenKeyboard.Status.Done)
            {
                return GetCurrentText();
            }
            return "";
        }
        //キーボードが存在するかどうか
        static public bool IsExist()
        {
            return null != touchScreenKeyboard_;
        }

        //現在のキーボードの状態を取得
        static public TouchScreenKeyboard.Status GetCurrentStatus()
        {
            // There is no null check here, so call IsExist first; before Open this would throw.
            return touchScreenKeyboard_.status;
        }
    }
}
