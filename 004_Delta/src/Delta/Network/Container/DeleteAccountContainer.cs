/*
 * Holds the endpoint path, an empty request form and a reply parser for the account delete call.
 * No Request method is defined in this class.
 */
using System;
using UnityEngine;

using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    /// <summary>
    /// ユーザー削除
    /// </summary>
    public class DeleteAccountContainer
    {
        public const string URL = "account/delete";

        /// <summary>
        /// レスポンス取得
        /// </summary>
        public static GetDelateAccountResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GetDelateAccountResponse>(json);
        }

        /// <summary>
        /// リクエストデータを取得
        /// </summary>
        public static BaseRequestData GetRequestData()
        {
            // No fields are sent.
            BaseRequestData data = new BaseRequestData();
            return data;
        }
    }

    [Serializable]
    public class GetDelateAccountResponse : BaseResponse
    {
        /// <summary>
        /// __dat adds the reply's own result string and serverTime to the parts common to
        /// BaseResponse.
        /// </summary>
        public DelateAccountData __dat;
    }

    /// <summary>
    /// ユーザー削除用JSONデータクラス
    /// </summary>
    [Serializable]
    public class DelateAccountData
    {
        public string result;
        public long serverTime;
    }
}
