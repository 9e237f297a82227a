/*
 * Names the version database file and supplies an empty request for the master version list; the
 * class defines no endpoint or parser.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MasterVersionListContainer : MonoBehaviour
    {
        public const string DBFileName = "version.db";

        public static BaseRequestData GetRequestData()
        {
            var data = new BaseRequestData();
            return data;
        }
    }
}
