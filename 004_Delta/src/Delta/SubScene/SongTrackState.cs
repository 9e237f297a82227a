using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Delta.SubScene
{
    public class SongTrackState : MonoBehaviour
    {
        [SerializeField]
        SongTrack.Phases[] phases;
        
        public SongTrack.Phases[] Phases { get { return phases; } }
    }
}
