/*
 * Holds one instance of each concrete BaseMasterData subclass, keyed by its MasterName, and fills
 * them from encrypted, zipped .db files. Init must run first: it creates the CryptManager used for
 * decryption and builds the table through ResetMasters. DownloadCheck compares the saved
 * per-character version list with the server list and splits it into needUpdateVersions and
 * existVersions, which LoadFromLocal and DownloadMasters read later. Both start many asynchronous
 * tasks at once and wait, frame by frame, for a counter to reach the list length; every payload
 * passes through PreProcessToLoadDB, which decrypts, unzips and hands the data to the master.
 */
using Delta.Avatar;
using Delta.Core;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Delta.Network.Master
{
    //マスターデータ管理クラス
    public class MasterDataManager : SingletonMonoBehaviour<MasterDataManager>
    {
        static readonly string VersionsFileName = "versions";
        /// <summary>
        /// Relative request path; DownloadMasters appends the .db file name, so a master named item
        /// is requested as master_data/download/item.db.
        /// </summary>
        static readonly string MasterDataDownloadURL = "master_data/download/";
        static readonly string DBExt = ".db";

        /// <summary>
        /// ResetMasters fills both maps together: masters goes from MasterName to instance,
        /// masterNames from the concrete type to that name, so GetMasterData can look up by type
        /// parameter.
        /// </summary>
        Dictionary<string, BaseMasterData> masters = new Dictionary<string, BaseMasterData>();
        Dictionary<Type, string> masterNames = new Dictionary<Type, string>();


        CryptManager cryptManager;
        /// <summary>
        /// Static working folder under the temporary cache path, handed to every LoadDB call and
        /// removed with all its contents in OnDestroy.
        /// </summary>
        static string tmpMasterDataDir;

        /// <summary>
        /// Set only when decryption or unzipping fails in PreProcessToLoadDB; a failed download or
        /// cache read does not set it. LoadFromLocal and DownloadMasters clear it when they start,
        /// the StreamingAssets load does not.
        /// </summary>
        public bool IsFailed { get => isFailed; }
        bool isFailed = false;

        //マスターデータを格納するアプリ内パス
        public string MasterDataDir { get => masterDataDir; }
        private string masterDataDir;

        /// <summary>
        /// Guards Init so the CryptManager and the master table are built once.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// Both are written by DownloadCheck and stay null before it runs or when the server list
        /// is null; the count and size getters read needUpdateVersions directly, so they need a
        /// completed check first.
        /// </summary>
        List<MasterVersionRecord> needUpdateVersions;
        List<MasterVersionRecord> existVersions;

        //マスターテーブルを格納するディレクトリを作成する
        private void SetupDirectory()
        {
            // Creates only what is missing, so calling it when both folders exist changes nothing.
            if (!Directory.Exists(masterDataDir))
            {
                Directory.CreateDirectory(masterDataDir);
            }

            if (!Directory.Exists(tmpMasterDataDir))
            {
                Directory.CreateDirectory(tmpMasterDataDir);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Keeps the manager, its child CryptManager and the loaded masters alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);

            // 永続ディレクトリ
            masterDataDir = Application.persistentDataPath + "/master/";

            tmpMasterDataDir = Application.temporaryCachePath + "/tmp_master/";

            // Runs after both paths are assigned, since it creates those folders.
            SetupDirectory();
        }

        public void Init(string language)
        {
            // Later calls return here even with a different language; ResetMasters is the way to
            // rebuild the table for another language.
            if (isInitialized)
            {
                return;
            }

            if (cryptManager == null)
            {
                // Parented under this object so it shares its lifetime; PreProcessToLoadDB passes
                // it to every DecryptTask.
                cryptManager = CryptManager.CreateThreadCryptManager().GetComponent<CryptManager>();
                cryptManager.transform.SetParent(transform);
            }

            ResetMasters(language);

            isInitialized = true;
        }

        /// <summary>
        /// Throws away every instance, loaded data included, and creates fresh ones, so masters
        /// must be loaded again afterwards.
        /// </summary>
        public void ResetMasters(string language)
        {
            masters.Clear();
            masterNames.Clear();
            Type baseType = typeof(BaseMasterData);
            Type textType = typeof(TextMaster);
            // Scans only the assembly that defines BaseMasterData and skips abstract types and
            // MasterVersion. Each found type needs a parameterless constructor for Activator, and
            // two types reporting the same MasterName make Dictionary.Add throw.
            foreach (var type in Assembly.GetAssembly(baseType).GetTypes().Where(t => t.IsSubclassOf(baseType) && !t.IsAbstract && t != typeof(MasterVersion)))
            {
                BaseMasterData master = (BaseMasterData)Activator.CreateInstance(type);
                // Language is set on TextMaster subclasses before any data is loaded into them.
                if (type.IsSubclassOf(textType))
                {
                    (master as TextMaster).SetLanguage(language);
                }
                masters.Add(master.MasterName, master);
                masterNames.Add(type, master.MasterName);
            }
        }

        private void DeleteTmpMasterDataDirectory()
        {
            if (Directory.Exists(tmpMasterDataDir))
            {
                Directory.Delete(tmpMasterDataDir, true);
            }
        }

        private void OnDestroy()
        {
            DeleteTmpMasterDataDirectory();
        }

        //マスタークラスを取得する
        public T GetMasterData<T>() where T : BaseMasterData
        {
            // Returns null for a type not in the table: abstract types, MasterVersion, types from
            // other assemblies, or any type before Init.
            Type type = typeof(T);
            if (!masterNames.ContainsKey(type))
            {
                return null;
            }
            return (T)masters[masterNames[type]];
        }

        /// <summary>
        /// 永続データフォルダのマスター情報を削除
        /// </summary>
        public void DeleteAllCache()
        {
            // Empties the persistent master folder but keeps the folder itself. The saved version
            // list is left as is, so the next DownloadCheck finds every file missing and lists
            // every server master for download again.
            DirectoryInfo info = new DirectoryInfo(masterDataDir);

            //ファイルを削除する
            foreach (FileInfo file in info.GetFiles())
            {
                file.Delete();
            }
            //フォルダを削除する
            foreach (DirectoryInfo dir in info.GetDirectories())
            {
                dir.Delete(true);
            }
        }

        public int GetNeedUpdateVersionsCount()
        {
            return needUpdateVersions.Count;
        }

        /// <summary>
        /// Adds up the size field of each pending record in an int; records of 120 and 300 give
        /// 420.
        /// </summary>
        public int GetNeedUpdateVersionsSize()
        {
            int size = 0;
            foreach (MasterVersionRecord record in needUpdateVersions)
            {
                size += record.size;
            }
            return size;
        }

        /// <summary>
        /// サーバーとローカルのマスターバージョン差分を確認する
        /// </summary>
        public IEnumerator DownloadCheck(MasterVersionRecord[] serverVersionRecords)
        {
            ulong serverTime = (ulong)SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();

            List<MasterVersionRecord> localVersions = GetLocalVersionRecords();

            // The local list is never null here, so the out lists are null only when
            // serverVersionRecords is null. In that case the check ends without a result.
            SeparationMasterInfos(localVersions.ToArray(), serverVersionRecords, out needUpdateVersions, out existVersions);

            if (needUpdateVersions == null)
            {
                yield break;
            }
        }

        /// <summary>
        /// Reads the "Version" string from user save data for the logged-in character's uuid and
        /// turns each entry of its master version list into a record. With no saved string the list
        /// is empty, never null.
        /// </summary>
        public List<MasterVersionRecord> GetLocalVersionRecords()
        {
            List<MasterVersionRecord> rslt = new List<MasterVersionRecord>();

            string versionText = SaveData.SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "Version", string.Empty);
            if (versionText != "")
            {
                foreach (var mst in CheckDownloadContainer.GetResponse(versionText).__dat.masterVersionList)
                {
                    MasterVersionRecord record = new MasterVersionRecord();
                    record.name = mst.name;
                    record.size = mst.size;
                    // The entry's modified value is what SeparationMasterInfos compares as the
                    // version number.
                    record.version = mst.modified;
                    rslt.Add(record);
                }
            }

            return rslt;
        }

        /// <summary>
        /// マスター情報をローカルのキャッシュデータからロードする
        /// </summary>
        public IEnumerator LoadFromLocal()
        {
            isFailed = false;

            ulong serverTime = (ulong)GameTimeManager.Instance.GetGameUnixTime();

            //キャッシュから読み込み済みとするデータを取得
            if (existVersions != null && existVersions.Count > 0)
            {
                yield return StartCoroutine(LoadMastersFromLocal(existVersions, serverTime));
            }

            LogMasters();
        }

        //マスターをダウンロードする
        public IEnumerator DownloadMasters()
        {
            isFailed = false;

            // Without a completed DownloadCheck, or after a null server list, there is nothing to
            // download.
            if (needUpdateVersions == null)
            {
                yield break;
            }

            ulong serverTime = (ulong)SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();

            if (needUpdateVersions != null && needUpdateVersions.Count > 0)
            {
                yield return StartCoroutine(DownloadMasters(needUpdateVersions, serverTime));
            }
        }

        void LogMasters()
        {
        }

        /// <summary>
        /// Decrypts, then unzips, then calls LoadDB on the master. The finish callback runs once on
        /// each of the three outcomes (decryption failure, unzip failure, or load), which the
        /// counting waits in LoadMastersFromLocal and DownloadMasters need in order to end.
        /// </summary>
        IEnumerator PreProcessToLoadDB(BaseMasterData master,int version,ulong serverTime,byte[] data,System.Action onFinishPreProcess=null)
        {
            DecryptTask decryptTask = new DecryptTask(cryptManager, data);
            // Polls once per frame until the CryptManager calls back.
            while (decryptTask.IsWaiting)
            {
                yield return null;
            }
            if (decryptTask.IsSucceeded)
            {
                UnzipTask unzipTask=new UnzipTask(decryptTask.result);
                while (unzipTask.IsWaiting)
                {
                    yield return null;
                }
                if (!unzipTask.IsSucceeded)
                {
                    Debug.LogErrorFormat("データ解凍失敗:{0}", master.MasterName);
                    onFinishPreProcess?.Invoke();
                    isFailed = true;
                    yield break;
                }
                // The temporary folder is given to LoadDB as its working location.
                master.LoadDB(unzipTask.unzipped, version, serverTime,tmpMasterDataDir);
            }
            else
            {
                Debug.LogErrorFormat("データ解読失敗:{0}", master.MasterName);
                onFinishPreProcess?.Invoke();
                isFailed = true;
                yield break;
            }
            onFinishPreProcess?.Invoke();
        }

        /// <summary>
        /// Worked case: local {a:3, b:5}, server {a:4, b:5, c:1}, with a.db and b.db cached. a has
        /// 3 &lt; 4, so a.db is deleted and a is listed for update; b has 5 ≥ 5 and a file, so it
        /// counts as current; c is not local, so it is listed. A local version above the server's
        /// also counts as current. With a null local array every server record is listed and
        /// newVersionMasters stays null; duplicate local names make Dictionary.Add throw.
        /// </summary>
        void SeparationMasterInfos(MasterVersionRecord[] localVersions, MasterVersionRecord[] serverVersions,out List<MasterVersionRecord> oldOrEmptyVersionMasters,out List<MasterVersionRecord> newVersionMasters)
        {
            //変化なし:newVersionMasters
            //古い:oldOrEmptyVersionMasters
            //新しいデータがサーバーアップされていた:oldOrEmptyVersionMasters
            //ローカルにデータがなかった:oldOrEmptyVersionMasters
            //ダウンロード完了の削除されていた:oldOrEmptyVersionMasters
            newVersionMasters = null;
            if (serverVersions==null)
            {
                oldOrEmptyVersionMasters = null;
                return;
            }
            oldOrEmptyVersionMasters = new List<MasterVersionRecord>();
            if(localVersions==null)
            {
                foreach (MasterVersionRecord serverVersion in serverVersions)
                {
                    oldOrEmptyVersionMasters.Add(serverVersion);
                }
                return;
            }

            Dictionary<string, int> localVersionDict = new Dictionary<string, int>();
            foreach (MasterVersionRecord localVersion in localVersions)
            {
                localVersionDict.Add(localVersion.name, localVersion.version);
            }

            newVersionMasters = new List<MasterVersionRecord>();

            foreach (MasterVersionRecord serverVersion in serverVersions)
            {
                string name = serverVersion.name;

                // Cache files are looked up as record name plus .db in the persistent folder.
                string path = masterDataDir + name + DBExt;

                bool isSaved = File.Exists(path);

                if (localVersionDict.ContainsKey(name))
                {
                    if (localVersionDict[name] < serverVersion.version)
                    {
                        if (isSaved)
                        {
                            // The outdated cached file is removed at once, before any new download
                            // begins.
                            File.Delete(path);
                        }
                        oldOrEmptyVersionMasters.Add(serverVersion);
                    }
                    else
                    {
                        if (!isSaved)
                        {
                            oldOrEmptyVersionMasters.Add(serverVersion);
                        }
                        else
                        {
                            newVersionMasters.Add(serverVersion);
                        }
                    }
                }
                else
                {
                    oldOrEmptyVersionMasters.Add(serverVersion);
                }
            }
        }

        /// <summary>
        /// Starts one LoadTask per record without waiting, then waits until finishLoadCount reaches
        /// the list length. Each record must add exactly one to the counter: directly when skipped
        /// or when reading fails, otherwise through PreProcessToLoadDB's callback; if not, the wait
        /// never ends.
        /// </summary>
        IEnumerator LoadMastersFromLocal(List<MasterVersionRecord> loadMasterInfoList, ulong serverTime)
        {
            int finishLoadCount = 0;
            foreach (MasterVersionRecord info in loadMasterInfoList)
            {
                // Names with no master instance are counted as done and not read.
                if (!masters.ContainsKey(info.name))
                {
                    finishLoadCount++;
                    continue;
                }

                BaseMasterData master = masters[info.name];

                //StreamingAssetsが指定されていたら、ローカルのファイルは参照しない
                if (master.IsStreamingAssets)
                {
                    finishLoadCount++;
                    continue;
                }

                if (master.IsLoaded)
                {
                    // Old records are cleared before the cached data is loaded again.
                    master.ClearRecords();
                }

                System.Action<bool, byte[]> OnEndLoadDB = (isSucceeded, result) =>
                {
                    if (!isSucceeded)
                    {
                        Debug.Log("キャッシュ読み込み失敗");
                        finishLoadCount++;
                        return;
                    }
                    StartCoroutine(PreProcessToLoadDB(master, info.version, serverTime, result, () => finishLoadCount++));
        };
                // Reads MasterName plus .db from the persistent folder; the task object is not
                // kept and reports only through OnEndLoadDB.
                new LoadTask(master.MasterName + DBExt, masterDataDir, OnEndLoadDB);
            }

            while (finishLoadCount < loadMasterInfoList.Count)
            {
                yield return null;
            }
        }

        //StreamingAssetsフラグが立っているマスターデータをロード
        public IEnumerator LoadMastersFromStreamingAssets(Action callback = null)
        {
            // Requires Init; the callback still runs here so a caller waiting on it can continue.
            if (!isInitialized)
            {
                Debug.LogError("MasterDataManager is Not Initialized. plz do init.");
                callback?.Invoke();
                yield break;
            }

            foreach (var pair in masters)
            {
                if (!pair.Value.IsStreamingAssets)
                {
                    continue;
                }

                Debug.LogFormat("StreamingAssets:{0}", pair.Value.MasterName);

                BaseMasterData master = pair.Value;

                if (master.IsLoaded)
                {
                    master.ClearRecords();
                }

                // Unlike the cache and download paths, these loads run one after another: each
                // master is read from db/<name>.db in StreamingAssets and fully processed before
                // the next.
                StreamingAssetsLoadTask task = new StreamingAssetsLoadTask("db/" + master.MasterName + DBExt);
                while (task.IsWaiting)
                {
                    yield return null;
                }

                // Version and server time are passed as 0, and no finish callback is given because
                // this loop already waits for the nested coroutine.
                yield return PreProcessToLoadDB(master, 0, 0, task.Result);
            }

            callback?.Invoke();
        }

        /// <summary>
        /// For each record either skips it, or downloads and saves it and then loads it when a
        /// master exists. The final wait needs incCounter to run once per record: on skip, on
        /// download failure, after saving a file with no master, or from PreProcessToLoadDB.
        /// </summary>
        IEnumerator DownloadMasters(List<MasterVersionRecord> downloadMasters, ulong serverTime)
        {
            ActionLogger.Message("Masters : Start");

            int finishDownloadCount = 0;
            foreach (MasterVersionRecord info in downloadMasters)
            {
                string dbFileName;
                Action<byte[]> postSaveFunc;
                System.Action incCounter = () =>
                {
                    finishDownloadCount++;
                    ActionLogger.MessageFormat("Masters : {0}/{1}", finishDownloadCount, downloadMasters.Count);
                };

                //ローカルに含まれていないマスター
                if (!masters.ContainsKey(info.name))
                {
                    // A name with no master is still downloaded and saved, but nothing is loaded
                    // into memory.
                    dbFileName = info.name + DBExt;
                    postSaveFunc = null;
                }
                else
                {
                    BaseMasterData master = masters[info.name];

                    if (master.IsLoaded)
                    {
                        //最新バージョンと一致すれば、ダウンロード処理は行わない
                        if (master.Version == info.version)
                        {
                            incCounter();
                            continue;
                        }

                        master.ClearRecords();
                    }

                    dbFileName = master.MasterName + DBExt;
                    postSaveFunc = (result) =>
                    {
                        StartCoroutine(PreProcessToLoadDB(master, info.version, serverTime, result, incCounter));
                    };
                }

                Debug.Log("マスターデータダウンロード開始");
                Action<bool, byte[]> onDLMstData = (isSucceeded, result) =>
                {
                    if (!isSucceeded)
                    {
                        Debug.Log("マスターデータダウンロード失敗 : " + dbFileName);
                        incCounter();
                        return;
                    }

                    Debug.Log("マスターデータダウンロード成功 : " + dbFileName);

                    Debug.Log("マスターデータ保存");
                    // The bytes written to disk come from WebRequestManager.Instance.Bytes, while
                    // loading uses the callback's result.
                    new SaveTask(dbFileName, masterDataDir, WebRequestManager.Instance.Bytes, (succeeded, folderPath) =>
                    {
                        if (succeeded)
                        {
                            Debug.Log("マスターデータ保存成功 : " + folderPath);
                        }
                        else
                        {
                            Debug.Log("マスターデータ保存失敗 : " + folderPath);
                        }

                        // Loading goes ahead whether or not saving succeeded.
                        if (postSaveFunc != null)
                        {
                            postSaveFunc(result);
                            return;
                        }

                        incCounter();
                    });
                };
                new WebDLTask(MasterDataDownloadURL + dbFileName, MasterDataContainer.GetRequestData(), WebRequestManager.ReceiveType.Byte, onDLMstData);
            }

            while (finishDownloadCount < downloadMasters.Count)
            {
                yield return null;
            }

            ActionLogger.Message("Masters : End");
        }
    }

    /// <summary>
    /// Row type of the table named version; here it carries the name, version and size entries
    /// built from saved and server version lists and compared by name and version.
    /// </summary>
    [SQLite4Unity3d.Table("version")]
    public class MasterVersionRecord : IMasterDataRecord
    {
        public string RecordString()
        {
            // Leaves out size.
            return "name: " + name + " version: " + version;
        }

        public string name
        {
            get; set;
        }
        public int version
        {
            get; set;
        }
        public int size
        {
            get; set;
        }

    }
}
