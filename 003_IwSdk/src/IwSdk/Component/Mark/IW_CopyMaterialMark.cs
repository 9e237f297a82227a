/*
 * Makes this object's MeshRenderer use the same material array as sourceMesh_. Update takes the
 * array when none is cached or the length changed. Otherwise it compares each entry by reference
 * with the source's current array and recaches on any difference. CreateMaterial destroys the
 * previously cached materials before recaching.
 */
using UnityEngine;

namespace IwSdk.Component.Mark
{
    public class IW_CopyMaterialMark : MonoBehaviour
    {
        [SerializeField] private MeshRenderer sourceMesh_;

        Material[] cachedMaterial;


        public MeshRenderer SourceMesh
        {
            get { return sourceMesh_; }
        }

        // Update is called once per frame
        public void Update()
        {
            if (sourceMesh_ == null)
            {
                return;
            }

            // For example, a source going from 2 to 3 materials is recached here, and the
            // per-entry check is skipped this frame.
            if (cachedMaterial == null || cachedMaterial.Length != sourceMesh_.materials.Length)
            {
                CreateMaterial();

                if (gameObject.TryGetComponent(out MeshRenderer mesh))
                {
                    mesh.materials = cachedMaterial;
                }
                return;
            }


            bool isDiff = false;
            for (int i = 0; i < sourceMesh_.materials.Length; i++)
            {
                // Compares references only, so changed properties on the same material do not
                // trigger a rebuild.
                if (cachedMaterial[i] != sourceMesh_.materials[i])
                {
                    isDiff = true;
                    break;
                }
            }

            if (isDiff)
            {
                CreateMaterial();

                if (gameObject.TryGetComponent(out MeshRenderer mesh))
                {
                    mesh.materials = cachedMaterial;
                }
            }
        }

        private void CreateMaterial()
        {
            // The old cache is destroyed before being replaced, so its instances are not left
            // alive.
            if (cachedMaterial != null)
            {
                foreach (Material mat in cachedMaterial)
                {
                    Destroy(mat);
                }
                cachedMaterial = null;
            }

            cachedMaterial = sourceMesh_.materials;
        }

        /// <summary>
        /// Releases the material instances this component holds once the source renderer is gone,
        /// because Unity does not destroy them with the object; while it lives they stay its own.
        /// </summary>
        public void OnDestroy()
        {
            if (cachedMaterial != null && sourceMesh_ == null)
            {
                foreach (Material mat in cachedMaterial)
                {
                    Destroy(mat);
                }
                cachedMaterial = null;
            }
        }
    }
}
