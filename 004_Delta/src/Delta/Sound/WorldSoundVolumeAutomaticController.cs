/*
 * Ducks world, SE, movie and voice-connection volumes while the local microphone is unmuted and
 * restores them when it is muted, and lets other code duck or restore them through StartFade,
 * optionally with a 3-second automatic restore. Each type has a VolumeControl holding a target, a
 * current level, a fade speed and a weight that counts outstanding ducks. In a room and while
 * active, Update reacts to a mic-state change or a forced refresh by choosing a target, either the
 * user's AppConfig volume or a lower level taken from room info. It then steps each running fade
 * toward its target and writes the level out through the static SetVolume. Levels use a 0–100
 * scale throughout, and SetActive(false) snaps every type back to its default.
 */
using Delta.Network.Container;
using Delta.Ui.World;
using Delta.Core.Utility;
using cyvevik;
using UnityEngine;

namespace Delta.Sound
{
	public class WorldSoundVolumeAutomaticController : SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>
	{
		private bool active_ = true;
		/// <summary>
		/// WORLD, SE and MOVIE carry explicit values because they are cast straight to AudioType
		/// for the mixer, while the five connection types follow as 6 to 10 and NONE as 11.
		/// </summary>
		public enum SoundType
		{
			WORLD = 2,
			SE = 3,
			MOVIE = 5,
			ConnectionType_Normal,
			ConnectionType_PrivateArea,
			ConnectionType_PrivateWorld,
			ConnectionType_LoudspeakerWorld,
			ConnectionType_LoudspeakerArea,
			NONE
		}

		/// <summary>
		/// Serves both as the duck cap for world and SE on the 0–100 scale and as the top dB end
		/// when mapping 0–100 onto the mixer.
		/// </summary>
		private const float DefaultMinVolume = 20f;
		private const float DefaultFadeSpeed = 1.5f;
		private const float RecoverTime = 3f;

		private bool movieActive = false;
		/// <summary>
		/// Counts down in Update, and float.MaxValue marks a movie duck held by the mic.
		/// Subtracting deltaTime from float.MaxValue leaves it unchanged in float precision, so it
		/// never expires and equality checks against it stay true.
		/// </summary>
		private float autoRecoverTimer = 0f;

		/// <summary>
		/// Holds the fade state for one type. weight counts outstanding duck requests so that a
		/// restore only fades back once it reaches zero, and causeSound records which source
		/// triggered the duck and steers defaultMinVolume.
		/// </summary>
		class VolumeControl
		{
			public readonly SoundType type_;
			public SoundType causeSound = SoundType.NONE;
			public bool enabled_;
			public float targetVolume_;
			public float nowVolume_;
			public float fadeSpeed_;
			public bool muted_;
			public bool forceFadeVolume_;
			public int weight;

			public VolumeControl(SoundType t)
			{
				type_ = t;
			}

			public bool IsVoice => type_ == SoundType.ConnectionType_Normal || type_ == SoundType.ConnectionType_PrivateArea || type_ == SoundType.ConnectionType_PrivateWorld || type_ == SoundType.ConnectionType_LoudspeakerArea || type_ == SoundType.ConnectionType_LoudspeakerWorld;

