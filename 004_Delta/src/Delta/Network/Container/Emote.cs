/*
 * Serializable record of one emote: its id, sort order, name, bookmark flag, and resource,
 * animation and particle names.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    [Serializable]
    public class Emote
    {

        public int id;
        public int sortNo;
        public string name;

        public bool isBookmark = false;
        public string resource;
        public string animation;
        public string particle;
    }
}
