/*
 * Holds the paths, request forms, reply types and error logging for HHID sign-in. Four paths are
 * defined: init login, init edit, login and init registration. GetHHIDInitRequestData builds a
 * form for an init call, and GetHHIDInitResponse reads a reply carrying state, hash and url.
 * GetHHIDLoginRequestData takes a state and a hash, the same two names the init reply carries, and
 * sends them with the device credentials. ErrorHandling only logs the failure.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// A plain class rather than a MonoBehaviour; every member is const or static.
    /// </summary>
    public class HHIDContainer
    {
        public const string URLHHIDInitLogin = "/hhid/init/login";
        public const string URLHHIDInitEdit = "/hhid/init/edit";
        public const string URLHHIDLogin = "/hhid/login";
        /// <summary>
        /// The registration path sits under /hhid/init, although its constant name doesn't include
        /// Init.
        /// </summary>
        public const string URLHHIDRegistration = "/hhid/init/registration";

        /// <summary>
        /// Every branch makes exactly one Debug.LogError call and shows no popup. A known code,
        /// such as -12003, logs the code followed by a fixed description; any other code logs only
        /// the number.
        /// </summary>
        public static void ErrorHandling(int errCode, ErrorContainer container)
        {
            switch (errCode)
            {
                case -15011:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} ログインパラメータエラー");
                    break;
                case -13000:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} DBの書き込みに失敗");
                    break;
                case -12003:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} 無効な端末");
                    break;
                case -12002:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} 有効なアクセス情報が見つかりません");
                    break;
                case -11001:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} メンテナンス中です");
                    break;
                case -30000:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} キャラクターが存在しない");
                    break;
                case -32003:
                    Debug.LogError($"HHIDContainer.ErrorHandling - error code : {errCode} リンク先の資格情報が存在しません");
                    break;
                default:
                    Debug.LogError("HHIDContainer.ErrorHandling - error code : " + errCode);
                    break;
            }
        }


        /// <summary>
        /// This form isn't tied to one path; the caller picks which init URL to send it to.
        /// </summary>
        public static BaseRequestData GetHHIDInitRequestData(string devicePassword,string deviceLocation,int is_sp)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("device_password", devicePassword );
            requestData.AddField("device_location", deviceLocation );
            // The is_sp flag is an int sent as given.
            requestData.AddField("is_sp", is_sp );
            return requestData;
        }

        public static HHIDInitResponse GetHHIDInitResponse(string json)
        {
            return JsonUtility.FromJson<HHIDInitResponse>(json);
        }

        /// <summary>
        /// The state and hash strings are sent exactly as passed, alongside the device password and
        /// location.
        /// </summary>
        public static BaseRequestData GetHHIDLoginRequestData(string devicePassword,string deviceLocation,string state,string hash)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("device_password", devicePassword );
            requestData.AddField("device_location", deviceLocation );
            requestData.AddField("state", state );
            requestData.AddField("hash", hash );
            return requestData;
        }
    }

    [Serializable]
    public class HHIDInitResponse : BaseResponse
    {
        public HHIDInitData __dat;
    }

    [Serializable]
    public class HHIDInitData
    {
        public string state;
        public string hash;
        /// <summary>
        /// The reply fields are read by these exact names from under __dat.
        /// </summary>
        public string url;
    }
}
