// Stand-in for UnityEngine.Audio.AudioMixer: keeps its groups by path ("Master/SE"); mixes nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        // Groups whose path has subPath as one of its names or as its start.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.Where(g => g.name.StartsWith(subPath) || g.name.Split('/').Contains(subPath)).ToArray();
        }
    }
}
