/*
 * Defines the ranking-list reply as an array of MissionRankingGet, the same shape the
 * single-ranking reply uses.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class MissionRankingListResponse : BaseResponse
    {
        public MissionRankingListData __dat;
    }

    [Serializable]
    public class MissionRankingListData
    {
        public MissionRankingGet[] rankings;
    }
}
