/*
 * Fetches the URL filter lists for a room's event from /event/gimmick_detail. GetRequestData sends
 * the room uuid and the event id. GetResponse parses the reply, logs each listed URL and returns
 * the blackList and whiteList arrays as a new EventWebFilteringInfo. A reply whose result is not
 * "OK" yields null instead, so callers must check for null before reading the lists.
 */
using System;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// =====================================
    /// イベントウェブフィルタリングAPI
    /// =====================================
    /// </summary>
    public static class EventWebFilteringContainer
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "/event/gimmick_detail"; // イベントギミック詳細

        /// <summary>
        /// ================================================
        /// モデル設定：イベントウェブフィルタリングリクエストデータ
        /// ================================================
        /// </summary>
        public static BaseRequestData GetRequestData(string roomUuid, int eventID)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("room_uuid", roomUuid);
            requestData.AddField("event_id", eventID); // イベントID
            return requestData;
        }

        /// <summary>
        /// ================================================
        /// モデル設定：イベントウェブフィルタリングレスポンス
        /// ================================================
        /// </summary>
        public static EventWebFilteringInfo GetResponse(string json)
        {
            EventWebFilteringResponse container = JsonUtility.FromJson<EventWebFilteringResponse>(json);
            // Only the exact string "OK" passes. Any other result, including one in a different
            // case, returns null before __dat is read.
            if (container.__bas.result != "OK") return null;

            // Each list is checked for null on its own; a missing list is skipped in logging and
            // passed through as null in the result.
            if (container.__dat.evetWebFilteringInfo.blackList != null)
            {
                foreach (string blackUrl in container.__dat.evetWebFilteringInfo.blackList)
                {
                    Debug.Log(
                        "[EventGimmickDetail.GetEventGimmickDetailResponse] - blackUrl : " +
                        blackUrl);
                }
            }

            if (container.__dat.evetWebFilteringInfo.whiteList != null)
            {
                foreach (string whiteUrl in container.__dat.evetWebFilteringInfo.whiteList)
                {
                    Debug.Log(
                        "[EventGimmickDetail.GetEventGimmickDetailResponse] - whiteUrl : " + whiteUrl);
                }
            }

            // The two arrays are shared with the parsed reply, not copied, and either one may be
            // null.
            return new EventWebFilteringInfo(container.__dat.evetWebFilteringInfo.blackList,
                container.__dat.evetWebFilteringInfo.whiteList);
        }
    }

    /// <summary>
    /// =====================================
    /// イベントウェブフィルタリングレスポンス
    /// =====================================
    /// </summary>
    [Serializable]
    public class EventWebFilteringResponse : BaseResponse
    {
        public EventWebFilteringInfoData __dat;
    }

    /// <summary>
    /// =====================================
    /// イベントウェブフィルタリングレスポンス
    /// =====================================
    /// </summary>
    [Serializable]
    public class EventWebFilteringInfoData
    {
        /// <summary>
        /// JsonUtility fills this only from a JSON key spelled exactly evetWebFilteringInfo, so
        /// renaming the field breaks parsing.
        /// </summary>
        public EventWebFilteringInfo evetWebFilteringInfo;
    }

    /// <summary>
    /// =====================================
    /// イベントウェブフィルタリング
    /// =====================================
    /// </summary>
    [Serializable]
    public class EventWebFilteringInfo
    {
        public string[] blackList;
        public string[] whiteList;
        /// <summary>
        /// Stores both arrays as given, nulls included.
        /// </summary>
        public EventWebFilteringInfo(string[] blackList_, string[] whiteList_)
        {
            blackList = blackList_;
            whiteList = whiteList_;
        }
    }
}
