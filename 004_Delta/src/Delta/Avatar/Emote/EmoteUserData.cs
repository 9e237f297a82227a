/*
 * Serialized asset holding a list of emote IDs; EmoteIDs returns that same list instance, so
 * changes made through it change the stored list.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Avatar.Emote
{
    /// <summary>
    /// EmoteUserData
    /// </summary>
    public class EmoteUserData : ScriptableObject
    {

        /// <summary>
        /// 表示用エモートid一覧
        /// </summary>
        [SerializeField]
        private List<int> emoteIDList = new List<int>();


        /// <summary>
        /// エモートID一覧
        /// </summary>
        public List<int> EmoteIDs
        {
            get { return emoteIDList; }
        }

    }
}
