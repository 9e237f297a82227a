/*
 * Shape of the /gimmick_content/list reply. __dat groups gimmicks by content kind, each group
 * being a list of GimmickContentListInfo entries named by gimmick, and each entry holds one
 * content list per kind with that kind's settings. GimmickContentListContainer looks up PDF
 * entries in a cached instance of this and overwrites their fields in place, so these objects stay
 * shared and mutable after parsing.
 */
using System;
using System.Collections.Generic;

namespace Delta.Network.Container
{
    [Serializable]
    public class GimmickContentListResponse : BaseResponse
    {
        public GimmickContentListData __dat;
    }

    [Serializable]
    public class GimmickContentListData
    {
        /// <summary>
        /// Each list is read from the JSON key of the same name. JsonUtility supports List&lt;T&gt;
        /// of serializable classes, but the field names must match the keys exactly.
        /// </summary>
        public List<GimmickContentListInfo> gimmickPdf;
        public List<GimmickContentListInfo> gimmickMovieOnDemand;
        public List<GimmickContentListInfo> gimmickMovieLive;
        public List<GimmickContentListInfo> gimmickWebview;
        public List<GimmickContentListInfo> gimmickBrowser;
        public List<GimmickContentListInfo> gimmickImage;
        public List<GimmickContentListInfo> gimmickShareCamera;
        /// <summary>
        /// Voice chat areas are flat entries with a name and an id, not GimmickContentListInfo
        /// groups.
        /// </summary>
        public List<GimmickVoiceChatAreaInfo> gimmickVoiceChatArea;
    }

    [Serializable]
    public class GimmickContentListInfo
    {
        public string gimmickName;
        /// <summary>
        /// For entries under gimmickPdf, GimmickContentListContainer searches this list by path.
        /// </summary>
        public List<GimmickPdfContentInfo> gimmickPdfContentList;
        public List<GimmickMovieOnDemandContentInfo> gimmickMovieOnDemandContentList;
        public List<GimmickMovieOnDemandContentInfo> gimmickMovieLiveContentList;
        public List<GimmickWebviewContentInfo> gimmickWebviewContentList;
        public List<GimmickBrowserContentInfo> gimmickBrowserContentList;
        public List<GimmickImageContentInfo> gimmickImageContentList;
        public List<GimmickShareCameraContentInfo> gimmickShareCameraContentList;
    }

    [Serializable]
    public class GimmickPdfContentInfo
    {
        /// <summary>
        /// OverrideTargetPdfContentInfo copies all eleven fields one by one, so a field added here
        /// must also be added there, or overrides will skip it.
        /// </summary>
        public int contentNumber;
        public int thumbnailNumber;
        public string fileName;
        /// <summary>
        /// path is relative: the download URL is the resource URL, then
        /// gimmick_content/download/pdf/, then this value.
        /// </summary>
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
        public bool isPdfDownload;
        public bool isPdfSync;
        public bool isPdfSyncAvailableToAllUsers;
        public int pageNumber;
        public float pageScale;
    }

    [Serializable]
    public class GimmickMovieOnDemandContentInfo
    {
        public int contentNumber;
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
        public bool isMovieSync;
        public bool isMovieLoop;
        public bool isMovieAutoPlay;
        public int playMovieAreaType;
        public float playMovieRange;
        public float rectangleWidthPlayMovieRange;
        public float rectangleDepthPlayMovieRange;
    }

    [Serializable]
    public class GimmickMovieLiveContentInfo
    {
        public int contentNumber;
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
        public float playMovieRange;
    }

    [Serializable]
    public class GimmickWebviewContentInfo
    {
        public int contentNumber;
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
    }

    [Serializable]
    public class GimmickBrowserContentInfo
    {
        public int contentNumber;
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
    }

    [Serializable]
    public class GimmickImageContentInfo
    {
        public int contentNumber;
        public string fileName;
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
        public bool isImageFullScreen;
    }

    [Serializable]
    public class GimmickShareCameraContentInfo
    {
        public int contentNumber;
        public string path;
        public string thumbnailFileName;
        public string thumbnailPath;
        public float playShareCameraRange;
        public bool isShareCameraAvailableToAllUsers;
        public int shareCameraBitrate;
    }

    [Serializable]
    public class GimmickVoiceChatAreaInfo
    {
        public string gimmickName;
        public int gimmickId;
        /// <summary>
        /// isEnable is declared as an int, so it holds a number rather than a JSON true or false.
        /// </summary>
        public int isEnable;
    }
}
