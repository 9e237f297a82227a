using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.Timeline;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Threading.Tasks;
using System.Collections.Generic;
using Delta.VtClient;
using Delta.VtClient.LIve;
namespace Delta.SubScene
{
    public class SongTrack : MonoBehaviour, INotificationReceiver
    {
        public enum Phases
        {
            LoadWait,
            LoadStart,
            Loading,
            StartWait,
            Start,
            Playing,
            Unload,
            End,
            Reset,
        };

        [SerializeField]
        private String label = "";
        [SerializeField]
        private String sceneId = "";
        [SerializeField]
        private float startTime = 0;
        [SerializeField]
        private Phases phase = Phases.LoadWait;
        private Phases oldPhase = Phases.LoadWait;

        private Scene scene = new Scene();

        private PlayableDirector rootDirector;
        private PlayableDirector director;

        public PlayableDirector Director { get { return director; } }
        public Phases Phase { get { return phase; }}

        private LiveManager manager;

        private VideoPlayerHolder videoHolder;
        private Coroutine coroutine;
        void Start()
        {
            rootDirector = GetComponentInParent<PlayableDirector>();
            manager = GetComponentInParent<LiveManager>();
        }
        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (this == null)
            {
                return;
            }
            SongMarker marker = notification as SongMarker;
            if (marker == null)
            {
                return;
            }
            if (String.IsNullOrEmpty(sceneId))
            {
                return;
            }
            if (phase == marker.Phase)
            {
                return;
            }
            if(!manager.Initialized)
            {
                return;
            }

            oldPhase = phase;
            phase = marker.Phase;
            switch (phase)
            {
                case Phases.LoadStart:
                    SubSceneManager.Instance.Load(sceneId, (Scene sc) =>
                    {
                            scene = sc;
                            roots = scene.GetRootGameObjects().ToList();
                        foreach (var root in roots)
                        {
                            director = root.GetComponentInChildren<PlayableDirector>();
                            if (director != null)
                            {
                                break;
                            }
                        }
                        videoHolder = director.GetComponentInParent<VideoPlayerHolder>();
                        RootsActive(false);
                        manager?.GetPlayingTrack()?.Evaluate();
                        phase = Phases.StartWait;
                    }
                );
                    phase = Phases.Loading;
                    break;
                case Phases.Start:
                    if (scene == default)
                    {
                        return;
                    }
                    roots = scene.GetRootGameObjects().ToList();
                    RootsActive(true);
                    SetTime();
                    director.Play();
                    coroutine = StartCoroutine(StartMovie());
                    phase = Phases.Playing;
                    break;
                case Phases.Unload:
                    if (director)
                    {
                        director.Stop();
                    }
                    roots = scene.GetRootGameObjects().ToList();
                    RootsActive(false);
                    SubSceneManager.Instance.Unload(sceneId, () =>
                    {
                        phase = Phases.End;
                    });
                    break;
            }
        }

        public async Task Download(int version, Action<bool> loaded, int fileNo = 0, int totalFiles = 1)
        {
            await SubSceneManager.Instance.Download(version, sceneId, loaded, fileNo, totalFiles);
        }

        public async Task Preload(Action<Scene> loaded)
        {
            phase = Phases.Loading;
            await SubSceneManager.Instance.Load(sceneId, (Scene sc) =>
            {
                scene = sc;
                roots = scene.GetRootGameObjects().ToList();
                foreach (var root in roots)
                {
                    director = root.GetComponentInChildren<PlayableDirector>();
                    if (director != null)
                    {
                        break;
                    }
                }
                videoHolder = director.GetComponentInParent<VideoPlayerHolder>();
                manager.ResetTimer();

                if (CheckEnd())
                {
                    director?.Stop();
                    RootsActive(false);
                    SubSceneManager.Instance.Unload(sceneId, () =>
                    {
                        phase = Phases.End;
                    });
                    phase = Phases.Unload;
                }
                else {
                    RootsActive(false);
                    director.Pause();
                    phase = Phases.StartWait;
                }
                loaded?.Invoke(sc);
            });
        }

        public void Evaluate()
        {
            if(phase== Phases.Playing)
            {
                director?.Evaluate();
            }
        }

        public void SetSongActive()
        {
            if(director != null)
            {
                RootsActive(true);
                bool isPlaying = SetTime();


                RootsActive(isPlaying);
                if(isPlaying)
                {
                    coroutine = StartCoroutine(StartMovie());
                    director.Play();
                }
                phase = isPlaying ? Phases.Playing : Phases.StartWait;
            }
        }

        IEnumerator StartMovie()
        {
            yield return videoHolder?.SetTime(director.time);
            if (director != null)
            {
                director.Evaluate();
            }
        }

        private void RootsActive(bool active)
        {

            foreach (GameObject root in roots)
            {
                if (root)
                {
                    root.SetActive(active);
                }
            }
            if (active)
            {
                director?.Play();
            }
        }

        private List<GameObject> roots = new List<GameObject>();

        private TimelineClip GetClip()
        {
            var trackName = director.gameObject.name;
            var track = (rootDirector.playableAsset as TimelineAsset).GetOutputTracks().FirstOrDefault(t => t.name == trackName);
            if (track == null)
            {
                return null;
            }
            var clips = track.GetClips();
            if (clips == null)
            {
                return null;
            }

            return clips.First();
        }

        public bool CheckStart()
        {
            if (director == null)
            {
                return false;
            }
            var clip = GetClip();
            if (clip == null)
            {
                return false;
            }
            var time = rootDirector.time;
            return time >= clip.start;
        }

        public bool CheckEnd()
        {
            var clip = GetClip();
            var time = rootDirector.time;
            return time >= clip.end;
        }

        public bool SetTime()
        {
            var clip = GetClip();
            var time = rootDirector.time;
            var canPlay = time >= clip.start + startTime;
            if (canPlay)
            {
                director.time = time - clip.start + startTime;
                director.Evaluate();
            }
            return canPlay;
        }

        void Update()
        {
            if (!manager.Initialized)
            {
                return;
            }
            switch (phase)
            {
                case Phases.StartWait:
                    if (CheckStart() && director.state == PlayState.Paused && !manager.IsLoading)
                    {
                        RootsActive(true);
                        SetTime();
                        director.Play();
                        coroutine = StartCoroutine(StartMovie());
                        phase = Phases.Playing;
                    }
                    break;
                case Phases.Playing:
                    if(director == null)
                    {
                        phase = Phases.End;
                        break;
                    }
                    if (IsDone() || CheckEnd())
                    {
                        director?.Stop();
                        RootsActive(false);
                        SubSceneManager.Instance.Unload(sceneId, () =>
                        {
                            phase = Phases.End;
                        });
                        phase = Phases.Unload;
                    }
                    break;
            }
        }

        public bool IsDone() => director != null && director.time > 0 && director.time >= director.duration;

        private void OnDestroy()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }
    }
}