			/// <summary>
			/// Returns the duck level on the 0–100 scale, or 0 when there is no room info. For
			/// world and SE it is min(user volume, 20), so a user volume of 80 ducks to 20 and a
			/// volume of 10 stays at 10. The room's volumeControlType selects between two tables:
			/// in Delta mode the movie is never ducked and voice levels depend on whether the cause
			/// is a loudspeaker, otherwise the movie level depends on the cause and voice types use
			/// the loudspeaker values. A movie with cause NONE falls through with v at 0.
			/// </summary>
			public float defaultMinVolume
			{
				get
				{
					float v = 0;
					RoomInfo info = SingletonMonoBehaviour<RoomInfoManager>.Instance?.roomInfo;
					if (info == null)
					{
						return 0;
					}
					bool loudspeaker = causeSound == SoundType.ConnectionType_LoudspeakerWorld || causeSound == SoundType.ConnectionType_LoudspeakerArea;

					if(info.volumeControlType == (int)Delta.RoomChange.VolumeControlTypeDelta.Delta)
					{
						switch (type_)
						{
							case SoundType.WORLD:
							case SoundType.SE:
								v = DefaultMinVolume;
								break;
							case SoundType.MOVIE: // 動画を動かしたままだと影響無し、掛からなくするように
								return defaultVolume;
							case SoundType.ConnectionType_Normal:
								return loudspeaker ? info.loudspeaker3dvcVolume : info.video3dvcVolume;
							case SoundType.ConnectionType_PrivateArea:
								return loudspeaker ? info.loudspeakerPvsVolume : info.videoPvsVolume;
							case SoundType.ConnectionType_PrivateWorld:
								return loudspeaker ? info.loudspeakerPvcVolume : info.videoPvcVolume;
							case SoundType.ConnectionType_LoudspeakerWorld:
							case SoundType.ConnectionType_LoudspeakerArea:
								return loudspeaker ? defaultVolume : info.videoLoudspeakerVolume;
						}
					}
					else
					{
						switch (type_)
						{
							case SoundType.MOVIE: // 動画を動かしたままだと影響無し、掛からなくするように
							{
								switch (causeSound)
								{
									case SoundType.WORLD:
									case SoundType.SE:
									case SoundType.MOVIE:
										v = DefaultMinVolume;
										break;
									case SoundType.ConnectionType_Normal:
										return info.video3dvcVolume;
									case SoundType.ConnectionType_PrivateArea:
										return info.videoPvsVolume;
									case SoundType.ConnectionType_PrivateWorld:
										return info.videoPvcVolume;
									case SoundType.ConnectionType_LoudspeakerWorld:
									case SoundType.ConnectionType_LoudspeakerArea:
										return info.videoLoudspeakerVolume;
								}
								break;
							}
							case SoundType.WORLD:
							case SoundType.SE:
								v = DefaultMinVolume;
								break;
							case SoundType.ConnectionType_Normal:
								return info.loudspeaker3dvcVolume;
							case SoundType.ConnectionType_PrivateArea:
								return info.loudspeakerPvsVolume;
							case SoundType.ConnectionType_PrivateWorld:
								return info.loudspeakerPvcVolume;
							case SoundType.ConnectionType_LoudspeakerWorld:
							case SoundType.ConnectionType_LoudspeakerArea:
								return defaultVolume;
						}
					}
					return Mathf.Min(defaultVolume, v);
				}
			}

			/// <summary>
			/// This user-set AppConfig volume is the restore target.
			/// </summary>
			public float defaultVolume => GetdefaultVolume(type_);

