/*
 * Runs the gimmick bridge's area, polling and network-sync logic. Area callbacks tell target
 * gimmicks that a selectable area was left, and switch the scene camera bank as the avatar enters
 * or leaves fixed-camera areas. The Check methods poll auto, key, dynamic-object, schedule and
 * value triggers, and run matching actions through ExecuteTrigger. Schedule triggers read one of
 * two clocks, each anchored by a Regist method; until it is called, CheckSchedule skips schedules
 * on that clock. Received sync data is routed to a per-action-type handler, and outgoing data is
 * sent through IWClient entity nearcasts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Timeline;
using UnityEngine;
using IwSdk.Component;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Clip;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Transition;
using IwSdk.Common;
using IwSdk.Common.Constant;
using Delta.VtClient.BasicShow;
using Delta.VtClient.Webview;
using Delta.Core.GameTime;
using Delta.VtClient.ChatRoom;
using Delta.Core.ArCore;
using ChatServerAPICSharp;
using ChatServerAPICSharp.Schedule;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Called when the avatar leaves a selectable area. The area unregisters itself from each
        /// target gimmick, and null targets are skipped. The cast assumes the callback is wired
        /// only to IW_GimmickSelectableArea components; any other type throws InvalidCastException.
        /// </summary>
        void OnAvatarExitDelegateGimmickSelectableArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_GimmickSelectableArea selectableArea = (IW_GimmickSelectableArea)thisComponent;
            foreach (var trg in selectableArea.TargetGimmicks)
            {
                if (trg != null)
                {
                    trg.UnregistInSelectableArea(selectableArea);
                }
            }
        }

        /// <summary>
        /// Acts only on areas registered in fixedCameraAreaList_. It records the area as entered
        /// and switches the camera bank to its CameraBankId. If GetSceneCameraBank returns null,
        /// the null-conditional skips the switch, but the area is still recorded.
        /// </summary>
        void OnAvatarHitDelegateFixedCameraArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (fixedCameraAreaList_.Contains(thisComponent))
            {
                var fixedCameraArea = (IW_FixedCameraArea)thisComponent;

                fixedCameraAreaListEntering_.Add(fixedCameraArea);
                GetSceneCameraBank()?.EnteringFixedCameraArea(fixedCameraArea.CameraBankId);
            }
        }
        /// <summary>
        /// Handles an avatar that is inside a registered area but not yet recorded as entered. The
        /// Contains check means the camera switch runs only while the area is absent from
        /// fixedCameraAreaListEntering_, not on every stay callback.
        /// </summary>
        void OnAvatarStayDelegateFixedCameraArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (fixedCameraAreaList_.Contains(thisComponent))
            {
                var fixedCameraArea = (IW_FixedCameraArea)thisComponent;
                if (!fixedCameraAreaListEntering_.Contains(fixedCameraArea))
                {
                    fixedCameraAreaListEntering_.Add(fixedCameraArea);
                    GetSceneCameraBank()?.EnteringFixedCameraArea(fixedCameraArea.CameraBankId);
                }
            }
        }
        /// <summary>
        /// Looks the area up in the entered list, not the registered list, so an exit from an area
        /// never recorded as entered does nothing. On exit it passes bank id 0, even if other
        /// entered areas are still in the list.
        /// </summary>
        void OnAvatarExitDelegateFixedCameraArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (fixedCameraAreaListEntering_.Contains(thisComponent))
            {
                var fixedCameraArea = (IW_FixedCameraArea)thisComponent;

                fixedCameraAreaListEntering_.Remove(fixedCameraArea);
                GetSceneCameraBank()?.EnteringFixedCameraArea(0);
            }
        }

        /// <summary>
        /// Appends the whole array with no duplicate or null filtering. A trigger added twice is
        /// visited twice by CheckAuto, though AlreadyExec still stops a second run.
        /// </summary>
        public void AddAutoTrigger(IW_GimmickTrigger_OnAuto[] trigs)
        {
            autoTriggerList_.AddRange(trigs);
        }

        /// <summary>
        /// Each auto trigger fires at most once: after a successful run AlreadyExec is set and
        /// later calls skip it. A trigger whose gimmick is not yet allowed to run is not marked, so
        /// it is retried on every later call until its conditions hold.
        /// </summary>
        void CheckAuto()
        {
            foreach (var trg in autoTriggerList_)
            {
                if (trg.AlreadyExec)
                {
                    continue;
                }
                var gimmick = trg.GetBelongGimmick();

                // The < comparison depends on the enum order of ServerTimerCheckStep, so every
                // step before Synchronized holds the trigger back.
                if (NeedCast(gimmick) && ServerTimeStep < ServerTimerCheckStep.Synchronized)
                {
                    continue;      //生成型ギミックでかつサーバー時間未同期だった場合は処理を強制中断
                }

                // Both the gimmick's general execute check and its selectable-area state must pass
                // in the same call for the trigger to fire.
                if (CheckEnableExecuteGimmick(gimmick) && gimmick.IsEnableSelectableArea())
                {
                    ExecuteTrigger(gimmick, trg);
                    // Set only after ExecuteTrigger returns, which marks the trigger as done for
                    // all later calls.
                    trg.AlreadyExec = true;
                }
            }
        }

        /// <summary>
        /// Runs the destroy action of every tracked dynamically created object, then empties
        /// dynamicCreate_. Objects missing either component, or lacking a destroy action, are
        /// passed over, yet Clear still drops them from the list.
        /// </summary>
        public void DynamicCreateDestroy()
        {
            foreach (var gimmickObj in dynamicCreate_)
            {
                var gimmick = gimmickObj.GetComponent<IW_GimmickBase>();
                var dyn = gimmickObj.GetComponent<IW_DynamicCreateObjectBase>();

                if (gimmick == null || dyn == null)
                {
                    continue;
                }

                var destroyAction = dyn.GetDestroyAction();
                if (destroyAction != null)
                {
                    // The destroy action is run through the owning gimmick, the same way as any
                    // other trigger.
                    ExecuteTrigger(gimmick, destroyAction);
                }
            }
            dynamicCreate_.Clear();
        }

        /// <summary>
        /// Single-object form of the method above. If del lacks either component, it returns early
        /// and the object stays in dynamicCreate_. Otherwise it is removed whether or not it has a
        /// destroy action.
        /// </summary>
        public void DynamicCreateDestroy(GameObject del)
        {
            var gimmick = del.GetComponent<IW_GimmickBase>();
            var dyn = del.GetComponent<IW_DynamicCreateObjectBase>();

            if (gimmick == null || dyn == null)
            {
                return;
            }

            var destroyAction = dyn.GetDestroyAction();
            if (destroyAction != null)
            {
                ExecuteTrigger(gimmick, destroyAction);
            }
            dynamicCreate_.Remove(del);
        }

        /// <summary>
        /// Releases objects waiting in waitChatComplete_ once CheckAllSynchronizeReady reports them
        /// ready. At most one object is released per call, so several ready objects drain over that
        /// many calls.
        /// </summary>
        void CheckDynamicObject()
        {
            foreach (var dyno in waitChatComplete_)
            {
                if (CheckAllSynchronizeReady(dyno))
                {
                    IW_DynamicCreateObjectBase com = dyno.GetComponent<IW_DynamicCreateObjectBase>();
                    // Runs the entity delegate before the object leaves the waiting collection.
                    com.CallEntityDelegate();
                    waitChatComplete_.Remove(dyno);
                    break;      //collectionをアクセス中に削除しないため
                }
            }
        }

        /// <summary>
        /// For every registered key, Input.GetKeyDown and GetKeyUp are true only in the frame of
        /// the press or release. Each listed gimmick therefore gets one KeyDown or KeyUp trigger
        /// per press. Null entries, which include destroyed Unity objects, are skipped.
        /// </summary>
        void CheckKey()
        {
            foreach (var key in keyDownDic_.Keys)
            {
                if (Input.GetKeyDown(key))
                {
                    foreach (var gimmick in keyDownDic_[key])
                    {
                        if (gimmick != null)
                        {
                            ExecuteTrigger(gimmick, IW_GimmickTriggerType.BehaviorOnKeyDown);
                        }
                    }
                }
            }
            // Key-up handling is a separate pass over its own dictionary. A key can appear in both
            // dictionaries, and a press and release can both fire in the same call.
            foreach (var key in keyupDic_.Keys)
            {
                if (Input.GetKeyUp(key))
                {
                    foreach (var gimmick in keyupDic_[key])
                    {
                        if (gimmick != null)
                        {
                            ExecuteTrigger(gimmick, IW_GimmickTriggerType.BehaviorOnKeyUp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Anchors the non-builtin schedule clock by pairing a realtime reading with
        /// IWTime.CurrentTime. CheckSchedule derives the current time from this pair. Example:
        /// anchored at realtime 10.0 with current time 1000, a call at realtime 12.5 uses 1002.5.
        /// </summary>
        public void RegistScheduleBaseTime()
        {
            registedSliceTime_ = Time.realtimeSinceStartup;
            registedCurrentTime_ = IWTime.CurrentTime;     //起動時に登録し、経過時間を加算して現在時刻を演算する
            foreach (var sch in scheduleTriggers_)
            {
                // Only schedules on the non-builtin clock are reset; builtin-clock schedules keep
                // their state.
                if (sch != null && sch.UseBuiltinClock == false)
                {
                    sch.BasisTime = 0;
                    // A negative RegistTime sends the next CheckSchedule pass down its first-run
                    // branch for this schedule.
                    sch.SetRegistTime(-1);
                }
            }
        }

        /// <summary>
        /// Same anchoring as RegistScheduleBaseTime, but for the builtin clock. Its base is the
        /// local DateTime.Now converted to Unix time by GameTimeManager, and only schedules with
        /// UseBuiltinClock are reset.
        /// </summary>
        public void RegistBuiltInClockTime()
        {
            registedBuiltinSliceTime_ = Time.realtimeSinceStartup;
            registedBuiltinCurrentTime_ = GameTimeManager.GetUnixTimeByDataTime(DateTime.Now);     //起動時に登録し、経過時間を加算して現在時刻を演算する
            foreach (var sch in scheduleTriggers_)
            {
                if (sch != null && sch.UseBuiltinClock == true)
                {
                    sch.BasisTime = 0;
                    sch.SetRegistTime(-1);
                }
            }
        }

        /// <summary>
        /// Returns how far aimTime lies ahead of the current position within a repeating cycle of
        /// length maxTime. Example: current time 250 and maxTime 100 give cycle 2 and remainder 50,
        /// so aimTime 80 returns 30. A result below zero means the aim point has already passed in
        /// this cycle.
        /// </summary>
        static float CalcAimTime(float aimTime, float maxTime)
        {
            double curTime = IWTime.CurrentTime;
            int cycle = (int)(curTime / maxTime);
            double caremainer = curTime - ((double)cycle * maxTime);

            float ret = (float)(aimTime - caremainer);

            return ret;
        }

        /// <summary>
        /// Fires schedule elements whose timing the schedule position has crossed since the
        /// previous call. aim is the position GetCurrentFreq returns for the chosen clock.
        /// RegistTime keeps the previous aim, and each call fires the elements between the two. The
        /// first pass after a reset or skip takes a separate branch that can start actions part-way
        /// through. The element searches assume elements_ is ordered by ascending timing_.
        /// </summary>
        void CheckSchedule()
        {
            float sliceTime = Time.realtimeSinceStartup;        //getSlice
            float diffTime = 0;
            var nowTime = registedCurrentTime_ + diffTime;
            foreach (var sch in scheduleTriggers_)
            {
                if (sch != null && sch.isActiveAndEnabled)
                {
                    // Schedules that are neither designated nor given a non-zero max time are
                    // never evaluated.
                    if (sch.IsDesignation() || sch.GetMaxTime() != 0)
                    {
                        // An empty or not-ready schedule is skipped without updating RegistTime,
                        // so it resumes from its old position once ready.
                        if (sch.elements_.Count == 0 || sch.IsReady == false)    //0だと止まる
                        {
                            continue;
                        }
                        if (sch.UseBuiltinClock == true)
                        {
                            // A zero anchor means RegistBuiltInClockTime has not stored a time
                            // yet, so builtin-clock schedules wait.
                            if (registedBuiltinCurrentTime_ == 0)
                            {
                                continue;
                            }
                            diffTime = (sliceTime - registedBuiltinSliceTime_);
                            nowTime = (registedBuiltinCurrentTime_ + diffTime);
                        }
                        else
                        {
                            // Same guard for the non-builtin clock, which RegistScheduleBaseTime
                            // anchors.
                            if (registedCurrentTime_ == 0)
                            {
                                continue;
                            }
                            diffTime = (sliceTime - registedSliceTime_);
                            nowTime = (registedCurrentTime_ + diffTime);
                        }

                        double aim = sch.GetCurrentFreq(nowTime);
                        var startValue = sch.RegistTime;
                        // First-frame catch-up applies when the schedule uses either the
                        // first-frame or the previous-frame mode.
                        var bUseFirstFrame = sch.IsUseFirstFrame() || sch.IsUsePreviousFrame();
                        // A pending SkipTime forces a fresh start: it becomes the new BasisTime,
                        // aim is recomputed from it, and the first-run branch runs. Resetting
                        // SkipTime to NaN consumes the skip so it applies once.
                        if (!float.IsNaN(sch.SkipTime))
                        {
                            startValue = -1;
                            bUseFirstFrame = true;
                            sch.BasisTime = sch.SkipTime;

                            aim = sch.GetCurrentFreq(nowTime);

                            sch.SkipTime = float.NaN;
                            sch.UseSkip = true;
                        }
                        // A negative aim also skips SetRegistTime, so the stored start value is
                        // kept for the next call.
                        if (aim < 0)        //Max値を考慮して実施
                        {
                            continue;
                        }
                        if (startValue < 0)  //データ記録開始初回
                        {
                            if (bUseFirstFrame)
                            {
                                // Catch-up picks the latest element at or before aim. Example with
                                // timings 0, 10 and 20: aim 15 picks 10 and aim 25 picks 20. An
                                // aim before the first timing picks the last element. -1 stays
                                // only if no interval matched.
                                double? FirstFrameTime = -1;
                                if (aim < sch.elements_[0].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_)
                                {
                                    FirstFrameTime = sch.elements_[sch.elements_.Count - 1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                                }
                                else if (sch.elements_[sch.elements_.Count - 1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ <= aim)
                                {
                                    FirstFrameTime = sch.elements_[sch.elements_.Count - 1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                                }
                                else
                                {
                                    // Finds i with timing[i] <= aim < timing[i+1]; this relies on
                                    // the ascending order.
                                    for (int i = 0; i < sch.elements_.Count - 1; i++)
                                    {
                                        if (sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ <= aim
                                         && aim < sch.elements_[i + 1].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_)
                                        {
                                            FirstFrameTime = sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                                            break;
                                        }
                                    }
                                }
                                if (FirstFrameTime >= 0)
                                {
                                    bool usePrevFrame = false;
                                    // Previous-frame mode is ignored when this start came from a
                                    // skip, so only the elements at exactly the chosen timing run.
                                    if (!sch.UseSkip && sch.IsUsePreviousFrame())
                                    {
                                        usePrevFrame = true;
                                    }
                                    for (int i = 0; i < sch.elements_.Count; i++)
                                    {
                                        var eleObj = sch.elements_[i];

                                        // Runs every element sharing the chosen timing. In
                                        // previous-frame mode it also runs every earlier element,
                                        // which replays the schedule up to that point.
                                        if (FirstFrameTime == eleObj.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ ||
                                            (usePrevFrame && FirstFrameTime >= eleObj.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_))
                                        {

                                            if (sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_ != null &&
                                                sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var trg))
                                            {
                                                // Elements whose trigger has no
                                                // IW_GimmickTriggerCluster, or no gimmick base above
                                                // it, are silently passed over.
                                                var gimmickOBj = IW_GimmickTriggerCluster.FindGimmickBaseAttached(sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform);

                                                if (gimmickOBj != null)
                                                {
                                                    var gimmick = gimmickOBj.GetComponent<IW_GimmickBase>();
                                                    // The offset is how far past the element's timing
                                                    // the schedule already is. With aim 15 and timing
                                                    // 10, video and timeline actions start 5 seconds in.
                                                    InitiaiActionManipulate(trg, aim - FirstFrameTime.Value);
                                                    var castType = gimmick.CastType;
                                                    // The trigger runs with cast type Local, and the
                                                    // gimmick's own cast type is restored right after.
                                                    // Only the execution inside the branch sees Local.
                                                    gimmick.SetCastType(IW_CastType.Local);
                                                    ExecuteTrigger(gimmickOBj.GetComponent<IW_GimmickBase>(), trg);
                                                    gimmick.SetCastType(castType);
                                                    // Records the index just run; with several matches
                                                    // it holds the last one. The next normal pass uses
                                                    // it to avoid firing that element a second time.
                                                    sch.ExecSection = i;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else    //それ以降
                        {
                            for (int i = 0; i < sch.elements_.Count; i++)
                            {
                                var eleObj = sch.elements_[i];
                                // Fires elements in the window [startValue, aim). When aim has
                                // wrapped below startValue, only elements before aim fire.
                                // Example: startValue 8, aim 12 and timings 0, 10, 20 fire 10. A
                                // wrap from 95 to 3 fires 0.
                                if ((startValue <= eleObj.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ && eleObj.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ < aim)  //かつ指定時間を超えているなら、かつ1回だけ実施、巻き戻し考慮 ==固定シーケンス呼び出し
                                 || (startValue > aim && eleObj.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_ < aim))    //巻き戻し
                                {
                                    // ExecSection is cleared on the first matching element, so the
                                    // catch-up index suppresses at most one element, and only if
                                    // that element is the first match.
                                    var prev = sch.ExecSection;
                                    sch.ExecSection = -1;
                                    if (prev != i && sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_ != null)
                                    {
                                        var gimmickOBj = IW_GimmickTriggerCluster.FindGimmickBaseAttached(sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.transform);

                                        if (gimmickOBj != null)
                                        {
                                            var gimmick = gimmickOBj.GetComponent<IW_GimmickBase>();
                                            // Resets the video start offset that catch-up may have
                                            // set, so regular firings play from the beginning.
                                            SecondActionManipulate(sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.GetComponent<IW_GimmickTriggerCluster>());
                                            var castType = gimmick.CastType;
                                            gimmick.SetCastType(IW_CastType.Local);
                                            ExecuteTrigger(gimmickOBj.GetComponent<IW_GimmickBase>(), sch.elements_[i].GetComponent<IW_GimmickTrigger_ScheduleElement>().gimmickTrigger_.GetComponent<IW_GimmickTriggerCluster>());
                                            gimmick.SetCastType(castType);
                                            // After a normal firing, a later catch-up may use
                                            // previous-frame mode again.
                                            sch.UseSkip = false;
                                        }
                                    }
                                }
                            }
                        }
                        // Stores aim as the start of the next window, so each element fires once
                        // per crossing.
                        sch.SetRegistTime(aim);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the catch-up offset in seconds. Video control actions receive it as StartTime
        /// and Timeline actions through SetSecond; other action types are left as they are.
        /// </summary>
        void InitiaiActionManipulate(IW_GimmickTriggerCluster trg, double diffSec)
        {
            foreach (var actObj in trg.GetActionList())
            {
                if (actObj.TryGetComponent<IW_GimmickActionCluster>(out var act))
                {
                    if (act.GetActionType() == IW_GimmickActionType.VideoPlayerControl)
                    {
                        ((IW_GimmickAction_VideoPlayerControl)act).StartTime = (float)diffSec;
                    }
                    else if (act.GetActionType() == IW_GimmickActionType.Timeline)
                    {
                        ((IW_GimmickAction_Timeline)act).SetSecond(diffSec);
                    }
                }
            }
        }

        /// <summary>
        /// Only video StartTime is reset to 0. A timeline second set during catch-up is not changed
        /// here.
        /// </summary>
        void SecondActionManipulate(IW_GimmickTriggerCluster trg)
        {
            foreach (var actObj in trg.GetActionList())
            {
                if (actObj.TryGetComponent<IW_GimmickActionCluster>(out var act))
                {
                    if (act.GetActionType() == IW_GimmickActionType.VideoPlayerControl)
                    {
                        ((IW_GimmickAction_VideoPlayerControl)act).StartTime = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Polls every active value trigger and runs the actions found for each changed section.
        /// All of them run with cast type Local, with the gimmick's own cast type restored after
        /// the loop.
        /// </summary>
        void CheckValue()
        {
            foreach (var val in valueTriggers_)
            {
                if (val != null && val.isActiveAndEnabled)
                {
                    var sections = val.Polling();   //変化したElementを拾う
                    if (sections.Count != 0)
                    {
                        var gimmickBaseObject = IW_GimmickTriggerCluster.FindGimmickBaseAttached(val.gameObject.transform);
                        // If no gimmick base with IW_GimmickBase is found above the trigger, the
                        // sections returned by this poll run nothing.
                        if (gimmickBaseObject != null && gimmickBaseObject.TryGetComponent<IW_GimmickBase>(out var gimmick))
                        {
                            var castType = gimmick.CastType;
                            gimmick.SetCastType(IW_CastType.Local);    //ローカル専用として実行
                            foreach (var sect in sections)    //複数発火するケースも想定して、動作も配列にしておく。
                            {
                                // SearchActions maps one changed section to its actions; they are
                                // passed to ExecuteTrigger together as an array.
                                var aticontrims = val.SearchActions(sect);
                                ExecuteTrigger(gimmickBaseObject.GetComponent<IW_GimmickBase>(), aticontrims.ToArray());
                            }
                            gimmick.SetCastType(castType);
                        }
                    }
                }
            }
        }

        //wsでdata受信した場合はこっち
        public void RecieveSynchronize(IW_GimmickSynchronize sync, ushort offset, byte[] data)
        {
            // The bool test on sync is Unity's object check, false for null or destroyed
            // components. The offset is mapped back to an action type, and offsets that give None
            // are dropped.
            if (sync)
            {
                var type = sync.GetTypeByOffset(offset);
                if (type != IW_GimmickActionType.None)
                {
                    SynchronizeAction(sync, type, data);
                }
            }
        }

        /// <summary>
        /// Applies an initial-state buffer that holds one block per action type at that type's
        /// offset. Each type is checked on its own, and a short buffer only skips the types it
        /// cannot cover.
        /// </summary>
        public void RecieveSynchronizeInitData(IW_GimmickSynchronize sync, byte[] data)
        {
            if (sync)
            {
                foreach (IW_GimmickActionType type in sync.ActionTypes)
                {
                    UInt16 offset = sync.GetOffset(type);
                    // Example: offset 12 and size 8 need at least 20 bytes. The handler then
                    // receives everything from byte 12 to the end, not just its 8 bytes.
                    if (data.Length >= offset + sync.GetEachSize(type))
                    {
                        SynchronizeAction(sync, type, data.Skip(offset).ToArray());
                    }
                    else
                    {
                        IWLog.Warning("RecieveSynchronize error: " + sync.gameObject + " dataLength: " + data.Length, unchecked((System.UInt64)(4294967296 << 0)));
                    }
                }
            }
        }

        /// <summary>
        /// Marks the sync component as set before dispatch. This happens even for the action types
        /// that are ignored below or unknown.
        /// </summary>
        private void SynchronizeAction(IW_GimmickSynchronize sync, IW_GimmickActionType type, byte[] data)
        {
            sync.IsSet = true;
            switch (type)
            {
                case IW_GimmickActionType.Color: RecieveColorData(sync, data); break;
                case IW_GimmickActionType.Position: RecievePosData(sync, data); break;
                case IW_GimmickActionType.AddPosition: ReceiveAddPosData(sync, data); break;
                case IW_GimmickActionType.AddRotation: ReceiveAddRotationData(sync, data); break;
                case IW_GimmickActionType.Rotation: RecieveRotate(sync, data); break;
                case IW_GimmickActionType.Slide: RecieveSlideData(sync, data); break;
                case IW_GimmickActionType.SyncSound: ReceiveSyncSoundData(sync, data); break;
                case IW_GimmickActionType.DestroyObject: ReceiveDestroyObject(sync, data); break;
                case IW_GimmickActionType.Transform: ReceiveTransform(sync, data); break;
                case IW_GimmickActionType.SetActive: ReceiveSetActive(sync, data); break;
                case IW_GimmickActionType.VideoPlayerControl: RecievVideoData(sync, data); break;
                case IW_GimmickActionType.AnimatorSpeed: RecieveAnimatorSpeed(sync, data); break;
                case IW_GimmickActionType.AnimatorParamInt: ReceiveAnimatorParamInt(sync, data); break;
                case IW_GimmickActionType.AnimatorParamFloat: ReceiveAnimatorParamFloat(sync, data); break;
                case IW_GimmickActionType.AnimatorParamBool: ReceiveAnimatorParamBool(sync, data); break;
                case IW_GimmickActionType.AnimatorParamTrigger: ReceiveAnimatorParamTrigger(sync, data); break;
                case IW_GimmickActionType.SyncHolder: RecieveSyncHolderInfo(sync, data); break;
                case IW_GimmickActionType.TransformByCenter: RecieveTransform(sync, data); break;
                case IW_GimmickActionType.TransformAngleVelocity: RecieveTransformVelocity(sync, data); break;
                case IW_GimmickActionType.SetParticlePlay: ReceiveSetParticlePlay(sync, data); break;
                case IW_GimmickActionType.ComponentActive: ReceiveComponentActive(sync, data); break;
                case IW_GimmickActionType.VelocityData: ReceiveVelocityData(sync, data); break;
                case IW_GimmickActionType.ForceData: ReceiveForceData(sync, data); break;
                case IW_GimmickActionType.SetText: ReceiveSetText(sync, data); break;
                case IW_GimmickActionType.SetLight: ReceiveSetLight(sync, data); break;
                case IW_GimmickActionType.SetMat: ReceiveSetMatData(sync, data); break;
                case IW_GimmickActionType.AngularVelocityData: ReceiveAngularVelocityData(sync, data); break;
                case IW_GimmickActionType.Timeline: RecieveTimeline(sync, data); break;
                case IW_GimmickActionType.TimerEffectData: SyncSoundToDataOnlyRecv(sync, data); break;
                case IW_GimmickActionType.PostProcess: RecievePostProcess(sync, data); break;
                case IW_GimmickActionType.SwitchCamera: RecieveSwitchCamera(sync, data); break;
                case IW_GimmickActionType.TargetTextureCamera: RecieveTargetTextureCameraActive(sync, data); break;
                case IW_GimmickActionType.PickupRequest: RecievePickupChatInfo(sync, data); break;
                case IW_GimmickActionType.WorldVideoURL: ReceiveSetURL(sync, data); break;
                case IW_GimmickActionType.SelfieCameraControl: SelfieCameraReceive(sync, data); break;
                case IW_GimmickActionType.TouchPlayer: RecieveTouchPlayer(sync, data); break;
                case IW_GimmickActionType.AmbientLight: RecieveAmbientLight(sync, data); break;
                case IW_GimmickActionType.DirectionalLight: RecieveDirectionalLight(sync, data); break;
                case IW_GimmickActionType.PresentOpen: RecievePresentOpen(sync, data); break;
                case IW_GimmickActionType.ScheduleOffset: RecieveScheduleOffset(sync, data); break;
                case IW_GimmickActionType.PdfDisplay: RecievePDFDisplay(sync, data); break;
                case IW_GimmickActionType.ValueStore: RecieveValueStore(sync, data); break;
                case IW_GimmickActionType.FadeColor: RecieveFadeColor(sync, data); break;
                case IW_GimmickActionType.TextureIndex: RecieveTextureIndex(sync, data); break;
                case IW_GimmickActionType.FlagStore: RecieveFlagStore(sync, data); break;
                case IW_GimmickActionType.WebViewDisplay: RecieveWebViewDisplay(sync, data); break;
                case IW_GimmickActionType.RendererVisibility: RecieveRendererVisibility(sync, data); break;
                case IW_GimmickActionType.WebVideoPlayer: RecieveWebVideoPlayer(sync, data); break;
                case IW_GimmickActionType.LiveVideoPlayer: RecieveLiveVideoPlayer(sync, data); break;
                case IW_GimmickActionType.InquiryServer: RecieveInquiryServer(sync, data); break;
                case IW_GimmickActionType.ActivateObjectBundle: ReceiveActivateObjectBundle(sync, data); break;
                case IW_GimmickActionType.OperateParticle: ReceiveOperateParticle(sync, data); break;
                case IW_GimmickActionType.Timer: RecieveOnTimerAction(sync, data); break;

                //認識系はローカル限定なためここでは扱わない。
                case IW_GimmickActionType.Quest:
                case IW_GimmickActionType.AREnable:
                case IW_GimmickActionType.ARRequired:
                case IW_GimmickActionType.ScoreCount:
                case IW_GimmickActionType.ScoreReset:
                case IW_GimmickActionType.SessionScoreReset:
                case IW_GimmickActionType.StateStore:
                case IW_GimmickActionType.QRCodeRelay:
                case IW_GimmickActionType.RoundIndex:
                case IW_GimmickActionType.SmartphoneSaveIndex:
                case IW_GimmickActionType.TouchRequest:
                case IW_GimmickActionType.OperateDevice:
                case IW_GimmickActionType.TargetTextureCameraControl:
                case IW_GimmickActionType.SpatialTracking:
                    break;
                default: break;
            }
        }

        //actionなのでgimmick側を通過しておく
        void SendSynchronize(IW_GimmickSynchronize sync, IW_GimmickActionType type, byte[] data, bool bBroadcast = false)
        {
            // Sends with priority factor 0 through the common nearcast path.
            NearcastSynchronize(sync, type, 0, data, bBroadcast);
        }

        /// <summary>
        /// The priority factor decides whether this offset is sent now and fills pf through the ref
        /// argument. Nothing is sent if it declines or has no buffer for the offset.
        /// </summary>
        void SendSynchronizewithPF(IW_GimmickSynchronize sync, IW_GimmickActionType type, IWPriorityFactor priorityFactor, bool bBroadcast = false)
        {
            var ofs = sync.GetOffset(type);
            var pf = 0f;
            if (priorityFactor.SendRequest(ofs, ref pf, false))
            {
                var sendData = priorityFactor.GetSendBuffer(ofs);
                if (sendData != null)
                {
                    NearcastSynchronize(sync, type, pf, sendData, bBroadcast);
                }
            }
        }

        /// <summary>
        /// Returns true for every type, so NearcastSynchronize always takes the position-carrying
        /// path.
        /// </summary>
        bool NeedNearcastPosition(IW_GimmickActionType type)
        {
            return true;
        }

        /// <summary>
        /// Sends only for a live sync component with a positive EntityID, addressed by the action
        /// type's offset. The position variant also passes the component's transform. Otherwise it
        /// logs a warning and sends nothing.
        /// </summary>
        void NearcastSynchronize(IW_GimmickSynchronize sync, IW_GimmickActionType type, float pf, byte[] data, bool broadcast = false)
        {
            if (sync && sync.EntityID > 0)
            {
                if (NeedNearcastPosition(type))
                    IWClient.Instance.EntityNearcastPosition(sync.EntityID, sync.transform, sync.GetOffset(type), pf, data, broadcast);
                else
                    IWClient.Instance.EntityNearcast(sync.EntityID, sync.GetOffset(type), pf, data, broadcast);
            }
            else
            {
                IWLog.Warning("IW_GimmickSynchronize EntityID not set: " + (sync ? sync.gameObject : null), unchecked((System.UInt64)(4294967296 << 0)));
            }
        }

        /// <summary>
        /// Creation data is sent at offset 0, with priority factor 0 and broadcast set. An entityId
        /// of 0 logs a warning instead.
        /// </summary>
        void SendCreateObjectData(ulong entityId, byte[] data)
        {
            if (entityId > 0)
            {
                IWClient.Instance.EntityNearcast(entityId, 0, 0, data, true);
            }
            else
            {
                IWLog.Warning("IW_GimmickSynchronize EntityID not set: " + entityId, unchecked((System.UInt64)(4294967296 << 0)));
            }
        }
    }
}
