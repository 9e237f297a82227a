/*
 * A popup that only holds inspector references for RankingUIController and RankingUIManager. It
 * has two parallel sets, content with boothObj and contentLarge with boothObjLarge, for the 2D and
 * large layouts. SetRanking shows one set and hides the other. LocalizeTexts passes its labelled
 * Text array to the localization manager.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;

//--------------------------------------------
// ランキング表示するウィンドウ
//--------------------------------------------
public class RankingWindow : PopupBase
{
    //---------------------
    // Inspector管理
    //---------------------
    [Header("使用するランキングアイコンPrefab")]
    [SerializeField]
    public GameObject rankingIcon;

    /// <summary>
    /// Shown only in the 2D layout; RankingUIManager assigns its callback.
    /// </summary>
    [Header("閉じるボタン")]
    [SerializeField]
    public UiColliderCallbacker closeButton;

    [Header("更新ボタン")]
    [SerializeField]
    public UiColliderCallbacker updateButton;

    /// <summary>
    /// Hidden at the start of every SetRanking and shown again only when the tag has a background.
    /// </summary>
    [Header("差し替え画像の親フレーム")]
    [SerializeField]
    public GameObject backGroundImageParent;

    [Header("差し替え画像")]
    [SerializeField]
    public Image backGroundImage;

    /// <summary>
    /// Its RectTransform height, after a forced layout rebuild, sets the world scale of the large
    /// layout.
    /// </summary>
    [Header("ウィンドウ土台画像")]
    [SerializeField]
    public Image baseWindowImage;

    /// <summary>
    /// Needs a RankingIcon component with rank text and callback holder for ConstructSelf to fill
    /// it.
    /// </summary>
    [Header("自分表示欄")]
    [SerializeField]
    public GameObject myselfIcon;

    [Header("タイトル表示")]
    [SerializeField]
    public Text titleText;

    [Header("ランキングアイコン親")]
    [SerializeField]
    public Transform content;

    [Header("ブース一覧オブジェクト")]
    [SerializeField]
    public GameObject boothObj;

    [Header("ランキングアイコン親(ラージ)")]
    [SerializeField]
    public Transform contentLarge;

    [Header("ブース一覧オブジェクト(ラージ)")]
    [SerializeField]
    public GameObject boothObjLarge;

    //-------------------------------------
    // レイアウト調整で使用する
    //-------------------------------------
    [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW))]
    private Text[] localizeTexts;

    //-------------------------------------
    // 言語切替制御
    //-------------------------------------
    public void LocalizeTexts()
    {
        // Same scheme as RankingIcon, with the window's own enum.
        Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW)));
    }
}
