/// <summary>
/// マスターデータをここに記述してください
/// </summary>

using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// Maps mst_event_preset but declares no properties, so no column values are read into it;
    /// RecordString gives an empty string.
    /// </summary>
    [Table("mst_event_preset")]
    public class EventPresetRecord : IMasterDataRecord
    {
        public string RecordString()
		{
			return "";
		}
    }

    /// <summary>
    /// Columns with a Column attribute are read into the renamed property; profile, value and
    /// rarity have none, so their column names equal the property names.
    /// </summary>
    [Table("mst_item")]
    public class ItemRecord : IMasterDataRecord
    {
        /// <summary>
        /// item_id is the primary key, so each id appears once in this table.
        /// </summary>
        [PrimaryKey]
        [Column("item_id")]
        public int id { get; set; }

        [Column("item_category")]
        public int category { get; set; }

        /// <summary>
        /// The item_name column is read into name.
        /// </summary>
        [Column("item_name")]
        public string name { get; set; }

        public string profile { get; set; }

        public int value { get; set; }

        [Column("effect_name")]
        public string effectName { get; set; }

        [Column("icon_name")]
        public string iconName { get; set; }

        [Column("sort_no")]
        public int sortNo { get; set; }

        /// <summary>
        /// 公開判定用権限パラメータ
        ///
        /// 1:キャラクター開発期間中の確認用
        /// 2:通常アクセス
        /// 8:インターネットカフェ対応用特別アクセス権限
        /// 1024:キャラクター開発ファイル（研究用、開発者用）
        /// </summary>
        [Column("public_grade")]
        public int publicGrade { get; set; }

        /// <summary>
        /// 公開開始日時
        /// </summary>
        [Column("public_started")]
        public string publicStarted { get; set; }
        /// <summary>
        /// 公開終了日時
        /// </summary>
        [Column("public_ended")]
        public string publicEnded { get; set; }

        //レア度（0=Normal,1=Rare,2=SuperRare）
        public int rarity { get; set; }
        //贈答可能フラグ
        [Column("is_can_present")]
        public bool isPresent { get; set; }
        //売却可能フラグ
        [Column("is_can_trade")]
        public bool isTrade { get; set; }
        //露店売買可能フラグ
        [Column("is_can_stall")]
        public bool isStall { get; set; }
        //販売価格（デフォルト）
        [Column("sale_price")]
        public int price { get; set; }
        //保持可能数
        [Column("possess_limit")]
        public int possessLimit { get; set; }

        /// <summary>
        /// Lists id through publicEnded; rarity, the three trade flags, price and possessLimit are
        /// left out.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id + " category: " + category + " name: " + name + " profile: " + profile + " value: " +
            value + " effectName: " + effectName + " iconName: " + iconName + " sortNo: " + sortNo + " publicGrade: " +
            publicGrade + " publicStarted: " + publicStarted + " publicEnded: " + publicEnded;
        }
    }

    //アイテムセット
    [Table("mst_item_set")]
    public class ItemSetRecord : IMasterDataRecord
    {
        //セット内のアイテムID
        [Column("mst_item_set_id")]
        public int id { get; set; }

        //アイテムセットグループID
        [Column("item_set_id")]
        public int groupId { get; set; }

        /// <summary>
        /// Each row carries three separate target ids (item, avatar part and housing part) next to
        /// one category value.
        /// </summary>
        [Column("mst_category")]
        public int category { get; set; }

        [Column("mst_item_id")]
        public int itemId { get; set; }

        /// <summary>
        /// mst_avatar_parts_id is the same column name that AvatarPartsRecord reads into its id.
        /// </summary>
        [Column("mst_avatar_parts_id")]
        public int avatarId { get; set; }

        /// <summary>
        /// housingId is read from the table but left out of RecordString.
        /// </summary>
        [Column("mst_housing_parts_id")]
        public int housingId { get; set; }

        //セット内の数
        public int num { get; set; }

        [Column("public_grade")]
        public int publicGrade { get; set; }

        /// <summary>
        /// Start and end times stay raw strings; nothing in these records parses them.
        /// </summary>
        [Column("public_started")]
        public string publicStarted { get; set; }
        [Column("public_ended")]
        public string publicEnded { get; set; }

        /// <summary>
        /// Labels id as setId and groupId as id, and omits housingId.
        /// </summary>
        public string RecordString()
        {
            return "setId: " + id + " id: " + groupId + " category: " + category + " itemId: " + itemId
                + " avatarId: " + avatarId + " num: " + num + " publicGrade: " + publicGrade + " publicStarted: "
                + publicStarted + " publicEnded: " + publicEnded;
        }

    }

    /// <summary>
    /// Keyed by mst_category_id, read into an unsigned category_id; the large and small category
    /// ids are long.
    /// </summary>
    [Table("mst_category")]
    public class CategoryRecord : IMasterDataRecord
    {

        //大カテゴリID
        [PrimaryKey]
        [Column("mst_category_id")]
        public uint category_id { get; set; }

        //大カテゴリID
        public long category_large_id { get; set; }
        //小カテゴリID
        public long category_small_id { get; set; }
        //公開グレード
        [Column("public_grade")]
        public int publicGrade { get; set; }
        //公開開始日時
        [Column("public_started")]
        public string publicStarted { get; set; }
        //公開終了日時
        [Column("public_ended")]
        public string publicEnded { get; set; }

        /// <summary>
        /// name, icon_name, sort and delete_flg have no Column attribute, so they map to columns of
        /// the same names.
        /// </summary>
        public string name { get; set; }
        public string icon_name { get; set; }
        public int sort { get; set; }
        public bool delete_flg { get; set; }

        /// <summary>
        /// Prints only category_id and name, under large-category labels.
        /// </summary>
        public string RecordString()
        {
            return "item_category_large_id: " + category_id + "item_category_large_name:" + name;
        }
    }
    
    [Table("mst_emote")]
    public class EmoteMasterRecord : IMasterDataRecord
    {
        /// <summary>
        /// emote_id has no Column attribute, so the key column is also named emote_id.
        /// </summary>
        [PrimaryKey]
        public int emote_id { get; set; }

        public string name { get; set; }

        public string icon_name { get; set; }

        /// <summary>
        /// The column asset_bundle_name is read into assetbundle_name, without the middle
        /// underscore.
        /// </summary>
        [Column("asset_bundle_name")]
        public string assetbundle_name { get; set; }

        public string motion_name { get; set; }

        public string effect_name { get; set; }

        public bool is_use_free { get; set; }

        public bool is_on_chair { get; set; }

        public float effect_end_time { get; set; }

        public int sort_no { get; set; }

        /// <summary>
        /// 公開開始日時
        /// </summary>
        [Column("public_started")]
        public string publicStarted { get; set; }
        /// <summary>
        /// 公開終了日時
        /// </summary>
        [Column("public_ended")]
        public string publicEnded { get; set; }

        /// <summary>
        /// Leaves out name, the two flags, effect_end_time, sort_no and the public times.
        /// </summary>
        public string RecordString()
        {
            return "emote_id: " + emote_id + " icon_name: " + icon_name + " assetbundle_name: " + assetbundle_name + " motion_name: " + motion_name + " effect_name: " + effect_name;
        }
    }

    /// <summary>
    /// Has no PrimaryKey attribute; mst_avatar_parts_id is read into id.
    /// </summary>
    [Table("mst_avatar_parts")]
    public class AvatarPartsRecord :IMasterDataRecord
    {
        /// <summary>mst_category_id of each kind of avatar part and colour palette.</summary>
        public enum Category
        {
            /// <summary>
            /// Body is 1 and each later member adds one, so Hair is 3, Tops 11 and
            /// AccessoryRightArm 20.
            /// </summary>
            Body = 1, Face, Hair, Eyebrow, Eyelash, Pupil, EyeShadow, Lip, Cheek, FacePaint,
            Tops, Bottoms, Socks, Shoe, AccessoryHead, AccessoryFace, AccessoryEar, AccessoryChest, AccessoryBack, AccessoryRightArm,
        }

        [Column("mst_avatar_parts_id")]
        public int id { get; set; }
        /// <summary>
        /// Holds the kind of part, in the numbering the Category enum describes, for example 3 for
        /// Hair.
        /// </summary>
        public int mst_category_id { get; set; }
        public string name { get; set; }
        public string profile { get; set; }
        public int gender { get; set; }
        public string asset_name { get; set; }
        public string thumbnail_name { get; set; }
		/// <summary>
		/// Holds a value of mst_avatar_view_parts_id, the column AvatarViewPartsRecord reads into
		/// its id.
		/// </summary>
		public int mst_avatar_view_parts_id { get; set; }
        public int rarity { get; set; }
        public bool is_can_present { get; set; }
        public bool is_can_trade { get; set; }
        public bool is_can_stall { get; set; }
        public int sale_price { get; set; }
        public int possess_limit { get; set; }
        public string public_started { get; set; }
        public string public_ended { get; set; }
        /// <summary>
        /// Lists every property in declaration order.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id + " mst_category_id: " + mst_category_id + " name: " + name + " profile: " + profile + 
                " gender: " + gender + " asset_name: " + 
                asset_name + " thumbnail_name: " + thumbnail_name + " mst_avatar_view_parts_id: " + mst_avatar_view_parts_id +
                " rarity: " + rarity + " is_can_present: " + is_can_present + " is_can_trade: "
                + is_can_trade + " is_can_stall: " + is_can_stall + " sale_price: " + sale_price +
                " possess_limit: " + possess_limit + " public_started: " + public_started + " public_ended: " + public_ended;
        }
    }
    /// <summary>
    /// Skin rows carry separate face and body texture names and one colour palette reference.
    /// </summary>
    [Table("mst_avatar_parts_skin")]
    public class AvatarSkinPartsRecord : IMasterDataRecord
    {
        [Column("mst_avatar_parts_skin_id")]
        public int id { get; set; }
        public string name { get; set; }
        public string profile { get; set; }
        public int gender { get; set; }
        public string face_texture_name { get; set; }
        public string body_texture_name { get; set; }

        /// <summary>
        /// Holds a value of mst_color_palette_id, the column ColorPaletteRecord reads into its id.
        /// </summary>
        public int mst_color_palette_id { get; set; }
        public string public_started { get; set; }
        public string public_ended { get; set; }
        /// <summary>
        /// Lists every property in declaration order.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id + " name: " + name + " profile: " + profile + " gender: " + gender + " face_texture_name: " +
                face_texture_name + " body_texture_name: " +
                body_texture_name + " mst_color_pallete_id: " + mst_color_palette_id + " public_started: " + public_started 
                + " public_ended: " + public_ended;
        }

    }

    [Table("mst_avatar_view_parts")]
    public class AvatarViewPartsRecord :IMasterDataRecord
    {
        [Column("mst_avatar_view_parts_id")]
        public int id { get; set; }
        /// <summary>
        /// Six bool columns, one each for hair, face, tops, bottoms, socks and shoes;
        /// AvatarPartsRecord has a column of the same name as this record's id column.
        /// </summary>
        public bool view_parts_hair { get; set; }
        public bool view_parts_face { get; set; }
        public bool view_parts_tops { get; set; }
        public bool view_parts_bottoms { get; set; }
        public bool view_parts_socks { get; set; }
        public bool view_parts_shoes { get; set; }
        public string public_started { get; set; }
        public string public_ended { get; set; }
        public string RecordString()
        {
            return "id: " + id + " view_parts_hair: " + view_parts_hair + " view_parts_face: " + view_parts_face +
                " view_parts_tops: " + view_parts_tops + " view_parts_bottoms: " + view_parts_bottoms + 
                " view_parts_socks: " + view_parts_socks +
                " view_parts_shoes: " + view_parts_shoes + " public_started: " + public_started + " public_ended: " + public_ended;
        }
    }

    [Table("mst_color")]
    public class ColorRecord : IMasterDataRecord
    {
        [Column("mst_color_id")]
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The colour code is kept as the raw string from the table.
        /// </summary>
        public string color_code { get; set; }
        public string public_started { get; set; }
        public string public_ended { get; set; }
        /// <summary>
        /// Lists all five properties, with color_code before name.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id + " color_code: " + color_code + " name: " + name + " public_started: " + public_started + " public_ended: " + public_ended;
        }
    }

    [Table("mst_color_palette")]
    public class ColorPaletteRecord : IMasterDataRecord
    {
        [Column("mst_color_palette_id")]
        public int id { get; set; }
        /// <summary>
        /// The Category enum's doc comment says mst_category_id also numbers colour palette kinds.
        /// </summary>
        public int mst_category_id { get; set; }
        /// <summary>
        /// Base, light and dark are three separate colour references per palette row; ColorRecord
        /// reads its key column mst_color_id into id.
        /// </summary>
        public int mst_base_color_id { get; set; }
        public int mst_light_color_id { get; set; }
        public int mst_dark_color_id { get; set; }
        public string public_started { get; set; }
        public string public_ended { get; set; }
        public string RecordString()
        {
            // Lists all seven properties in declaration order.
            return "id: " + id + " mst_category_id: " + mst_category_id + " mst_base_color_id: " + mst_base_color_id + " mst_light_color_id: " + mst_light_color_id + " mst_dark_color_id: " + mst_dark_color_id + " public_started: " + public_started + " public_ended: " + public_ended;
        }
    }
}
