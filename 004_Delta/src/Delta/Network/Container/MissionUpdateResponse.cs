/*
 * Defines the update reply: a result string, a long server time and an info block with key,
 * subKey, point and count.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class MissionUpdateResponse : BaseResponse
    {
        public MissionUpdateData __dat;
    }

    [Serializable]
    public class MissionUpdateData
    {
        public MissionUpdateInfo info;
        public string result;
        public long serverTime;
    }

    [Serializable]
    public class MissionUpdateInfo
    {
        public string key;
        public string subKey;
        public int point;
        public int count;
    }
}
