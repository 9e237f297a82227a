// Stand-in for UnityEngine.SkinnedMeshRenderer: keeps its mesh, bones and blend shape weights.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public SkinQuality quality { get; set; }
        public float GetBlendShapeWeight(int index) { return weights.TryGetValue(index, out float w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
}
