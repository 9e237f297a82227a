/*
 * Plays a list of audio clips as one continuous timeline on every AudioSource in setAudioList_.
 * MakeTimeTable turns the playlist, or one one-shot clip, into cumulative end times. PlaySound
 * maps a shared start time and the current time to a clip and an offset within it. OnUpdateExec
 * then advances currentTime_ each frame, switches clips as each end time passes and wraps around
 * when looping. If PlaySound runs before a table exists, it stores the request, and ReservedPlay
 * replays it later. StartSoundHolder starts a coroutine that waits for all sources to stop and
 * then calls the static _playNextCall.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using IwSdk.Common;
using IwSdk.Component.Gimmick.Action;
using Constant = IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
	/// <summary>
	/// オーディオ再生
	/// </summary>
	public class IW_Sound : IW_GimmickBase
	{

		public enum eSET_TYPE {
			PLAY = 0,
			PAUSE,
			STOP,
			VOLUME,
			NEXT,
			PREV,
			ONESHOT,
			NONE,
			// A further value the app uses.
			VIDEO_PLAYER,
		}

		[SerializeField] public bool isLoopSound_;

		[SerializeField] public List<AudioSource> setAudioList_ = new List<AudioSource>();

		[SerializeField] public	List<AudioClip> soundClipList_ = new List<AudioClip>();
		List<AudioClip> oneShotClipList_ = new List<AudioClip>();

		List<float> soundTimeTable_ = new List<float>();
		enum TableType{
			None = 0,
			List,
			Single,
		}
		TableType tableType_;
		float soundTotalLength_ = 0;

		public int PlaySoundIdx {
			get { return playSoundIdx_; }
			set { playSoundIdx_ = value; }
		}
		int playSoundIdx_;

		bool isLoop_ = false;

		float currentTime_ = -1.0f;		// 現在経過時間
		int   currentIndex_ = -1;		// 現在のインデックス

		public int CurrentIndex {
			get { return currentIndex_; }
			set { currentIndex_ = value; }
		}

		float volume_ = -1.0f;

		public float PauseTime {
			get { return pauseTime_; }
			set { pauseTime_ = value; }
		}
		float pauseTime_  = -1.0f;

		public float Volume {
			get { return volume_; }
			set { volume_ = value; }
		}

		public double AcceptTime { get { return acceptTime_; } }
		public float  CurrentTime  { get { return currentTime_;  } }
		double acceptTime_;

		public uint SinglePlaySerialId {
			get { return singlePlaySerialId_; }
			set { singlePlaySerialId_ = value; }
		}
		uint singlePlaySerialId_ = 0;

		public bool IsReceive {
			get { return isReceive_; }
			set { isReceive_ = value; }
		}

		bool isReceive_ = false;

		public bool ClipPlayStartMode {
			get { return clipPlayStartMode_; }
			set { clipPlayStartMode_ = value; }
		}

		bool clipPlayStartMode_ = false;

		public bool IsLoopPlayed { get { return isLoop_; } set { isLoop_ = value; } }

		double reserveStartTime_;

		int reserveAssign_;
		bool reserveLoop_;

		public void ResetReserveStartTime(){
			reserveStartTime_ = (double)0;
		}

		/// <summary>
		/// Gives where the current clip starts on the timeline: 0 for the first clip, otherwise the
		/// previous entry's end time, and -1 when nothing is playing. E.g. a table of {3, 8, 12} at
		/// index 2 gives 8.
		/// </summary>
		public float CurrentSectionStartTime {
			get {
				if ( this.soundTimeTable_ != null && 0 <= this.currentIndex_ && this.currentIndex_ < this.soundTimeTable_.Count ) {
					if ( this.currentIndex_ == 0 ) return 0.0f;
					return this.soundTimeTable_[this.currentIndex_-1];
				}
				return -1.0f;
			}
		}

		protected override void OnReset()
		{
			base.OnReset();

			isLoopSound_        = true;
			setAudioList_       = new List<AudioSource>();
			soundClipList_	    = new List<AudioClip>();

		}

		/// <summary>
		/// A non-empty one-shot list takes priority over the playlist, which matches a Single
		/// table.
		/// </summary>
		public List<AudioClip> GetAudioClips()
		{
			if ( oneShotClipList_.Count > 0 ) {
				return oneShotClipList_;
			}
			return soundClipList_;
		}

		/// <summary>
		/// テーブル作成が必要か判定する
		/// </summary>
		public bool NeedTableChange(bool isSingle)
		{
			// A single clip always needs a rebuild. A playlist needs one only when the current
			// table is not already a list.
			if ( isSingle ) {
				return true;
			}
			if ( tableType_ != TableType.List ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// テーブルを作成する
		/// </summary>
		public void MakeTimeTable(AudioClip single = null)
		{
			// In single mode the table has one entry, the clip length, and the one-shot list holds
			// just that clip.
			if ( single != null ) {
				{
					oneShotClipList_.Clear();
					oneShotClipList_.Add(single);
				}
				soundTimeTable_.Clear();
				soundTotalLength_   = single.length;
				soundTimeTable_.Add(soundTotalLength_);
				tableType_ = TableType.Single;
				return;
			}

			// Once a list table is built it is kept. Rebuilding it clears the one-shot list, so
			// GetAudioClips returns the playlist again.
			if ( tableType_ != TableType.List ) {
				oneShotClipList_.Clear();

				soundTimeTable_.Clear();
				soundTotalLength_ = 0.0f;
				// Null clips are skipped, so table indices count only the non-null clips, and
				// ClipListIndex maps them back. E.g. clips of 3 s, null and 5 s give {3, 8}.
				foreach( var clip in soundClipList_ ) {
					if ( clip == null ) continue;
					soundTotalLength_ += clip.length;
					soundTimeTable_.Add(soundTotalLength_);
				}
				// With no usable clips the total stays 0 and the type does not become List. The
				// next call then rebuilds, and PlaySound keeps reserving.
				if ( soundTotalLength_ != 0 ) {
					Debug.Log("IW_Sound:Listテーブル作成完了 " + soundTotalLength_);
					tableType_ = TableType.List;
				}
			}
		}

		protected override void OnUpdateExec(){
			base.OnUpdateExec();
			// Sources that are idle (-1) or paused (PauseTime >= 0) are not advanced.
			if ( currentIndex_ < 0 ) return;
			if ( PauseTime >= 0.0f ) return;

			currentTime_ += Time.deltaTime;

			float retTime = 0.0f;
			// When the current clip ends, playback moves to the next index. Past the last index,
			// looping wraps the time into the total length and finds the matching clip and offset;
			// without looping, the state goes idle.
			if ( soundTimeTable_[currentIndex_] <= currentTime_ ) {
				currentIndex_ += 1;
				if( currentIndex_ >= soundTimeTable_.Count ) {
					if ( isLoop_ ) {
						// E.g. with a total of 12 and a time of 12.02, this gives 0.02, which
						// GetPlayIndex maps to index 0 with an offset of 0.02.
						while( currentTime_ > soundTotalLength_ ) {
							currentTime_ -= soundTotalLength_;
						}
						// マイナスは０に収めておきます
						if( currentTime_ < 0 ) {
							currentTime_ = 0.0f;
						}

						float ret;
						currentIndex_ = GetPlayIndex(currentTime_,out ret);
						retTime = ret;
					}
					else {
						currentIndex_ = -1;
						currentTime_  = -1.0f;
					}
				}

				if ( currentIndex_ >= 0 ) {
					PlayInside(currentIndex_,retTime);
				}
			}
		}

		/// <summary>
		/// Returns the first index whose end time is after second, along with the offset from that
		/// clip's start. E.g. {3, 8, 12} and 5.5 give index 1 and offset 2.5. A time at or past the
		/// last end gives index 0 and offset 0.
		/// </summary>
		int GetPlayIndex(float second,out float retTime)
		{
			retTime    = (float)0;
			int   ret  = 0;
			float tmp  = (float)0;
			for ( int i = 0 ; i < soundTimeTable_.Count ; i++ ) {
				if ( second < soundTimeTable_[i] ) {
					ret     = i;
					retTime = second - tmp;
					break;
				}
				tmp = soundTimeTable_[i];
			}

			return ret;
		}

		/// <summary>
		/// 予約再生
		/// </summary>
		public bool ReservedPlay(double currentTime)
		{
			var ret = false;
			// A reservation exists only when the stored start time is positive. MakeTimeTable runs
			// first so PlaySound can find a table, and the reservation is cleared whether or not
			// playback starts.
			if ( reserveStartTime_ > 0 ) {
				MakeTimeTable();
				ret = PlaySound(reserveStartTime_,currentTime,reserveAssign_,reserveLoop_);
				reserveStartTime_ = (double)0;
			}
			return ret;
		}

		public bool IsReservedPlay()
		{
			return reserveStartTime_ > (double)0;
		}

		/// <summary>
		/// オーディオ再生をおこなう
		/// assignは0ベースの配列
		/// </summary>
		public bool PlaySound(double startTime,double currentTime,int assign,bool loop)
		{
			// No table has been built yet, so the request is stored for ReservedPlay and the call
			// reports failure.
			if ( soundTotalLength_ == 0.0f ) {
				Debug.Log("IW_Sound:UnCall MakeTimeTable");
				reserveStartTime_ = startTime;
				reserveAssign_    = assign;
				reserveLoop_      = loop;
				return false;
			}
			reserveStartTime_ = (double)0;

			if ( assign < 0 || soundTimeTable_.Count <= assign ) {
				Debug.LogError("IW_Sound:Assign Error " + assign);
				return false;
			}

			isLoop_ = loop;

			// This is where clip assign starts on the timeline. Playback begins that far in, plus
			// the time elapsed since startTime.
			float assignEndTime = 0;
			if ( assign != 0 ) {
				assignEndTime = soundTimeTable_[assign-1];
			}

			float retTime = -1.0f;
			// If startTime is still in the future, the elapsed time is held at 0, so the clip
			// starts from its beginning.
			if ( currentTime - startTime >= 0.0f ) {
				retTime = (float)(currentTime - startTime);
			}
			else {
				retTime = 0.0f;	// 再生まで時間あり
			}

			// Past the end, looping wraps by a modulo in hundredths of a second. E.g. a total of
			// 12 and a position of 26.5 give 2650 % 1200 = 250, which is 2.5 s. Without looping,
			// playback stops.
			if ( (retTime+assignEndTime) >= soundTotalLength_ ) {
				if ( isLoop_ ) {
					ulong local = (ulong)((retTime+assignEndTime) * 100.0);
					ulong sutl  = (ulong)(soundTotalLength_ * 100.0f);
					ulong calcl = local%sutl;
					retTime     = (float)calcl/100.0f;
				}
				else {
					retTime = -1.0f;	// 終わり
				}
			}
			else {
				retTime = retTime + assignEndTime;
			}

			if ( retTime >= (float)0 ) {
				var i = GetPlayIndex(retTime,out float second);

				if ( 0 <= i && i < GetAudioClips().Count ) {
					foreach( var audioSrc in setAudioList_ ) {
						PlayInside(i,second);
					}

					currentTime_  = retTime;
					currentIndex_ = i;
					acceptTime_   = startTime;
				}
				else {
					UnityEngine.Debug.LogError("IW_Sound:index error");
					retTime = -1.0f;
				}
			}

			// On an end or an index error, every source is stopped and the state is set to idle
			// (-1).
			if ( retTime < (float)0 ) {
				foreach( var audioSrc in setAudioList_ ) {
					audioSrc.Stop();
				}
				currentTime_   = -1.0f;
				currentIndex_  = -1;
			}

			return retTime >= (float)0 ? true : false;;

		}

		/// <summary>
		/// 単体ワンショット再生
		/// </summary>
		public void PlaySingleSound()
		{
			PlayInside(0,0.0f);
		}

		/// <summary>
		/// Each source gets the clip and the seek time, with loop turned off. Looping is done by
		/// OnUpdateExec, not by the AudioSource.
		/// </summary>
		private void PlayInside(int index,float time)
		{
			foreach( var src in setAudioList_ ) {
				src.clip = GetAudioClips()[ClipListIndex(index)];
				src.time = time;
				src.loop = false;
				src.Play();
			}
		}


		/// <summary>
		/// Maps a time table index to the playlist index, skipping null clips.
		/// </summary>
		private int ClipListIndex(int index)
		{
			// A one-shot list holds one clip, so the index is used as is. E.g. a playlist of a,
			// null, b with index 1 returns 2. An index past the non-null clips is returned
			// unchanged.
			if ( oneShotClipList_.Count > 0 ) return index;
			int n = index;
			for ( int i = 0 ; i < soundClipList_.Count ; i++ ) {
				if ( soundClipList_[i] == null ) continue;
				if ( n == 0 ) return i;
				n -= 1;
			}
			return index;
		}

		public delegate void NextSoundListPlay(IW_Sound gmk);
		public static NextSoundListPlay _playNextCall = null;

		bool isListPlayCheck = false;

		public bool IsListPlaycheck {
			get { return isListPlayCheck; }
			set { isListPlayCheck = value; }
		}

		#region リスト再生

		/// <summary>
		/// パフォーマンスのため、独自注入開始
		/// </summary>
		public IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange soundGimmickAction;
		public IwSdk.Component.Gimmick.IW_GimmickSynchronize soundGimmickSynchronize;

		Coroutine checkPlayCoroutine_ = null;
		public void StartSoundHolder()
		{
			// Searches the children, inactive ones included, for audio change actions of type NONE
			// and links each one back to this sound. If several match, the last one found is kept.
			if ( soundGimmickAction == null ) {
				IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange[] acts = base.gameObject.GetComponentsInChildren<IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange>(true);
				foreach(var act in acts ) {
					if ( act == null ) continue;
					if ( act._setType == eSET_TYPE.NONE ) {
						soundGimmickAction           = act;
						soundGimmickAction._soundData = this;
					}
				}
			}
			isListPlayCheck = false;
			StartCoroutine(CheckPlayAudio());

			// ホルダーの回収を開始
			soundGimmickSynchronize = GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
			if ( soundGimmickSynchronize == null ) return;

			// These handlers try to claim the holder role when the entity id changes or the holder
			// changes.
			soundGimmickSynchronize.OnEntityIDChanged += TryGetSoundHolder;
			soundGimmickSynchronize.OnHolderChanged += SoundHolderChange;
		}

		void TryGetSoundHolder(IW_GimmickSynchronize sync)
		{
			// The holder is claimed only when no positive HolderID is set.
			if ( sync.HolderID > 0 ) return;
			IW_GimmickSynchronize.SetHolder(sync);
		}

		void SoundHolderChange(IW_GimmickSynchronize sync)
		{
			// 回収を試みる
			if ( soundGimmickSynchronize.HolderID == 0 ) {
				TryGetSoundHolder(soundGimmickSynchronize);
			}
		}

		/// <summary>
		/// サウンドギミック
		/// </summary>
		void SetSoundGimmick()
		{
			// When no action is linked yet, this builds an OnInteract trigger with a ChangeSound
			// action of type NONE and links it to this sound.
			if ( soundGimmickAction != null ) {
				return;
			}

			var trigger = MakeTriggerCluster(Constant.IW_GimmickTriggerType.OnInteract);
			if ( trigger != null ) {
				var actTri = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if ( actTri != null ) {
					var act  = actTri.MakeActionCluster(Constant.IW_GimmickActionType.ChangeSound);
					if ( act != null ) {
						var gmk = act.GetComponent<IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange>();
						if ( gmk != null ) {
							gmk._setType   = IW_Sound.eSET_TYPE.NONE;
							gmk._soundData = this;

							soundGimmickAction = gmk;

						}
					}
				}
			}
		}

		IEnumerator CheckPlayAudio()
		{
			yield return new WaitForEndOfFrame();

			while ( true ) {

				// While list checking is off, or while networked and this client is not the
				// holder, the loop polls every 0.25 s.
				if (    isListPlayCheck == false
					|| (    this.CastType != Constant.IW_CastType.Local
						&& IwSdk.Component.Gimmick.IW_GimmickSynchronize.IsHolder(soundGimmickSynchronize) == false )
					) {
					yield return new WaitForSeconds(0.25f);
					continue;
				}

				// Waits frame by frame until every source is stopped or destroyed. With no
				// sources, it waits a single frame.
				int max = setAudioList_.Count;
				int cnt = 0;
				if ( max == 0 ) yield return new WaitForEndOfFrame();
				while( cnt < max ) {
					yield return new WaitForEndOfFrame();
					cnt = 0;
					foreach(var audioSrc in setAudioList_) {
						if ( audioSrc == null || audioSrc.isPlaying == false ) cnt += 1;
					}
				}

				// The conditions are checked again after the wait because they may have changed
				// during playback. The next track is requested only in local cast or by the
				// holder.
				if ( isListPlayCheck ) {
					if ( this.CastType != Constant.IW_CastType.Local ) {
						if ( IwSdk.Component.Gimmick.IW_GimmickSynchronize.IsHolder(soundGimmickSynchronize) == false ) {
							continue;
						}
					}

					// 再生要求
					if ( _playNextCall != null ) {
						_playNextCall(this);
					}
				}

			}
		}

		#endregion
	}
}
