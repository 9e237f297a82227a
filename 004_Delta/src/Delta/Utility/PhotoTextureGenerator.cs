/*
 * Creates blank RGB24 photo textures whose height is photoResolusion and whose width follows the
 * screen aspect read once in Awake.
 */
using UnityEngine;

namespace Delta.Utility
{
    public class PhotoTextureGenerator : MonoBehaviour
    {
        public Texture2D Texture { get; private set; }
        [SerializeField]
        private int photoResolusion = 720;
        private int photoResolusionHeight;
        private int photoResolusionWidth;
        public float TextureAspect { get; private set; }

        private void Awake()
        {
            TextureAspect = (float)(Screen.width) / Screen.height;

            photoResolusionHeight = photoResolusion;
            // On a 2000x1000 screen the aspect is 2, so the default height of 720 gives a width of
            // 1440; fractions are truncated.
            photoResolusionWidth = (int)(photoResolusion * TextureAspect);
        }

        public Texture2D GenerateRenderTexture()
        {            
            Texture = new Texture2D(photoResolusionWidth, photoResolusionHeight, TextureFormat.RGB24, false);
            return Texture;
        }
    }
}
