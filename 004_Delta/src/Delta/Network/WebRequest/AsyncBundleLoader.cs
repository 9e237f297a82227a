/*
 * Loads avatar and world asset bundles, either from local storage or by download, decrypting some
 * of them, and keeps a disk cache indexed by an encrypted ID table. There are two pipelines. In
 * the callback pipeline, file and download callbacks append to waitAsyncList_, and Update moves
 * the head entry through decryption and the CreateBundleAndAsset coroutine. In the task pipeline,
 * BundleDownloadOrStrageloadTask awaits each step in order. Both report through ExecuteDelegate,
 * which also fills the avatar reference-count cache. Initialize, run from Start if not called
 * earlier, must come before any load, because it creates the file and crypt managers and reads the
 * ID table that Update later encrypts and writes back.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Assertions;
using IwSdk.Common;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using IwSdk.Common.Constant;
using Constant = IwSdk.Common.Constant;
using Object = UnityEngine.Object;


namespace Delta.Network.WebRequest
{
    public class AsyncBundleLoader : MonoBehaviour
    {
        /// <summary>
        /// Queue of binaries waiting to become bundles. Update, DecryptDelegate and
        /// CreateBundleAndAsset only ever work on index 0, so entries are processed one at a time
        /// in arrival order. It stays null until Initialize, which is why Update and
        /// waitAsyncListCount test it for null.
        /// </summary>
        private List<AsyncBinaryStore> waitAsyncList_;
        /// <summary>
        /// The coroutine that is loading the head entry. When the head ends, Update stops it and
        /// clears the field so the next entry starts with its own coroutine.
        /// </summary>
        private IEnumerator asyncCoroutine_;
        /// <summary>
        /// Child objects created in Initialize that carry ThreadFileLoaderManager and
        /// IW_CryptManager; every storage and crypt call reaches its component through GetComponent
        /// on them.
        /// </summary>
        private GameObject loadManager_;
        private GameObject cryptManager_;
        /// <summary>
        /// Maps a binary ID to its stored file name, version and file type. Initialize fills it
        /// from CHACHE_BIN, and Update writes it back whenever its date moves past idRegistDate_.
        /// </summary>
        private ModelIDManager modelIdManager_ = null;
        /// <summary>
        /// Date of the last requested ID-table save; Update starts another save only when
        /// modelIdManager_.GetDate() returns a later value.
        /// </summary>
        private System.DateTime idRegistDate_;
        private string accountToken_ = "";
        private string characterUUID_ = "";
        bool initialized_ = false;
        /// <summary>
        /// totalFiles and fileNo are set by SetFileCount and passed to progress downloads in
        /// downloadRequestAsync; totalFiles starts at 1, so a single download is assumed until
        /// SetFileCount is called.
        /// </summary>
        private int totalFiles = 1;
        private int fileNo;

        /// <summary>
        /// Notifiers that have not yet reported completion; Update polls each one every frame and
        /// drops it once NotifyProgress returns true.
        /// </summary>
        List<WebRequestProgressNotifier> progressItems_ = new List<WebRequestProgressNotifier>();

        /// <summary>
        /// アバター情報の保持
        /// </summary>
        AvatarObjectCache avatarObjectCache_ = null;

        AsyncBundleBlackList avatarBlackList_ = null;

        /// <summary>
        /// Decryption keys obtained by the task pipeline, keyed by binary ID, so a later load of
        /// the same ID skips the key request; no code in this class removes entries.
        /// </summary>
        Dictionary<string, byte[]> cryptKeyDictionary_ = new Dictionary<string, byte[]>();

        /// <summary>
        /// Version value meaning "any cached copy will do": with it a download happens only when no
        /// file is recorded for the ID, as IsNeedDownload and the checks in StartBundleLoadAsync
        /// show.
        /// </summary>
        public const int EXTRA_VERSION_NOCOMPARE = - 1;
        public const int EXTRA_VERSION_NOCACHE = -2;

        /// <summary>
        /// Result callback for a load. Its bool return becomes ExecuteDelegate's return value, and
        /// CreateBundleAndAsset logs an error when it is false. One load can invoke it several
        /// times, once for each scene and each asset that loads.
        /// </summary>
        public delegate bool AsyncDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo);

        /// <summary>
        /// Name of the file, under ThreadFileLoaderManager.GetSettingFilePath(), that holds the
        /// encrypted ID table.
        /// </summary>
        private const string CHACHE_BIN = "DLCHACHE.bin";
        /// <summary>
        /// The ASCII bytes of ID_KEY and the ID_IVVEC array are handed to IW_CryptManager both when
        /// Initialize decrypts CHACHE_BIN and when Update encrypts it, so reading and writing
        /// depend on the same two values.
        /// </summary>
        private static string ID_KEY = "REPLACE_WITH_32_CHAR_ID_KEY_0000";
        private static byte[] ID_IVVEC = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x00, 0x01, 0x02, 0x03, 0x04, 0x05 };

        /// <summary>
        /// Stage at which a task-pipeline load stopped, stored in AsyncResult.failState_. Complete
        /// marks success, and None is the value before any outcome has been set.
        /// </summary>
        public enum LoadState
        {
            None = 0,
            Unknown,
            Invalid,
            StorageLoad,
            Download,
            FileSave,
            CryptRequest,
            Decode,
            BundleLoad,
            Complete
        }

        /// <summary>
        /// Outcome passed to the notify and endNotify callbacks of the task pipeline. httpCode_
        /// stays 0 when the bytes came from storage, which WaitAndLoadBundleTask and
        /// DownloadBundleTask use to decide whether to save; cryptCode_ holds the HTTP code of a
        /// key request.
        /// </summary>
        public class AsyncResult
        {
            public LoadState                failState_;
            public long                     httpCode_;
            public bool                     httpError_;
            public string                   httpErrorJson_ = "";
            public bool                     networkError_;
            public long                     cryptCode_;
            public Constant.FileType        fileType_;
        }

        /// <summary>
        /// Reference-counted cache of loaded avatar models and their bundles, keyed by binary ID.
        /// An entry whose count drops to zero is not freed at once: DecrementCache arms a
        /// five-second timer that Update counts down, and IncrementCache or AddModel within that
        /// time cancels it.
        /// </summary>
        public class AvatarObjectCache
        {
            public class AvatarCache
            {
                public int refCount_;
                public Object avatarModel_;
                public AssetBundle assetBundle_;
                /// <summary>
                /// Seconds left before the entry is unloaded and removed; 0 means no removal is
                /// pending.
                /// </summary>
                public float eraseCounter_;
                public string modelName_ = "";

                public AvatarCache(Object model, AssetBundle bundle, string mdlname)
                {
                    refCount_ = 1;
                    avatarModel_ = model;
                    assetBundle_ = bundle;
                    modelName_ = mdlname;
                    eraseCounter_ = 0;
                }
            }

            Dictionary<string, AvatarCache> avatarDictionary_ = new Dictionary<string, AvatarCache>();

            /// <summary>
            /// Debug text with the first 12 characters of each key and its reference count, one
            /// line per entry, shown by OnGUI.
            /// </summary>
            public string DumpAll()
            {
                string dump = "";
                foreach ( KeyValuePair<string, AvatarCache> element in avatarDictionary_ )
                {
                    dump += "Code=" + element.Key.Substring(0,12) + " Ref=" + element.Value.refCount_.ToString() + "\n";
                }
                return dump;
            }

            /// <summary>
            /// 参照カウンタのみ
            /// </summary>
            public void ClearCacheCounter(string exclude)
            {
                // Forces every count to 0 except the entry named by exclude, which gets 1, so the
                // ClearUnreferencedCache call that follows unloads and removes every other entry.
                // A timer already armed on the kept entry is left running, so Update can still
                // remove it later.
                foreach (KeyValuePair<string, AvatarCache> element in avatarDictionary_)
                {
                    if (element.Key != exclude)
                    {
                        element.Value.refCount_ = 0;
                    }
                    else
                    {
                        element.Value.refCount_ = 1;
                    }
                }
                ClearUnreferencedCache();
            }

            /// <summary>
            /// 参照カウンタが0の物を削除
            /// </summary>
            private void ClearUnreferencedCache()
            {
                // Keys are collected first and removed after the loop because a Dictionary cannot
                // be changed while it is being enumerated. Unload(true) also destroys objects
                // already loaded from each bundle.
                List<string> removeItem = new List<string>();
                foreach (KeyValuePair<string, AvatarCache> element in avatarDictionary_)
                {
                    if (element.Value.refCount_ <= 0)
                    {
                        if (element.Value.assetBundle_ != null)
                        {
                            element.Value.assetBundle_.Unload(true);
                        }
                        removeItem.Add(element.Key);
                    }
                }
                foreach (string item in removeItem)
                {
                    avatarDictionary_.Remove(item);
                }
            }

            public void ClearCache()
            {
                // Unloads every bundle together with its loaded objects, whatever its reference
                // count, and then empties the table.
                foreach (KeyValuePair<string, AvatarCache> element in avatarDictionary_)
                {
                    if (element.Value.assetBundle_ != null)
                    {
                        element.Value.assetBundle_.Unload(true);
                    }
                }
                avatarDictionary_.Clear();
            }

            /// <summary>
            /// Returns the entry with its count raised and any pending erase cancelled, or null
            /// when the code is not cached, in which case the caller has to load the bundle itself.
            /// </summary>
            public AvatarCache IncrementCache(string code, ulong entity)
            {
                AvatarCache cache;
                if (avatarDictionary_.TryGetValue(code, out cache))
                {
                    cache.refCount_ ++;
                    cache.eraseCounter_ = 0;
                    return cache;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// A new code starts with count 1. For a code already present, the existing entry is
            /// kept and counted again, and the incoming bundle is unloaded with true, so objects
            /// loaded from that second bundle are destroyed and the first model stays the cached
            /// one.
            /// </summary>
            public void AddModel(string code, Object avatar, AssetBundle bundle, string modelname)
            {
                AvatarCache cache;
                if (avatarDictionary_.TryGetValue(code, out cache))
                {
                    cache.refCount_++;
                    cache.eraseCounter_ = 0;
                    bundle.Unload(true);
                    Debug.LogError("ここを何とかして確認@todo");
                }
                else
                {
                    avatarDictionary_.Add(code, new AvatarCache(avatar, bundle, modelname));
                }
            }

            /// <summary>
            /// Null, empty and unknown codes are ignored, and a count already at 0 is not lowered
            /// further. Reaching 0 arms the timer instead of unloading: for example, count 2
            /// followed by two calls gives 0 and eraseCounter_ 5.0.
            /// </summary>
            public void DecrementCache(string code)
            {
                if (string.IsNullOrEmpty(code)) { return; }
                AvatarCache cache;
                if (avatarDictionary_.TryGetValue(code, out cache))
                {
                    if (cache.refCount_ > 0)
                    {
                        cache.refCount_--;
                        if (cache.refCount_ == 0)
                        {
                            cache.refCount_ = 0;
                            cache.eraseCounter_ = 5.0f;
                        }
                    }
                }
            }
            /// <summary>
            /// Counts down each armed timer by deltaTime and skips entries whose timer is 0. For
            /// example, at 0.02 seconds per frame an entry armed with 5.0 is unloaded and removed
            /// after about 250 frames.
            /// </summary>
            public void Update(float deltaTime)
            {
                List<string> removeItem = new List<string>();
                foreach (KeyValuePair<string, AvatarCache> element in avatarDictionary_)
                {
                    if (element.Value.eraseCounter_ > 0)
                    {
                        element.Value.eraseCounter_ -= deltaTime;
                        if (element.Value.eraseCounter_ <= 0)
                        {
                            if (element.Value.assetBundle_ != null)
                            {
                                element.Value.assetBundle_.Unload(true);
                            }
                            removeItem.Add(element.Key);
                        }
                    }

                }
                foreach (string item in removeItem)
                {
                    avatarDictionary_.Remove(item);
                }
            }
        }

        /// <summary>
        /// Blacklist key made of an ID and a version. The dictionary in AsyncBundleBlackList
        /// compares keys through Equals and GetHashCode, which both use the two fields. The ==
        /// operator returns false whenever either side is null, even when both are, so null tests
        /// should cast to object as Equals does.
        /// </summary>
        public class AsyncBlackListKey
        {
            public AsyncBlackListKey()
            {
            }

            public AsyncBlackListKey(string id, int ver)
            {
                id_ = id;
                version_ = ver;
            }

            public string id_ = "";
            public int version_ = 0;

            /// <summary>
            /// GetHashCode
            /// </summary>
            public override int GetHashCode() { return id_.GetHashCode() ^ version_.GetHashCode(); }

            /// <summary>
            /// Equals
            /// </summary>
            public override bool Equals(object obj)
            {
                AsyncBlackListKey other = obj as AsyncBlackListKey;
                if ((object)other == null)
                {
                    return false;
                }
                return (this.id_ == other.id_ && this.version_ == other.version_);
            }

            /// <summary>
            /// ==演算子 オーバーライド
            /// </summary>
            public static bool operator ==(AsyncBlackListKey a, AsyncBlackListKey b)
            {
                // nullかを調べる
                if ((object)a == null || (object)b == null)
                    return false;

                if (a.id_ == b.id_ && a.version_ == b.version_)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// !=演算子 オーバーライド
            /// </summary>
            public static bool operator !=(AsyncBlackListKey a, AsyncBlackListKey b)
            {
                return !(a == b);
            }
        }


        /// <summary>
        /// Records ID and version pairs together with a failure reason; adding a pair that is
        /// already present overwrites its reason instead of adding a duplicate.
        /// </summary>
        public class AsyncBundleBlackList
        {
            public enum Reason
            {
                None = 0,
                Unknown,
                HTTP_404,
                HTTP_Etc,
                DecryptKey,
                Decrypt
            }

            public class BlackElement
            {
                public Reason reason_;

                public BlackElement()
                {
                }

                public BlackElement(Reason reason)
                {
                    reason_ = reason;
                }
            }

            Dictionary<AsyncBlackListKey, BlackElement> blackList_ = new Dictionary<AsyncBlackListKey, BlackElement>();

            /// <summary>
            /// ブラックリストを削除
            /// </summary>
            public void ClearList()
            {
                blackList_.Clear();
            }

            /// <summary>
            /// ブラックリストから要素を取得
            /// </summary>
            public BlackElement GetBlackList(string binaryId, int version)
            {
                BlackElement element;
                if (blackList_.TryGetValue(new AsyncBlackListKey(binaryId, version), out element))
                {
                    return element;
                }
                return null;
            }

            /// <summary>
            /// ブラックリスト更新
            /// </summary>
            public void AddBlackList(string binaryId, int version, Reason reason)
            {
                BlackElement element = GetBlackList(binaryId, version);
                if (element != null)
                {
                    element.reason_ = reason;
                }
                else
                {
                    blackList_.Add(new AsyncBlackListKey(binaryId, version), new BlackElement(reason));
                }
            }

            /// <summary>
            /// エラーログに出力
            /// </summary>
            public void DumpBlackList(string fileName)
            {
                // When a file name is given, the list is written to that file under
                // Application.dataPath, replacing its earlier contents, and the error-log dump
                // below runs either way. Each line already ends in "\n" before WriteLine adds its
                // own line break.
                if (!string.IsNullOrEmpty(fileName))
                {
                    using (StreamWriter writer = new StreamWriter(Application.dataPath + "/" + fileName, false, Encoding.UTF8))
                    {
                        foreach (KeyValuePair<AsyncBlackListKey, BlackElement> element in blackList_)
                        {
                            string outStr = "ID:" + element.Key.id_ + " " + element.Key.version_.ToString() + " " + element.Value.reason_.ToString() + "\n";
                            writer.WriteLine(outStr);
                        }
                    }
                }

                foreach (KeyValuePair<AsyncBlackListKey, BlackElement> element in blackList_)
                {
                    Debug.LogError("ID:" + element.Key.id_ + " " + element.Key.version_.ToString() + " " + element.Value.reason_.ToString());
                }

            }

        }

        /// <summary>
        /// AsyncBundleLoadLog
        /// </summary>
        public class AsyncBundleLoadLog
        {
            /// <summary>
            /// Checkpoints of one load, passed with Time.unscaledTime to RegistTime at each stage
            /// of both pipelines.
            /// </summary>
            public enum Progress
            {
                Start = 0,
                WebStart,
                WebEnd,
                MediaStart,
                MediaEnd,
                SaveStart,
                SaveEnd,
                ReWebStart,
                ReWebEnd,
                CryptStart,
                CryptEnd,
                BundleLoadStart,
                BundleLoadEnd,
                Instaiate,
                InstaiateEnd,
                Finish,
                Max
            }

            public AsyncBundleLoadLog()
            {
            }

            public static void StartRecord(AsyncBundleLoadLog log, string id)
            {
            }

            public static void RegistTime(AsyncBundleLoadLog target, Progress elapse, float time)
            {
            }
        }


        /// <summary>
        /// グローバルなAvatarObjectCacheアクセッサ
        /// </summary>
        public AvatarObjectCache AvatarChache { get { return avatarObjectCache_; } }

        /// <summary>
        /// When true, OnGUI draws the cache dump button.
        /// </summary>
        public bool AvatarCacheDevelopFlag { set; get; } = false;

        /// <summary>
        /// グローバルなAsyncBundleBlackList
        /// </summary>
        public AsyncBundleBlackList BlackList { get { return avatarBlackList_; } }

        /// <summary>
        /// Awake
        /// </summary>
        void Awake()
        {
            // These are created in Awake rather than Initialize, so the cache and blacklist
            // accessors work before Initialize, and the avatarObjectCache_.Update call in Update
            // never finds null.
            avatarObjectCache_ = new AvatarObjectCache();
            avatarBlackList_ = new AsyncBundleBlackList();
        }

        /// <summary>
        /// OnGUI
        /// </summary>
        void OnGUI()
        {
            // Draws a 400 by 300 button at (0, 200) listing the cache entries on every GUI pass;
            // clicking it sends the same text to the error log.
            if ((avatarObjectCache_ != null) && (AvatarCacheDevelopFlag == true))
            {
                string str = AvatarChache.DumpAll();
                if (GUI.Button(new Rect(0, 200, 400, 300), "Cache\n" + str))
                {
                    Debug.LogError("Dump " + str);
                }
            }
        }

        /// <summary>
        /// CutLastZero
        /// </summary>
        private void CutLastZero(ref byte[] treat)
        {
            // Trims trailing zero bytes by counting them from the end and resizing the caller's
            // array. For example, {5,7,0,0} becomes {5,7}, an all-zero array becomes empty, and an
            // array that does not end in zero is left unchanged.
            int remove = 0;
            for (int checker = treat.Length-1; checker >= 0; checker --)
            {
                if (treat[checker] == 0x00)
                {
                    remove ++;
                }
                else
                {
                    break;
                }
            }
            int newsize = treat.Length - remove;
            Array.Resize(ref treat, newsize);
        }

        public string AccountToken
        {
            set { accountToken_ = value; }
        }

        public string CharacterUUID
        {
            set { characterUUID_ = value; }
        }

        private string URL_ = "";
        public string WebURL
        {
            set
            {
                URL_ = value;
            }
            get
            {
                return URL_;
            }
        }

        /// <summary>
        /// アイテムを読みこんで開いて処理するコールバック
        /// </summary>
        public void BundleFileLoadDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            // ThreadFileLoaderManager callback for the storage reads started by
            // StartBundleLoadAsync and StartLocalBundleLoad.
            AsyncBundleLoadLog.RegistTime(((AsyncBundleCallbackContext)context).loadLog, AsyncBundleLoadLog.Progress.MediaEnd, Time.unscaledTime);
            switch (reason)
            {
            case IwSdk.Common.ThreadFileLoader.Reason.Success:
                {
                    Constant.CategoryId category = Constant.CategoryId.Avatar;
                    AsyncBundleCallbackContext context_real = null;
                    if (context != null)
                    {
                        context_real = (AsyncBundleCallbackContext)context;
                        if (context_real != null)
                        {
                            category = context_real.Category;
                        }
                    }
                    // Bytes that were read go to the wait queue, where Update decrypts and loads
                    // them; an empty read is reported as a failure straight away, with no download
                    // attempt.
                    if ((result != null) && (result.Length != 0))
                    {
                        AddAsyncAvatarList(filePath, result, category, context, false);
                    }
                    else
                    {
                        ExecuteDelegate(false, filePath, "", false, false, context_real, null, null);
                    }
                }
                break;
            // An UNKNOWN read result for a load with a binary ID falls back to downloading.
            // StartLocalBundleLoad sets modelBinaryID to "", so local loads get no fallback. Every
            // other reason ends here without any callback.
            case IwSdk.Common.ThreadFileLoader.Reason.UNKNOWN:
                if (context != null)
                {
                    AsyncBundleCallbackContext context_real = (AsyncBundleCallbackContext)context;
                    if (context_real != null)
                    {
                        int modelBinaryID = context_real.modelBinaryID.Length;
                        if (modelBinaryID != 0)
                        {
                            callDownload(context_real.modelBinaryID, context_real.Category, context_real.VersionId, context);
                        }
                    }
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// ネットには行かず、指定したファイル名で読みこみ
        /// </summary>
        public void BundleFileLoadDelegate_NoWebRequest(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, CallbackContext context)
        {
            // Unlike BundleFileLoadDelegate, this method drops failed or empty reads without a
            // callback and without a download fallback.
            if ((reason == ThreadFileLoader.Reason.Success) && (result != null) && (result.Length != 0))
            {
                Constant.CategoryId category = Constant.CategoryId.Avatar;
                if (context != null)
                {
                    AsyncBundleCallbackContext context_real = (AsyncBundleCallbackContext)context;
                    if (context_real != null)
                    {
                        category = context_real.Category;
                    }
                }
                AddAsyncAvatarList(filePath, result, category, context);
            }
        }

        /// <summary>
        /// Receives download results from downloadRequestAsync. Setting context.URL marks the entry
        /// as downloaded, which is what makes Update save its bytes to storage once loading
        /// succeeds; the header checks record the file type that is saved along with it.
        /// </summary>
        public void WebRequestDelegate(string binaryId, int versionId, string fullURL, byte[] result, CallbackContext context, bool loadSkip = false)
        {
            Constant.CategoryId       category = Constant.CategoryId.Avatar;
            AsyncBundleCallbackContext context_real = (context != null) ? ((AsyncBundleCallbackContext)context) : null;
            if ((context != null) && (result != null))
            {
                if (context_real != null)
                {
                    context_real.URL = fullURL;
                    if (IW_BinaryConstant.IsUnityAssetBundle(result) == true)
                    {
                        context_real.FileType = Constant.FileType.UnityBundle;
                    }
                    else
                    if (IW_BinaryConstant.IsIWBundle(result) == true)
                    {
                        context_real.FileType = Constant.FileType.IWBundle;
                    }
                    category = context_real.Category;
                }

                Debug.Log("Binary Webrequest Result length = " + result.Length.ToString() + " category = " + category.ToString() + " version = " + versionId.ToString());
            }
            // failed or success
            if ((result != null) && (result.Length != 0))
            {
                AddAsyncAvatarList(binaryId, result, category, context, loadSkip);
            }
            else
            {
                // Reached with null or empty data, including a failed key request, for which
                // downloadRequestAsync passes null; the failure goes to the callback and nothing
                // is queued.
                ExecuteDelegate(false, binaryId, "", false, false, context_real, null, null);
            }
        }

        /// <summary>
        /// Decryptコールバック
        /// </summary>
        public void DecryptDelegate(byte[] result, CallbackContext context)
        {
            // Callback from IW_CryptManager for the decryption that Update starts on the head
            // entry, so it works on waitAsyncList_[0] and relies on the head not changing while
            // decryption runs.
            Debug.Log("DecryptDelegate");
            if ((result != null) && (result.Length != 0))
            {
                // Update sets Format to AssetBundle before it starts decrypting, so entries from
                // that path always take this branch. The decrypted bytes go to Adjusted, which
                // CreateBundleAndAsset uses in preference to Binary.
                if (waitAsyncList_[0].Format == AsyncBinaryStore.FormatType.AssetBundle)
                {
                    Debug.Log("DecryptDelegate assetbundle ok");

                    waitAsyncList_[0].Adjusted = result;
                    waitAsyncList_[0].StartAsyncBundle();
                    asyncCoroutine_ = CreateBundleAndAsset();
                    StartCoroutine(asyncCoroutine_);
                }
                else
                {
                    waitAsyncList_[0].Adjusted = result;
                }
            }
            else
            {
                // Ending the entry as failed lets the next Update remove it and delete any cached
                // file for its ID.
                waitAsyncList_[0].End(false);
                ExecuteDelegate(false, waitAsyncList_[0].Name, "", false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null, null);
            }
        }

        /// <summary>
        /// アセットバンドルロード終了コールバック
        /// </summary>
        public void DefaultResultDelegate(string requestName, string assetName, bool isInstantiated, Object obj)
        {
            // Fallback used when the context carries no result delegate: an object that has not
            // been instantiated yet is cloned into the scene, and the null objects sent with
            // failures are ignored.
            if ((obj != null) && (isInstantiated == false))
            {
                Instantiate(obj);
            }
        }

        /// <summary>
        /// ID保存完了コールバック
        /// </summary>
        public void IDSaveDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            // Clearing SaveFlag once the file write has finished lets Update schedule the next
            // ID-table save.
            if (modelIdManager_ != null)
            {
                modelIdManager_.SaveFlag = false;
            }
        }

        public void SetFileCount( int no, int total )
        {
            // Both values are passed on to StartGetRequestWithProgress. When total is 2 or more,
            // downloadRequestAsync leaves the loading icon unchanged after each file.
            fileNo = no;
            totalFiles = total;
        }


        /// <summary>
        /// バンドルロードスタート
        /// </summary>
        public async Task StartBundleLoadAsync(string binaryId, Constant.CategoryId category, bool withProgress, int versionId = EXTRA_VERSION_NOCOMPARE, AsyncDelegate delg = null, AsyncBundleCallbackContext context = null, Action<GameObject> onCompleteLoadAvatar = null)
        {
            // Until Initialize has created the managers this method does nothing and calls no
            // delegate.
            if (loadManager_ != null && modelIdManager_ != null)
            {
                FileValue maybe = modelIdManager_.GetFileName(binaryId);

                if (context == null)
                {
                    context = new AsyncBundleCallbackContext();
                }

                // リクエスト時のデリゲート
                if (delg != null)
                {
                    context.onCompleteLoaadAssetBundleDelegate = delg;
                }
                AsyncBundleLoadLog.StartRecord(context.loadLog, binaryId);
                AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.Start, Time.unscaledTime);
                context.modelBinaryID = binaryId;
                context.Category      = category;
                context.VersionId     = versionId;
                if (onCompleteLoadAvatar != null)
                {
                    context.onCompleteLoadAvatar = onCompleteLoadAvatar;
                }
                // && binds tighter than ||, so this downloads when no file is recorded, or when a
                // specific version is requested and it is newer than the cached one. With cached
                // version 3, a request for 5 downloads, while a request for 3 or for -1 reads the
                // stored file.
                if ((maybe.fileName_.Length == 0) || (versionId != EXTRA_VERSION_NOCOMPARE) && (versionId > maybe.versionId_))
                {
                    // ダウンロード
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.WebStart, Time.unscaledTime);
                    await downloadRequestAsync(binaryId, category, versionId, context, withProgress);
                }
                else
                {
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.MediaStart, Time.unscaledTime);
                    // Storage path: the file name and type from the ID table go into the context,
                    // and the read ends in BundleFileLoadDelegate, which queues the bytes for
                    // Update.
                    Delta.Ui.Common.Loading.LoadManager.getInstance?.ChangeLoadingIcon(Delta.Ui.Common.Loading.NowLoading.IconType.Circle);
                    context.FileName = maybe.fileName_;
                    context.FileType = (Constant.FileType)maybe.fileType_;
                    loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(
                        maybe.fileName_,
                        ThreadFileLoaderManager.GetBinaryFilePath(),
                        new ThreadFileLoader.DoneDelegate(BundleFileLoadDelegate),
                        (CallbackContext)context,
                        null);
                }
            }
        }

        public IwSdk.Common.FileValue GetFileName(string binaryId)
        {
            return modelIdManager_?.GetFileName(binaryId);
        }

        public bool IsVersionUpdate(string binaryId, int versionId)
        {
            if (modelIdManager_ != null)
            {
                FileValue maybe = modelIdManager_.GetFileName(binaryId);
                return (string.IsNullOrEmpty(maybe.fileName_) || (versionId > maybe.versionId_));
            }
            return false;
        }

        /// <summary>
        /// バンドルダウンロードスタート
        /// </summary>
        public async Task StartBundleDownloadAsync(string binaryId, Constant.CategoryId category, bool withProgress, int versionId = EXTRA_VERSION_NOCOMPARE, AsyncDelegate delg = null, AsyncBundleCallbackContext context = null, Action<GameObject> onCompleteLoadAvatar = null)
        {
            // Like StartBundleLoadAsync but only downloads. The loadSkip argument makes the queued
            // entry download-only, so CreateBundleAndAsset reports success without opening the
            // bundle while Update still saves the bytes. When the cached copy is current, nothing
            // happens and no delegate fires.
            if (loadManager_ != null && modelIdManager_ != null)
            {
                FileValue maybe = modelIdManager_.GetFileName(binaryId);

                if (context == null)
                {
                    context = new AsyncBundleCallbackContext();
                }
                if (delg != null)
                {
                    context.onCompleteLoaadAssetBundleDelegate = delg;
                }
                context.modelBinaryID = binaryId;
                context.Category      = category;
                context.VersionId     = versionId;
                if (onCompleteLoadAvatar != null)
                {
                    context.onCompleteLoadAvatar = onCompleteLoadAvatar;
                }
                if ((maybe.fileName_.Length == 0) || (versionId != EXTRA_VERSION_NOCOMPARE) && (versionId > maybe.versionId_))
                {
                    await downloadRequestAsync(binaryId, category, versionId, context, withProgress, true);
                }
            }
        }

        /// <summary>
        /// バンドルローカルスタート
        /// </summary>
        public void StartLocalBundleLoad(string bundleName, string bundlePath, Constant.CategoryId category, int versionId = EXTRA_VERSION_NOCOMPARE, AsyncDelegate delg = null, AsyncBundleCallbackContext context = null)
        {
            // Reads a file given by path rather than through the ID table. The empty modelBinaryID
            // prevents the download fallback in BundleFileLoadDelegate.
            if (loadManager_ != null && modelIdManager_ != null)
            {
                if (context == null)
                {
                    context = new AsyncBundleCallbackContext();
                }
                if (delg != null)
                {
                    context.onCompleteLoaadAssetBundleDelegate = delg;
                }
                context.modelBinaryID = "";
                context.Category      = category;
                context.VersionId     = versionId;
                context.FileName      = bundlePath;
                loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(
                    bundleName,
                    bundlePath,
                    new ThreadFileLoader.DoneDelegate(BundleFileLoadDelegate),
                    (CallbackContext)context,
                    null);
            }
        }

        /// <summary>
        /// async void wrapper that lets the synchronous file callback start a download; the caller
        /// cannot await it, and exceptions are not passed back to it.
        /// </summary>
        private async void callDownload(string binaryId, Constant.CategoryId category, int versionId, CallbackContext context)
        {
            await downloadRequestAsync(binaryId, category, versionId, context, false);
        }

        /// <summary>
        /// Downloads a binary for the callback pipeline. An IW bundle also needs its key, which is
        /// fetched here and stored in the context so that Update can pass it to StartDecrypt; when
        /// the key request returns nothing, the bytes are discarded and WebRequestDelegate reports
        /// a failure.
        /// </summary>
        private async Task downloadRequestAsync(string binaryId, Constant.CategoryId category, int versionId, CallbackContext context, bool withProgress, bool loadSkip = false)
        {
            byte[] byteData;
            if ( withProgress )
            {
                BinaryDownloadManager.DownloadResult r = await BinaryDownloadManager.StartGetRequestWithProgress((int)category, (int)DeviceTypeManager.Instance.RequestDevice, binaryId, versionId, this, 1800, fileNo, totalFiles);
                // The array is taken from the result object and the object's reference cleared, so
                // byteData is the only holder of the downloaded bytes from here on.
                byteData = r.result_; r.result_ = null;
                // For a single file, where totalFiles is below 2, the loading icon switches to the
                // circle once the download ends.
                if( ( Delta.Ui.Common.Loading.LoadManager.getInstance != null ) && ( totalFiles < 2 ) )
                {
                    Delta.Ui.Common.Loading.LoadManager.getInstance.ChangeLoadingIcon(Delta.Ui.Common.Loading.NowLoading.IconType.Circle);
                }
            }
            else
            {
                BinaryDownloadManager.DownloadResult r = await BinaryDownloadManager.StartGetRequest((int)category, (int)DeviceTypeManager.Instance.RequestDevice, binaryId, versionId, 1800);
                byteData = r.result_; r.result_ = null;
            }

            AsyncBundleLoadLog.RegistTime(((AsyncBundleCallbackContext)context).loadLog, AsyncBundleLoadLog.Progress.WebEnd, Time.unscaledTime);

            if (byteData != null)
            {
                if (IW_BinaryConstant.IsIWBundle(byteData) == true)
                {
                    byte[] cryptKey = await CryptKeyDownloadManager.StartRequest(CryptKeyContainer.GetRequestData(binaryId, (int)category), 120);

                    if (cryptKey != null)
                    {
                        ((AsyncBundleCallbackContext)context).CryptKey = cryptKey;
                        WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", byteData, context, loadSkip);
                    }
                    else
                    {
                        WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", null, context);
                    }
                }
                else
                {
                    WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", byteData, context, loadSkip);
                }
            }
            else
            {
                WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", null, context);
            }
        }

        /// <summary>
        /// Fetches the key for a binary and stores it in the context, or stores null when the
        /// request returns nothing, replacing any earlier key.
        /// </summary>
        private async Task cryptKeyRequest(string binaryId, Constant.CategoryId category, CallbackContext context)
        {
            AsyncBundleCallbackContext asyncContest = (AsyncBundleCallbackContext)context;
            byte[] cryptKey = await CryptKeyDownloadManager.StartRequest(CryptKeyContainer.GetRequestData(binaryId, (int)category), 120);

            if (cryptKey != null)
            {
                asyncContest.CryptKey = cryptKey;
            }
            else
            {
                asyncContest.CryptKey = null;
            }
        }

        /// <summary>
        /// 指定したファイルを読みこみして返す
        /// </summary>
        public byte[] BlockLoad(string fileName, string folderName)
        {
            // Synchronous read through the file loader; returns null before Initialize.
            byte[] saveArray = null;
            if (loadManager_ != null)
            {
                saveArray = loadManager_.GetComponent<ThreadFileLoaderManager>().BlockLoad(fileName, folderName);
            }
            return saveArray;
        }

        /// <summary>
        /// 指定したファイルブロック保存
        /// </summary>
        public void BlockSave(string fileName, string folderName, byte[] save)
        {
            if (loadManager_ != null)
            {
                loadManager_.GetComponent<ThreadFileLoaderManager>().BlockSave(fileName, folderName, save);
            }
        }

        /// <summary>
        /// 指定したファイルを保存処理
        /// </summary>
        public ulong StartSave(string fileName, string folderName, byte[] saveArray, ThreadFileLoader.DoneDelegate callback = null, CallbackContext context = null)
        {
            // Returns the loader's job ID, or 0 before Initialize has created the loader.
            ulong retId = 0;
            if (loadManager_ != null)
            {
                retId = loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(
                    fileName,
                    folderName,
                    saveArray,
                    callback,
                    context);
            }
            return retId;
        }

        /// <summary>
        /// 指定したファイルを読みこみ処理
        /// </summary>
        public ulong StartLoad(string fileName, string folderName, ThreadFileLoader.DoneDelegate callback, CallbackContext context = null)
        {
            // Same as StartSave: the loader's job ID, or 0 when the loader does not exist yet.
            ulong retId = 0;
            if (loadManager_ != null)
            {
                retId = loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(
                    fileName,
                    folderName,
                    callback,
                    context,
                    null);
            }
            return retId;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // The order matters. The wait list and managers are created first,
            // InitializeDirectoryCheck runs before the first BlockLoad, and modelIdManager_ exists
            // before the table JSON is merged into it. Both manager objects are parented under
            // this object.
            initialized_ = true;
            name = "AsyncBundleLoader";
            waitAsyncList_ = new List<AsyncBinaryStore>();
            loadManager_  = ThreadFileLoaderManager.CreateThreadFileLoaderManager();
            loadManager_.transform.parent = transform;
            // CryptManager
            cryptManager_ = IW_CryptManager.CreateThreadCryptManager();
            cryptManager_.transform.parent = transform;
            ThreadFileLoaderManager.InitializeDirectoryCheck();
            modelIdManager_ = new ModelIDManager();
            // When CHACHE_BIN is missing or empty, or fails to decrypt, the table is not filled
            // from disk, and IDs without an entry are treated as needing a download.
            byte[] result = loadManager_.GetComponent<ThreadFileLoaderManager>().BlockLoad(CHACHE_BIN, ThreadFileLoaderManager.GetSettingFilePath());
            if ((result != null) && (result.Length > 0))
            {
                byte[] decrypt = IW_CryptManager.Decrypt(result, ID_IVVEC, Encoding.ASCII.GetBytes(ID_KEY));
                if (decrypt != null)
                {
                    string json = Encoding.UTF8.GetString(decrypt);
                    modelIdManager_.JsonToDiscionary(json);
                }
            }
            idRegistDate_ = modelIdManager_.GetDate();
        }

        /// <summary>
        /// Identity transform that returns the same array it was given.
        /// </summary>
        public byte[] DefaultModifyDelegate(byte[] byteArray)
        {
            return byteArray;
        }

        /// <summary>
        /// Start runs before this object's first Update, so Update can use modelIdManager_ and
        /// cryptManager_ without null checks.
        /// </summary>
        void Start()
        {
            if (!initialized_)
            {
                Initialize();
            }
        }

        public void AddNotifier(WebRequestProgressNotifier item)
        {
            // Each notifier is polled once when it is added, and one that already reports
            // completion is never stored.
            if (item.NotifyProgress() == false)
            {
                progressItems_.Add(item);
            }
        }

        void Update()
        {
            {
                // Iterating backward keeps the remaining indices valid while entries are removed.
                for (int index = progressItems_.Count - 1; index >= 0; index --)
                {
                    if (progressItems_[index].NotifyProgress() == true)
                    {
                        progressItems_.Remove(progressItems_[index]);
                    }
                }
            }

            // Cache timers use the scaled Time.deltaTime, so a time scale of zero halts avatar
            // expiry.
            avatarObjectCache_.Update(Time.deltaTime);
            if (waitAsyncList_ == null) { return; }
            if (waitAsyncList_.Count > 0)
            {
                // Finishing the head entry: a successful entry with a non-empty URL, meaning it
                // was downloaded, is saved under the name SetFileName registers for its ID,
                // version and type. A failed entry has its cached file and table entry deleted, so
                // the next request downloads again. The coroutine is then stopped and the head
                // removed.
                if (waitAsyncList_[0].IsEnd == true)
                {
                    AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;
                    if ((context != null) && (modelIdManager_ != null))
                    {
                        if (waitAsyncList_[0].IsSuccess)
                        {
                            if (context.URL != "")
                            {
                                // SetFileName records the entry in the ID table before the write
                                // starts, and the write is started without a completion callback.
                                string savename = modelIdManager_.SetFileName(context.modelBinaryID, context.VersionId, (int)(context.FileType));
                                // ここから次のレイヤーの実行する関数でされないからここが正しい
                                loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(
                                    savename,
                                    ThreadFileLoaderManager.GetBinaryFilePath(),
                                    waitAsyncList_[0].Binary,
                                    null,
                                    null);
                            }
                        }
                        else
                        {
                            FileValue maybe = modelIdManager_.GetFileName(context.modelBinaryID);
                            if (maybe.fileName_ != "")
                            {
                                loadManager_.GetComponent<ThreadFileLoaderManager>().Delete(maybe.fileName_, ThreadFileLoaderManager.GetBinaryFilePath());
                                modelIdManager_.Remove(context.modelBinaryID);
                            }
                        }
                    }
                    if (asyncCoroutine_ != null)
                    {
                        StopCoroutine(asyncCoroutine_);
                        asyncCoroutine_ = null;
                    }
                    waitAsyncList_.RemoveAt(0);
                }
            }

            // Runs in the same frame as the removal above, so the next entry starts without
            // waiting a frame. An idle head is dispatched by its header: IW bundles go to
            // asynchronous decryption that ends in DecryptDelegate, Unity bundles go straight to
            // CreateBundleAndAsset, and anything else becomes a failure.
            if (waitAsyncList_.Count > 0)
            {
                if (waitAsyncList_[0].IsIdle == true)
                {
                    AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.BundleLoadStart, Time.unscaledTime);
                    if (IW_BinaryConstant.IsIWBundle(waitAsyncList_[0].Binary) == true)
                    {
                        waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.AssetBundle; // 仮想モード時は確定しているからフラグは正しい
                        waitAsyncList_[0].StartCrypt();

                        if (cryptManager_ != null)
                        {
                            int oldSize;
                            byte[] check;
                            // TreatVtBundleDownloadByte splits the download into the bytes to
                            // decrypt and a check value, which are passed to StartDecrypt with the
                            // key that downloadRequestAsync stored in the context.
                            byte[] newByte = IW_BinaryConstant.TreatVtBundleDownloadByte(waitAsyncList_[0].Binary, out oldSize, out check);
                            cryptManager_.GetComponent<IW_CryptManager>().StartDecrypt(newByte, context.CryptKey, check, DecryptDelegate, null, waitAsyncList_[0].Context);
                        }
                    }
                    else if (IW_BinaryConstant.IsUnityAssetBundle(waitAsyncList_[0].Binary) == true)
                    {
                        waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.AssetBundle;
                        waitAsyncList_[0].StartAsyncBundle();
                        asyncCoroutine_ = CreateBundleAndAsset();
                        StartCoroutine(asyncCoroutine_);
                    }
                    else
                    {
                        Debug.Log("まさかのここ");
                        ExecuteDelegate(false, waitAsyncList_[0].Name, "unknown file type", false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null, null);
                        waitAsyncList_[0].End(false);

                    }
                }
            }

            // ID-table save: when no save is in flight and the table's date is later than the last
            // save, the JSON is encrypted with the ID_KEY bytes and ID_IVVEC, and IDEncrypted
            // writes it out. SaveFlag stays true until IDSaveDelegate or an encryption failure
            // clears it, so only one save started here runs at a time.
            System.DateTime now = modelIdManager_.GetDate();
            if ((modelIdManager_.SaveFlag == false) && (now > idRegistDate_))
            {
                // Caces bin 生成
                string buf = modelIdManager_.DictionaryToJson();
                byte[] encIvvec = Encoding.ASCII.GetBytes(ID_KEY);

                cryptManager_.GetComponent<IW_CryptManager>().StartEncrypt(Encoding.UTF8.GetBytes(buf), encIvvec, ID_IVVEC, IDEncrypted, null, null);
                idRegistDate_ = now;
                modelIdManager_.SaveFlag = true;
            }
        }

        public void IDEncrypted(byte[] result, CallbackContext context)
        {
            {
                // An empty result resets SaveFlag so the save can be tried again. idRegistDate_
                // has already been advanced, so a retry only happens once GetDate moves on again.
                if ((result != null) && (result.Length != 0))
                {
                    byte[] writer = (byte[])result;
                    loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(CHACHE_BIN, ThreadFileLoaderManager.GetSettingFilePath(), writer, IDSaveDelegate, null);
                }
                else
                {
                    modelIdManager_.SaveFlag = false;
                    Debug.LogError("ID符号化に失敗");
                }
            }
        }

        /// <summary>
        /// Coroutine for the head entry. A download-only entry reports success without opening the
        /// bundle. Otherwise the bundle is loaded, every scene in it is loaded additively and every
        /// asset is loaded as a GameObject, each with its own ExecuteDelegate call. Finally the
        /// entry is ended so that Update removes it.
        /// </summary>
        private IEnumerator CreateBundleAndAsset()
        {
            bool isSuccess = true;
            if (waitAsyncList_[0].downloadOnly)
            {
                ExecuteDelegate(true, waitAsyncList_[0].Name, null, false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null, null);
            }
            else
            {
                // Adjusted holds the decrypted bytes when DecryptDelegate has run; a plain Unity
                // bundle has none and loads from Binary.
                AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(waitAsyncList_[0].Adjusted ?? waitAsyncList_[0].Binary);
                yield return new WaitWhile(() => !request.isDone); AssetBundle bundle = request.assetBundle;
                AsyncBundleLoadLog.RegistTime(((AsyncBundleCallbackContext)waitAsyncList_[0].Context).loadLog, AsyncBundleLoadLog.Progress.BundleLoadEnd, Time.unscaledTime);
                // A bundle that cannot be read ends the entry as failed, which makes Update delete
                // the cached copy.
                if (bundle == null)
                {
                    isSuccess = false;   // ファイルが不正、読み込めないケース
                }
                else
                {
                    bool result; string sceneName;
                    // Each scene is loaded additively and awaited before the next one, and each
                    // gets its own success callback; a false return from that callback is only
                    // logged.
                    string[] list = bundle.GetAllScenePaths();
                    foreach( string scene in list)
                    {
                        sceneName = scene;
                        AsyncOperation asyncLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                        yield return new WaitWhile(() => asyncLoad.isDone == false);

                        // どんな形式でもワールドの可能性はある
                        result = ExecuteDelegate(true, waitAsyncList_[0].Name, sceneName, false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null, null);
                        if (!result)
                        {
                            // ワールド読み込み失敗
                            Debug.LogError("ワールド展開に失敗しました");
                        }
                    }
                    list = bundle.GetAllAssetNames();
                    foreach(string item in list)
                    {
                        sceneName = item;
                        AssetBundleRequest resultObject = bundle.LoadAssetAsync<GameObject>(sceneName);
                        yield return new WaitWhile(() => !resultObject.isDone);
                        // The first asset that is not a GameObject or fails to load ends the loop
                        // with a single failure callback; assets before it have already been
                        // reported as successes.
                        if (resultObject.asset == null)
                        {
                            isSuccess = false;
                            ExecuteDelegate(false, waitAsyncList_[0].Name, sceneName, false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null, null);
                            break;
                        }
                        else
                        {
                            result = ExecuteDelegate(true, waitAsyncList_[0].Name, sceneName, false, waitAsyncList_[0].FemaleMotion, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, resultObject.asset, null);
                            if (!result)
                            {
                                Debug.LogError("アバター展開に失敗しました");
                            }
                        }
                    }

                    // Unload(false) releases the bundle but keeps the objects already loaded from
                    // it, so the scenes and assets that were delivered stay usable.
                    bundle.Unload(false); // 2019.1新たに推奨されている手法に変更
                }
            }

            waitAsyncList_[0].End(isSuccess);
        }

        /// <summary>
        /// 結果デリゲート実行
        /// </summary>
        private bool ExecuteDelegate(bool bSuccess, string reqName, string assetName, bool isInstantiated, bool femaleMotion, AsyncBundleCallbackContext asyncContext, Object obj, AsyncResult resultInfo)
        {
            // Delivers every result of both pipelines. A successful avatar load whose context
            // holds a bundle in resultBundle_ is first added to the avatar cache under
            // modelBinaryID, with assetName as its model name. The context's delegate then runs
            // and its return value is passed back; without a context or a delegate,
            // DefaultResultDelegate runs and the result is true.
            Delta.Core.Utility.ActionLogger.MessageFormat("ExecuteDelegate() : {0}", reqName);
            bool result = true;
            bool delegated = false;
            Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 1");
            Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 1-1");
            if (asyncContext != null)
            {
                Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 1-1-1");
                if (bSuccess && (asyncContext.Category == Constant.CategoryId.Avatar) && (asyncContext.resultBundle_ != null))
                {
                    avatarObjectCache_.AddModel(asyncContext.modelBinaryID, obj, asyncContext.resultBundle_, assetName);
                }
                AsyncBundleLoadLog.RegistTime(asyncContext.loadLog, AsyncBundleLoadLog.Progress.Finish, Time.unscaledTime);
                if (asyncContext.onCompleteLoaadAssetBundleDelegate != null)
                {
                    Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 1-1-1-1");
                    result = asyncContext.onCompleteLoaadAssetBundleDelegate(bSuccess, reqName, assetName, isInstantiated, femaleMotion, obj, asyncContext, resultInfo);
                    delegated = true;
                }
                else
                {
                    Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 1-1-2");
                }
            }
            if (!delegated)
            {
                Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 1-2");
                DefaultResultDelegate(reqName, assetName, isInstantiated, obj);
            }
            Delta.Core.Utility.ActionLogger.Message("ExecuteDelegate() : 2");
            return result;
        }

        /// <summary>
        /// 非同期ロード待ちリストに追加
        /// </summary>
        private void AddAsyncAvatarList(string filePath, byte[] byteArray, Constant.CategoryId category, CallbackContext context, bool downloadOnly = false)
        {
            // Update picks up entries in the order they are added; downloadOnly makes
            // CreateBundleAndAsset skip opening the bundle.
            waitAsyncList_.Add(new AsyncBinaryStore(filePath, byteArray, context, category, downloadOnly));
        }

        /// <summary>
        /// 待機中のアバターを非同期ロード待ちリストから削除
        /// </summary>
        public void RemoveAsyncAvatarList()
        {
            // Only avatar entries that are still idle are removed, so an entry that is already
            // decrypting or loading finishes normally; iterating backward keeps the indices valid.
            for (int index = waitAsyncList_.Count - 1; index >= 0; index --)
            {
                if ((waitAsyncList_[index].category == Constant.CategoryId.Avatar) && (waitAsyncList_[index].IsIdle == true))
                {
                    waitAsyncList_.RemoveAt(index);
                }
            }
        }

        public async void WaitAndLoadBundle(string binaryId, Constant.CategoryId category, bool withProgress, int versionId, AsyncDelegate resultDelegate = null, AsyncBundleCallbackContext context = null, bool waitSave = false, Action<bool, AsyncResult> endNotify = null)
        {
            // async void entry point for callers that cannot await; completion is reported through
            // endNotify.
            await WaitAndLoadBundleTask(binaryId, category, withProgress, versionId, resultDelegate, context, waitSave, endNotify);
        }

        /// <summary>
        /// バンドルをダウンロードまたはストレージから読みこんで展開
        /// </summary>
        public async Task WaitAndLoadBundleTask(string binaryId, Constant.CategoryId category, bool withProgress, int versionId, AsyncDelegate resultDelegate = null, AsyncBundleCallbackContext context = null, bool waitSave = false, Action<bool, AsyncResult> endNotify = null)
        {
            // The notify lambda replaces endResult with the pipeline's AsyncResult before every
            // return, so failState_ and httpCode_ read below are the real outcome.
            AsyncResult endResult = new AsyncResult();
            Task<byte[]> loadTask = BundleDownloadOrStrageloadTask(binaryId, category, withProgress, (resultInfo) => { endResult = resultInfo; }, versionId, resultDelegate, context);
            await loadTask;
            if (endResult.failState_ == LoadState.Complete)
            {
                // httpCode_ is non-zero only when the bytes were downloaded, so a storage hit is
                // not written again. Chunked bundles come back as an empty array, having already
                // been saved inside the pipeline. With waitSave the task ends only after the write
                // completes.
                if ((loadTask.Result != null) && (loadTask.Result.Length != 0) && (endResult != null) && (endResult.httpCode_ != 0))
                {
                    string savename = modelIdManager_.SetFileName(binaryId, versionId, (int)endResult.fileType_);
                    if (waitSave)
                    {
                        await loadManager_.GetComponent<ThreadFileLoaderManager>().CallSaveTask(savename, ThreadFileLoaderManager.GetBinaryFilePath(), loadTask.Result, null);
                    }
                    else
                    {
                        loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(savename, ThreadFileLoaderManager.GetBinaryFilePath(), loadTask.Result, null, null);
                    }
                }
            }
            else
            {
                // Any failure deletes the cached file and its table entry, so the next request for
                // the ID downloads again.
                FileValue maybe = modelIdManager_.GetFileName(binaryId);
                if (maybe.fileName_ != "")
                {
                    loadManager_.GetComponent<ThreadFileLoaderManager>().Delete(maybe.fileName_, ThreadFileLoaderManager.GetBinaryFilePath());
                    modelIdManager_.Remove(binaryId);
                    Debug.LogError("ファイル抹消 " + binaryId);
                }
            }
            // The first argument is true when the returned array is not empty.
            endNotify?.Invoke(loadTask.Result.Length != 0, endResult);
        }

        /// <summary>
        /// バンドルをダウンロードして保存のみ
        /// </summary>
        public async Task DownloadBundleTask(string binaryId, Constant.CategoryId category, bool withProgress, int versionId, AsyncDelegate resultDelegate = null, AsyncBundleCallbackContext context = null, bool waitSave = false, Action<bool, AsyncResult> endNotify = null)
        {
            // Downloads and saves only. BundleDownloadTask reports Complete whether or not a
            // download was needed or succeeded, so the byte and httpCode_ checks decide whether
            // anything is saved, and nothing is deleted on failure.
            AsyncResult endResult = new AsyncResult();
            Task<byte[]> loadTask = BundleDownloadTask(binaryId, category, withProgress, (resultInfo) => { endResult = resultInfo; }, versionId, resultDelegate, context);
            await loadTask;
            if ((endResult.failState_ == LoadState.Complete) && (loadTask.Result != null) && (loadTask.Result.Length != 0) && (endResult != null) && (endResult.httpCode_ != 0))
            {
                string savename = modelIdManager_.SetFileName(binaryId, versionId, (int)endResult.fileType_);
                if (waitSave)
                {
                    await loadManager_.GetComponent<ThreadFileLoaderManager>().CallSaveTask(savename, ThreadFileLoaderManager.GetBinaryFilePath(), loadTask.Result, null);
                }
                else
                {
                    loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(savename, ThreadFileLoaderManager.GetBinaryFilePath(), loadTask.Result, null, null);
                }
            }
            endNotify?.Invoke((loadTask.Result != null) && (loadTask.Result.Length != 0), endResult);
        }

        /// <summary>
        /// Task pipeline: check the managers and the ID, choose download or storage, and download
        /// when storage yields nothing. A chunked bundle is saved to disk and opened from its file;
        /// an IW bundle is decrypted and other types are used as they are, then loaded from memory.
        /// Every failure calls ExecuteDelegate, passes resultInfo to notify and returns an empty
        /// array. On success the method returns the bytes as read or downloaded, not decrypted.
        /// </summary>
        private async Task<byte[]> BundleDownloadOrStrageloadTask( string binaryId, Constant.CategoryId category, bool withProgress, Action<AsyncResult> notify, int versionId, AsyncDelegate resultDelegate, AsyncBundleCallbackContext context)
        {
            AsyncResult resultInfo = new AsyncResult();
            bool result = false;
            byte[] onMemory = null;
            if ( context == null )
            {
                context = new AsyncBundleCallbackContext();
            }

            // リクエスト時のデリゲート
            if (resultDelegate != null)
            {
                context.onCompleteLoaadAssetBundleDelegate = resultDelegate;
            }
            context.modelBinaryID = binaryId;
            context.Category      = category;
            context.VersionId     = versionId;
            AsyncBundleLoadLog.StartRecord(context.loadLog, binaryId);
            AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.Start, Time.unscaledTime);

            // Before Initialize the managers are null, so the load fails with Unknown before the
            // ID is examined.
            if (loadManager_ == null || modelIdManager_ == null || cryptManager_ == null)
            {
                Debug.LogError("FileLoadFail");
                resultInfo.failState_ = LoadState.Unknown;
                ExecuteDelegate( false, binaryId, "", false, false, context, null, resultInfo );
                notify?.Invoke(resultInfo);
                return new byte[ 0 ];
            }

            if ( String.IsNullOrEmpty( binaryId ) == true )
            {
                Debug.LogError("InvalidParam");
                resultInfo.failState_ = LoadState.Invalid;
                ExecuteDelegate( false, binaryId, "", false, false, context, null, resultInfo );
                notify?.Invoke(resultInfo);
                return new byte[ 0 ];
            }

            FileValue fileValue = modelIdManager_.GetFileName(binaryId);
            long httpRetCode = 0;
            bool httpError = false;
            bool networkError = false;
            string downloarErrorJson = "";
            // Same rule as in StartBundleLoadAsync: download when no file is recorded, or when a
            // specific version newer than the cached one is requested.
            bool isDownload = IsNeedDownload( fileValue, versionId );
            if ( isDownload == true )
            {
                AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.WebStart, Time.unscaledTime);
                onMemory = await downloadRequestAsyncWithResult(binaryId, category, versionId, withProgress, (long code, bool httpErr, bool networkErr, string errorStr) => { httpRetCode = code; httpError = httpErr; networkError = networkErr; downloarErrorJson = errorStr; });  
                resultInfo.httpCode_     = httpRetCode;
                resultInfo.httpError_    = httpError;
                resultInfo.networkError_ = networkError;
                resultInfo.httpErrorJson_ = downloarErrorJson;
                AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.WebEnd, Time.unscaledTime);
                // The header decides the file type, written to both resultInfo and the context;
                // when none of the three checks matches, both keep their earlier values.
                if (IW_BinaryConstant.IsUnityAssetBundle(onMemory) == true)
                {
                    resultInfo.fileType_ = context.FileType = Constant.FileType.UnityBundle;
                }
                else
                if (IW_BinaryConstant.IsIWBundle(onMemory) == true)
                {
                    resultInfo.fileType_ = context.FileType = Constant.FileType.IWBundle;
                }
                else
                if (IW_BinaryConstant.IsChnkedLZ4Bundle(onMemory) == true)
                {
                    resultInfo.fileType_ = context.FileType = Constant.FileType.ChunkedUnityBundle;
                }
                context.URL = WebRequestManager.URL + "binary/download";
            }
            else
            {
                // On the storage path the type comes from the table. A chunked bundle is not read
                // into memory here; it is opened from its file further down.
                resultInfo.fileType_ = context.FileType = (Constant.FileType)(fileValue.fileType_);
                if (fileValue.fileType_ != (int)Constant.FileType.ChunkedUnityBundle)
                {
                    context.FileName = (string)(fileValue.fileName_);
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.MediaStart, Time.unscaledTime);
                    onMemory = await loadManager_.GetComponent<ThreadFileLoaderManager>().CallLoadTask(
                        fileValue.fileName_,
                        ThreadFileLoaderManager.GetBinaryFilePath(),
                        null,
                        null);
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.MediaEnd, Time.unscaledTime);
                    // A missing or empty stored file triggers a fresh download, recorded like the
                    // first branch, so a non-zero httpCode_ tells the caller to save the new
                    // bytes.
                    if ( onMemory == null || onMemory.Length == 0 )
                    {
                        AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.ReWebStart, Time.unscaledTime);
                        onMemory = await downloadRequestAsyncWithResult(binaryId, category, versionId, withProgress, (long code, bool httpErr, bool networkErr, string errorStr) => { httpRetCode = code; httpError = httpErr; networkError = networkErr; downloarErrorJson = errorStr; });
                        resultInfo.httpCode_ = httpRetCode;
                        resultInfo.httpError_ = httpError;
                        resultInfo.networkError_ = networkError;
                        resultInfo.httpErrorJson_ = downloarErrorJson;
                        AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.ReWebEnd, Time.unscaledTime);
                        if (IW_BinaryConstant.IsUnityAssetBundle(onMemory) == true)
                        {
                            resultInfo.fileType_ = context.FileType = Constant.FileType.UnityBundle;
                        }
                        else
                        if (IW_BinaryConstant.IsIWBundle(onMemory) == true)
                        {
                            resultInfo.fileType_ = context.FileType = Constant.FileType.IWBundle;
                        }
                        else
                        if (IW_BinaryConstant.IsChnkedLZ4Bundle(onMemory) == true)
                        {
                            resultInfo.fileType_ = context.FileType = Constant.FileType.ChunkedUnityBundle;
                        }
                        context.URL = WebRequestManager.URL + "binary/download";
                    }
                }
            }

            byte[] instance = null;
            string theWayToFile = "";
            if (resultInfo.fileType_ == Constant.FileType.ChunkedUnityBundle)
            {
                //LZ4ストーレージから
                if (isDownload == true)
                {
                    // A chunked download needs HTTP 200. It is saved under the name SetFileName
                    // registers, and the full path is kept so that BundleInstance opens the bundle
                    // from disk.
                    if (httpRetCode != 200 || onMemory == null)
                    {
                        resultInfo.failState_ = LoadState.Download;
                        ExecuteDelegate(false, binaryId, "", false, false, context, null, resultInfo);
                        notify?.Invoke(resultInfo);
                        return new byte[0];
                    }
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.SaveStart, Time.unscaledTime);
                    string savename = modelIdManager_.SetFileName(binaryId, versionId, (int)Constant.FileType.ChunkedUnityBundle);
                    ThreadFileLoader.Reason saveResult = await loadManager_.GetComponent<ThreadFileLoaderManager>().CallSaveTask(savename, ThreadFileLoaderManager.GetBinaryFilePath(), onMemory, null);
                    theWayToFile = ThreadFileLoaderManager.GetBinaryFilePath() + savename;
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.SaveEnd, Time.unscaledTime);
                    if (saveResult != ThreadFileLoader.Reason.Success)
                    {
                        resultInfo.failState_ = LoadState.FileSave;
                        ExecuteDelegate(false, binaryId, "", false, false, context, null, resultInfo);
                        notify?.Invoke(resultInfo);
                        return new byte[0];
                    }
                }
                else
                {
                    theWayToFile = ThreadFileLoaderManager.GetBinaryFilePath() + fileValue.fileName_;
                }
                // The returned array is emptied so callers do not save the chunked bytes a second
                // time.
                onMemory = new byte[0];// ストレージからのやつ控えます
            }
            else
            {
                if (onMemory == null)
                {
                    resultInfo.failState_ = LoadState.Download;
                    ExecuteDelegate(false, binaryId, "", false, false, context, null, resultInfo);
                    notify?.Invoke(resultInfo);
                    return new byte[0];
                }

                bool isCrypt = false;
                if ( resultInfo.fileType_ == Constant.FileType.IWBundle )
                {
                    isCrypt = true;
                }

                // 複合化処理
                byte[] decryptd = null;
                if ( isCrypt == true )
                {
                    AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.CryptStart, Time.unscaledTime);
                    byte[] cryptKey = null;
                    byte[] maybeCryptkey;
                    // A key found in cryptKeyDictionary_ is used without a request. Only on a miss
                    // is the server asked, and the HTTP code of that request goes into cryptCode_.
                    if (cryptKeyDictionary_.TryGetValue(binaryId, out maybeCryptkey))
                    {
                        cryptKey = maybeCryptkey;
                    }
                    else
                    {
                        long cryptResultCode = 0;
                        cryptKey = await cryptKeyRequestWithResult(binaryId, category, (code) => cryptResultCode = code);
                        resultInfo.cryptCode_ = cryptResultCode;
                        if (cryptKey != null)
                        {
                            // Two concurrent loads of the same id may both fetch a key, so the
                            // entry is set rather than added.
                            cryptKeyDictionary_[binaryId] = cryptKey;
                        }
                    }

                    if (cryptKey != null)
                    {
                        context.CryptKey = cryptKey;
                        int oldSize;
                        byte[] check;
                        // Same split as in Update: the bytes to decrypt and a check value for
                        // CallDecryptTask. A null result fails the load with Decode.
                        byte[] newByte = IW_BinaryConstant.TreatVtBundleDownloadByte(onMemory, out oldSize, out check);
                        decryptd = await cryptManager_.GetComponent<IW_CryptManager>().CallDecryptTask(newByte, cryptKey, check, null, null);
                        newByte = null;
                        AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.CryptEnd, Time.unscaledTime);
                        if ( decryptd == null )
                        {
                            onMemory = null;
                            // 複合化失敗
                            resultInfo.failState_ = LoadState.Decode;
                            ExecuteDelegate(false, binaryId, "", false, false, context, null, resultInfo);
                            notify?.Invoke(resultInfo);
                            return new byte[ 0 ];
                        }
                    }
                    else
                    {
                        onMemory = null;
                        resultInfo.failState_ = LoadState.CryptRequest;
                        ExecuteDelegate(false, binaryId, "", false, false, context, null, resultInfo);
                        notify?.Invoke(resultInfo);
                        return new byte[ 0 ];
                    }
                }
                // The decrypted bytes are what gets loaded, but onMemory still holds the original
                // download, and that is what the method returns for saving.
                instance = decryptd == null? onMemory: decryptd;
            }

            // BundleInstance reports once, at its end. On success the scene name and the avatar
            // each produce a success callback; at that point resultInfo.failState_ has not yet
            // been set to Complete.
            await BundleInstance( instance, theWayToFile, category, context, (isSuccess, sceneName, avatarName, avatarObj) => {
                result = isSuccess;
                if ( result == true )
                {
                    if (sceneName != "")
                    {
                        ExecuteDelegate(true, binaryId, sceneName, false, false, context, null, resultInfo);
                    }
                    if (avatarObj != null)
                    {
                        ExecuteDelegate(true, binaryId, avatarName, false, false, context, avatarObj, resultInfo);
                    }
                }
            });

            // A bundle that yields neither a scene nor an avatar fails the load with BundleLoad.
            if ( !result)
            {
                resultInfo.failState_ = LoadState.BundleLoad;
                ExecuteDelegate(false, binaryId, "", false, false, context, null, resultInfo);
                notify?.Invoke(resultInfo);
                return new byte[ 0 ];
            }

            resultInfo.failState_ = LoadState.Complete;
            notify?.Invoke(resultInfo);

            return onMemory;
        }

        /// <summary>
        /// バンドルのダウンロードのみ
        /// </summary>
        private async Task<byte[]> BundleDownloadTask( string binaryId, Constant.CategoryId category, bool withProgress, Action<AsyncResult> notify, int versionId, AsyncDelegate resultDelegate, AsyncBundleCallbackContext context)
        {
            // Same setup and guards as BundleDownloadOrStrageloadTask, but it stops after the
            // optional download: no decryption, no bundle load and no success callback. Past the
            // guards it reports Complete in every case, and returns null when the cached copy is
            // current.
            AsyncResult resultInfo = new AsyncResult();
            byte[] onMemory = null;
            if ( context == null )
            {
                context = new AsyncBundleCallbackContext();
            }

            // リクエスト時のデリゲート
            if (resultDelegate != null)
            {
                context.onCompleteLoaadAssetBundleDelegate = resultDelegate;
            }
            context.modelBinaryID = binaryId;
            context.Category      = category;
            context.VersionId     = versionId;
            AsyncBundleLoadLog.StartRecord(context.loadLog, binaryId);
            AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.Start, Time.unscaledTime);

            if (loadManager_ == null || modelIdManager_ == null || cryptManager_ == null)
            {
                Debug.LogError("FileLoadFail");
                resultInfo.failState_ = LoadState.Unknown;
                ExecuteDelegate( false, binaryId, "", false, false, context, null, resultInfo );
                notify?.Invoke(resultInfo);
                return new byte[ 0 ];
            }

            if ( String.IsNullOrEmpty( binaryId ) == true )
            {
                Debug.LogError("InvalidParam");
                resultInfo.failState_ = LoadState.Invalid;
                ExecuteDelegate( false, binaryId, "", false, false, context, null, resultInfo );
                notify?.Invoke(resultInfo);
                return new byte[ 0 ];
            }

            FileValue fileValue = modelIdManager_.GetFileName(binaryId);
            long httpRetCode = 0;
            bool httpError = false;
            bool networkError = false;
            string downloarErrorJson = "";
            if ( IsNeedDownload( fileValue, versionId ) == true )
            {
                AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.WebStart, Time.unscaledTime);
                onMemory = await downloadRequestAsyncWithResult(binaryId, category, versionId, withProgress, (long code, bool httpErr, bool networkErr, string errorStr) => { httpRetCode = code; httpError = httpErr; networkError = networkErr; downloarErrorJson = errorStr; });
                resultInfo.httpCode_     = httpRetCode;
                resultInfo.httpError_    = httpError;
                resultInfo.networkError_ = networkError;
                resultInfo.httpErrorJson_ = downloarErrorJson;
                AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.WebEnd, Time.unscaledTime);
                if (IW_BinaryConstant.IsUnityAssetBundle(onMemory) == true)
                {
                    resultInfo.fileType_ = context.FileType = Constant.FileType.UnityBundle;
                }
                else
                if (IW_BinaryConstant.IsIWBundle(onMemory) == true)
                {
                    resultInfo.fileType_ = context.FileType = Constant.FileType.IWBundle;
                }
                else
                if (IW_BinaryConstant.IsChnkedLZ4Bundle(onMemory) == true)
                {
                    resultInfo.fileType_ = context.FileType = Constant.FileType.ChunkedUnityBundle;
                }
                context.URL = WebRequestManager.URL + "binary/download";
            }

            resultInfo.failState_ = LoadState.Complete;
            notify?.Invoke(resultInfo);

            return onMemory;
        }

        private bool IsNeedDownload(FileValue fileValue, int versionId)
        {
            // The double negation cancels out, leaving: no recorded file, or a specific version
            // other than -1 that is newer than the cached one. With cached version 4, versionId 7
            // gives true and versionId 4 or -1 gives false; an empty file name gives true for any
            // version.
            return !(!(fileValue.fileName_.Length == 0 || versionId != -1 && versionId > fileValue.versionId_));
        }

        private async Task<byte[]> downloadRequestAsyncWithResult(string binaryId, Constant.CategoryId category, int versionId, bool withProgress, Action<long,bool,bool,string> errorInfo)
        {
            byte[] onMemory = null;
            long httpRetCode = 0;
            bool httpError = false;
            bool networkError = false;
            string errorJson = "";
            if ( withProgress )
            {
                // File index 0 of 1 is passed to the progress download, unlike
                // downloadRequestAsync, which passes fileNo and totalFiles.
                BinaryDownloadManager.DownloadResult r = await BinaryDownloadManager.StartGetRequestWithProgress((int)category, (int)DeviceTypeManager.Instance.RequestDevice, binaryId, versionId, this, 1800, 0, 1);
                // The HTTP code, error flags and the parsed error body are copied out, and the
                // result object's array references are cleared.
                onMemory     = r.result_; httpRetCode = r.code_; httpError = r.isHttpError_; networkError = r.isNetworkError_; if (r.errorBytes_ != null) { errorJson = WebRequest.PreParseResponse(r.errorBytes_); } r.result_ = null; r.errorBytes_ = null;
                if( Delta.Ui.Common.Loading.LoadManager.getInstance != null )
                {
                    Delta.Ui.Common.Loading.LoadManager.getInstance.ChangeLoadingIcon(Delta.Ui.Common.Loading.NowLoading.IconType.Circle);
                }
            }
            else
            {
                BinaryDownloadManager.DownloadResult r = await BinaryDownloadManager.StartGetRequest((int)category, (int)DeviceTypeManager.Instance.RequestDevice, binaryId, versionId, 1800);
                onMemory     = r.result_; httpRetCode = r.code_; httpError = r.isHttpError_; networkError = r.isNetworkError_; if (r.errorBytes_ != null) { errorJson = WebRequest.PreParseResponse(r.errorBytes_); } r.result_ = null; r.errorBytes_ = null;
            }
            // Called on every path, so the caller's captured variables always hold the status of
            // this request.
            errorInfo?.Invoke(httpRetCode, httpError, networkError, errorJson);

            return onMemory;
        }

        private async Task<byte[]> cryptKeyRequestWithResult(string binaryId, Constant.CategoryId category, Action<long> httpCode)
        {
            // The HTTP code of the key request is passed to the callback even when no key comes
            // back; a null return means no key.
            BinaryDownloadManager.DownloadResult r = await CryptKeyDownloadManagerWithResult.StartRequest(CryptKeyContainer.GetRequestData(binaryId, (int)category), 120);
            httpCode?.Invoke(r.code_);
            return r.result_;
        }

        /// <summary>
        /// Opens a bundle from memory, or from a file when the bytes are null, starting at the
        /// offset given by GetChunkedPrefixSize. For a world only the first scene is loaded
        /// additively, and the bundle is then unloaded while loaded objects are kept. For an avatar
        /// only the first asset is loaded, and the bundle is kept in context.resultBundle_ so
        /// ExecuteDelegate can hand it to the avatar cache. resultAction is called once, at the
        /// end.
        /// </summary>
        private IEnumerator BundleInstance(byte[] binaryBytes, string filePath, Constant.CategoryId category, AsyncBundleCallbackContext context, Action<bool, string, string, Object> resultAction)
        {
            Delta.Core.Utility.ActionLogger.MessageFormat("BundleInstance() : {0}", context.modelBinaryID);
            bool isSuccess = false;
            string includedSceneName = "";
            string includedAvatarName = "";
            Object includedAvatar = null;

            AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.BundleLoadStart, Time.unscaledTime);
            AssetBundle bundle = null;
            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 1");
            if (binaryBytes != null)
            {
                Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 1-1-1");
                AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(binaryBytes);
                yield return new WaitWhile(() => ( request.isDone == false ));
                bundle = request.assetBundle;
            }

            else
            if (!String.IsNullOrEmpty( filePath ) )
            {
                Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 1-2-1");
                AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(filePath, 0, (ulong)IW_BinaryConstant.GetChunkedPrefixSize());
                yield return new WaitWhile(() => ( request.isDone == false ));

                bundle = request.assetBundle;
            }
            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 2");
            AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.BundleLoadEnd, Time.unscaledTime);
            AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.Instaiate, Time.unscaledTime);

            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 3");
            if (bundle != null)
            {
                Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 3-1");
                switch (category)
                {
                case Constant.CategoryId.World:
                    {
                        Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 3-1-1");
                        string[] scenes = bundle.GetAllScenePaths();
                        if (scenes != null && scenes.Length != 0)
                        {
                            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 3-1-1-1");
                            AsyncOperation asyncLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scenes[0], LoadSceneMode.Additive);
                            yield return new WaitWhile(() => (asyncLoad.isDone == false));
                            includedSceneName = scenes[0];
                        }
                        bundle.Unload(false);
                    }
                    break;
                case Constant.CategoryId.Avatar:
                    Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 3-1-2");
                    string[] avatars = bundle.GetAllAssetNames();
                    if (avatars != null && avatars.Length != 0)
                    {
                        Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 3-1-2-1");
                        AssetBundleRequest resultObject = bundle.LoadAssetAsync<GameObject>(avatars[0]);
                        yield return new WaitWhile(() => (resultObject.isDone == false));
                        includedAvatar = resultObject.asset;
                        includedAvatarName = avatars[0];
                    }
                    context.resultBundle_ = bundle;
                    break;
                default:
                    break;
                }
            }
            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 4");

            AsyncBundleLoadLog.RegistTime(context.loadLog, AsyncBundleLoadLog.Progress.InstaiateEnd, Time.unscaledTime);
            // Success means a scene was loaded or an avatar object was obtained; other categories
            // and empty bundles count as failure.
            if ((includedSceneName != "") || (includedAvatar != null))
            {
                isSuccess = true;
            }
            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 5");
            resultAction(isSuccess, includedSceneName, includedAvatarName, includedAvatar);
            Delta.Core.Utility.ActionLogger.Message("BundleInstance() : 6");
        }

        public int waitAsyncListCount
        {
            // Number of queued entries, or 0 before Initialize has created the list.
            get { return (waitAsyncList_ != null) ? (waitAsyncList_.Count) : (0); }
        }

        public IW_CryptManager GetCryptManager()
        {
            // Requires Initialize to have created cryptManager_.
            return cryptManager_.GetComponent<IW_CryptManager>();
        }

        public ModelIDManager GetModelIDManager()
        {
            return modelIdManager_;
        }
    }
}
