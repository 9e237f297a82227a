/*
 * Sends and applies the state of slide, sound, text, texture and URL gimmicks, either directly on
 * this client or through the gimmick synchronizer. Send methods pack values at fixed byte offsets
 * with MrsGen into a buffer sized by GetSynchroDataSize and pass it to SendSynchronize. The
 * matching receive method reads the same offsets back and calls the same apply method used locally
 * (SetSlideData, SetSoundData, SetText, SetTexture or SetURL), so any change to one side's offsets
 * must be made on the other. Sound shares audioChangeActionList_, which SetSoundData searches by
 * serial id, and recieveSoundGimmickTime; URL sends reuse the buffSetURL buffer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using Delta.VtClient.VrIndex;
using Delta.VtClient;
using IwSdk.Common.Constant;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Moves an IW_Slide from syncViewIdx_ by one step of type_ and, only when the index
        /// changes, swaps the sprite and rescales it. Index -1 means no slide is shown. Nothing
        /// happens when gmk_ is null, has no slides, or has no sprite renderer.
        /// </summary>
        private void SetSlideData(IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE type_, IwSdk.Component.Gimmick.Gadget.IW_Slide gmk_, int syncViewIdx_)
        {
            if (gmk_ == null)
            {
                return;
            }

            if (gmk_.slideList_.Count < 1 || gmk_.spriteView_ == null)
            {
                return;
            }

            // The given index becomes the base for the step, so the same syncViewIdx_ and type_
            // always lead to the same new index whatever SlideIdx held before.
            gmk_.SlideIdx = syncViewIdx_;
            int currentIdx = gmk_.SlideIdx;
            int oldIdx = currentIdx;
            int slideCount = gmk_.slideList_.Count;
            bool isLoop = gmk_.slideImageLoop_;

            switch (type_)
            {
                case IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE.FIRST:
                    // FIRST toggles: from hidden (-1) it shows slide 0, from any shown slide it
                    // hides. SlideIdx 3 gives -1, and -1 gives 0.
                    currentIdx = (currentIdx < 0) ? 0 : -1;
                    break;
                case IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE.NEXT:
                    // NEXT and BACK do nothing while the slide is hidden (negative index).
                    if (currentIdx >= 0)
                    {
                        // On the last slide NEXT wraps to 0 when looping and otherwise stays put.
                        // With 5 slides at index 4: loop gives 0, no loop gives 4, which equals
                        // oldIdx and so redraws nothing.
                        currentIdx = (currentIdx >= (slideCount - 1)) ? (isLoop ? 0 : currentIdx) : ++currentIdx;
                    }
                    break;
                case IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE.BACK:
                    if (currentIdx >= 0)
                    {
                        // On the first slide BACK wraps to the last slide when looping, otherwise
                        // stays. With 5 slides at index 0 and loop on, the result is 4.
                        currentIdx = (currentIdx > 0) ? --currentIdx : (isLoop ? (slideCount - 1) : currentIdx);
                    }
                    break;
                case IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE.WAIT:
                    // WAIT always hides the slide.
                    currentIdx = -1;
                    break;
                // STILL keeps the index, so the change check below skips any redraw.
                case IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE.STILL:
                    break;
                default:
                    break;
            }

            if (currentIdx != oldIdx && gmk_.spriteView_ != null)
            {
                Vector2 texSize = Vector2.zero;

                // The new index is stored before branching, so a hidden state is remembered as
                // well.
                gmk_.SlideIdx = currentIdx;

                float scaleInMesh = 1.0f;

                // A negative index clears the sprite and resets the scale instead of reading
                // slideList_.
                if (currentIdx < 0)
                {
                    SpriteRenderer spriteView = gmk_.spriteView_;

                    spriteView.sprite = null;
                    spriteView.transform.localScale = Vector2.one;
                    return;
                }else{
                    SpriteRenderer spriteView = gmk_.spriteView_;
                    IwSdk.Component.Gimmick.Gadget.IW_Slide.CSlideData slideData = gmk_.slideList_[currentIdx];

                    spriteView.sprite = slideData.viewImageSprite_;
                    float scaleRate = 1.0f;
                    // Fits the texture inside the background's world scale. It first fits along
                    // the shorter side of the background and, if the other side would then
                    // overflow, fits along that side instead.
                    if (gmk_.slideBG_ != null && gmk_.slideImageRate_)
                    {
                        Vector3 scaleInWorld = gmk_.slideBG_.transform.lossyScale;
                        bool axisInverse = (scaleInWorld.y < scaleInWorld.x);

                        texSize = new Vector2(spriteView.sprite.texture.width, spriteView.sprite.texture.height);
                        float xRate = (1.0f / texSize.x);
                        float yRate = (1.0f / texSize.y);
                        // Width times its reciprocal is 1, so these limits equal scaleInWorld.x
                        // and scaleInWorld.y.
                        float limitWidthUnit = texSize.x * xRate * scaleInWorld.x;
                        float limitHeightUnit = texSize.y * yRate * scaleInWorld.y;
                        // Example: background lossyScale (4,2), texture 1920x1080. Height is
                        // smaller, so scaleInMesh 2 and rate 1/1080; the width 1920/1080*2 ≈ 3.56
                        // fits under 4, so the height fit stays.
                        if (axisInverse)
                        {
                            scaleInMesh = scaleInWorld.y;
                            slideData.viewImageRate_ = yRate;
                            if (limitWidthUnit < texSize.x * yRate * scaleInMesh)
                            {
                                scaleInMesh = scaleInWorld.x;
                                slideData.viewImageRate_ = xRate;
                            }
                        }
                        else
                        {
                            scaleInMesh = scaleInWorld.x;
                            slideData.viewImageRate_ = xRate;
                            // Example: background (2,3), texture 1000x500. Width fit gives
                            // scaleInMesh 2 and rate 1/1000; height 500/1000*2 = 1 fits under 3,
                            // so the width fit stays.
                            if (limitHeightUnit < texSize.y * xRate * scaleInMesh)
                            {
                                scaleInMesh = scaleInWorld.y;
                                slideData.viewImageRate_ = yRate;
                            }
                        }
                        scaleRate = slideData.viewImageRate_;
                        // The stored rate is multiplied by 100 before it becomes the scale; in the
                        // first example it becomes 100/1080 ≈ 0.0926, giving localScale ≈ 0.185.
                        slideData.viewImageRate_ = slideData.viewImageRate_ * 100.0f;
                    }else{
                        // Without a background or with slideImageRate_ off, rate and scaleInMesh
                        // both stay 1, so the sprite gets scale (1,1,1).
                        slideData.viewImageRate_ = 1.0f;
                    }
                    scaleRate = scaleRate * scaleInMesh;
                    // X and Y get the same factor, so the image keeps its aspect ratio.
                    spriteView.transform.localScale = new Vector3(slideData.viewImageRate_ * scaleInMesh, slideData.viewImageRate_ * scaleInMesh, 1.0f);
                }
            }
        }

        /// <summary>
        /// Runs the same fit as SetSlideData's background branch for texSize against scaleRef's
        /// world scale and returns rate*100*scaleInMesh. With no scaleRef it returns 1. Example:
        /// texSize (1000,500), scaleRef (2,3) gives 0.001*100*2 = 0.2.
        /// </summary>
        private float GetScaleByMesh(Vector2 texSize, GameObject scaleRef)
        {
            float scaleInMesh = 1.0f;
            float rate = 1.0f;
            if (scaleRef != null)
            {
                Vector3 scaleInWorld = scaleRef.transform.lossyScale;
                bool axisInverse = (scaleInWorld.y < scaleInWorld.x);

                float xRate = (1.0f / texSize.x);
                float yRate = (1.0f / texSize.y);
                float limitWidthUnit = texSize.x * xRate * scaleInWorld.x;
                float limitHeightUnit = texSize.y * yRate * scaleInWorld.y;
                if (axisInverse)
                {
                    scaleInMesh = scaleInWorld.y;
                    rate = yRate;
                    if (limitWidthUnit < texSize.x * yRate * scaleInMesh)
                    {
                        scaleInMesh = scaleInWorld.x;
                        rate = xRate;
                    }
                }
                else
                {
                    scaleInMesh = scaleInWorld.x;
                    rate = xRate;
                    if (limitHeightUnit < texSize.y * xRate * scaleInMesh)
                    {
                        scaleInMesh = scaleInWorld.y;
                        rate = yRate;
                    }
                }
                rate *= 100.0f;
            }else{
                rate = 1.0f;
            }
            return rate * scaleInMesh;
        }

        /// <summary>
        /// Outside a room the step is applied at once from the current SlideIdx; inside a room it
        /// is only sent through SendSlideSyncData, broadcast when the slide's CastType is
        /// CAST_BROADCAST. STILL is dropped because it never changes the index.
        /// </summary>
        public void SyncSlideToDataOnlySend(IwSdk.Component.Gimmick.IW_GimmickSynchronize sync, IwSdk.Component.Gimmick.Gadget.IW_Slide gmk, IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE type)
        {
            if (sync == null || gmk == null || type == IwSdk.Component.Gimmick.Gadget.IW_Slide.eSLIDE_TYPE.STILL)
            {
                return;
            }

            if (IWClient.Instance.inRoom == false)
            {
                SetSlideData(type, gmk, gmk.SlideIdx);
            }else{
                SendSlideSyncData(gmk, type, gmk.CastType == IW_CastType.CAST_BROADCAST);
            }
        }

        /// <summary>
        /// Write-only; SetSoundData looks up single-play clips in this list by serial id.
        /// </summary>
        public List<IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange> AudioChangeActionList
        {
            set
            {
                audioChangeActionList_ = value;
            }
        }

        /// <summary>
        /// After this, SetSoundData finds no clip for any serial id.
        /// </summary>
        private void ExitChangeSound()
        {
            audioChangeActionList_ = null;
        }

        /// <summary>
        /// Works out the sound state an audio action leads to, starting from the gimmick's current
        /// values, without applying it. sendAction stays NONE when the action changes nothing.
        /// </summary>
        private void InterpretSoundAction(
                IwSdk.Component.Gimmick.Gadget.IW_Sound soundGimmck
                , IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange audioAction
                , out int currentPlayIdx
                , out double playStartTime
                , out float setVolume
                , out float pauseTime
                , out uint singleId
                , out bool isLoop
                , out IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE sendAction
                , out bool startPlay)
        {
            currentPlayIdx = soundGimmck.CurrentIndex;
            playStartTime = soundGimmck.AcceptTime;
            setVolume = soundGimmck.Volume;
            pauseTime = soundGimmck.PauseTime;
            singleId = soundGimmck.SinglePlaySerialId;
            isLoop = soundGimmck.IsLoopPlayed;
            startPlay = soundGimmck.ClipPlayStartMode;
            sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.NONE;

            // A null clip list counts as zero clips.
            int soundCount = soundGimmck.GetAudioClips() == null ? 0 : soundGimmck.GetAudioClips().Count;

            switch (audioAction._setType)
            {
                case IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY:
                    // An out-of-range index falls back to clip 0; with 3 clips, index 5 plays clip
                    // 0.
                    if (0 <= audioAction._index && audioAction._index < soundCount)
                    {
                        currentPlayIdx = audioAction._index;
                    }else{
                        currentPlayIdx = 0;
                    }
                    pauseTime = -1.0f;      // ポーズ解除
                    playStartTime = IWTime.CurrentTime;
                    // An action with its own clip becomes a single play tagged with its SerialId,
                    // taking loop and start mode from the action; without a clip, serial 0 means
                    // list playback with the gimmick's loop setting.
                    singleId = (audioAction._setAudioClip == null) ? (uint)0 : audioAction.SerialId;
                    isLoop = (audioAction._setAudioClip == null) ? soundGimmck.isLoopSound_ : audioAction._setClipLoop;
                    startPlay = (audioAction._setAudioClip == null) ? false : audioAction._clipPlayStart;
                    sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
                    break;

                case IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.NEXT:
                    // NEXT and PREV act only during list playback (singleId 0); during a single
                    // clip they leave everything and return NONE.
                    if (singleId == 0)
                    {
                        currentPlayIdx = currentPlayIdx + 1;
                        // With 3 clips at index 2, NEXT reaches 3: looping restarts at 0 with
                        // PLAY, otherwise it becomes STOP with index -1.
                        if (soundCount <= currentPlayIdx)
                        {
                            if (soundGimmck.isLoopSound_)
                            {
                                currentPlayIdx = 0;
                                sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
                                playStartTime = IWTime.CurrentTime;
                            }else{
                                sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.STOP;
                                currentPlayIdx = -1;
                            }
                        }
                        else
                        {
                            sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
                            playStartTime = IWTime.CurrentTime;
                        }
                    }
                    break;

                case IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PREV:
                    if (singleId == 0)
                    {
                        currentPlayIdx = currentPlayIdx - 1;
                        // PREV below 0 wraps to the last clip when looping (index 2 for 3 clips),
                        // otherwise it becomes STOP with index -1.
                        if (currentPlayIdx < 0)
                        {
                            if (soundGimmck.isLoopSound_)
                            {
                                currentPlayIdx = soundCount - 1;
                                sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
                                playStartTime = IWTime.CurrentTime;
                            }else{
                                sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.STOP;
                                currentPlayIdx = -1;
                            }
                        }
                        else
                        {
                            sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
                            playStartTime = IWTime.CurrentTime;
                        }
                    }
                    break;

                case IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PAUSE:
                    // PAUSE toggles and only while a clip index is set. A negative pauseTime means
                    // playing, so the current position is stored as the pause point.
                    if (0 <= currentPlayIdx)
                    {
                        if (pauseTime < 0.0f)
                        {
                            pauseTime = soundGimmck.CurrentTime;
                            sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PAUSE;
                        }
                        else
                        {
                            // Resuming moves the start time back by the time already played in the
                            // current section. Paused at 42.0 in a section starting at 30.0 gives
                            // 12 s played; at time 1000 the new start is 988.
                            float playTime = pauseTime - soundGimmck.CurrentSectionStartTime;
                            pauseTime = -1.0f;
                            playStartTime = IWTime.CurrentTime - playTime;
                            sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
                        }
                    }
                    break;

                case IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.STOP:
                    currentPlayIdx = -1;
                    pauseTime = -1.0f;
                    sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.STOP;
                    break;

                case IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.VOLUME:
                    // VOLUME changes only the volume; every other output keeps the current value.
                    setVolume = audioAction._setVolume;
                    sendAction = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.VOLUME;
                    break;
            }
        }

        /// <summary>
        /// Packs a full sound state into a SOUND buffer: flag at 0, volume at 1, loop at 5, start
        /// time at 6, index at 14, pause time at 18, serial at 22, action byte at 26, start mode at
        /// 27 and a zero int at 28, so the buffer must hold at least 32 bytes. Nothing is sent when
        /// obj has no synchronizer.
        /// </summary>
        private void SendSyncSoundData(GameObject obj, float setVolume, bool isLoop, double playStartTime, int currentPlayIdx, float pauseTime, uint singleId, IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE sendAction, bool startPlay, bool isBroadCast)
        {
            IwSdk.Component.Gimmick.IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync != null)
            {
                IW_GimmickActionType type = IW_GimmickActionType.SOUND;
                byte[] buff = new byte[IwSdk.Component.Gimmick.IW_GimmickActionCluster.GetSynchroDataSize(type)];
                // The receiver reads the rest only when this flag is true.
                MrsGen.set_bool(buff, 0u, true);
                MrsGen.set_f32(buff, 1u, setVolume);
                MrsGen.set_bool(buff, 5u, isLoop);
                MrsGen.set_f64(buff, 6u, playStartTime);
                MrsGen.set_i32(buff, 14u, currentPlayIdx);
                MrsGen.set_f32(buff, 18u, pauseTime);
                MrsGen.set_u32(buff, 22u, singleId);
                MrsGen.set_u8(buff, 26u, (byte)sendAction);
                MrsGen.set_bool(buff, 27u, startPlay);
                MrsGen.set_i32(buff, 28u, 0);

                SendSynchronize(sync, type, buff, isBroadCast);
            }
        }

        /// <summary>
        /// Reads the SOUND layout written by SendSyncSoundData and applies it to the IW_Sound on
        /// the synchronizer's object; SetSoundData returns when there is none.
        /// </summary>
        private void ReceiveSyncSoundData(IwSdk.Component.Gimmick.IW_GimmickSynchronize obj_, byte[] data_)
        {
            if(MrsGen.get_bool(data_, 0u))
            {
                float setVolume = MrsGen.get_f32(data_, 1u);
                bool isLoop = MrsGen.get_bool(data_, 5u);
                double playStartTime = MrsGen.get_f64(data_, 6u);
                int currentPlayIdx = MrsGen.get_i32(data_, 14u);
                float pauseTime = MrsGen.get_f32(data_, 18u);
                uint singleId = MrsGen.get_u32(data_, 22u);
                IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE sendAction = (IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE)MrsGen.get_i8(data_, 26u);
                bool startPlay = MrsGen.get_bool(data_, 27u);
                int soundDummy = MrsGen.get_i32(data_, 28u);
                IwSdk.Component.Gimmick.Gadget.IW_Sound soundGimmck = obj_.GetComponent<IwSdk.Component.Gimmick.Gadget.IW_Sound>();
                SetSoundData(soundGimmck, setVolume, singleId, isLoop, playStartTime, currentPlayIdx, pauseTime, sendAction, startPlay);
            }
        }

        /// <summary>
        /// Applies a sound state: resolves the single-play clip, rebuilds the time table on PLAY if
        /// needed, sets volume, stores pause and serial, then pauses, plays or stops. IsReceive is
        /// set at the end of every call that gets past the null check.
        /// </summary>
        private void SetSoundData(IwSdk.Component.Gimmick.Gadget.IW_Sound iwSound, float volume, uint serialId, bool loop, double startTime, int playIndex, float pauseTime, IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE command, bool startPlay)
        {
            if (iwSound == null)
            {
                return;
            }

            AudioClip currentClip = null;

            // Serial 0 means list playback, so no lookup happens. The loop does not break, so with
            // duplicate serials the last match wins.
            if(serialId != 0 && audioChangeActionList_ != null)
            {
                foreach(var audio in audioChangeActionList_)
                {
                    if (audio.SerialId == serialId)
                    {
                        currentClip = audio._setAudioClip;
                    }
                }
            }

            if (command == IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY)
            {
                // The player is stopped before MakeTimeTable rebuilds the table from currentClip,
                // which may be null.
                if (iwSound.NeedTableChange(currentClip != null))
                {
                    SoundPlayerStop(iwSound, true);
                    iwSound.MakeTimeTable(currentClip);
                }
            }

            List<AudioSource> currentAudios = iwSound.setAudioList_;

            // A negative volume leaves every source's volume and the stored Volume unchanged.
            if (0.0f <= volume)
            {
                for (int i = 0; i < currentAudios.Count; i++)
                {
                    currentAudios[i].volume = volume;
                }
                iwSound.Volume = volume;
            }
            iwSound.PauseTime = pauseTime;
            iwSound.SinglePlaySerialId = serialId;
            // A non-negative pauseTime means paused; playing sources are paused, not stopped, so a
            // later resume can continue from the same point.
            if (0.0f <= pauseTime)
            {
                foreach (var audio in currentAudios){
                    if (audio != null && audio.isPlaying){
                        audio.Pause();
                    }
                }
            }else{
                if (playIndex >= 0)
                {
                    // When startTime equals the already accepted time, PlaySound is not called
                    // again.
                    if (startTime != iwSound.AcceptTime)
                    {
                        // PlaySound always runs first; PlaySingleSound is tried only when it
                        // returns false for a non-looping single clip marked to start, with no
                        // accepted time yet and before this gimmick has received any state.
                        if (!iwSound.PlaySound(startTime, IWTime.CurrentTime, playIndex, loop) && !loop && iwSound.AcceptTime <= 0.0 && startPlay && serialId > 0 && !iwSound.IsReceive)
                        {
                            iwSound.PlaySingleSound();
                        }
                    }
                }else{
                    // A negative index means stopped, so playback and index are reset.
                    SoundPlayerStop(iwSound, true);
                }
            }
            iwSound.IsReceive = true;
        }

        /// <summary>
        /// Resets playback to stopped: PlaySoundIdx 0, CurrentIndex -1, pause cleared and each
        /// non-null source stopped; IsListPlaycheck is cleared only when isStop is true.
        /// </summary>
        private void SoundPlayerStop(IwSdk.Component.Gimmick.Gadget.IW_Sound gmk, bool isStop = true)
        {
            if (gmk != null)
            {
                if (gmk != null)
                {
                    if (isStop)
                    {
                        gmk.IsListPlaycheck = false;
                    }
                }
                gmk.PlaySoundIdx = 0;
                gmk.CurrentIndex = -1;
                gmk.PauseTime = -1.0f;
                for (var i = 0; i < gmk.setAudioList_.Count; i++)
                {
                    AudioSource source = gmk.setAudioList_[i];
                    if (source != null)
                    {
                        source.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only for a PLAY action without its own clip while any source of the
        /// action's sound data is playing and its CurrentIndex is 0 or more; every other case
        /// returns true.
        /// </summary>
        private bool IsPlayCheck(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange action)
        {
            if (action._setType == IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY)
            {
                bool playerIsPlaying = false;
                for (int audioCount = 0; audioCount < action._soundData.setAudioList_.Count; audioCount++)
                {
                    AudioSource source = action._soundData.setAudioList_[audioCount];
                    if (source != null && source.isPlaying)
                    {
                        playerIsPlaying = true;
                    }
                }
                if (playerIsPlaying)
                {
                    if (action._setAudioClip == null && 0 <= action._soundData.CurrentIndex)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps elapsed time to a position in the clip. Looping takes it modulo the length: length
        /// 10 and time 23.5 give 23.5 - 2*10 = 3.5. Without looping, a time past the end gives -1.
        /// </summary>
        private float SoundPlayPos(bool isLoop, AudioClip clip, double time)
        {
            float result = 0.0f;
            float clipLength = (clip == null) ? 0 : clip.length;
            if (isLoop){
                result = (time < clipLength) ? (float)time : (float)(time - (int)(time / clipLength) * clipLength);
            }else{
                result = (time < clipLength) ? (float)time: -1.0f;
            }
            return result;
        }

        /// <summary>
        /// Adds the seconds to 1970-01-01 UTC, so the result is a UTC DateTime.
        /// </summary>
        public static DateTime UnixTimeToDateTime(double unixTime)
        {
            DateTime result = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            result = result.AddSeconds(unixTime);
            return result;
        }

        /// <summary>
        /// Sends a sound command keyed by the UUID of the synchronizer on gmk itself. Nothing
        /// happens when either sync or gmk's own synchronizer is missing.
        /// </summary>
        private void SyncSoundToDataOnlySend(IwSdk.Component.Gimmick.IW_GimmickSynchronize sync, IwSdk.Component.Gimmick.Gadget.IW_Sound gmk, IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE type)
        {
            var parentObjectSync = gmk == null ? null : gmk.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();

            if (sync == null || parentObjectSync == null)
            {
                return;
            }

            // Without casting, the change is applied locally with default volume 1 and no single
            // clip; only PAUSE pauses, and STOP clears the index.
            if (!NeedCast(gmk))
            {
                // A local apply resets the stored receive time to 0.
                recieveSoundGimmickTime = 0.0;
                SetSoundData(gmk, 1.0f, 0, gmk.isLoopSound_, IWTime.CurrentTime, type == IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.STOP ? -1 : gmk.PlaySoundIdx, type == IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PAUSE ? 0.0f : -1.0f, type, false);
                return;
            }

            var actionType = IW_GimmickActionType.SOUND_CONTENT;
            var buff = new byte[IwSdk.Component.Gimmick.IW_GimmickActionCluster.GetSynchroDataSize(actionType)];
            // SOUND_CONTENT layout: target UUID at 0, send time at 8, command at 16 and
            // PlaySoundIdx at 20; it is always sent without broadcast.
            MrsGen.set_u64(buff, 0u, parentObjectSync.UUID);
            MrsGen.set_f64(buff, 8u, IWTime.CurrentTime);
            MrsGen.set_i32(buff, 16u, (int)type);
            MrsGen.set_i32(buff, 20u, gmk.PlaySoundIdx);
            SendSynchronize(sync, actionType, buff, false);
        }

        /// <summary>
        /// Finds the target by the UUID inside the packet rather than by obj_, and does nothing
        /// when it is missing or has no IW_Sound.
        /// </summary>
        private void SyncSoundToDataOnlyRecv(IwSdk.Component.Gimmick.IW_GimmickSynchronize obj_, byte[] data_)
        {
            if (obj_ == null || data_ == null)
            {
                return;
            }

            var syncObj = IwSdk.Component.Gimmick.IW_GimmickSynchronize.GetSynchronizeByUUID(MrsGen.get_u64(data_, 0u));
            var gmk = syncObj == null ? null : syncObj.GetComponent<IwSdk.Component.Gimmick.Gadget.IW_Sound>();

            if (gmk != null)
            {
                var recieveTime = MrsGen.get_f64(data_, 8u);
                var recieveType = (IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE)MrsGen.get_i32(data_, 16u);
                var recieveIndex = MrsGen.get_i32(data_, 20u);
                // Keeps the sender's time in the shared field, as the local path does with 0.
                recieveSoundGimmickTime = recieveTime;
                // The send time is passed as the start time, so the receiver plays relative to how
                // long the packet took to arrive.
                SetSoundData(gmk, 1.0f, 0, gmk.isLoopSound_, recieveTime, recieveType == IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.STOP ? -1 : recieveIndex, recieveType == IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PAUSE ? 0.0f : -1.0f, recieveType, false);
            }
        }

        /// <summary>
        /// Returns -1 for a null or empty list. Going off either end wraps when isListLoop is true
        /// and otherwise returns nowIdx unchanged. With 3 clips, now 2 and add 1: loop gives 0, no
        /// loop gives 2.
        /// </summary>
        private int GetChangeSoundIdx(int nowIdx, int addIdx, List<AudioClip> soundList, bool isListLoop)
        {
            if (soundList == null || soundList.Count < 1)
            {
                return -1;
            }
            int count = soundList.Count;
            int result = nowIdx + addIdx;
            if (result < 0)
            {
                result = !isListLoop ? nowIdx : soundList.Count - 1;
            }
            else if (count <= result)
            {
                result = !isListLoop ? nowIdx : 0;
            }
            return result;
        }

        /// <summary>
        /// Plays the next list clip by setting PlaySoundIdx and the action type to PLAY just for
        /// the SetSoundAction call. Afterwards PlaySoundIdx gets its old value back and the type is
        /// set to NONE, so this order must be kept.
        /// </summary>
        private void NextSoundListPlay(IwSdk.Component.Gimmick.Gadget.IW_Sound gmk)
        {
            if (gmk == null || gmk.soundGimmickAction == null)
            {
                return;
            }

            bool isLoop = gmk == null ? false : gmk.isLoopSound_;

            int currentIdx = gmk.PlaySoundIdx;
            int next = GetChangeSoundIdx(currentIdx, 1, gmk.GetAudioClips(), isLoop);

            // An unchanged index means there is no next clip, so playback stops. A one-clip list
            // with looping also lands here, since 0+1 wraps back to 0.
            if (next == currentIdx)
            {
                SoundPlayerStop(gmk, true);
                return;
            }
            gmk.PlaySoundIdx = next;
            gmk.soundGimmickAction._setType = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.PLAY;
            SetSoundAction(gmk, gmk.soundGimmickAction);
            gmk.PlaySoundIdx = currentIdx;
            gmk.soundGimmickAction._setType = IwSdk.Component.Gimmick.Gadget.IW_Sound.eSET_TYPE.NONE;
        }

        /// <summary>
        /// Truncates moto to at most maxByte UTF-8 bytes without splitting a char, stopping at the
        /// first char that would go over. "aあb" with maxByte 3 gives "a", because 'あ' brings the
        /// sum to 4.
        /// </summary>
        private string CutByte(string moto, int maxByte)
        {
            string result = "";
            int sum = 0;

            for (int i = 0; i < moto.Length; i++)
            {
                char character = moto[i];
                char[] s = new char[] { character };
                var bytes = Encoding.UTF8.GetBytes(s); //'あ'で3
                sum += bytes.Length;

                if (sum > maxByte)
                    break;

                result += character;
            }

            return result;
        }

        /// <summary>
        /// The text is cut with StringCutAsUTF8 to 200 first. With casting it is sent as SET_TEXT
        /// (flag at 0, string at 1 in a 204-byte field); without casting it is set locally. A
        /// missing synchronizer sends nothing.
        /// </summary>
        private void SendTextSet(GameObject obj, IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetText act, IwSdk.Component.Gimmick.IW_GimmickBase gmk, bool isBroad)
        {
            string set = act.text_;
            set = IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetText.StringCutAsUTF8(set, 200);
            if(NeedCast(gmk))
            {
                IwSdk.Component.Gimmick.IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if(sync == null)
                {
                    return;
                }

                IW_GimmickActionType type = IW_GimmickActionType.SET_TEXT; ;
                byte[] buff = new byte[IwSdk.Component.Gimmick.IW_GimmickActionCluster.GetSynchroDataSize(type)];

                MrsGen.set_bool(buff, 0u, true);
                MrsGen.set_str(buff, 1u, set, 204u);

                SendSynchronize(sync, type, buff, isBroad);
            }else{
                SetText(obj, set);
            }
        }

        /// <summary>
        /// Reads the same 204-byte field at offset 1 and applies it to the synchronizer's object.
        /// </summary>
        private void ReceiveSetText(IwSdk.Component.Gimmick.IW_GimmickSynchronize sync, byte[] data)
        {
            if (MrsGen.get_bool(data, 0u))
            {
                string recvText = "";
                MrsGen.get_str(data, 1u, ref recvText, 204u);
                SetText(sync.gameObject, recvText);
            }
        }

        /// <summary>
        /// Only the first component found gets the text, in order TextMesh, TMP_Text, then UI.Text.
        /// </summary>
        private void SetText(GameObject obj, string txt)
        {
            TextMesh textmeshText = obj.gameObject.GetComponent<TextMesh>();
            TMPro.TMP_Text textProText = obj.gameObject.GetComponent<TMPro.TMP_Text>();
            UnityEngine.UI.Text uiText = obj.gameObject.GetComponent<UnityEngine.UI.Text>();

            if(textmeshText != null) textmeshText.text = txt;
            else if(textProText != null) textProText.text = txt;
            else if(uiText != null) uiText.text = txt;
        }

        private void SetTexture(GameObject obj, Texture tex)
        {
            Renderer render = obj.gameObject.GetComponent<Renderer>();
            if (render == null)
            {
                return;
            }
            // Renderer.material gives this renderer its own material instance, so the texture
            // change does not reach other renderers sharing the material.
            render.material.mainTexture = tex;
        }

        /// <summary>
        /// Always sends when a synchronizer exists, with no NeedCast check; the index is at offset
        /// 1 after the flag.
        /// </summary>
        private void SendTextureIndex(GameObject obj, int index, bool isBroadCast)
        {
            if (obj != null)
            {
                IwSdk.Component.Gimmick.IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    IW_GimmickActionType type = IW_GimmickActionType.SET_TEXTURE;
                    var buff = new byte[IwSdk.Component.Gimmick.IW_GimmickActionCluster.GetSynchroDataSize(type)];
                    MrsGen.set_bool(buff, 0u, true);
                    MrsGen.set_i32(buff, 1u, index);
                    SendSynchronize(sync, type, buff, isBroadCast);
                }else{
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetTexture : " + obj);
                }
            }
        }

        /// <summary>
        /// The index is looked up in the IW_TextureBank on the static world object; if that object
        /// or the bank is missing, nothing is applied.
        /// </summary>
        private void RecieveTextureIndex(IwSdk.Component.Gimmick.IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0u))
            {
                int index = MrsGen.get_i32(data, 1u);
                GameObject staticWorld = GetStaticInWorld();
                if(staticWorld == null)
                {
                    return;
                }

                IwSdk.Component.Gimmick.World.IW_TextureBank bank = staticWorld.GetComponent<IwSdk.Component.Gimmick.World.IW_TextureBank>();
                if(bank == null)
                {
                    return;
                }

                Texture tex = bank.GetTexture(index);

                SetTexture(obj.gameObject, tex);
            }
        }

        /// <summary>
        /// Empty or null URLs are ignored. In a room the URL is only sent; outside one it is
        /// applied directly.
        /// </summary>
        public void SetAnyActionURL(IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL act, string url)
        {
            if (act == null || string.IsNullOrEmpty(url))
            {
                return;
            }

            if (IWClient.Instance.inRoom)
            {
                SendSetURL(act, url);
            }else{
                SetURL(act.gmkOBS_, url);
            }
        }

        /// <summary>
        /// Sends the URL through the target OBS object's synchronizer. The action is identified by
        /// its layer and action index within its parent gimmick plus the parent's UUID, since
        /// receivers rebuild it from those. Broadcast follows the parent's CastType.
        /// </summary>
        public void SendSetURL(IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL act, string sendURL)
        {
            if(act == null || act.gmkOBS_ == null)
            {
                return;
            }

            GameObject parentGimmickObj = IwSdk.Component.Gimmick.IW_GimmickTriggerCluster.FindGimmickBaseAttached(act.transform);
            var parentGimmickBase = parentGimmickObj == null ? null : parentGimmickObj.GetComponent<IwSdk.Component.Gimmick.IW_GimmickBase>();
            var parentSync = parentGimmickBase == null ? null : GetGimmickSynchronize(parentGimmickBase.gameObject);
            if (parentGimmickBase == null || parentSync == null)
            {
                return;
            }

            var targetSync = GetGimmickSynchronize(act.gmkOBS_.gameObject);
            if(targetSync == null)
            {
                return;
            }

            // The buffer is allocated once and reused for every URL send.
            if (buffSetURL == null)
            {
                buffSetURL = new byte[IwSdk.Component.Gimmick.IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SET_URL)];
            }
            int layerIndex = 0;
            int actionIndex = 0;
            if (parentGimmickBase.GetGimmickActionListIdx(act, out layerIndex, out actionIndex) == false)
            {
                return;   // 配列に含まれていない
            }

            // SET_URL layout: URL in a 256-byte field at 0, layer index at 256, action index at
            // 260 and parent UUID at 264.
            MrsGen.set_str(buffSetURL, 0u, sendURL, 256u);
            MrsGen.set_i32(buffSetURL, 256u, layerIndex);
            MrsGen.set_i32(buffSetURL, 260u, actionIndex);
            MrsGen.set_u64(buffSetURL, 264u, parentSync.UUID);

            SendSynchronize(targetSync, IW_GimmickActionType.SET_URL, buffSetURL, parentGimmickBase.CastType == IW_CastType.CAST_BROADCAST);
        }

        /// <summary>
        /// Rebuilds the action from the parent UUID and indices in the packet and applies the URL
        /// to that action's OBS target. Negative indices, UUID 0, an unknown parent or a
        /// non-SET_URL action drop the packet.
        /// </summary>
        public void ReceiveSetURL(IwSdk.Component.Gimmick.IW_GimmickSynchronize obj, byte[] data)
        {
            if(data == null)
            {
                return;
            }

            string url = "";
            MrsGen.get_str(data, 0u, ref url, 256u);
            int layerIndex = MrsGen.get_i32(data, 256u);
            int actionIndex = MrsGen.get_i32(data, 260u);
            ulong parentUUID = MrsGen.get_u64(data, 264u);

            if (layerIndex < 0 || actionIndex < 0 || parentUUID < 1)
            {
                return;
            }

            var parent = IwSdk.Component.Gimmick.IW_GimmickSynchronize.GetSynchronizeByUUID(parentUUID);
            var parentGimmickBase = parent == null ? null : parent.GetComponent<IwSdk.Component.Gimmick.IW_GimmickBase>();
            if (parentGimmickBase == null)
            {
                return;
            }

            var recvAction = parentGimmickBase.GetGimmickAction(layerIndex, actionIndex);
            if(recvAction == null || recvAction.GetActionType() != IW_GimmickActionType.SET_URL)
            {
                return;
            }

            SetURL(((IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL)recvAction).gmkOBS_, url);
        }

        /// <summary>
        /// Acts only when the OBS gimmick has a controller; the selfie avatar check on its camera
        /// is stopped before streaming of the URL begins.
        /// </summary>
        private void SetURL(IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS gmk, string url)
        {
            if (gmk == null)
            {
                return;
            }

            if (gmk.ControllerOBS != null)
            {
                StopSelfieAvatarCheck(gmk.obsSelfieCamera_);
                gmk.BeginStreamingOBS(url);
            }
        }

    }   // class end
}   // namespace end
