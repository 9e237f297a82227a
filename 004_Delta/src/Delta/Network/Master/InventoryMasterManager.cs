/*
 * Builds in-memory lookup tables for the inventory screens from the category, item-set, item,
 * avatar-parts, house and interior master tables. Initialize clears every cache, reads each
 * master's records through MasterDataManager, localizes names in place, and fills dictionaries
 * keyed by master id along with per-category id lists. The public getters then answer from these
 * dictionaries only, returning null when a key is absent. Initialize has to run after those
 * masters have loaded, because a master with no records gives an empty list and leaves its tables
 * empty. CacheClear is also called by ItemMaster and ItemSetMaster when they clear their records,
 * so the derived data are dropped together with their source.
 */
using System.Collections.Generic;
using System.Linq;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Inventory;
using UnityEngine;

namespace Delta.Network.Master
{
    /// <summary>
    /// アイテムリストで扱うマスターから情報加工したものを管理する
    /// </summary>
    public class InventoryMasterManager : Singleton<InventoryMasterManager>
    {
        /// <summary>LargeCategoryサーバ側で割り振っているID</summary>
        public const int CATEGORY_FASHION = 1;
        /// <summary>LargeCategoryサーバ側で割り振っているID</summary>
        public const int CATEGORY_ACCESSORY = 2;
        /// <summary>LargeCategoryサーバ側で割り振っているID</summary>
        public const int CATEGORY_MAKEUP = 3;
        /// <summary>LargeCategoryサーバ側で割り振っているID</summary>
        public const int CATEGORY_FURNITURE = 4;
        /// <summary>LargeCategoryサーバ側で割り振っているID</summary>
        public const int CATEGORY_TIP = 5;

        // 大カテゴリ/小カテゴリのレコードの辞書.
        private Dictionary<int, CategoryRecord> mDicCategoryLargeRecord = new Dictionary<int, CategoryRecord>();
        /// <summary>
        /// Small categories are keyed by category_id, while large ones are keyed by
        /// category_large_id. Every item's category field is resolved against this small-category
        /// table, through GetCategoryMatchData.
        /// </summary>
        private Dictionary<int, CategoryRecord> mDicCategorySmallRecord = new Dictionary<int, CategoryRecord>();

        // 大カテゴリ/小カテゴリのリレーション情報
        private Dictionary<int, List<CategoryRecord>> mDicCategoryRelation = new Dictionary<int, List<CategoryRecord>>();

        // カテゴリごとに属しているRecordのidリスト
        private Dictionary<CategoryRecord, List<int>> mDicCategoryItemMstIdList = new Dictionary<CategoryRecord, List<int>>();

        // 通常アイテムマスター
        private Dictionary<int, ItemRecord> mDicItemRecord = new Dictionary<int, ItemRecord>();

        // アバター用アイテムマスター
        private Dictionary<int, AvatarPartsRecord> mDicAvatarPartsRecord = new Dictionary<int, AvatarPartsRecord>();

        // 家ハウスマスター ※家具カテゴリーは存在しないので、データの整合性をとるためにマスター取得することに
        private Dictionary<int, HousingHouseRecord> mDicHouseRecord = new Dictionary<int, HousingHouseRecord>();

        // 家具アイテムマスター
        private Dictionary<int, HousingInteriorRecord> mDicInteriorRecord = new Dictionary<int, HousingInteriorRecord>();

        // itemSetMasterをgroupId単位で保持
        private Dictionary<int, List<ItemSetContent>> setItemDic = new Dictionary<int, List<ItemSetContent>>();

        // mstで使われるアイテム情報共通で使われる最小情報を格納
        private Dictionary<int, InventoryCommonData> inventoryCommonDic = new Dictionary<int, InventoryCommonData>();

