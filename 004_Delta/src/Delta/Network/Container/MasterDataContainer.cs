/*
 * Supplies an empty request and a pass-through parser for master data, which arrives as raw bytes;
 * this class defines no URL constant.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MasterDataContainer : MonoBehaviour
    {
        public static byte[] GetResponse( byte[] data )
        {
            return data;
        }

        public static BaseRequestData GetRequestData()
        {
            var data = new BaseRequestData();

            return data;
        }
    }
}
