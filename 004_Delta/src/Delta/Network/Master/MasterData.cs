/*
 * Declares the concrete master tables, each naming its database through MasterName and reading one
 * SQLite table type through the base loader. MasterData<T> fixes LoadTable to read the whole table
 * of T, while MasterVersion reads its table directly. Some masters extend ClearRecords to drop
 * caches built from their records. The text masters take their database name from a base name plus
 * a language code and look up strings by label.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// マスターデータの親クラス
    /// </summary>
    public abstract class MasterData<T> : BaseMasterData where T : IMasterDataRecord, new()
    {
        /// <summary>
        /// The whole table is read without any filter, and sealing the method stops subclasses from
        /// replacing this read.
        /// </summary>
        protected sealed override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<T>());
        }
    }

    /// <summary>
    /// バージョンマスター
    /// </summary>
    public class MasterVersion : BaseMasterData
    {
        /// <summary>
        /// MasterVersion derives from BaseMasterData directly, so it supplies its own LoadTable for
        /// MasterVersionRecord.
        /// </summary>
        public override string MasterName { get { return "master_data_version"; } }

        protected sealed override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<MasterVersionRecord>());
        }
    }

    /// <summary>
    /// アイテムマスターデータ.
    /// </summary>
    public class ItemMaster : MasterData<ItemRecord>
    {
        public override string MasterName { get { return "mst_item"; } }

        /// <summary>
        /// The inventory caches are cleared too, because they hold records copied from this master.
        /// </summary>
        public override void ClearRecords()
        {
            base.ClearRecords();
            InventoryMasterManager.Instance.CacheClear();
        }
    }

    /// <summary>
    /// アイテムセットマスターデータ.
    /// </summary>
    public class ItemSetMaster : MasterData<ItemSetRecord>
    {
        public override string MasterName { get { return "mst_item_set"; } }

        public override void ClearRecords()
        {
            base.ClearRecords();
            InventoryMasterManager.Instance.CacheClear();
        }
    }

    /// <summary>
    /// エモートモーションデータ.
    /// </summary>
    public class EmoteMaster : MasterData<EmoteMasterRecord>
    {
        public override string MasterName { get { return "mst_emote"; } }
    }

    /// <summary>
    /// アバターパーツマスター
    /// </summary>
    public class AvatarPartsMaster : MasterData<AvatarPartsRecord>
    {
        public override string MasterName { get { return "mst_avatar_parts"; } }
    }

    /// <summary>
    /// カテゴリマスター
    /// </summary>
    public class CategoryMaster : MasterData<CategoryRecord>
    {
        public override string MasterName { get { return "mst_category"; } }

        /// <summary>
        /// 指定したマスターIDのレコードを返す
        /// </summary>
        /// <param name="mstId">マスタID</param>
        public CategoryRecord GetRecord(uint mstId)
        {
            // The dictionary is built lazily on the first lookup. If the table has no records it
            // stays empty, and the build is tried again on every call.
            if (0 == recordDic.Count)
            {
                foreach(CategoryRecord record in Records)
                {
                    recordDic[record.category_id] = record;
                }
            }

            if (recordDic.ContainsKey(mstId))
            {
                return recordDic[mstId];
            }

            return null;
        }

        public override void ClearRecords()
        {
            base.ClearRecords();
            recordDic.Clear();
        }

        /// <summary>
        /// This dictionary maps category_id to its record. ClearRecords empties it, so the next
        /// lookup rebuilds it from the new records.
        /// </summary>
        private System.Collections.Generic.Dictionary<uint, CategoryRecord> recordDic = new System.Collections.Generic.Dictionary<uint, CategoryRecord>();
    }

    /// <summary>
    /// アバタースキンパーツマスター
    /// </summary>
    public class AvatarSkinPartsMaster : MasterData<AvatarSkinPartsRecord>
    {
        public override string MasterName { get { return "mst_avatar_parts_skin"; } }
    }

    /// <summary>
    /// アバターパーツマスター
    /// </summary>
    public class AvatarViewPartsMaster : MasterData<AvatarViewPartsRecord>
    {
        public override string MasterName { get { return "mst_avatar_view_parts"; } }
    }

    /// <summary>
    /// カラーマスター
    /// </summary>
    public class ColorMaster : MasterData<ColorRecord>
    {
        public override string MasterName { get { return "mst_color"; } }
    }

    /// <summary>
    /// カラーパレットマスター
    /// </summary>
    public class ColorPaletteMaster : MasterData<ColorPaletteRecord>
    {
        public override string MasterName { get { return "mst_color_palette"; } }
    }

    /// <summary>
    /// プレセット身体マスター
    /// </summary>
    public class AvatarPresetBodyMaster : MasterData<AvatarPresetBodyRecord>
    {
        public override string MasterName { get { return "mst_avatar_preset_body"; } }
    }

    /// <summary>
    /// プレセット関連パーツマスター
    /// </summary>
    public class AvatarPresetFaceMaster : MasterData<AvatarPresetFaceRecord>
    {
        public override string MasterName { get { return "mst_avatar_preset_face"; } }
    }

    /// <summary>
    /// アバターコーディネイトマスター
    /// </summary>
    public class AvatarCoordinateMaster : MasterData<AvatarCoordinateRecord>
    {
        public override string MasterName { get { return "mst_avatar_coordinate"; } }
    }

    /// <summary>
    /// 家具マスターデータ.
    /// </summary>
    public class HousingInteriorMaster : MasterData<HousingInteriorRecord>
    {
        public override string MasterName { get { return "mst_housing_item"; } }
    }

    /// <summary>
    /// 家マスターデータ.
    /// </summary>
    public class HousingHouseMaster : MasterData<HousingHouseRecord>
    {
        public override string MasterName { get { return "mst_house"; } }
    }


    /// <summary>
    /// 文言マスターのベース.
    /// </summary>
    public abstract class TextMaster : MasterData<LocalizeTextRecord>
    {
        protected string _masterName;

        public override string MasterName { get { return _masterName; } }

        /// <summary>
        /// 使用するマスターを変更する.
        /// </summary>
        /// <param name="language">変更する言語ID文字列.</param>
        public void SetLanguage(string language)
        {
            // Example: base name "text_ui" with language "en" gives "text_ui_en". LoadDB builds
            // the temp file path from MasterName, so SetLanguage has to be called before loading.
            _masterName = string.Format("{0}_{1}", _DBName, language);
        }

        /// <summary>
        /// データベースファイルの名称.
        /// </summary>
        protected abstract string _DBName { get; }

        protected LocalizeTextRecord[] localizeTexts;

        /// <summary>
        /// ラベルから一致する文言を返却する
        /// </summary>
        /// <param name="label">探したいラベル名</param>
        public string GetRecord(string label)
        {
            // Null means nothing has been loaded yet. This differs from a missing label, which
            // returns the label itself.
            if (Records == null) { return null; }

            // 初回はマスターから受け取り,textを改行、空白へエスケープ解除
            // ※マスターとローカライズが関わらない場所のエスケープ機能は除く
            if (localizeTexts == null)
            {
                // The unescaped array is built once and reused. Regex.Unescape turns escape
                // sequences such as \n in the stored text into real characters.
                localizeTexts = GetRecordValues<LocalizeTextRecord>();
                for (int i = 0; i < localizeTexts.Length; i++)
                {
                    var text = localizeTexts[i].text;
                    localizeTexts[i].text = System.Text.RegularExpressions.Regex.Unescape(text);
                }
            }

            // ラベル名で比較している
            var rec = System.Array.Find(localizeTexts, r => r.label == label);
            // Each lookup is a linear search by label, and the first record that matches wins.
            if (rec != null) { return rec.text; }

            // An unknown label is returned as is, so a missing translation shows as its label.
            return label;
        }


        /// <summary>
        /// <see cref="LocalizeTextRecord.text"/>をエスケープ解除したデータを消去する
        /// </summary>
        public override void ClearRecords()
        {
            base.ClearRecords();
            // Resetting the cache makes the next GetRecord unescape the newly loaded records.
            localizeTexts = null;
        }
    }
    /// <summary>
    /// システム文言
    /// </summary>
    public class LocalizeSystemTextMaster : TextMaster
    {
        /// <summary>
        /// Only the system text master reports true here; the UI and master text masters keep the
        /// base false.
        /// </summary>
        public override bool IsStreamingAssets { get { return true; } }
        protected override string _DBName { get { return "text_system"; } }
    }
    /// <summary>
    /// UI用文言
    /// </summary>
    public class LocalizeUITextMaster : TextMaster
    {
        protected override string _DBName { get { return "text_ui"; } }
    }
    /// <summary>
    /// マスター由来の文言
    /// </summary>
    public class LocalizeMasterTextMaster : TextMaster
    {
        protected override string _DBName { get { return "text_mst"; } }
    }
}
