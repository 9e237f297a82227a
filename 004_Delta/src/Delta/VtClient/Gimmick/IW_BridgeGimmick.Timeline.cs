/*
 * Builds, sends and applies gimmick sync payloads for timelines, touch-player, value store, video
 * player and target-texture cameras, and reacts to web view progress and click events. Each Send
 * method packs fields at fixed byte offsets with MrsGen into a buffer sized by GetSynchroDataSize
 * and passes it to SendSynchronize. The matching Recieve method reads the same offsets, does
 * nothing when the leading bool is false, and applies the result locally. When NeedCast is false,
 * the operation is applied locally instead of being sent. Timeline and video payloads carry a time
 * value so that a receiver can offset for the time spent in transit.
 */
using System;
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.LocalData;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;
using Delta.Network.Container;
using Delta.VtClient.Gimmick.VideoPlayerAction;

namespace Delta.VtClient.Gimmick{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {

        /// <summary>
        /// Payload layout: bool flag at 0, i32 action index at 1, i32 action count at 5, i32 camera
        /// count at 9, then one bool per camera starting at offset 13.
        /// </summary>
        private void RecieveTargetTextureCameraActive(IW_GimmickSynchronize obj, byte[] data)
        {
            if(MrsGen.get_bool(data, 0)) {
                int iParam = MrsGen.get_i32(data, 1);
                int iGimmickActionCount1 = MrsGen.get_i32(data, 5);
                int iGroupCameraCount2 = MrsGen.get_i32(data, 9);

                // At most 16 flags are read, and entries past the camera count stay false. A count
                // of 3 reads offsets 13, 14 and 15; a count of 20 still stops at offset 28.
                bool[] enableArry_ = new bool[16];
                for(int i = 0; i < iGroupCameraCount2 && i < 16; ++i) {
                    enableArry_[i] = MrsGen.get_bool(data, (uint)(13 + i));
                }

                IW_GimmickActionCluster action1 = obj.gameObject.GetComponent<IW_GimmickBase>().
                    GetGimmickAction(iParam, iGimmickActionCount1);
                // The type check guards the cast below; an action of any other type is ignored.
                if(action1 != null && action1.GetActionType() == IwSdk.Common.Constant.IW_GimmickActionType.TARGETTEXTURECAMERAACTIVE)
                {
                    var targetTexCamaAction = (IW_GimmickAction_TargetTextureCameraActive)action1;
                    ActiveTargetTextureCamera(targetTexCamaAction.cameras, enableArry_, targetTexCamaAction);
                }
            }
        }

        private void SetTransform(Vector3 position, Vector3 rotation)
        {
            SingletonMonoBehaviour<MoveManager>.Instance.SetWarpMove(position, rotation, true);
        }

        private void SendTransform(Vector3 position, Vector3 rotation)
        {
        }

        public void ReceiveTransform(IW_GimmickSynchronize obj, byte[] data)
        {
        }



        private void UpdateTimeline()
        {
        }

