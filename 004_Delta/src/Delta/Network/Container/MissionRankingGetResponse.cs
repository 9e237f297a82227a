/*
 * Defines the ranking reply; MissionRankingGet, which the ranking-list reply also uses, holds the
 * key, the ranked entries and a separate self entry, each entry carrying name, point, rank and
 * characterUuid.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class MissionRankingGetResponse : BaseResponse
    {
        public MissionRankingGetData __dat;
    }

    [Serializable]
    public class MissionRankingGetData
    {
        public MissionRankingGet ranking;
    }

    [Serializable]
    public class MissionRankingGet
    {
        public string key;
        public MissionRankingGetElement[] list;
        public MissionRankingGetElement self;
    }

    [Serializable]
    public class MissionRankingGetElement
    {
        public string name;
        public int point; 
        public int rank;
        public string characterUuid;
    }
}
