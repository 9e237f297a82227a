/*
 * A single ranking entry in the ranking list. It holds the references that RankingUIController
 * fills in: the rank text, the callback holder, four state images and a Button. LocalizeTexts
 * hands its serialized Text array and the names of the TEXT_UI_MOVEBOOTHICON enum to the
 * localization manager.
 */
using UnityEngine;
using UnityEngine.UI;


using Delta.Sound;

using IwSdk.Component;
using IwSdk.Component.SaveData;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;

/// <summary>
/// RankingIconの画像クラスにそえるプログラム
/// </summary>
public class RankingIcon : MonoBehaviour
{
    /// <summary>
    /// MAX_ equals the number of real entries before it, which is two.
    /// </summary>
    [System.Serializable]
    public enum SPRITE_TYPE
    {
        BTN_ENABLE,
        BTN_DISABLE,

        MAX_
    }

    [System.Serializable]
    public class SPRITE_INFO
    {
        /// <summary>
        /// Each entry pairs a sprite with a string and a text color, gray by default.
        /// </summary>
        public Sprite image = null;                 // スプライトイメージ
        public string id = string.Empty;            // スプライトにわたす文字
        public Color textColor = Color.gray;        // テキストの色
    }

    [Header("ブース名テキスト")]
    public Text boothText;              // ブース名表記

    [Header("ボタンのコールバック用クラス")]
    public UiColliderCallbacker bottonCool;

    [Header("アイコン画像")]
    public Image iconImage; // 通常背景

    [Header("アイコン画像ハイライト")]
    public Image iconImageHighlighted; // ハイライト背景

    [Header("アイコン画像押下")]
    public Image iconImagePressed; // 押下背景

    [Header("アイコン画像禁止")]
    public Image iconImageDisable; // 禁止背景

    [Header("ボタン")]
    public Button button;   //ボタン

    /// <summary>
    /// Entries are edited in the inspector; nothing in this class reads them.
    /// </summary>
    [SerializeField]
    public SPRITE_INFO[] sprInfo = null;

    //-------------------------------------
    // レイアウト調整で使用する
    //-------------------------------------
    [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHICON))]
    private Text[] localizeTexts;

    //-------------------------------------
    // 言語切替制御
    //-------------------------------------
    public void LocalizeTexts()
    {
        // The enum names are passed in declaration order alongside the array that is labelled by
        // the same enum.
        Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHICON)));
    }
}
