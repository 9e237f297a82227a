// Stand-in for UnityEngine.Behaviour (Unity engine component that can be enabled).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled { get => on; set { if (on == value) return; on = value; if (this is MonoBehaviour m) EngineLoop.Refresh(m); } }
        public bool isActiveAndEnabled => on && go is not null && go.activeInHierarchy;
    }
}
