/*
 * Maps a sound slider's type to the sound system's AudioType. Each component also holds its slider
 * type and the Slider and Text references for other code to read; nothing here reads or writes
 * volumes.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Sound;

using AudioType = Delta.Sound.AudioType;

public class UiSoundSlider : MonoBehaviour
{
    public enum SoundSliderType
    {
        NONE,

        MASTER,
        APP,
        WORLD,
        SE,
        VOICE,

        MIC_INPUT,
        MIC_SENSITIVE,

        MOVIE
    }
    public SoundSliderType SliderType;

    public Slider SoundSlider;
    public Text SoundText;

    public static AudioType GetAudioType(SoundSliderType slider)
    {
        switch (slider)
        {
            case UiSoundSlider.SoundSliderType.MASTER:      return AudioType.Master;
            case UiSoundSlider.SoundSliderType.APP:         return AudioType.APP;
            case UiSoundSlider.SoundSliderType.WORLD:       return AudioType.WORLD;
            case UiSoundSlider.SoundSliderType.SE:          return AudioType.SE;
            case UiSoundSlider.SoundSliderType.VOICE:       return AudioType.VOICE;
            case UiSoundSlider.SoundSliderType.MOVIE:       return AudioType.MOVIE;
        }
        // NONE, MIC_INPUT and MIC_SENSITIVE have no case above, so they map to Unknown.
        return AudioType.Unknown;
    }
}
