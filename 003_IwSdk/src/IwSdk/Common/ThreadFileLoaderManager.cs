/*
 * A MonoBehaviour that queues background file loads and saves, each run by a ThreadFileLoader
 * component on its own child GameObject. StartLoad and StartSave first look for work already
 * running on the same full path. A second load of that path is merged into the running worker; a
 * load of a path being saved is answered at once with the bytes being saved; a colliding save is
 * refused. Update polls the workers each frame, fires their stored callbacks once they finish,
 * then stops and destroys them. CallLoadTask and CallSaveTask wait until that callback fires, and
 * the Block methods read and write synchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Threading.Tasks;
using IwSdk.Common.LoadSub;

namespace IwSdk.Common
{
    /// <summary>
    /// ファイルロード要求クラス.
    /// </summary>
    public class ThreadFileLoaderManager : MonoBehaviour
    {
        /// <summary>
        /// Workers still loading. Update scans this list every frame, and the Start and Cancel
        /// methods search it by full path.
        /// </summary>
        private List<GameObject> loadingObject_ = new List<GameObject>();
        private List<GameObject> mLoadedObject = new List<GameObject>();
        /// <summary>
        /// Workers still saving; each has exactly one requester, in slot 0.
        /// </summary>
        private List<GameObject> savingList_ = new List<GameObject>();
        /// <summary>
        /// Sequence IDs of merged load requesters already told CANCEL while their worker keeps running.
        /// </summary>
        private HashSet<ulong> cancelledSeqIds_ = new HashSet<ulong>();
        // 登録済みのシングルトンインスタンス
        public static ThreadFileLoaderManager registedInstance_;
        /// <summary>
        /// 開発スイッチ. 
        /// </summary>
        public bool developSwitch_ { get; set; }
        /// <summary>
        /// IDs start at 1 and grow by one for each accepted request, shared between loads and
        /// saves. The Start methods return 0 when no new ID was assigned.
        /// </summary>
        private ulong sequenceId_ = 1;
        private string dumpString = "";
        /// <summary>
        /// ダンプ文字列.
        /// </summary>
        public string DumpString => dumpString;
        private const string BINARY_FOLDER = "Binary";
        private const string SETTING_FOLDER = "Settings";
        public static string GetBinaryFilePath() {
            // The path ends with a slash so a file name can be appended directly.
            return UnityEngine.Application.persistentDataPath + "/" + BINARY_FOLDER + "/";
        }
        public static string GetSettingFilePath() {
            return UnityEngine.Application.persistentDataPath + "/" + SETTING_FOLDER + "/";
        }

        public int NowLoadingCount { get { return loadingObject_.Count; } }
        /// <summary>
        /// Creates each folder only if it is missing and returns true; exceptions from
        /// Directory.CreateDirectory are not caught.
        /// </summary>
        public static bool InitializeDirectoryCheck()
        {
            var dir = UnityEngine.Application.persistentDataPath + "/" + BINARY_FOLDER;
            if (System.IO.Directory.Exists(dir) == false)
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            dir = UnityEngine.Application.persistentDataPath + "/" + SETTING_FOLDER;
            if (System.IO.Directory.Exists(dir) == false)
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return true;
        }
        public static string[] GetManagingFolderName()
        {
            return new string[] { GetBinaryFilePath(), GetSettingFilePath() };
        }
        // Update is called once per frame
        void Update()
        {
            // バイナリロード中はファイルの存在確認にリストを使用する.
            for(int i=loadingObject_.Count-1;i>=0;i--) {
                // The loop runs backwards because finished workers are removed with RemoveAt
                // inside it.
                var obj = loadingObject_[i];
                var step = obj.GetComponent<ThreadFileLoader>().GetStep();
                if (step == ThreadFileLoader.LOAD_Step.LOADOK || step == ThreadFileLoader.LOAD_Step.FAIL ) {
                    ThreadFileLoader loader = obj.GetComponent<ThreadFileLoader>();
                    if (loader.GetRequestedCount() > 1) {
                        // A count above 1 means later StartLoad calls were merged into this
                        // worker.
                        IWLog.Warning("Load Count " + loader.GetRequestedCount(), (ulong)IWLog.Access.DEVELOP);
                    }
                    // The result is fetched once, and the same array instance goes to every merged
                    // requester.
                    var result = loader.GetResultAndClear();
                    if (result == null) {
                        // Callbacks on this path therefore get an empty array, never null, so
                        // Reason is what tells a failed load apart.
                        result = new byte[0]; // 読み込みに失敗した場合だけここを通る
                    }
                    for(int j=0;j<loader.GetRequestedCount();j++) {
                        // Remove both tests and clears the mark. An ID cancelled through
                        // Cancel(ulong) already received its CANCEL callback, so it is skipped
                        // here and dropped from the set.
                        if (!cancelledSeqIds_.Remove(loader.GetSequenceId(j)) && loader.GetDelegate(j) != null) {
                            loader.GetDelegate(j).Invoke(loader.GetFileName(), loader.GetFullPath(), result, loader.GetReason(), loader.GetSequenceId(j), loader.GetContext(j));
                        }
                    }
                    // The worker is stopped and destroyed only after every callback has read its
                    // file name, path, reason and context.
                    loader.StopTask();
                    Destroy(obj);
                    loadingObject_.RemoveAt(i);
                }
            }
            for(int i=savingList_.Count-1;i>=0;i--) {
                var obj = savingList_[i];
                var step = obj.GetComponent<ThreadFileLoader>().GetStep();
                // A save has a single requester, so only slot 0 is notified, with null data.
                if(step == ThreadFileLoader.LOAD_Step.SAVEOK||step==ThreadFileLoader.LOAD_Step.FAIL) {
                    ThreadFileLoader loader = obj.GetComponent<ThreadFileLoader>();
                    if (loader.GetDelegate(0) != null) {
                        loader.GetDelegate(0).Invoke(loader.GetFileName(), loader.GetFullPath(), null, loader.GetReason(), loader.GetSequenceId(0), loader.GetContext(0));
                    }
                    loader.StopTask();
                    Destroy(obj);
                    savingList_.RemoveAt(i);
                }
            }


            if (developSwitch_)
            {
                // The dump is rebuilt from scratch each frame. If no worker is listed, the prefix
                // is left unchanged, which the check below turns into "None".
                dumpString = "FileLoading : ";
                for (int i = loadingObject_.Count - 1; i >= 0; i--)
                {
                    var obj = loadingObject_[i];
                    if (obj == null)
                    {
                        continue;
                    }
                    ThreadFileLoader loader = obj.GetComponent<ThreadFileLoader>();
                    dumpString += loader.FileName + " : " + loader.Remain.ToString() + " / " + loader.FileLength.ToString() + " ";
                }
                if(dumpString=="FileLoading : ")
                {
                    dumpString += "None ";
                }
            }
        }
        private void OnDestroy()
        {
            // Each loading worker's task is stopped before its GameObject is destroyed. No
            // callbacks fire from here.
            for (int i = loadingObject_.Count - 1; i >= 0; i--)
            {
                loadingObject_[i].GetComponent<ThreadFileLoader>().StopTask();
                Destroy(loadingObject_[i]);
            }
            for (int i = mLoadedObject.Count - 1; i >= 0; i--)
            {
                mLoadedObject[i].GetComponent<ThreadFileLoader>().StopTask();
                Destroy(mLoadedObject[i]);
            }
            mLoadedObject.Clear();
            loadingObject_.Clear();
        }
        /// <summary>
        /// コルーチンで使用して待って結果を返す.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public async Task<byte[]> CallLoadTask(string fileName, string folderName, CallbackContext context = null, byte[] preReserved = null)
        {
            byte[] result = null;
            // Because this is set on every call, RegistedInstance returns whichever manager last
            // ran a Task wrapper.
            registedInstance_ = this; // なんかユニークスレッド呼び出しを挟むとコルーチンが動かないときがあったので
            // The result can be null if the worker failed to start or was cancelled, an empty
            // array if the load failed, or the array shared with merged requesters.
            await AsyncLoadCoroutine(fileName, folderName, context, preReserved, ret => { result = ret; });
            return result;
        }
        /// <summary>
        /// ファイルロードコルーチン.
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="resultAction">読み込んだバイナリファイルを返します</param>
        /// <returns>処理中誤り</returns>
        private IEnumerator AsyncLoadCoroutine(string fileName, string folderName,CallbackContext context, byte[] preReserved, Action<byte[]> resultAction)
        {
            // The callback sets this flag to true, and the loop below yields one frame at a time
            // until then. If StartLoad answers synchronously (path being saved, or failed start),
            // the iterator ends without yielding.
            var waiting = false;
            StartLoad(fileName, folderName, delegate(string fname, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext cnt)
            {
                resultAction(result);
                waiting = true;
                return;
            },context, preReserved);
            while (!waiting) {
                yield return null;
            }
        }
        /// <summary>
        /// バイナリ保存要求を発行（待ち受け）
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="saveBytes">保存対象バイナリ</param>
        /// <returns>void Task</returns>
        public async Task<ThreadFileLoader.Reason> CallSaveTask(string fileName, string folderName, byte[] saveBytes, CallbackContext context = null)
        {
            ThreadFileLoader.Reason ret = ThreadFileLoader.Reason.NONE;
            registedInstance_ = this;
            // ret keeps NONE unless the save callback runs and supplies its Reason.
            await AsyncSaveCoroutine(fileName, folderName, saveBytes, context, result => { ret = result; });
            return ret;
        }
        /// <summary>
        /// バイナリ保存の要求発行（待ち受け）複数指定
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="saveBytes">保存バイナリ対象</param>
        /// <param name="context">コンテキスト</param>
        /// <param name="resultAction">保存結果を返します</param>
        /// <returns>処理中誤り</returns>
        private IEnumerator AsyncSaveCoroutine(string fileName, string folderName, byte[] saveBytes,CallbackContext context, Action<ThreadFileLoader.Reason> resultAction)
        {
            var waiting = false;
            StartSave(fileName, folderName, saveBytes, delegate (string fname, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext cnt)
            {
                // Only the Reason is forwarded, because the byte argument of a save callback is
                // null.
                resultAction(reason);
                waiting = true;
                return;
            },context);

            while (!waiting) {
                yield return null;
            }

        }
        /// <summary>
        /// バイナリロードのリクエスト発行.（非同期になります）
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="doneDelegate">ロード完了時に呼んでもらいたいデリゲートメソッド</param>
        public ulong StartLoad(string fileName, string folderName, ThreadFileLoader.DoneDelegate doneDelegate, CallbackContext context = null, byte[] preReserved = null)
        {
            // A separator is added only when neither '/' nor '\' ends the folder, so "Data" and
            // "Data/" give the same fullPath. Paths are compared as plain strings, so "Data\a" and
            // "Data/a" count as different files. A null folderName throws here.
            if (!folderName.EndsWith("/") && !folderName.EndsWith("\\")) {
                folderName += "/";
            }
            var fullPath = folderName + fileName;
            // A load already running on this path takes this request as an extra requester,
            // instead of starting a second worker. The caller still gets a fresh ID: two requests
            // in a row might return 5 and 6 for one worker.
            foreach(var obj in loadingObject_)
            {
                // 読み込み中フォルダ+ファイル名録チェック
                if (obj.GetComponent<ThreadFileLoader>().GetFullPath() == fullPath)
                {
                    IWLog.Warning("複数のリクエストを行いました " + fullPath, (ulong)IWLog.Access.DEFAULT);
                    var seq = sequenceId_;
                    obj.GetComponent<ThreadFileLoader>().IncRequestCount(seq, doneDelegate, context);
                    sequenceId_++;
                    return seq;
                }
            }

            foreach (var obj in savingList_)
            {
                // 書き込み中ファイルの録チェック
                if (obj.GetComponent<ThreadFileLoader>().GetFullPath() == fullPath)
                {
                    // A file being saved is answered synchronously with that worker's Binary and
                    // reason NONE, without reading the disk. 0 is passed and returned because no
                    // ID is consumed.
                    doneDelegate(fileName, fullPath, obj.GetComponent<ThreadFileLoader>().Binary, ThreadFileLoader.Reason.NONE, 0, context);
                    return 0;
                }
            }

            // The ID is read before the worker starts but is only consumed once the start
            // succeeds, so a failed start does not use up a number.
            ulong loadSequenceId = this.sequenceId_;
            GameObject gobj = new GameObject();
            gobj.name = "FileLoadWorker";
            gobj.AddComponent<ThreadFileLoader>();
            if (!gobj.GetComponent<ThreadFileLoader>().StartLoad(fileName, fullPath, loadSequenceId ,doneDelegate, context, preReserved))
            {
                GameObject.Destroy(gobj);
                // The delegate is called immediately with null data and UNKNOWN, and the temporary
                // object is discarded.
                doneDelegate(fileName, fullPath, null, ThreadFileLoader.Reason.UNKNOWN, 0, context);
                return 0;
            }
            sequenceId_++;
            // The worker is parented under the manager, so it shares the manager's hierarchy.
            gobj.transform.parent = this.transform;
            loadingObject_.Add(gobj);
            return loadSequenceId;
        }
        /// <summary>
        /// バイナリ保存の要求発行.
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="save">保存バイナリ</param>
        /// <param name="doneDelegate">保存完了後のデリゲートメソッド</param>
        public ulong StartSave(string fileName, string folderName, byte[] save, ThreadFileLoader.DoneDelegate doneDelegate = null, CallbackContext context = null)
        {
            // Paths are normalized the same way as in StartLoad, so both sides compare identical
            // strings.
            if (!folderName.EndsWith("/") && !folderName.EndsWith("\\")) {
                folderName += "/";
            }
            var fullPath = folderName + fileName;
            foreach(var obj in loadingObject_)
            {
                // 読み込み中フォルダ+ファイル名録チェック
                if (obj.GetComponent<ThreadFileLoader>().GetFullPath() == fullPath)
                {
                    // Saving over a path that is still loading is refused with USING instead of
                    // being queued.
                    doneDelegate(fileName, fullPath, null, ThreadFileLoader.Reason.USING, 0, context);
                    return 0;
                }
            }

            foreach (var obj in savingList_)
            {
                // 書き込み中ファイルの録チェック
                if (obj.GetComponent<ThreadFileLoader>().GetFullPath() == fullPath)
                {
                    // Only one save per path may run at a time; a second one is reported back as
                    // DOUBLE_REQUEST.
                    doneDelegate(fileName, fullPath, null, ThreadFileLoader.Reason.DOUBLE_REQUEST, 0, context);
                    return 0;
                    // return it as error.
                }
            }

            // As with loads, the ID is only consumed when the worker starts.
            ulong saveId = this.sequenceId_;
            GameObject gobj = new GameObject();
            gobj.name = "FileLoadWorker";
            gobj.AddComponent<ThreadFileLoader>();
            if (!gobj.GetComponent<ThreadFileLoader>().StartSave(fileName, fullPath, save, saveId, doneDelegate, context))
            {
                GameObject.Destroy(gobj);
                doneDelegate(fileName, fullPath, null, ThreadFileLoader.Reason.UNKNOWN, 0, context);
                return 0;
            }
            sequenceId_++;
            gobj.transform.parent = this.transform;
            savingList_.Add(gobj);
            return saveId;
        }
        /// <summary>
        /// セーブ中のファイルかどうかを確認する.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folderName">nullだとぶち壊します.</param>
        /// <returns></returns>
        public bool IsSaving(string fileName, string folderName)
        {
            // This normalizes the path the same way as StartSave, so "Data" and "Data/" both
            // match.
            if (!folderName.EndsWith("/") && !folderName.EndsWith("\\"))
            {
                folderName += "/";
            }
            var fullPath = folderName + fileName;
            foreach (var obj in savingList_)
            {
                // 書き込み中ファイルの録チェック
                if (obj.GetComponent<ThreadFileLoader>().GetFullPath() == fullPath)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// ロードまたはセーブに対してキャンセルリクエストを発行する.　ファイル名とフォルダ名で指定
        /// </summary>
        /// <param name="fileName">キャンセルリクエスト中のファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        public void Cancel(string fileName, string folderName)
        {
            // Unlike the Start methods, this adds no separator, so folderName must already end
            // with one for the path to match a worker.
            var fullPath = folderName + fileName;
            for (int i = loadingObject_.Count - 1; i >= 0; i--)
            {
                ThreadFileLoader loader = loadingObject_[i].GetComponent<ThreadFileLoader>();
                if (loader.GetFullPath() == fullPath)
                {
                    IWLog.Log("Load Cancel " + fullPath, (ulong)IWLog.Access.DEVELOP);
                    for (int j = 0; j < loader.GetRequestedCount(); j++)
                    {
                        if (!cancelledSeqIds_.Remove(loader.GetSequenceId(j)) && loader.GetDelegate(j) != null)
                        {
                            // Every merged requester not already cancelled is told CANCEL with
                            // null data before the worker is stopped.
                            loader.GetDelegate(j).Invoke(loader.GetFileName(), loader.GetFullPath(), null, ThreadFileLoader.Reason.CANCEL, loader.GetSequenceId(j), loader.GetContext(j)); // デリゲートもキャンセルしてやれ
                        }
                    }
                    // The worker is taken out of the list, so Update will not fire its callbacks a
                    // second time.
                    loader.StopTask();
                    loadingObject_.RemoveAt(i);
                }
            }

            for (int i = savingList_.Count - 1; i >= 0; i--)
            {
                ThreadFileLoader loader = savingList_[i].GetComponent<ThreadFileLoader>();
                if (loader.GetFullPath() == fullPath)
                {
                    IWLog.Log("Save Cancel " + fullPath, (ulong)IWLog.Access.DEVELOP);
                    if (loader.GetDelegate(0) != null) {
                        // A cancelled save reports CANCEL to its single requester before its task
                        // is stopped.
                        loader.GetDelegate(0).Invoke(loader.GetFileName(), loader.GetFullPath(), null, ThreadFileLoader.Reason.CANCEL, loader.GetSequenceId(0), loader.GetContext(0));
                    }
                    loader.StopTask();
                    savingList_.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// ロードまたはセーブに対してキャンセルリクエストを発行する.　シーケンスIDで指定
        /// </summary>
        /// <param name="seqId">指定したシーケンスID</param>
        public void Cancel(ulong seqId)
        {
            // Every requester slot of every loading worker is searched. Each worker is left at its
            // first match, since IDs are handed out once.
            for (int i = loadingObject_.Count - 1; i >= 0; i--)
            {
                ThreadFileLoader loader = loadingObject_[i].GetComponent<ThreadFileLoader>();
                for(int j = 0; j < loader.GetRequestedCount(); j++)
                {
                    if (loader.GetSequenceId(j) == seqId)
                    {
                        IWLog.Log("Load Cancel " + seqId, (ulong)IWLog.Access.DEVELOP);
                        if (loader.GetDelegate(j) != null)
                        {
                            loader.GetDelegate(j).Invoke(loader.GetFileName(), loader.GetFullPath(), null, ThreadFileLoader.Reason.CANCEL, loader.GetSequenceId(j), loader.GetContext(j)); // デリゲートもキャンセルしてやれ
                        }
                        // If several requesters remain, this one's callback has already run, so
                        // its ID is recorded and Update skips it when the load ends.
                        if (loader.GetRequestedCount() == 1)
                        {
                            // When the cancelled requester was the only one, the whole load is
                            // stopped and dropped from the list.
                            loader.StopTask();
                            loadingObject_.RemoveAt(i);
                            break;
                        }
                        else
                        {
                            cancelledSeqIds_.Add(seqId);
                            break;
                        }
                    }

                }


            }

            for (int i = savingList_.Count - 1; i >= 0; i--)
            {
                ThreadFileLoader loader = savingList_[i].GetComponent<ThreadFileLoader>();
                // Saves are matched on slot 0 only, because a save worker never holds merged
                // requesters.
                if (loader.GetSequenceId(0) == seqId)
                {
                    IWLog.Log("Save Cancel " + seqId, (ulong)IWLog.Access.DEVELOP);
                    if (loader.GetDelegate(0) != null)
                    {
                        loader.GetDelegate(0).Invoke(loader.GetFileName(), loader.GetFullPath(), null, ThreadFileLoader.Reason.CANCEL, loader.GetSequenceId(0), loader.GetContext(0)); // デリゲートもキャンセルしてやれ
                    }
                    loader.StopTask();
                    savingList_.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// ファイルを削除する.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folderName"></param>
        public void Delete(string fileName, string folderName)
        {
            var fullPath = folderName + fileName;
            // Pending work on the path is cancelled first, so its callbacks get CANCEL before the
            // file disappears. Both steps join folderName and fileName without adding a separator.
            Cancel(fileName, folderName);
            // ファイルを削除する
            if (File.Exists(fullPath))
            {
                IWLog.Log("Delete file " + fileName, (ulong)IWLog.Access.DEFAULT);

                File.Delete(fullPath);
            }
        }
        /// <summary>
        /// ファイル処理がロックされている場合を考慮して、バイナリを呼ぶまで返さない処理を使用します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <returns>バイナリ</returns>
        public byte[] BlockLoad(string fileName, string folderName)
        {
            // This never returns null: a missing file, a caught exception or an unread stream all
            // end as the empty array below.
            byte[] loadBinary = null;
            FileStream fs = null;
            string fullPath = folderName + fileName;
            if (File.Exists(fullPath))
            {
                try
                {
                    fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
                    if (fs != null)
                    {
                        loadBinary = new byte[fs.Length];
                        if (loadBinary != null)
                        {
                            // The whole file is read into one array sized from the stream length,
                            // which is cast to int for Read.
                            fs.Read(loadBinary, 0, (int)(fs.Length));
                        }
                        else
                        {
                            IWLog.Warning("File load error : " + fullPath, (ulong)IWLog.Access.DEFAULT);
                        }
                    }
                    else
                    {
                        IWLog.Warning("File load error : " + fullPath, (ulong)IWLog.Access.DEFAULT);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged under the FILE level and not rethrown, so the caller
                    // only sees an empty result.
                    IWLog.Warning("Exception in BlockLoad " + e.ToString(), (ulong)IWLog.Access.FILE);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                }
            }
            else
            {
                IWLog.Warning("File not found : " + fullPath, (ulong)IWLog.Access.DEFAULT);
            }
            if (loadBinary == null)
            {
                loadBinary = new byte[0];
            }
            return loadBinary;
        }

        /// <summary>
        /// バイナリファイルを、指定のフォルダに保存します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="array">保存データ</param>
        public void BlockSave(string fileName, string folderName, byte[] array)
        {
            // FileMode.Create truncates an existing file. Exceptions from opening or writing are
            // not caught here.
            FileStream fs = new FileStream(folderName + fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            if (fs != null)
            {
                fs.Write(array, 0, array.Length);
                fs.Close();
            }
        }
        /// <summary>
        /// ファイルロードの管理クラスを作成する.
        /// </summary>
        /// <returns>生成されたインスタンス</returns>
        public static GameObject CreateThreadFileLoaderManager()
        {
            GameObject gameObject = new GameObject() { name = "FileLoaderManager" };
            // The new manager is not stored in registedInstance_; only the Task wrappers set that
            // field.
            gameObject.AddComponent<ThreadFileLoaderManager>();
            return gameObject;
        }
        /// <summary>
        /// キャッシュファイル削除.
        /// </summary>
        public static void DeleteCacheFolder()
        {
            DeleteCacheFolder(GetBinaryFilePath());
            DeleteCacheFolder(GetSettingFilePath());
        }
        public static void DeleteCacheFolder(string delFolder)
        {
            // A missing folder is a no-op, so calling this twice does not throw.
            if (!Directory.Exists(delFolder))
            {
                return;
            }
            //ディレクトリ内に存在するファイル情報を取得します
            string[] sFile = Directory.GetFiles(delFolder);
            //foreach文を使ってファイル部分を処理します
            foreach (string temp in sFile)
            {
                //FileAttributes. Normal で通常の属性となります
                File.SetAttributes(temp, FileAttributes.Normal);
                System.IO.File.Delete(temp);
            }
            //ディレクトリ内に存在するフォルダ情報を取得します
            string[] sDir = Directory.GetDirectories(delFolder);
            //foreach文を使ってフォルダ部分を処理します
            foreach (string temp in sDir)
            {
                //再帰関数を使ってディレクトリの削除を実装します
                DeleteCacheFolder(temp);
            }
            // Directory.Delete without the recursive flag needs an empty folder, which the two
            // loops above provide.
            Directory.Delete(delFolder);

        }
        /// <summary>
        /// 外部とのインターフェースが必要なときは、Registedを使用してインスタンスを獲得する.
        /// （DontDestroyOnLoadをしていると、ヒエラルキー上にインスタンスが見つからなくなる）
        /// </summary>
        /// <returns>ファイルローダーマネージャ</returns>
        public static ThreadFileLoaderManager RegistedInstance() {
            // Null until CallLoadTask or CallSaveTask has run on some manager.
            return registedInstance_;
        }
        /// <summary>
        /// コルーチン実行
        /// </summary>
        /// <param name="coroutine">コルーチン対象のIEnumerator</param>
        /// <param name="callback">コルーチン通達アクション</param>
        public void CallCoroutine(IEnumerator coroutine, Action callback)
        {
            // The target runs as a nested coroutine on this manager, and the callback is invoked
            // in the frame the target finishes.
            StartCoroutine(WorkCoroutine(coroutine, callback));
        }
        /// <summary>
        /// 独自CallCoroutine　関数
        /// </summary>
        /// <param name="target">コルーチン対象のIEnumerator</param>
        /// <param name="callback">コルーチン通達アクション</param>
        /// <returns>処理中のエラー</returns>
        private IEnumerator WorkCoroutine(IEnumerator target, Action callback)
        {
            yield return target;
            callback();
        }
    }
}
