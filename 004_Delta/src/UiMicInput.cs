/*
 * Each frame reads the echo connection's audio energy, clamps it to the range 0 to 1, and shows it
 * on the slider and as a whole percentage; for example, 0.456 shows 45. Nothing is updated unless
 * both UI references are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;

public class UiMicInput : MonoBehaviour
{
    [SerializeField]
    private Slider SoundSlider;
    [SerializeField]
    private Text SoundText;

    private void Update()
    {
        if (SoundSlider == null || SoundText == null)
            return;

        float energy = MMVVServiceManager.Instance.AudioEnergy(MMVVServiceManager.ConnectionType.Echo);
        if (energy > 1f)
            energy = 1f;
        if (energy < 0f)
            energy = 0f;

        float percentage = 100f * energy;

        SoundSlider.value = energy;
        SoundText.text = ((int)percentage).ToString();
    }
}
