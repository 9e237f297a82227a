namespace IwSdk.Component.Area
{
    using UnityEngine;

    /// <summary>
    /// 拡声器エリアコンポーネント
    /// </summary>
    public class IW_LoudSpeakerArea : IW_AreaBase
    {
        /// <summary>
        /// 無効な値
        /// </summary>
        public const int INVALID_ID = -1;
        /// <summary>
        /// ＩＤ値最小
        /// </summary>
        public const int ID_MIN = 00;
        /// <summary>
        /// ＩＤ値最大
        /// </summary>
        public const int ID_MAX = 99;
        /// <summary>
        /// 無効なチャンネル値
        /// </summary>
        public const int INVALID_MIC = 00;
        /// <summary>
        /// チャンネル値最小
        /// </summary>
        public const int MIC_MIN = 01;
        /// <summary>
        /// チャンネル値最大
        /// </summary>
        public const int MIC_MAX = 05;
        /// <summary>
        /// エリア名の最大
        /// </summary>
        public const int AREANAME_MAX = 20;

        /// <summary>
        /// 拡声器エリアＩＤ
        /// </summary>
        [SerializeField]
        private int id_ = INVALID_ID;
        /// <summary>
        /// 同時発話数
        /// </summary>
        [SerializeField]
        private int max_ = 5;
        /// <summary>
        /// 拡声器エリアの名前
        /// </summary>
        [SerializeField]
        private string name_ = "";

        /// <summary>
        /// エリアＩＤを取得
        /// </summary>
        public int Id { get { return id_; } }

        /// <summary>
        /// 同時発話数を取得
        /// </summary>
        public int Max { get { return max_; } }

        /// <summary>
        /// 拡声器エリアの名前を取得
        /// </summary>
        public string Name { get { return name_; } }
    }
}
