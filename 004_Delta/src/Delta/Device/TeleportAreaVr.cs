/*
 * Allows teleporting into this area when the user's room authority is at least the serialized
 * authorityType, compared by the enum's ordering.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using IwSdk.Common.Constant;

using UnityEngine;

namespace Delta.Device
{
    public class TeleportAreaVr : MonoBehaviour
    {
        [SerializeField]
        IW_AuthorityType authorityType;

        public bool canTeleport()
        {
            if (SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority >= authorityType)
            {
                return true;
            }

            return false;
        }
    }

}
