/*
 * Fetches the full inventory and parses it into item, avatar part and housing lists, with its own
 * handling for one recoverable error code. ListAll.Request starts a JSON request through the
 * WebRequestManager singleton. On success it parses the manager's JsonText and passes the result
 * to success; on failure it goes to ErrorHandling, which sends -19700 to ErrorContinue and every
 * other code to the manager's default handling. ErrorContinue shows an API error popup whose
 * continue button moves the queue on and then calls the caller's failure callback.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class InventoryContainer : MonoBehaviour
    {
        /// <summary>
        /// A nested static class, so its members are called as InventoryContainer.ListAll.
        /// </summary>
        public static class ListAll
        {
            public const string URL = "inventory/list/all";

            public static InventoryListResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<InventoryListResponse>(json);
            }

            public static BaseRequestData GetRequestData()
            {
                return new BaseRequestData();
            }

            /// <summary>
            /// On success, the JSON is read from the manager's JsonText after the request finishes.
            /// ErrorHandling is always the handler; a failure callback passed in runs only when the
            /// user continues past a -19700 error.
            /// </summary>
            public static void Request(System.Action<InventoryListResponse> success, System.Action<int, ErrorContainer> failure = null)
            {
                // StartRequest receives the path, the Json receive type, an empty form, a success
                // lambda and a failure lambda, in that order.
                Core.Utility.SingletonMonoBehaviour<WebRequest.WebRequestManager>.getInstance.StartRequest(
                    ListAll.URL
                    , WebRequest.WebRequestManager.ReceiveType.Json
                    , ListAll.GetRequestData()
                    , () =>
                    {
                        // JsonText is read at callback time, not captured earlier. If success is
                        // null, the ?. skips the whole call, including the parse.
                        success?.Invoke(ListAll.GetResponse(Core.Utility.SingletonMonoBehaviour<WebRequest.WebRequestManager>.Instance.JsonText));
                    }
                    , (errCode, err) => ErrorHandling(errCode, err, failure)
                );
            }
        }

        /// <summary>
        /// Only -19700 gets the continue popup. Any other code, for example -13000, goes to
        /// DefaultFailureHandling, and failure is never called for it.
        /// </summary>
        private static void ErrorHandling(int errCode, ErrorContainer err, System.Action<int, ErrorContainer> failure)
        {
            switch (errCode)
            {
                case -19700:
                    ErrorContinue(errCode, err, failure);
                    break;
                default:
                    WebRequest.WebRequestManager.DefaultFailureHandling(errCode, err);
                    break;
            }
        }

        /// <summary>
        /// The api parameter is only handed to failure; the popup text and code come from err.
        /// </summary>
        private static void ErrorContinue(int api, ErrorContainer err, System.Action<int, ErrorContainer> failure)
        {
            // Reads errMsg and errCode from err, so a null err throws here before any popup
            // appears.
            var popup = Ui.Common.ErrorPopup.CreateTypeAPI(err.errMsg, err.errCode);
            // Continue moves on to the next queued request and tells the caller, while closing by
            // the title button drops the whole queue.
            popup.ContinueButtonSetting(
                (_continue) =>
                {
                    // The queue advances first, then failure runs, then the popup closes.
                    Core.Utility.SingletonMonoBehaviour<WebRequest.WebRequestManager>.Instance.FailedNextRequest();
                    failure?.Invoke(api, err);
                    popup.Close();
                }, (title) =>
                {
                    // On this path the queue is cleared and failure is not called.
                    Core.Utility.SingletonMonoBehaviour<WebRequest.WebRequestManager>.Instance.ClearRequests();
                });
        }


        /// <summary>
        /// An older reply shape with one inventory array; ListAll parses InventoryListResponse, not
        /// this type.
        /// </summary>
        [System.Serializable]
        public class ItemListResponse : BaseResponse
        {
            public ItemDataOld __dat;
        }

        [System.Serializable]
        public class ItemDataOld
        {
            public Item[] inventory;
        }

        [System.Serializable]
        public class Item
        {
            public int itemId;
            public int inventoryId;
            public int totalCount;
            public int useCount;
            public bool isFavorite;
            public int lastGetDateTime;
        }

        #region 新実装
        /// <summary>
        /// The reply type that ListAll.GetResponse produces.
        /// </summary>
        [System.Serializable]
        public class InventoryListResponse : BaseResponse
        {
            public InventoryData __dat;
        }

        [System.Serializable]
        public class InventoryData
        {
            /// <summary>
            /// Each kind arrives in its own array under the key named here.
            /// </summary>
            public ItemData[] itemList;
            public AvatarPartsData[] avatarPartsList;
            public HousingData[] housingItemList;
        }

        [System.Serializable]
        public class ItemData : ItemBase
        {
            /// <summary>
            /// The only field ItemData adds to the shared ItemBase fields.
            /// </summary>
            public int canUseNum;
        }

        [System.Serializable]
        public class AvatarPartsData : ItemBase
        {
            /// <summary>
            /// A bool flag that only avatar parts carry.
            /// </summary>
            public bool used;
        }

        /// <summary>
        /// Housing entries carry only the four shared ItemBase fields.
        /// </summary>
        [System.Serializable]
        public class HousingData : ItemBase
        {

        }

        /// <summary>
        /// Shared by all three kinds. JsonUtility fills inherited public fields of a serializable
        /// base, so each element supplies instanceId, mstId, useStatus and getTime.
        /// </summary>
        [System.Serializable]
        public class ItemBase
        {
            public int instanceId;
            public int mstId;
            public int useStatus;
            public int getTime;
        }
        #endregion
    }
}
