/*
 * Decides whether a user with a given authority may teleport inside this area.
 */
namespace IwSdk.Component.Area
{
    using UnityEngine;
    using IwSdk.Common.Constant;

    /// <summary>
    /// ティレポート制限場所
    /// </summary>
    public class IW_TeleportRestrictedAreaVr : MonoBehaviour
    {
        [Header("Nothing:全員禁止、ユーザ権限:その権限より下の権限をもつユーザの禁止")]
        [SerializeField]
        IW_AuthorityType authorityType;

        public bool canTeleport(IW_AuthorityType user)
        {
            // Nothing blocks everyone, whatever the user's authority.
            if (authorityType == IW_AuthorityType.Nothing)
            {
                return false;
            }

            // Compares the enums' numeric values; a user exactly at the threshold is allowed.
            if (user >= authorityType)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
