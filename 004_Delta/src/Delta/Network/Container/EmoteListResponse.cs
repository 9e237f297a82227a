/*
 * Parsed reply of /emote/list: __dat holds a usable flag for each emote id, together with the
 * shortcut data.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    [Serializable]
    public class EmoteListResponse : BaseResponse
    {
        public EmoteListInfo __dat;
    }

    [Serializable]
    public class EmoteListInfo : BaseResponse
    {
        public EmoteUserInfo[] userEmoteList;
        public EmoteShortcutInfo shortcut;
    }

    [Serializable]
    public class EmoteUserInfo
    {
        public int emoteId;
        public bool isUsable;
    }
}
