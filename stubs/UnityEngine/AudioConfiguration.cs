// Stand-in for UnityEngine.AudioConfiguration: the audio system's settings as AudioSettings keeps them.
namespace UnityEngine
{
    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }
}
