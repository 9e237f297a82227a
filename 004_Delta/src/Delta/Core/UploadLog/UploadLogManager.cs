/*
 * Uploads local log files to Firebase Storage under the player's character id. Upload checks the
 * macOS version, runs Initialize to resolve Firebase dependencies and set the storage reference,
 * and reads CharacterUuid from saved environment data. It then uploads the second-newest action
 * log and, on Windows and macOS, the Player-prev.log file. Each file goes to
 * log/<yyyyMMdd>/<characterId>_<name>. The uploads are started without being awaited, and their
 * outcome is only logged.
 */
using Delta.Core.Utility;
using Delta.SaveData;
using Firebase;
using Firebase.Storage;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;

namespace Delta.Core.UploadLog
{
    /// <summary>
    /// UploadLogManager
    /// </summary>
    public class UploadLogManager : Singleton<UploadLogManager>
    {
        /// <summary>
        /// FirebaseStorage(インスタンス)
        /// </summary>
        FirebaseStorage storage;

        /// <summary>
        /// FirebaseStorage reference(登録urlリファレンス)
        /// </summary>
        StorageReference storageRef;

        /// <summary>
        /// コンソールに貼り付けてあるリンクから取得できます
        /// firebase ・ The URL of your project's storage bucket (e.g. gs://project-1234567.appspot.com)　
        /// </summary>
        const string refURL = @"gs://your-project-id.appspot.com";

        /// <summary>
        /// macで使用可能な最小バージョン
        /// アップル証明書の関係で、FirebaseStorageを使用した際にクラッシュする。12以前のOSで起こる
        /// 仕様PostProccess_MacOS_11.mmを改造しているのが影響していると思われる。
        /// </summary>
        const int minOSXVersion = 12;