        /// <summary>
        /// Walks every GameObject in the scene and, for each IW_GimmickBase in its children, runs
        /// every TIMELINE action through TimelineActionEmergency.
        /// </summary>
        public void Emergency()
        {
            var gameObjects = FindObjectsOfType(typeof(GameObject));
            foreach(GameObject obj in gameObjects)
            {
                var gimmicks = obj.GetComponentsInChildren<IW_GimmickBase>();
                foreach (IW_GimmickBase gimmic in gimmicks) { 
                    var triggers = gimmic.gameObject.GetComponentsInChildren<IW_GimmickTriggerCluster>();
                    var actions = gimmic.GetGimmickAction(IwSdk.Common.Constant.IW_GimmickActionType.TIMELINE);
                    if (actions.Length > 0)
                    {
                        foreach (IW_GimmickActionCluster action in actions)
                        {
                            // The list is already requested by type, but each entry is checked
                            // again before the cast in TimelineActionEmergency.
                            if (action.GetActionType() == IwSdk.Common.Constant.IW_GimmickActionType.TIMELINE)
                            {
                                TimelineActionEmergency(gimmic, action);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first non-null receiver that has a PlayableDirector. The IW_GimmickSynchronize
        /// is taken from that same object and may be null, in which case SendTimeline only logs a
        /// warning.
        /// </summary>
        private void TimelineActionEmergency(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            var act = (IW_GimmickAction_Timeline)action;
            PlayableDirector playableDirector = null;
            IW_GimmickSynchronize syncronizeObject = null;
            foreach (GameObject obj in act.GetReceiver())
            {
                if(obj == null) { continue; }
                PlayableDirector p = obj.GetComponent<PlayableDirector>();
                if(p != null)
                {
                    playableDirector = p;
                    syncronizeObject = obj.GetComponent<IW_GimmickSynchronize>();
                    break;
                }
            }
            // With no director among the receivers, the action is dropped after logging.
            if (playableDirector == null)
            {
                Debug.LogError("PlayableDirecter is null");
                return;
            }

            Debug.Log("タイムライン実行*********************");
            // Applies the operation and seconds configured on the action, either locally or over
            // the network depending on NeedCast.
            OperateTimeline(gimmick, playableDirector, syncronizeObject, act.GetTimelineOperation(), act.GetSecond());
        }

        /// <summary>
        /// Writes the given seconds and operation into the first TIMELINE action of the first
        /// trigger, then runs it through ExecuteTrigger. The action object itself is changed, so
        /// later runs of that action keep these values. Nothing happens when there is no trigger or
        /// no such action.
        /// </summary>
        public void OverrideTimelineAction(IW_GimmickBase gimmick, IW_GimmickAction_Timeline.TimelineAction operation, double tm)
        {
            var triggers = gimmick.GetTriggerList();
            if(triggers != null && triggers.Count > 0)
            {
                var actions = triggers[0].GetComponent<IW_GimmickTriggerCluster>().FindAction(IwSdk.Common.Constant.IW_GimmickActionType.TIMELINE);
                if(actions != null && actions.Count > 0)
                {
                    var act = (IW_GimmickAction_Timeline)actions[0];
                    act.second = tm;
                    act.timelineOperation = operation;
                    ExecuteTrigger(gimmick, act);
                }
            }
        }

        public void OperateTimeline(IW_GimmickBase gimmic, PlayableDirector timeLine, IW_GimmickSynchronize sync, IW_GimmickAction_Timeline.TimelineAction operate, double time)
        {
            if(timeLine == null)
            {
                Debug.LogWarning("OperateTimeline : Timeline is null");
                return;
            }
            // When NeedCast is false, the timeline runs locally. IWTime.CurrentTime is passed as
            // the server time, so the transit offset in ExecTimelineInside is zero: a time of 5
            // plays from 5.
            if (NeedCast(gimmic))
            {
                // The director's current PlayState travels with the command so that receivers can
                // choose between playing and only seeking.
                SendTimeline(gimmic, sync, (byte)operate, time, timeLine.state, gimmic.CastType == IwSdk.Common.Constant.IW_CastType.BROADCAST);
            }
            else
            {
                ExecTimelineInside(timeLine, operate, time, IWTime.CurrentTime, false);
            }
        }

        /// <summary>
        /// Payload layout: bool flag at 0, u8 operation at 1, f64 target time at 2, f64 sender time
        /// at 10, bool was-playing at 18. RecieveTimeline reads the same offsets, so both must
        /// change together.
        /// </summary>
        private void SendTimeline(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, byte operation, double time, PlayState playState, bool isBroadcast)
        {
            if(gimmic == null || sync == null)
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_Timeline : " + gimmic);
                return;
            }

            byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IwSdk.Common.Constant.IW_GimmickActionType.TIMELINE)];

            MrsGen.set_bool(data,   0, true);
            MrsGen.set_u8(data,     1, operation);
            MrsGen.set_f64(data,    2, time);
            MrsGen.set_f64(data,    10, IWTime.CurrentTime);
            MrsGen.set_bool(data,   18, playState == PlayState.Playing);
            SendSynchronize(sync, IwSdk.Common.Constant.IW_GimmickActionType.TIMELINE, data, isBroadcast);
        }

        /// <summary>
        /// Decodes the SendTimeline layout and applies it to the PlayableDirector on the
        /// synchronized object.
        /// </summary>
        private void RecieveTimeline(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                byte param              = MrsGen.get_u8(data, 1);
                double second           = MrsGen.get_f64(data, 2);
                double context_time     = MrsGen.get_f64(data, 10);
                bool play               = MrsGen.get_bool(data, 18);

                ExecTimelineInside(obj.gameObject.GetComponent<PlayableDirector>(), (IW_GimmickAction_Timeline.TimelineAction)param, second, context_time, play);
            }
        }

        /// <summary>
        /// Maps an elapsed time into a position on the timeline. A null director or a zero length
        /// gives 0. When looping, the time wraps: with length 10, time 23 gives 23 - 2*10 = 3. When
        /// not looping, any time at or past the end gives -1.
        /// </summary>
        private float TimeLinePosition(bool isLoop, PlayableDirector timeline, double time)
        {
            if (timeline == null) { return 0.0f; }
            float position_ = 0.0f;
            double maxTime_ = IW_TimelineOperate.GetMaxTime(timeline);
            if (maxTime_ == 0) { return 0.0f; }
            if (isLoop)
            {
                // ループするとき
                if (time < maxTime_)
                {
                    position_ = (float)time;
                }
                else
                {
                    // 断片ログの繋ぎ目により、時間が戻っている可能性もあるので必ず範囲内になるようにする
                    position_ = (float)((double)time - ((int)(time / maxTime_) * maxTime_));
                }
            }
            else
            {
                // ループしないとき
                position_ = time < maxTime_ ? (float)time : -1.0f;
            }

            return position_;
        }

        /// <summary>
        /// Receivers pass the sender's timestamp as serverTime. The gap IWTime.CurrentTime -
        /// serverTime is added to the target time for operations that end up playing.
        /// </summary>
        private void ExecTimelineInside(PlayableDirector timeline, IW_GimmickAction_Timeline.TimelineAction operate, double time, double serverTime, bool currentPlay)
        {
            // 再生開始時間を記録（どのタイムに再生が開始されたかは、データ途中から参加の場合アバターの持つ時間で計算する）
            if (!playables_.ContainsKey(timeline))
            {
                // Only the first call for each director records the time; later calls leave the
                // entry alone.
                playables_.Add(timeline, IWTime.CurrentTime);
            }

            switch (operate)
            {
                case IW_GimmickAction_Timeline.TimelineAction.PLAY:
                    {
                        // A negative time is passed through unchanged, with no transit offset.
                        if(time < 0)
                        {
                            IW_TimelineOperate.Play(timeline, time);
                        }
                        else
                        {
                            // Example: sent time 2.0, sender stamp 100.0, local now 100.5, so
                            // playback starts from 2.5.
                            IW_TimelineOperate.Play(timeline, time + IWTime.CurrentTime - serverTime);
                        }
                        break;
                    }
                case IW_GimmickAction_Timeline.TimelineAction.SETCURRENTTIME:
                    {
                        // If the sender's director was playing, seeking becomes play-from-offset
                        // with the transit offset. Otherwise it only sets the time, with no
                        // offset. Local calls pass false, so a local SETCURRENTTIME never starts
                        // playback.
                        if (currentPlay) 
                        { 
                            IW_TimelineOperate.Play(timeline, time + IWTime.CurrentTime - serverTime);
                        }
                        else
                        {
                            IW_TimelineOperate.SetCurrentTime(timeline, time);
                        }
                        break;
                    }
                case IW_GimmickAction_Timeline.TimelineAction.RESUME:
                    {
                        // RESUME follows the same rule: a sender that was playing gives a play
                        // from the offset position, otherwise a plain resume.
                        if (currentPlay)
                        {
                            IW_TimelineOperate.Play(timeline, time + IWTime.CurrentTime - serverTime);
                        }
                        else
                        {
                            IW_TimelineOperate.Resume(timeline);
                        }
                        break;
                    }
                case IW_GimmickAction_Timeline.TimelineAction.PAUSE:
                    {
                        IW_TimelineOperate.Pause(timeline);
                        break;
                    }
                case IW_GimmickAction_Timeline.TimelineAction.STOP:
                    {
                        IW_TimelineOperate.Stop(timeline);
                        break;
                    }
            }
        }




        /// <summary>
        /// Only logs the object name and the received uuid; no other state is changed.
        /// </summary>
        private void SetTouchPlayerData(GameObject obj, ulong uuid)
        {
            if(obj != null)
            {
                Debug.Log("参加しますのですか" + obj.gameObject.name + " uuid = " + uuid);
            }
        }

        /// <summary>
        /// Payload: bool flag at 0, this client's PlayerEntityID as u64 at 1. It is always sent
        /// with broadcast false.
        /// </summary>
        private void SendTouchPlayerData(GameObject obj)
        {
            if (obj != null)
            {
                var sync = GetGimmickSynchronize(obj);
                if(sync)
                {
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IwSdk.Common.Constant.IW_GimmickActionType.TOUCHPLAYER)];
                    try
                    {
                        MrsGen.set_bool(data, 0, true);
                        MrsGen.set_u64(data, 1, IWClient.Instance.PlayerEntityID);
                        SendSynchronize(sync, IwSdk.Common.Constant.IW_GimmickActionType.TOUCHPLAYER, data, false);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_TouchPlayer : " + obj);
                }
            }
        }

        /// <summary>
        /// Reads the SendTouchPlayerData layout and hands the uuid to SetTouchPlayerData.
        /// </summary>
        private void RecieveTouchPlayer(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                ulong uid = MrsGen.get_u64(data, 1);
                SetTouchPlayerData(obj.gameObject, uid);
            }
        }

