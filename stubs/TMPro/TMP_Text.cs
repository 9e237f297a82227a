// Stands in for TextMesh Pro's TMP_Text: keeps its text, draws nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; }
    }
}
