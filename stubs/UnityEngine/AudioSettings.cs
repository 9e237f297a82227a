// Stand-in for UnityEngine.AudioSettings: keeps the audio configuration; there is no output device.
namespace UnityEngine
{
    public sealed class AudioSettings
    {
        private static AudioConfiguration s_config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512 };

        public static int outputSampleRate { get { return s_config.sampleRate; } }

        public static AudioConfiguration GetConfiguration() { return s_config; }

        public static bool Reset(AudioConfiguration config)
        {
            s_config = config;
            return true;
        }

        // Output state on phones: no device here, so output never started and nothing mutes it.
        public static class Mobile
        {
            public static bool audioOutputStarted { get { return false; } }
            public static bool muteState { get { return false; } }
        }
    }
}
