/*
 * Holds one row of mst_housing_item for SQLite4Unity3d. Table names the table, Column maps id to
 * mst_housing_item_id, and the other properties map by their own names. A row holds a housing
 * item's category, name, thumbnail, description, sort order and rarity, int flags for presenting,
 * trading and stall sale, its sale price, holding limit and public grade, bool placement flags for
 * interior, object and terrain kinds at floor, rack, wall and hang positions, and size, gimmick,
 * action and prefab values. The present, trade, stall and is_deleted flags are ints, while the
 * placement flags are bools.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// ハウジングアイテム（インテリア）データのレコード部分
    /// </summary>
    [Table("mst_housing_item")]
    public class HousingInteriorRecord : IMasterDataRecord
    {
        /// <summary>ユニークID</summary>
        [Column("mst_housing_item_id")]
        public int id { get; set; }
        /// <summary>カテゴリ</summary>
	    public int mst_category { get; set; }
        /// <summary>アイテム名</summary>
	    public string name { get; set; }
        /// <summary>サムネイル名</summary>
	    public string thumbnail_name { get; set; }
        /// <summary>アイテム説明文</summary>
	    public string profile { get; set; }
        /// <summary>ソートNo</summary>
	    public int sort_no { get; set; }
        /// <summary>レアリティ</summary>
	    public int rarity { get; set; }
        /// <summary>他ユーザーへのプレゼント可能か</summary>
	    public int is_can_present { get; set; }
        /// <summary>取引所に売りに出せるか</summary>
	    public int is_can_trade { get; set; }
        /// <summary>露店に売りに出せるか</summary>
	    public int is_can_stall { get; set; }
        /// <summary>売却価格</summary>
	    public int sale_price { get; set; }
        /// <summary>所持上限数</summary>
	    public int possess_limit { get; set; }
        /// <summary>公開範囲(公開グレード)</summary>
	    public int public_grade { get; set; }
        /// <summary>有効期限</summary>
	    public string expiration_date { get; set; }
        /// <summary>配置フラグ(底付け)</summary>
	    public bool is_set_bottom { get; set; }
        /// <summary>配置フラグ(床インテリア)</summary>
	    public bool is_interior_floor { get; set; }
        /// <summary>配置フラグ(棚インテリア)</summary>
	    public bool is_interior_rack { get; set; }
        /// <summary>配置フラグ(壁インテリア)</summary>
	    public bool is_interior_wall { get; set; }
        /// <summary>配置フラグ(ぶら下げ)</summary>
	    public bool is_interior_hang { get; set; }
        /// <summary>配置フラグ(床オブジェクト)</summary>
	    public bool is_object_floor { get; set; }
        /// <summary>配置フラグ(壁オブジェクト)</summary>
	    public bool is_object_wall { get; set; }
        /// <summary>配置フラグ(ぶら下げオブジェクト)</summary>
	    public bool is_object_hang { get; set; }
        /// <summary>配置フラグ(床地形)</summary>
	    public bool is_terrain_floor { get; set; }
        /// <summary>配置フラグ(棚地形)</summary>
	    public bool is_terrain_rack { get; set; }
        /// <summary>配置フラグ(壁地形)</summary>
	    public bool is_terrain_wall { get; set; }
        /// <summary>配置フラグ(ぶら下げ地形)</summary>
	    public bool is_terrain_hang { get; set; }
        /// <summary>サイズ</summary>
	    public int size { get; set; }
        /// <summary>発行_アクション種別</summary>
        public int found_action_type { get; set; }
        /// <summary>発行_アクション数</summary>
        public int found_amount { get; set; }
        /// <summary>発動機能種別</summary>
	    public int gimmick_type { get; set; }
        /// <summary>発動機能リソース</summary>
	    public int gimmick_resource { get; set; }
        /// <summary>動作種別</summary>
	    public int action_type { get; set; }
        /// <summary>削除されたアイテムか</summary>
	    public int is_deleted { get; set; }
        /// <summary>配信開始日</summary>
	    public string public_started { get; set; }
        /// <summary>配信終了日</summary>
	    public string public_ended { get; set; }
        /// <summary>Prefabパス</summary>
	    public string prefab_path { get; set; }
        /// <summary>
        /// 文字列化したデータを返却
        /// </summary>
        /// <returns>レコード情報</returns>
        public string RecordString()
        {
            // Joins label and value pairs into one line. The int flags such as is_can_trade print
            // as digits like 1, while the bool placement flags print as True or False, so the two
            // kinds of flag read differently in the output. Null strings such as expiration_date
            // print as empty text.
            return "id:" + this.id.ToString() +
                "mst_category: " + this.mst_category.ToString() +
                "name: " + this.name +
                "thumbnail_name: " + this.thumbnail_name +
                "profile: " + this.profile +
                "sort_no: " + this.sort_no.ToString() +
                "rarity: " + this.rarity.ToString() +
                "is_can_present: " + this.is_can_present.ToString() +
                "is_can_trade: " + this.is_can_trade.ToString() +
                "is_can_stall: " + this.is_can_stall.ToString() +
                "sale_price: " + this.sale_price.ToString() +
                "possess_limit: " + this.possess_limit.ToString() +
                "public_grade: " + this.public_grade.ToString() +
                "expiration_date: " + this.expiration_date +
                "is_set_bottom: " + this.is_set_bottom.ToString() +
                "is_interior_floor: " + this.is_interior_floor.ToString() +
                "is_interior_rack: " + this.is_interior_rack.ToString() +
                "is_interior_wall: " + this.is_interior_wall.ToString() +
                "is_interior_hang: " + this.is_interior_hang.ToString() +
                "is_object_floor: " + this.is_object_floor.ToString() +
                "is_object_wall: " + this.is_object_wall.ToString() +
                "is_object_hang: " + this.is_object_hang.ToString() +
                "is_terrain_floor: " + this.is_terrain_floor.ToString() +
                "is_terrain_rack: " + this.is_terrain_rack.ToString() +
                "is_terrain_wall: " + this.is_terrain_wall.ToString() +
                "is_terrain_hang: " + this.is_terrain_hang.ToString() +
                "size: " + this.size.ToString() +
                "found_action_type: " + this.found_action_type.ToString() +
                "found_amount: " + this.found_amount.ToString() +
                "gimmick_type: " + this.gimmick_type.ToString() +
                "gimmick_resource: " + this.gimmick_resource.ToString() +
                "action_type: " + this.action_type.ToString() +
                "is_deleted: " + this.is_deleted.ToString() +
                "public_started: " + this.public_started +
                "public_ended: " + this.public_ended;
        }
    }
}
