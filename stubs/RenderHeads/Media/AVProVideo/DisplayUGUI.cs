// Stands in for AVPro Video's DisplayUGUI (a UI graphic showing a player's frames; draws nothing).
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
        public MediaPlayer Player { get; set; }
    }
}