        /// <summary>
        /// Copies each field of the nested binaryInfo into a new AvatarInfo.
        /// </summary>
        private AvatarInfo BinaryInfoToAvatarInfo(BinaryInfoAvatarData binaryInfo)
        {
            return new AvatarInfo()
            {
                binaryId = binaryInfo.binaryInfo.binaryId,
                characterId = binaryInfo.binaryInfo.characterId,
                binaryCode = binaryInfo.binaryInfo.binaryCode,
                binaryVersion = binaryInfo.binaryInfo.binaryVersion,
                binaryName = binaryInfo.binaryInfo.binaryName,
                binaryProfile = binaryInfo.binaryInfo.binaryProfile,
                binaryPath = binaryInfo.binaryInfo.binaryPath,
                publicStarted = binaryInfo.binaryInfo.publicStarted,
                publicEnded = binaryInfo.binaryInfo.publicEnded,
                created = binaryInfo.binaryInfo.created,
                modified = binaryInfo.binaryInfo.modified,
            };

        }

        private void SetValue(GameObject obj, byte[] data)
        {
            IW_GimmickAction_ValueStore value;
            // The data is stored only when the object carries an IW_GimmickAction_ValueStore.
            if (obj != null && obj.TryGetComponent(out value))
            {
                value.StoreValue(data);
            }
        }

