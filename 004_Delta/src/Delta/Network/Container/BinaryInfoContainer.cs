/*
 * Fetches and holds one binary's metadata. GetRequestData builds the form, and ParseResponse
 * stores the parsed reply in BinaryInfoResponse and reports whether __bas.result is "OK". The
 * parsed reply lives in the object, so this container is used as an instance. binaryInfo reads
 * through BinaryInfoResponse, so ParseResponse must run first; until then the property throws
 * NullReferenceException.
 */
namespace Delta.Network.Container
{
    using UnityEngine;

    public class BinaryInfoContainer
    {
        /// <summary>
        /// BinaryInfo
        /// </summary>
        [System.Serializable]
        public struct BinaryInfo
        {
            public int binaryId;
            public int characterId;
            public string binaryCode;
            public int binaryVersion;
            public string binaryName;
            public string binaryProfile;
            public string binaryHashWin;
            public string binaryHashMac;
            public string binaryHashAndroid;
            public string binaryHashIos;
            public string binaryPath;
            public string thumbnailPath;
            public int publicGrade;
            public string publicStarted;
            public string publicEnded;
            public int tradePrice;
            public string tradeStarted;
            public string tradeEnded;
            public string created;
            public string modified;
        }
        //--Json定義--//
        //リザルト規定
        [System.Serializable]
        public class APIBinaryInfoResponse : BaseResponse
        {
            public BinaryInfoDat __dat;
            public bool IsSuccess()
            {
                // This is an ordinal, case-sensitive match, so a result of "ok" counts as failure,
                // the same as in ParseResponse.
                return "OK" == __bas.result;
            }
            [System.Serializable]
            public class BinaryInfoDat
            {
                /// <summary>
                /// BinaryInfo is a struct, so reading binaryInfo gives a copy. Changing that copy's
                /// fields does not change the stored reply.
                /// </summary>
                public BinaryInfo binaryInfo;
            }

        }
        //--Json定義--//

        /// <summary>
        /// バイナリーインフォメーション
        /// </summary>
        public BinaryInfo binaryInfo { get { return BinaryInfoResponse.__dat.binaryInfo; } }
        /// <summary>
        /// APIバイナリーインフォメーションレスポンス
        /// </summary>
        public APIBinaryInfoResponse BinaryInfoResponse { get; private set; }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string account_token, string device_uuid, string character_uuid, string binary_code)
        {
            BaseRequestData data = new BaseRequestData();
            // The constructor already adds account_token, device_uuid and character_uuid, so the
            // form carries each of them twice.
            data.AddField("account_token", account_token);
            data.AddField("device_uuid", device_uuid);
            data.AddField("character_uuid", character_uuid);
            data.AddField("binary_code", binary_code);
            return data;
        }

        public bool ParseResponse(string json)
        {
            // The parsed reply is stored even when the result is not OK. After a false return,
            // BinaryInfoResponse can still be read for __err.
            BinaryInfoResponse = JsonUtility.FromJson<APIBinaryInfoResponse>(json);
            if ("OK" != BinaryInfoResponse.__bas.result)
            {
                return false;
            }
            return true;
        }
    }
}
