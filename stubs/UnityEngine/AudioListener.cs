// Stand-in for UnityEngine.AudioListener (the scene's ears): a component that keeps its enabled state; hears nothing.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
