/*
 * Copies bone transforms from this object's child hierarchy onto the host avatar held by
 * MoveManager, and triggers a network send when they change. Start waits one frame at a time until
 * the avatar exists. Only if the avatar's name contains this object's name does it disable the
 * avatar's Animator and pair up bones. SyncSetup matches each of the avatar SyncTransform's
 * rotation and position targets with a child whose name, minus a fixed-length prefix, equals the
 * target's name. Every 0.1 s, Update then copies all pairs across when any pair differs, and
 * sends.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;

public class CaptureMotionSync : MonoBehaviour
{
    /// <summary>
    /// Only this string's length is used: that many leading characters are cut from child names
    /// before they are compared with host bone names.
    /// </summary>
    private static readonly string header = "XXX:";

    private static readonly int headerLength = header.Length;

    /// <summary>
    /// Each tuple holds the bone name, the child transform that is read, and the host transform
    /// that is written.
    /// </summary>
    private List<(string, Transform incomingTransform, Transform hostTransform)> rotList = new List<(string, Transform incomingTransform, Transform hostTransform)>();

    private List<(string, Transform incomingTransform, Transform hostTransform)> posList = new List<(string, Transform incomingTransform, Transform hostTransform)>();

    private float count;

    /// <summary>
    /// Shared between DoSync and SendTransform; DoSync must run first in the same tick so that
    /// SendTransform sees the current result.
    /// </summary>
    private bool noChange;

    private float elapsed;

    private bool initialized = false;


    // Start is called before the first frame update
    private IEnumerator Start()
    {
        GameObject avatar = null;
        // No retry limit: the coroutine keeps yielding a frame per attempt until MoveManager
        // exposes an avatar.
        while (avatar == null)
        {
            //ModeratorがAvatarを生成したら、代入される
            avatar = SingletonMonoBehaviour<MoveManager>.Instance.Avatar;
            yield return null;
        }
        // A substring match, so an object named "A" pairs with an avatar named "A(Clone)"; on a
        // mismatch nothing is set up and Update stays idle.
        if (avatar.name.IndexOf(this.name) >= 0)
        {
            //Avatarを取得できたら初期設定に移る

            //ホストマシンにあるAvatarのアニメーターを止める
            avatar.GetComponent<Animator>().enabled = false;
            SyncSetup(avatar);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // initialized becomes true only when SyncSetup paired at least one bone.
        if (!initialized) return;

        elapsed += Time.deltaTime;

        if (elapsed >= 0.1f)
        {
            // The timer is reset to zero rather than reduced by 0.1, so any overshoot past 0.1 s
            // is dropped from the next interval.
            elapsed = 0f;
            DoSync();
            SendTransform();
        }
    }

    void SyncSetup(GameObject avatar)
    {
        var hostSyncTrans = avatar.GetComponent<SyncTransform>();
        // Without a SyncTransform the method returns before pairing anything, so initialized stays
        // false and no sync ever runs.
        if (hostSyncTrans == null) return;

        var hostsRotTrans = hostSyncTrans.SyncRotations;
        var hostPosTrans = hostSyncTrans.SyncPositions;
        //Hierarchyより下層から同期するボーン名を先に複製する
        IEnumerable<Transform> synClonedObjs = new List<Transform>(GetComponentsInChildren<Transform>()).Where(t => t.name.Length > headerLength);

        foreach (var hostTrans in hostsRotTrans)
        {
            // Only children with names longer than the prefix are candidates, so Substring cannot
            // go out of range; when two children match, the first one found wins.
            var cltTrans = synClonedObjs.FirstOrDefault(t => t.name.Substring(headerLength) == hostTrans.name);

            if (cltTrans != null)
            {
                //Avatarの回転情報の複製に同地していたら、対になるオブジェクトをリストに民
                rotList.Add((hostTrans.name, cltTrans, hostTrans));
            }
        }
        foreach (var hostTrans in hostPosTrans)
        {
            var incomingTrans = synClonedObjs.FirstOrDefault(t => t.name.Substring(headerLength) == hostTrans.name);

            if (incomingTrans != null)
            {
                posList.Add((hostTrans.name, incomingTrans, hostTrans));
            }
        }
        // True when either list has at least one pair.
        initialized = rotList.Count > 0 || posList.Count > 0;
    }

    void DoSync()
    {
        noChange = true;
        //規定時間ごとに差分がないかチェック
        rotList.ForEach((r) => noChange &= r.incomingTransform.localRotation == r.hostTransform.localRotation);
        posList.ForEach((p) => noChange &= p.incomingTransform.localPosition == p.hostTransform.localPosition);
        // Each pair is compared with Unity's approximate == for Quaternion and Vector3. If any
        // single pair differs, every pair is copied, not only the changed ones.
        if (!noChange)
        {
            //更新
            rotList.ForEach((r) => r.hostTransform.localRotation = r.incomingTransform.localRotation);
            posList.ForEach((p) => p.hostTransform.localPosition = p.incomingTransform.localPosition);
        }
    }

    private void SendTransform()
    {
        //更新した情報があれば送信(それしかしない)
        if (!noChange)
        {
            // The RPC is sent only on ticks where DoSync found a difference, and the ?. skips the
            // call while CaptureMotion is null.
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.CaptureMotion?.RpcSend_CaptureMotionTransform();
        }
    }
}
