/*
 * Defines the reply for a created ranking: its key plus a list of entries, each with a name, point
 * total and rank; unlike the get reply, it has no self entry or characterUuid.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class MissionRankingCreateResponse : BaseResponse
    {
        public MissionRankingCreateData __dat;
    }

    [Serializable]
    public class MissionRankingCreateData
    {
        public MissionRankingCreate ranking;
    }

    [Serializable]
    public class MissionRankingCreate
    {
        public string key;
        public MissionRankingCreateElement[] list;
    }

    [Serializable]
    public class MissionRankingCreateElement
    {
        public string name;
        public int point; 
        public int rank;
    }
}
