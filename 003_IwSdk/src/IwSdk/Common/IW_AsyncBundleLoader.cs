/*
 * Loads model data by binary ID, either from a local cache or by web download, and turns it into
 * Unity scenes, prefab assets or VRM models reported through a per-request delegate.
 * StartBundleLoad looks the ID up in a ModelIDManager table that Initialize reads from a settings
 * JSON file. The file-loader and web-request callbacks then append the bytes to waitAsyncList_.
 * Update treats that list as a queue whose head is the only entry in progress. It sorts the head
 * by its leading bytes and then either fetches a key and decrypts through the crypt manager, runs
 * CreateBundleAndAsset for asset bundles, or hands raw VRM bytes to makeVRM_. When the head ends,
 * Update caches downloaded bytes or deletes the failed cache entry, dequeues the head, and writes
 * the ID table when its date has moved past the last save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

using IwSdk.Common.Constant;
using IwSdk.Network.WebRequest;

namespace IwSdk.Common
{
	/// <summary>
	/// Bundle読み込みの非同期実行
	/// IW_AsyncBundleLoaderをアプリケーションに設置して使用
	/// </summary>
	/// <remarks>
	/// バンドルファイルは旧バージョンの暗号化バンドルファイル
	/// 新バージョンのVT暗号化バンドルファイルの2つに対応
    /// 暗号化VRMにも対応       
	/// </remarks>
	public class IW_AsyncBundleLoader : MonoBehaviour
	{
        /// <summary>
        /// Called through ExecuteDelegate for every loaded scene and asset and for failures.
        /// isInstantiated is true only when FinishVRMLoad reports a VRM object, which stops the
        /// default handler from instantiating it again.
        /// </summary>
        public delegate void AsyncDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated,
                                            Object obj, AsyncBundleCallbackContext context);

        /// <summary>
        /// isVRM_ and makeVRM_ hold these. Update tries the check only when both are registered and
        /// no bundle or crypted-VRM signature matched.
        /// </summary>
        public delegate bool IsRawVRMDelegate(byte[] origin);
        public delegate void MakeVRMDelegate(byte[] origin);

        /// <summary>
        /// Any versionId other than these two is compared with the cached version in
        /// StartBundleLoad, and a larger one forces a download.
        /// </summary>
        public const int EXTRA_VERSION_NOCOMPARE = -1; //ローカルファイル使用
        public const int EXTRA_VERSION_NOCACHE = -2; //サーバーから強制取得

        /// <summary>
        /// Queue of loaded binaries; only index 0 is ever worked on. The crypt, decrypt and VRM
        /// callbacks read and end waitAsyncList_[0] rather than the entry named by their arguments.
        /// </summary>
        private List<AsyncBinaryStore> waitAsyncList_;
        /// <summary>
        /// The running CreateBundleAndAsset coroutine, kept so Update can stop it before dequeuing
        /// the head.
        /// </summary>
        private IEnumerator asyncCoroutine_;

        private GameObject webRequestManager_;  //Webリクエスト管理
        private GameObject loadManager_;
        private GameObject cryptManager_;       //暗号スレッド管理
        private ModelIDManager modelIdManager_; //bundleIdをファイル名に変換する
        /// <summary>
        /// Compared with ModelIDManager.GetDate in Update to decide when the ID table must be
        /// written again.
        /// </summary>
        private DateTime idRegistDate_;         //モデルIDのテーブルを保存した日時
        bool initialized_ = false;

        private IsRawVRMDelegate isVRM_;        //VRM判定delegate
        private MakeVRMDelegate makeVRM_;       //VRM生成delegate
        bool toggleDevelopDisplay_ = false;

        /// <summary>
        /// VRM系アセット判定と読み込み処理を登録
        /// </summary>
        public void SetVRMFunction(IsRawVRMDelegate check, MakeVRMDelegate make)
        {
            isVRM_ = check;
            makeVRM_ = make;
        }

        /// <summary>
        /// 開発デバッグ表示
        /// </summary>
        public void DevelopDisplay(bool act)
        {
            toggleDevelopDisplay_ = act;
            if (loadManager_ != null && loadManager_.GetComponent<ThreadFileLoaderManager>() != null)
            {
                loadManager_.GetComponent<ThreadFileLoaderManager>().developSwitch_ = act;
            }

        }

        /// <summary>
        /// Returns the last failure message only once. The field is cleared on read, so a second
        /// call returns an empty string until Update records a new failure.
        /// </summary>
        public string GetFailString()
        {
            string ret = failDisplayString_;
            failDisplayString_ = "";
            return ret;
        }

        const string CHACHE_TEXT = "BundleCache.txt"; //idチャンク保存ファイル      

        string accountToken_ = "";
        string characterUUID_ = "";
        string deviceUUID_ = "";

        List<string> substanceFailLog_ = new List<string>();    //ダウンロード等実体の失敗ログ
        string failDisplayString_ = "";    //表示用、使うたびにクリアしたい

        /// <summary>
        /// 情報漏えい注意
        /// </summary>
        public string DumpString
        {
            // Built anew on every read: one line per recorded failure, followed by the file
            // loader's own dump when that component exists.
            get
            {
                string dump = "";
                foreach (string str in substanceFailLog_)
                {
                    dump += str + "\n";
                }

                if (loadManager_ != null && loadManager_.GetComponent<ThreadFileLoaderManager>() != null)
                {
                    dump += "\n";
                    dump += loadManager_.GetComponent<ThreadFileLoaderManager>().DumpString;
                }


                return dump;
            }

        }

        private void OnGUI()
        {
        }
        
        public string AccountToken
        {
            set { accountToken_ = value; }
        }
        public string CharacterUUID
        {
            set { characterUUID_ = value; }
        }
        public string DeviceUUID
        {
            set { deviceUUID_ = value; }
        }

        /// <summary>
        /// WEB取得先。
        /// 設定しないと取得出来ない。
        /// </summary>
        public string WebURL
        {
            get { return URL_; }
            set { URL_ = value; }
        }
        string URL_ = "http://api.dev.example/";


        /// <summary>
        /// ワールド情報を非同期で取得
        /// </summary>
        public void GetWorldList(IW_RequestListTask.ListTaskDelegate delg)
        {
            // Does nothing, and never calls delg, when Initialize has not created the web request
            // manager.
            if (webRequestManager_ != null)
            {
                webRequestManager_.GetComponent<IW_WebRequestManager>().StartWorldListRequest(accountToken_, characterUUID_, WebURL, delg);
            }
        }

        /// <summary>
        /// アバター情報を非同期で取得
        /// </summary>
        public void GetAvatarList(IW_RequestListTask.ListTaskDelegate delg)
        {
            if (webRequestManager_ != null)
            {
                webRequestManager_.GetComponent<IW_WebRequestManager>().StartAvatarListRequest(accountToken_, characterUUID_, WebURL, delg);
            }
        }


		/// <summary>
		/// ファイルロードコールバック
		/// </summary>
		public void BundleFileLoadDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
		{
            // Callback from the file loader for a cache read started by StartBundleLoad or
            // StartLocalBundleLoad.
            switch (reason)
            {
                // A successful read is queued with the context's category, or Avatar when there is
                // no context. An empty read is reported as failure straight away and is not
                // queued.
                case ThreadFileLoader.Reason.NONE:
                    CategoryId category = CategoryId.Avatar;
                    AsyncBundleCallbackContext asyncContext = null;
                    if (context != null)
                    {
                        asyncContext = (AsyncBundleCallbackContext)context;
                        if(asyncContext != null)
                        {
                            //バンドルファイルのカテゴリIDを取得
                            category = asyncContext.Category;
                        }
                    }

                    //デコードはせずに読み込み完了
                    if (result != null && result.Length > 0)
                    {
                        //リストに追加
                        AddAsyncAvatorList(filePath, result, category, context);
                    }
                    else
                    {
                        IWLog.Warning("File load error : " + filePath);
                        ExecuteDelegate(false, filePath, "", false, asyncContext, null);
                    }
                    break;
                // A missing cache file falls back to a download only when the context carries a
                // binary ID. Local loads set it empty, so they end here without any callback.
                case ThreadFileLoader.Reason.NOTFOUND:
                    //ファイル無しの時、webリクエストの非同期処理を実行
                    if (context != null)
                    {
                        AsyncBundleCallbackContext bundleContext = (AsyncBundleCallbackContext)context;
                        if(bundleContext != null && bundleContext.modelBinaryID.Length > 0)
                        {
                            downloadRequest(bundleContext.modelBinaryID, bundleContext.Category, context);
                            IWLog.Log("NotFoundなのでWebリクエストします : " + bundleContext.modelBinaryID, (ulong)EngineLogFlag.LogAction);
                        }
                    }
                    break;
                // Other read errors are only logged; the request's delegate is not called.
                default:
                    IWLog.Warning("File access error : " + filePath);
                    break;
            }
        }


        //AsyncBundleLoaderを介さないバンドルファイルの読み込み
        public void BundleFileLoadDelegate_NoWebRequest(string fileName, string filePath, byte[] result,
                                            ThreadFileLoader.Reason reason,CallbackContext context)
        {
            // Only a successful non-empty read is queued. An empty read is only logged, and other
            // reasons do nothing, so the context's delegate is never called from here.
            if (reason == ThreadFileLoader.Reason.NONE)
            {
                //デコードはせずに読み込み完了
                if (result != null && result.Length > 0)
                {
                    CategoryId category = CategoryId.Avatar;
                    if(context != null)
                    {
                        AsyncBundleCallbackContext asyncContext = (AsyncBundleCallbackContext)context;
                        if (asyncContext != null)
                        {
                            //バンドルファイルのカテゴリIDを取得
                            category = asyncContext.Category;
                        }
                    }

                    AddAsyncAvatorList(filePath, result, category, context);
                }
                else
                {
                    IWLog.Warning("File load error : " + filePath);
                }
            }
        }

        /// <summary>
        /// Web download callback. It records fullURL on the context, and a non-empty URL later
        /// makes Update cache the bytes on success. FileType is set from the leading bytes, falling
        /// back to NormalVRM when no signature matches.
        /// </summary>
        public void WebRequestDelegate(string binaryId, string fullURL, byte[] result, CallbackContext context)
		{
            CategoryId category = CategoryId.Avatar;

            AsyncBundleCallbackContext asyncContext = null;
            if(context != null)
            {
                asyncContext = (AsyncBundleCallbackContext)context;
                if(asyncContext != null)
                {
                    asyncContext.URL = fullURL;
                    if (IW_BinaryConstant.IsUnityAssetBundle(result))
                    {
                        asyncContext.FileType = FileType.UnityBundle;
                    }
                    else if (IW_BinaryConstant.IsIWBundle(result))
                    {
                        asyncContext.FileType = FileType.IWBundle;
                    }
                    else if (IW_BinaryConstant.IsCryptedVRM(result))
                    {
                        asyncContext.FileType = FileType.CryptVRM;
                    }
                    else
                    {
                        asyncContext.FileType = FileType.NormalVRM;
                    }
                    //バンドルファイルのカテゴリIDを取得
                    category = asyncContext.Category;
                }
            }
            // A null or empty body is reported as failure and not queued. Otherwise the entry is
            // queued with the binary ID as its name.
            if (result != null && result.Length > 0)
            {
                IWLog.Log("WebRequest byte length = " + result.Length, (ulong)EngineLogFlag.LogMemory);

                //リストに追加
                AddAsyncAvatorList(binaryId, result, category, context);
            }
            else
            {
                IWLog.Warning("Request error : " + fullURL + " id=" + binaryId);
                ExecuteDelegate(false, binaryId, "", false, asyncContext, null);
            }
        }

        /// <summary>
        /// Answer to the key request that Update starts for an IW bundle; a null cryptKey is
        /// treated as a failed request. binaryId and result are used only for the failure report,
        /// while the work runs on the head.
        /// </summary>
        public void CryptRequestDelegate(byte[] cryptKey, string binaryId, string fullURL, byte[] result, CallbackContext context)
        {
            if (cryptKey != null)
            {
                waitAsyncList_[0].StartCrypt();

                int byteType;
                byte[] binaryMD5;
                // Splits the head's downloaded bytes into the encrypted payload and an MD5 value,
                // and that MD5 is passed as the IV for decryption.
                byte[] cryptBinary = IW_BinaryConstant.TreatVtBundleDownloadByte(waitAsyncList_[0].Binary, out byteType, out binaryMD5);
                string md5txt = Encoding.UTF8.GetString(binaryMD5);

                // Decryption runs on the crypt manager with no adjust step. Its result comes back
                // through DecryptDelegate, which again works on waitAsyncList_[0].
                cryptManager_.GetComponent<IW_CryptManager>().StartDecrypt(cryptBinary, cryptKey, binaryMD5, DecryptDelegate, null, waitAsyncList_[0].Context);
            }
            else
            {
                //Request失敗なので、終了する
                waitAsyncList_[0].End(false);
                // Ending the head as failed makes the next Update log it and delete any cached
                // file mapped to its binary ID.
                ExecuteDelegate(false, binaryId, "", false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);
            }
        }

        /// <summary>
        /// 暗号化バンドルの暗号解読成功デリゲート
        /// </summary>
        public void DecryptDelegate(byte[] result, CallbackContext context)
        {

            // Works on waitAsyncList_[0] and ignores the context argument. Bundles keep the
            // decrypted bytes in Adjusted, which CreateBundleAndAsset prefers over Binary, and VRM
            // bytes go to makeVRM_.
            if (result != null && result.Length > 0)
            {
                //バンドルの時
                if (waitAsyncList_[0].Format == AsyncBinaryStore.FormatType.AssetBundle)
                {
                    waitAsyncList_[0].Adjusted = result;
                    //バンドルの情報取得
                    waitAsyncList_[0].StartAsyncBundle();
                    asyncCoroutine_ = CreateBundleAndAsset();
                    //バンドルのアセット情報を取得
                    StartCoroutine(asyncCoroutine_);
                }
                //VRMの時
                else
                {
                    //キャッシュデータのサイズを再計算(PADKEYの指定が足りない)
                    System.Array.Resize(ref result, (int)waitAsyncList_[0].FileSize);

                    // The resize above trims the decrypted bytes to the recorded FileSize or pads
                    // them with zeros. For example, 1040 decrypted bytes with FileSize 1030 keep
                    // the first 1030.
                    waitAsyncList_[0].Adjusted = result;
                    makeVRM_(result);
                }
            }
            else
            {
                //Request失敗なので、終了する
                waitAsyncList_[0].End(false);
                ExecuteDelegate(false, waitAsyncList_[0].Name, "", false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);

                IWLog.Error("Decrypt error " + waitAsyncList_[0].Name);
            }
        }


        /// <summary>
        /// ロード終了した時のデフォルトデリゲート
        /// AsyncBundleCallbackContextにデリゲート登録していない時
        /// </summary>
        public void DefaultResultDelegate(string requestName, string assetName, bool isInstantiated, Object obj)
        {
            // Default when the context has no delegate: an object not already instantiated is
            // cloned into the scene. Scene results arrive with a null obj and are ignored.
            if (obj != null && isInstantiated == false)
            {
                Instantiate(obj);
            }
        }


        /// <summary>
        /// Completion callback of the ID-table save started in Update. Clearing SaveFlag lets
        /// Update write the table again once its date advances.
        /// </summary>
        public void IDSaveDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
        {
            if (modelIdManager_ != null) 
            {
                modelIdManager_.SaveFlag = false;
            }
        }



        /// <summary>
        /// 呼び出し元からの処理開始
        /// </summary>
        /// <param name="binaryId">TML/VRMのバイナリID</param>
        public void StartBundleLoad(string binaryId, CategoryId category, int versionId = EXTRA_VERSION_NOCOMPARE, AsyncDelegate delg = null, AsyncBundleCallbackContext context = null)
        {
            // Requires Initialize to have run; otherwise the call returns without loading or
            // calling delg.
            if (loadManager_ != null && modelIdManager_ != null && webRequestManager_ != null)
            {
                FileValue fv = modelIdManager_.GetFileName(binaryId);

                //コンテキストを書き換えないようにする
                if (context == null) context = new AsyncBundleCallbackContext();

                //リクエスト時にデリゲートを変更可能にしている
                if (delg != null) context.asyncDelegate = delg;

                // The passed context object itself is filled in, so each concurrent request needs
                // its own context.
                context.modelBinaryID = binaryId;

                context.Category = category; //keyではなく、カテゴリIDを格納
                // VersionId travels with the context so Update can pass it to SetFileName after a
                // download. With a cached version of 2, versionId 3 downloads, 2 or -1 reads the
                // cache, and -2 downloads. With no cached file name, every request downloads.
                context.VersionId = versionId;

                //空欄または指定バージョンより、登録バージョンが小さい時
                //−２はサーバーから強制取得
                if (fv.fileName_.Length == 0
                    || (versionId != EXTRA_VERSION_NOCOMPARE && versionId > fv.versionId_)
                    || versionId == EXTRA_VERSION_NOCACHE)
                {
                    //ダウンロードリクエスト開始
                    downloadRequest(binaryId, category, context);
                }
                else
                {
                    // The cached file's name and stored type are copied to the context before the
                    // read, so the failure log and the callbacks see them.
                    context.FileName = fv.fileName_;
                    context.FileType = (FileType)fv.fileType_;

                    //ファイル読み込み実行
                    //コンテキスト上のファイル形式をセット
                    loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(fv.fileName_, ThreadFileLoaderManager.GetBinaryFilePath(), BundleFileLoadDelegate, context);
                }
            }
        }
        /// <summary>
        /// キャッシュファイル読み込みを非同期で開始する
        /// </summary>
        /// <param name="bundleName">ファイル名</param>
        public void StartLocalBundleLoad(string bundleName, string bundlePath, CategoryId category, int versionId = EXTRA_VERSION_NOCOMPARE,
                                            AsyncDelegate delg = null, AsyncBundleCallbackContext context = null)
        {

            // Reads a file given by name and path without an ID lookup. modelBinaryID is left
            // empty, so a missing file is not downloaded.
            if (loadManager_ != null && modelIdManager_ != null)
            {

                //コンテキストを書き換えないようにする
                if (context == null) context = new AsyncBundleCallbackContext();

                //リクエスト時にデリゲートを変更可能にしている
                if (delg != null) context.asyncDelegate = delg;

                context.modelBinaryID = "";
                context.Category = category; //keyではなく、カテゴリIDを格納
                context.VersionId = versionId;

                context.FileName = bundlePath;
                // FileType is fixed to UnityBundle here, but Update still chooses how to handle
                // the bytes by their own signature.
                context.FileType = FileType.UnityBundle;

                //ファイル読み込み実行
                loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(bundleName, bundlePath, BundleFileLoadDelegate, context);
            }
        }


        /// <summary>
        /// The response arrives in WebRequestDelegate, which queues it.
        /// </summary>
        void downloadRequest(string binaryId, CategoryId category, CallbackContext context)
        {
            //ダウンロードリクエスト開始
            webRequestManager_.GetComponent<IW_WebRequestManager>().StartDownloadRequest(accountToken_, characterUUID_, deviceUUID_, WebURL, binaryId, category, WebRequestDelegate, context);
        }


        /// <summary>
        /// Synchronous read through the file loader; returns null when Initialize has not run.
        /// </summary>
        public byte[] BlockLoad(string fileName, string folderName)
        {
            byte[] ret = null;
            if (loadManager_ != null)
            {
                ret = loadManager_.GetComponent<ThreadFileLoaderManager>().BlockLoad(fileName, folderName);
            }
            return ret;
        }

        public void StartSave(string fileName, string folderName, byte[] saveArray)
        {
            if (loadManager_ != null)
            {
                loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(fileName, folderName, saveArray);
            }
        }

        /// <summary>
        /// アセットバンドルのキー指定インターバルが２秒なので、順に実行する
        /// </summary>
        /// <returns></returns>
        IEnumerator CreateBundleAndAsset()
        {
            // Stays true unless the bundle fails to open or an asset fails to load, and it decides
            // the result passed to End.
            bool isSuccess = true;

            byte[] bundleBytes = null;
            if (waitAsyncList_[0].Adjusted != null)     //復号を伴う時
            {
                bundleBytes = waitAsyncList_[0].Adjusted;
            }
            else //復号を伴わないとき
            {
                bundleBytes = waitAsyncList_[0].Binary;
            }

            IWLog.Log("Start async bundle : " + waitAsyncList_[0].Name, (ulong)EngineLogFlag.LogAction);

            //バンドルの取得
            AssetBundleCreateRequest requestAsync = AssetBundle.LoadFromMemoryAsync(bundleBytes);

            //Unity は一定時間(uInfoRequest_.LoadFromMemoryがまわりきる時間)Yieldを返さないと
            //Bad file number.
            //HashTestFailed()
            //が発生するバグがあるらしい
            //https://issuetracker.unity3d.com/issues/icalls-need-to-yield-for-some-time-before-accessing-bundles-freshly-downloaded-into-cache-requiredby-uwa-plugin 
            yield return new WaitWhile(() => !requestAsync.isDone);

            // A null bundle means the bytes could not be opened. One failure callback is sent, and
            // no scene or asset is loaded.
            AssetBundle bundle = requestAsync.assetBundle;

            //バンドルの中身ID情報取得
            if (bundle == null)
            {
                IWLog.Warning("file async error : " + waitAsyncList_[0].Name, (ulong)EngineLogFlag.LogAction);
                isSuccess = false;
                ExecuteDelegate(false, waitAsyncList_[0].Name, "", false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);
            }
            else
            {
                // Scene paths are loaded additively one after another. A success callback carrying
                // the scene path is sent once each load completes.
                string[] bundleSceneIDarray = bundle.GetAllScenePaths();
                foreach (string option in bundleSceneIDarray)
                {
                    string sceneName = option;

                    IWLog.Log("LoadSceneAsync [ " + sceneName + " ]", (ulong)EngineLogFlag.LogAction);
                    //LoadSceneModeは、既存のシーン上にセットする
                    AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

                    // Wait until the asynchronous scene fully loads
                    yield return new WaitWhile(() => !asyncLoad.isDone);

                    ExecuteDelegate(true, waitAsyncList_[0].Name, sceneName, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);
                }

                // Assets are loaded as GameObject one at a time. The first null result sends a
                // failure callback and skips the rest, while each success hands the prefab to the
                // callback, whose default handler instantiates it.
                string[] bundleAssetIDarray = bundle.GetAllAssetNames();
                foreach (string option in bundleAssetIDarray)
                {
                    string assetName = option;//パスがフルで帰ってくる事に注意

                    //assetがビルドされていなかった時はnullを返すだけ
                    AssetBundleRequest request = bundle.LoadAssetAsync<GameObject>(assetName);
                    yield return new WaitWhile(() => !request.isDone);

                    if (request.asset == null)
                    {
                        IWLog.Warning("file async fail : " + waitAsyncList_[0].Name + " at " + assetName, (ulong)EngineLogFlag.LogAction);
                        isSuccess = false;

                        ExecuteDelegate(false, waitAsyncList_[0].Name, assetName, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);

                        //メッセージのみ届ける
                        break;
                    }
                    else
                    {
                        ExecuteDelegate(true, waitAsyncList_[0].Name, assetName, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, request.asset);
                    }
                }

                //最後にアンロードを呼び出す
                bundle.Unload(false);
            }

            // Unload(false) above frees the bundle but keeps the objects already loaded from it.
            // End then marks the head finished so Update can dequeue it.
            waitAsyncList_[0].End(isSuccess);
        }


        /// <summary>
        /// Routes every result to the context's delegate when one is set, and otherwise to
        /// DefaultResultDelegate, which is also used when the context is null.
        /// </summary>
        void ExecuteDelegate(bool bSuccess, string reqName, string assetName, bool isInstantiated, AsyncBundleCallbackContext asyncContext, Object obj)
        {
            //デリゲートが登録されていたとき、それを実行する
            if (asyncContext != null && asyncContext.asyncDelegate != null)
            {
                asyncContext.asyncDelegate(bSuccess, reqName, assetName, isInstantiated, obj, asyncContext);
            }
            else
            {
                //デフォルトデリゲート
                DefaultResultDelegate(reqName, assetName, isInstantiated, obj);
            }
        }


        //Web取得したVRM本体を、デリゲート経由で登録する
        //VT側を変更しないと、外部VRMは参照出来ないため。
        public void FinishVRMLoad(GameObject obj)
        {
            // Called once the VRM model is built. The delegate always gets success true with
            // isInstantiated true, while the entry's own success depends on obj being non-null.
            ExecuteDelegate(true, waitAsyncList_[0].Name, "VRMmodel", true, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, obj);
            waitAsyncList_[0].End(obj!=null ? true:false);
        }


        /// <summary>
        /// Entries are appended at the tail, so they are processed in arrival order behind the
        /// current head.
        /// </summary>
        void AddAsyncAvatorList(string filePath, byte[] byteArray,CategoryId category,CallbackContext context)
        {

            waitAsyncList_.Add(new AsyncBinaryStore(filePath, byteArray, context, category));
        }





        /// <summary>
        /// 初期化
        /// 使用前処理
        /// </summary>
        public void Initialize()
        {
            //生成記録
            initialized_ = true;

            name = "AsyncBundleLoader";

            // Created only here, so Update logs an error and does nothing until Initialize has
            // run.
            waitAsyncList_ = new List<AsyncBinaryStore>();

            webRequestManager_ = IW_WebRequestManager.CreateWebRequestManager();
            webRequestManager_.transform.parent = this.transform;

            loadManager_ = ThreadFileLoaderManager.CreateThreadFileLoaderManager();
            loadManager_.transform.parent = this.transform;

            cryptManager_ = IW_CryptManager.CreateThreadCryptManager();
            cryptManager_.transform.parent = this.transform;


            // Directories are checked before the cached ID table is read from the settings path
            // below.
            ThreadFileLoaderManager.InitializeDirectoryCheck();

            modelIdManager_ = new ModelIDManager();
            byte[] resultByte = loadManager_.GetComponent<ThreadFileLoaderManager>().BlockLoad(CHACHE_TEXT, ThreadFileLoaderManager.GetSettingFilePath());
            string jsonTest = Encoding.UTF8.GetString(resultByte);

            // The table's date becomes the last-saved date, so Update only writes the table back
            // after GetDate reports a later date.
            modelIdManager_.JsonToDiscionary(jsonTest);
            idRegistDate_ = modelIdManager_.GetDate();
        }

        ///<summary>
        ///VRMやTMLの読み込み情報にhookされる復号デリゲート初期値
        ///</summary>
        public byte[] DefaultModifyDelegate(byte[] byteArray)
        {
            return byteArray;
        }

        void Start()
        {
            // Initialization runs here only when Initialize has not been called, so a caller may
            // initialize earlier and start loading before Start.
            if (initialized_ == false) Initialize();
        }

		void Update()
		{
            if (waitAsyncList_ == null)
            {
                IWLog.Error("AsyncloaderDebug Update is null");
                return;
            }

            //リストが一つでも存在、かつ処理が終了していたとき
            if (waitAsyncList_.Count > 0 && waitAsyncList_[0].IsEnd)
            {

                // The head is finished, and its context decides whether the bytes are cached or
                // the failed cache entry is cleared.
                AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;

                //非同期処理終了
                if (context != null && modelIdManager_ != null)
                {
                    //非同期処理が成功して終了した時
                    if (waitAsyncList_[0].IsSuccess)
                    {
                        //サーバー接続の場合にのみ、ファイルを保存する
                        if (context.URL != "")
                        {
                            //保存名は、バイナリIDを利用
                            string saveName = modelIdManager_.SetFileName(context.modelBinaryID, context.VersionId, (int)context.FileType);
                            IWLog.Log("[ " + waitAsyncList_[0].Name.ToString() + " ] save[ " + saveName+ " ]", (ulong)IwSdk.Common.EngineLogFlag.LogMemory);

                            // The raw Binary is saved, not the decrypted Adjusted bytes, so a
                            // cached IW bundle is decrypted again on every later load. SetFileName
                            // above takes the binary ID, version and file type and returns the
                            // name to save under.
                            loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(saveName, ThreadFileLoaderManager.GetBinaryFilePath(),waitAsyncList_[0].Binary);
                        }
                    }
                    else
                    {
                        // Each failure is appended to the dump log and becomes the next
                        // GetFailString result.
                        string failString = "File async error : " + context.modelBinaryID + " as " + context.FileName;
                        substanceFailLog_.Add(failString);
                        failDisplayString_ = failString;

                        //バイナリIDからファイル名へ変換し、削除依頼を出す
                        FileValue fv = modelIdManager_.GetFileName(context.modelBinaryID);
                        // Deletes the cached file mapped to this binary ID and removes the ID from
                        // the table, so that file cannot be read again.
                        if (fv.fileName_ != "")
                        {
                            IWLog.Log("Delete file : [ " + fv.fileName_ + " ]", (ulong)EngineLogFlag.LogAction);
                            loadManager_.GetComponent<ThreadFileLoaderManager>().Delete(fv.fileName_, ThreadFileLoaderManager.GetBinaryFilePath());

                            modelIdManager_.Remove(context.modelBinaryID);
                        }
                    }
                }

                //実行中のコルーチンを終了する
                if (asyncCoroutine_ != null)
                {
                    // Stopped before RemoveAt because the coroutine reads waitAsyncList_[0], which
                    // after removal would be the next entry.
                    StopCoroutine(asyncCoroutine_);
                    asyncCoroutine_ = null;
                }

                //リストを開けて次へ行く
                waitAsyncList_.RemoveAt(0);
            }

            //リストが一つでも存在、かつ処理が開始待ち状態の時、
            if (waitAsyncList_.Count > 0 && waitAsyncList_[0].IsIdle)
            {
                // A new head is dispatched in the same frame the previous one was removed. Its
                // leading bytes are checked in this order: IW bundle, Unity bundle, crypted VRM,
                // then the registered VRM check.
                if (IW_BinaryConstant.IsIWBundle(waitAsyncList_[0].Binary))
                {
                    waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.AssetBundle;

                    // An IW bundle needs a key from the server first, and CryptRequestDelegate
                    // continues the chain.
                    waitAsyncList_[0].StartRequestKey(); //鍵取得中へ移行

                    AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;

                    //アセットバンドル暗号化処理
                    //WEBリクエストで復号鍵のJsonを取得
                    webRequestManager_.GetComponent<IW_WebRequestManager>().StartCryptKey(
                        accountToken_, characterUUID_, deviceUUID_, WebURL, context.modelBinaryID, 1, CryptRequestDelegate, context);

                }
                else if (IW_BinaryConstant.IsUnityAssetBundle(waitAsyncList_[0].Binary))
                {
                    // A plain Unity bundle skips the key and decryption steps and goes straight to
                    // CreateBundleAndAsset, which reads Binary when Adjusted is null.
                    waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.AssetBundle;
                    //バンドルの情報取得
                    waitAsyncList_[0].StartAsyncBundle();
                    asyncCoroutine_ = CreateBundleAndAsset();
                    //バンドルのアセット情報を取得
                    StartCoroutine(asyncCoroutine_);
                }
                else if (IW_BinaryConstant.IsCryptedVRM(waitAsyncList_[0].Binary))
                {
                    waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.Vrm;
                    waitAsyncList_[0].StartAsyncBundle();
                    waitAsyncList_[0].StartCrypt();

                    if (cryptManager_ != null)
                    {
                        uint fileSize = 0;
                        string fileHash = "";
                        byte byteType = 0;

                        byte[] cryptBinary = IW_BinaryConstant.TreatVtVRMDownloadByte(waitAsyncList_[0].Binary, ref fileSize, ref fileHash, ref byteType);

                        waitAsyncList_[0].FileSize = fileSize;
                        waitAsyncList_[0].FileHash = fileHash;

                        Debug.LogError("現在未サポート  ");


                    }
                }
                else if (isVRM_ != null && makeVRM_ != null && isVRM_(waitAsyncList_[0].Binary))
                {
                    // Raw VRM bytes are handed to makeVRM_. In this class only FinishVRMLoad ends
                    // this entry.
                    waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.Vrm;
                    //バンドルの情報取得
                    waitAsyncList_[0].StartAsyncBundle();
                    makeVRM_(waitAsyncList_[0].Binary);
                }
                else
                {
                    //不明なので、処理しない
                    //デリゲートの挙動を確認
                    ExecuteDelegate(false, waitAsyncList_[0].Name, "unknown file type", false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);

                    //不明なので、処理しない
                    waitAsyncList_[0].End(false);
                }

            }




            //モデルIDのマッピングを定期保存
            DateTime now = modelIdManager_.GetDate();
            // Writes the ID table when no save is pending and GetDate is later than the last saved
            // date. A StartSave return above 0 counts as accepted, and IDSaveDelegate clears
            // SaveFlag when the write completes.
            if (modelIdManager_.SaveFlag == false && now > idRegistDate_)
            {
                string jsonStr = modelIdManager_.DictionaryToJson();

                if (loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(CHACHE_TEXT, ThreadFileLoaderManager.GetSettingFilePath(), Encoding.UTF8.GetBytes(jsonStr), IDSaveDelegate) > 0)
                {
                    idRegistDate_ = now;
                    modelIdManager_.SaveFlag = true;
                }
            }
		}
	}
}
