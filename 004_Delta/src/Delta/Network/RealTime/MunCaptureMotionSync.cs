/*
 * Streams a local avatar's capture-driven joint pose to other clients and replays received poses
 * on their avatar copies with a fixed delay. RpcSend_CaptureMotionTransform packs the local
 * rotations and positions of the SyncTransform whose Id is 0 into a byte packet and broadcasts it.
 * RecieveData routes incoming packets to RpcRecv_CaptureMotionTransform, which decodes them and
 * pushes a timestamped frame onto the front of a list in frameList, one list per (player,
 * syncTransformId). Each Update walks frameList, interpolates between the two frames that bracket
 * a point 0.2 s in the past, and trims older frames. Frames are stamped with the local Time.time
 * at arrival, so playback follows receive timing rather than send timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Delta.Avatar;
using Delta.Device;
using UniRx;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Delta.Network.RealTime
{
    // MonoBehaviour
    public class MunCaptureMotionSync : MonoBehaviour
    {
        private MunObjSync Sync => NetworkPlayerManager.Instance.SelfAvatar;
        /// <summary>
        /// Falls back to 0 when there is no self avatar, so packets sent then carry player id 0.
        /// </summary>
        public ulong SelfID => Sync?.EntityID ?? 0;

        #region Network Data

        /// <summary>
        /// RecieveData compares incoming offsets against 1000, and sending casts it straight to
        /// MunObjSync.NearcastType.
        /// </summary>
        public enum NearcastType : ushort
        {
            VICON_TRANSFORM          = 1000,
        }

        /// <summary>
        /// Byte size of one pose packet; e.g. 20 rotations and 1 position give 8 + 3 + 160 + 12 =
        /// 183 bytes, and (0, 0) gives the 11-byte header used as the minimum length check.
        /// </summary>
        private int GetCaptureMotionTransformLength(int rotNumber, int posNumber)
            // Including all syncTransforms
            => 8                       // -> player id (ulong)
                + (1 + 1 + 1)          // -> syncTransformID, joint length, pos length (byte x 3)
                + ((2 + 2 + 2 + 2) * rotNumber)   // -> rots (short x 4 x N)
                + ((4 + 4 + 4) * posNumber);      // -> pos (float x 3 x N)

        /// <summary>
        /// One decoded pose, timestamped with the local Time.time at which it arrived.
        /// </summary>
        class CaptureMotionFrame
        {
            public float time = 0;
            public List<Quaternion> rotList = new List<Quaternion>();
            public List<Vector3> posList = new List<Vector3>();
            public CaptureMotionFrame(float t, List<Quaternion> r,List<Vector3> p)
            {
                this.time = t;
                this.rotList = r;
                this.posList = p;
            }
        }
        
        /// <summary>
        /// Frame history per sender and transform id, newest at First and oldest at Last; frames
        /// are added on receive and trimmed in UpdateAvatar, while keys stay once added.
        /// </summary>
        Dictionary<(ulong playerId, byte syncTransformId), LinkedList<CaptureMotionFrame>> frameList = new Dictionary<(ulong playerId, byte syncTransformId), LinkedList<CaptureMotionFrame>>();

        /// <summary>
        /// Pre-order depth-first walk that appends tr before its descendants, so the root always
        /// sits at index 0.
        /// </summary>
        private void GetChildren(Transform tr,ref List<Transform> children)
        { 
            
            children.Add(tr);
            foreach(Transform child in tr)
                GetChildren(child,ref children);
        }

        /// <summary>
        /// Returns every descendant of parent in pre-order, dropping index 0, which GetChildren
        /// makes parent itself.
        /// </summary>
        private Transform[] GetJoints(Transform parent)
        {
            List<Transform> childJoints = new List<Transform>();
            GetChildren(parent, ref childJoints);
     
            childJoints.RemoveAt(0); //remove root

            return childJoints.ToArray();
            
        }

        private void Update()
        {

            foreach(var kvp in frameList)
            {
                UpdateAvatar(kvp.Key,kvp.Value);
            }

        }

        /// <summary>
        /// Looks up the avatar's SyncTransform with Id 0, the same one the sender packs;
        /// id.syncTransformId only selects which frame list is passed in.
        /// </summary>
        private void UpdateAvatar((ulong playerId,byte syncTransformId) id, LinkedList<CaptureMotionFrame> frames)
        {
            
            var player = OtherAvatarManager.Instance.GetAvatarObjectByEntityId(id.playerId);
            if (player == null) return;
            SyncTransform syncTransform = player.GetComponentsInChildren<SyncTransform>().FirstOrDefault(s => s.Id == 0);

            if (syncTransform == null)
            {
                return;
            }

            // Interpolation needs a frame on each side of the playback time.
            if (frames.Count < 2) return;

            float t = Time.time;
            Delta.Network.RealTime.MunCaptureMotionSync.CaptureMotionFrame actual = null, target = null;
            float interPolationDelay = 0.2f;
            // Playback time lags 0.2 s behind now so that a newer frame can bracket it.
            float pf = t - interPolationDelay;


            // Walks newest to oldest; actual trails one step behind and so holds the next newer
            // frame.
            foreach (Delta.Network.RealTime.MunCaptureMotionSync.CaptureMotionFrame frame in frames)
            {

                // Matches the first adjacent pair with target older than pf and actual newer; on
                // the first frame actual is null, so the lifted comparison is false and the newest
                // frame cannot be target. If pf lies outside every pair, target stays null and
                // nothing is applied.
                if (frame.time < pf && pf < actual?.time)
                {

                    target = frame;
                    break;
                }
                actual = frame;
            }
            if (target == null || actual == null) return;
            // Drops all frames older than target; since Time.time only advances, pf will not move
            // back into them.
            while (frames.Last.Value != target)
            {
                frames.RemoveLast();
            }

            // Fraction from target to actual, between 0 and 1, with the strict comparisons above
            // keeping the divisor positive; e.g. target 9.70, actual 9.85 and Time.time 10.00 give
            // pf 9.80 and 0.10 / 0.15 ≈ 0.67.
            float interPolation = (pf - (float)target.time) / ((float)actual.time - (float)target.time);

            var rotEnum = actual.rotList.GetEnumerator();
            int i = 0;

            foreach (Quaternion r in target.rotList)
            {
                // Pairs entries by index and stops at whichever is shorter, the local
                // SyncRotations array or the received rotations.
                if (i >= syncTransform.SyncRotations.Length || !rotEnum.MoveNext())
                    break;
                Quaternion rTarget = rotEnum.Current;
                syncTransform.SyncRotations[i].localRotation = Quaternion.Slerp(r, rTarget, interPolation);
                i++;


            }

            var posEnum = actual.posList.GetEnumerator();
            i = 0;

            foreach (Vector3 p in target.posList)
            {
                if (i >= syncTransform.SyncPositions.Length || !posEnum.MoveNext())
                    break;
                Vector3 pTarget = posEnum.Current;
                syncTransform.SyncPositions[i].localPosition = Vector3.Lerp(p, pTarget, interPolation);
                i++;


            }
        }
        
        /// <summary>
        /// Both forward to the self avatar's MunObjSync with the enum cast across, and do nothing
        /// when there is no self avatar.
        /// </summary>
        public void EntityNearcast(NearcastType type, byte[] data, float pf = 0f)
            => Sync?.EntityNearcast((MunObjSync.NearcastType)type, data, pf);
        public void EntityBroadcast(NearcastType type, byte[] data, float pf = 0f)
            => Sync?.EntityBroadcast((MunObjSync.NearcastType)type, data, pf);
        #endregion

        #region Helper Function

        /// <summary>
        /// Maps a value to 2.14 fixed point offset by 32768, covering [-2, 2) in steps of 1/16384,
        /// which fits quaternion components; e.g. 1.0 becomes 49152 and -0.5 becomes 24576, and the
        /// decoder below reverses it.
        /// </summary>
        private ushort F32ToFp2_14(float v) => (ushort)(v * ((1 << 14)) + (1 << 15));
        private float Fp2_14ToF32(ushort v) => (v - (float)(1 << 15)) / (float)(1 << 14);
        #endregion

        #region Rpc
        /// <summary>
        /// Sends only the SyncTransform with Id 0 on the avatar from MoveManager; the rotation and
        /// position counts travel as single bytes.
        /// </summary>
        public void RpcSend_CaptureMotionTransform()
        {
            GameObject avatar = MoveManager.Instance.Avatar;
            if (avatar == null)
                return;
         
            var syncTransform = avatar.GetComponentsInChildren<SyncTransform>().ToList().FirstOrDefault(s => s.Id == 0);
            byte id = syncTransform.Id;
            byte rotNumber = (byte)syncTransform.SyncRotations.Length;
            byte posNumber = (byte)syncTransform.SyncPositions.Length;
            

            // Buffer is sized exactly for the header plus the counts, and the writes below advance
            // idx through it in the order GetCaptureMotionTransformLength lists.
            byte[] data = new byte[GetCaptureMotionTransformLength(rotNumber,posNumber)];


            uint idx = 0;

            // Order must match RpcRecv_CaptureMotionTransform: player id, transform id, rotation
            // count, position count, then rotations as x, y, z, w and positions as x, y, z.
            MrsGen.set_u64(data, idx, SelfID); idx += 8;
            MrsGen.set_u8(data, idx, id); idx += 1;
            MrsGen.set_u8(data, idx, rotNumber); idx += 1;
            MrsGen.set_u8(data, idx, posNumber); idx += 1;

            foreach(Transform r in syncTransform.SyncRotations)
            {

                MrsGen.set_u16(data, idx, F32ToFp2_14(r.localRotation.x)); idx += 2;
                MrsGen.set_u16(data, idx, F32ToFp2_14(r.localRotation.y)); idx += 2;
                MrsGen.set_u16(data, idx, F32ToFp2_14(r.localRotation.z)); idx += 2;
                MrsGen.set_u16(data, idx, F32ToFp2_14(r.localRotation.w)); idx += 2;

            }

            foreach (Transform p in syncTransform.SyncPositions)
            {

                MrsGen.set_f32(data, idx, p.localPosition.x); idx += 4;
                MrsGen.set_f32(data, idx, p.localPosition.y); idx += 4;
                MrsGen.set_f32(data, idx, p.localPosition.z); idx += 4;

            }


            EntityBroadcast(NearcastType.VICON_TRANSFORM, data);

        }

        /// <summary>
        /// Entry point for incoming entity data; only offset 1000 is handled, all others are
        /// ignored.
        /// </summary>
        public void RecieveData(ushort offset, byte[] data)
        {

            if (offset == (ushort)NearcastType.VICON_TRANSFORM)
                RpcRecv_CaptureMotionTransform(data);

        }

        private void RpcRecv_CaptureMotionTransform(byte[] data)
        {
            uint idx = 0;

            // Checks for the 11-byte header alone here; the full size is checked once the counts
            // are read.
            if (data == null || data.Length < GetCaptureMotionTransformLength(0, 0))
                return;

            ulong playerId = MrsGen.get_u64(data, idx); idx += 8;
            var player = OtherAvatarManager.Instance.GetAvatarObjectByEntityId(playerId);
            if (player == null) return;
         

            

            // Turns off the sender avatar's Animator so animation playback does not compete with
            // the joint values UpdateAvatar writes each frame.
            if(player.SyncObj != null && player.SyncObj.avatarObj!=null)
            {
                Animator anim = player.SyncObj.avatarObj.GetComponent<Animator>();
                if (anim != null && anim.enabled)
                    anim.enabled = false;
            }


            var rotList = new List<Quaternion>();
            var posList = new List<Vector3>();
            

            byte syncTransformId = MrsGen.get_u8(data, idx); idx += 1;
            byte rotNumber = MrsGen.get_u8(data, idx); idx += 1;
            byte posNumber = MrsGen.get_u8(data, idx); idx += 1;

            // Rejects packets shorter than their counts declare, before any rotation or position
            // is read.
            if (data.Length < GetCaptureMotionTransformLength(rotNumber, posNumber))
                return;

            for (int i = 0; i < rotNumber; i++)
            {
                Quaternion rot;
                rot.x = Fp2_14ToF32(MrsGen.get_u16(data, idx)); idx += 2;
                rot.y = Fp2_14ToF32(MrsGen.get_u16(data, idx)); idx += 2;
                rot.z = Fp2_14ToF32(MrsGen.get_u16(data, idx)); idx += 2;
                rot.w = Fp2_14ToF32(MrsGen.get_u16(data, idx)); idx += 2;
               
                
                rotList.Add(rot);
            }

            for (int i = 0; i < posNumber; i++)
            {
                Vector3 pos;

                pos.x = MrsGen.get_f32(data, idx); idx += 4;
                pos.y = MrsGen.get_f32(data, idx); idx += 4;
                pos.z = MrsGen.get_f32(data, idx); idx += 4;


                posList.Add(pos);
            }


            if (!frameList.ContainsKey((playerId,syncTransformId)))
            {

                frameList.Add((playerId, syncTransformId), new LinkedList<CaptureMotionFrame>());
            }


            // Adds at the front so First is always the newest arrival, the order that
            // UpdateAvatar's search relies on.
            frameList[(playerId, syncTransformId)].AddFirst(new CaptureMotionFrame(Time.time, rotList, posList));

        }

        #endregion Rpc


    }
}
