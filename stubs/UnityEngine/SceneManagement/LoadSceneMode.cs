// Stand-in for UnityEngine.SceneManagement.LoadSceneMode (Unity engine scene load mode).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}
