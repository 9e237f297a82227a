// Stands in for the Quick Outline package's Outline component, as the app uses it (kept, not drawn).
using UnityEngine;

public class Outline : MonoBehaviour
{
    public enum Mode { OutlineAll, OutlineVisible, OutlineHidden, OutlineAndSilhouette, SilhouetteOnly }

    public Mode OutlineMode { get; set; }
    public Color OutlineColor { get; set; } = Color.white;
    public float OutlineWidth { get; set; } = 2f;
    // The app's own flag: an outline it added may be taken off when the selection ends.
    public bool IsDestroy { get; set; } = true;
}
