using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// ローカライズテキストのレコード
    /// </summary>
    [Table("localize_text")]
    public class LocalizeTextRecord : IMasterDataRecord
    {
        /// <summary>
        /// ラベル名
        /// </summary>
        public string label { get; set; }

        /// <summary>
        /// 翻訳された文字列
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// 文字列化したデータを返却
        /// </summary>
        public string RecordString()
        {
            // A null label or text is written as empty by string.Format.
            return string.Format("label:{0} text:{1}", label, text);
        }
    }
}
