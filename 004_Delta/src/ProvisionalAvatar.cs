/*
 * Shows this placeholder object while the real avatar is absent, hides it once one exists, and
 * keeps it placed under a traced object. Awake starts it hidden. Setting AvatarObject to null or
 * to a destroyed object shows it, and LateUpdate hides it again when an avatar is present.
 */
using UnityEngine;
using Delta.Network.RealTime;

/// <summary>
/// 簡易アバター
/// </summary>
public class ProvisionalAvatar : MonoBehaviour
{
    [SerializeField]
    private GameObject loadingAvatarPrefab_;

    public GameObject AvatarObject
    {
        set
        {
            avatarObject = value;

            // 状態を代入
            if (!CheckAvatarEnable())
            {
                SetDummyAvatarActive(true);
            }
        }
    }

    [SerializeField]
    private Transform tracePositionObject;

    private GameObject avatarObject;

    // 追跡の同期
    private MunObjSync munObjSync_;

    // Use this for initialization
    void Awake()
    {
        if (tracePositionObject != null)
        {
            munObjSync_ = tracePositionObject.GetComponent<MunObjSync>();
        }
        SetDummyAvatarActive(false);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (CheckAvatarEnable())
        {
            SetDummyAvatarActive(false);
        }

        // 追跡
        if (tracePositionObject != null)
        {
            var localPos = tracePositionObject.localPosition;
            //ローカルスコープで高さを修正しておく
            if (munObjSync_ != null)
            {
                // The height comes from MunObjSync's avatarHeight when present, otherwise from the
                // traced object's own y, negated either way. Without MunObjSync, a traced local
                // position of (1, 1.6, 2) gives (0, -1.6, 0).
                localPos.y = -(munObjSync_.avatarHeight);
            }
            else
            {
                localPos.y = -localPos.y;
            }
            localPos.x = localPos.z = 0;
            transform.localPosition = localPos;
        }
    }

    public bool CheckAvatarEnable()
    {
        // Unity's overloaded == also reports a destroyed object as null; assigning null then drops
        // the stale reference.
        if (avatarObject == null)
        {
            avatarObject = null;
            return false;
        }
        return true;
    }

    public void SetDummyAvatarActive(bool isActive)
    {
        // The active state is only changed when it differs, which avoids redundant SetActive calls
        // every frame.
        if (gameObject.activeSelf != isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
