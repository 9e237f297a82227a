/*
 * Builds the form for the binary download endpoint and classifies a binary code by its prefix.
 * GetResponse hands the downloaded bytes back unchanged.
 */
using System;
using IwSdk.Common.Constant;

using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Network.WebRequest
{
    public class BinaryDownloadContainer : MonoBehaviour
    {
        public enum BinaryDownloadType
        {
            World,
            Avatar,
            Item,

            Unknown,
        }


        public const string URL = "binary/download";

        // bytes をそのまま返す
        public static byte[] GetResponse(byte[] bytes)
        {
            return bytes;
        }

        public static Delta.Network.Container.BaseRequestData GetRequestData(int category_id, int binary_platform, string binary_code, int versionId)
        {
            Delta.Network.Container.BaseRequestData data = new Delta.Network.Container.BaseRequestData();
            // The four values are sent as form fields under these exact keys, with the version
            // sent as binary_version.
            data.AddField("category_id", category_id);
            data.AddField("binary_platform", binary_platform);
            data.AddField("binary_code", binary_code);
            data.AddField("binary_version", versionId);

            return data;
        }

        public static BinaryDownloadType GetDownloadType(string binary_code)
        {
            // Null or empty codes are Unknown; otherwise the prefix decides, case-sensitively. For
            // example, "avt001" gives Avatar and "wrld_a" gives World, while "AVT001" and "x" give
            // Unknown. The three prefixes cannot overlap, so the order of the checks does not
            // change the result.
            if (string.IsNullOrEmpty(binary_code))
                return BinaryDownloadType.Unknown;
            else if(binary_code.StartsWith("avt"))
                return BinaryDownloadType.Avatar;
            else if (binary_code.StartsWith("wrld"))
                return BinaryDownloadType.World;
            else if (binary_code.StartsWith("itm"))
                return BinaryDownloadType.Item;

            return BinaryDownloadType.Unknown;
        }
    }

    [Serializable]
    public class BinaryResponse : Delta.Network.Container.BaseResponse
    {
    }
}
