// Stand-in for UnityEngine.Audio.AudioMixerGroup: a named group of a mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }
}
