/*
 * Holds the settings of a video player gimmick. These are the source type, the play-on-awake, loop
 * and replay-same flags, the lists of URLs, clips and audio sources, and the meshes that show the
 * video with their background and texture property. It also keeps runtime state: the current play
 * index and the setup and operated flags. No playback happens in this class; it only stores state
 * behind properties. OnReset restores defaults and wires an on-interact trigger to a VideoPlayer
 * control action aimed back at this component, and AddVideoUrl and ClearVideoUrl act only in URL
 * mode.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Condition;
using IwSdk.Component.Gimmick.Area;
using System.Collections.Generic;
using UnityEngine.Video;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    public class IW_VideoPlayer : IW_GimmickBase
    {
        /// <summary>
        /// A single render target: the mesh that shows the video, a background transform and the
        /// material texture property name, which is empty by default.
        /// </summary>
        [System.Serializable]
        public class CVideoData
        {
            [SerializeField]
            public MeshRenderer videoMesh_;
            [SerializeField]
            public Transform videoBG_;
            [SerializeField]
            public string textureName_ = "";
        }

        /// <summary>
        /// 動画操作タイプ
        /// </summary>
        public enum ControlType
        {
            Play,
            Stop,
            Pause,
            Prev,
            Next,
            None,
            // The same values under the names the app uses.
            PLAY = Play, STOP = Stop, PAUSE = Pause, PREV = Prev, NEXT = Next, MAX = None,
        }

        /// <summary>動画再生タイプ</summary>
        public enum VideoType
        {
            /// <summary>インスペクタで設定した動画を再生する</summary>
            VideoClip,
            /// <summary>URL指定の動画を再生する</summary>
            URL,
            /// <summary>インスペクタで設定した動画は１回目だけ再生する</summary>
            Separately,
            // The same values under the names the app uses.
            Url = URL, VideoContentAssetBundle = Separately,
        }

        /// <summary>
        /// These settings are saved with the object but hidden from the default inspector, and they
        /// are reached through the properties below.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private VideoType videoType_;
        [SerializeField]
        [HideInInspector]
        private bool isPlayOnAwake_;
        [SerializeField]
        [HideInInspector]
        private bool isLoop_;
        [SerializeField]
        [HideInInspector]
        private bool isPlaySame_;
        [SerializeField]
        [HideInInspector]
        private List<string> videoUrlList_ = new List<string>();
        [SerializeField]
        [HideInInspector]
        private List<UnityEngine.Video.VideoClip> videoClipList_ = new List<UnityEngine.Video.VideoClip>();
        [SerializeField]
        [HideInInspector]
        private List<AudioSource> audioSourceList_ = new List<AudioSource>();

        [SerializeField]
        public List<CVideoData> _renderMeshList = new List<CVideoData>();

        [SerializeField]
        public Transform videoPlayerBG_;
        [SerializeField]
        public bool isSizeRatioSet_;

        /// <summary>
        /// -1 is the starting value and the one that OnReset and ClearVideoUrl restore;
        /// CurrentPlayIndex, GetCurrentPlayIndex and SetCurrentPlayIndex all read or write this
        /// field without a range check.
        /// </summary>
        private int currentPlayIndex_ = -1;

        private bool isSetupPlayer_;            // VideoPlayerの前設定処理済みフラグ（動画再生前にやる必要な処理が済んでいるか)
        /// <summary>
        /// Like isSetupPlayer_, this field has no SerializeField, so both start false on each load
        /// and change only through their properties.
        /// </summary>
        private bool isOperated_;

        public bool IsSetupPlayer
        {
            get
            {
                return isSetupPlayer_;
            }
            set
            {
                isSetupPlayer_ = value;
            }
        }

        public bool IsOperated
        {
            get
            {
                return isOperated_;
            }
            set
            {
                isOperated_ = value;
            }
        }

        //動画再生情報
        public int CurrentPlayIndex
        {
            get
            {
                return currentPlayIndex_;
            }
            set
            {
                currentPlayIndex_ = value;
            }
        }

        //動画再生タイプ
        public VideoType videoType
        {
            get
            {
                return videoType_;
            }
            set
            {
                videoType_ = value;
            }
        }

        //表示時に再生する
        public bool isPlayOnAwake { get { return isPlayOnAwake_; } }
        //ループ
        public bool isLoop { get { return isLoop_; } }
        //URLが変わらない時に再生し直すか
        public bool isPlaySame { get { return isPlaySame_; } }
        //動画クリップリスト
        public UnityEngine.Video.VideoClip[] videoClipArray { get { return videoClipList_.ToArray(); } }
        //動画ＵＲＬリスト
        public string[] videoUrlArray { get { return videoUrlList_.ToArray(); } set { videoUrlList_.Clear(); videoUrlList_.AddRange(value); } }
        //オーディオソースリスト
        public AudioSource[] audioSourceArray { get { return audioSourceList_.ToArray(); } }

        //動画ＵＲＬリスト
        public List<string> videURLs { get { return videoUrlList_; } }

        /// <summary>
        /// Clears only the clip list; the URLs, audio sources and current index stay as they are.
        /// </summary>
        public void ResetVideList()
        {
            videoClipList_.Clear();
        }
        /// <summary>
        /// Unlike ClearVideoUrl, this clears URLs in any video type and leaves the current index
        /// unchanged.
        /// </summary>
        public void ResetURLList()
        {
            videoUrlList_.Clear();
        }

        /// <summary>
        /// Each list is replaced with a new empty one rather than cleared in place. The defaults
        /// are VideoClip mode, no play on awake, looping on and replay-same off. isSizeRatioSet_
        /// and the setup and operated flags are left unchanged.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();

            _renderMeshList = new List<CVideoData>();

            videoType_ = VideoType.VideoClip;
            isPlayOnAwake_ = false;
            isLoop_ = true;
            isPlaySame_ = false;

            videoUrlList_ = new List<string>();

            videoClipList_ = new List<UnityEngine.Video.VideoClip>();

            audioSourceList_ = new List<AudioSource>();

            currentPlayIndex_ = -1;

            videoPlayerBG_ = null;

            // Builds an on-interact trigger with a VideoPlayer action cluster. If that cluster
            // carries an IW_GimmickAction_VideoPlayerControl, the control is aimed at this player
            // with ControlType None and this object as receiver. A null anywhere along the chain
            // stops the wiring.
            GameObject triggerObject = MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
            if (triggerObject != null)
            {
                IW_GimmickTriggerCluster triggerCluster = triggerObject.GetComponent<IW_GimmickTriggerCluster>();
                if (triggerCluster != null)
                {
                    IW_GimmickActionCluster action = triggerCluster.MakeActionCluster(IW_GimmickActionType.VideoPlayer, true);
                    if (action != null)
                    {
                        IW_GimmickAction_VideoPlayerControl videoPlayerAction = action.GetComponent<IW_GimmickAction_VideoPlayerControl>();
                        if (videoPlayerAction != null)
                        {
                            videoPlayerAction.ControlVideoPlayer = this;
                            videoPlayerAction.ControlType = ControlType.None;
                            videoPlayerAction.AddReceiver(gameObject);
                        }
                    }
                }
            }
        }

        void Awake()
        {
        }

        //動画再生情報
        public int GetCurrentPlayIndex()
        {
            return currentPlayIndex_;
        }
        //動画再生情報
        public void SetCurrentPlayIndex(int index)
        {
            currentPlayIndex_ = index;
        }

        /// <summary>
        /// URL指定の場合にクリップを追加する
        /// </summary>
        public void AddVideoUrl(string url)
        {
            // Outside URL mode the call is ignored, so adding a URL while the type is VideoClip or
            // Separately has no effect; duplicates and empty strings are accepted.
            if (videoType_ != VideoType.URL)
            {
                return;
            }
            videoUrlList_.Add(url);
        }

        /// <summary>
        /// URL指定の場合にクリップをクリアする
        /// </summary>
        public void ClearVideoUrl()
        {
            if (videoType_ != VideoType.URL)
            {
                return;
            }
            // The play index goes back to -1 along with emptying the list, so an old index does
            // not outlive the URLs it referred to.
            videoUrlList_.Clear();
            SetCurrentPlayIndex(-1);
        }
    }
}
