/*
 * Holds the video playback parts of the world UI. VideoManager is a singleton that Setup creates
 * on demand and keeps across scene loads. VideoScreen wires a MediaPlayerUI's buttons, sliders and
 * time-bar drag to VideoSelector for one named monitor. UMP_EX holds each monitor's playback state
 * and creates and destroys its own MediaPlayer. Volume and full-screen state are shared through
 * static members of VideoSelector.
 */
using Delta.Core.Utility;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using RenderHeads.Media.AVProVideo.Demos;

namespace Delta.Ui.World
{
	public class VideoManager : SingletonMonoBehaviour<VideoManager>
	{
		public static bool Setup()
		{
			// Returns true only when this call created the manager; once it exists, later calls
			// return false.
			if (!HasInstance)
			{
				GameObject obj = new GameObject("VideoManager");
				if (obj != null)
				{
					obj.AddComponent<VideoManager>();
					DontDestroyOnLoad(obj);
					return true;
				}
			}
			return false;
		}

		void OnApplicationPause(bool pauseStatus)
		{
		}

		public void WorldJoinSetUp(bool reconnect = false)
		{
		}

		public void WorldLeave()
		{
		}

		void Start()
		{
		}

		void Update()
		{
			if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				RecoveryPlayback();
			}
		}

		void RecoveryPlayback()
		{
		}
	}

	public class VideoScreen : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public string monitor;
		public bool local;
		public System.Action _action;

		// hold the bar's graphic parts to show or hide on player's request.
		public MediaPlayerUI mpu;
		public GameObject[] Switched;

		// wait 300msec before touch after the screen transitions
		private System.Diagnostics.Stopwatch sw;

		// Use this for initialization
		private void Start()
		{
			// The MediaPlayerUI must be on the parent object. Each handler replaces the existing
			// listeners, except on the exit button, which keeps earlier listeners; the touch
			// triggers are cleared.
			mpu = transform.parent.GetComponent<MediaPlayerUI>();

			// link to functions
			mpu._buttonPlayPause.onClick.RemoveAllListeners();
			mpu._buttonPlayPause.onClick.AddListener(OnPlayPause);
			mpu._buttonTimeBack.onClick.RemoveAllListeners();
			mpu._buttonTimeBack.onClick.AddListener(OnTimeBack);
			mpu._buttonTimeForward.onClick.RemoveAllListeners();
			mpu._buttonTimeForward.onClick.AddListener(OnTimeForward);
			mpu._buttonExit.onClick.AddListener(OnExit);
			mpu._videoTouch.triggers.Clear();

			// set as current volume
			mpu._sliderVolume.onValueChanged.RemoveAllListeners();
			mpu._sliderVolume.onValueChanged.AddListener(OnSliderVolume);
			mpu._sliderVolume.value = VideoSelector.MovieVolume;
			// The slider shows the movie volume alone, while the player's volume is that value
			// scaled by the master volume: 0.5 × 0.8 = 0.4.
			mpu._audioVolume = VideoSelector.MovieVolume * VideoSelector.MasterVolume;

			// set reset slider drag position event for ‘pause and set position’ operation
			var trigger = mpu._sliderTime.GetComponent<UnityEngine.EventSystems.EventTrigger>();
			var entry = new UnityEngine.EventSystems.EventTrigger.Entry();
			entry.eventID = UnityEngine.EventSystems.EventTriggerType.EndDrag;
			entry.callback.AddListener((data) => { OnTimeSliderEndDrag(); });
			trigger.triggers.Add(entry);

			// button effect Ignore time elapset 300msec
			sw = new System.Diagnostics.Stopwatch();
			sw.Start();

			// change the button name only
			mpu._buttonExit.GetComponent<UnityEngine.UI.Text>().text = "✖" + Delta.Core.Utility.Singleton<Delta.Core.Language.LocalizeTextManager>.Instance.GetUIText("text_ui_video_control_exit_text");
		}

		// toggle play/pause
		private void OnPlayPause()
		{
			if (VideoSelector.GetUMP(monitor).Control.IsPlaying())
			{
				VideoSelector.OnPause(monitor, local);
			}
			else
			{
				VideoSelector.OnPlay(monitor, local?true:false);
			}
		}

		// go back 5 sec.
		private void OnTimeBack()
		{
			// The seek is a pause carrying a −5 s value, followed by play.
			VideoSelector.OnPause(monitor, local, -5.0f);
			VideoSelector.OnPlay(monitor, local ? true : false);
		}

		// go forward 5 sec.
		private void OnTimeForward()
		{
			VideoSelector.OnPause(monitor, local, 5.0f);
			VideoSelector.OnPlay(monitor, local ? true : false);
		}

		// drag the timebar and reset position
		private void OnTimeSliderEndDrag()
		{
			VideoSelector.OnPause(monitor, local);
			VideoSelector.OnPlay(monitor, local ? true : false);
		}

		public void OnSliderVolume(float v)
		{
			VideoSelector.MovieVolume = v;
		}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData e)
		{
			// Clicks go to whatever action the owner set in _action and are ignored when none is
			// set.
			if (_action != null)
			{
				_action();
			}
		}

		// Back to the window display and resume the timetable.
		private void OnExit()
		{
			// Exit is ignored until more than 300 ms have passed since Start. After the first
			// accepted exit the stopwatch stops with its count above 300, so later exits also
			// pass.
			if (sw.ElapsedMilliseconds > 300L)
			{
				sw.Stop();
				VideoSelector.FullScreen(monitor, false, true);
				VideoSelector.fullsizeScreen = null;
			}
		}

		public void SetProgressBar(bool disable)
		{
			foreach (GameObject b in Switched) b.SetActive(!disable);
		}
	}

	public class UMP_EX
	{
		public bool OnDemand;
		public bool RemotePause;
		public bool Enter;
		public bool Local;
		public double Length;
		public double LocalPosition;

		public string Path;
		public string ChannelId;
		public string SignalingKey;
		public string MonitorName;

		public ApplyToMesh screen;
		private MediaPlayer _ump;

		public bool FullScreen;
		public bool PlaybacHold;
		public double position;
		public long diff;
		public float HoleTime;
		public VideoPixelGetter pixelGetter;
		public bool MediaPlayerFinished;

		public MediaPlayer ump { get { return _ump; } }
		/// <summary>
		/// Counts the entries in VideoSelector.PlayersEx that currently own a MediaPlayer.
		/// </summary>
		public static int ActiveCount() { int v=0; foreach (var r in VideoSelector.PlayersEx) if (r.Value._ump != null) v++; return v; }

		public void createPlayer()
		{
			// The MediaPlayer prefab is loaded from Resources once and kept in VideoSelector.vmp.
			// On later calls this entry's existing player is destroyed before a new one is made.
			if (VideoSelector.vmp == null) VideoSelector.vmp = Resources.Load<GameObject>("Video/MediaPlayer");
			else if (_ump != null) Object.Destroy(_ump.gameObject);
			_ump = GameObject.Instantiate(VideoSelector.vmp).GetComponent<MediaPlayer>();
			_ump.Loop = true; _ump.AutoStart = false;
			VideoSelector.AdjustVolume(); PlaybacHold = false;
		}

		public void removePlayer()
		{
			if (_ump != null)
			{
				_ump.Stop(); Object.Destroy(_ump.gameObject);
				_ump = null; VideoSelector.AdjustVolume();
			}
			PlaybacHold = false; if (pixelGetter) { pixelGetter.Exec = false; }
			// Removing a player releases the hold on every other monitor. Each held entry adds the
			// whole seconds it was held to diff, restarts through PlayDelay from its saved
			// position, and clears RemotePause. Held from Time.time 10.2 to 13.9, it adds
			// (long)3.7 = 3.
			foreach (var r in VideoSelector.PlayersEx)
			{
				var value = r.Value;
				if (value.PlaybacHold)
				{
					value.diff += (long)(Time.time - value.HoleTime);
					VideoSelector.daemon.StartCoroutine(VideoSelector.PlayDelay(value, value.position, value.diff));
					value.RemotePause = false;
				}
			}
			// When no monitor has a player left, the world sound controller starts a fade for the
			// MOVIE sound type.
			if (ActiveCount() == 0)
				Delta.Core.Utility.SingletonMonoBehaviour<Delta.Sound.WorldSoundVolumeAutomaticController>.Instance.
				StartFade(true, true, false, Delta.Sound.WorldSoundVolumeAutomaticController.SoundType.MOVIE);
		}
	}
}
