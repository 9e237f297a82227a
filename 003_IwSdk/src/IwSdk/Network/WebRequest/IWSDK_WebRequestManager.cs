/*
 * Builds and launches one-off web requests for login, binary ID allocation, binary checks, avatar
 * and world uploads, thumbnails, key lookup and generic API calls. Each Start method creates a new
 * GameObject, adds a request component, fills in its URL and form fields, and records the object
 * in requester_. Most start the request at once with StartRequestWithDefaultCoroutine; the two
 * upload methods instead hand file details to an IWSDK_BinarySender. Most requests send the
 * account token and character UUID, so those properties must be set before those calls. Update
 * removes one finished request object per frame, and ExecuteInEditMode lets all this run in the
 * editor too.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using IwSdk.Component.Gimmick;
using IwSdk.Common;
using IwSdk.Common.Constant;

namespace IwSdk.Network.WebRequest
{
    [ExecuteInEditMode]
    public class IWSDK_WebRequestManager : MonoBehaviour
    {
        //---------ユーザー情報-----------
        public string AccountToken
        {
            get
            {
                return accountToken_;
            }
            set
            {
                accountToken_ = value;
            }
        }
        /// <summary>
        /// The same value is sent as both account_uuid and character_uuid.
        /// </summary>
        public string CharacterUUID
        {
            get
            {
                return characterUUID_;
            }
            set
            {
                characterUUID_ = value;
            }
        }

        /// <summary>
        /// Given to IWSDK_BinarySender as the byte-transform callback for uploads; it forwards the
        /// data and IV to IW_BinaryConstant.TreatUploadByte.
        /// </summary>
        private byte[] UploadAdjust(byte[] recv, byte[] iv)
        {
            return IW_BinaryConstant.TreatUploadByte(recv, iv);
        }

        /// <summary>
        /// Sends the caller's form with only the compress and encrypt flags added; no account
        /// fields are attached here, so postParam must carry any that the endpoint needs.
        /// </summary>
        public void StartAPIRequest(string url, WWWForm postParam, IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject avatarIdGet = new GameObject();
            avatarIdGet.name = "APIRequest";
            IW_WebRequestTask task = avatarIdGet.AddComponent<IW_WebRequestTask>();
            task.ResultDelegate = delg;
            task.URL = url;
            task.SetPostParam(postParam);
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            IWLog.Log("StartAPIRequest", 4294967296ul);
            // The request starts at once; the object is tracked afterwards so Update can destroy
            // it once IsEnd is true.
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(avatarIdGet);
        }
        
        /// <summary>
        /// Allocates a binary ID via binary/add with category_id 1, the value of BinaryType.Avatar;
        /// StartWorldIdRequest uses the same endpoint with 0.
        /// </summary>
        public void StartAvatarIdRequest(string rootUrl, IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject avatarIdGet = new GameObject();
            avatarIdGet.name = "AvatarIdGetTask";
            IW_WebRequestTask task = avatarIdGet.AddComponent<IW_WebRequestTask>();
            task.ResultDelegate = delg;
            task.URL = rootUrl + "binary/add";
            task.SetPostParam("account_token", accountToken_);
            task.SetPostParam("account_uuid", characterUUID_);
            task.SetPostParam("character_uuid", characterUUID_);
            task.SetPostParam("category_id", 1);
            task.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            task.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            IWLog.Log("StartAvatarIdRequest", 4294967296ul);
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(avatarIdGet);
        }

        /// <summary>
        /// The enum arguments are sent as integers, so BinaryType.Item becomes category_id 2.
        /// </summary>
        public void StartCheckRequest(BinaryType type, PlatformId platform, string binaryId, string rootUrl, string orgId, IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject avatarIdGet = new GameObject();
            avatarIdGet.name = "BinaryCheckTask";
            IW_WebRequestTask task = avatarIdGet.AddComponent<IW_WebRequestTask>();
            task.ResultDelegate = delg;
            task.URL = rootUrl + "binary/check";
            // An empty orgId leaves the URL without a query. Any other value adds
            // organization_binary_code, and that includes null, since null != "" is true; a null
            // orgId gives an empty value.
            if(orgId != "")
            {
                task.URL += "?organization_binary_code=" + orgId;
            }
            task.SetPostParam("account_token", accountToken_);
            task.SetPostParam("account_uuid", characterUUID_);
            task.SetPostParam("character_uuid", characterUUID_);
            task.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            task.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            task.SetPostParam("category_id", (int)type);
            task.SetPostParam("binary_platform", (int)platform);
            task.SetPostParam("binary_code", binaryId);
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            IWLog.Log("StartCheckRequest", 4294967296ul);
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(avatarIdGet);
        }

        /// <summary>
        /// Not started in this method: the sender gets the form fields, then the file name, path,
        /// key and IV through SetLoadFileName, and this manager only tracks its object.
        /// </summary>
        public void StartAvatarUpdateRequest(string fileName, string filePath, string rootUrl, string orgId, string binaryId, byte[] cryptKey, byte[] cryptIV, PlatformId platform,
            string avatarName, string avatarInfo, IW_WebRequestTask.WebRequestDelegate delg, IWSDK_BinarySender.FailDelegate loadFailDelg)
        {
            GameObject bundleIdGet = new GameObject();
            bundleIdGet.name = "BundleIDSender";
            IWSDK_BinarySender sender = bundleIdGet.AddComponent<IWSDK_BinarySender>();
            sender.ResultDelegate = delg;
            sender.URL = rootUrl + "binary/upload";
            if (orgId != "")
            {
                sender.URL += "?organization_binary_code=" + orgId;
            }
            sender.SetPostParam("account_token", accountToken_);
            sender.SetPostParam("account_uuid", characterUUID_);
            sender.SetPostParam("character_uuid", characterUUID_);
            sender.SetPostParam("binary_platform", (int)platform);
            // Avatar uploads always use category 1 and send public_grade and trade_price as 0.
            sender.SetPostParam("category_id", 1);
            sender.SetPostParam("binary_code", binaryId);
            sender.SetPostParam("public_grade", 0);
            sender.SetPostParam("trade_price", 0);
            sender.SetPostParam("binary_name", avatarName);
            sender.SetPostParam("binary_profile", avatarInfo);
            sender.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            sender.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            sender.SetPostParam("is_compress", 1);
            sender.SetPostParam("is_encrypt", 1);
            // IWSDK_BinarySender用には生データをセットし、サーバに送るときに変換バイト数が加算される
            sender.SetLoadFileName(fileName, filePath, cryptKey, cryptIV, UploadAdjust, loadFailDelg);
            requester_.Add(bundleIdGet);
        }

        /// <summary>
        /// Same fields as StartAvatarIdRequest except that category_id is 0; no log line is
        /// written.
        /// </summary>
        public void StartWorldIdRequest(string rootUrl, IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject worldIdGet = new GameObject();
            worldIdGet.name = "WorldId";
            IW_WebRequestTask task = worldIdGet.AddComponent<IW_WebRequestTask>();
            task.ResultDelegate = delg;
            task.URL = rootUrl + "binary/add";
            task.SetPostParam("account_token", accountToken_);
            task.SetPostParam("account_uuid", characterUUID_);
            task.SetPostParam("character_uuid", characterUUID_);
            task.SetPostParam("category_id", 0);
            task.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            task.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(worldIdGet);
        }

        /// <summary>
        /// Builds the same form as the avatar upload but with category 0, then adds gimmick count,
        /// nearcast type, optional bounds, the receiver list as JSON and any extra caller fields
        /// before handing the file to the sender.
        /// </summary>
        public void StartWorldUpdateRequest(string fileName, string filePath, string rootUrl, string orgId, string binaryId, byte[] cryptKey, byte[] cryptIV, PlatformId platform,
            string worldName, string worldInfo, 
            int gimmick_count, IW_GimmickBase.ReceiverSizeList list, int nearcast_range,
            bool hugeCapacity, float hugeMinX, float hugeMinY, float hugeMinZ, float hugeMaxX, float hugeMaxY, float hugeMaxZ,
            Dictionary<string, string> additionalParams,
            IW_WebRequestTask.WebRequestDelegate delg, IWSDK_BinarySender.FailDelegate loadFailDelg)
        {
            GameObject bundleIdGet = new GameObject();
            bundleIdGet.name = "IWBinarySender";
            IWSDK_BinarySender sender = bundleIdGet.AddComponent<IWSDK_BinarySender>();
            sender.ResultDelegate = delg;
            sender.URL = rootUrl + "binary/upload";
            if (orgId != "")
            {
                sender.URL += "?organization_binary_code=" + orgId;
            }
            sender.SetPostParam("account_token", accountToken_);
            sender.SetPostParam("account_uuid", characterUUID_);
            sender.SetPostParam("character_uuid", characterUUID_);
            sender.SetPostParam("category_id", 0);
            sender.SetPostParam("binary_platform", (int)platform);
            sender.SetPostParam("binary_code", binaryId);
            sender.SetPostParam("public_grade", 0);
            sender.SetPostParam("trade_price", 0);
            sender.SetPostParam("binary_name", worldName);
            sender.SetPostParam("binary_profile", worldInfo);
            sender.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            sender.SetPostParam("gimmick_count", gimmick_count);
            sender.SetPostParam("near_cast_type", nearcast_range);
            sender.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            sender.SetPostParam("is_compress", 1);
            sender.SetPostParam("is_encrypt", 1);
            // 高確度の場合は最低/最大座標をあらかじめ変換してやる
            if (hugeCapacity)
            {
                // Both corners start at 0 and are filled through ref by ConvertNearcastPosition,
                // which turns the float coordinates into the integers the server receives.
                Int32 min_x = 0, min_y = 0, min_z = 0;
                Int32 max_x = 0, max_y = 0, max_z = 0;
                // 最小座標
                IW_GimmickSynchronize.ConvertNearcastPosition(hugeMinX, hugeMinY, hugeMinZ, ref min_x, ref min_y, ref min_z);
                // 最大座標
                IW_GimmickSynchronize.ConvertNearcastPosition(hugeMaxX, hugeMaxY, hugeMaxZ, ref max_x, ref max_y, ref max_z);

                // Sent per axis, min then max; these six fields exist only when hugeCapacity is
                // true.
                sender.SetPostParam("x_min", min_x);
                sender.SetPostParam("x_max", max_x);
                sender.SetPostParam("y_min", min_y);
                sender.SetPostParam("y_max", max_y);
                sender.SetPostParam("z_min", min_z);
                sender.SetPostParam("z_max", max_z);
            }
            // JsonUtility.ToJson turns the receiver size list into one JSON string sent as a
            // single form field.
            string receiverStr = JsonUtility.ToJson(list);
            sender.SetPostParam("gimmick_receivers", receiverStr);

            // additionalParams must not be null, since foreach on null throws; its pairs are added
            // after every fixed field.
            foreach(KeyValuePair<string, string> kvPair in additionalParams)
            {
                sender.SetPostParam(kvPair.Key, kvPair.Value);
            }

            // IWSDK_BinarySender用には生データをセットし、サーバに送るときに変換バイト数が加算される
            sender.SetLoadFileName(fileName, filePath, cryptKey, cryptIV, UploadAdjust, loadFailDelg);
            requester_.Add(bundleIdGet);
        }

        /// <summary>
        /// Uploads the thumbnail bytes as the binary_file field; binaryType gives category_id as 0,
        /// 1 or 2.
        /// </summary>
        public void StartThumbnailUpdateRequest(byte[] thumbByte, string rootUrl, string binaryId, string orgId, BinaryType binaryType,IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject worldIdGet = new GameObject();
            worldIdGet.name = "IWBinarySender";
            IW_WebRequestTask task = worldIdGet.AddComponent<IW_WebRequestTask>();
            task.ResultDelegate = delg;
            task.URL = rootUrl + "thumbnail/upload";
            if (orgId != "")
            {
                task.URL += "?organization_binary_code=" + orgId;
            }
            task.SetPostParam("account_token", accountToken_);
            task.SetPostParam("account_uuid", characterUUID_);
            task.SetPostParam("character_uuid", characterUUID_);
            task.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            task.SetPostParam("category_id", (int)binaryType);
            task.SetPostParam("binary_code", binaryId);
            task.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            task.SetPostParam("binary_file", thumbByte);
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(worldIdGet);
        }

        /// <summary>
        /// The only request that sends credentials in place of the stored token and UUID;
        /// device_location and app_version are fixed strings.
        /// </summary>
        public void StartLogin(string address, string pass, string rootUrl, IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject bundleIdGet = new GameObject();
            bundleIdGet.name = "BundleIDSender";
            IW_WebRequestTask task = bundleIdGet.AddComponent<IW_WebRequestTask>();
            task.TimeOut = 10;    // タイムアウトだけはちょっと長め
            task.ResultDelegate = delg;
            task.URL = rootUrl + "login_sdk";
            task.SetPostParam("account_name", address);
            task.SetPostParam("account_password", pass);
            task.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            task.SetPostParam("device_location", "VT_SDK");  // 初回デフォルト値
            task.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            task.SetPostParam("app_version", "0.0.1");
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(bundleIdGet);
        }

        /// <summary>
        /// Requests keys for the code given; type goes out unchanged as category_id.
        /// </summary>
        public void StartCryptKey(string rootUrl, int type, string code, IW_WebRequestTask.WebRequestDelegate delg)
        {
            GameObject worldIdGet = new GameObject();
            worldIdGet.name = "CryptKey";
            IW_WebRequestTask task = worldIdGet.AddComponent<IW_WebRequestTask>();
            task.ResultDelegate = delg;
            task.URL = rootUrl + "/binary/key_list_sdk";
            task.SetPostParam("account_token", accountToken_);
            task.SetPostParam("account_uuid", characterUUID_);
            task.SetPostParam("character_uuid", characterUUID_);
            task.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);
            task.SetPostParam("binary_codes", code);
            task.SetPostParam("category_id", type);
            task.SetPostParam("sdk_version", IW_BinaryConstant.MakeCurrentVersion());
            task.SetPostParam("is_compress", 1);
            task.SetPostParam("is_encrypt", 1);
            task.StartRequestWithDefaultCoroutine(null);
            requester_.Add(worldIdGet);
        }

        /// <summary>
        /// Removes and destroys at most one finished request per frame. The loop breaks right after
        /// Remove because going on with a foreach over a List after changing it throws
        /// InvalidOperationException.
        /// </summary>
        private void Update()
        {
            // 終了してるリクエストは消す
            foreach(GameObject avatar in requester_)
            {
                // Objects already destroyed elsewhere compare equal to null under Unity's equality
                // and are skipped but stay in the list.
                if( avatar != null )
                {
                    IW_WebRequestTask task = avatar.GetComponent<IW_WebRequestTask>();
                    if (task.IsEnd)
                    {
                        requester_.Remove(avatar);

                        // Destroy may not be called outside play mode, so edit-mode runs use
                        // DestroyImmediate.
                        if (Application.isPlaying)
                        {
                            Destroy(avatar);
                        }
                        else
                        {
                            DestroyImmediate(avatar);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every tracked request object, finished or not, when the manager goes away.
        /// </summary>
        void OnDestroy()
        {
            foreach (GameObject avatar in requester_)
            {
                if (Application.isPlaying)
                {
                    Destroy(avatar);
                }
                else
                {
                    DestroyImmediate(avatar);
                }
            }
        }
        
        /// <summary>
        /// Request GameObjects made by the Start methods that Update has not yet cleaned up.
        /// </summary>
        private List<GameObject> requester_ = new List<GameObject>();
        
        private string accountToken_ = "";
        private string characterUUID_ = "";

        /// <summary>
        /// Implicit values World = 0, Avatar = 1, Item = 2; cast to int, they become category_id.
        /// </summary>
        public enum BinaryType
        {
            World,
            Avatar,
            Item
        };
    }
}
