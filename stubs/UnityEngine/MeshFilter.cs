// Stand-in for UnityEngine.MeshFilter: holds a mesh; reading mesh gives this filter its own copy.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private bool own;
        private Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
        public Mesh mesh
        {
            get
            {
                if (!own && shared != null) { var m = new Mesh(); m.CopyFrom(shared); m.name = shared.name + " Instance"; shared = m; }
                own = true;
                return shared;
            }
            set { shared = value; own = true; }
        }
    }
}
