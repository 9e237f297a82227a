/*
 * Produces CPU-side Texture2D copies from other textures, webcam frames and encoded image bytes.
 * It also rotates a texture by whole quarter turns by remapping its Color32 array into a new
 * texture. Every method returns a new texture and leaves its input unchanged.
 */
using UnityEngine;

namespace Delta.Utility
{
    public static class Texture2DExtensions
    {
        public static Texture2D TextureToTexture2D(Texture source)
        {
            // ReadPixels reads from RenderTexture.active, so the current one is saved here and
            // restored before the temporary is released.
            var previous = RenderTexture.active;

            var intermediateRenderTexture = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);

            // Blit copies the source on the GPU into a temporary render texture, which works even
            // when the source itself is not readable on the CPU.
            Graphics.Blit(source, intermediateRenderTexture);

            RenderTexture.active = intermediateRenderTexture;

            // Create a new Texture2D and read the RenderTexture image into it
            var newTexture = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
            newTexture.ReadPixels(new Rect(0, 0, intermediateRenderTexture.width, intermediateRenderTexture.height), 0, 0);
            newTexture.Apply();

            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(intermediateRenderTexture);

            return newTexture;
        }

        public static Texture2D WebCamTextureToTexture2D(WebCamTexture source)
        {
            var newTexture = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);

            Debug.Log("WebCamTextureToTexture2D texture width : " + newTexture.width.ToString());
            Debug.Log("WebCamTextureToTexture2D texture height : " + newTexture.height.ToString());

            // GetPixels returns width times height colours, matching the texture created from the
            // same source size.
            newTexture.SetPixels(source.GetPixels());
            newTexture.Apply();

            return newTexture;
        }

        public static Texture2D LoadFromBytes(byte[] data)
        {
            Debug.Log("Texture2DExtension.LoadFromBytes data lenght : " + data.Length.ToString());
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            ImageConversion.LoadImage(texture, data);
            Debug.Log("Texture2DExtension.LoadFromBytes texture width : " + texture.width.ToString());
            Debug.Log("Texture2DExtension.LoadFromBytes texture height : " + texture.height.ToString());
            return texture;
        }

        public static Texture2D Rotate90(Texture2D originalTexture)
        {
            // Pixel arrays run row by row from the bottom row, so pixel (x, y) is at index y *
            // width + x.
            Color32[] originalPixels = originalTexture.GetPixels32();
            Color32[] newPixels = new Color32[originalPixels.Length];

            int width = originalTexture.width;
            int height = originalTexture.height;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Reading the source through the same reversal as Rotate180 and placing it as
                    // Rotate270 does gives a 90-degree turn. A 2x1 image A B becomes 1x2 with B at
                    // the bottom and A on top.
                    int newIndex = (x + 1) * height - y - 1;
                    int originalIndex = originalPixels.Length - 1 - (y * width + x);
                    newPixels[newIndex] = originalPixels[originalIndex];
                }
            }

            // Width and height swap for a quarter turn.
            Texture2D rotatedTexture = new Texture2D(height, width);
            rotatedTexture.SetPixels32(newPixels);
            rotatedTexture.Apply();

            return rotatedTexture;
        }

        public static Texture2D Rotate180(Texture2D originalTexture)
        {
            Color32[] originalPixels = originalTexture.GetPixels32();
            Color32[] newPixels = new Color32[originalPixels.Length];

            int width = originalTexture.width;
            int height = originalTexture.height;

            for (var i = 0; i < originalPixels.Length; ++i)
            {
                // Reversing the array maps (x, y) to (width-1-x, height-1-y), a half turn that
                // keeps the same size.
                newPixels[originalPixels.Length - i - 1] = originalPixels[i];
            }

            Texture2D rotatedTexture = new Texture2D(width, height);
            rotatedTexture.SetPixels32(newPixels);
            rotatedTexture.Apply();

            return rotatedTexture;
        }

        public static Texture2D Rotate270(Texture2D originalTexture)
        {
            Color32[] originalPixels = originalTexture.GetPixels32();
            Color32[] newPixels = new Color32[originalPixels.Length];

            int width = originalTexture.width;
            int height = originalTexture.height;

            for (var y = 0; y < height; ++y)
            {
                for (var x = 0; x < width; ++x)
                {
                    // Pixel (x, y) goes to (height-1-y, x) in the height-wide result, so a 2x1
                    // image A B becomes 1x2 with A at the bottom and B on top.
                    var newX = (x + 1) * height - y - 1;
                    var newIndex = newX;
                    var originalIndex = (y * width) + x;
                    newPixels[newIndex] = originalPixels[originalIndex];
                }
            }

            Texture2D rotatedTexture = new Texture2D(height, width);
            rotatedTexture.SetPixels32(newPixels);
            rotatedTexture.Apply();

            return rotatedTexture;
        }
    }
}
