/*
 * Builds room search requests, parses their replies and handles one search error. EventRoomSearch
 * and WorldRoomSearch each pair an endpoint path with a request builder and a JSON parser. Both
 * parse into the shared RoomSearchResponse, whose __dat carries a room count and a RoomInfo array.
 * ErrorHandling takes error code -15001 itself and shows a localized OK popup. Every other code
 * goes to WebRequestManager.DefaultFailureHandling.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Network.Container
{
    public class RoomSearchContainer : MonoBehaviour
    {
        /// <summary>
        /// Static and stateless, with the same (int, ErrorContainer) shape as the failure actions
        /// used by StartRequest. The container argument is used only on the default path.
        /// </summary>
        public static void ErrorHandling(int errCode, ErrorContainer container)
        {
            if (errCode == -15001)
            {
                // For -15001 the manager is first notified through FailedNextRequest, and then the
                // popup opens in place of the default handling.
                SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
                popup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roomsearchcontainer_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roomsearchcontainer_1_2"),
                    null,
                    null,
                    true);
                // Returning here keeps DefaultFailureHandling from also running for -15001.
                return;
            }
            WebRequestManager.DefaultFailureHandling(errCode, container);
        }
        public static class EventRoomSearch
        {
            public const string URL = "room/search/event_rooms";

            public static RoomSearchResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<RoomSearchResponse>(json);
            }

            /// <summary>
            /// Every field is always added, defaults included. An all-default call still posts an
            /// empty keyword and public_grade, zero for the three int filters, limit 100 and offset
            /// 0.
            /// </summary>
            public static BaseRequestData GetRequestData(string keyword = "", int public_start = 0,
                                                         int require_ticket = 0, int having_ticket = 0,
                                                         string public_grade = "", int limit = 100, int offset = 0)
            {
                BaseRequestData requestData = new BaseRequestData();

                requestData.AddField("keyword", keyword);
                requestData.AddField("public_start", public_start);
                requestData.AddField("require_ticket", require_ticket);
                requestData.AddField("having_ticket", having_ticket);
                requestData.AddField("public_grade", public_grade);
                // limit and offset are passed through unchecked. A caller paging by the default
                // 100 would send offset 0, then 100, then 200.
                requestData.AddField("limit", limit);
                requestData.AddField("offset", offset);

                return requestData;
            }
        }

        public static class WorldRoomSearch
        {
            public const string URL = "room/search/world_rooms";

            public static RoomSearchResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<RoomSearchResponse>(json);
            }

            /// <summary>
            /// Takes only a keyword and paging, unlike the event search. All three fields are
            /// always added.
            /// </summary>
            public static BaseRequestData GetRequestData(string keyword = "", int limit = 100, int offset = 0)
            {
                BaseRequestData requestData = new BaseRequestData();

                requestData.AddField("keyword", keyword);
                requestData.AddField("limit", limit);
                requestData.AddField("offset", offset);

                return requestData;
            }
        }

        /// <summary>
        /// Shared by both searches, so callers of either one read the same __dat layout.
        /// </summary>
        [System.Serializable]
        public class RoomSearchResponse : BaseResponse
        {
            public RoomSearchData __dat;
        }

        [System.Serializable]
        public class RoomSearchData
        {
            /// <summary>
            /// roomCount is read as its own JSON field and is not derived from roomList.
            /// </summary>
            public int roomCount;
            public RoomInfo[] roomList;
        }
    }
}
