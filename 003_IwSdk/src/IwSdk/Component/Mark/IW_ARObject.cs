/*
 * Tags an object with an AR category, a stand or sit state and an optional spawn transform, all
 * read through three getters.
 */
using UnityEngine;

namespace IwSdk.Component.Mark
{
    public class IW_ARObject : MonoBehaviour
    {
        public enum ARType
        {
            ARObject,
            VirtualObject,
            ARMarker,
            /// <summary>
            /// The aliases share values: RealWorld 0, VirtualWorld 1, Invalid 2.
            /// </summary>
            RealWorld = ARObject, VirtualWorld = VirtualObject, Invalid = ARMarker,
        }

        public enum StateType
        {
            Stand,
            Sit,
            /// <summary>
            /// SpawnPoint equals Stand (0) and PlayerPositionConstraints equals Sit (1).
            /// </summary>
            SpawnPoint = Stand, PlayerPositionConstraints = Sit,
        }

        [SerializeField] private ARType arType;
        [SerializeField] private StateType stateType;
        [SerializeField] private Transform spawnPoint;

        public ARType GetARType()
        {
            return arType;
        }

        public StateType GetStateType()
        {
            return stateType;
        }

        public Transform GetSpawnPoint()
        {
            return spawnPoint;
        }
    }
}
