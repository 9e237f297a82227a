/*
 * Editor-creatable asset that supplies a fixed list of default emotes, fetched at runtime through
 * Resources.
 */
using UnityEngine;
using Delta.Network.Container;

namespace Delta
{
    /// <summary>
    /// The menu entry creates the asset. Load only finds it if it is saved as EmoteDummyData inside
    /// a ScriptableObject folder under a Resources folder.
    /// </summary>
    [CreateAssetMenu(fileName = "EmoteDummyData", menuName = "ScriptableObject/EmoteDummyData", order = 1)]
    public class EmoteDummyData : ScriptableObject
    {
        /// <summary>
        /// Returns null when no asset exists at that Resources path, so callers must handle a
        /// missing asset.
        /// </summary>
        public static EmoteDummyData Load()
        {
            return Resources.Load<EmoteDummyData>("ScriptableObject/EmoteDummyData");
        }

        /// <summary>
        /// These entries are only the defaults for a newly created asset, and values saved in the
        /// asset replace them when it is loaded. sortNo is id minus one throughout. Ids 1–4 each
        /// have their own icon, an empty animation and a particle string from "0" to "3". Ids 5–12
        /// share one icon, leave particle empty and repeat their name as the animation.
        /// </summary>
        public Emote[] emotes = new Emote[] {
            new Emote() { id = 1, sortNo = 0, name = "ハート", isBookmark = false, resource = "000_icon_emote_Heart", animation = "", particle = "0" },
            new Emote() { id = 2, sortNo = 1, name = "スマイル", isBookmark = false, resource = "000_icon_emote_Smile", animation = "", particle = "1" },
            new Emote() { id = 3, sortNo = 2, name = "びっくり", isBookmark = false, resource = "000_icon_emote_Exclamation", animation = "", particle = "2" },
            new Emote() { id = 4, sortNo = 3, name = "いいね", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "", particle = "3" },
            new Emote() { id = 5, sortNo = 4, name = "_angry", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_angry", particle = "" },
            new Emote() { id = 6, sortNo = 5, name = "_cry_stand", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_cry_stand", particle = "" },
            new Emote() { id = 7, sortNo = 6, name = "_greet", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_greet", particle = "" },
            new Emote() { id = 8, sortNo = 7, name = "_happy", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_happy", particle = "" },
            new Emote() { id = 9, sortNo = 8, name = "_say_yes", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_say_yes", particle = "" },
            new Emote() { id = 10, sortNo = 9, name = "_say_no", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_say_no", particle = "" },
            new Emote() { id = 11, sortNo = 10, name = "_motion_one", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_motion_one", particle = "" },
            new Emote() { id = 12, sortNo = 11, name = "_motion_two", isBookmark = false, resource = "000_icon_emote_ThumbsUp", animation = "_motion_two", particle = "" }
        };
    }
}
