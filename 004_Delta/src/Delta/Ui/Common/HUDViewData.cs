/*
 * A ScriptableObject asset that holds the HUD modes and is loaded at runtime from Resources. It
 * also defines the HUD view types and the per-view visibility setting that HUDMode fills its array
 * with.
 */
using UnityEngine;

namespace Delta.Ui.Common
{
    [CreateAssetMenu(fileName = "HUDViewData", menuName = "ScriptableObject/HUDViewData", order = 1)]
    public class HUDViewData : ScriptableObject
    {
        public enum HUDViewType
        {
            MyInfo,
            Move,
            Option,
            Voice,
            Emote,
            TextChat,
            Attraction,
            News,
            Hot,
            Quest,
            Map,
            VariableBtns,
            /// <summary>
            /// MAX follows the twelve view types and gets no ViewSetting in HUDMode.
            /// </summary>
            MAX
        }

        [System.Serializable]
        public class ViewSetting
        {
            /// <summary>
            /// Holds the enum member's name as a string. It is hidden in the Inspector but still
            /// serialized, so saved assets keep the old string if a member is renamed.
            /// </summary>
            [HideInInspector]
            public string ViewTypeName;

            public bool viewFlg;
            public ViewSetting(HUDViewType type)
            {
                viewFlg = true;
                ViewTypeName = type.ToString();
            }

        }

        [SerializeField]
        private HUDMode[] hudModes = new HUDMode[]
        {
            new HUDMode("DefaultSetting")
        };
        public HUDMode[] HUDModes { get { return hudModes; } }

        public static HUDViewData Load()
        {
            // Resources.Load returns null when there is no HUDViewData asset at
            // ScriptableObject/HUDViewData under a Resources folder.
            return Resources.Load<HUDViewData>("ScriptableObject/HUDViewData");
        }
    }
}