        /// <summary>
        /// Payload: bool flag at 0, then the caller's bytes from offset 1. Array.Copy throws if
        /// send is longer than the VALUESTORE buffer size minus one.
        /// </summary>
        private void SendValue(GameObject obj, byte[] send, bool isBroadCast)
        {
            if(obj != null)
            {
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IwSdk.Common.Constant.IW_GimmickActionType.VALUESTORE)];

                    MrsGen.set_bool(data, 0, true);
                    Array.Copy(send, 0, data, 1, send.Length);
                    string str = "";
                    foreach(byte b in data)
					{
                        str += b.ToString();
					}
                    SendSynchronize(sync, IwSdk.Common.Constant.IW_GimmickActionType.VALUESTORE, data, isBroadCast);


                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetScheduleOffset : " + obj);
                }
            }
        }

        /// <summary>
        /// Copies at most 512 bytes after the flag. A 300-byte payload yields 299 bytes; a 600-byte
        /// payload yields 512.
        /// </summary>
        private void RecieveValueStore(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int len = 512;
                if(data.Length < len + 1)
                {
                    len = data.Length - 1;
                }
                byte[] dt = new byte[len];
                Array.Copy(data, 1, dt, 0, len);
                SetValue(obj.gameObject, dt);
            }
        }
        /// <summary>
        /// Returns false only when url equals the controller's PlayAnyVideoPath, and true for any
        /// other url.
        /// </summary>
        bool IsPlayEnable(IW_VideoController control, string url)
        {
            if(control.PlayAnyVideoPath == url)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// The clip index comes from the action's PlayClipIdx when it is 0 or more, otherwise from
        /// the player's CurrentPlayIndex clamped to 0. With CurrentPlayIndex -1 and no action, the
        /// index is 0.
        /// </summary>
        private void SendVideoData(IW_VideoPlayer video_, IW_VideoPlayer.ControlType setType, IW_GimmickAction_VideoPlayerControl gmkAction, bool isBroadCast)
        {
            if(video_ != null)
            {
                var sync = GetGimmickSynchronize(video_.gameObject);
                if (sync)
                {
                    int iIdx = video_.CurrentPlayIndex < 0 ? 0 : video_.CurrentPlayIndex;
                    if (gmkAction != null && 0 <= gmkAction.PlayClipIdx)
                    {
                        iIdx = gmkAction.PlayClipIdx;
                    }

                    // Payload layout: bool flag at 0, i32 control type at 1, f64 seconds since the
                    // action's StartTime at 5, i32 clip index at 13, i32 action index at 17, i32
                    // count at 21, u64 UUID of the action's gimmick sync at 25.
                    if(NeedCast(video_))
                    {
                        ulong uuid_ = 0UL;
                        int actionIdx = -1, resCnt = -1;
                        IW_GimmickBase gimmic_ = gmkAction == null ? null : gmkAction.GetComponentInParent<IW_GimmickBase>();
                        IW_GimmickSynchronize actSync_ = gimmic_ == null ? null : gimmic_.GetComponent<IW_GimmickSynchronize>();
                        // Without an action, or when its parent gimmick has no
                        // IW_GimmickSynchronize, the action index and count stay -1 and the UUID
                        // stays 0. RecievVideoData then resolves no clip.
                        if(actSync_ != null)
                        {
                            uuid_ = actSync_.UUID;
                            gimmic_.GetGimmickActionListIdx(gmkAction, out actionIdx, out resCnt);
                        }
                        byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IwSdk.Common.Constant.IW_GimmickActionType.VIDEOPLAYER)];

                        MrsGen.set_bool(data, 0, true);
                        MrsGen.set_i32(data, 1, (int)setType);
                        MrsGen.set_f64(data, 5, gmkAction == null ? 0.0 : IWTime.CurrentTime - gmkAction.StartTime);
                        MrsGen.set_i32(data, 13, iIdx);
                        MrsGen.set_i32(data, 17, actionIdx);
                        MrsGen.set_i32(data, 21, resCnt);
                        MrsGen.set_u64(data, 25, uuid_);
                        SendSynchronize(sync, IwSdk.Common.Constant.IW_GimmickActionType.VIDEOPLAYER, data, isBroadCast);
                
                    }
                    else
                    {
                        // The local path applies the same index, elapsed time and the action's
                        // clip directly.
                        SetVideoGimmick(video_, setType, gmkAction == null ? 0.0 : IWTime.CurrentTime - gmkAction.StartTime, iIdx, gmkAction == null ? null : gmkAction.PlayVideoClip);
                    }


                }
            }
        }

        /// <summary>
        /// Returns true only when the sync is set, its object has an IW_VideoPlayer, and that
        /// player is not yet marked IsOperated. RecievVideoData sets that mark, so once a video
        /// command has been received, StartPlayVideo stops sending PLAY for that player.
        /// </summary>
        public static bool CheckNotOperate(IW_GimmickSynchronize obj)
        {
            if (!obj.IsSet)
            {
                return false;
            }

            if (!obj.gameObject.TryGetComponent<IW_VideoPlayer>(out var videoPlayer))
            {
                return false;
            }

            if (videoPlayer.IsOperated)
            {
                return false;
            }

            return true;

        }
        /// <summary>
        /// Decodes the SendVideoData layout. The clip is recovered by finding the sending gimmick
        /// through its UUID and then the action through the index and count pair.
        /// </summary>
        public void RecievVideoData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int param = MrsGen.get_i32(data, 1);
                double second = MrsGen.get_f64(data, 5);
                int playIdx = MrsGen.get_i32(data, 13);
                int actionIdx = MrsGen.get_i32(data, 17);
                int resCnt = MrsGen.get_i32(data, 21);
                ulong uuid_ = MrsGen.get_u64(data, 25);

                IwSdk.Component.Gimmick.IW_GimmickSynchronize actSync_ = IwSdk.Component.Gimmick.IW_GimmickSynchronize.GetSynchronizeByUUID(uuid_);

                VideoClip clip = null;
                IwSdk.Component.Gimmick.IW_GimmickBase gimmic_ = actSync_ == null ? null : actSync_.GetComponent<IW_GimmickBase>();
                if(gimmic_ != null)
                {
                    IW_GimmickActionCluster act = gimmic_.GetGimmickAction(actionIdx, resCnt);
                    IW_GimmickAction_VideoPlayerControl cntAct = act == null ? null : (IW_GimmickAction_VideoPlayerControl)act;
                    if(cntAct != null)
                    {
                        clip = cntAct.PlayVideoClip;
                    }
                }

                if(obj.gameObject.TryGetComponent<IW_VideoPlayer>(out var videoPlayer))
                {
                    // The player is marked operated before the command is applied, which makes
                    // CheckNotOperate false from then on.
                    videoPlayer.IsOperated = true;
                }

                SetVideoGimmick(obj.gameObject.GetComponent<IW_VideoPlayer>(), (IW_VideoPlayer.ControlType)param, second, playIdx, clip);
            }
        }

        /// <summary>
        /// Does nothing unless the player is set up and its object has an IW_VideoController. The
        /// start position is 0 while paused and time_ otherwise.
        /// </summary>
        public void SetVideoGimmick(IW_VideoPlayer player_, IW_VideoPlayer.ControlType setType_, double time_, int playIdx_, VideoClip clip)
        {
            if (player_.IsSetupPlayer)
            {
                var type = setType_;
                var obj = player_.gameObject;

                if(obj != null)
                {
                    var controller = obj.GetComponent<IW_VideoController>();
                    if(controller != null)
                    {
                        controller.SetStartPlayPos(controller.IsPause ? 0.0f : time_);
                        switch (type)
                        {
                            case IW_VideoPlayer.ControlType.PLAY:
                                // 一時停止中の場合は、一時停止解除
                                if (controller.IsPause)
                                {
                                    controller.Play();
                                }
                                else
                                {
                                    // A clip is played from its local buffer path. An empty path
                                    // returns at once without playing or changing anything else.
                                    if (clip != null)
                                    {
                                        string path = IW_WorldBuffer.GetLocalBufferPath(clip.originalPath, SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID, true);
                                        if(string.IsNullOrEmpty(path))
                                        {
                                            return;
                                        }
                                        if (controller != null)
                                        {
                                            controller.SetStartPlayPos(time_);
                                            controller.Play(path);
                                        }
                                    }
                                    else
                                    {
                                        // Playing the index that is already current is skipped
                                        // unless isPlaySame is set.
                                        if(player_.CurrentPlayIndex == playIdx_ && !player_.isPlaySame)
                                        {
                                            break;
                                        }
                                        controller.Play(playIdx_);
                                    }
                                }
                                break;
                            case IW_VideoPlayer.ControlType.STOP:
                                // STOP resets the start position so that the next play begins at
                                // 0.
                                controller.SetStartPlayPos(0.0f);
                                controller.Stop();
                                break;
                            case IW_VideoPlayer.ControlType.PAUSE:
                                controller.Pause();
                                break;
                            case IW_VideoPlayer.ControlType.PREV:
                                {
                                    // Stepping is ignored while an arbitrary URL is playing. With
                                    // no current index, the neighbour of playIdx_ is chosen by
                                    // SelectVideoIdx and played; otherwise the controller steps
                                    // from its own position.
                                    if (controller.IsAnyUrlPlay) { break; }
                                    if (player_.CurrentPlayIndex < 0)
                                    {
                                        playIdx_ = controller.SelectVideoIdx(playIdx_, playIdx_ - 1);
                                        controller.Play(playIdx_);
                                    }
                                    else
                                    {
                                        controller.Prev();
                                    }
                                    break;
                                }
                            case IW_VideoPlayer.ControlType.NEXT:
                                {
                                    // NEXT mirrors PREV, using playIdx_ + 1 as the candidate.
                                    if (controller.IsAnyUrlPlay) { break; }
                                    if (player_.CurrentPlayIndex < 0)
                                    {
                                        playIdx_ = controller.SelectVideoIdx(playIdx_, playIdx_ + 1);
                                        controller.Play(playIdx_);
                                    }
                                    else
                                    {
                                        controller.Next();
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Local play needs only the player. A networked play also needs a sync, trigger 0, a
        /// VideoPlayerControl action under that trigger and a passing CheckNotOperate; if any of
        /// these fails, nothing is sent.
        /// </summary>
        public void StartPlayVideo(IW_VideoPlayer player, int playIdx)
        {
            if (player == null)
                return;
            if (!NeedCast(player))
            {
                SetVideoGimmick(player, IW_VideoPlayer.ControlType.PLAY, 0, playIdx, null);
                return;
            }

            var sync = GetGimmickSynchronize(player.gameObject);
            if (sync == null)
                return;
            //	トリガーが存在しない場合はここ
            var trigger = player.GetGimmickTrigger(0);
            if (trigger == null)
                return;
            
            var action = trigger.GetComponentInChildren<IW_GimmickAction_VideoPlayerControl>();
            if (action == null)
                return;

            if (!CheckNotOperate(sync))
                return;

            SendVideoData(player, IW_VideoPlayer.ControlType.PLAY, action, player.CastType == IwSdk.Common.Constant.IW_CastType.BROADCAST);

        }

        /// <summary>
        /// Sends with no action attached, so receivers get elapsed time 0, action index -1, UUID 0
        /// and no clip, and play by index. The MAX control type is rejected.
        /// </summary>
        private void SyncVideoToDataOnlySend(IW_GimmickSynchronize sync, IW_VideoPlayer gmk, IW_VideoPlayer.ControlType type)
        {
            if (sync == null || gmk == null || type == IW_VideoPlayer.ControlType.MAX) { return; }

            if(!NeedCast(gmk))
            {
                SetVideoGimmick(gmk, type, 0.0f, gmk.CurrentPlayIndex < 0 ? 0 : gmk.CurrentPlayIndex, null);
                return;
            }

            SendVideoData(gmk, type, null, gmk.CastType == IwSdk.Common.Constant.IW_CastType.BROADCAST);


        }


        /// <summary>
        /// Delegates to the controller's BackupRestoreRenderTexture when the object has a
        /// controller.
        /// </summary>
        public void RestoreVideoMeshTexture(IW_VideoPlayer player)
        {
            var obj = player.gameObject;
            if (obj != null)
            {
                var controller = obj.GetComponent<IW_VideoController>();
                if (controller != null)
                {
                    controller.BackupRestoreRenderTexture();
                }
            }
        }

        /// <summary>
        /// Handles load progress from the web view that raised the event, matched against
        /// GetWebView of each dictionary entry.
        /// </summary>
        private void WebView_ProgressCheck(object sender, Vuplex.WebView.ProgressChangedEventArgs eventArgs)
		{
			if(eventArgs.Type == Vuplex.WebView.ProgressChangeType.Started)
			{
                foreach(KeyValuePair<MeshRenderer, PairWebView> data in webViewDictionary_)
				{
                    if (data.Key == null) { continue; }
                    if (data.Value == null) { continue; }
                    if(sender == null) { continue; }
                    if(data.Value.GetWebView() != sender) { continue; }
                    
                    // The prefab is scaled uniformly by the lossy x or y of the mesh, whichever
                    // has the larger magnitude, keeping its sign. A mesh scale of (2, -3) gives
                    // (-3, -3, 1).
                    Vector3 scale = data.Key.transform.lossyScale;
                    if(Mathf.Abs(scale.x) > Mathf.Abs(scale.y))
                        data.Value.GetWebViewPrefab().transform.localScale = new Vector3(scale.x, scale.x, 1);
					else
                        data.Value.GetWebViewPrefab().transform.localScale = new Vector3(scale.y, scale.y, 1);

                    // Places the prefab half the mesh's height above its pivot along the mesh's
                    // own up axis, turned 180 degrees about the world up axis relative to the
                    // mesh.
                    Vector3 pos = data.Key.transform.position + data.Key.transform.rotation * new Vector3(0, data.Key.transform.lossyScale.y * 0.5f, 0);
                    Quaternion rot = data.Key.transform.rotation * Quaternion.AngleAxis(180, Vector3.up);
                    data.Value.GetWebViewPrefab().transform.position = pos;
                    data.Value.GetWebViewPrefab().transform.rotation = rot;

                    break;
				}
			}

            // On load end, whether successful or not, progress is stored and exactly one of the
            // prefab and the placeholder mesh is shown, according to the pair's Visible flag.
            if (eventArgs.Type == Vuplex.WebView.ProgressChangeType.Finished ||
                eventArgs.Type == Vuplex.WebView.ProgressChangeType.Failed)
			{
				foreach(KeyValuePair<MeshRenderer, PairWebView> data in webViewDictionary_)
				{
                    if (data.Value == null) { continue; }
                    if (sender == null) { continue; }
                    if (data.Value.GetWebView() != sender) { continue; }

                    data.Value.percent_ = eventArgs.Progress;
                    if (data.Value.Visible)
                    {
                        data.Value.GetWebViewPrefab().Visible = true;
                        data.Value.refMesh_.enabled = false;
                    }
                    else
					{
                        data.Value.GetWebViewPrefab().Visible = false;
                        data.Value.refMesh_.enabled = true;
                    }
                    break;
				}
			}
        }

        /// <summary>
        /// Records which pair was clicked by matching the sender against each entry's
        /// GetWebViewPrefab; it stays null when no entry matches.
        /// </summary>
        private void WebView_Clicked(object sender, Vuplex.WebView.ClickedEventArgs e)
		{
            lastClick_ = null;
            foreach (KeyValuePair<MeshRenderer, PairWebView> data in webViewDictionary_)
            {
                if (data.Value != null && sender != null && (data.Value.GetWebViewPrefab() == sender))
                {
                    lastClick_ = data.Value;
                    break;
                }
            }
        }

    }
}
