/*
 * Gathers the video files a world needs for upload, and later writes them back out for playback.
 * At edit time, SetVideoGimmickData walks the given root objects and collects URL lists and clips
 * from IW_VideoPlayer components and clips from IW_GimmickAction_VideoPlayerControl components.
 * Each local file it finds is copied into UploadAssets under the project data path with a .bytes
 * suffix, and missing clip paths are collected in errorMsg_. At run time, SearchWorldUploadData
 * finds the WorldUploadObject, writes each TextAsset in bufVideoList_ and anotherVideoList_ to the
 * persistent data folder, points the listed VideoPlayers at those files and destroys the object.
 * The two phases are linked through the serialized lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using System.IO;
using System;

/// <summary> ワールドアップロード時に必要なバッファを保持 </summary>
public class IW_WorldBuffer : MonoBehaviour
{
    #region DeployWorldFolder
    /// <summary>
    /// UnityアップローダーのTemp
    /// </summary>
    public const string UPLOAD_TEMP_FOLDER_NAME = "UploadAssets";   // Upload時のデータフォルダ
    /// <summary> UPLOAD用のデプロイパス </summary>
    public static string UnityFileUploadTempPath { get { return Application.dataPath + "/" + IW_WorldBuffer.UPLOAD_TEMP_FOLDER_NAME + "/"; } }

    /// <summary>
    /// Macbook, localファイルアクセス用 ディレクトリ
    /// </summary>
    public const string DEPLOY_DATA_FOLDER_NAME = "WorldAssets";    // deploy Gimmick pathディレクトリ
    /// <summary> 展開したUnityのWorldDataFolder </summary>
    public static string DeployWorldDataFilePath { get { return Application.persistentDataPath + "/" + IW_WorldBuffer.DEPLOY_DATA_FOLDER_NAME + "/"; } }
    /// <summary>
    /// Swaps the trailing slash for addName_ plus a slash, with no separator in between, so "abc"
    /// gives .../WorldAssetsabc/ and "/abc" gives .../WorldAssets/abc/; a null or empty name
    /// returns the base folder unchanged.
    /// </summary>
    public static string GetDeployWorldDataFilePath(string addName_)
    {
        string path_ = DeployWorldDataFilePath;
        path_ = path_.Substring(0, path_.Length - 1); // 最後の/を削除
        path_ += (string.IsNullOrEmpty(addName_) ? "/" : addName_ + "/");

        return path_;
    }

    /// <summary>
    /// 動画フォルダディレクトリ　（Iwが追加したディレクトリ)
    /// </summary>
    public const string BASE_MOVIE_FOLDER_NAME = "LoaclMovie";   // 動画再生を行うWebData格納フォルダ名
    /// <summary>
    /// ロードしない実行ファイル拡張子
    /// </summary>
    public const string INPORT_FILE_EXE = ".bytes";    // importしない拡張子
    #endregion

    /// <summary> プロジェクト上にあるテキストアセット </summary>
    [Serializable]
    public class TextBuffer
    {
        [SerializeField] public string path_;           // アセットパス
        [SerializeField] public TextAsset buff_;        // アセットファイル本体
    }

    /// <summary> プロジェクト上WEBパスのビデオ </summary>
    [Serializable]
    public class UrlLocalVideo
    {
        [SerializeField] public string fullpath_;          // アセットパス
        [SerializeField] public string deploypath_;        // アセットファイル名
    }

    /// <summary> プロジェクト上にあるビデオリスト - Text格納 </summary>
    [Serializable]
    public class AnotherVideoPlayer : TextBuffer
    {
        [SerializeField] public VideoPlayer videoPlayer_;      // ビデオプレイヤー
    }

#region Serialize
    [SerializeField]
    public List<TextBuffer> bufVideoList_ = new List<TextBuffer>();
    [SerializeField]
    public List<UrlLocalVideo> urlVideoList_ = new List<UrlLocalVideo>();
    [SerializeField]
    public List<AnotherVideoPlayer> anotherVideoList_ = new List<AnotherVideoPlayer>();
#endregion

    // Ref File of local build
    public delegate string LocalFileSystemScheme();
    /// <summary>
    /// Callers can replace this to supply the prefix that DeployWorldUploadData puts before each
    /// written file's path; the default adds nothing, so the player URL is the bare path.
    /// </summary>
    public static LocalFileSystemScheme localFileSystemScheme = () => { return ""; };

    /// <summary>
    /// Unity also calls Reset when the component is added or reset in the editor, so the lists and
    /// the error text start empty.
    /// </summary>
    public void Reset()
    {
        bufVideoList_ = new List<TextBuffer>();
        urlVideoList_ = new List<UrlLocalVideo>();
        anotherVideoList_ = new List<AnotherVideoPlayer>();
        errorMsg_ = "";
    }

    public static string GetLocalBufferPath(string basePath, string uuid, bool isExist = true)
    {
        if (string.IsNullOrEmpty(basePath)) { return ""; }
        string setPath = (GetDeployWorldDataFilePath(uuid));

        // Assets/[データ]の場合はAssets以下を使用
        int assetIndex_ = basePath.IndexOf("Assets/");
        string pathAdd = "";
        if (assetIndex_ < 0)
        {
            int httpIndex = basePath.IndexOf("http://");
            int httpsIndex = basePath.IndexOf("https://");
            if (0 <= httpIndex || 0 <= httpsIndex)
                return ""; // UploadAssetsディレクトリに格納されないものは除外
            pathAdd = "Assets/" + IW_WorldBuffer.UPLOAD_TEMP_FOLDER_NAME + "/" + Path.GetFileName(basePath);
        }
        else
        { 
            pathAdd = basePath.Substring(assetIndex_);
        }

        setPath += pathAdd;
        // When isExist is true, a missing file returns an empty string instead of a URL; when it
        // is false, the disk check is skipped.
        if(isExist)
        {
            if (!System.IO.File.Exists(setPath))
                return "";
        }

        return ("file://" + setPath);
    }

    /// <summary>
    /// VideoPlayerGimmickの取得
    /// </summary>
    public void SetVideoGimmickData(GameObject[] allObj)
    {
        List<IW_GimmickAction_VideoPlayerControl> playerList = new List<IW_GimmickAction_VideoPlayerControl>();
        foreach (GameObject scanGameObj in allObj)
        {
            // The recursive walk handles IW_VideoPlayer components. GetComponentsInChildren(true),
            // which includes inactive children, separately gathers control actions, and their
            // clips are copied once all roots have been scanned.
            GetWorldGimmickRecursive(scanGameObj);
            playerList.AddRange(scanGameObj.GetComponentsInChildren<IW_GimmickAction_VideoPlayerControl>(true));
        }
        SetVideoPlayerData(playerList);

        // errorMsg_ builds up across calls and is cleared only by Reset, so missing files from
        // earlier scans are reported again.
        if (!string.IsNullOrEmpty(errorMsg_))
        {
            Debug.LogError(">>. Upload Video Error ... !!\n" + errorMsg_);
        }
    }

    /// <summary>
    /// RawImageにあるVideoPlayerは現在対象外
    /// </summary>
    public void SetRawVideoPlayerData(GameObject[] allObj, ref Dictionary<VideoPlayer, int> allVideoPlayer)
    {
    }

    /// <summary>
    /// 再帰的にゲームオブジェクトを探し、VideoパスVideoClipを格納
    /// </summary>
    public void GetWorldGimmickRecursive(GameObject setObj)
    {
        if (setObj == null)
        {
            return;
        }

        IW_VideoPlayer vt;
        // TryGetComponent checks only this object itself; the loop below covers its children.
        if (setObj.TryGetComponent<IW_VideoPlayer>(out vt))
        {
            SetVideoPlayerData(vt.videoUrlArray, vt.videoClipArray);
        }

        // 子供を再帰チェック
        for (int cnt = 0; cnt < setObj.transform.childCount; cnt++)
        {
            GetWorldGimmickRecursive(setObj.transform.GetChild(cnt).gameObject);
        }
    }

    /// <summary>
    /// Video再生配置物にあるビデオファイルをSerialize配列に格納
    /// </summary>
    public void SetVideoPlayerData(List<IW_GimmickAction_VideoPlayerControl> controls)
    {
        // A null or empty list does nothing. Null controls and null clips are skipped, and the
        // rest go through the clip branch of the two-array overload with no URLs.
        if (controls == null || controls.Count < 1) return;
        List<VideoClip> clips = new List<VideoClip>();
        foreach (IW_GimmickAction_VideoPlayerControl control in controls)
        {
            if (control == null || control.PlayVideoClip == null) { continue; }
            clips.Add(control.PlayVideoClip);
        }
        SetVideoPlayerData(null, clips.ToArray());
    }

    /// <summary>
    /// ローカルパスのビデオとVideoClipをアップロード用フォルダに複製
    /// </summary>
    public void SetVideoPlayerData(string[] arrayURL, VideoClip[] arrayClip)
    {
        string uploadScanDirectory = IW_WorldBuffer.UnityFileUploadTempPath;
        List<VideoGimmickFileData> fileData = new List<VideoGimmickFileData>();
        string schema_file = "file://";

        if (arrayURL != null)
        {
            foreach (string scanPath in arrayURL)
            {
                // http:もしくは、httpsがない場合
                if (0 > scanPath.IndexOf("http://") && 0 > scanPath.IndexOf("https://"))
                {
                    if (scanPath.Length >= 1 && File.Exists(0 <= scanPath.IndexOf(schema_file) ? scanPath.Substring(schema_file.Length) : scanPath))
                    {
                        UrlLocalVideo scanSetClip = new UrlLocalVideo();
                        // The entry is added before its fields are filled; this works because the
                        // list holds a reference to the same object.
                        urlVideoList_.Add(scanSetClip);
                        scanSetClip.fullpath_ = scanPath;
                        scanSetClip.deploypath_ = Path.GetFileName(scanPath);

                        // "file://"が文字列内にあったら
                        if (0 <= scanPath.IndexOf(schema_file))
                        {
                            scanSetClip.fullpath_ = scanPath.Substring(schema_file.Length);
                        }

                        //  インポートパスのビデオクローンを作成
                        string cloneVideoPath = uploadScanDirectory + scanSetClip.deploypath_ + IW_WorldBuffer.INPORT_FILE_EXE;

                        // Copies go flat into UploadAssets under the bare file name plus .bytes,
                        // so /v/clip.mp4 becomes UploadAssets/clip.mp4.bytes. An existing copy is
                        // kept, so files with the same name from different folders share one copy.
                        if (!File.Exists(cloneVideoPath))
                            File.Copy(scanSetClip.fullpath_, cloneVideoPath);
                    }
                }
            }
        }

        if (arrayClip != null)
        {
            foreach (VideoClip scanPath in arrayClip)
            {
                // A null clip gives an empty path, which File.Exists rejects, so the clip is
                // logged as not found with an empty name.
                string getUrl = scanPath == null ? "" : scanPath.originalPath;
                bool exist = File.Exists(getUrl);
                if ((scanPath == null) || (!exist))
                {
                    if (!exist)
                        errorMsg_ += "[ Not Found File: " + getUrl + " ]\n";
                    continue;
                }

                // Keeps the path from the first "Assets" onward, so the copy mirrors the project
                // layout: Assets/Movies/a.mp4 becomes
                // <dataPath>/UploadAssets/Assets/Movies/a.mp4.bytes, and missing folders are
                // created first.
                string setPath = getUrl.Substring(getUrl.IndexOf("Assets"));
                string cloneVideoPath = uploadScanDirectory + setPath + IW_WorldBuffer.INPORT_FILE_EXE;
                string src = getUrl;
                string path = Path.GetDirectoryName(cloneVideoPath);
                Debug.Log("path: " + path);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if(!File.Exists(cloneVideoPath))
                {
                    Debug.Log("src: " + src);
                    Debug.Log("cp:  " + cloneVideoPath);
                    File.Copy(src, cloneVideoPath);
                }
            }
        }
    }

    /// <summary>
    ///   探し　-　復元
    /// </summary>
    public static void SearchWorldUploadData(string addName_)
    {
        // GameObject.Find matches by exact name among active objects; if none is found, nothing is
        // deployed.
        GameObject gameObj = GameObject.Find("WorldUploadObject");
        if (gameObj != null)
        {
            // The object is destroyed even when it has no IW_WorldBuffer, so later searches no
            // longer find it.
            IW_WorldBuffer uploadData = gameObj.GetComponent<IW_WorldBuffer>();
            if (uploadData != null)
                uploadData.DeployWorldUploadData(addName_);

            // デプロイ終了。
            Destroy(gameObj);
        }
    }

    /// <summary>
    /// Upload データの複写 - Startup定数上必須
    /// </summary>
    public void DeployWorldUploadData(string addName_)
    {
        string deployDir = IW_WorldBuffer.GetDeployWorldDataFilePath(addName_);
        if (!Directory.Exists(deployDir))
        {
            Directory.CreateDirectory(deployDir);
        }

        // A null list counts as empty.
        int num = (bufVideoList_ == null ? 0 : bufVideoList_.Count);
        for (int cnt = 0; cnt < num; cnt++)
        {
            TextBuffer hold = bufVideoList_[cnt];
            WriteMoveiFile(hold, deployDir);
        }

        num = (anotherVideoList_ == null ? 0 : anotherVideoList_.Count);
        for (int cnt = 0; cnt < num; cnt++)
        {
            AnotherVideoPlayer scanData = anotherVideoList_[cnt];
            // WriteMoveiFile returns an empty string when the entry or its TextAsset is null; the
            // player below then gets a URL made of the scheme prefix alone.
            string scaneAbsPath = WriteMoveiFile(scanData, deployDir);

            if (scanData.videoPlayer_ != null)
            {
                // ImportSetting URLImportの場合は、file://　を追加したURL
                string sput = (localFileSystemScheme() + scaneAbsPath);
                scanData.videoPlayer_.source = VideoSource.Url; // ビデオプレイヤー再生前に指定
                scanData.videoPlayer_.url = sput;
            }
        }
    }

    /// <summary>
    /// Writes the TextAsset's raw bytes to basepath plus path_, or the asset name when path_ is
    /// empty. A name without an extension gets .mp4 and a .bytes suffix is removed, so
    /// Movies/a.mp4.bytes is written as Movies/a.mp4 and Movies/a becomes Movies/a.mp4.
    /// </summary>
    private string WriteMoveiFile(TextBuffer data, string basepath)
    {
        string wpath = "";
        if (data != null && (data.buff_ != null))
        {
            string outPath = (data.path_.Length < 1 ? data.buff_.name : data.path_);
            string exs = Path.GetExtension(outPath);
            if (exs.Length < 1)
            {
                outPath += ".mp4";
                Debug.Log(">. ext no movie file ... [ " + outPath + " ]");
            }
            else if (exs == IW_WorldBuffer.INPORT_FILE_EXE)
            {
                outPath = outPath.Remove(outPath.Length - exs.Length); // INPORT_FILE_EXE - 拡張子削除
            }

            wpath = basepath + outPath;
            string packPath_ = Path.GetDirectoryName(wpath);
            if (!Directory.Exists(packPath_))
            {
                Directory.CreateDirectory(packPath_);
            }
            // File.Create replaces any existing file, so each deployment overwrites earlier
            // copies.
            FileStream fs = System.IO.File.Create(wpath, data.buff_.bytes.Length);
            if (fs != null) {
                fs.Write(data.buff_.bytes, 0, data.buff_.bytes.Length);
                fs.Close();
            }
        }
        return wpath;
    }

#region VideoGimmickManager
    private class VideoGimmickFileData
    {
        public string loadPath;
        public string assetSet;
        public TextBuffer assetTextbuffer;
        
        public VideoGimmickFileData(string search, string path, TextBuffer buff)
        {
            loadPath = search;
            assetSet = path;
            assetTextbuffer = buff;
        }
    }

    private class AnotherVideoFileData : VideoGimmickFileData
    {
        public VideoPlayer videoPlayer;
        public VideoClip videoClip;

        public AnotherVideoFileData
            (string search, string path, TextBuffer buff, VideoPlayer video) 
            : base(search, path, buff)
        {
            videoPlayer = video;
            videoClip = video.clip;
        }
    }
#endregion // VideoGimmickManager

    /// <summary>
    /// Newline-separated entries for clip paths that were not found; SetVideoPlayerData appends
    /// them and SetVideoGimmickData logs them.
    /// </summary>
    private string errorMsg_ = "";
}
