/*
 * Defines the monitor resource-list reply, whose payload holds an array of resource rows plus
 * errCode, errMsg, errVar and errLoc strings inside the payload itself.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
	/// モニター情報取得
	/// </summary>
    [Serializable]
    public class GetMonitorListResponse : BaseResponse
    {
        public GetMonitorListData __dat;
    }

    /// <summary>
	/// モニターDLリスト
	/// </summary>
    [Serializable]
    public class RoomMonitorResourceList
    {
        public int mstRoomMonitorResourceId;
        public int mstRoomMonitorId;
        public int resourceCategory;
        public string resourcePath;
        public int resourceSize;
        public int sortOrder;
        public int secondsLength;
        public int publicGrade;
        /// <summary>
        /// Publication start and end, created and modified are kept as strings, so any date parsing
        /// is left to the caller.
        /// </summary>
        public string publicStarted;
        public string publicEnded;
        public string created;
        public string modified;
    }

    [Serializable]
    public class GetMonitorListData
    {
        public RoomMonitorResourceList[] roomMonitorResourceList;
        public string errCode;
        public string errMsg;
        public string errVar;
        public string errLoc;
    }
}
