/*
 * Turns downloaded thumbnail bytes into a Texture2D and builds the download request form from
 * category_id and binary_code.
 */
using UnityEngine;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
    public class ThumbnailDownloadContainer : MonoBehaviour
    {
        public const string URL = "thumbnail/download";

        public static Texture2D GetResponse(byte[] readbyte)
        {
            if (readbyte == null || readbyte.Length == 0)
            {
                return null;
            }
            // Reads two big-endian 32-bit values from bytes 16 to 23 and uses them as the
            // texture's starting width and height; non-empty input shorter than 24 bytes throws.
            int i = 16;
            int j = 0;
            for (int d = 0; d < 4; d++)
            {
                // Example: the bytes 00 00 01 00 give ((0*256+0)*256+1)*256+0 = 256.
                j = j * 256 + readbyte[i++];
            }
            int k = 0;
            for (int d = 0; d < 4; d++)
            {
                k = k * 256 + readbyte[i++];
            }
            // Clamped to the range 1 to 1024 so the header can never request an empty or an
            // oversized texture.
            j = Mathf.Clamp(j, 1, 1024);
            k = Mathf.Clamp(k, 1, 1024);
            var texformat = UnityEngine.Experimental.Rendering.DefaultFormat.LDR;
            var texflags = UnityEngine.Experimental.Rendering.TextureCreationFlags.None;
            var dstTexture = new Texture2D(j, k, texformat, texflags);
            // LoadImage replaces both the contents and the size with those of the decoded image,
            // so the values above only size the initial texture.
            dstTexture.LoadImage(readbyte);
            return dstTexture;
        }

        public static BaseRequestData GetRequestData(
            string account_token, string device_uuid, string character_uuid,int category_id , string binary_code )
        {
            var requestData = new BaseRequestData();
            requestData.AddField("category_id", category_id);
            requestData.AddField("binary_code", binary_code);
            return requestData;
        }


    }

}
