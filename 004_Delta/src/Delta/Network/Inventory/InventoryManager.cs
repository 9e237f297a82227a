/*
 * Keeps the client's copy of the player's owned entries from the response's itemList,
 * avatarPartsList and housingItemList in one dictionary that maps each mstId to a list of entries,
 * and answers lookups against it. Initialize creates the single shared instance, which Instance
 * returns. GetInventoryData runs as a coroutine: it sends the full-list request, and the callback
 * clears the dictionary and refills it through SetResponseData, while the coroutine polls
 * isApiWait each frame. AddDiff, RemoveDiff and UpdateDiff then apply partial changes to the same
 * dictionary. The category queries also ask InventoryMasterManager which master IDs belong to a
 * category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityObject = UnityEngine.Object;

using Delta.Core.Utility;
using static Delta.Network.Container.InventoryContainer;
using Delta.Network.Master;

namespace Delta.Network.Inventory
{
    /// <summary>
    /// 処理に必要なデータまとめるクラス
    /// </summary>
    public class InventoryDetailData
    {
        /// <summary>
        /// Leaves every field at its initializer: empty strings, zero numbers and false flags.
        /// </summary>
        public InventoryDetailData() { }
        /// <summary>
        /// Copies each argument into the field of the same name. The parameters put profile before
        /// thumbnailPath, the reverse of the field order, so a positional call must follow the
        /// parameter list.
        /// </summary>
        public InventoryDetailData(int categoryId,string name, string profile, string thumbnailPath, int sortNo, int publicGrade, int rarity,bool isPresent,bool isTrade,bool isStall, int price)
        {
            this.categoryId = categoryId;
            this.name = name;
            this.profile = profile;
            this.thumbnailPath = thumbnailPath;
            this.sortNo = sortNo;
            this.publicGrade = publicGrade;
            this.rarity = rarity;
            this.isPresent = isPresent;
            this.isTrade = isTrade;
            this.isStall = isStall;
            this.price = price;
        }

        /// <summary>
        /// These initial values hold only after the parameterless constructor; the other
        /// constructor overwrites all eleven fields.
        /// </summary>
        public int categoryId = 0;
        public string name = "";
        public string thumbnailPath = "";
        public string profile = "";
        public int sortNo = 0;
        public int publicGrade = 0;
        public int rarity = 0;
        public bool isPresent = false;
        public bool isTrade = false;
        public bool isStall = false;
        public int price = 0;
    }
    /// <summary>
    /// インベントリに必要なデータまとめるクラス
    /// </summary>
    public class InventoryCommonData
    {
        /// <summary>
        /// These fields have no initializers, unlike InventoryDetailData, so a new instance has a
        /// null name and thumbnailName and a categoryId of 0.
        /// </summary>
        public int categoryId;
        public string name;
        public string thumbnailName;
    }

    /// <summary>
    /// インベントリ上のデータを管理するクラス
    /// </summary>
    public class InventoryManager
    {
        /// <summary>
        /// Stays null until Initialize runs, and Instance returns it as it is, so reading Instance
        /// earlier yields null.
        /// </summary>
        static InventoryManager instance;

        public static InventoryManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            // A second call keeps the existing instance and its stored inventory instead of
            // replacing them.
            if (instance != null)
            {
                return;
            }
            instance = new InventoryManager();
        }

        /// <summary>
        /// サーバーから受け取ったデータを処理する
        /// </summary>
        /// <param name="inventoryDatas"></param>
        public void SetResponseData(InventoryListResponse inventoryDatas = null)
        {
            // A null response stores nothing; GetInventoryData's callback still ends its wait.
            if (inventoryDatas == null)
            {
                return;
            }

            //Itemデータを保存
            if (inventoryDatas.__dat.itemList != null)
            {
                // Entries are appended with no duplicate check, so two calls with the same
                // response and no Clear between them store each entry twice; GetInventoryData
                // clears first. GetDataList always returns a list, so each entry lands under its
                // mstId.
                foreach (var v in inventoryDatas.__dat.itemList)
                {
                    var dataList = GetDataList(v.mstId);
                    dataList?.Add(v);
                }
            }

            //アバターパーツデータを保存
            if (inventoryDatas.__dat.avatarPartsList != null)
            {
                foreach (var v in inventoryDatas.__dat.avatarPartsList)
                {
                    var dataList = GetDataList(v.mstId);
                    dataList?.Add(v);
                }
            }
            //ハウジングアイテムデータを保存
            if (inventoryDatas.__dat.housingItemList != null)
            {
                foreach (var v in inventoryDatas.__dat.housingItemList)
                {
                    var dataList = GetDataList(v.mstId);
                    dataList?.Add(v);
                }
            }
            isApiWait = true;
        }

        /// <summary>
        /// 受け取ったデータを保存する
        /// </summary>
        /// <param name="inventoryDatas"></param>
        public void AddDiff(InventoryData inventoryDatas = null)
        {
            if (inventoryDatas == null)
            {
                return;
            }

            //Itemデータを保存
            if (inventoryDatas.itemList != null)
            {
                // GetDataList creates the list the first time an mstId appears, so an item of a
                // new master ID starts its own list here.
                foreach (var v in inventoryDatas.itemList)
                {
                    var dataList = GetDataList(v.mstId);
                    // Unlike SetResponseData, this checks with List.Contains, which compares using
                    // the entries' Equals, so an entry the list already holds is not added a
                    // second time.
                    if (!dataList.Contains(v))
                    {
                        dataList.Add(v);
                    }

                }
            }

            //アバターパーツデータを保存
            if (inventoryDatas.avatarPartsList != null)
            {
                foreach (var v in inventoryDatas.avatarPartsList)
                {
                    var dataList = GetDataList(v.mstId);
                    if (!dataList.Contains(v))
                    {
                        dataList.Add(v);
                    }
                }
            }

            //ハウジングアイテムデータを保存
            if (inventoryDatas.housingItemList != null)
            {
                foreach (var v in inventoryDatas.housingItemList)
                {
                    var dataList = GetDataList(v.mstId);
                    if (!dataList.Contains(v))
                    {
                        dataList.Add(v);
                    }
                }
            }
        }
        /// <summary>
        /// 削除データ処理
        /// </summary>
        /// <param name="inventoryDatas">受け取ったデータ</param>
        public void RemoveDiff(InventoryData inventoryDatas = null)
        {
            if (inventoryDatas == null)
            {
                return;
            }

            //Itemデータを削除
            if (inventoryDatas.itemList != null)
            {
                // RemoveData matches each entry by mstId and instanceId rather than by object, so
                // the incoming object only needs those two IDs to remove the stored entry.
                foreach (var v in inventoryDatas.itemList)
                {
                    RemoveData(v);
                }
            }

            //アバターパーツデータを削除
            if (inventoryDatas.avatarPartsList != null)
            {
                foreach (var v in inventoryDatas.avatarPartsList)
                {
                    RemoveData(v);
                }
            }

            //ハウジングアイテムデータを削除
            if (inventoryDatas.housingItemList != null)
            {
                foreach (var v in inventoryDatas.housingItemList)
                {
                    RemoveData(v);
                }
            }
        }

        /// <summary>
        /// 更新データ処理
        /// </summary>
        /// <param name="inventoryDatas">受け取ったデータ</param>
        public void UpdateDiff(InventoryData inventoryDatas = null)
        {
            if (inventoryDatas == null)
            {
                return;
            }

            //Itemデータ
            if (inventoryDatas.itemList != null)
            {
                // UpdateData only acts on an mstId that already has a list, so an entry under an
                // unknown mstId is dropped here, not added.
                foreach (var v in inventoryDatas.itemList)
                {
                    UpdateData(v);
                }
            }

            //アバターパーツデータ
            if (inventoryDatas.avatarPartsList != null)
            {
                foreach (var v in inventoryDatas.avatarPartsList)
                {
                    UpdateData(v);
                }
            }

            //ハウジングアイテムデータ
            if (inventoryDatas.housingItemList != null)
            {
                foreach (var v in inventoryDatas.housingItemList)
                {
                    UpdateData(v);
                }
            }
        }

        /// <summary>
        /// 所持アイテムをリストに反映
        /// </summary>
        public IEnumerator GetInventoryData()
        {
            // The flag is reset before the request so that a true value left by an earlier call or
            // by SetResponseData cannot end this wait at once.
            isApiWait = false;

            // The callback replaces what an earlier start stored with the response and then sets
            // isApiWait; a null response, or a -19700 error the user continues past, also ends
            // the wait.
            Container.InventoryContainer.ListAll.Request(response =>
            {
                // Clearing before filling makes the response replace the stored inventory instead
                // of adding to it; with a null response SetResponseData stores nothing, so the
                // inventory is left empty.
                Clear();
                SetResponseData(response);
                isApiWait = true;
            }, (errorCode, container) => { isApiWait = true; });

            // The do-while yields at least once, so the coroutine always lasts at least one frame,
            // even if the callback already ran inside Request. After that it checks the flag once
            // per frame.
            do
            {
                yield return null;
            } while (!isApiWait);
        }
        /// <summary>
        /// 古いデータを削除する
        /// </summary>
        public void Clear()
        {
            // Only the dictionary's keys are dropped. A list reached earlier through
            // InventoryDicData keeps its entries but is no longer in the dictionary.
            mDicDataList.Clear();
        }
        /// <summary>
        /// 辞書型のリストを返却する
        /// </summary>
        /// <returns>辞書型のリスト</returns>
        public Dictionary<int, List<ItemBase>> InventoryDicData
        {
            // Returns the stored dictionary itself, not a copy, so callers see later changes, and
            // any edit a caller makes changes the inventory.
            get { return mDicDataList; }
        }

        /// <summary>
        /// 削除処理
        /// </summary>
        /// <param name="removeData">受け取ったデータ</param>
        private void RemoveData(ItemBase removeData)
        {
            // The ContainsKey check stops GetItemData, which goes through GetDataList, from
            // creating an empty list for an unknown mstId.
            if (mDicDataList.ContainsKey(removeData.mstId))
            {
                // Finds the stored entry with the same instanceId. If none matches, the result is
                // null and nothing with that instanceId is removed.
                var copyData = GetItemData<ItemBase>(removeData.mstId, removeData.instanceId);
                mDicDataList[removeData.mstId].Remove(copyData);
            }
        }

        /// <summary>
        /// 更新データ処理
        /// </summary>
        /// <param name="updateData">受け取ったデータ</param>
        private void UpdateData(ItemBase updateData)
        {
            if (mDicDataList.ContainsKey(updateData.mstId))
            {
                // The stored entry is removed and the new object is appended, so an updated entry
                // moves to the end of its list. For example, [A#1, B#2] updated with A'#1 becomes
                // [B#2, A'#1]. If no entry has that instanceId, the new object is still appended.
                var copyData = GetItemData<ItemBase>(updateData.mstId, updateData.instanceId);
                mDicDataList[updateData.mstId].Remove(copyData);
                mDicDataList[updateData.mstId].Add(updateData);
            }
        }

        /// <summary>
        /// 対象リストを取得する
        /// </summary>
        /// <param name="mstId"></param>
        /// <returns></returns>
        private List<ItemBase> GetDataList(int mstId)
        {
            List<ItemBase> dataList = null;
            // Stores and returns a new empty list for an unknown mstId, so it never returns null.
            // Lookups that go through it (GetItemCount, GetItemData, GetItemDataList) therefore
            // leave empty keys in InventoryDicData.
            if (mDicDataList.TryGetValue(mstId, out dataList))
            {
                return dataList;
            }
            dataList = new List<ItemBase>();
            mDicDataList[mstId] = dataList;
            return dataList;
        }

        /// <summary>
        /// Only puts its arguments into a new InventoryDetailData, in the constructor's parameter
        /// order.
        /// </summary>
        private InventoryDetailData SetItemData(int categoryId, string name, string profile, string thumbnailPath, int sortNo, int publicGrade, int rarity,bool isPresent,bool isTrade,bool isStall, int price)
        {
            InventoryDetailData item = new InventoryDetailData(categoryId,name, profile, thumbnailPath, sortNo, publicGrade, rarity,isPresent,isTrade,isStall, price);
            return item;
        }

        private List<U> GetMasterDataList<T, U>() where T : BaseMasterData, new()
                                                     where U : IMasterDataRecord
        {
            // Gets master table T from the MasterDataManager singleton and passes it on to
            // GetMasterData.
            return GetMasterData<T, U>(SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<T>());
        }
        private List<U> GetMasterData<T, U>(T mst) where T : BaseMasterData, new()
                                                    where U : IMasterDataRecord
        {
            // Copies the table's records of type U into a new list, so adding to or removing from
            // the result leaves the table's own collection as it was.
            return new List<U>(mst.GetRecordValues<U>());
        }

        /// <summary>
        /// Maps each mstId to its owned entries, one object per instance. All the load, diff and
        /// lookup methods here read or write this one dictionary.
        /// </summary>
        private Dictionary<int, List<ItemBase>> mDicDataList = new Dictionary<int,List<ItemBase>>();

        /// <summary>
        /// mstIDに紐づいたInventoryに入っているアイテムを返す
        /// </summary>
        /// <param name="mstId">対象のMst</param>
        /// <returns>どれだけあるか</returns>
        public int GetItemCount(int mstId)
        {
            // Gives the number of owned instances for a known mstId. For an unknown mstId it gives
            // 0 and stores an empty list under that mstId.
            var data = GetDataList(mstId);
            return data.Count();
        }
        /// <summary>
        /// mstIDに紐づき、かつデータ情報が紐づいたInventoryに入っているアイテムを返す
        /// </summary>
        /// <param name="mstId">対象のmstId</param>
        /// <param name="baseData">比較対象ベースデータ</param>
        /// <returns>データ数</returns>
        public int GetItemCount<T>(int mstId, T baseData) where T : ItemBase
        {
            var data = GetDataList(mstId);
            // Counts the entries under mstId that compare equal to baseData with the == operator.
            return data.Count((dat) => (dat == baseData));
        }

        /// <summary>
        /// 所有データを取得する
        /// </summary>
        /// <param name="mstId">対象のmstId</param>
        /// <param name="instanceId">インスタンスID</param>
        /// <returns>取得した単体データ</returns>
        public T GetItemData<T>(int mstId, int instanceId) where T: ItemBase
        {
            List<ItemBase> dataList = null;

            dataList = GetDataList(mstId);
            // The first entry with the given instanceId is cast with as, so both a missing entry
            // and an entry that is not a T give null.
            return dataList?.FirstOrDefault(dat => dat.instanceId == instanceId) as T;
        }
        /// <summary>
        /// mstId、ベースデータが紐づいたインベントリの所有データを指定した数分返す
        /// </summary>
        /// <param name="mstId">対象のmstId</param>
        /// <param name="number">取得してくるデータの数</param>
        /// <param name="baseDat">比較対象ベースデータ</param>
        /// <returns>取得した単体データ</returns>
        public List<T> GetItemDataList<T>(int mstId, ItemBase baseDat, int number = 1) where T : ItemBase
        {
            // Take runs before OfType, so matches that are not a T still use up the quota. With
            // number 1 and matches [X, Y], where only Y is a T, Take keeps [X] and the result is
            // empty. A number of 0 or less also gives an empty list.
            var item = GetDataList(mstId)?.Where((dat) => (dat == baseDat))
                                      .Take(number)
                                      .OfType<T>()
                                      .ToList();

            return item;
        }

        /// <summary>
        /// カテゴリからインベントリ内のデータを参照し、リストにして返す
        /// </summary>
        /// <param name="categoryId">カテゴリID</param>
        /// <returns></returns>
        public List<T> GetItemListToCategory<T>(int categoryId) where T : ItemBase
        {
            // Unlike the CategoryRecord overload, this one returns an empty list, never null, when
            // the category ID is not found or has no master ID list.
            List<T> rq = new List<T>();
            var cm = Singleton<InventoryMasterManager>.Instance;
            CategoryRecord record = cm.GetCategoryMatchData(categoryId);

            if (record != null)
            {
                var list = cm.GetMstIdListFromCategory(record);

                if (list != null)
                {
                    foreach (var m in list)
                    {
                        List<ItemBase> dataList = null;
                        // Uses TryGetValue directly rather than GetDataList, so master IDs the
                        // player owns nothing of are skipped without adding keys.
                        if (mDicDataList.TryGetValue(m, out dataList))
                        {
                            // OfType keeps only the entries of type T; entries of other kinds
                            // under the same mstId are left out.
                            rq.AddRange(dataList.OfType<T>());
                        }
                    }
                }
            }

            return rq;
        }
        public List<T> GetItemListToCategory<T>(CategoryRecord category) where T : ItemBase
        {
            // Returns null, not an empty list, for a null category or when the master manager
            // gives no master ID list, so callers must check for null.
            if(category == null)
            {
                return null;
            }

            var list = Singleton<InventoryMasterManager>.Instance.GetMstIdListFromCategory(category);
            
            if (list != null)
            {
                List<T> rq = new List<T>();
                foreach (var m in list)
                {
                    List<ItemBase> dataList = null;
                    if (mDicDataList.TryGetValue(m, out dataList))
                    {
                        rq.AddRange(dataList.OfType<T>());
                    }
                }
                return rq;
            }
            return null;
        }

        /// <summary>
        /// カテゴリの親から中身を返す
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="largeId">親カテゴリID</param>
        /// <returns>中身のデータを返す</returns>
        public List<T> GetItemListToLargeCategory<T>(int largeId) where T : ItemBase
        {
            // Collects the items of every category returned for largeId. It returns null when that
            // lookup gives null, and an empty list when none of the categories holds owned items.
            List<CategoryRecord> records = Singleton<InventoryMasterManager>.Instance.GetCategories(largeId);

            if (records != null)
            {
                List<T> rq = new List<T>();
                foreach(var r in records)
                {
                    // Results are simply appended, so an mstId listed under two of these
                    // categories would contribute its entries once per category.
                    var datas = GetItemListToCategory<T>(r);

                    // A category whose master ID list is null makes the overload return null, and
                    // that category is skipped.
                    if(datas != null)
                    {
                        rq.AddRange(datas);
                    }
                }
                return rq;
            }
            return null;
        }
        /// <summary>
        /// Set by SetResponseData and GetInventoryData's callbacks, and polled by GetInventoryData to
        /// end its wait.
        /// </summary>
        private bool isApiWait = false;
    }
};
