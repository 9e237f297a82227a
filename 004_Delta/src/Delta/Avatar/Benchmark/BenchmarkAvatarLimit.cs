/*
 * Holds the avatar limit and average frame rate written by BenchmarkAvatar; Start keeps its object
 * across scene loads, and Destroy removes it.
 */
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Avatar.Benchmark
{
    public class BenchmarkAvatarLimit : SingletonMonoBehaviour<BenchmarkAvatarLimit>
    {
        [SerializeField]
        public int avatarLimit = -1;

        public float averageFPS;

        public void Start()
        {
            DontDestroyOnLoad(this);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
