/*
 * Sends an empty form to the inventory tip path and reads its reply. Unlike most containers,
 * GetResponse takes no argument and parses the WebRequestManager singleton's JsonText, so it reads
 * whatever text the manager holds when it is called.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class IncentoryTipAllContainer
    {
        /// <summary>
        /// Declared const and without a leading slash.
        /// </summary>
        public const string URL = "tip/inventory_all";

        public static InventoryTipAllResponse GetResponse()
        {
            return JsonUtility.FromJson<InventoryTipAllResponse>(Core.Utility.SingletonMonoBehaviour<WebRequest.WebRequestManager>.Instance.JsonText);
        }

        public static BaseRequestData GetRequestData()
        {
            return new BaseRequestData();
        }
    }

    [System.Serializable]
    public class InventoryTipAllResponse
    {
        /// <summary>
        /// Only __err is declared, so JsonUtility ignores any other keys in the reply.
        /// </summary>
        public Delta.Network.Container.ErrorContainer __err;
    }
}
