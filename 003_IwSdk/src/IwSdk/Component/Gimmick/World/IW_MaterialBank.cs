/*
 * Keeps a serialized list of materials, using each material's list index as its ID. Adding a
 * material that is already present returns its existing index instead of adding a duplicate.
 */
using IwSdk.Common;
using System.Collections.Generic;
using UnityEngine;
namespace IwSdk.Component.Gimmick.World
{
    public class IW_MaterialBank : MonoBehaviour
    {
        // 保存マテリアル
        [SerializeField]
        private List<Material> materials_ = new List<Material>();

        // 追加した上のIDを返す
        public int AddMaterial(Material mat)
        {
            // Example: with [A, B], AddMaterial(B) returns 1 and leaves the list unchanged, while
            // AddMaterial(C) appends it and returns 2.
            if (materials_.Contains(mat))
            {
                //アタッチ済みの場合、そのインデックスを利用する
                return materials_.IndexOf(mat);
            }
            materials_.Add(mat);
            return materials_.Count - 1;
        }
        // ID指定							
        public Material GetMaterial(int index) { return (0 <= index && index < materials_.Count) ? materials_[index] : null; }

        /// <summary>
        /// Returns -1 when the material is absent, whereas GetMaterial returns null for an index
        /// outside 0 to Count-1.
        /// </summary>
        public int GetIndex(Material mat)
        {
            for (int i = 0; i < materials_.Count; i++)
            {
                if (materials_[i] == mat)
                {
                    return i;
                }
            }
            return -1;
        }

        // 格納数							
        public int GetMaterialNum() { return materials_.Count; }

    }
}
