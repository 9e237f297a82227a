// Stands in for AVPro Video's ApplyToMesh: keeps the player whose frames would go on its mesh and
// the texture shown without one.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player { get; set; }
        public Texture DefaultTexture { get; set; }
    }
}