			public float GetVolume()
			{
				switch (type_)
				{
					case SoundType.WORLD:
					case SoundType.SE:
						// Maps mixer dB back to 0–100 as dB + 80, the inverse of SetVolume's lerp
						// from -80 to 20 dB, so -30 dB reads as 50.
						return (IWSound.GetMixerVolume((AudioType)type_) - (-80f)) / 100f * 100f;
					case SoundType.MOVIE:
						return Delta.Ui.World.VideoSelector.MovieVolume * 100; // 動画ミュート対応
					case SoundType.ConnectionType_Normal:
						return SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.Normal) * 100;
					case SoundType.ConnectionType_PrivateArea:
						return SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.PrivateArea) * 100;
					case SoundType.ConnectionType_PrivateWorld:
						return SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.PrivateWorld) * 100;
					case SoundType.ConnectionType_LoudspeakerArea:
						return SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.LoudspeakerArea) * 100;
					case SoundType.ConnectionType_LoudspeakerWorld:
						return SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.LoudspeakerWorld) * 100;
				}
				return 0;
			}

			/// <summary>AudioMixer相当のボリューム(0-1)</summary>
			public void SetVolume(float volume)
			{
				// Takes nowVolume_ on the 0–100 scale, which the static SetVolume divides by 100.
				WorldSoundVolumeAutomaticController.SetVolume(type_, volume);
			}
		}

		public static float GetdefaultVolume(SoundType type)
		{
			switch (type)
			{
				case SoundType.WORLD:
					return AppConfig.Instance.soundVolumeWorld;
				case SoundType.SE:
					return AppConfig.Instance.soundVolumeSE;
				case SoundType.MOVIE:
					return AppConfig.Instance.soundVolumeMovie;
				case SoundType.ConnectionType_Normal:
				case SoundType.ConnectionType_PrivateArea:
				case SoundType.ConnectionType_PrivateWorld:
				case SoundType.ConnectionType_LoudspeakerWorld:
				case SoundType.ConnectionType_LoudspeakerArea:
					// All five connection types share the single voice volume setting.
					return AppConfig.Instance.soundVolumeVoice;
			}
			return 0;
		}

		/// <summary>各タイプのボリュームを設定</summary>
		/// <param name="volume">各タイプ最大値 100 で渡す AudioMixerに設定する際に100で割る </param>
		public static void SetVolume(SoundType type, float volume)
		{
			// Input is on the 0–100 scale. For example, 50 becomes 0.5, and for world or SE
			// Mathf.Lerp(-80, 20, 0.5) sets the mixer to -30 dB.
			volume /= 100.0f;
			switch (type)
			{
				case SoundType.WORLD:
				case SoundType.SE:
					IWSound.SetMixerVolume((AudioType)type, Mathf.Lerp(-80f, DefaultMinVolume, volume));
					break;

				case SoundType.MOVIE:
					VideoSelector.SetTmpMovieVolume(volume); // 動画ミュート対応
					// Movie volume is written to both the video selector and the mixer.
					IWSound.SetMixerVolume((AudioType)type, Mathf.Lerp(-80f, DefaultMinVolume, volume));
					break;

				case SoundType.ConnectionType_Normal:
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.Normal, volume);
					break;
				case SoundType.ConnectionType_PrivateArea:
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.PrivateArea, volume);
					break;
				case SoundType.ConnectionType_PrivateWorld:
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.PrivateWorld, volume);
					break;
				case SoundType.ConnectionType_LoudspeakerArea:
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.LoudspeakerArea, volume);
					break;
				case SoundType.ConnectionType_LoudspeakerWorld:
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolumeRatioForEachConnection(MMVVServiceManager.ConnectionType.LoudspeakerWorld, volume);
					break;
			}
		}

		/// <summary>
		/// Holds one control per SoundType except NONE, and Update, StartFade and SetActive all
		/// walk this array.
		/// </summary>
		VolumeControl[] volumeControl_delta = new VolumeControl[]{
			new VolumeControl(SoundType.WORLD),
			new VolumeControl(SoundType.SE),
			new VolumeControl(SoundType.MOVIE),
			new VolumeControl(SoundType.ConnectionType_Normal),
			new VolumeControl(SoundType.ConnectionType_PrivateArea),
			new VolumeControl(SoundType.ConnectionType_PrivateWorld),
			new VolumeControl(SoundType.ConnectionType_LoudspeakerArea),
			new VolumeControl(SoundType.ConnectionType_LoudspeakerWorld),
		};

		VolumeControl[] volumeControl;

		protected override void Awake()
		{//自動切り替え Delta用
			base.Awake();
			// Must be set here because Update and every other loop read volumeControl.
			volumeControl = volumeControl_delta;
		}

		void Start()
		{
		}

		void Update()
		{
			// Nothing fades outside a room or while deactivated, so any running fade pauses at its
			// current level.
			if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				if (!active_)
				{
					return;
				}

				// 動画のみ復帰時の制御
				if (autoRecoverTimer > 0)
				{
					// When the countdown reaches zero, every type, voice included, fades back in
					// through StartFade(true, true).
					autoRecoverTimer -= Time.deltaTime;
					if (autoRecoverTimer <= 0)
					{
						StartFade(true, true);
					}
				}

				// True while the local mic is muted: unmuting ducks the volumes and muting
				// restores them.
				bool changeTypes = cyvevik.MMVVEngineManager.Instance.GetMicIsMute();
				var currentTransmittingType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
				foreach (VolumeControl vc in volumeControl)
				{
					// Acts only on a change in mic state or a forced refresh from SetActive, not
					// on every frame.
					if (vc.forceFadeVolume_ || vc.muted_ != changeTypes)
					{
						vc.forceFadeVolume_ = false;
						vc.muted_ = changeTypes;
						// The cause is set from the transmitting connection before
						// defaultMinVolume is read below, because that value depends on it.
						if (!changeTypes)
						{
							switch (currentTransmittingType)
							{
								case MMVVServiceManager.ConnectionType.Normal:
									vc.causeSound = SoundType.ConnectionType_Normal;
									break;
								case MMVVServiceManager.ConnectionType.PrivateArea:
									vc.causeSound = SoundType.ConnectionType_PrivateArea;
									break;
								case MMVVServiceManager.ConnectionType.PrivateWorld:
									vc.causeSound = SoundType.ConnectionType_PrivateWorld;
									break;
								case MMVVServiceManager.ConnectionType.LoudspeakerArea:
									vc.causeSound = SoundType.ConnectionType_LoudspeakerArea;
									break;
								case MMVVServiceManager.ConnectionType.LoudspeakerWorld:
									vc.causeSound = SoundType.ConnectionType_LoudspeakerWorld;
									break;
								default:
									vc.causeSound = SoundType.NONE;
									break;
							}
						}
						// Types whose duck level is 100 are left alone.
						if (vc.defaultMinVolume != 100)
						{
							if (!changeTypes)
							{

								// Each unmute adds one weight and each mute removes one, and the
								// restore only fades once weight is back to 0. This branch runs
								// only with the mic unmuted, so toVolume here is always the duck
								// level.
								vc.weight++;

								float toVolume = changeTypes ? vc.defaultVolume : vc.defaultMinVolume;
								FadeVolume(vc, toVolume);

								if(vc.type_ == SoundType.MOVIE)
								{
									movieActive = true;
									// Holds the movie duck open-ended so that the countdown never
									// triggers recovery while the mic is live.
									autoRecoverTimer = float.MaxValue;
								}
							}
							else
							{
								vc.weight--;
								if (vc.weight <= 0)
								{
									vc.weight = 0;
									float toVolume = changeTypes ? vc.defaultVolume : vc.defaultMinVolume;
									FadeVolume(vc, toVolume);

									if (vc.type_ == SoundType.MOVIE)
									{
										// Clearing the timer lets movieActive drop once the movie
										// fade-in finishes.
										autoRecoverTimer = 0;
									}
								}
							}
						}
					}

					if (vc.enabled_)
					{
						if (vc.nowVolume_ > vc.targetVolume_)
						{
							// Steps fadeSpeed_ per 1/60 s whatever the frame rate, which at 1.5 is
							// 90 units per second, so a fade from 80 to 20 takes about 0.67 s.
							// Overshoot is clamped to the target and ends the fade.
							vc.nowVolume_ -= vc.fadeSpeed_ * (Time.deltaTime * 60);
							if (vc.nowVolume_ < vc.targetVolume_)
							{
								vc.nowVolume_ = vc.targetVolume_;
								vc.enabled_ = false;
								// movieActive stays true while an auto-recover countdown is
								// pending.
								if (vc.type_ == SoundType.MOVIE && autoRecoverTimer <= 0)
								{
									movieActive = false;
								}
							}
						}
						else
						{
							vc.nowVolume_ += vc.fadeSpeed_ * (Time.deltaTime * 60);
							if (vc.nowVolume_ > vc.targetVolume_)
							{
								vc.nowVolume_ = vc.targetVolume_;
								vc.enabled_ = false;
								if (vc.type_ == SoundType.MOVIE && autoRecoverTimer <= 0)
								{
									movieActive = false;
								}
							}
						}
						// The level is written on every frame while the fade runs.
						vc.SetVolume(vc.nowVolume_);
					}
				}
			}
		}
		/// <summary>ワールドのサウンド制御 カスタム版：無効時はサウンドを停止して処理を抜けます</summary>
		/// <param name="value">true:有効 false:無効</param>
		public void SetActive(bool value)
		{
			// Setting forceFadeVolume_ makes the next active Update re-run the mic logic even if
			// the mic state has not changed, and disabling also snaps every type to its default at
			// once.
			active_ = value;
			foreach (VolumeControl vc in volumeControl)
			{
				vc.forceFadeVolume_ = true;
				if (!active_)
				{
					StopVolume(vc);
				}
			}
		}

		/// <summary>ビデオプレイヤ再生中か</summary>
		public bool IsActiveMovie()
		{
			return movieActive;
		}

		void StopVolume(VolumeControl vc)
		{
			// Cancels any fade, applies the default immediately and clears weight so that later
			// ducks start fresh.
			vc.enabled_ = false;

			var v = (float)vc.defaultVolume;
			vc.targetVolume_ = v;
			vc.nowVolume_ = v;
			vc.SetVolume(v);

			vc.weight = 0;

			movieActive = false;
		}

		void FadeVolume(VolumeControl vc, float targetVolume)
		{
			// The fade starts from the level actually in effect rather than from nowVolume_, and a
			// voice type already at 100 jumps straight to the target with no fade.
			float current = vc.GetVolume();

			if (vc.IsVoice)
			{
				if (current == 100)
				{
					current = targetVolume;
				}
			}

			vc.enabled_ = true;
			vc.targetVolume_ = targetVolume;
			vc.fadeSpeed_ = DefaultFadeSpeed;
			vc.nowVolume_ = current;
		}

		/// <summary>音を下げる</summary>
		/// <param name="fadein">上げる</param>
		/// <param name="withVoice">音声(MMVV)系も含める場合はtrue</param>
		/// <param name="autoTimer">自動復帰があるならtrue</param>
		public void StartFade(bool fadein, bool withVoice = false, bool autoTimer = false, SoundType cause = SoundType.NONE)
		{
			// Skips voice types unless withVoice is set, skips the type equal to cause so that a
			// source never ducks itself, and records cause before defaultMinVolume is read.
			foreach (VolumeControl vc in volumeControl)
			{
				if (!withVoice && vc.IsVoice)
				{
					continue;
				}

				if (vc.type_ == cause)
				{
					continue;
				}

				vc.causeSound = cause;

				if (vc.defaultMinVolume == 100)//定位置
				{
					continue;
				}

				float toVolume = fadein ? vc.defaultVolume : vc.defaultMinVolume;

				if (fadein)
				{
					// A fade-in removes one weight and restores only at zero, so overlapping ducks
					// need the same number of fade-ins.
					vc.weight--;
					if (vc.weight <= 0)
					{
						vc.weight = 0;
						FadeVolume(vc, toVolume);
					}
				}
				else
				{
					// On fade-out, weight is raised only from 0, and only when no countdown is
					// pending or when an autoTimer call arrives while the mic holds the movie
					// duck. The fade itself always starts.
					if (autoRecoverTimer <= 0 || (autoTimer && autoRecoverTimer == float.MaxValue))
					{
						if (vc.weight == 0)
						{
							vc.weight++;
						}
					}
					FadeVolume(vc, toVolume);
					if (vc.type_ == SoundType.MOVIE && autoTimer)
					{
						movieActive = true;
					}
				}
			}

			if (autoTimer)
			{
				// Any autoTimer call restarts the countdown at 3 seconds, which also replaces a
				// float.MaxValue hold.
				autoRecoverTimer = RecoverTime;
			}
		}

		/// <summary> [100割合とする]各タイプの音量を初期値に戻す 過去仕様にありました</summary>
		public static void SetDefaultVolume()
		{
			// Only the voice types are reset, each to the shared voice setting through the 0–100
			// SetVolume.
			SoundType[] types = {
				SoundType.ConnectionType_Normal,
				SoundType.ConnectionType_PrivateArea,
				SoundType.ConnectionType_PrivateWorld,
				SoundType.ConnectionType_LoudspeakerArea,
				SoundType.ConnectionType_LoudspeakerWorld,
				};

			foreach (var type in types)
			{
				WorldSoundVolumeAutomaticController.SetVolume(type, GetdefaultVolume(type));
			}
		}
	}
}
