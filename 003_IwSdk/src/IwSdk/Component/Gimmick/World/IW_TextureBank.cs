/*
 * Keeps a serialized list of textures, using each texture's list index as its ID. Adding a texture
 * that is already present returns its existing index.
 */
using IwSdk.Common;
using System.Collections.Generic;
using UnityEngine;
namespace IwSdk.Component.Gimmick.World
{
    public class IW_TextureBank : MonoBehaviour
    {
        // 保存テクスチャ
        [SerializeField]
        private List<Texture> textures_ = new List<Texture>();

        // 追加した上のIDを返す
        public int AddTexture(Texture tex)
        {
            // Example: with [T0, T1], AddTexture(T0) returns 0 and leaves the list unchanged,
            // while a new texture is appended and gets 2.
            if (textures_.Contains(tex))
            {
                return textures_.IndexOf(tex);
            }

            textures_.Add(tex);
            return textures_.Count - 1;
        }

        public int GetIndex(Texture tex)
        {
            for (int i = 0; i < textures_.Count; i++)
            {
                if (textures_[i] == tex)
                {
                    return i;
                }
            }
            return -1;
        }

        // ID指定							
        public Texture GetTexture(int index) { return (0 <= index && index < textures_.Count) ? textures_[index] : null; }
        // 格納数							
        public int GetTextureNum() { return textures_.Count; }

    }
}
