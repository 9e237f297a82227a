// Stand-in for UnityEngine.Audio.AudioMixer: keeps its groups by path ("Master/SE") and the values set on its
// exposed parameters; mixes nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        // A mixer read from {"groups": ["Master", "Master/SE", ...]} (group names are their paths).
        internal static AudioMixer FromJson(string json)
        {
            var m = new AudioMixer();
            using (var doc = System.Text.Json.JsonDocument.Parse(json))
                foreach (var g in doc.RootElement.GetProperty("groups").EnumerateArray())
                    m.groups.Add(new AudioMixerGroup { name = g.GetString(), audioMixer = m });
            return m;
        }

        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }

        public bool GetFloat(string name, out float value) { return exposed.TryGetValue(name, out value); }

        // Groups whose path has subPath as one of its names or as its start.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.Where(g => g.name.StartsWith(subPath) || g.name.Split('/').Contains(subPath)).ToArray();
        }
    }
}
