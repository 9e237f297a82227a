using UnityEngine.UI;
using UnityEngine;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using Delta.Sound;
using Delta.Core.Language;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Core.Animation.Skeletal;
using Delta.Core.Definition;
using Delta.Core.MasterDB;
using Delta.Core.Page;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// セルの実装
    /// </summary>
    public class SelectFixedPhraseGridScrollCell : GridScrollCell<SelectFixedPhraseGridScrollData>
    {
        /// <summary>
        /// ノード部分のReferenceObject
        /// </summary>
        [SerializeField]
        private NodeFixedPhrase node;


        /// <summary>
        /// 更新
        /// </summary>
        public override void UpdateData(int _index, SelectFixedPhraseGridScrollData _data)
        {
            // All display and selection handling is left to the node.
            base.UpdateData(_index, _data);

            this.node.SetInfo(_data);
        }

    }

    /// <summary>
    /// データの実装
    /// </summary>
    public class SelectFixedPhraseGridScrollData : GridScrollData
    {
        /// <summary>
        /// 選択時
        /// </summary>
        public System.Action<SelectFixedPhraseGridScrollData> selectFunc;

        /// <summary>
        /// データ
        /// </summary>
        public FixedPhraseInfo info = new FixedPhraseInfo();
    }

    /// <summary>
    /// データクラス
    /// </summary>
    public class FixedPhraseInfo
    {
        /// <summary>
        /// ガイドID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// ラベル
        /// </summary>
        public string label { get; set; }

        /// <summary>
        /// タイトル
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 紹介文
        /// </summary>
        public string profile { get; set; }

        /// <summary>
        /// 遷移先のゲートやゲートリストな場合はワールドRoomコードが入る0x00000
        /// </summary>
        public string worldBinaryCode { get; set; }

        /// <summary>
        /// アイテム最大数
        /// </summary>
        public int maxJoin { get; set; }

        /// <summary>
        /// アイテム最小数
        /// </summary>
        public int minJoin { get; set; }
    }

    /// <summary>
    /// ScrollViewの実装
    /// </summary>
    public class SelectFixedPhraseGridScrollView : GridScrollView<SelectFixedPhraseGridScrollCell, SelectFixedPhraseGridScrollData>
    {

    }
}
