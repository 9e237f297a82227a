using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージスクロールのビュー.
    /// </summary>
    public class DMLogGridScrollView : GridScrollView<DMLogGridScrollCell, DMLogGridScrollData> { }
}
