/*
 * Says whether a clip reference comes from an AudioSource or from the audio manager.
 */
namespace Delta.Sound
{
    public enum RefClipType
    {
        FromAudioSource = 0,
        FromAudioManager = 1,
    }
}
