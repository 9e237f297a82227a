/*
 * JSON response shape that adds to BaseResponse a __dat block holding one integer status.
 */
using Delta.Network.WebRequest;
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    [Serializable]
    public class VoiceChannelLeaveResponse : BaseResponse
    {
        public VoiceChannelLeaveData __dat;
    }

    [Serializable]
    public class VoiceChannelLeaveData
    {
        public int status;
    }
}
