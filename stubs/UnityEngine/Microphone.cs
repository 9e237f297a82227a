// Stand-in for UnityEngine.Microphone: a list of device names that tests set; a started device fills
// nothing by itself (the caller or a test writes into the returned looping clip) and its position
// advances with Time.time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        private class Recording { public AudioClip clip; public bool loop; public float start; }

        private static string[] s_devices = new string[0];
        private static readonly Dictionary<string, Recording> s_recordings = new Dictionary<string, Recording>();

        // Setting the list unplugs the devices left out: their clips lose their data.
        public static string[] devices
        {
            get { return (string[])s_devices.Clone(); }
            set
            {
                s_devices = value ?? new string[0];
                foreach (var r in s_recordings)
                    if (Array.IndexOf(s_devices, r.Key) < 0) r.Value.clip.data = null;
            }
        }

        // null or "" is the first (default) device
        private static string Resolve(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) ? (s_devices.Length > 0 ? s_devices[0] : null) : deviceName;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string name = Resolve(deviceName);
            if (name == null || Array.IndexOf(s_devices, name) < 0)
            {
                Debug.LogError("Microphone.Start: no device named " + deviceName);
                return null;
            }
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            if (clip != null) s_recordings[name] = new Recording { clip = clip, loop = loop, start = Time.time };
            return clip;
        }

        public static void End(string deviceName)
        {
            string name = Resolve(deviceName);
            if (name != null) s_recordings.Remove(name);
        }

        public static bool IsRecording(string deviceName)
        {
            string name = Resolve(deviceName);
            return name != null && s_recordings.ContainsKey(name) && Array.IndexOf(s_devices, name) >= 0;
        }

        // Sample position of the recording head in its clip (0 when the device was not started).
        public static int GetPosition(string deviceName)
        {
            Recording r;
            string name = Resolve(deviceName);
            if (name == null || !s_recordings.TryGetValue(name, out r)) return 0;
            long pos = (long)((Time.time - r.start) * r.clip.frequency);
            return (int)(r.loop ? pos % r.clip.samples : Math.Min(pos, r.clip.samples));
        }

        // 0 and 0: the device records at any frequency asked for.
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
