/*
 * Holds one row of the mst_avatar_coordinate master table for SQLite4Unity3d. The Table attribute
 * binds the class to that table, and the Column attribute binds id to the mst_avatar_coordinate_id
 * column; the other properties use their own names as column names. A row pairs a name, gender and
 * thumbnail with one avatar part ID per slot: tops, bottoms, socks, shoes and eight accessory
 * slots, with start and end strings for when it is public. The dates stay raw strings; nothing
 * here parses them. IMasterDataRecord is the constraint that InventoryManager's master-data
 * helpers put on record types.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// アバターコーディネートデータのレコード部分
    /// </summary>
    [Table("mst_avatar_coordinate")]
    public class AvatarCoordinateRecord : IMasterDataRecord
    {
        /// <summary>ユニークID</summary>
        [Column("mst_avatar_coordinate_id")]
        public int id { get; set; }
        /// <summary>名称</summary>
	    public string name { get; set; }
        /// <summary>性別</summary>
	    public int gender { get; set; }
        /// <summary>サムネイル名</summary>
	    public string thumbnail_name { get; set; }
        /// <summary>アバターパーツID(トップス)</summary>
	    public int mst_avatar_parts_tops_id { get; set; }
        /// <summary>アバターパーツID(ボトムス)</summary>
	    public int mst_avatar_parts_bottoms_id { get; set; }
        /// <summary>アバターパーツID(靴下)</summary>
	    public int mst_avatar_parts_socks_id { get; set; }
        /// <summary>アバターパーツID(シューズ)</summary>
	    public int mst_avatar_parts_shoes_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー頭)</summary>
	    public int mst_avatar_parts_accessory_head_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー顔)</summary>
	    public int mst_avatar_parts_accessory_face_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー胸)</summary>
	    public int mst_avatar_parts_accessory_chest_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー背)</summary>
	    public int mst_avatar_parts_accessory_back_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー右腕)</summary>
	    public int mst_avatar_parts_accessory_right_arm_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー左腕)</summary>
	    public int mst_avatar_parts_accessory_left_arm_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー右耳)</summary>
	    public int mst_avatar_parts_accessory_right_ear_id { get; set; }
        /// <summary>アバターパーツID(アクセサリー左耳)</summary>
	    public int mst_avatar_parts_accessory_left_ear_id { get; set; }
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
            // Joins labels and values into one flat line. The ints go through ToString and the
            // strings are appended as they are, and string concatenation treats null as empty
            // text. So a missing name, thumbnail or date prints its label followed by nothing
            // instead of throwing; for example, id 12 with a null name begins "id: 12 name:
            // gender:".
            return "id: " + this.id.ToString() +
                " name: " + this.name +
                " gender: " + this.gender.ToString() +
                "thumbnail_name" + this.thumbnail_name +
                " mst_avatar_parts_tops_id: " + this.mst_avatar_parts_tops_id.ToString() +
                " mst_avatar_parts_bottoms_id: " + this.mst_avatar_parts_bottoms_id.ToString() +
                " mst_avatar_parts_socks_id: " + this.mst_avatar_parts_socks_id.ToString() +
                " mst_avatar_parts_shoes_id: " + this.mst_avatar_parts_shoes_id.ToString() +
                " mst_avatar_parts_accessory_head_id: " + this.mst_avatar_parts_accessory_head_id.ToString() +
                " mst_avatar_parts_accessory_face_id: " + this.mst_avatar_parts_accessory_face_id.ToString() +
                " mst_avatar_parts_accessory_chest_id: " + this.mst_avatar_parts_accessory_chest_id.ToString() +
                " mst_avatar_parts_accessory_back_id: " + this.mst_avatar_parts_accessory_back_id.ToString() +
                " mst_avatar_parts_accessory_right_arm_id: " + this.mst_avatar_parts_accessory_right_arm_id.ToString() +
                " mst_avatar_parts_accessory_left_arm_id: " + this.mst_avatar_parts_accessory_left_arm_id.ToString() +
                " mst_avatar_parts_accessory_right_ear_id: " + this.mst_avatar_parts_accessory_right_ear_id.ToString() +
                " mst_avatar_parts_accessory_left_ear_id: " + this.mst_avatar_parts_accessory_left_ear_id.ToString() +
                " public_started: " + this.public_started +
                " public_ended: " + this.public_ended;
        }
    }
}
