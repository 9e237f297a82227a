// Stand-in for UnityEngine.ISerializationCallbackReceiver: called around JsonUtility's writing and reading.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
