/*
 * Holds one row of mst_avatar_preset_body for SQLite4Unity3d. Table names the table and Column
 * maps id onto mst_avatar_preset_body_id, while the other properties map by their own names. Each
 * row gives a gender, a thumbnail and int correction values for head_size, around_the_chest, bust,
 * waist, arm_length, arm_thickness, torso_length, sholder_width, hip_size, pelvic_width,
 * foot_length and foot_thickness, with start and end dates as strings. The scale and range of the
 * corrections are not set here; the ints are carried as they are stored.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// アバタープリセット補正データのレコード部分
    /// </summary>
    [Table("mst_avatar_preset_body")]
    public class AvatarPresetBodyRecord : IMasterDataRecord
    {
        /// <summary>ユニークID</summary>
        [Column("mst_avatar_preset_body_id")]
        public int id { get; set; }
        /// <summary>サムネイル名</summary>
	    public string thumbnail_name { get; set; }
        /// <summary>性別</summary>
	    public int gender { get; set; }
        /// <summary>頭補正</summary>
	    public int head_size { get; set; }
        /// <summary>胸囲補正</summary>
	    public int around_the_chest { get; set; }
        /// <summary>胸部補正</summary>
	    public int bust { get; set; }
        /// <summary>ウエスト補正</summary>
	    public int waist { get; set; }
        /// <summary>腕長補正</summary>
	    public int arm_length { get; set; }
        /// <summary>腕太さ補正</summary>
	    public int arm_thickness { get; set; }
        /// <summary>胴体長補正</summary>
	    public int torso_length { get; set; }
        /// <summary>肩幅補正</summary>
	    public int sholder_width { get; set; }
        /// <summary>ヒップサイズ補正</summary>
	    public int hip_size { get; set; }
        /// <summary>骨盤幅補正</summary>
	    public int pelvic_width { get; set; }
        /// <summary>足長補正</summary>
	    public int foot_length { get; set; }
        /// <summary>足太さ補正</summary>
	    public int foot_thickness { get; set; }
        /// <summary>配信開始日</summary>
	    public string public_started { get; set; }
        /// <summary>配信終了日</summary>
	    public string public_ended { get; set; }

        /// <summary>
        /// 文字列化したデータを返却
        /// </summary>
        /// <returns>レコード情報</returns>
        public string RecordString()
        {
            // Joins a label and value for each property into one line in a fixed order. The int
            // corrections use ToString, and null strings such as thumbnail_name or the dates come
            // out as empty text because concatenation treats null that way.
            return "id: " + this.id.ToString() +
                " thumbnail_name: " + this.thumbnail_name +
                " gender: " + this.gender.ToString() +
                " head_size: " + this.head_size.ToString() +
                " around_the_chest: " + this.around_the_chest.ToString() +
                " bust: " + this.bust.ToString() +
                " waist: " + this.waist.ToString() +
                " arm_length: " + this.arm_length.ToString() +
                " arm_thickness: " + this.arm_thickness.ToString() +
                " torso_length: " + this.torso_length.ToString() +
                " sholder_width: " + this.sholder_width.ToString() +
                " hip_size: " + this.hip_size.ToString() +
                " pelvic_width: " + this.pelvic_width.ToString() +
                " foot_length: " + this.foot_length.ToString() +
                " foot_thickness: " + this.foot_thickness.ToString() +
                " arm_thickness: " + this.arm_thickness.ToString() +
                " public_started: " + this.public_started + 
                " public_ended: " + this.public_ended;
        }
    }
}
