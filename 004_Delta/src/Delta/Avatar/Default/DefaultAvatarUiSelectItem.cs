/*
 * Builds the list of choices for one avatar item kind and hands it to a scroll view, with the
 * entry matching the saved wear id highlighted. Initialize reads the avatar's gender from the menu
 * singleton. It then either turns each coordinate record into an entry or asks GetContentListData
 * for that gender's part records of one category. Next it localizes each entry's name, wires each
 * entry's select callback so the scroll view highlights the entry before the caller's callback
 * runs, and initializes the scroll view. Release clears the scroll view's list after the base
 * release.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Delta.Avatar.Default
{
    public class DefaultAvatarUiSelectItem : DefaultAvatarUiBase
    {
        /// <summary>
        /// Holds the wear id from the last Initialize that reached its end. It stays 0 before any
        /// call, and it keeps its old value when the coordinate lookup fails and Initialize returns
        /// early.
        /// </summary>
        int initSelectMstId = 0;
        /// <summary>
        /// Coordinate builds its list from coordinate records; every other member maps to one part
        /// category id in Initialize's switch. Numbering is implicit after Hair = 0, so Face is 1,
        /// Coordinate 2 and AccessoryArmRight 16; reordering members changes these int values.
        /// </summary>
        public enum Type
        {
            Hair = 0,
            Face,

            Coordinate,

            Tops,
            Bottoms,
            Socks,
            Shoes,
            Pupil,
            Eyebrow,

            AccessoryHead,
            AccessoryFace,
            AccessoryChest,
            AccessoryBack,
            AccessoryEarLeft,
            AccessoryEarRight,
            AccessoryArmLeft,
            AccessoryArmRight
        }

        /// <summary>
        /// Receives the built list; every call on it in Initialize and Release is null-conditional,
        /// so an unassigned view makes those calls do nothing.
        /// </summary>
        [SerializeField]
        DefaultAvatarScrollView scrollview = null;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="type"></param>
        /// <param name="saveData_wearId">プレイヤーの現在ついている装着ID(マスターID)</param>
        /// <param name="onSelectFunc"></param>
        public void Initialize(Type type, int saveData_wearId, int serverSaveData_wearId, DefaultAvatarScrollData.OnSelect onSelectFunc)
        {
            // The gender picks which gender's coordinate or part records the cache returns, so the
            // list only offers records made for the avatar's current gender.
            DefaultAvatar.Gender myGender = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender();
            DefaultAvatarContainer.List.PartsList ownPartsList = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.propertyParts;

            List<DefaultAvatarScrollData> listData = new List<DefaultAvatarScrollData>();
            switch (type)
            {
                case Type.Coordinate:
                    {
                        // A null result means no coordinate data. The assert reports it and the
                        // method returns before touching the scroll view, so the view keeps
                        // whatever list it had.
                        AvatarCoordinateRecord[] coordinateRecords = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetCoordinateRecords(myGender);
                        if (coordinateRecords == null)
                        {
                            Assert.IsTrue(false, string.Format("コーディネート情報が取得できませんでした."));
                            return;
                        }
                        // Each coordinate record becomes one entry. Its index is the record's
                        // position in the array and its mstDataId is the coordinate id, so the
                        // later match against saveData_wearId compares coordinate ids, not part
                        // ids.
                        for (int i = 0; i < coordinateRecords.Length; i++)
                        {
                            List<int> coordinateErrorParts = new List<int>();
                            // トップス
                            if (coordinateRecords[i].mst_avatar_parts_tops_id > 0)
                            {
                                if (Array.Find(ownPartsList.topsList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_tops_id) == null)
                                {
                                    // プレイヤー所持リストになかったらエラー
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_tops_id);
                                }
                            }
                            // ボトムス
                            if (coordinateRecords[i].mst_avatar_parts_bottoms_id > 0)
                            {
                                if (Array.Find(ownPartsList.bottomsList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_bottoms_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_bottoms_id);
                                }
                            }
                            // 靴下
                            if (coordinateRecords[i].mst_avatar_parts_socks_id > 0)
                            {
                                if (Array.Find(ownPartsList.socksList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_socks_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_socks_id);
                                }
                            }
                            // シューズ
                            if (coordinateRecords[i].mst_avatar_parts_shoes_id > 0)
                            {
                                if (Array.Find(ownPartsList.shoesList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_shoes_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_shoes_id);
                                }
                            }
                            // アクセサリ_頭
                            if (coordinateRecords[i].mst_avatar_parts_accessory_head_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryHeadList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_head_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_head_id);
                                }
                            }
                            // アクセサリ_顔
                            if (coordinateRecords[i].mst_avatar_parts_accessory_face_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryFaceList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_face_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_face_id);
                                }
                            }
                            // アクセサリ_胸
                            if (coordinateRecords[i].mst_avatar_parts_accessory_chest_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryChestList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_chest_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_chest_id);
                                }
                            }
                            // アクセサリ_背
                            if (coordinateRecords[i].mst_avatar_parts_accessory_back_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryBackList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_back_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_back_id);
                                }
                            }
                            // アクセサリ_左腕
                            if (coordinateRecords[i].mst_avatar_parts_accessory_left_arm_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryArmList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_left_arm_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_left_arm_id);
                                }
                            }
                            // アクセサリ_右腕
                            if (coordinateRecords[i].mst_avatar_parts_accessory_right_arm_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryArmList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_right_arm_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_right_arm_id);
                                }
                            }
                            // アクセサリ_左耳
                            if (coordinateRecords[i].mst_avatar_parts_accessory_left_ear_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryEarList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_left_ear_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_left_ear_id);
                                }
                            }
                            // アクセサリ_右耳
                            if (coordinateRecords[i].mst_avatar_parts_accessory_right_ear_id > 0)
                            {
                                if (Array.Find(ownPartsList.accessoryEarList, (r) => r.mstAvatarPartsId == coordinateRecords[i].mst_avatar_parts_accessory_right_ear_id) == null)
                                {
                                    coordinateErrorParts.Add(coordinateRecords[i].mst_avatar_parts_accessory_right_ear_id);
                                }
                            }
                            // コーデパーツリストに要素を作成する
                            DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                            data.color = new Color(255, 255, 255, 1);
                            data.thumbnailName = coordinateRecords[i].thumbnail_name;
                            data.mstDataId = coordinateRecords[i].id;
                            data.index = i;
                            data.name = coordinateRecords[i].name;
                            listData.Add(data);
                        }
                    }
                    break;
                case Type.Hair:
                    // Every non-coordinate kind filters the gender's part records by a single
                    // category id; the number is only compared with each record's mst_category_id.
                    listData = GetContentListData(myGender, type, 1001002);
                    break;
                case Type.Face:
                    listData = GetContentListData(myGender, type, 1001003);
                    break;
                case Type.Tops:
                    listData = GetContentListData(myGender, type, 1001004);
                    break;
                case Type.Bottoms:
                    listData = GetContentListData(myGender, type, 1001005);
                    break;
                case Type.Socks:
                    listData = GetContentListData(myGender, type, 1001006);
                    break;
                case Type.Shoes:
                    listData = GetContentListData(myGender, type, 1001007);
                    break;
                case Type.Pupil:
                    listData = GetContentListData(myGender, type, 1003007);
                    break;
                case Type.Eyebrow:
                    listData = GetContentListData(myGender, type, 1003006);
                    break;
                case Type.AccessoryHead:
                    listData = GetContentListData(myGender, type, 1002001);
                    break;
                case Type.AccessoryFace:
                    listData = GetContentListData(myGender, type, 1002002);
                    break;
                case Type.AccessoryChest:
                    listData = GetContentListData(myGender, type, 1002003);
                    break;
                case Type.AccessoryBack:
                    listData = GetContentListData(myGender, type, 1002004);
                    break;
                // Left and right ears share one category, so both sides list the same records.
                // Only the side flag set in GetContentListData tells the entries apart; the arm
                // cases below work the same way.
                case Type.AccessoryEarLeft:
                    listData = GetContentListData(myGender, type, 1002006);
                    break;
                case Type.AccessoryEarRight:
                    listData = GetContentListData(myGender, type, 1002006);
                    break;
                case Type.AccessoryArmLeft:
                    listData = GetContentListData(myGender, type, 1002005);
                    break;
                case Type.AccessoryArmRight:
                    listData = GetContentListData(myGender, type, 1002005);
                    break;
                // No kind reaches here today. If one did, listData would stay empty, the scroll
                // view would get an empty list and selectIndex would stay 0.
                default:
                    break;
            }

            // Stays 0 when no entry matches saveData_wearId, so the view positions at the first
            // entry. If several entries share the id, the loop keeps running and the last match
            // wins.
            int selectIndex = 0;
            foreach (var data in listData)
            {
                // 初期選択indexを決定
                if (data.mstDataId == saveData_wearId)
                {
                    // This takes the entry's position in listData, not its own index. For part lists
                    // the own index is the position in the full record array. With records [A(cat 1),
                    // B(cat 2), C(cat 2)] and cat 2 selected, C gets index 2 but sits at list
                    // position 1.
                    selectIndex = listData.IndexOf(data);
                }
                // 選択したデフォルトアバターのデータ
                data.name = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText(data.name);
                // The handlers are set from scratch so each entry carries exactly two: the scroll
                // view highlight, then the caller's callback. Multicast delegates run in the order
                // added, so the view updates its highlight before onSelectFunc sees the selection.
                data.onSelect = null;
                data.onSelect += (selectData) =>
                {
                    scrollview.ApplaySelectByMasterDataId(selectData.mstDataId);
                };
                // When onSelectFunc is null, this adds nothing and selecting only moves the
                // highlight.
                data.onSelect += onSelectFunc;
                data.removeSelectStyle = null;
                // The lambda captures the foreach variable. Since C# 5 each iteration gets its own
                // copy, so every entry removes the highlight for its own mstDataId rather than the
                // last entry's.
                data.removeSelectStyle = () =>
                {
                    scrollview.RemoveSelectByMasterDataId(data.mstDataId);
                };
            }
            // The view is given the list and the position to show; FIT is the placement mode the
            // grid scroll view applies to selectIndex.
            scrollview?.Initialize(listData, selectIndex, NORMEREL.ReuseScroll.GridScrollView<DefaultAvatarScrollCell, DefaultAvatarScrollData>.SpecifiedPositionType.FIT);
            // Highlights the entry for the locally saved id. This is separate from positioning,
            // which only uses the index.
            scrollview?.ApplaySelectByMasterDataId(saveData_wearId);
            // Marks the entry whose id matches the server-side saved id as attached. This can be a
            // different entry from the highlighted one when the local choice hasn't been saved to
            // the server yet.
            scrollview?.SetAttacheStateByMasterDataId(serverSaveData_wearId);
            initSelectMstId = saveData_wearId;
        }
        public override void Release()
        {
            // Base cleanup runs first, then the view's list is cleared, so the entries and their
            // callbacks are dropped from the view.
            base.Release();

            scrollview?.ClearListView();
        }


        /// <summary>
        /// 指定したタイプの選択肢リストを作成して返す
        /// </summary>
        /// <param name="gender"></param>
        /// <param name="type"></param>
        /// <param name="mstcategoryid"></param>
        /// <returns></returns>
        List<DefaultAvatarScrollData> GetContentListData(DefaultAvatar.Gender gender, Type type, int mstcategoryid)
        {
            // Builds a fresh list on every call, so entries from earlier Initialize calls are
            // never reused.
            var content = new List<DefaultAvatarScrollData>();
            AvatarPartsRecord[] partsRecords = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecords(gender);

            // A linear scan over every record of the gender. Matching records are kept in array
            // order, and the result is empty when no record has the category.
            for (int j = 0; j < partsRecords.Length; j++)
            {
                if (partsRecords[j].mst_category_id == mstcategoryid)
                {
                    AvatarPartsRecord record = partsRecords[j];
                    DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                    data.thumbnailName = record.thumbnail_name;
                    data.index = j;
                    data.mstDataId = record.id;
                    // Only the side-specific accessory kinds set a flag. All other kinds leave
                    // both flags false, and no kind sets both.
                    if (type == Type.AccessoryEarLeft || type == Type.AccessoryArmLeft)
                    {
                        // 左装備
                        data.isLeftEquipment = true;
                    }
                    if (type == Type.AccessoryEarRight || type == Type.AccessoryArmRight)
                    {
                        // 右装備
                        data.isRightEquipment = true;
                    }
                    data.color = new Color(255, 255, 255, 1);
                    // The raw record name is stored here; Initialize replaces it with the
                    // localized UI text afterwards.
                    data.name = record.name;
                    content.Add(data);
                }
            }
            return content;
        }

        /// <summary>
        /// ユーザーが持つパーツから作成する
        /// </summary>
        /// <param name="partsList"></param>
        /// <param name="gender"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        List<DefaultAvatarScrollData> GetContentListDataFromPartsList(DefaultAvatarContainer.List.PartsData[] partsList, DefaultAvatar.Gender gender, Type type)
        {
            var content = new List<DefaultAvatarScrollData>();
            AvatarPartsRecord[] partsRecords = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecords(gender);

            for (int j = 0; j < partsList.Length; j++)
            {
                AvatarPartsRecord record = Array.Find(partsRecords, (r) => r.id == partsList[j].mstAvatarPartsId);
                if (record == null) continue;

                // スクロールビュー用のパーツデータの設定
                DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                data.thumbnailName = record.thumbnail_name;
                data.index = j;
                data.mstDataId = record.id;
                if (type == Type.AccessoryEarLeft  || type == Type.AccessoryArmLeft)
                {
                    // 左装備
                    data.isLeftEquipment = true;
                }
                if (type == Type.AccessoryEarRight || type == Type.AccessoryArmRight)
                {
                    // 右装備
                    data.isRightEquipment = true;
                }
                data.color = new Color(255, 255, 255, 1);
                data.name = record.name;
                content.Add(data);
            }
            return content;
        }
    }

}
