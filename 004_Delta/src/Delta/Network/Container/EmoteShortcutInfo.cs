/*
 * Serializable holder of three emote shortcut IDs, one per slot.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public struct EmoteShortcutInfo
    {
        public int shortcut1Id;
        public int shortcut2Id;
        public int shortcut3Id;
    }
}
