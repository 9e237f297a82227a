/*
 * Builds a static cache of emote records from the master data. Load turns each EmoteMasterRecord
 * into an EmoteData with a localised name and keeps those whose ID fits the requested DataType.
 * For DataType.All, Load also rebuilds the ID map that Get reads. Initialize must run first: it
 * creates one list per DataType and loads only All, so the Emote and Voice lists stay empty until
 * Load is called with those types. The bundle-name and by-ID lookups search one per-type list, and
 * only for the project id checked in AppConfig; otherwise they return false.
 */
using Delta.Network.Master;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Core.WWWModule;

namespace Delta.Avatar.Emote
{
    /// <summary>
    /// EmoteMasterData.cs
    /// エモートのマスターデータ管理
    /// </summary>
    public class EmoteMasterData
    {

        /// <summary>
        /// データの区分
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Each value is also the index of its list in emoteDataLists.
            /// </summary>
            All = 0,        //デフォルト取得
            Emote = 1,      //エモート
            Voice = 2,      //音声エモート
        }
        /// <summary>
        /// 区分ごとのエモートデータ一覧
        /// </summary>
        private static List<EmoteData>[] emoteDataLists = null;


        /// <summary>
        /// idからeomoteを返す
        /// </summary>
        private static Dictionary<int, EmoteData> emoteDataMaps = null;
        
        /// <summary>
        /// マスターを取得済みか
        /// </summary>
        private static bool isLoaded = false;
        
        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            // リストを作る
            emoteDataLists = new List<EmoteData>[System.Enum.GetNames(typeof(DataType)).Length];

            // One list per DataType value, three in all, each starting empty.
            for (int idx = 0; idx < emoteDataLists.Length; ++idx)
            {
                emoteDataLists[idx] = new List<EmoteData>();
            }

            // クラス作ったら呼ぶ
            Load(DataType.All);
        }

        /// <summary>
        /// IDから取得
        /// LoadしてなければNULLが帰ってくる
        /// </summary>
        /// <param name="id">ID.</param>
        public static void Get(int id, out EmoteData result)
        {
            // Reads only the map built by Load(DataType.All); before that load, or for an unknown
            // ID, result is null.
            if (emoteDataMaps != null && emoteDataMaps.ContainsKey(id))
            {
                result = emoteDataMaps[id];
            }
            else
            {
                result = null;
            }
        }

        /// <summary>
        /// 区分に合ったデータかチェック(IDを区分によって分けるため)
        /// </summary>
        /// <param name="id">EmoteID</param>
        /// <param name="type">区分</param>
        /// <returns></returns>
        public static bool DataCheck(int id,DataType type)
        {
            bool result = true;

            // All accepts any ID; Emote and Voice accept only IDs inside their EmoteID ranges,
            // both bounds included. A type outside the switch leaves result true.
            switch (type)
            {
                case DataType.All:
                    //全て取得
                    break;
                case DataType.Emote:
                    if(id < (int)EmoteID.EMOTE_01 || id > (int)EmoteID.EMOTE_9999)
                    {
                        result = false;
                    }
                    break;
                case DataType.Voice:
                    if(id < (int)EmoteID.EMOTE_VOICE_01 || id > (int)EmoteID.EMOTE_VOICE_9999)
                    {
                        result = false;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// 更新されたマスターデータから取得
        /// マスター未取得時はNULLが帰ってくるので注意
        /// </summary>
        public static EmoteData[] Load(DataType type)
        {
            // Requires Initialize to have created emoteDataLists; before that, indexing it throws.
            List<EmoteData> retList = new List<EmoteData>();
            // The slot is replaced before the master is fetched, so a missing master leaves an
            // empty list for this type, returns null and keeps the previous ID map.
            emoteDataLists[(int)type] = retList;
            // マスターを取得
            EmoteMaster emoteMaster = SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<EmoteMaster>();
            if (emoteMaster == null)
            {
                return null;
            }

            EmoteMasterRecord[] emoteMasterRecords =
                emoteMaster.GetRecordValues<EmoteMasterRecord>();
            if (emoteMasterRecords != null)
            {
                foreach (var val in emoteMasterRecords)
                {
                    var eData = new EmoteData();
                    eData.ID = val.emote_id;
                    // The display name is looked up through GetSystemText using the record's name
                    // field.
                    eData.Name = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(val.name);
                    eData.IconName = val.icon_name;
                    eData.AssetBundleName = val.assetbundle_name;
                    eData.MotionName = val.motion_name;
                    eData.EffectName = val.effect_name;
                    eData.isUserFree = val.is_use_free;
                    eData.isOnChair = val.is_on_chair;
                    eData.EffectEndTime = val.effect_end_time;
                    eData.SortNo = val.sort_no;
                    eData.publicStarted = val.publicStarted;
                    eData.publicEnded = val.publicEnded;

                    // Every record is converted, but only those passing DataCheck for the
                    // requested type are kept.
                    if (DataCheck(val.emote_id, type))
                    {
                        retList.Add(eData);
                    }
                }
            }

            //全てのデータ取得ならIDを元にデータ格納
            if(type == DataType.All)
            {
                emoteDataMaps = new Dictionary<int, EmoteData>();

                foreach(var data in retList)
                {
                    // Dictionary.Add throws on a repeated emote_id, leaving the map partly filled.
                    emoteDataMaps.Add(data.ID, data);
                }
            }
            
            return retList.ToArray();
        }

        /// <summary>
        /// 該当のassetBundleNameが管理対象かどうか
        /// </summary>
        private static bool IsContainBundleName(DataType type, string bundleName)
        {
            var emoteDataList = emoteDataLists[(int)type];

            if (emoteDataList != null)
            {
                foreach (var value in emoteDataList)
                {
                    if (value.AssetBundleName == bundleName)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// 該当のassetBundleNameが管理対象かどうか
        /// </summary>
        public static bool IsContainBundleName(string bundleName)
        {
            var checkType = DataType.All;
            if (AppConfig.projectId == AppConfig.ProjectId.Dialive)
            {
                // Only for this project id is the Emote list searched; for any other project the
                // method returns false.
                checkType = DataType.Emote;
            }

            if(checkType != DataType.All)
            {
                if (IsContainBundleName(checkType, bundleName))
                {
                    return true;
                }
            }
            

            return false;
        }

        private static bool GetEmoteDataById(DataType type, int id, ref EmoteData retData)
        {
            var emoteDataList = emoteDataLists[(int)type];

            if (emoteDataList != null)
            {
                // Linear scan; the first record with a matching ID wins.
                foreach (var data in emoteDataList)
                {
                    if (data.ID == id)
                    {
                        retData = data;
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// IDからエモートデータを取得する。
        /// </summary>
        public static bool GetEmoteDataById(int id, out EmoteData retData)
        {
            retData = null;


            // Outside the checked project id, retData stays null and false is returned. Inside it,
            // only the Emote list is searched, which Initialize alone leaves empty.
            var checkType = DataType.All;
            if(AppConfig.projectId == AppConfig.ProjectId.Dialive)
            {
                checkType = DataType.Emote;
            }

            if (checkType != DataType.All)
            {
                if (GetEmoteDataById(checkType, id, ref retData))
                {
                    return true;
                }
            }
                

          
            return false;
        }
    }
}
