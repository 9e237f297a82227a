/*
 * Holds one row of mst_house for SQLite4Unity3d. Table names the table and Column maps id to
 * mst_house_id; the other properties keep their own names as columns. A row gives a base's name,
 * sort order, thumbnail and model name, the IDs of its initial floor, wall, roof and door, a
 * relocation price with its payment type, a furniture cap, and the maximum x, y and z sizes as
 * floats. The counts, prices and IDs here are uint while id stays int, so those fields cannot hold
 * negative values.
 */
using SQLite4Unity3d;
using UnityEngine;

namespace Delta.Network.Master
{
    /// <summary>
    /// ハウジングベースデータのレコード部分
    /// </summary>
    [Table("mst_house")]
    public class HousingHouseRecord : IMasterDataRecord
    {
        /// <summary>ユニークID</summary>
        [Column("mst_house_id")]
        public int id { get; set; }
        /// <summary>名称</summary>
	    public string name { get; set; }
        /// <summary>ソートNo</summary>
	    public uint sort_no { get; set; }
        /// <summary>サムネイル名</summary>
	    public string thumbnail_name { get; set; }
        /// <summary>Unityのモデル名</summary>
	    public string model_name { get; set; }
        /// <summary>初期床ID</summary>
	    public uint init_floor_id { get; set; }
        /// <summary>初期塀ID</summary>
	    public uint init_wall_id { get; set; }
        /// <summary>初期屋根ID</summary>
	    public uint init_roof_id { get; set; }
        /// <summary>初期扉ID</summary>
	    public uint init_door_id { get; set; }
        /// <summary>移設価格</summary>
        public uint relocation_price { get; set; }
        /// <summary>支払い方法</summary>
	    public uint payment_type { get; set; }
        /// <summary>設置可能最大家具数</summary>
	    public uint max_furniture_num { get; set; }
        /// <summary>x方向の最大サイズ[m]</summary>
	    public float size_x { get; set; }
        /// <summary>y方向の最大サイズ[m]</summary>
	    public float size_y { get; set; }
        /// <summary>z方向の最大サイズ[m]</summary>
	    public float size_z { get; set; }
        /// <summary>削除されたベースか</summary>
	    public bool is_deleted { get; set; }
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
            // Joins each label with its value into one string. Uint values print as digits,
            // is_deleted prints as True or False, and the float sizes follow the current culture,
            // so 2.5 may print as 2,5 where a comma is the decimal separator.
            return "id: " + this.id.ToString() +
                "name: " + this.name +
                "sort_no: " + this.sort_no.ToString() +
                "thumbnail_name: " + this.thumbnail_name +
                "model_name: " + this.model_name +
                "init_floor_id: " + this.init_floor_id.ToString() +
                "init_wall_id: " + this.init_wall_id.ToString() +
                "init_roof_id: " + this.init_roof_id.ToString() +
                "init_door_id: " + this.init_door_id.ToString() +
                "relocation_price: " + this.relocation_price.ToString() +
                "payment_type: " + this.payment_type.ToString() +
                "max_furniture_num: " + this.max_furniture_num.ToString() +
                "size_x: " + this.size_x.ToString() +
                "size_y: " + this.size_y.ToString() +
                "size_z: " + this.size_z.ToString() +
                "is_deleted: " + this.is_deleted.ToString() +
                "public_started: " + this.public_started +
                "public_ended: " + this.public_ended;
        }
    }
}
