/*
 * Requests keys for binaries from binary/key_list. The form sends a binary code and a category id.
 * The reply's __dat.keyPairs pairs each binaryCode with its aesKey, both as strings.
 */
namespace Delta.Network.Container
{
    using System.Collections.Generic;
    using UnityEngine;

    public class CryptKeyContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public static string URL = "binary/key_list";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static CryptResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CryptResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string binary_code, int category_id)
        {
            BaseRequestData data = new BaseRequestData();
            // The single binary_code argument is sent under the plural key binary_codes.
            data.AddField("binary_codes", binary_code);
            data.AddField("category_id", category_id);
            return data;
        }
    }

    [System.Serializable]
    public class CryptResponse : BaseResponse
    {
        public CryptData __dat;
    }

    [System.Serializable]
    public class CryptKeys
    {
        public string binaryCode;
        public string aesKey;
    }


    [System.Serializable]
    public class CryptData
    {
        public List<CryptKeys> keyPairs;
        public string result;
    }
}
