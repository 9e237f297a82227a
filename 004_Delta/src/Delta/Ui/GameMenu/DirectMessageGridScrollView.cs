using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージスクロールのビュー.
    /// </summary>
    public class DirectMessageGridScrollView : GridScrollView<DirectMessageGridScrollCell, DirectMessageGridScrollData> { }
}