        /// <summary>
        /// Upload
        /// </summary>
        public async void Upload()
        {
            // Upload is async void, so callers cannot await it; this catch keeps failures from
            // escaping, including those that arrive through the awaited Initialize.
            try
            {
                if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                {
                    // Takes the major number before the first dot: "Mac OS X 11.6.0" gives 11,
                    // which is below 12, so nothing is uploaded. A string in any other shape
                    // throws from Substring or int.Parse and lands in the catch.
                    if (int.Parse(SystemInfo.operatingSystem.Substring("Mac OS X ".Length).Split('.')[0]) < minOSXVersion)
                    {
                        return;
                    }
                }

                //　firebaseの初期化がうまく行かなければ「return」して、下の処理は実行しない
                if (await Initialize() == false)
                {
                    return;
                }

                var characterId = SaveDataManager.GetString_Environment("CharacterUuid", "");
                // An empty id, which is also the default when the key is absent, stops before
                // anything is uploaded.
                if (characterId == "")
                {
                    return;
                }

                var actionLog = this.GetActionLog(characterId);
                if (actionLog != null)
                {
                    // Not awaited, so the action-log upload and the player-log upload can run at
                    // the same time.
                    this.UploadLog(actionLog);
                }

                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                {
                    var playerLog = this.GetPlayerLog(characterId);
                    if (playerLog != null)
                    {
                        this.UploadLog(playerLog);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Firebaseの初期化
        /// </summary>
        private Task<bool> Initialize()
        {
            // Runs on every Upload. storage and storageRef are assigned only when the status is
            // Available, so UploadLog depends on this having returned true. If the dependency
            // check itself fails, task.Result throws and the exception reaches Upload's catch
            // through the await.
            return FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                var ret = task.Result;
                if (ret == DependencyStatus.Available)
                {
                    //初期設定
                    storage = FirebaseStorage.DefaultInstance;　　//インスタンス化
                    storageRef = storage.GetReferenceFromUrl(refURL);　　//参照するURl指定

                    return true;
                }
                UnityEngine.Debug.LogError("Could not resolve all Firebase dependencies : " + ret.ToString());
                return false;
            });
        }

        /// <summary>
        /// アップロード実行
        /// </summary>
        private void UploadLog(LogFileInfo logFileInfo)
        {

            var path = "log/" + logFileInfo.fileDate + "/" + logFileInfo.uploadFileName;// 保存先のフォルダとファイル名を指定
            
            var uploadRef = this.storageRef.Child(path);
            var fileUrl = string.Format("{0}://{1}", Uri.UriSchemeFile, logFileInfo.localFilePath);
            //PutFileAsyncはファイルストリームで直接ファイルをアップロードします。
            uploadRef.PutFileAsync(fileUrl).ContinueWith(task =>
            {
                // A failed or cancelled upload is only written to the console.
                if (task.IsFaulted || task.IsCanceled)
                {
                    UnityEngine.Debug.Log(task.Exception.ToString());
                }
                else
                {
                    UnityEngine.Debug.Log("Firebase : Finished uploading...");
                }
            });
        }

        /// <summary>
        /// ActionLog情報を取得
        /// </summary>
        private LogFileInfo GetActionLog(string characterUuid)
        {
            try
            {
                var logDirectoryPath = SingletonMonoBehaviour< ActionLogger >.Instance.logPath_;
                if (logDirectoryPath == null)
                {
                    return null;
                }

                // Files are sorted newest first by creation time and the newest is skipped, so out
                // of three files the middle one is sent; with one file or none the result is null.
                var _latestLogFile = new DirectoryInfo(logDirectoryPath).EnumerateFiles()
                    .OrderByDescending(_file => _file.CreationTime).Skip(1).FirstOrDefault();
                if (_latestLogFile == null || !_latestLogFile.Exists)
                {
                    return null;
                }

                // アクションログファイルは本来の目的通りの日付では更新がないので、作成日時をベースに投げておく
                return new LogFileInfo
                {
                    localFilePath = Path.Combine(logDirectoryPath, _latestLogFile.Name),
                    fileDate = _latestLogFile.CreationTime.ToString("yyyyMMdd"),
                    uploadFileName = characterUuid + "_" + _latestLogFile.Name
                };
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Player log情報を取得
        /// </summary>
        private LogFileInfo GetPlayerLog(string characterUuid)
        {
            try
            {
                var logFilePath = "";
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    // On Windows, the player log is looked for in persistentDataPath.
                    logFilePath = Application.persistentDataPath;
                }
                else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                {
                    // On macOS the directory is ~/Library/Logs/<companyName>/<productName>, with
                    // both names read from the "Release" app parameters.
                    var companyName = Singleton<AppParamManager>.Instance.appParam.GetData(AppConfig.projectId.ToString(),"Release").companyName;
                    var productName = Singleton<AppParamManager>.Instance.ProductName("Release");
                    logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Library/Logs/" + companyName + "/" + productName;
                }

                // Unity公式では最新のURPの場合は、Player.logだが、Player-prev.logも出力するように修正をかけている
                logFilePath = Path.Combine(logFilePath, "Player-prev.log");
                
                // On any other platform the directory stays empty, so the path would be the bare
                // relative "Player-prev.log"; Upload calls this only on Windows and macOS.
                var playerLog = new FileInfo(logFilePath);
                if (playerLog == null || !playerLog.Exists)
                {
                    return null;
                }

                // The upload name includes the last-write time as yyyyMMdd_HHmmss_, so files
                // written at different seconds get different names.
                return new LogFileInfo
                {
                    localFilePath = logFilePath,
                    fileDate = playerLog.LastWriteTime.ToString("yyyyMMdd"),
                    uploadFileName = characterUuid + "_" + playerLog.LastWriteTime.ToString("yyyyMMdd_HHmmss_") + playerLog.Name
                };
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Carries one file's local path, date folder and remote file name from the Get methods to
        /// UploadLog.
        /// </summary>
        private class LogFileInfo
        {
            public string localFilePath;
            public string fileDate;
            public string uploadFileName;
        }
    }
}
