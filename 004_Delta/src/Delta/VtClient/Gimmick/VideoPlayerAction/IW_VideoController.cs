/*
 * Drives one video gadget. It reads playback settings from the IW_VideoPlayer on the same object,
 * builds an IW_VideoPlayerController for it in Init, and listens to that controller's prepare,
 * loop-end and error callbacks. Loading is asynchronous: LoadUrl and LoadVideoClip set isLoading_
 * and record whether playback should start once the video is ready, and OnCompletePrepare clears
 * the flag and calls Play if it should. Play, Pause and Stop issued during loading only change
 * that start request. For play-on-awake players, Start hooks the room-join events; on join,
 * playback either waits in a coroutine until world gimmick setup and loading are done and then
 * asks IW_BridgeGimmick to start, or loads the first list entry at once. Next and Prev step
 * through the URL or clip list and wrap around at either end.
 */
namespace Delta.VtClient.Gimmick.VideoPlayerAction
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Video;
    using IwSdk.Component.Gimmick.Gadget;
    using IwSdk.Component;

    public class IW_VideoController : MonoBehaviour
    {
        // 機能を外部から利用させるためのComponent
        private IwSdk.Component.Gimmick.Gadget.IW_VideoPlayer iwVideoPlayer_ = null;
        // 一時停止状態
        private bool videoPause_ = false;
        // 保護されていないVideoをPlayしているパス
        private string playAnyVideoPath = null;
        // 自動再生のフラグ管理
        private Coroutine waitAwakePlay_ = null;
        // 再生機能のControllerクラス
        private IwSdk.Component.IW_VideoControllerBase controller_ = null;
        // ロード中
        private bool isLoading_ = false;
        // 準備完了時に再生を開始するか
        private bool isCompletePrepareStart_ = false;


        /// <summary>現在Playから再生されている状態かを判定</summary>
        public bool IsAnyUrlPlay
        {
            // Play(string url) assigns the path after calling LoadUrl. Stop, Next, Prev and the
            // other Play overloads reset it to an empty string, so this reports true only after a
            // direct URL play.
            get { return !string.IsNullOrEmpty(this.playAnyVideoPath); }
        }


        /// <summary>現在Playから再生されているURLパス</summary>
        public string PlayAnyVideoPath
        {
            get { return this.playAnyVideoPath; }
        }


        /// <summary>Controllerのコールバック登録:Draw台車の動画再生同期用</summary>
        public void SetCallback(IwSdk.Component.IW_VideoControllerBase.playMomentDelegate_ callback)
        {
            // Before Init has built the controller, the callback is silently dropped, so callers
            // need to register after Awake.
            if (controller_ == null) return;
            controller_.PlayMoment = callback;
        }


        /// <summary>再生の一時停止判定用</summary>
        public bool IsPause
        {
            get
            {
                return this.videoPause_;
            }
        }


        public void SetCurrentPlayIndex(int idx)
        {
            if (this.iwVideoPlayer_ == null) return;
            this.iwVideoPlayer_.SetCurrentPlayIndex(idx);
        }


        /// <summary>再生開始時間を設定</summary>
        public void SetStartPlayPos(double startTime)
        {
            if (controller_ == null) return;
            // The controller's Play subtracts this value from IWTime.CurrentTime and seeks forward
            // by the difference, so a later joiner starts at the same point as everyone else.
            controller_.StartPlayTime = startTime;
        }


        /// <summary>動画再生の確認</summary>
        /// <returns>true:判定に使う動画が再生中</returns>
        public bool IsPlayCheck()
        {
            // Gives the same answer as IsPlaying; the coroutine uses it to avoid restarting a
            // video that is already running.
            if (controller_ != null && controller_.IsPlaying())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the player's source list into plain URLs. Clip lists are turned into file paths
        /// under the deployed world data folder, and the type is switched to Url. In an existing
        /// URL list, local entries are redirected to that folder. Either branch sets IsSetupPlayer.
        /// </summary>
        public void SetVideoClip()
        {
            var videoPlayer = GetComponent<IW_VideoPlayer>();
            if (videoPlayer != null)
            {
                if (videoPlayer.videoType == IW_VideoPlayer.VideoType.VideoClip)
                {
                    // The deployed world data folder is looked up by the CharacterUUID held on the
                    // IW_Bridge singleton.
                    var strPath = IW_WorldBuffer.GetDeployWorldDataFilePath(Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID);
                    // Existing URLs come first, so each clip's index becomes its position after
                    // them in the new list.
                    List<string> tmp = new List<string>(videoPlayer.videoUrlArray);
                    foreach (var path in videoPlayer.videoClipArray)
                    {
                        var n = path.originalPath.IndexOf("Assets/");

                        // Keeps everything from "Assets/" onward. For example, an originalPath of
                        // "X/Assets/Movie/a.mp4" with a deploy path of "D/" gives
                        // "D/Assets/Movie/a.mp4".
                        var str = path.originalPath.Substring(n);
                        tmp.Add(strPath + str);
                    }
                    videoPlayer.videoUrlArray = tmp.ToArray();
                    videoPlayer.videoType = IW_VideoPlayer.VideoType.Url;
                    videoPlayer.IsSetupPlayer = true;
                }
                else if (videoPlayer.videoType == IW_VideoPlayer.VideoType.Url)
                {
                    var strPath = IW_WorldBuffer.GetDeployWorldDataFilePath(Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID);
                    string[] vidPath = videoPlayer.videoUrlArray;
                    int i = 0;
                    foreach (string path in vidPath)
                    {
                        if (0 > path.IndexOf("http://") && 0 > path.IndexOf("https://"))
                        {
                            vidPath[i] = "file://" + strPath + "Assets/UploadAssets/" + System.IO.Path.GetFileName(path);
                            // The index advances on both branches so that it always matches the
                            // position of the current entry.
                            i++;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    videoPlayer.videoUrlArray = vidPath;
                    videoPlayer.IsSetupPlayer = true;
                }
            }
        }

        /// <summary>
        /// Only acts when the player is of the VideoContentAssetBundle type. It replaces the URL
        /// list with the given paths, in order, and switches the player to Url playback.
        /// </summary>
        public void SetVideoClipExtra(List<string> makedPath)
        {
            var videoPlayer = GetComponent<IW_VideoPlayer>();
            if (videoPlayer != null)
            {
                if (videoPlayer.videoType == IW_VideoPlayer.VideoType.VideoContentAssetBundle)
                {
                    List<string> tmp = new List<string>();
                    foreach (var path in makedPath)
                    {
                        tmp.Add(path);
                    }
                    videoPlayer.videoUrlArray = tmp.ToArray();
                    videoPlayer.videoType = IW_VideoPlayer.VideoType.Url;
                    videoPlayer.IsSetupPlayer = true;
                }
            }
        }


        /// <summary>
        /// Ends the one-shot wait for room join. It is called after the join succeeds or fails and
        /// again from OnDestroy; removing a handler that is not subscribed has no effect, so
        /// repeated calls are harmless.
        /// </summary>
        public void StopPlayAwake()
        {
            // Removes only this controller's handlers; other handlers on the events stay subscribed.
            IWClient.OnJoinRoom -= PlayAwakeVideo;
            IWClient.OnJoinRoomFailed -= JoinFailDelegate;

            if (waitAwakePlay_ != null)
            {
                waitAwakePlay_ = null;
            }
        }


        /// <summary>
        /// Disabling the component when no IW_VideoPlayer is present also means Unity never calls
        /// Start on it.
        /// </summary>
        private void Awake()
        {
            this.waitAwakePlay_ = null;
            var videoPlayer = GetComponent<IW_VideoPlayer>();
            if (videoPlayer == null) { this.enabled = false; return; }
            Init(videoPlayer);
        }


        private void Start()
        {
            // Covers the case where Awake did not store a player, and builds the controller from
            // whatever component is found now.
            if (this.iwVideoPlayer_ == null)
            {
                var videoPlayer = GetComponent<IW_VideoPlayer>();
                Init(videoPlayer);
            }
            // Only play-on-awake players wait for the room join; all other players stay idle until
            // one of the public Play or Load methods is called.
            if (this.iwVideoPlayer_ != null && this.iwVideoPlayer_.isPlayOnAwake)
            {
                //アバター読み込み完了するタイミングに処理する
                IWClient.OnJoinRoom += PlayAwakeVideo;
                IWClient.OnJoinRoomFailed += JoinFailDelegate;
            }
        }


        private void OnDestroy()
        {
            StopPlayAwake();
        }


        /// <summary>
        /// 初期化
        /// </summary>
        private void Init(IW_VideoPlayer iwVideoPlayer)
        {
            this.iwVideoPlayer_ = iwVideoPlayer;

            // Each call creates a fresh controller and subscribes this component's handlers to it;
            // the old controller, if any, is simply replaced.
            var ctrl = new IW_VideoPlayerController();
            ctrl.Init(iwVideoPlayer);
            ctrl.onCompletePrepareCallback_ += this.OnCompletePrepare;
            ctrl.onLoopPointReachedCallback_ += this.OnLoopPointReached;
            ctrl.onErrorCallback_ += this.OnError;
            this.controller_ = ctrl;
        }

        private void PlayAwakeVideo()
        {
            // Unsubscribing first makes the join handler fire only once, even if the room is
            // joined again later.
            StopPlayAwake();

            // While in a room, playback goes through the bridge after world setup so that clients
            // stay in step. Outside a room, the first entry is loaded directly.
            if (IWClient.Instance.inRoom && this.iwVideoPlayer_ != null)
            {
                this.waitAwakePlay_ = StartCoroutine("StartSyncVidePlay");
            }
            else
            {
                StartVideoPlay();
            }
        }

        private void JoinFailDelegate(iw.ResultCode code)
        {
            // A failed join only cancels the wait, so play-on-awake never starts.
            StopPlayAwake();
        }

        /// <summary>
        /// Acts only while the current index is negative, meaning nothing from the list has been
        /// played yet. It loads entry 0 with auto-start and then marks index 0 as current. An empty
        /// or null list does nothing.
        /// </summary>
        private void StartVideoPlay()
        {
            // playIndexが -1の状態で起動（未再生状態）
            if (iwVideoPlayer_.CurrentPlayIndex < 0)
            {
                switch (iwVideoPlayer_.videoType)
                {
                    case IW_VideoPlayer.VideoType.VideoClip:
                        {
                            VideoClip[] clips = iwVideoPlayer_.videoClipArray;
                            if (clips == null || clips.Length == 0) { break; }

                            if (iwVideoPlayer_.isPlayOnAwake)
                            {
                                // On WebGL the controller rejects clips through its error path,
                                // which ends up in OnError and Stop here.
                                this.LoadVideoClip(clips[0], iwVideoPlayer_.isPlayOnAwake);
                                iwVideoPlayer_.SetCurrentPlayIndex(0);
                            }
                        }
                        break;

                    case IW_VideoPlayer.VideoType.Url:
                        {
                            string[] urls = iwVideoPlayer_.videoUrlArray;
                            if (urls == null || urls.Length == 0) { break; }

                            if (iwVideoPlayer_.isPlayOnAwake)
                            {
                                this.LoadUrl(urls[0], iwVideoPlayer_.isPlayOnAwake);
                                iwVideoPlayer_.SetCurrentPlayIndex(0);
                            }
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// Started by name from PlayAwakeVideo; waitAwakePlay_ holds its handle until the coroutine
        /// finishes.
        /// </summary>
        private IEnumerator StartSyncVidePlay()
        {
            //すぐに動画再生完了してしまうので、1フレーム回してからチェック
            yield return new WaitForEndOfFrame();

            //VideoURLに初回読込みが終わっている・ワールド事前処理が終わったら再生。それまではwait
            while (false == IWTime.IsWorldGimmickInitTime || this.isLoading_) { yield return new WaitForEndOfFrame(); }

            // The bridge is asked to start index 0 only if nothing is playing yet and the bridge
            // instance exists.
            if (this.IsPlayCheck() == false && null != IW_BridgeGimmick.instance)
            {
                IW_BridgeGimmick.instance.StartPlayVideo(this.iwVideoPlayer_, 0);
            }

            this.waitAwakePlay_ = null;
        }

        /// <summary>
        /// 準備完了
        /// </summary>
        private void OnCompletePrepare()
        {
            this.isLoading_ = false;
            // Auto-start is only requested by loads with isAutoStart set, or by Play() being
            // called while a load was still pending.
            if (this.isCompletePrepareStart_) { this.Play(); }
        }


        /// <summary>
        /// 再生終了
        /// </summary>
        private void OnLoopPointReached()
        {
        }


        /// <summary>
        /// エラー
        /// </summary>
        private void OnError()
        {
            this.isLoading_ = false;
            // Clearing the start request before Stop lets Stop go through to the controller
            // instead of returning early.
            this.isCompletePrepareStart_ = false;
            this.Stop();
        }


        /// <summary>
        /// 再生中か
        /// </summary>
        public bool IsPlaying()
        {
            if (this.controller_ == null) { return false; }
            return this.controller_.IsPlaying();
        }

        /// <summary>
        /// ロード中か
        /// </summary>
        public bool IsLoading()
        {
            return this.isLoading_;
        }

        /// <summary>
        /// url再生準備
        /// </summary>
        public void LoadUrl(string url, bool isAutoStart)
        {
            string playUrl = "";
            // A URL that is empty, or that names a local file which does not exist, is dropped
            // here and leaves the current state untouched.
            if (!this.IsCheckURL(url, out playUrl)) { return; }

            if (this.IsPlaying()) { this.Stop(); }
            this.isLoading_ = true;
            this.isCompletePrepareStart_ = isAutoStart;
            Debug.Log("PlayURL " + playUrl);
            bool res = this.controller_.LoadUrl(playUrl);
            // The controller returns false when this URL is already loaded; in that case it plays
            // at once and no prepare callback will follow, so the loading flag must be cleared
            // here.
            if (res == false) { this.isLoading_ = false; }
        }

        /// <summary>
        /// クリップ再生準備
        /// </summary>
        public void LoadVideoClip(VideoClip videoClip, bool isAutoStart)
        {
            if (this.IsPlaying()) { this.Stop(); }
            this.isLoading_ = true;
            this.isCompletePrepareStart_ = isAutoStart;
            this.controller_.LoadVideoClip(videoClip);
        }

        /// <summary>
        /// 最後にロードした物を再生
        /// </summary>
        public void Play()
        {
            this.videoPause_ = false;
            this.playAnyVideoPath = "";
            // While a load is pending, Play only asks for playback to start when preparation
            // completes.
            if (this.isLoading_) { this.isCompletePrepareStart_ = true; return; }
            this.controller_.Play();
        }

        /// <summary>
        /// url指定し再生
        /// </summary>
        public void Play(string url)
        {
            if (isLoading_) { return; }
            videoPause_ = false;
            // An index of -1 marks the current video as outside the list, so Next and Prev treat
            // it as position -1.
            iwVideoPlayer_.SetCurrentPlayIndex(-1);
            this.LoadUrl(url, true);
            this.playAnyVideoPath = url;
        }

        public void Play(int listIdx)
        {
            if (isLoading_) { return; }
            // Always indexes the URL list, whatever the player's type, and ignores indices at or
            // past its end.
            if (listIdx < iwVideoPlayer_.videoUrlArray.Length)
            {
                this.Stop();

                iwVideoPlayer_.SetCurrentPlayIndex(listIdx);
                this.LoadUrl(iwVideoPlayer_.videoUrlArray[listIdx], true);

                this.videoPause_ = false;
                this.playAnyVideoPath = "";
            }
        }


        /// <summary>
        /// 再生を一時停止。（再生位置は保持される）
        /// </summary>
        public void Pause()
        {
            this.videoPause_ = true;
            // A load that was going to auto-start is turned into a plain load instead; videoPause_
            // is already true, so IsPause reports a pause.
            if (this.isLoading_ && this.isCompletePrepareStart_) { this.isCompletePrepareStart_ = false; return; }
            this.controller_.Pause();
        }


        /// <summary>
        /// 再生を停止。（待機状態に戻る）
        /// </summary>
        public void Stop()
        {
            this.videoPause_ = false;
            this.playAnyVideoPath = "";
            // If a load was going to auto-start, the request is cancelled rather than stopping the
            // controller.
            if (this.isLoading_ && this.isCompletePrepareStart_) { this.isCompletePrepareStart_ = false; return; }
            this.controller_.Stop();
        }


        /// <summary>
        /// リストを次へ
        /// </summary>
        public void Next()
        {
            // Does nothing until the controller has a target texture; OnCompletePrepare assigns
            // one after the first preparation completes.
            if (controller_.GetTexture() == null) return;

            this.playAnyVideoPath = "";
            this.videoPause_ = false;
            int currentIndex = iwVideoPlayer_.GetCurrentPlayIndex();

            SelectVideo(currentIndex, (currentIndex + 1));
        }


        /// <summary>
        /// リストを前へ
        /// </summary>
        public void Prev()
        {
            if (controller_.GetTexture() == null) return;

            this.playAnyVideoPath = "";
            this.videoPause_ = false;
            int currentIndex = iwVideoPlayer_.GetCurrentPlayIndex();

            SelectVideo(currentIndex, (currentIndex - 1));
        }
        /// <summary>
        /// Wraps the requested index into the active list. With 3 URLs, moving from 2 to 3 gives 0,
        /// and moving from 0 to -1 gives 2. An empty list returns currentIndex. Types other than
        /// clip and URL return nextIndex unchanged.
        /// </summary>
        public int SelectVideoIdx(int currentIndex, int nextIndex)
        {
            switch (iwVideoPlayer_.videoType)
            {
                case IW_VideoPlayer.VideoType.VideoClip:
                    {
                        VideoClip[] clips = iwVideoPlayer_.videoClipArray;
                        if (clips.Length == 0) { return currentIndex; }

                        if (clips.Length <= nextIndex)
                        {
                            nextIndex = 0;
                        }
                        else if (nextIndex < 0)
                        {
                            nextIndex = clips.Length - 1;
                        }
                    }
                    break;

                case IW_VideoPlayer.VideoType.Url:
                    {
                        string[] urls = iwVideoPlayer_.videoUrlArray;
                        if (urls.Length == 0) { return currentIndex; }

                        if (urls.Length <= nextIndex)
                        {
                            nextIndex = 0;
                        }
                        else if (nextIndex < 0)
                        {
                            nextIndex = urls.Length - 1;
                        }
                    }
                    break;
            }
            return nextIndex;
        }

        private void SelectVideo(int currentIndex, int nextIndex)
        {
            nextIndex = SelectVideoIdx(currentIndex, nextIndex);
            switch (iwVideoPlayer_.videoType)
            {
                case IW_VideoPlayer.VideoType.VideoClip:
                    {
                        // With a single-entry list, wrapping lands back on the current index, so
                        // nothing is reloaded and the index is kept.
                        if (currentIndex == nextIndex) { return; }

                        VideoClip[] clips = iwVideoPlayer_.videoClipArray;

                        this.Stop();
                        this.LoadVideoClip(clips[nextIndex], true);
                    }
                    break;

                case IW_VideoPlayer.VideoType.Url:
                    {
                        if (currentIndex == nextIndex) { return; }
                        string[] urls = iwVideoPlayer_.videoUrlArray;

                        this.Stop();
                        this.LoadUrl(urls[nextIndex], true);
                    }
                    break;
            }
            // Reached for every type except an unchanged clip or URL index, so other types still
            // record the requested index without loading anything.
            iwVideoPlayer_.SetCurrentPlayIndex(nextIndex);
        }


        public void TextureClear()
        {
            if (this.controller_ == null) { return; }
            this.controller_.TextureClear();
        }


        /// <summary>
        /// Leaves no stale frame on the screen while the object is inactive.
        /// </summary>
        private void OnDisable() {
            if( this.controller_ == null ){ return; }
            this.controller_.TextureClear();
        }

        
        private bool IsCheckURL(string url, out string playUrl)
        {
            playUrl = url;
            // URLチェック
            if (url.Length < 1)
            {
                playUrl = "";
                Debug.Log(">. empty video url ...");
                return false;
            }
            // httpパス指定のオーバーロードではチェックを行わない
            if (0 <= url.IndexOf("http://") || 0 <= url.IndexOf("https://"))
            {
                return true;
            }

            var playPath = "file://";
            string pathStr = url;
            int idx = pathStr.IndexOf(playPath);
            if (0 <= idx)
            {
                pathStr = pathStr.Substring(idx + playPath.Length);
            }

            // ファイルが存在するかチェック
            if (System.IO.File.Exists(pathStr) == false)
            {
                playUrl = "";
                Debug.Log(">. invalid video file: " + pathStr);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Forwards to the controller, which puts the material textures saved before video output
        /// back onto the meshes.
        /// </summary>
        public void BackupRestoreRenderTexture()
        {
            if(controller_ != null)
            { 
                this.controller_.BackupRestoreRenderTexture();
            }
        }
    }
}
