/*
 * Defines the mission-list reply: a wrapper around an array of entries, each with key, subKey,
 * point and count.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class MissionListResponse : BaseResponse
    {
        public MissionList __dat;
    }

    [Serializable]
    public class MissionList
    {
        public MissionListData[] missionList;
    }

    [Serializable]
    public class MissionListData
    {
        public string key;
        public string subKey;
        public int point;
        public int count;
    }
}
