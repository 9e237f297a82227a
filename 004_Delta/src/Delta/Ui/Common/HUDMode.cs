/*
 * A serializable, named set of HUD view toggles. A mode holds its type string and one ViewSetting
 * for each HUDViewType except MAX, and each setting starts visible. HUDViewData keeps an array of
 * these modes.
 */
using UnityEngine;

namespace Delta.Ui.Common
{
    [System.Serializable]
    public class HUDMode
    {
        public string modeType;

        /// <summary>
        /// Move comes before MyInfo in this array, so an entry's index is not its enum value. An
        /// entry is identified only by the name its ViewSetting constructor stores.
        /// </summary>
        public HUDViewData.ViewSetting[] ViewSettings = new HUDViewData.ViewSetting[]
        {
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Move),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.MyInfo),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Option),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Voice),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Emote),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.TextChat),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Attraction),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.News),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Hot),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Quest),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Map),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.VariableBtns),
        };

        public HUDMode(string modeType)
        {
            this.modeType = modeType;
        }

    }
}
