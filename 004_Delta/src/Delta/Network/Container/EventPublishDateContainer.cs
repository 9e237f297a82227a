/*
 * Requests event/publish_date for one event id and parses the reply. Its __dat holds a period
 * setting integer and the start and end dates as raw strings that nothing here parses.
 */
using System;
using UnityEngine;
using IwSdk.Component;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    /// <summary>
    /// Derives from MonoBehaviour, but both of its members are static.
    /// </summary>
    public class EventPublishDateContainer : MonoBehaviour
    {
        public const string URL = "event/publish_date";

        public static EventPublishDateResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<EventPublishDateResponse>(json);
        }

        public static BaseRequestData GetRequestData(int event_id)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("event_id", event_id);
            return requestData;
        }
    }

    [Serializable]
    public class EventPublishDateResponse : BaseResponse
    {
        public EventPublishDateData __dat;
    }

    [Serializable]
    public class EventPublishDateData
    {
        public int periodSetting;
        public string startDate;
        public string endDate;
    }
}
