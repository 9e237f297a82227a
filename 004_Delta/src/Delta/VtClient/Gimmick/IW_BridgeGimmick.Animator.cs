/*
 * Turns gimmick actions into fixed-layout byte buffers that are passed to SendSynchronize, and
 * decodes received buffers to apply the same change locally: schedule offsets, selfie cameras,
 * object activation, angular velocity, animator parameters and animator speed. Each Send method
 * sizes its buffer with IW_GimmickActionCluster.GetSynchroDataSize and writes fields with MrsGen
 * at fixed byte offsets, and its matching Receive method must read the same offsets back. Save
 * data is kept in step with the server as well: RequestSaveDataAllGet fetches mission/list and
 * writes each entry into saveDataList_, while the SendUpdateSaveData methods only append
 * MissionUpdatorQueue entries to missionUpdatorQueues_. Selfie camera requests whose avatar is not
 * loaded yet are parked in selfieSearchData_ and retried by the SelfieAvatarCheck coroutine and by
 * AfterLoadAvatarNotice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.Gimmick;
using IwSdk.Component.SaveData;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using AppFlowType = Delta.Core.Utility.AppConfig.FlowType;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Writes a server-provided point and count into the save data entry whose Key matches;
        /// only the first matching entry is touched, and a key that matches nothing is ignored
        /// without any log.
        /// </summary>
        void ApplySaveDataCurrent(string key, string subkey, int point, int count)
        {
            bool find = false;
            foreach (var k in saveDataList_)
            {
                if (k.Key == key)
                {
                    // The subkey must already exist in the entry; an unknown subkey is logged as
                    // an error and nothing is stored.
                    if (k.FindSubKey(subkey) != null) k.SetCurrentSubKey(subkey, point, count);
                    else Debug.LogError("Unknown subkey : " + subkey + "   in key : " + key);
                    find = true;
                    // Stops at the first match, so duplicate keys in saveDataList_ after the first
                    // one never receive server values.
                    break;
                }
            }
        }
        /// <summary>
        /// Builds one update request and appends it to missionUpdatorQueues_; nothing is sent from
        /// here. The amount comes from the point argument, while the limits and the allowed update
        /// count come from sendSubKey.
        /// </summary>
        void SendUpdateSaveData(IW_SaveData saveData, string key, IW_SaveDataElementType addType, IW_SaveData.SubKeyData sendSubKey, int point)
        {
            var roomIdTxt = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString();
            Debug.LogError("新方式で送る " + addType.ToString() + " " + point);
            var missionUpdatorQueue = new MissionUpdatorQueue();
            missionUpdatorQueue.event_id = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId;
            missionUpdatorQueue.room_id = (int)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId;
            missionUpdatorQueue.key = key;
            missionUpdatorQueue.sub_key = sendSubKey.subKey_;
            // Stores the enum's integer value, so the numbering of IW_SaveDataElementType is what
            // reaches the queue.
            missionUpdatorQueue.point_type = (int)addType;  // update/add
            missionUpdatorQueue.point = (int)point;   // 増減値
            missionUpdatorQueue.point_limit = sendSubKey.maxPoint_; // 最大値
            missionUpdatorQueue.point_min_limit = sendSubKey.minPoint_;   // 最小値
            missionUpdatorQueue.update_limit = sendSubKey.maxCount_; // 更新可能回数
            // Keeps a reference to the save data the update belongs to, so later handling of the
            // queue entry can reach it.
            missionUpdatorQueue.targetData_ = saveData;
            missionUpdatorQueues_.Add(missionUpdatorQueue);
        }


        /// <summary>
        /// Same queue entry as SendUpdateSaveData, except that the amount is taken from
        /// sendKey.point_ instead of from a separate argument.
        /// </summary>
        void SendUpdateSaveDataOld(IW_SaveData saveData, string key, IW_SaveDataElementType addType, IW_SaveData.SubKeyData sendKey)
        {
            var roomIdTxt = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString();
            var missionUpdatorQueue = new MissionUpdatorQueue();
            missionUpdatorQueue.event_id = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId;
            missionUpdatorQueue.room_id = (int)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId;
            missionUpdatorQueue.key = key;
            missionUpdatorQueue.sub_key = sendKey.subKey_;
            missionUpdatorQueue.point_type = (int)addType;  // update/add
            missionUpdatorQueue.point = sendKey.point_;   // 増減値
            missionUpdatorQueue.point_limit = sendKey.maxPoint_; // 最大値
            missionUpdatorQueue.point_min_limit = sendKey.minPoint_;   // 最小値
            missionUpdatorQueue.update_limit = sendKey.maxCount_; // 更新可能回数
            missionUpdatorQueue.targetData_ = saveData;
            missionUpdatorQueues_.Add(missionUpdatorQueue);
        }

        private void SendTest()
        {

        }
        /// <summary>
        /// セーブデータ一括取得リクエスト
        /// </summary>
        public void RequestSaveDataAllGet()
        {
            // ローカルモードでは事前にセーブデータを入れてるのでなにもしない
            if (AppConfig.flowType == AppFlowType.local) return;

            // With no event ticket info, the event id falls back to 0 instead of throwing; the
            // room id is cast to int as in the update queue.
            var roomIdTxt = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString();
            var requestData = MissionListContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.eventId ?? 0, (int)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "mission/list",
                WebRequestManager.ReceiveType.Json,
                (WWWForm)requestData,
                () =>
                {
                    // Runs only on success: parses the JSON text held by WebRequestManager,
                    // applies every mission entry and only then refreshes ranking and the point
                    // panel, so both of them see the updated values.
                    var missionListResponce = MissionListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    var dat = missionListResponce.__dat;
                    foreach (var data in dat.missionList)
                        ApplySaveDataCurrent(data.key, data.subKey, data.point, data.count);
                    RefreshRankingData(null);
                    CheckPointPanel();
                },
                (errorCode, container) =>
                {
                    // This one error code is logged and handed to FailedNextRequest; every other
                    // code goes to the default failure handling.
                    if (errorCode == -14000)
                    {
                        Debug.LogError("サーバーAPIの移植依頼 mission/list");
                        SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                    }
                    else
                        WebRequestManager.DefaultFailureHandling(errorCode, container);
                });
        }

        /// <summary>
        /// セーブデータのダンプ
        /// </summary>
        public string DumpSaveData(bool sub)
        {
            // Builds a text dump by string concatenation. Example: key "A" with point 5 and one
            // subkey "s" holding p=2, c=1 gives "Key:A Point:5\ns:p=2 c=1 \n" when sub is true,
            // and only "Key:A Point:5\n" when it is false.
            string ret = "";
            foreach (var k in saveDataList_)
            {
                ret += "Key:" + k.Key + " Point:" + k.CurrentPoint().ToString() + "\n";
                if (sub)
                {
                    foreach (var c in k.CurrentSubKey)
                    {
                        ret += c.Key + ":p=" + c.Value.point_.ToString() + " c=" + c.Value.count_.ToString() + " ";
                    }
                    // The line break is added only when subkeys were written, so entries without
                    // subkeys leave no blank line.
                    if (k.CurrentSubKey.Count > 0) ret += "\n";
                }
            }
            return ret;
        }
        /// <summary>
        /// タイマー式の時間を合わせる（今だけ）
        /// </summary>
        /// <param name="obj">ゲームトリガーが設定されているオブジェクト</param>
        /// <param name="setTime">指定された時 今の時刻ではダメ</param>
        private void SetNowTime(GameObject obj, float setTime)
        {
            // Does nothing for a null object or one without an IW_GimmickTrigger_OnSchedule
            // component.
            if (obj != null)
            {
                if (obj.TryGetComponent<IW_GimmickTrigger_OnSchedule>(out var schedule))
                {
                    // SkipTime and LastSkipTime are both set to the same given value, so the
                    // schedule sees no gap between them.
                    schedule.SkipTime = setTime;
                    schedule.LastSkipTime = setTime;
                }
            }
        }

        /// <summary>
        /// タイマー式の時刻設定を送る
        /// </summary>
        /// <param name="obj">ゲームトリガーが設定されているオブジェクト</param>
        /// <param name="offset">指定された時 今の時刻ではダメ</param>
        private void SendScheduleOffset(GameObject obj, float offset, bool isBroadCast)
        {
            // Layout: byte 0 holds a flag that is always true and bytes 1 to 4 hold the offset as
            // a float; RecieveScheduleOffset reads the same positions.
            if (obj != null)
            {
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetScheduleOffset)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_f32(data, 1, offset);
                    SendSynchronize(sync, IW_GimmickActionType.SetScheduleOffset, data, isBroadCast);
                }
                else
                {
                    // Without a synchronize component the offset is neither sent nor applied
                    // locally; only a warning is logged.
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetScheduleOffset : " + obj);
                }
            }
        }
        /// <summary>
        /// タイマー式の時刻設定を受ける
        /// </summary>
        /// <param name="obj">ゲームトリガーが設定されているオブジェクト</param>
        private void RecieveScheduleOffset(IW_GimmickSynchronize obj, byte[] data)
        {
            // A buffer whose flag byte is false is ignored; otherwise the offset is applied to the
            // receiving object's own schedule trigger.
            if (MrsGen.get_bool(data, 0))
            {
                float offset = MrsGen.get_f32(data, 1);
                SetNowTime(obj.gameObject, offset);
            }
        }
        /// <summary>
        /// アバターが取れていない場合に記憶しておくためのクラス
        /// </summary>
        SelfieAvatarSearchData GetSelfieSearch(IW_GimmickAction_SetSelfieCamera dat)
        {
            // Returns the pending record for this action, or null when none is stored, through
            // List.Find.
            return selfieSearchData_.Find((e) => { return dat == e.callSelfieAction_; });
        }
        /// <summary>
        /// アバターが取れていない場合に記憶しておくためのクラス
        /// </summary>
        SelfieAvatarSearchData GetSelfieSearch(string avatarIdx)
        {
            // Finds the first pending record waiting for this avatar id; if several actions wait
            // for the same avatar, only the first is returned.
            return selfieSearchData_.Find((e) => { return avatarIdx == e.callSelfieAvatarId_; });
        }
        /// <summary>
        /// アバターが取れていない場合に記憶しておくためのクラス
        /// </summary>
        SelfieAvatarSearchData CreateSelfieSearch(IW_GimmickAction_SetSelfieCamera dat)
        {
            // Get-or-create: at most one record per action exists, so a repeated request for the
            // same action overwrites that record instead of adding a second one.
            var ret = selfieSearchData_.Find((e) => { return dat == e.callSelfieAction_; });
            if (ret == null)
            {
                ret = new SelfieAvatarSearchData();
                // The new record is added with default fields; SetAvatarSelfieCamera fills them
                // right after this call returns.
                selfieSearchData_.Add(ret);
            }
            return ret;
        }
        /// <summary>
        /// 送信していいか判定しないと何回もよばれるので
        /// </summary>
        /// <param name="act"></param>
        public void SelfieCamera(IW_GimmickAction_SetSelfieCamera act)
        {
            if (act == null) return;
            // Looks for the gimmick base on this object or its parents; NeedCast decides on it,
            // but either branch ends in SelfieCameraSend.
            var gmk = act.GetComponentInParent<IW_GimmickBase>();
            if (NeedCast(gmk))
            {
                SelfieCameraSend(act);
            }
            else
            {
                SelfieCameraSend(act);
            }
        }

        void SelfieCameraSend(IW_GimmickAction_SetSelfieCamera act)
        {
            if (null == act)
                return;

            int listIdx = 0;
            int actIdx = 0;
            // The action must belong to a gimmick base and resolve to a list index and an action
            // index; those two indices are what identifies the action on receivers.
            GameObject go = IW_GimmickTriggerCluster.FindGimmickBaseAttached(act.transform);

            // GimmickBaseを探す
            var ga = go == null ? null : go.GetComponent<IW_GimmickBase>();
            if (ga == null || !ga.GetGimmickActionListIdx(act, out listIdx, out actIdx))
                return;

            // 同期制御用コンポーネントを取得する
            var sync = GetGimmickSynchronize(go);
            if (null == sync)
                return;

            if (selfieCameraBuff_ == null)
            {
                // Allocated once and reused by every later send, so each call overwrites the
                // previous contents before SendSynchronize.
                selfieCameraBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetSelfieCamera)];
            }

            // Layout: 0 list index, 4 action index, 8 attach bone, 12 look-at bone, 16 camera
            // offset as float, and from 20 a string of up to 64 for the character UUID.
            MrsGen.set_i32(selfieCameraBuff_, 0, listIdx);
            MrsGen.set_i32(selfieCameraBuff_, 4, actIdx);
            MrsGen.set_i32(selfieCameraBuff_, 8, (int)act.actAttachAvatarBone_);
            MrsGen.set_i32(selfieCameraBuff_, 12, (int)act.actLockAtAvatarBone_);
            MrsGen.set_f32(selfieCameraBuff_, 16, act.actCameraOffset_);
            // The sender's own character UUID is sent, so every receiver points the camera at the
            // sending user's avatar.
            var uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

            MrsGen.set_str(selfieCameraBuff_, 20, uuid, 64);

            // 同期データを送信する
            SendSynchronize(sync, IW_GimmickActionType.SetSelfieCamera, selfieCameraBuff_, false);
        }
        /// <summary>
        /// Decodes the buffer written by SelfieCameraSend and applies the camera to the avatar
        /// named in it.
        /// </summary>
        void SelfieCameraReceive(IW_GimmickSynchronize obj, byte[] data)
        {
            if (data == null)
            {
                return;
            }
            int listIdx = MrsGen.get_i32(data, 0);
            int actIdx = MrsGen.get_i32(data, 4);

            // The indices are resolved against the receiver's own IW_GimmickBase, so they only hit
            // the same action if both sides hold the same action lists in the same order.
            var act = obj.GetComponent<IW_GimmickBase>().GetGimmickAction(listIdx, actIdx);
            // Rejects indices that resolve to nothing or to an action of another type, so a
            // mismatched list cannot be cast below.
            if (null == act || act.GetActionType() != IW_GimmickActionType.SetSelfieCamera) return;

            string avatarId = "";
            int attachIdx = MrsGen.get_i32(data, 8);
            int lockAtIdx = MrsGen.get_i32(data, 12);
            float offset = MrsGen.get_f32(data, 16);
            MrsGen.get_str(data, 20, ref avatarId, 64);
            var setAct = (IW_GimmickAction_SetSelfieCamera)(object)act;
            SetAvatarSelfieCamera(setAct.actSelfieCamera_, avatarId, (HumanBodyBones)attachIdx, (HumanBodyBones)lockAtIdx, offset, setAct);

        }


        /// <summary>
        /// Returns true only when the camera was attached to a loaded avatar. A false result after
        /// the avatar lookup means the request was saved in selfieSearchData_ for a later retry; a
        /// null camera returns false without saving anything.
        /// </summary>
        private bool SetAvatarSelfieCamera(Camera target, string avatarId, HumanBodyBones attach, HumanBodyBones lookat, float offset, IW_GimmickAction_SetSelfieCamera act)
        {
            if (target == null) return false;
            var srcAv = SingletonMonoBehaviour<OtherAvatarManager>.Instance.GetAvatarObject(avatarId);
            var avatarObj = srcAv == null ? null : srcAv.gameObject;
            // An id that no other avatar matches but that equals the local user's UUID resolves to
            // the local avatar from MoveManager.
            if (srcAv == null && avatarId == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid)
            {
                avatarObj = SingletonMonoBehaviour<MoveManager>.Instance.Avatar;
            }

            if (avatarObj == null)
            {
                // Stores every argument so a retry can repeat this exact call; the record is keyed
                // by action, so a new request from the same action replaces the avatar it waits
                // for.
                var rec = CreateSelfieSearch(act);
                rec.callSelfieAction_ = act;
                rec.callSelfieOffset_ = offset;
                rec.callSelfieAvatarId_ = avatarId;
                rec.callSelfieAttach_ = attach;
                rec.callSelfieLockat_ = lookat;
                return false;
            }

            var sync = target.GetComponent<IW_AvatarSelfieCameraSync>();
            if (sync == null)
            {
                // The sync component is added to the camera the first time only and reused
                // afterwards.
                sync = target.gameObject.AddComponent<IW_AvatarSelfieCameraSync>();
            }
            sync.SetAvatarSelfieCamera(avatarObj, attach, lookat, offset);
            // Also hands the camera to the action's SelfieStreamingOBS when one is set.
            if (act != null && act.SelfieStreamingOBS != null)
            {
                act.SelfieStreamingOBS.SetSelfieCamera(target);
            }
            return true;
        }

        /// <summary>
        /// Called with a just-loaded avatar: retries the pending request that waits for this
        /// character id.
        /// </summary>
        void AfterLoadAvatarNotice(OtherPlayer avatar)
        {
            if (selfieSearchData_ != null && avatar != null && avatar.SyncObj != null)
            {
                var rec = this.GetSelfieSearch(avatar.SyncObj.CharacterID);
                if (rec != null)
                {
                    if (rec.IsEnable)
                    {
                        // If this retry fails again, SetAvatarSelfieCamera updates the same
                        // record, which is then removed on the next line anyway.
                        SetAvatarSelfieCamera(rec.callSelfieAction_.actSelfieCamera_, rec.callSelfieAvatarId_, rec.callSelfieAttach_, rec.callSelfieLockat_, rec.callSelfieOffset_, rec.callSelfieAction_);
                    }
                    // The record is removed whether it was enabled or the retry succeeded, so it
                    // is not retried again later.
                    selfieSearchData_.Remove(rec);
                }
            }
        }
        /// <summary>
        /// Polls once per FixedUpdate and keeps going until selfieSearchData_ is null.
        /// </summary>
        System.Collections.IEnumerator SelfieAvatarCheck()
        {
            while (selfieSearchData_ != null)
            {
                yield return new WaitForFixedUpdate();
                int cnt = selfieSearchData_.Count;
                // cnt and i are both reduced after RemoveAt so the loop neither skips the next
                // record nor runs past the end. Example: records [A, B, C] with A applied: A is
                // removed, i goes back to -1 then 0 so B is checked next, and cnt drops to 2.
                for (int i = 0; i < cnt; i++)
                {
                    var rec = selfieSearchData_[i];
                    bool isDel = false;
                    // Null or disabled records are dropped without trying the camera again.
                    if (rec == null || !rec.IsEnable)
                    {
                        isDel = true;
                    }
                    else
                    {
                        // Success means the record can go; a failure leaves it in place, because
                        // SetAvatarSelfieCamera only updates the record it finds through
                        // CreateSelfieSearch.
                        isDel = SetAvatarSelfieCamera(rec.callSelfieAction_.actSelfieCamera_, rec.callSelfieAvatarId_, rec.callSelfieAttach_, rec.callSelfieLockat_, rec.callSelfieOffset_, rec.callSelfieAction_);
                    }
                    if (isDel)
                    {
                        cnt--;
                        selfieSearchData_.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Reached only when the loop ends because the list became null; a stop through
            // StopCoroutine never gets here.
            selfieCheckCoroutine_ = null;
        }
        /// <summary>
        /// Resets the pending record of this action but leaves it in the list.
        /// </summary>
        public void StopSelfieAvatarCheck(IW_GimmickAction_SetSelfieCamera actSelfie)
        {
            var rec = GetSelfieSearch(actSelfie);
            if (rec != null)
            {
                rec.Reset();
            }

        }
        public void StopSelfieAvatarSearch()
        {
            // Drops all pending records by replacing the list instead of setting it to null, so
            // the coroutine has to be stopped explicitly below.
            selfieSearchData_ = new List<SelfieAvatarSearchData>();
            if (selfieCheckCoroutine_ != null)
            {
                StopCoroutine(selfieCheckCoroutine_);
                // Cleared here because a coroutine stopped from outside never reaches its own
                // cleanup line.
                selfieCheckCoroutine_ = null;
            }
        }

        /// <summary>
        /// When NeedCast holds, the change is only sent and not applied here; otherwise it is
        /// applied locally at once.
        /// </summary>
        private void SendSetActive(GameObject gimmick, IW_GimmickAction_SetActive action, bool active, IW_GimmickBase gmk, bool isBroad)
        {
            if (NeedCast(gmk))
            {
                // 同期制御用コンポーネントを取得する
                var sync = GetGimmickSynchronize(gimmick);
                if (null == sync)
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetActive : " + gimmick);
                    // Returns without applying the change locally, so a missing synchronize
                    // component leaves the object as it was.
                    return;
                }

                // Layout: byte 0 is an always-true flag, byte 1 holds the requested active state.
                var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetActive)];
                MrsGen.set_bool(data, 0, true);
                MrsGen.set_bool(data, 1, active);
                SendSynchronize(sync, IW_GimmickActionType.SetActive, data, isBroad);
            }
            else
            {
                SetObjectActiveActive(gimmick, active);
            }
        }
        void ReceiveSetActive(IW_GimmickSynchronize obj, byte[] data)
        {
            // A false flag byte means the buffer carries no change and is ignored.
            if (MrsGen.get_bool(data, 0))
            {
                bool active = MrsGen.get_bool(data, 1);
                SetObjectActiveActive(obj.gameObject, active);
            }
        }

        /// <summary>
        /// Deactivation calls ObjectDeactive first, while the object is still active, and only then
        /// disables it; activation skips that step.
        /// </summary>
        void SetObjectActiveActive(GameObject obj, bool active)
        {
            if (obj != null)
            {
                if (!active)
                {
                    ObjectDeactive(obj);
                }
                obj.SetActive(active);
            }
        }
        /// <summary>
        /// Returns velo unchanged when there is no Rigidbody or isAdd is false; otherwise adds the
        /// current angular velocity. Example: velo (0,1,0) with current (0,2,0) and isAdd true
        /// gives (0,3,0).
        /// </summary>
        Vector3 GetAngularVelocity(Vector3 velo, GameObject obj, bool isAdd)
        {
            var rg = obj == null ? null : obj.GetComponent<Rigidbody>();
            if (rg == null) return velo;
            if (!isAdd) return velo;
            var pre = rg.angularVelocity;
            return (velo + pre);
        }
        /// <summary>
        /// 角速度を送信する
        /// </summary>
        void SendAngularVelocityData(GameObject obj, Vector3 velocity, float max)
        {
            // 同期制御用コンポーネントを取得する
            var sync = GetGimmickSynchronize(obj);

            if (angularVelocityBuff_ == null)
            {
                // One buffer is allocated once and reused, so each send overwrites the previous
                // values.
                angularVelocityBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAngularVelocity)];
            }

            // Layout: x, y and z at 0, 4 and 8, then the maximum at 12; unlike the other actions
            // there is no leading flag byte.
            MrsGen.set_f32(angularVelocityBuff_, 0, velocity.x);
            MrsGen.set_f32(angularVelocityBuff_, 4, velocity.y);
            MrsGen.set_f32(angularVelocityBuff_, 8, velocity.z);
            MrsGen.set_f32(angularVelocityBuff_, 12, max);
            // 同期データを送信する
            SendSynchronize(sync, IW_GimmickActionType.SetAngularVelocity, angularVelocityBuff_, false);
        }

        void ReceiveAngularVelocityData(IW_GimmickSynchronize obj, byte[] data)
        {
            var velocity = Vector3.zero;
            velocity.x = MrsGen.get_f32(data, 0);
            velocity.y = MrsGen.get_f32(data, 4);
            velocity.z = MrsGen.get_f32(data, 8);
            float max = MrsGen.get_f32(data, 12);
            // The holder synchronize component is passed along but SetAngularVelocityData does not
            // read it.
            SetAngularVelocityData(obj.gameObject, velocity, max, obj.GetComponent<IW_HolderSynchronize>());
        }

        void SetAngularVelocityData(GameObject obj, Vector3 velocity, float maxAnguler, IW_HolderSynchronize holder)
        {
            var rg = obj.GetComponent<Rigidbody>();
            if (rg != null)
            {
                // The limit is set before the velocity because Unity clamps angular velocity to
                // maxAngularVelocity; with the old limit still lower, the new velocity would be
                // cut down to it.
                rg.maxAngularVelocity = maxAnguler;
                rg.angularVelocity = velocity;
            }
        }

        /// <summary>
        /// アニメーターパラメータ(bool)を変更する
        /// </summary>
        void SendAnimatorParamBool(GameObject obj, int prmIdx, bool set, bool isBroadCast)
        {
            // 存在確認
            if (obj != null)
            {
                // 同期制御用コンポーネントを取得する
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Layout: byte 0 is an always-true flag, bytes 1 to 4 the parameter index,
                    // byte 5 the bool value.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAnimatorParamBool)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_i32(data, 1, prmIdx);
                    MrsGen.set_bool(data, 5, set);
                    SendSynchronize(sync, IW_GimmickActionType.SetAnimatorParamBool, data, isBroadCast);
                }
            }
        }
        void AnimatorParamBoolSet(GameObject obj, int prmIdx, bool set)
        {
            // 存在確認
            if (obj == null) return;
            // The parameter is addressed by its index; negative or too-large indices and objects
            // without an Animator are ignored.
            if (prmIdx < 0) return;
            // パラメータ取得
            var animator = obj.GetComponent<Animator>();
            if (null == animator) return;
            // パラメータ数確認
            if (animator.parameterCount <= prmIdx) return;
            // パラメータ名はObjectの中と同じにする
            animator.SetBool(animator.parameters[prmIdx].name, set);
        }
        void ReceiveAnimatorParamBool(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                bool pm = MrsGen.get_bool(data, 5);
                AnimatorParamBoolSet(obj.gameObject, prmIdx, pm);
            }
        }

        /// <summary>
        /// アニメーターパラメータ(float)を変更する
        /// </summary>
        void SendAnimatorParamFloat(GameObject obj, int prmIdx, float set, bool isBroadCast)
        {
            // 存在確認
            if (obj != null)
            {
                // 同期制御用コンポーネントを取得する
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Layout: byte 0 flag, bytes 1 to 4 parameter index, bytes 5 to 8 the float
                    // value.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAnimatorParamFloat)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_i32(data, 1, prmIdx);
                    MrsGen.set_f32(data, 5, set);
                    SendSynchronize(sync, IW_GimmickActionType.SetAnimatorParamFloat, data, isBroadCast);
                }
            }
        }
        void AnimatorParamFloatSet(GameObject obj, int prmIdx, float set)
        {
            // 存在確認
            if (obj == null) return;
            // Same guards as the bool setter: null object, negative index, no Animator or an index
            // past parameterCount all leave the animator untouched.
            if (prmIdx < 0) return;

            // パラメータ取得
            var animator = obj.GetComponent<Animator>();
            if (null == animator) return;
            // パラメータ数確認
            if (animator.parameterCount <= prmIdx) return;

            // パラメータ名はObjectの中と同じにする
            animator.SetFloat(animator.parameters[prmIdx].name, set);
        }
        void ReceiveAnimatorParamFloat(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                float pm = MrsGen.get_f32(data, 5);
                AnimatorParamFloatSet(obj.gameObject, prmIdx, pm);
            }
        }
        /// <summary>
        /// アニメーターパラメータ(int)を変更する
        /// </summary>
        void SendAnimatorParamInt(GameObject obj, int prmIdx, int set, bool isBroadCast)
        {
            // 存在確認
            if (obj != null)
            {
                // 同期制御用コンポーネントを取得する
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Layout: byte 0 flag, bytes 1 to 4 parameter index, bytes 5 to 8 the integer
                    // value.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAnimatorParamInt)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_i32(data, 1, prmIdx);
                    MrsGen.set_i32(data, 5, set);
                    SendSynchronize(sync, IW_GimmickActionType.SetAnimatorParamInt, data, isBroadCast);
                }
            }
        }
        void AnimatorParamIntSet(GameObject obj, int prmIdx, int set)
        {
            // 存在確認
            if (obj == null) return;
            // Index guards as in the other setters; the Animator must be on the object itself.
            if (prmIdx < 0) return;

            // パラメータ取得
            var animator = obj.GetComponent<Animator>();
            if (null == animator) return;
            // パラメータ数確認
            if (animator.parameterCount <= prmIdx) return;

            // パラメータ名はObjectの中と同じにする
            animator.SetInteger(animator.parameters[prmIdx].name, set);
        }
        void ReceiveAnimatorParamInt(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                int pm = MrsGen.get_i32(data, 5);
                AnimatorParamIntSet(obj.gameObject, prmIdx, pm);
            }
        }

        /// <summary>
        /// アニメーターパラメータ(trigger)を変更する
        /// </summary>
        void SendAnimatorParamTrigger(GameObject obj, int prmIdx, bool set, bool isBroadCast)
        {
            // 存在確認
            if (obj != null)
            {
                // 同期制御用コンポーネントを取得する
                var sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    // Layout matches the bool parameter: flag, index at 1, bool at 5.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAnimatorParamTrigger)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_i32(data, 1, prmIdx);
                    MrsGen.set_bool(data, 5, set);
                    SendSynchronize(sync, IW_GimmickActionType.SetAnimatorParamTrigger, data, isBroadCast);
                }
            }
        }
        void AnimatorParamTriggerSet(GameObject obj, int prmIdx, bool set)
        {
            // 存在確認
            if (obj == null) return;
            if (prmIdx < 0) return;
            // パラメータ取得
            var animator = obj.GetComponentInChildren<Animator>();
            if (null == animator) return;
            // パラメータ数確認
            if (animator.parameterCount <= prmIdx) return;
            // パラメータ名はObjectの中と同じにする
            animator.SetTrigger(animator.parameters[prmIdx].name);
        }
        void ReceiveAnimatorParamTrigger(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int prmIdx = MrsGen.get_i32(data, 1);
                bool pm = MrsGen.get_bool(data, 5);
                AnimatorParamTriggerSet(obj.gameObject, prmIdx, pm);
            }
        }
        /// <summary>
        /// Animatorの再生速度を変更する
        /// </summary>
        void SetAnimatorSpeed(GameObject obj, float playSpeed)
        {
            if (obj != null)
            {
                // Only Animators on objects that also carry a Renderer are reached, because the
                // search walks renderers and then checks each renderer's own object.
                var rendList = obj.GetComponentsInChildren<Renderer>();
                foreach (var rend in rendList)
                {
                    // Animater取得
                    var animator = rend == null ? null : rend.GetComponent<Animator>();
                    if (animator != null)
                    {
                        // 再生速度設定
                        animator.speed = playSpeed;
                    }
                }
            }
        }
        void SendAnimatorSpeed(GameObject obj, float playSpeed, bool isBroadCast)
        {
            if (obj != null)
            {
                // 同期制御用コンポーネントを取得する
                var sync = GetGimmickSynchronize(obj);
                if (null != sync)
                {
                    // 同期データを作成する
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAnimatorSpeed)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_f32(data, 1, playSpeed);
                    // 同期データを送信する
                    SendSynchronize(sync, IW_GimmickActionType.SetAnimatorSpeed, data, isBroadCast);
                }
                else
                {
                    // Without a synchronize component the speed is neither sent nor applied
                    // locally.
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetAnimatorSpeed : " + obj);
                }
            }
        }
        void RecieveAnimatorSpeed(IW_GimmickSynchronize obj, byte[] data)
        {
            // A false flag byte is ignored; otherwise the speed goes to every Animator that
            // SetAnimatorSpeed finds under the receiving object.
            if (MrsGen.get_bool(data, 0))
            {
                float speed = MrsGen.get_f32(data, 1);
                SetAnimatorSpeed(obj.gameObject, speed);
            }
        }


        /// <summary>
        /// Read-only view of onChairGimmick_; this part of the class never writes it.
        /// </summary>
        public bool IsChairOn
        {
            get { return onChairGimmick_; }
        }
    }
}
