/*
 * Spawns emote particle effects, either for the local avatar or at a given transform, loading the
 * effect asset through the EmoteManager on the same GameObject when it is not cached yet. The
 * local-avatar overload works out the position itself and marks the effect to be sent to the
 * network; the positioned overload plays it locally only. Every spawned effect becomes a child of
 * this object and is destroyed after delTime seconds. Initialize must be called first, since every
 * path reads emoteMgr.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Emote = Delta.Avatar.Emote;
using Delta.Avatar;

public class ParticleManager : MonoBehaviour {
    private Emote.EmoteManager emoteMgr;
    List<GameObject> particleList = new List<GameObject>();
    List<GameObject> otherParticleList = new List<GameObject>();
    const float OTHER_PARTICLE_DISTANCE = 15f;
    public void Initialize()
    {
        emoteMgr = GetComponent<Emote.EmoteManager>();
    }
    public void PlayParticle(int mstID, float delTime = 5.0f)
    {
        var rot = SingletonMonoBehaviour<MoveManager>.Instance.GetAvatarQuaernion();
        Vector3 pos;
        Vector3 scale;
        if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarCustom())
        {
            pos = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarCustom.CameraTransform.position;
            if (SingletonMonoBehaviour<MoveManager>.Instance.OnChair)
            {
                // On a chair, x and z come from MovePos and y moves toward the head by 1/1.35 of
                // the gap; for example, y 1.0 with the head at 2.35 gives 2.0.
                pos = new Vector3(SingletonMonoBehaviour<MoveManager>.Instance.MovePos.position.x, pos.y + (SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform.position.y - pos.y) / 1.35f, SingletonMonoBehaviour<MoveManager>.Instance.MovePos.position.z);
            }
            scale = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarCustom.CameraTransform.localScale;
        }
        else
        {
            pos = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position;
            // Without a custom avatar, the effect sits 1.5 units above the avatar's root position.
            pos = pos + new Vector3(0.0f, 1.5f, 0.0f);
            if (SingletonMonoBehaviour<MoveManager>.Instance.OnChair)
            {
                pos = new Vector3(SingletonMonoBehaviour<MoveManager>.Instance.MovePos.position.x, pos.y + (SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform.position.y - pos.y) / 1.35f, SingletonMonoBehaviour<MoveManager>.Instance.MovePos.position.z);
            }
            scale = SingletonMonoBehaviour<MoveManager>.Instance.Avatar.transform.localScale;
        }

        if (HasLoadedEffect(mstID))
        {
            PlayEffect(mstID, emoteMgr.EmoteEffects[mstID], pos, rot, scale, true, delTime);
        }
        else
        {
            // Uncached effects are loaded first; position, rotation and scale are captured now, so
            // the effect appears where the avatar was when it was requested.
            StartCoroutine(LoadToPlayParticle(mstID, pos, rot, scale, true, delTime));
        }
    }
    public void PlayParticle(int mstID, Vector3 pos, Quaternion rot, Vector3 scale, float delTime = 5.0f)
    {
        if (HasLoadedEffect(mstID))
        {
            PlayEffect(mstID, emoteMgr.EmoteEffects[mstID], pos, rot, scale, false, delTime);
        }
        else
        {
            StartCoroutine(LoadToPlayParticle(mstID, pos, rot, scale, false, delTime));
        }
    }
    bool HasLoadedEffect(int id)
    {
        // ロードしていたらtrue
        return emoteMgr.EmoteEffects.ContainsKey(id);
    }
    IEnumerator LoadToPlayParticle(int id, Vector3 pos, Quaternion rot, Vector3 scale, bool send, float delTime = 5.0f)
    {
        StartCoroutine(LoadAsyncParticle(id));
        // If another bundle load is already running, LoadAsyncParticle returns early and this
        // waits for that load instead; if the id is still absent afterwards, the effect is
        // dropped.
        while (emoteMgr.isLoadingBundle)
        {
            yield return null;
        }
        if (!emoteMgr.EmoteEffects.ContainsKey(id))
        {
            yield break;
        }
        PlayEffect(id, emoteMgr.EmoteEffects[id], pos, rot, scale, send, delTime);
    }

    IEnumerator LoadAsyncParticle(int id)
    {
        if (emoteMgr.EmoteEffects == null)
        {
            yield break;
        }
        if (emoteMgr.isLoadingBundle)
        {
            yield break;
        }
        Emote.EmoteMasterData.Get(id, out var emoteData);
        StartCoroutine(emoteMgr.LoadAsyncEmoteAsset(emoteData));
        yield break;
    }
    void PlayEffect(int id, object obj, Vector3 pos, Quaternion rot, Vector3 scale, bool send, float delTime = 5.0f)
    {
        if (obj == null)
        {
            return;
        }
        // Both lists are cleared first, so each holds at most the latest effect, and the reset
        // methods only reach that one.
        particleList.Clear();
        otherParticleList.Clear();
        var eft = Instantiate((Object)obj, pos, rot, transform) as GameObject;
        eft.transform.localScale = scale;
        // Only sent effects are reported to NetworkPlayerManager, with their transform and
        // lifetime.
        if (send && (bool)eft)
        {
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetStandardEmote(id, delTime, eft.transform);
            particleList.Add(eft);
        }
        else
        {
            otherParticleList.Add(eft);
        }
        Destroy(eft, delTime);
    }
    public void ResetEffect()
    {
        foreach (GameObject anim in particleList)
        {
            Destroy(anim.gameObject);
        }
        particleList.Clear();
    }

    public void ResetOtherEffect()
    {
        if (otherParticleList.Count > 0)
        {
            foreach (GameObject anim in otherParticleList)
            {
                Destroy(anim.gameObject);
            }
            otherParticleList.Clear();
        }
    }
}
