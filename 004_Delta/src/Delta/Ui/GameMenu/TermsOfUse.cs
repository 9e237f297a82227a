/*
 * Holds one terms-of-use text, its title and body, with flags marking that fetching has started
 * and that it has finished.
 */
using System;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Newtonsoft.Json;

namespace Delta.Ui.GameMenu
{
    [System.Serializable]
    public class TermsOfUse
    {
        [Header("取得開始フラグ")]
        public bool gettingNowFlag = false;
        [Header("取得完了フラグ")]
        public bool getFlag = false;

        [Header("タイトル")]
        public string title = "";
        [Header("本文")]
        public string body = "";
    }
}
