/*
 * Reply shape of the talk call: __dat carries the generated message, a result string and the
 * server time as an Int32.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public class GenerateMessageGeneralTalkerResponse : BaseResponse
    {
        public GenerateMessageGeneralTalkerData __dat;
    }

    [Serializable]
    public class GenerateMessageGeneralTalkerData
    {
        public string msg = "def";
        public string result = "def";
        public Int32 serverTime = -1;
    }
}
