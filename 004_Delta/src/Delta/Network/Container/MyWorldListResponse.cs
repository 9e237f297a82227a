/*
 * Defines the world-list reply as two WorldInfo arrays, one for uploaded files and one for public
 * worlds.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// ワールド一覧情報
    /// </summary>
    [Serializable]
    public class MyWorldListResponse : BaseResponse
    {
        public MyWorldListData __dat;
    }

    [Serializable]
    public class MyWorldListData
    {
        public WorldInfo[] uploadFiles;
        public WorldInfo[] publicWorlds;
    }
}
