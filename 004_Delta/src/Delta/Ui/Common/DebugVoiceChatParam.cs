/*
 * Debug popup for tuning voice chat. Initialize fills the input fields from the MMVVServiceManager
 * singleton's mmvvAudioParam, Unity's audio configuration and the MMVVEngine thread-sleep
 * settings, and backs up the distances, mic frequency, Opus delay and sampling rate. EnterAction
 * binds the two buttons to Event1 and Event2. Event1 parses the fields and writes them back, and
 * Event2 restores the backed-up values; both then play an optional sound and either run the
 * caller's Param action or hand it to Close. A separate microphone test records from the first
 * device into a one-second looping clip, and Update shows how many samples arrived during the last
 * full second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions ; 

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using static Delta.Sound.IWAudioPlayer;
using PartialOpusPlugin = POpusCodec;



namespace Delta.Ui.Common
{
	public class DebugVoiceChatParam : Delta.Ui.Common.PopupBase
	{
		/// <summary>
		/// Describes one button: its label, an optional sound name, an optional action, and whether
		/// the action runs through Close or without closing the popup.
		/// </summary>
		public class Param
		{
			/* ボタンのテキスト */
			public string title;
			/* ボタンを押したときのSE */
			public string se;
			/* 処理 */
			public Action action;
			/* ボタンを押したときに自分自身を閉じるか */
			public bool isClose;

			public Param ( string _title, Action _action = null, bool close = true, string _se = "" )
			{
				this.title= _title;
				this.action = _action;
				this.isClose = close;
				this.se = _se;
			}
		}


		/// <summary>
		/// Snapshot taken in Initialize and written back by Event2; only the two distances, mic
		/// frequency, Opus delay and sampling rate are filled in.
		/// </summary>
		private MMVVAudioParam backupVivoxAudioParam_ = new MMVVAudioParam() ; 
		/// <summary>
		/// Receives the DSP buffer size read in Initialize, which replaces the 1024 set here.
		/// </summary>
		private int backupDspBufferSize_ = 1024 ; 
		[SerializeField] protected Delta.Ui.Common.UiColliderCallbacker eventButton1;
		[SerializeField] protected Delta.Ui.Common.UiColliderCallbacker eventButton2;
		[SerializeField] private InputField audibleDistance;
		[SerializeField] private InputField conversationalDistance;
		[SerializeField] private InputField channelSwitchGrid;
		[SerializeField] private InputField channelSwitchDistance;
		[SerializeField] private InputField dspBufferSize;
		[SerializeField] private InputField micFrequency;
		[SerializeField] private InputField opusDelay;
		[SerializeField] private InputField samplingRate;
		[SerializeField] private InputField networkThreadSleepAuto;
		[SerializeField] private InputField networkThreadSleepBase;
		[SerializeField] private Text microphoneTest;
		[SerializeField] private Text microphoneTest_PlayStop;

		private Param mButtonParam1;
		private Param mButtonParam2;
		/// <summary>
		/// Either Param may be null. In that case the button keeps its current label and pressing
		/// it just closes the popup. A label is set only when the button reference is assigned.
		/// </summary>
		public void Initialize( Param btn1 = null , Param btn2 = null )
		{
			if( (btn1 != null) && eventButton1 )
			{
				eventButton1.SetText = btn1.title ;
			}

			if( (btn2 != null) && eventButton2 )
			{
				eventButton2.SetText = btn2.title ;
			}

			this.mButtonParam1 = btn1;
			this.mButtonParam2 = btn2;

			// The backups come from the live values before the fields show them, so Event2 can
			// undo whatever Event1 later applies from these fields.
			backupVivoxAudioParam_.audibleDistance = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.audibleDistance ; 
			backupVivoxAudioParam_.conversationalDistance = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.conversationalDistance ;


			audibleDistance.text = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.audibleDistance.ToString() ; 
			conversationalDistance.text = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.conversationalDistance.ToString() ; 

			// The channel-switch fields are cleared here rather than filled from a current value.
			channelSwitchGrid.text = "" ; 
			channelSwitchDistance.text = "" ; 

			// The buffer size comes from Unity's live audio configuration, not from the voice chat
			// parameters.
			AudioConfiguration setting = AudioSettings.GetConfiguration();
			backupDspBufferSize_ = (int)setting.dspBufferSize;
			dspBufferSize.text = backupDspBufferSize_.ToString();

			backupVivoxAudioParam_.micFrequency = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.micFrequency ; 
			micFrequency.text = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.micFrequency.ToString() ; 


			backupVivoxAudioParam_.opusDelay = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay ; 


			// The delay is shown as its number of milliseconds. A value outside the five listed
			// cases shows an empty field, which Event1 then skips.
			switch( SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay )
			{
			case PartialOpusPlugin.Enums.Delay.Delay5ms :
				opusDelay.text = "5" ; 
				break ; 
			case PartialOpusPlugin.Enums.Delay.Delay10ms :
				opusDelay.text = "10" ; 
				break ; 
			case PartialOpusPlugin.Enums.Delay.Delay20ms :
				opusDelay.text = "20" ; 
				break ; 
			case PartialOpusPlugin.Enums.Delay.Delay40ms :
				opusDelay.text = "40" ; 
				break ; 
			case PartialOpusPlugin.Enums.Delay.Delay60ms :
				opusDelay.text = "60" ; 
				break ; 
			default :
				opusDelay.text = "" ; 
				break ; 
			}

			backupVivoxAudioParam_.samplingRate = SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate ; 
			// The sampling rate is shown in Hz. A value outside the five listed cases shows an
			// empty field, which Event1 then skips.
			switch( SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate )
			{
			case PartialOpusPlugin.Enums.SamplingRate.Sampling08000 :
				samplingRate.text = "8000" ; 
				break ; 
			case PartialOpusPlugin.Enums.SamplingRate.Sampling12000 :
				samplingRate.text = "12000" ; 
				break ; 
			case PartialOpusPlugin.Enums.SamplingRate.Sampling16000 :
				samplingRate.text = "16000" ; 
				break ; 
			case PartialOpusPlugin.Enums.SamplingRate.Sampling24000 :
				samplingRate.text = "24000" ; 
				break ; 
			case PartialOpusPlugin.Enums.SamplingRate.Sampling48000 :
				samplingRate.text = "48000" ; 
				break ; 
			default :
				samplingRate.text = "" ; 
				break ; 
			}


			// The flag is shown as 1 or 0, the only two texts Event1 accepts back.
			networkThreadSleepAuto.text = cyvevik.MMVVEngine.networkThreadSleepAuto ? "1" : "0" ; 

			networkThreadSleepBase.text = cyvevik.MMVVEngine.networkThreadSleepBaseMS.ToString() ; 

			return ;
		}


		/// <summary>
		/// Applies each non-empty field in order. A numeric field must hold an integer, because
		/// Int32.Parse throws on other text and the steps after it do not run.
		/// </summary>
		public void Event1()
		{
			if( ( string.IsNullOrEmpty( audibleDistance.text ) == false ) )
			{
				SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.audibleDistance = Int32.Parse( audibleDistance.text ) ; 
			}

			if( ( string.IsNullOrEmpty( conversationalDistance.text ) == false ) )
			{
				SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.conversationalDistance = Int32.Parse( conversationalDistance.text ) ; 
			}

			if( ( string.IsNullOrEmpty( dspBufferSize.text ) == false ) )
			{
				// AudioSettings.Reset restarts Unity's audio system with the edited configuration,
				// which is how the new buffer size is applied.
				AudioConfiguration setting = AudioSettings.GetConfiguration();
				setting.dspBufferSize = Int32.Parse(dspBufferSize.text);
				AudioSettings.Reset(setting);
			}

			if( ( string.IsNullOrEmpty( micFrequency.text ) == false ) )
			{
				SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.micFrequency = Int32.Parse( micFrequency.text ) ; 
			}

			if( ( string.IsNullOrEmpty( opusDelay.text ) == false ) )
			{
				// Only 5, 10, 20, 40 and 60 map to a delay; any other integer, such as 30, is
				// parsed but leaves the current delay unchanged.
				int delay = Int32.Parse(opusDelay.text);
				switch( delay )
				{
				case 5 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay = PartialOpusPlugin.Enums.Delay.Delay5ms ; 
					break ; 
				case 10 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay = PartialOpusPlugin.Enums.Delay.Delay10ms ; 
					break ; 
				case 20 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay = PartialOpusPlugin.Enums.Delay.Delay20ms ; 
					break ; 
				case 40 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay = PartialOpusPlugin.Enums.Delay.Delay40ms ; 
					break ; 
				case 60 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay = PartialOpusPlugin.Enums.Delay.Delay60ms ; 
					break ; 
				default :
					break ; 
				}
			}


			if( ( string.IsNullOrEmpty( samplingRate.text ) == false ) )
			{
				// Only 8000, 12000, 16000, 24000 and 48000 are accepted; for example, 44100 leaves
				// the sampling rate as it was.
				int sr = Int32.Parse(samplingRate.text);
				switch( sr )
				{
				case 8000 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate = PartialOpusPlugin.Enums.SamplingRate.Sampling08000 ; 
					break ; 
				case 12000 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate = PartialOpusPlugin.Enums.SamplingRate.Sampling12000 ; 
					break ; 
				case 16000 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate = PartialOpusPlugin.Enums.SamplingRate.Sampling16000 ; 
					break ; 
				case 24000 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate = PartialOpusPlugin.Enums.SamplingRate.Sampling24000 ; 
					break ; 
				case 48000 :
					SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate = PartialOpusPlugin.Enums.SamplingRate.Sampling48000 ; 
					break ; 
				default :
					break ; 
				}
			}


			if( string.IsNullOrEmpty( networkThreadSleepAuto.text ) == false )
			{
				// Text other than exactly 0 or 1 is ignored, so entering true or 2 changes
				// nothing.
				if( networkThreadSleepAuto.text == "0" || networkThreadSleepAuto.text == "1" )
				{
					cyvevik.MMVVEngine.networkThreadSleepAuto = (networkThreadSleepAuto.text != "0") ; 
				}
			}

			if( string.IsNullOrEmpty( networkThreadSleepBase.text ) == false )
			{
				cyvevik.MMVVEngine.networkThreadSleepBaseMS = Int32.Parse( networkThreadSleepBase.text ) ; 
			}

			// With a Param set, its sound plays first. When isClose is true, the action is handed
			// to Close as its callback; otherwise it runs at once and the popup stays open.
			// Without a Param, the popup just closes.
			if (this.mButtonParam1 != null)
			{
				if (string.IsNullOrEmpty(this.mButtonParam1.se) == false)
				{
					IWAudioManager.Instance.PlaySound(this.mButtonParam1.se, null, null, false);
				}

				if (this.mButtonParam1.isClose)
				{
					Close(() => { this.mButtonParam1.action?.Invoke(); });
				}
				else
				{
					this.mButtonParam1.action?.Invoke();
				}
			}
			else
			{
				Close();
			}
		}


		/// <summary>
		/// Restores the five backed-up values, while the DSP buffer size and the MMVVEngine
		/// thread-sleep settings keep what Event1 last applied. Button handling then follows the
		/// same rules as Event1.
		/// </summary>
		public void Event2()
		{
			SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.audibleDistance = backupVivoxAudioParam_.audibleDistance ; 
			SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.conversationalDistance = backupVivoxAudioParam_.conversationalDistance ;
			SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.micFrequency = backupVivoxAudioParam_.micFrequency ; 
			SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.opusDelay = backupVivoxAudioParam_.opusDelay ; 
			SingletonMonoBehaviour< MMVVServiceManager >.Instance.mmvvAudioParam.samplingRate = backupVivoxAudioParam_.samplingRate ; 


			if (this.mButtonParam2 != null)
			{
				if (string.IsNullOrEmpty(this.mButtonParam2.se) == false)
				{
					IWAudioManager.Instance.PlaySound(this.mButtonParam2.se, null, null, false);
				}

				if (this.mButtonParam2.isClose)
				{
					Close(() => { this.mButtonParam2.action?.Invoke(); });
				}
				else
				{
					this.mButtonParam2.action?.Invoke();
				}
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Callbacks are cleared and bound again on each entry, before the base enter action runs.
		/// </summary>
		protected override IEnumerator EnterAction ()
		{
			eventButton1.ClearCallback();
			eventButton1.Callback = Event1 ; 
			eventButton2.ClearCallback();
			eventButton2.Callback = Event2 ; 
			yield return base.EnterAction();
		}



		/// <summary>
		/// State of the microphone test: the device and looping clip in use, the last read
		/// position, and a counter of samples per second.
		/// </summary>
		private class MicrophoneTestInfo
		{
			public bool isPlaying = false ; 
			public string currentMicDevice = null ; 
			
			public int lastMicPos = 0 ; 
			public AudioClip audioClip = null ; 
			public int micFrequency ; 

			public uint sampleNumPrev = 0 ; 
			public uint sampleNum = 0 ; 
			public float[] datas = null ;

			public float updateTime = 0.0f ; 
			/// <summary>
			/// Rolls the counter over once per second of frame time. When updateTime passes 1, the
			/// finished count moves to sampleNumPrev, counting restarts, and the leftover time is
			/// kept. With 0.4 s frames, updateTime goes 0.4, 0.8, 1.2, rolls over and continues
			/// from 0.2.
			/// </summary>
			public void Update()
			{
				updateTime += Time.deltaTime ; 
				if( updateTime > 1.0f )
				{
					updateTime -= 1.0f ; 
					sampleNumPrev = sampleNum ; 
					sampleNum = 0 ; 
				}
			}
		}
		private MicrophoneTestInfo microphoneTestInfo_ = new MicrophoneTestInfo() ;

		public void Update()
		{
			// Runs only while a test is recording with a clip.
			if( microphoneTestInfo_ != null && microphoneTestInfo_.isPlaying == true && microphoneTestInfo_.audioClip != null )
			{
				int micpos = Microphone.GetPosition( microphoneTestInfo_.currentMicDevice );
				// Samples captured since the last frame; the value is negative when the recording
				// position has wrapped round the looping clip.
				int dt = ( micpos - microphoneTestInfo_.lastMicPos ) ; 

				int audioClipDatasNum = (microphoneTestInfo_.audioClip.samples * microphoneTestInfo_.audioClip.channels);
				// The copy buffer holds samples times channels and is reallocated only when that
				// size changes.
				if( microphoneTestInfo_.datas == null || microphoneTestInfo_.datas.Length != audioClipDatasNum )
				{
					microphoneTestInfo_.datas = new float[audioClipDatasNum];
				}

				if( microphoneTestInfo_.datas.Length > 0 )
				{
					microphoneTestInfo_.audioClip.GetData(microphoneTestInfo_.datas, 0);
				}

				if( dt != 0 && microphoneTestInfo_.datas.Length > 0 )
				{
					// The clip is one second long at micFrequency, so its length in samples is
					// micFrequency, and a wrap counts the tail plus the new head. At 24000 Hz,
					// moving from 23000 to 500 adds 1000 + 500 = 1500.
					if( dt < 0 )
					{
						int dt2 = ( microphoneTestInfo_.micFrequency - microphoneTestInfo_.lastMicPos ) ; 

						microphoneTestInfo_.sampleNum += (uint)dt2 ; 
						microphoneTestInfo_.sampleNum += (uint)micpos ; 
					}
					else if( dt > 0 )
					{
						microphoneTestInfo_.sampleNum += (uint)dt ; 
					}
				}

				microphoneTestInfo_.lastMicPos = micpos ; 

				microphoneTestInfo_.Update() ; 
				// Shows the count for the last full second; for a microphone capturing at the
				// requested rate, it is near micFrequency.
				microphoneTest.text = microphoneTestInfo_.sampleNumPrev.ToString() ; 
			}
		}


		/// <summary>
		/// The Reset_ methods only write default text into their fields; the values take effect
		/// when Event1 runs.
		/// </summary>
		public void Reset_AudibleDistance()
		{
			audibleDistance.text = ( (int)6 ).ToString() ; 
		}

		public void Reset_ConversationalDistance()
		{
			conversationalDistance.text = ( (int)4 ).ToString() ; 
		}

		public void Reset_ChannelSwitchGrid()
		{
		}

		public void Reset_ChannelSwitchDistance()
		{
		}

		public void Reset_DspBufferSize()
		{
			dspBufferSize.text = "1024" ;  // 初期値
		}

		public void Reset_MicFrequency()
		{
			micFrequency.text = ( (int)24000 ).ToString() ; 
		}

		public void Reset_OpusDelay()
		{
			opusDelay.text = "40" ; 	// 初期値
		}

		public void Reset_SamplingRate()
		{
			samplingRate.text = "24000" ; 	// 初期値
		}

		public void Reset_NetworkThreadSleepAuto()
		{
			networkThreadSleepAuto.text = "1" ; 
		}

		public void Reset_NetworkThreadSleepBase()
		{
			networkThreadSleepBase.text = ( (int)10 ).ToString() ; 
		}


		/// <summary>
		/// Toggles the test. Stopping ends the recording and clears the clip and device. Starting
		/// uses the first listed device and does nothing when there are no devices.
		/// </summary>
		public void PlayStop_MicrophoneTest()
		{
			if( microphoneTestInfo_ == null )
			{
				return ; 
			}

			if( microphoneTestInfo_.isPlaying == true )
			{
				if( string.IsNullOrEmpty( microphoneTestInfo_.currentMicDevice ) == false )
				{
					if( microphoneTestInfo_.audioClip != null )
					{
						Microphone.End( microphoneTestInfo_.currentMicDevice ) ; 
						microphoneTestInfo_.audioClip = null ; 
					}
					microphoneTestInfo_.currentMicDevice = null ; 
				}

				microphoneTest_PlayStop.text = "Play" ; 
				microphoneTestInfo_.isPlaying = false ; 
			}
			else
			{
				var devices = Microphone.devices;
				if( devices == null || devices.Length == 0 )
				{
					return ; 
				}

				microphoneTestInfo_.sampleNum = 0 ; 
				microphoneTestInfo_.sampleNumPrev = 0 ; 
				microphoneTestInfo_.updateTime = 0 ; 
				// The mic frequency field must hold an integer here, and its value also sets the
				// clip length in samples that Update uses.
				microphoneTestInfo_.micFrequency = Int32.Parse( micFrequency.text );
				microphoneTestInfo_.currentMicDevice = devices[ 0 ] ;
				// A looping one-second clip; Update relies on this length when it handles the
				// wrap.
				microphoneTestInfo_.audioClip = Microphone.Start( microphoneTestInfo_.currentMicDevice , true, 1 , microphoneTestInfo_.micFrequency ); 

				iPhoneSpeaker.ForceToSpeaker();

				// Spins until Microphone.GetPosition reports a non-negative position, blocking the
				// frame until then, so that Update starts counting from a real position.
				while( true )
				{
					microphoneTestInfo_.lastMicPos = Microphone.GetPosition( microphoneTestInfo_.currentMicDevice ); 
					if( microphoneTestInfo_.lastMicPos >= 0 )
					{
						break ; 
					}
				}

				microphoneTest_PlayStop.text = "Stop" ; 
				microphoneTest.text = "" ; 
				microphoneTestInfo_.isPlaying = true ; 
			}
		}
	}
}
