/*
 * Runs a scheduled live show in a sub-scene. Awake downloads every SongTrack to match the room's
 * sub-binary info, parses today's start times and starts the PlayableDirector. Reset then finds
 * the running or next show, seeks the timeline to game time and preloads the tracks the active
 * SongTrackState marks, counting outstanding preloads in preloadCount. PreloadCheck waits for that
 * count to reach zero, ends the loading screen if anything loaded, activates the songs and sets
 * Initialized. LiveAreaTrigger reads GetPlayingTrack for its audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common.Loading;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

namespace Delta.SubScene
{
    /// <summary>
    /// ライブを含むサブシーンの全体管理
    /// </summary>
    public class LiveManager : MonoBehaviour
    {
        /// <summary> 再生時間 </summary>
        [SerializeField] private int showTimeSeconds;
        /// <summary> 開始時間（今日のオブジェクトの状態を管理する時に使う） </summary>
        [SerializeField] private string[] startTimes;
        /// <summary> ライブトラック物 </summary>
        [SerializeField] private SongTrack[] trackList;
        /// <summary> オブジェクトの状態を管理する物たち </summary>
        [SerializeField] private SongTrackState[] stateList;

        private static LiveManager instance;

        private PlayableDirector director;

        private List<DateTime> startTimeList = new List<DateTime>();

        private DateTime startTime;
        private DateTime endTime;
        TimeSpan showTime;

        private bool initialized = false;
        private int preloadCount = 0;
        private Queue<(SongTrack, SongTrack.Phases)> loadQueue = new Queue<(SongTrack, SongTrack.Phases)>();

        private bool downloading;

        private Coroutine preload;

        /// <summary> 再生の終了初期化されたか </summary>
        private bool isEnd;

        /// <summary> /// インスタンスを取得 /// </summary>
        public static LiveManager Instance => instance;

        /// <summary> 現在時刻 </summary>
        private DateTime NowTime => GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime());

        /// <summary> 初期化済みか </summary>
        public bool Initialized => initialized;

        /// <summary> ロード中か </summary>
        public bool IsLoading => downloading || preloadCount > 0;

        private async void Awake()
        {
            var subBinaryInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.subBinaryInfo;

            // Nothing is set up unless the room gives exactly one sub-binary entry per track,
            // matched by index. In that case Initialized stays false.
            if (subBinaryInfo == null
                || trackList == null
                || subBinaryInfo.Length != trackList.Length)
            {
                return;
            }
            
            MoveManager moveManager = SingletonMonoBehaviour<MoveManager>.Instance;
            moveManager.ResSpwan();

            downloading = true;

            int no = 0;
            int downloaded = 0;
            foreach (var track in trackList)
            {
                SingletonMonoBehaviour<LoadManager>.Instance.ResetParameter(subBinaryInfo[no].binarySize);
                // Tracks download one after another. Progress is reported as step no + 1 of Length
                // + 1, so 3 tracks give steps 1 to 3 of 4, and downloaded counts the tracks that
                // actually fetched data.
                await track.Download(subBinaryInfo[no].binaryVersion, (bool isDownload) => { if (isDownload) downloaded++; }, no + 1, subBinaryInfo.Length + 1);

                no++;
            }

            foreach (string time in startTimes)
            {
                var dateTime = DateTime.Now;
                // Unparseable entries are skipped. A time-only string such as 20:00 parses to that
                // time on the current local date.
                if (DateTime.TryParse(time, out dateTime))
                {
                    startTimeList.Add(dateTime + new TimeSpan(0, 0, 0));
                }
            }

            director = gameObject.GetComponent<PlayableDirector>();

            // 他プレイヤーが入ってきた時の互換性の為
            director.Evaluate();
            director.Play();

            Reset();

            // The loading screen is told to end only if a preload was already pending at this
            // point or some track was downloaded.
            preload = StartCoroutine(PreloadCheck(preloadCount > 0 || downloaded > 0));
            downloading = false;
        }

        /// <summary> 再生時間の情報を更新 </summary>
        private async void Reset()
        {
            showTime = new TimeSpan(0, 0, showTimeSeconds - 1); // 1/24fpsなので、3599の時間指定が必要

            // A show counts as running when now is strictly between its start and start plus
            // showTime, and default(DateTime) marks that none matched. With a start of 20:00 and
            // now at 20:10:30, the director is sought to 630 s.
            startTime = startTimeList.FirstOrDefault(t => t < NowTime && NowTime < t + showTime);
            if (startTime != default(DateTime))
            {
                endTime = startTime + showTime;

                director.time = (NowTime - startTime).TotalSeconds;
                director.Evaluate();

                // Phases of the first active state are matched to tracks by index, so it must not
                // list more phases than trackList holds.
                var nowState = stateList.FirstOrDefault(t => t.gameObject.activeSelf);
                for (int i = 0; i < nowState.Phases.Length; i++)
                {
                    var track = trackList[i];
                    var phase = nowState.Phases[i];

                    switch (phase)
                    {
                        case SongTrack.Phases.Loading:
                        case SongTrack.Phases.StartWait:
                        case SongTrack.Phases.Start:
                        case SongTrack.Phases.Playing:
                        case SongTrack.Phases.Unload:
                            // The counter rises before each await and falls in the preload
                            // callback, which is what PreloadCheck and IsLoading wait on.
                            preloadCount++;
                            await track.Preload(scene =>
                            {
                                preloadCount--;
                            });
                            break;
                    }
                }

                isEnd = false;
            }
            else
            {
                startTime = startTimeList.FirstOrDefault(t => t > NowTime);
                if (startTime != default(DateTime))
                {
                    endTime = startTime + showTime;

                    // Before an upcoming show the elapsed time is negative, for example -300 s
                    // five minutes ahead, and the director is set playing.
                    director.time = (NowTime - startTime).TotalSeconds;
                    director.Evaluate();
                    director.Play();
                    isEnd = false;
                }
                else
                {
                    director.time = 0;
                    director.Evaluate();
                    director.Pause();
                    // When no start is left, the timeline rests at 0 and isEnd stops Update from
                    // calling Reset again.
                    isEnd = true;
                }
            }
        }

        private void SetSongActive()
        {
            foreach (var track in trackList)
            {
                track.SetSongActive();
            }
        }

        private IEnumerator PreloadCheck(bool loadEnd)
        {
            // Polls once per frame until every preload callback has fired.
            while (preloadCount > 0)
            {
                yield return null;
            }
            if (loadEnd)
            {
                SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
            }

            SetSongActive();

            initialized = true;
            preload = null;
        }

        private void Update()
        {
            if (!isEnd)
            {
                // A paused director while a show is still expected triggers a fresh sync against
                // game time.
                if (director != null && director.state == PlayState.Paused)
                {
                    Reset();
                }
            }
        }

        private void OnDestroy()
        {
            if (preload != null)
            {
                // Stops the waiting coroutine if the object is destroyed before the preloads
                // finish.
                StopCoroutine(preload);
            }
        }

        /// <summary> 再生時間をアバターと合わせる </summary>
        public void ResetTimer()
        {
            // Seeks to the seconds elapsed since the chosen startTime, the same position Reset
            // sets.
            director.time = (NowTime - startTime).TotalSeconds;
            director.Evaluate();
        }

        /// <summary> 再生中のトラック </summary>
        public SongTrack GetPlayingTrack() => trackList.FirstOrDefault(t => t.Phase == SongTrack.Phases.Playing);

        /// <summary>
        /// True once playback reaches or passes the timeline length; false before Awake has found
        /// the director.
        /// </summary>
        public bool IsDone() => director != null && director.time >= director.duration;
    }

    /// <summary>
    /// ライブ指示マーカー
    /// </summary>
    [Serializable]
    [System.ComponentModel.DisplayName("ライブ指示マーカー")]
    public class SongMarker : Marker, INotification
    {
        /// <summary>
        /// The phase this marker carries, exposed through Phase to whatever receives the
        /// notification.
        /// </summary>
        [SerializeField] private SongTrack.Phases phase;


        public SongTrack.Phases Phase => phase;

        /// <summary>
        /// 引数有り関数実行
        /// </summary>
        public PropertyName id => new PropertyName("method");
    }
}