        /// <summary>
        /// 初期処理
        /// </summary>
        public void Initialize()
        {
            // Clearing first means a repeated Initialize rebuilds every table from scratch instead
            // of merging into entries from an earlier run.
            CacheClear();

            // マスターからデータ取得
            var categoryRecords = GetMasterDataList<CategoryMaster, CategoryRecord>();
            // GetMasterDataList turns a master without records into an empty list, so the
            // item-set, item, avatar, house and interior loops below can iterate without a null
            // check.
            var itemSetRecords = GetMasterDataList<ItemSetMaster, ItemSetRecord>();
            var itemRecords = GetMasterDataList<ItemMaster, ItemRecord>();
            var avatarPartsRecords = GetMasterDataList<AvatarPartsMaster, AvatarPartsRecord>();
            var houseRecords = GetMasterDataList<HousingHouseMaster, HousingHouseRecord>();
            var interiorRecords = GetMasterDataList<HousingInteriorMaster, HousingInteriorRecord>();

            //　Record情報からカテゴリ情報の設定処理
            if (categoryRecords != null)
            {
                foreach (var record in categoryRecords)
                {
                    // Categories with publicGrade 0 are never stored. Items pointing at them get
                    // no category match, so they are left out of every per-category id list.
                    if (record.publicGrade != 0)
                    {
                        // カテゴリ名をローカライズしておく
                        record.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(record.name);
                        // Example: large_id 1 with small_id 0 goes into the large table under key
                        // 1, and large_id 1 with small_id 3 goes into the small table under its
                        // own category_id. A record with both ids 0 is stored in neither table.
                        if (record.category_large_id > 0 && record.category_small_id == 0)
                        {
                            mDicCategoryLargeRecord[(int)record.category_large_id] = record;
                        }
                        else if (record.category_small_id > 0)
                        {
                            mDicCategorySmallRecord[(int)record.category_id] = record;
                        }
                    }
                }
                // SetCategoryList groups the small categories under their large ids, so it must
                // run after this loop has filled the small-category table.
                SetCategoryList();
            }

            //　Record情報からアイテムセット情報の設定処理
            foreach (var record in itemSetRecords)
            {
                // 特定のカテゴリーはAvatarパーツやItemマスターと紐づくので、ItemNameを設定しておく
                var item = new ItemSetContent
                {
                    groupId = record.groupId,
                    mstId = record.id,
                    itemId = record.itemId,
                    volume = record.num
                };

                // Item-set names come from the raw record lists, which are not localized yet at
                // this point, so they are localized here as they are copied.
                CategoryRecord matchCategoryData = GetCategoryMatchData(record.category);
                // The name stays empty when the set entry's category is unknown, when its large
                // category is not handled below, or when no linked record is found.
                item.name = string.Empty;
                if (matchCategoryData != null)
                {
                    // The branch follows the large category of the set entry's own category.
                    // Fashion, accessory and makeup entries look up an avatar part by avatarId,
                    // and tip entries look up an item by itemId.
                    switch (matchCategoryData.category_large_id)
                    {
                        case CATEGORY_FASHION:
                        case CATEGORY_ACCESSORY:
                        case CATEGORY_MAKEUP:
                            // This is a linear scan of the raw list, and the first record whose id
                            // matches supplies the name.
                            foreach (var avatarRec in avatarPartsRecords)
                            {
                                if (avatarRec.id == record.avatarId)
                                {
                                    item.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(avatarRec.name);
                                    break;
                                }
                            }
                            break;
                        // Furniture entries get a fixed literal name and no lookup is done for
                        // them.
                        case CATEGORY_FURNITURE:
                            // 特殊な作業は家具ダミーに渡されている情報のみなので一旦スキップ
                            item.name = "家具ダミー";
                            break;
                        case CATEGORY_TIP:
                            // itemとの紐づけを行う
                            foreach (var itemRec in itemRecords)
                            {
                                if (itemRec.id == record.itemId)
                                {
                                    item.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(itemRec.name);
                                    break;
                                }
                            }
                            break;
                    }
                }

                // アイテムセットのmasterにレコードを追加
                if (!setItemDic.ContainsKey(item.groupId))
                {
                    // Each groupId gets one list, and entries are appended in the order the master
                    // returned them.
                    setItemDic.Add(item.groupId, new List<ItemSetContent>());
                }
                setItemDic[item.groupId].Add(item);
            }

            //　Avatarパーツ情報の設定処理
            mDicAvatarPartsRecord.Clear();
            foreach (var record in avatarPartsRecords)
            {
                // When ids are duplicated, only the first record is localized and stored. Later
                // records with that id are skipped entirely, including for the common data and the
                // category lists.
                if (!mDicAvatarPartsRecord.ContainsKey(record.id))
                {
                    record.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(record.name);
                    mDicAvatarPartsRecord[record.id] = record;

                    InventoryCommonData data = new InventoryCommonData
                    {
                        categoryId = record.mst_category_id,
                        name = record.name,
                        thumbnailName = record.thumbnail_name
                    };
                    // The common-data table is shared by the avatar, item and interior loops. If
                    // two tables use the same id, the entry written by the later loop replaces the
                    // earlier one.
                    inventoryCommonDic[record.id] = data;

                    // The per-category list is created on first use. It is null when the part's
                    // category is not a stored small category, and the part is then listed under
                    // no category.
                    List<int> list = GetItemMstIdListCategory(GetCategoryMatchData(record.mst_category_id));
                    if (list != null)
                    {
                        // idが重複しない場合のみリストに加える
                        if (!list.Contains(record.id))
                        {
                            list.Add(record.id);
                        }
                    }
                }
            }

            //　アイテム情報の設定処理
            mDicItemRecord.Clear();
            foreach (var record in itemRecords)
            {
                if (!mDicItemRecord.ContainsKey(record.id))
                {
                    record.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(record.name);
                    mDicItemRecord[record.id] = record;

                    // Only the item icon name is lower-cased. Avatar and interior thumbnail names
                    // are stored exactly as they come from the master.
                    InventoryCommonData data = new InventoryCommonData
                    {
                        categoryId = record.category,
                        name = record.name,
                        thumbnailName = record.iconName.ToLower()
                    };
                    inventoryCommonDic[record.id] = data;

                    // This follows the same get-or-create path as for avatar parts, keyed by the
                    // item's category.
                    List<int> list = GetItemMstIdListCategory(GetCategoryMatchData(record.category));
                    if (list != null)
                    {
                        // idが重複しない場合のみリストに加える
                        if (!list.Contains(record.id))
                        {
                            list.Add(record.id);
                        }
                    }
                }
            }

            //　家情報の設定処理
            mDicHouseRecord.Clear();
            foreach (var record in houseRecords)
            {
                if (!mDicHouseRecord.ContainsKey(record.id))
                {
                    // Houses are only localized and stored here. They get no common-data entry and
                    // appear in no category list.
                    record.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(record.name);
                    mDicHouseRecord[record.id] = record;
                }
            }

            // 家具ーマスターに紐づいてるカテゴリーのリストの作成
            // 家具マスターに割り振られているカテゴリIDと家具カテゴリIDが一致しているので、HouseMasterから参照することはしない
            // マスター取得の整合性としてHouseMaster取得していたが、全部のデータがObjで返ってきていた

            //　家具情報の設定処理
            mDicInteriorRecord.Clear();
            // Interior records follow the same pattern as avatar parts and items, keyed by
            // mst_category.
            foreach (var record in interiorRecords)
            {
                if (!mDicInteriorRecord.ContainsKey(record.id))
                {
                    record.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(record.name);
                    mDicInteriorRecord[record.id] = record;

                    InventoryCommonData data = new InventoryCommonData
                    {
                        categoryId = record.mst_category,
                        name = record.name,
                        thumbnailName = record.thumbnail_name
                    };
                    inventoryCommonDic[record.id] = data;


                    // Interior ids go into the same per-category lists as avatar and item ids,
                    // again without duplicates.
                    List<int> list = GetItemMstIdListCategory(GetCategoryMatchData(record.mst_category));
                    if (list != null)
                    {
                        // idが重複しない場合のみリストに加える
                        if (!list.Contains(record.id))
                        {
                            list.Add(record.id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 小カテゴリーでマッチするレコードを返す
        /// </summary>
        public CategoryRecord GetCategoryMatchData(int categoryId)
        {
            // Only the small-category table is searched, so passing a large-category id gives null
            // unless a small category has that category_id.
            CategoryRecord record = null;
            mDicCategorySmallRecord.TryGetValue(categoryId, out record);
            return record;
        }

        /// <summary>
        /// 大カテゴリーに一致する小カテゴリーを返す
        /// </summary>
        public List<CategoryRecord> GetCategories(int largeId)
        {
            // The cached list itself is returned, so changes a caller makes show up in later
            // calls. A large id with no visible small categories gives null.
            List<CategoryRecord> list = null;
            mDicCategoryRelation.TryGetValue(largeId, out list);
            return list;
        }

        /// <summary>
        /// カテゴリーに突き合せたmstIdのリストを返す
        /// </summary>
        /// <param name="categoryRecord">カテゴリー</param>
        public List<int> GetMstIdListFromCategory(CategoryRecord categoryRecord)
        {
            // The key is the CategoryRecord object from the small-category table, so callers
            // should pass a record obtained from GetCategoryMatchData or GetCategories.
            if (mDicCategoryItemMstIdList.ContainsKey(categoryRecord))
                return mDicCategoryItemMstIdList[categoryRecord];
            return null;
        }

        /// <summary>
        /// アイテムセットgroupIdで指定されたアイテムセット情報を返す
        /// </summary>
        /// <returns>アイテムセット情報</returns>
        public List<ItemSetContent> GetItemSetGroup(int groupId)
        {
            // The stored list is returned directly, not as a copy.
            if (!setItemDic.ContainsKey(groupId)) { return null; }

            // リストを返す
            return setItemDic[groupId];
        }

        /// <summary>
        /// アイテムマスターRecordを返す
        /// </summary>
        public ItemRecord GetItemMaster(int mstId)
        {
            if (mDicItemRecord.ContainsKey(mstId))
                return mDicItemRecord[mstId];
            return null;
        }

        /// <summary>
        /// アバターパーツマスターRecordを返す
        /// </summary>
        public AvatarPartsRecord GetAvatarPartsRecord(int mstId)
        {
            if (mDicAvatarPartsRecord.ContainsKey(mstId))
                return mDicAvatarPartsRecord[mstId];
            return null;
        }

        /// <summary>
        /// 家具マスターRecordを返す
        /// </summary>
        public HousingInteriorRecord GetHousingInteriorRecord(int mstId)
        {
            if (mDicInteriorRecord.ContainsKey(mstId))
                return mDicInteriorRecord[mstId];
            return null;
        }

        /// <summary>
        /// 家具カテゴリ-で絞られた家具情報を返す.
        /// </summary>
        public HousingInteriorRecord[] GetHousingFurnitureCategoryRecordList(int furnitureCategoryId)
        {
            var l_list = new List<HousingInteriorRecord>();

            // Every interior record is scanned on each call, and a category with no match gives an
            // empty array, never null.
            foreach (var l_record in mDicInteriorRecord)
            {
                // カテゴリ-が一致していたら
                if (l_record.Value.mst_category == furnitureCategoryId)
                {
                    l_list.Add(l_record.Value);
                }
            }

            return l_list.ToArray();
        }


        /// <summary>
        /// 共通で使われるアイテム情報を返す
        /// </summary>
        public InventoryCommonData GetItemCommonContent(int mstId)
        {
            if (inventoryCommonDic.ContainsKey(mstId))
            {
                return inventoryCommonDic[mstId];
            }
            return null;
        }

        /// <summary>
        /// 詳細データを返す
        /// </summary>
        public InventoryDetailData GetDetailData(int mstId)
        {
            // Avatar parts are checked first, then items, then interiors, and the first table that
            // holds the id decides which fields are used.
            if (mDicAvatarPartsRecord.ContainsKey(mstId))
            {
                var record = mDicAvatarPartsRecord[mstId];

                // The record id is passed as the sort number and the public grade is always 1.
                return SetItemData(
                    record.mst_category_id,
                    record.name,
                    record.profile,
                    record.thumbnail_name,
                    record.id,
                    1,
                    record.rarity,
                    record.is_can_present,
                    record.is_can_trade,
                    record.is_can_stall,
                    record.sale_price
                    );
            }
            else if (mDicItemRecord.ContainsKey(mstId))
            {
                var record = mDicItemRecord[mstId];

                return SetItemData(
                    record.category,
                    record.name,
                    record.profile,
                    record.iconName,
                    record.id,
                    1,
                    record.rarity,
                    record.isPresent,
                    record.isTrade,
                    record.isStall,
                    record.price
                    );
            }
            else if (mDicInteriorRecord.ContainsKey(mstId))
            {
                var record = mDicInteriorRecord[mstId];

                // The interior flags are integers, and only the value 1 counts as true.
                return SetItemData(
                    record.mst_category,
                    record.name,
                    record.profile,
                    record.thumbnail_name,
                    record.id,
                    1,
                    record.rarity,
                    record.is_can_present == 1,
                    record.is_can_trade == 1,
                    record.is_can_stall == 1,
                    record.sale_price
                );
            }

            return null;
        }

        /// <summary>
        /// 各種リストの削除
        /// </summary>
        public void CacheClear()
        {
            // Every derived table is emptied here, including the id lists and category relations,
            // so no getter returns stale data until Initialize runs again.
            setItemDic.Clear();
            mDicItemRecord.Clear();
            mDicAvatarPartsRecord.Clear();
            mDicCategoryLargeRecord.Clear();
            mDicCategorySmallRecord.Clear();
            mDicHouseRecord.Clear();
            mDicInteriorRecord.Clear();
            mDicCategoryRelation.Clear();
            inventoryCommonDic.Clear();
            mDicCategoryItemMstIdList.Clear();
        }

        private InventoryDetailData SetItemData(int categoryId, string name, string profile, string thumbnailPath, int sortNo, int publicGrade, int rarity, bool isPresent, bool isTrade, bool isStall, int price)
        {
            return new InventoryDetailData(categoryId, name, profile, thumbnailPath, sortNo, publicGrade, rarity, isPresent, isTrade, isStall, price);
        }

        /// <summary>
        /// 大レベルカテゴリに紐づくカテゴリリストの作成
        /// </summary>
        private void SetCategoryList()
        {
            // Each small category is appended once under its large id. A large id gets a list even
            // if it has no record in the large-category table.
            foreach (var pair in mDicCategorySmallRecord)
            {
                var list = GetCategoryList((int)pair.Value.category_large_id);
                if (!list.Contains(pair.Value))
                {
                    list.Add(pair.Value);
                }
            }
        }

        /// <summary>
        /// 大カテゴリーごとに属しているカテゴリー一覧を返す
        /// </summary>
        /// <param name="largeId">大カテゴリーのMstId</param>
        private List<CategoryRecord> GetCategoryList(int largeId)
        {
            List<CategoryRecord> list = null;

            // Get-or-create: the first call for a large id creates and stores an empty list, and
            // later calls return that same list.
            if (mDicCategoryRelation.TryGetValue(largeId, out list)) { return list; }

            list = new List<CategoryRecord>();
            mDicCategoryRelation[largeId] = list;
            return list;
        }

        /// <summary>
        /// カテゴリごとに属しているアイテム(Record)のMstIdリストを返す
        /// </summary>
        private List<int> GetItemMstIdListCategory(CategoryRecord record)
        {
            if (record == null) { return null; }

            List<int> list = null;

            // A null category gives null, and the caller then skips the record. Otherwise the list
            // is created on first use and shared afterwards.
            if (mDicCategoryItemMstIdList.TryGetValue(record, out list)) { return list; }

            list = new List<int>();
            mDicCategoryItemMstIdList[record] = list;
            return list;
        }

        /// <summary>
        /// マスターデータをList形式で取得(マスター買えるの隠蔽部分)
        /// </summary>
        private List<U> GetMasterDataList<T, U>() where T : BaseMasterData, new() where U : IMasterDataRecord
        {
            // The master instance comes from the MasterDataManager singleton, so its records are
            // whatever that manager last loaded.
            T master = MasterDataManager.Instance.GetMasterData<T>();
            return GetMasterData<T, U>(master);
        }

        private List<U> GetMasterData<T, U>(T mst) where T : BaseMasterData, new() where U : IMasterDataRecord
        {
            U[] values = mst.GetRecordValues<U>();
            // GetRecordValues gives null when there are no records, and that becomes an empty
            // list. Each record is cast to U, so a mismatched record type throws
            // InvalidCastException.
            List<U> list = values != null ? new List<U>(values) : new List<U>();
            return list;
        }

        /// <summary>
        /// アイテムセットの情報構造体
        /// </summary>
        public class ItemSetContent
        {
            /// <summary>
            /// グループ内の固有ID
            /// </summary>
            public int groupId;
            /// <summary>
            /// マスターのID
            /// </summary>
            public int mstId;
            /// <summary>
            /// TIP="item"マスターに割り振られているID, OTHER="特殊な紐づけ"
            /// </summary>
            public int itemId;
            /// <summary>
            /// 表示する数量
            /// </summary>
            public int volume;
            /// <summary>
            /// アイテム名 空ならmst（in_item）から引くためここでは直接書き込まない
            /// </summary>
            public string name;
            /// <summary>
            /// アイテム所持数の上限値
            /// </summary>
            public int possessLimit;
        }
    }
}
