// Stand-in for UnityEngine.AudioClip: keeps the clip's PCM samples (interleaved floats); nothing is played.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // null once the clip holds no data (its microphone was unplugged); GetData then fails
        internal float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                Debug.LogError("AudioClip.Create: length, channels and frequency must be positive");
                return null;
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // Reads data.Length floats from sample offsetSamples, wrapping to the start of the clip.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (this.data == null) return false;
            int n = this.data.Length, start = offsetSamples * channels % n;
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % n];
            return true;
        }

        // Writes data from sample offsetSamples, wrapping to the start of the clip.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (this.data == null) return false;
            int n = this.data.Length, start = offsetSamples * channels % n;
            for (int i = 0; i < data.Length; i++) this.data[(start + i) % n] = data[i];
            return true;
        }
    }
}
