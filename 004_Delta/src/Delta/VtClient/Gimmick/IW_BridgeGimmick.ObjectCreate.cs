/*
 * Serializes and applies network messages that create and destroy gimmick objects, carries
 * on-timer and particle commands, and manages the PDF list used by PDF displays. A creator sends a
 * holder record through SendObjectCreate, then one child record for each pending wait. Receivers
 * route each record by its first byte and instantiate the object from the world's create-action
 * list. Child synchronizers are attached by index, and children whose parent has not arrived yet
 * are cached in recieveCache until creaateObj replays them. Timestamps from the sender let
 * receivers stop sounds, particles and animations that would already have finished, or
 * fast-forward particles. pdfEmbededList_ is indexed in step with the world's IW_PDFBank entries,
 * and each slot either holds a document read from the bank's buffer or queues a download or cache
 * load keyed by a file name derived from its URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.UserControl;
using IwSdk.Component.Gimmick.World;
using CustomVideoReader;
using Delta.VtClient.Gimmick.PDF;
using Paroxe.PdfRenderer;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// 新規生成要求を送る
        /// </summary>
        private void SendObjectCreate(ulong entityId, double create_time, REQUESTRIST_ req)
        {
            // WorldParameterがない　配布ワールドではありえないので何もしない
            if (worldParamter_ == null)
            {
                return;
            }
            // The local character ID is embedded so receivers can compare it against their own in
            // checkAwake and tell whether they authored the object.
            ulong chrId = (ulong)Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterId;

            // The holder record writes 29 bytes: type u8 at 0, action ID i32 at 1, creation time
            // f64 at 5, character ID u64 at 13, holder flag i32 at 21 and dynamic type i32 at 25.
            // creaateObj reads the same offsets back.
            uint offset = 0;

            // データタイプ　新規生成要求
            MrsGen.set_u8(createObjectBuffer_, offset, (byte)GIMMICK_CREATE_DATA_TYPE_.HOLDER);
            offset += 1;

            // アクションID
            MrsGen.set_i32(createObjectBuffer_, offset, req.actionListId_);
            offset += 4;

            // 作成した時間
            MrsGen.set_f64(createObjectBuffer_, offset, create_time);
            offset += 8;

            // キャラクターID // 8 Byte
            MrsGen.set_u64(createObjectBuffer_, offset, chrId);
            offset += 8;

            // 持ち手であることの明示
            MrsGen.set_i32(createObjectBuffer_, offset, 0);
            offset += 4;

            // 動的生成タイプ
            MrsGen.set_i32(createObjectBuffer_, offset, req.anyId_);
            offset += 4;

            // After the holder is sent, req.EntityID is set before the child loop, because
            // SendChildCreate writes req.EntityID as each child's parent ID; reversing that order
            // would send children carrying the previous value.
            CheckDynamicObjectCreate(entityId, req.actionListId_, req.dynamicObjectBuffer);

            // 新規生成
            SendCreateObjectData(entityId, createObjectBuffer_);

            // EntityIDを振る
            req.EntityID = entityId;

            // 保持している子の生成要求を送る
            req.Waits.ForEach(w => {
                // 新規作成要求
                SendChildCreate(w.entityId, w.len, req);
            });
        }

        /// <summary>
        /// Sends one child record for a wait entry, picking the first remaining child whose
        /// dataSize equals len. Removing that child afterwards means two children of the same size
        /// are used up in list order on successive calls. The record reuses createObjectBuffer_
        /// with fixed offsets: type at 0, receiver index at 1, parent entity ID at 5, sync type at
        /// 13, and zeros at 21 and 25.
        /// </summary>
        private void SendChildCreate(ulong entityId, ushort len, REQUESTRIST_ req)
        {
            // WorldParameterがない　配布ワールドではありえないので何もしない
            if (worldParamter_ == null)
            {
                return;
            }

            var nextChild = req.Childs.FirstOrDefault(c => c.dataSize == len);

            if (nextChild != null)
            {
                // データタイプ　子供の新規生成要求
                MrsGen.set_u8(createObjectBuffer_, 0, (byte)GIMMICK_CREATE_DATA_TYPE_.CHILD);

                // 配列上でのインデックス
                MrsGen.set_i32(createObjectBuffer_, 1, nextChild.recieverID);

                // 親のID
                MrsGen.set_u64(createObjectBuffer_, 5, req.EntityID);

                // 子供の種類
                MrsGen.set_u64(createObjectBuffer_, 13, (ulong)nextChild.syncType);

                // 持ち手ではないので0
                MrsGen.set_i32(createObjectBuffer_, 21, 0);

                // 動的生成タイプ
                MrsGen.set_i32(createObjectBuffer_, 25, 0);

                // 新規生成
                SendCreateObjectData(entityId, createObjectBuffer_);

                req.Childs.Remove(nextChild);
            }
            else
            {
                // Reached when no remaining child matches len, for example when there are more
                // waits than children of that size; nothing is sent for this entity.
                Debug.LogError("SendChildCreate Error.");
            }
        }

        /// <summary>
        /// 他者からのオブジェクト生成
        /// </summary>
        public void ReceiveCreateObject(ulong entityId, ulong holderId, byte[] data)
        {
            // boxId 物体の種類
            // 	持っていれば子かどうかも分かる
            // data.len 持っていれば持ち手初期化用の追加データかどうかが分かる
            // 送られた初期化用の追加データ
            if (MrsGen.get_u8(data, 0) == (byte)GIMMICK_CREATE_DATA_TYPE_.HOLDER)
            {
                // Records whose first byte is HOLDER are full objects; any other type byte is
                // treated as a child record.
                creaateObj(entityId, holderId, data);
                return;
            }

            createChild(entityId, holderId, data);
        }

        /// <summary>
        /// Rebuilds a remotely created object from a holder record, reading the offsets
        /// SendObjectCreate wrote. It instantiates the prefab from createActionList, tags it with
        /// the network IDs, and applies init data and the elapsed-time check. Finally it replays
        /// any child records that arrived before this parent.
        /// </summary>
        private void creaateObj(ulong entityId, ulong holderId, byte[] data)
        {
            // WorldParameterがない　配布ワールドではありえないので何もしない
            if (worldParamter_ == null)
            {
                return;
            }

            uint offset = 1;

            // アクションID
            int actionId = MrsGen.get_i32(data, offset);
            offset += 4;

            // 作成した時間
            double createTime = MrsGen.get_f64(data, offset);
            offset += 8;

            // キャラクターID // 8 Byte
            ulong chrId = MrsGen.get_u64(data, offset);
            offset += 8;

            // 直接保持か保持新規作成か
            int holderType = MrsGen.get_i32(data, offset);
            offset += 4;

            // 動的生成タイプか
            int anyId = MrsGen.get_i32(data, offset);
            offset += 4;

            Debug.Log("MyIdです " + chrId + " " + holderType);

            // Rejects IDs outside the list. With 3 entries, Count - 1 is 2, so an actionId of 3 or
            // -1 returns without creating anything.
            if (actionId < 0 || worldParamter_.createActionList.Count - 1 < actionId)
            {
                return;
            }

            GameObject obj = worldParamter_.createActionList[actionId];

            if (obj == null)
            {
                return;
            }

            IW_GimmickAction_ObjectCreate act = obj.GetComponent<IW_GimmickAction_ObjectCreate>();

            if (act == null)
            {
                return;
            }

            IW_GimmickSynchronize sync = InstantiateObject(act);

            sync.EntityID = entityId;
            sync.HolderID = holderId;

            // 物体を表示する
            checkInstantiate(sync.gameObject);

            RecieveSynchronizeInitData(sync, data);

            // 物体の状態をチェック
            checkAwake(entityId, sync.gameObject, createTime, chrId, anyId);

            // Children that arrived before this parent were cached under its entity ID by
            // createChild. Each one is replayed now, and the entry is removed so it is not applied
            // twice.
            if (recieveCache.ContainsKey(entityId))
            {
                recieveCache[entityId].ForEach(r =>
                {
                    createChild(r.EntityID, holderId, r.data);
                });

                recieveCache.Remove(entityId);
            }
        }

        /// <summary>
        /// ObjectCreateデータをプレハブ化する
        /// </summary>
        private IW_GimmickSynchronize InstantiateObject(IW_GimmickAction_ObjectCreate act)
        {
            // 必要な物などが同期有効になっているかのチェック
            CheckCreateObjectSynchronize(act);

            // プレハブを生成する
            GameObject instantiate = Instantiate(act.createObject_);

            // Without a createTransform_, the instance keeps the position and rotation stored in
            // the prefab.
            if (act.createTransform_ != null)
            {
                // 座標を変更
                instantiate.transform.position = act.createTransform_.position;
                // 回転角度を変更
                instantiate.transform.rotation = act.createTransform_.rotation;
            }

            return GetGimmickSynchronize(instantiate);
        }

        /// <summary>
        /// Only objects with IW_DynamicCreateObjectBase are activated here; other instances keep
        /// whatever active state the prefab had.
        /// </summary>
        private void checkInstantiate(GameObject obj)
        {
            // 動的生成の物を表示する
            if (obj.GetComponent<IW_DynamicCreateObjectBase>() != null)
            {
                obj.SetActive(true);

                // 持ち手ならLerpしない
                if (obj.GetComponent<IW_HolderSynchronize>() != null)
                {
                    obj.GetComponent<IW_HolderSynchronize>().NotLerp = true;
                }
            }
        }

        /// <summary>
        /// Uses createTime, the sender's clock at creation, to bring objects that arrive late to
        /// the state they would be in now. A non-looping effect whose length plus createTime is
        /// already in the past is stopped. For example, a 4-second clip created at 100.0 and
        /// checked at 110.0 gives 104.0 &lt; 110.0, so it is stopped and does not replay from the
        /// start.
        /// </summary>
        private void checkAwake(ulong entityId, GameObject obj, double createTime, ulong chrId, int reqId = 0)
        {
            double currentTime = IWTime.CurrentTime;

            // 媒介のAudioを再生しているかのチェック
            foreach (var clip in obj.GetComponentsInChildren<AudioSource>())
            {
                if (clip.clip != null && clip.clip.length + createTime < currentTime && !clip.loop)
                {
                    clip.playOnAwake = false;
                    clip.Stop();
                }
            }

            // 媒介のParticleを再生しているかのチェック
            {
                var particles = obj.GetComponentsInChildren<ParticleSystem>();

                for (int j = 0; j < particles.Length; j++)
                {
                    if (particles[j].main.duration + createTime < currentTime)
                    {
                        if (particles[j].main.loop == false)
                        {
                            particles[j].Stop();
                            break;
                        }
                    }
                }
            }

            // 媒介のAnimationを再生しているかのチェック
            foreach (var anim in obj.GetComponentsInChildren<Animation>())
            {
                // Animations are stopped only when the clip's wrap mode is Once; clips with other
                // wrap modes keep playing.
                if (anim.clip != null && anim.clip.length + createTime < currentTime && anim.clip.wrapMode == WrapMode.Once)
                {
                    anim.playAutomatically = false;
                    anim.Stop();
                }
            }

            // ワールドギミック作成したアイテムを手持ち又は配置配下になっているかのチェック
            foreach (var pu in obj.GetComponentsInChildren<IW_Pickup>())
            {
                // Each pickup is added at most once; ObjectDestroy removes them again.
                if (pu != null && pickupList_.Contains(pu) == false)
                {
                    pickupList_.Add(pu);
                }
            }

            // ID補正
            ulong chrId2 = (ulong)Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterId;

            // chrId is the author from the record and chrId2 is the local character. Only on the
            // author's client is the matching dynamicCreateBuffer_ entry used up, handing the
            // component its parameters and entity delegate.
            var com = obj.GetComponent<IwSdk.Component.IW_DynamicCreateObjectBase>();

            if (com != null)
            {
                if (chrId == chrId2)
                {
                    foreach (var buff in dynamicCreateBuffer_)
                    {
                        if (buff.entityID_ == entityId)
                        {
                            com.parameter_ = buff;
                            com.SetEntityDelegate(buff.entityDelegate_);
                            // Removing from the list inside foreach works only because break
                            // follows at once; continuing the enumeration after changing the list
                            // would throw.
                            dynamicCreateBuffer_.Remove(buff);
                            break;
                        }
                    }
                }

                // キャラIDのちょっとした同期タイミング故にリストに登録し動的で登録する
                waitChatComplete_.Add(obj);
                Debug.Log("EntityID待ちリストに追加 ");

                // IDは先に入れておく他のを呼ばなきゃいけないかもしれないから
                com.AuthorId = chrId;

                // ここからロジックに入る
                com.InCheckAwake();
            }

            if (com != null)
            {
                com.AuthorId = chrId;
            }
        }

        /// <summary>
        /// Applies a child record to a synchronizer inside an existing parent, or defers it. idx is
        /// a position in the parent's GetComponentsInChildren(true) array, which includes inactive
        /// objects. Sender and receiver must therefore enumerate the same hierarchy in the same
        /// order for the index to land on the intended part.
        /// </summary>
        private void createChild(ulong entityId, ulong holderId, byte[] data)
        {
            // 子の場合
            // 親が生成済みの場合
            // 親のアクションIdを使って自分を設定する
            // 親が生成されるのを待つ

            // 親ID
            ulong parentId = MrsGen.get_u64(data, 5);

            var parent = IW_GimmickSynchronize.GetSynchronizeByEntityID(parentId);

            // 親が生成済みの場合
            if (parent != null)
            {
                // 物体配下にあるギミックパーツの参照番号を取得
                int idx = MrsGen.get_i32(data, 1);

                // 物体配下にあるギミックパーツを取得
                var objSynchros = parent.gameObject.GetComponentsInChildren<IW_GimmickSynchronize>(true);

                // 参照番号が範囲内であれば範囲内の同期を設定してあげればよし
                if (0 <= idx && idx < objSynchros.Length)
                {
                    objSynchros[idx].EntityID = entityId;
                    objSynchros[idx].HolderID = holderId;

                    // 種類
                    ulong type = MrsGen.get_u64(data, 13);

                    // For HOLDER-type children the init data is skipped when the parent itself
                    // carries IW_HolderSynchronize; every other type is initialized.
                    if ((int)type == (int)IW_GimmickSynchroType.HOLDER)
                    {
                        if (parent.gameObject.GetComponent<IW_HolderSynchronize>() == null)
                        {
                            // 子の初期化
                            RecieveSynchronizeInitData(objSynchros[idx], data);
                        }
                    }
                    else
                    {
                        // 子の初期化
                        RecieveSynchronizeInitData(objSynchros[idx], data);
                    }

                    // 子の参照関係設定
                    IW_GimmickSynchronize.AddDynamicRelation(objSynchros[idx], parent);
                }
                else
                {
                    Debug.LogError("createChild Error. id=" + idx + " length=" + objSynchros.Length + " name=" + parent.gameObject.name);
                }
                return;
            }
            // The parent is not created yet, so the record is queued under the parent's entity ID,
            // and creaateObj replays the queue once that parent arrives.
            if (!recieveCache.ContainsKey(parentId))
            {
                recieveCache.Add(parentId, new List<RecieveCreateData>());
            }

            recieveCache[parentId].Add(new RecieveCreateData()
            {
                EntityID = entityId,
                data = data
            });
        }

        /// <summary>
        /// 必要な同期有効物が揃っているかチェック
        /// entityIDが正しく保持されているかを確認するには　preObject.GetComponentsInChildren で個別に行った方が良い
        /// </summary>
        private bool CheckAllSynchronizeReady(GameObject check)
        {
            // Without includeInactive, inactive children are not checked. The method returns true
            // when no synchronizer is found, and false as soon as one still has EntityID 0.
            var syncs = check.GetComponentsInChildren<IW_GimmickSynchronize>();

            foreach (var sync in syncs)
            {
                if (sync.EntityID == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Destroys an object locally and, when NeedCast(gmk) is true, also passes the removal on.
        /// Objects with UUID 0 and no dynamic relation are removed as network entities; any other
        /// object sends an OBJECT_DESTROY sync. A missing synchronizer or gimmick returns without
        /// destroying anything.
        /// </summary>
        private void DestroyObject(GameObject obj, IW_GimmickAction_ObjectDestroy act, IW_GimmickBase gmk)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

            if (sync == null || gmk == null)
            {
                return;
            }

            if (NeedCast(gmk))
            {
                // 動的生成物なら削除
                if (sync.UUID == 0 && IW_GimmickSynchronize.GetDynamicRelation(sync) == null)
                {
                    DestroyCreateObject(sync);
                }
                else
                {
                    DestroyWorldObject(sync);
                }

                // 物体を削除する
                ObjectDestroy(obj.gameObject);
            }
            else
            {
                ObjectDestroy(obj.gameObject);
            }
        }

        /// <summary>
        /// A holder has its own entity, so both the object's and the holder's entity IDs are
        /// removed.
        /// </summary>
        private void DestroyCreateObject(IW_GimmickSynchronize sync)
        {
            // 生成した物はエンティティに登録しているため削除用APIを呼ぶだけ
            IWClient.Instance.RemoveEntity(sync.EntityID);

            // 持ち手なら、持ち手物体用も呼ぶ
            if (sync.gameObject.GetComponent<IW_HolderSynchronize>() != null)
            {
                IWClient.Instance.RemoveEntity(sync.gameObject.GetComponent<IW_HolderSynchronize>().EntityID);
            }
        }

        private void DestroyWorldObject(IW_GimmickSynchronize sync)
        {
            // The buffer is allocated once, sized for the OBJECT_DESTROY action, and reused on
            // later calls; only its first byte is written.
            if (destroyObjectBuffer_ == null)
            {
                destroyObjectBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.OBJECT_DESTROY)];
            }

            MrsGen.set_bool(destroyObjectBuffer_, 0, true);

            SendSynchronize(sync, IW_GimmickActionType.OBJECT_DESTROY, destroyObjectBuffer_, false);
        }

        private void ReceiveDestroyObject(IW_GimmickSynchronize obj, byte[] data)
        {
            // Only a true flag at byte 0, as written by DestroyWorldObject, destroys the object.
            if (MrsGen.get_bool(data, 0) == true)
            {
                Debug.LogError("けさんの？");
                ObjectDestroy(obj.gameObject);
            }
        }

        /// <summary>
        /// オブジェクトの削除
        /// </summary>
        private void ObjectDestroy(GameObject obj)
        {
            // Full destruction is the default. A dynamic object's delete delegate runs first, and
            // its IsDestroy then decides. When IsDestroy is false, the GameObject stays in the
            // scene and only the dynamic, sync and holder components are removed. Pickups are
            // dropped from pickupList_ in both cases.
            bool isDestroy = true;

            if ((bool)obj.gameObject.GetComponent<IW_DynamicCreateObjectBase>())
            {
                var dynObj = obj.gameObject.GetComponent<IW_DynamicCreateObjectBase>();
                dynObj.CallDeleteDelegate();
                isDestroy = dynObj.IsDestroy;
            }

            foreach (var pu in obj.gameObject.GetComponentsInChildren<IW_Pickup>())
            {
                if (pu != null && pickupList_.Contains(pu) == true)
                {
                    pickupList_.Remove(pu);
                }
            }

            if (isDestroy == true)
            {
                // Unity's Destroy takes effect after the current update, so the object is still
                // present for the rest of this frame.
                Destroy(obj.gameObject);
            }
            else // 動的生成の子オブジェクトは、同期情報だけ破棄する
            {
                if (obj.GetComponent<IW_DynamicCreateObjectBase>() != null)
                {
                    Destroy(obj.GetComponent<IW_DynamicCreateObjectBase>());
                }

                if (obj.GetComponent<IW_GimmickSynchronize>() != null)
                {
                    Destroy(obj.GetComponent<IW_GimmickSynchronize>());
                }

                if (obj.GetComponent<IW_HolderSynchronize>() != null)
                {
                    Destroy(obj.GetComponent<IW_HolderSynchronize>());
                }
            }
        }

        /// <summary>
        /// assign indexes the gimmick's INTERVAL triggers; the entry is cast to
        /// IW_GimmickTrigger_OnTimer and given the absolute execution time. A null object, or one
        /// without IW_GimmickBase, is ignored without a log.
        /// </summary>
        private void SetOnTimerAction(GameObject obj, double operationTime, short assign)
        {
            if (obj != null)
            {
                if (obj.TryGetComponent(out IW_GimmickBase clu) == true)
                {
                    IW_GimmickTriggerCluster[] trigger = clu.GetGimmickTriggers(IW_GimmickTriggerType.INTERVAL);

                    if (0 <= assign && assign < trigger.Length)
                    {
                        var act = (IW_GimmickTrigger_OnTimer)trigger[assign];
                        Debug.Log("実行！SetOnTimerActionやりました");
                        act.ExecTime = operationTime;
                    }
                    else
                    {
                        Debug.LogWarning("Action index error IW_GimmickAction_OnTimer : " + obj);
                    }
                }
            }
        }

        private void SendOnTimerAction(GameObject obj, double operationTime, short assign)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                if (sync)
                {
                    // Layout: flag bool at 0, execution time f64 at 1 and trigger index i16 at 9;
                    // RecieveOnTimerAction reads the same offsets.
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ONTIMER)];

                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_f64(data, 1, operationTime);
                    MrsGen.set_i16(data, 9, assign);

                    SendSynchronize(sync, IW_GimmickActionType.ONTIMER, data, true);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_OnTimer : " + obj);
                }
            }
        }

        private void RecieveOnTimerAction(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0) == true)
            {
                double operationTime = MrsGen.get_f64(data, 1);
                short assign = MrsGen.get_i16(data, 9);

                SetOnTimerAction(obj.gameObject, operationTime, assign);
            }
        }

        private void SendOperateParticle(GameObject obj, IW_GimmickAction_OperateParticle.Command isPlay, IW_GimmickBase gmk, bool isBroadCast)
        {
            // Layout: flag at 0, command i32 at 1 and the sender's current time f64 at 5, which
            // lets the receiver work out how long ago the command was issued.
            byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.OPARATE_PARTICLE)];

            MrsGen.set_bool(data, 0, true);
            MrsGen.set_i32(data, 1, (int)isPlay);
            MrsGen.set_f64(data, 5, IWTime.CurrentTime);

            SendSynchronize(obj.GetComponent<IW_GimmickSynchronize>(), IW_GimmickActionType.OPARATE_PARTICLE, data, isBroadCast);
        }

        private void ReceiveOperateParticle(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0) == true)
            {
                IW_GimmickAction_OperateParticle.Command isPlay = (IW_GimmickAction_OperateParticle.Command)MrsGen.get_i32(data, 1);
                double launchTime = MrsGen.get_f64(data, 5);
                // Elapsed time is the receiver's clock minus the sender's timestamp; a command
                // launched at 50.0 and received at 52.5 gives 2.5 seconds.
                double receiveTime = IWTime.CurrentTime;

                SetOperateParticle(isPlay, obj.gameObject, receiveTime, launchTime);
            }
        }

        /// <summary>
        /// Commands other than STOP and PLAY leave the particles unchanged. Callers that omit the
        /// times pass an elapsed time of 0 to PlayParticleInside.
        /// </summary>
        private void SetOperateParticle(IW_GimmickAction_OperateParticle.Command isPlay, GameObject obj, double receiveTime = 0, double launchTime = 0)
        {
            foreach (var particle in obj.gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                if (isPlay == IW_GimmickAction_OperateParticle.Command.STOP)
                {
                    // パーティクル再生の停止
                    particle.Stop(true);
                }
                else if (isPlay == IW_GimmickAction_OperateParticle.Command.PLAY)
                {
                    // パーティクル再生
                    PlayParticleInside(particle, (float)(receiveTime - launchTime));
                }
            }
        }

        /// <summary>
        /// Fast-forwards a particle by passed seconds. Once passed reaches the duration, a looping
        /// system resumes at the remainder, counted in hundredths of a second. Duration 2.0 and
        /// passed 5.37 give 537 % 200 = 137, so it plays from 1.37. A non-looping system past its
        /// duration is not played. Within the duration, elapsed times under 5 seconds start from 0
        /// and longer ones jump ahead.
        /// </summary>
        private static void PlayParticleInside(ParticleSystem particle, float passed)
        {
            if (particle.main.duration <= passed)
            {
                if (particle.main.loop == true)
                {
                    uint time = (uint)(particle.main.duration * 100);
                    uint mod = (uint)((passed * 100)) % time;

                    particle.time = (float)mod / 100f;
                    particle.Play(true);
                }
            }
            else
            {
                particle.Play(true);
                particle.time = passed >= 5f ? passed : 0f;
            }
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove entries change this gimmick's state
        /// directly.
        /// </summary>
        public List<BuildedPDF> pdfEmbededList
        {
            get
            {
                return pdfEmbededList_;
            }
        }

        public List<IW_PDFDisplay> pdfDisplayList
        {
            get
            {
                return pdfDisplayList_;
            }
        }

        public int previewViewerAssign
        {
            get
            {
                return previewViewerAssign_;
            }
        }

        /// <summary>
        /// PDF配列作成
        /// </summary>
        public void MakeBuildedPDFList(IW_PDFBank bank)
        {
            pdfEmbededList_.Clear();

            string folderName = GetEmbeddedFolderName();

            for (int i = 0; i < bank.PDFList_.Count; ++i)
            {
                BuildedPDF p = new BuildedPDF();

                p.isSaveOK_ = bank.PDFList_[i].saveOK_;

                if (bank.PDFList_[i].path_.Contains("https://") || bank.PDFList_[i].path_.Contains("http://"))
                {
                    p.url_ = bank.PDFList_[i].path_;

                    PDFEmbeddedURLtoFileName(p.url_, out var fileName, out var dLTime);

                    var cashData = pdfCacheIdManager_.SearchData(folderName + fileName);

                    //ダウンロード予約を登録 ファイルがキャッシュにない or 更新日時が古い場合

                    if (cashData == null || cashData.unixTime_ < dLTime)
                    {
                        AddNewDownloadReserve(new PDFWebDownloadReserve(p.url_, fileName, dLTime, folderName, i));
                    }
                }

                pdfEmbededList_.Add(p);
            }
        }

        /// <summary>
        /// Returns the existing index when the URL is already listed. Otherwise it appends an
        /// overriding entry and mirrors it into the bank at the same index, so the two lists stay
        /// aligned. Returns -1, adding nothing, when no static world object with an IW_PDFBank is
        /// found.
        /// </summary>
        public int AppendPDFList(string url, bool isSave)
        {
            GameObject embeded = instance.FindStaticInWorld();

            if (embeded != null && embeded.TryGetComponent(out IW_PDFBank bank))
            {
                for (int i = 0; i < pdfEmbededList_.Count; i++)
                {
                    if (pdfEmbededList_[i].url_ == url)
                    {
                        // すでに登録されていたアイテム
                        return i;
                    }
                }

                BuildedPDF p = new BuildedPDF();

                p.isSaveOK_ = isSave;
                p.isOverride_ = true;
                p.url_ = url;

                pdfEmbededList_.Add(p);

                bank.AppendBank(pdfEmbededList_.Count - 1, url, isSave);

                return pdfEmbededList_.Count - 1;
            }

            return -1;
        }

        /// <summary>
        /// Queues a PDF for loading and records the display and page to fill when loading finishes.
        /// An override URL yields a file name and version from its "?v=" suffix and no folder; an
        /// embedded URL uses worldBuildUnixTime_ and the embedded folder. If the file is already
        /// downloading, the request joins that download's preDisplayReserve_ and overwrites its URL
        /// and key fields. Otherwise it joins an existing load entry with the same file name or
        /// creates a new one in loadReservePDF_. bankAssign is not range-checked here.
        /// </summary>
        private void MedialoadOrPiggybackDownload(string pdfURL, int bankAssign, IW_PDFDisplay display, int page, bool isLocal, ViewerType viewerType)
        {
            string fileName = "";
            uint unixTime = 0;
            string folderName = "";

            //　上書き済みか
            if (pdfEmbededList_[bankAssign].isOverride_)
            {
                PDFOverrideURLtoFileName(pdfURL, out var fileNameTmp, out var dLTime);
                fileName = fileNameTmp;
                unixTime = dLTime;
            }
            else
            {
                PDFEmbeddedURLtoFileName(pdfURL, out var fileNameTmp, out var dLTime);
                fileName = fileNameTmp;
                unixTime = dLTime;

                folderName = GetEmbeddedFolderName();
            }

            var downloadingPDF = SearchDownloadingPDF(fileName);

            // 他がDL中のがあった場合
            if (downloadingPDF != null)
            {
                // 予備データにデータを入れる。
                downloadingPDF.preDisplayReserve_.url_ = pdfURL;
                downloadingPDF.preDisplayReserve_.folderName_ = folderName;
                downloadingPDF.preDisplayReserve_.unixTime_ = unixTime;
                downloadingPDF.preDisplayReserve_.fileName_ = fileName;
                downloadingPDF.preDisplayReserve_.bankAssign_ = bankAssign;

                LoadEndDisplayPDF end = new LoadEndDisplayPDF(display, page, isLocal, viewerType);
                downloadingPDF.preDisplayReserve_.loadEndDisplayList_.Add(end);
                return;
            }

            // そのほか、最終判定 unityのバッファからロード予約リストを検索する
            LoadingCachedPDF loadPDF = null;

            // 媒介先から探す
            loadPDF = SearchMediaLoadingPDF(fileName);

            if (loadPDF == null)
            {
                // どちらでも見つからなかった場合
                loadPDF = new LoadingCachedPDF();
                loadPDF.url_ = pdfURL;
                loadPDF.folderName_ = folderName;
                loadPDF.unixTime_ = unixTime;
                loadPDF.fileName_ = fileName;
                loadPDF.bankAssign_ = bankAssign;

                // 新しくロード予約リストに追加
                loadReservePDF_.Add(loadPDF);
            }

            LoadEndDisplayPDF tmp = new LoadEndDisplayPDF(display, page, isLocal, viewerType);

            loadPDF.loadEndDisplayList_.Add(tmp);
            return;
        }

        /// <summary>
        /// Returns the cached document when one is present. For a URL entry the load is only queued
        /// and null is returned. For an entry without a URL, the document is built at once from the
        /// bank's buffer and cached. If that construction throws, the error is logged and null is
        /// returned, because document_ was null on entry.
        /// </summary>
        private PDFDocument GetPDFListMember(IW_PDFBank bank, int bankAssign, int page, bool isLocal, IW_PDFDisplay display, ViewerType viewertype)
        {
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                return null;
            }

            if (pdfEmbededList_[bankAssign].document_ != null)
            {
                return pdfEmbededList_[bankAssign].document_;
            }

            if (bank == null)
            {
                // When no bank is passed in, the one under the static world object is searched
                // for; if none is found, an error is logged and null is returned.
                var worldObj = GetStaticInWorld();

                if (worldObj == null || (bank = worldObj.GetComponentInChildren<IW_PDFBank>()) == null)
                {
                    Debug.LogError("Missing IW_PDFBank");
                    return null;
                }
            }

            string url = GetPDFURL(bankAssign);

            if (!string.IsNullOrEmpty(url))
            {
                // ダウンロードが必要　ダウンロードまで行う
                MedialoadOrPiggybackDownload(url, bankAssign, display, page, isLocal, viewertype);
            }
            else
            {
                // URLが空ならシナリオの社内形式のためメモリから取得
                if (bank.PDFList_[bankAssign].buff_ != null)
                {
                    try
                    {
                        pdfEmbededList_[bankAssign].document_ = new PDFDocument(bank.PDFList_[bankAssign].buff_.bytes);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }

                    // メモリから読み取る場合は、保存しない
                    return pdfEmbededList_[bankAssign].document_;
                }

                Debug.LogError("PDFDisplay missing buffer : " + bankAssign);
            }

            return null;
        }

        /// <summary>
        /// Out-of-range indexes return an empty string, which GetPDFListMember treats as an
        /// in-memory bank entry.
        /// </summary>
        public string GetPDFURL(int bankAssign)
        {
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                return "";
            }

            return pdfEmbededList_[bankAssign].url_;
        }

        /// <summary>
        /// 該当のギミックから正しく参照できそうなデータを選んで、該当のデータのインデックスを返す
        /// </summary>
        public int GetBankAssign(int pdfAssign, string gimmickName)
        {
            // Returns Index[pdfAssign] from the first display with a matching gimmick name whose
            // Index list is long enough. Displays with the same name but too few entries are
            // skipped, and -1 means none matched.
            foreach (var disp in pdfDisplayList_)
            {
                if (disp.GimmickName == gimmickName)
                {
                    if (pdfAssign < disp.Index.Count)
                    {
                        return disp.Index[pdfAssign];
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Points a slot at a new URL and discards its buffer and any cached document, disposing
        /// the document first, so the next GetPDFListMember call loads again. A download is
        /// reserved when the cache lacks the file name, looked up without a folder prefix, or holds
        /// an older version than the URL's "?v=" number.
        /// </summary>
        public void OverridePDFURL(int bankAssign, string over)
        {
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                return;
            }

            // URLを書き換えて
            pdfEmbededList_[bankAssign].isOverride_ = true;

            pdfEmbededList_[bankAssign].url_ = over;

            // バッファの中身を空にし
            pdfEmbededList_[bankAssign].bytes_ = null;

            // キャッシュしていたドキュメントを削除
            if (pdfEmbededList_[bankAssign].document_ != null)
            {
                pdfEmbededList_[bankAssign].document_.Dispose();

                pdfEmbededList_[bankAssign].document_ = null;
            }

            try
            {
                // IDの更新が必要かを確認する
                PDFOverrideURLtoFileName(over, out var fileName, out var dLTime);

                PDFCacheDictionaryData cashData = pdfCacheIdManager_.SearchData(fileName);

                //ダウンロード予約を登録 ファイルがキャッシュにない or 更新日時が古い場合

                if (cashData == null || cashData.unixTime_ < dLTime)
                {
                    AddNewDownloadReserve(new PDFWebDownloadReserve(over, fileName, dLTime, "", bankAssign));
                    Debug.Log("PDFCache : OverridePDF Regist");
                }
                else
                {
                    Debug.Log("PDFCache : OverridePDF found");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("PDFCache : Error in OverridePDFURL : " + e);
            }
        }

        /// <summary>
        /// Derives the cache file name from the last path segment, with any query removed and the
        /// last ".pdf" cut off; the segment "doc.pdf?x=1" gives "doc". The returned time is
        /// worldBuildUnixTime_, not anything in the URL, and callers compare it with the cache
        /// entry's stored time.
        /// </summary>
        private bool PDFEmbeddedURLtoFileName(string url, out string fileName, out uint unixTime)
        {
            bool isOk = false;

            fileName = "";
            unixTime = 0;

            try
            {
                string fileNameTmp = url.Substring(url.LastIndexOf("/") + 1);

                int arg = fileNameTmp.IndexOf("?");

                if (arg >= 0)
                {
                    fileNameTmp = fileNameTmp.Substring(0, arg);
                }

                int last = fileNameTmp.LastIndexOf(".pdf");

                if (last >= 0)
                {
                    fileName = fileNameTmp.Substring(0, last);
                }

                unixTime = (uint)(worldBuildUnixTime_);

                isOk = true;
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error in PDFEmbeddedURLtoFileName : " + e);
            }

            return isOk;
        }

        /// <summary>
        /// Splits the last path segment at its final "?v=". The part before is the file name, which
        /// keeps its ".pdf" extension, and the part after is parsed as the version, so
        /// "report.pdf?v=12345" gives "report.pdf" and 12345. A segment without "?v=" makes
        /// Substring(0, -1) throw, and a non-numeric version makes uint.Parse throw; both are
        /// logged and return false.
        /// </summary>
        private bool PDFOverrideURLtoFileName(string url, out string fileName, out uint unixTime)
        {
            bool isOk = false;

            fileName = "";
            unixTime = 0;

            try
            {
                string fileNameTmp = url.Substring(url.LastIndexOf("/") + 1);
                string unixTimeTmp = fileNameTmp.Substring(fileNameTmp.LastIndexOf("?v=") + 3);

                // 文字数 ?v= で切る
                int length = fileNameTmp.LastIndexOf("?v=");
                // ?v= より前をファイル名として取る
                string fN = fileNameTmp.Substring(0, length);

                uint uT = uint.Parse(unixTimeTmp);

                fileName = fN;
                unixTime = uT;

                isOk = true;
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error in OverridePDFURL : " + e);
            }

            return isOk;
        }

        /// <summary>
        /// previewViewerAssign_ is treated as a bank index, here and in IsSaveCurrentViewerPDFOK.
        /// </summary>
        public void SaveCurrentViewerPDF(string fileName, string filePath)
        {
            SavePDFDocument(previewViewerAssign_, fileName, filePath);
        }

        public bool IsSaveCurrentViewerPDFOK()
        {
            return IsPDFSaveOK(previewViewerAssign_);
        }

        /// <summary>
        /// An out-of-range index logs an error and returns false. Otherwise the slot's isSaveOK_
        /// flag is returned; MakeBuildedPDFList copies it from the bank, and AppendPDFList sets it
        /// from its caller.
        /// </summary>
        public bool IsPDFSaveOK(int bankAssign)
        {
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                Debug.LogError("PDF配列番号が不正です " + bankAssign);
                return false;
            }

            return pdfEmbededList_[bankAssign].isSaveOK_;
        }
    }
}
