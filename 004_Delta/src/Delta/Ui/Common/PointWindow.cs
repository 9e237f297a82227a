/*
 * Holds a popup's references to its close button, background image and frame, title, point and
 * total texts, icon and content, which PointUIManager fills in. LocalizeTexts applies localized
 * strings to localizeTexts.
 */
using IwSdk.Component;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;

using Delta.Core.Language;
using Delta.Core.Const;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Sound;
using Delta.Ui;
using Delta.Ui.Common;

namespace Delta.Ui.Common
{
    public class PointWindow : PopupBase
    {
        [Header("閉じるボタン")]
        [SerializeField]
        public UiColliderCallbacker closeButton;

        [Header("差し替え画像の親フレーム")]
        [SerializeField]
        public GameObject backGroundImageParent;

        [Header("差し替え画像")]
        [SerializeField]
        public Image backGroundImage;

        [Header("ウィンドウ土台画像")]
        [SerializeField]
        public Image baseWindowImage;

        [Header("自分表示欄")]
        [SerializeField]
        public GameObject myselfIcon;

        [Header("タイトル表示")]
        [SerializeField]
        public Text titleText;

        [Header("表示文字列")]
        [SerializeField]
        public Text pointText;

        [Header("総得点文字列")]
        [SerializeField]
        public Text totalText;

        [Header("獲得得点に応じた文字列")]
        [SerializeField]
        public Text earnedPointsReleaseText;

        [Header("ランキングアイコン親")]
        [SerializeField]
        public Transform content; 
        
        [Header("ブース一覧オブジェクト")]
        [SerializeField]
        public GameObject boothObj;

        /// <summary>
        /// Each slot corresponds to a member of the enum, and LocalizeTexts passes the enum names
        /// in the same order.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW))]
        private Text[] localizeTexts;

        public void LocalizeTexts()
        {
            // The names come from Enum.GetNames, which keeps declaration order, so they line up
            // with the slots of the named array.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW)));
        }
    }
}
