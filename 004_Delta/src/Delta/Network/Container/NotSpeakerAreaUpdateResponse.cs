/*
 * Defines the voice-chat area types: the edit list sent as JSON, its elements, the update reply,
 * and a wrapper holding a list of GimmickVoiceChatAreaInfo that starts empty.
 */
using System;
using System.Collections.Generic;

namespace Delta.Network.Container
{
    [Serializable]
    public class NotSpeakerAreaRTResponse
    {
        public List<GimmickVoiceChatAreaInfo> gimmickVoiceChatArea = new List<GimmickVoiceChatAreaInfo>();
    }

    // レスポンス用data型
    [Serializable]
    public class NotSpeakerAreaUpdateResponse : BaseResponse
    {
        public NotSpeakerAreaUpdateData __dat;
    }

    // 一時防音変更編集情報のレスポンスdata
    [Serializable]
    public class NotSpeakerAreaUpdateData
    {
        public string result;
        public ulong serverTime;
    }

    // 一時防音変更編集情報リスト
    [Serializable]
    public class NotSpeakerAreaEditList
    {
        public List<NotSpeakerAreaEditElement> list = new List<NotSpeakerAreaEditElement>();
    }
    [Serializable]
    public class NotSpeakerAreaEditElement
    {
        /// <summary>
        /// Field names are serialized exactly as written, so gimmick_name, gimmickId and is_enable
        /// are the JSON keys, mixed casing included.
        /// </summary>
        public string gimmick_name;                          
        public int gimmickId;
        //ギミックの状態(0:通常 1:退出中 9:削除)
        public int is_enable;
    }
}
