/*
 * Rebuilds a set of separately rigged avatar parts so they skin to one standard body skeleton, and
 * optionally merges them into a single skinned mesh with one texture atlas. Callers set the body
 * with SetStandardBody and fill part slots with SetPart, then call Combine. Combine runs up to
 * three stages chosen by CombineType flags: it rebinds bones, merges meshes grouped by material
 * name, and packs textures into an atlas while remapping UVs. Bone-weight remapping and UV
 * remapping are split across thread-pool tasks that touch only plain arrays; Unity objects are
 * read and written only before and after those awaits. After each await, a check for a destroyed
 * component ends the work early. The combined mesh, atlas material and part objects are owned and
 * destroyed by this component.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using System.Threading.Tasks;

namespace Delta.Avatar.Default
{
    /// <summary>
    /// Owns the part GameObjects it is handed, their renderer material instances, the combined mesh
    /// object and the atlas material, and destroys them on slot replacement, at the start of
    /// Combine, or in OnDestroy.
    /// </summary>
    public sealed class SkinnedMeshCombiner : MonoBehaviour
    {
        /// <summary>
        /// The bit values nest: OneMesh (0b011) contains the BoneOnly bit and TextureAtlas (0b111)
        /// contains both. HasFlag(OneMesh) is therefore true for OneMesh and TextureAtlas, and each
        /// higher level also runs every lower stage.
        /// </summary>
        [Flags]
        public enum CombineType : uint
        {
            None = 0,
            BoneOnly = 0b_0001,
            OneMesh = 0b_0011,
            TextureAtlas = 0b_0111,
            All = TextureAtlas
        }

        /// <summary>
        /// Max is not a part; it is the slot count that sizes parts_ and bounds every loop over the
        /// slots.
        /// </summary>
        public enum PartsType
        {
            Hair,
            Face,
            Tops,
            Bottoms,
            Shoes,
            Max
        }

        /// <summary>
        /// Set at the start of Combine, before any stage runs, so it reflects the requested type
        /// even if Combine returns early.
        /// </summary>
        public CombineType CurrentCombineType { get; private set; }
        /// <summary>
        /// Root of the skeleton that every part is rebound to; Combine needs it set first through
        /// SetStandardBody.
        /// </summary>
        private Transform standardBodyTransform;
        /// <summary>
        /// One slot per PartsType, indexed by the enum value; empty slots stay null and every loop
        /// over parts_ skips them.
        /// </summary>
        private GameObject[] parts_ = new GameObject[(int)PartsType.Max];
        /// <summary>
        /// Created only by Combine when the OneMesh bit is set; it holds the merged
        /// SkinnedMeshRenderer under the standard body.
        /// </summary>
        private GameObject combinedMesh_;
        /// <summary>
        /// face_ and faceMaterial_ are assigned only by DeepCopy here, but DestroyResources clears
        /// them, so every Combine call drops them.
        /// </summary>
        private GameObject face_;
        private Material faceMaterial_;
        private Material atlasMaterial_;
        public GameObject CombinedMesh { get { return combinedMesh_; } }
        /// <summary>
        /// Filled by ConvertToAtlas with each material's main texture keyed by texture name, so two
        /// textures with the same name keep only the last one.
        /// </summary>
        private Dictionary<string, Texture2D> sourceTexturesForAtlas_ = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Releases the combined results first and then each part slot, covering everything this
        /// component owns.
        /// </summary>
        void OnDestroy()
        {
            DestroyResources();
            for (PartsType partsType = PartsType.Hair; partsType < PartsType.Max; partsType++)
            {
                this.DestroyParts(partsType);
            }
        }

        /// <summary>
        /// Renderer.materials hands back per-renderer material instances; each one is destroyed
        /// before the part object itself, and the slot is nulled so later loops skip it.
        /// </summary>
        void DestroyParts(PartsType type)
        {
            GameObject parts_obj = parts_[(int)type];
            if (parts_obj != null)
            {
                foreach (Renderer renderer in parts_obj.GetComponentsInChildren<Renderer>())
                {
                    foreach (Material material in renderer.materials)
                    {
                        Destroy(material);
                    }
                }

                Destroy(parts_obj);
                parts_[(int)type] = null;
            }
        }

        /// <summary>
        /// Uses Unity's object truthiness, so fields whose objects were already destroyed are
        /// skipped. The combined mesh asset is destroyed explicitly because destroying the
        /// GameObject does not free a Mesh created with new Mesh().
        /// </summary>
        void DestroyResources()
        {
            if (combinedMesh_)
            {
                foreach (var smr in combinedMesh_.GetComponents<SkinnedMeshRenderer>())
                {
                    Destroy(smr.sharedMesh);
                    Destroy(smr);
                }
                Destroy(combinedMesh_);
                combinedMesh_ = null;
            }
            if (face_)
            {
                Destroy(face_);
                face_ = null;
            }
            if (faceMaterial_)
            {
                Destroy(faceMaterial_);
                faceMaterial_ = null;
            }
            if (atlasMaterial_)
            {
                Destroy(atlasMaterial_);
                atlasMaterial_ = null;
            }
        }

        /// <summary>
        /// Precondition: the source combiner has a face set, and this object's hierarchy holds a
        /// descendant with the same name. Reading .material gives this renderer its own material
        /// instance, which DestroyResources later destroys.
        /// </summary>
        public void DeepCopy(SkinnedMeshCombiner srcSkinnedMeshCombiner)
        {
            face_ = transform.FindRecursive(srcSkinnedMeshCombiner.face_.gameObject.name).gameObject;
            faceMaterial_ = face_.GetComponent<SkinnedMeshRenderer>().material;
        }

        public void SetStandardBody(GameObject standardBody)
        {
            standardBodyTransform = standardBody.transform;
        }

        public GameObject GetStandardBody()
        {
            return standardBodyTransform?.gameObject;
        }

        /// <summary>
        /// Destroys whatever occupied the slot, including its materials, before storing the new
        /// part. Passing null just empties the slot.
        /// </summary>
        public void SetPart(PartsType type, GameObject part)
        {
            DestroyParts(type);
            parts_[(int)type] = part;
        }

        public GameObject GetPart(PartsType type)
        {
            return parts_[(int)type];
        }

        public Material GetFaceMaterial()
        {
            return faceMaterial_;
        }

        public GameObject GetFace()
        {
            return face_;
        }

        public Material GetAtlasMaterial()
        {
            return atlasMaterial_;
        }

        /// <summary>
        /// Returns the live dictionary, so it reflects the last ConvertToAtlas run until
        /// ClearSourceTexturesForAtlas or the next atlas pass clears it.
        /// </summary>
        public Dictionary<string, Texture2D> GetSourceTexturesForAtlas()
        {
            return sourceTexturesForAtlas_;
        }

        public void ClearSourceTexturesForAtlas()
        {
            sourceTexturesForAtlas_.Clear();
        }

        public SkinnedMeshRenderer GetCombinedSkinnedMeshRenderer()
        {
            return combinedMesh_ != null ? combinedMesh_.GetComponent<SkinnedMeshRenderer>() : null;
        }

        /// <summary>
        /// Builds the bone lookup tables that Combine uses. First it grafts part-only bones onto
        /// the body skeleton, then it indexes the whole body hierarchy so bone names, indices and
        /// bind poses line up.
        /// </summary>
        private void CombineBone(out Dictionary<string, Transform> all_bones, out Dictionary<string, int> skeletal_bones, out Matrix4x4[] bind_poses)
        {
            all_bones = new Dictionary<string, Transform>();
            skeletal_bones = new Dictionary<string, int>();

            foreach (Transform transform in standardBodyTransform.GetComponentsInChildren<Transform>())
            {
                // The first pass only collects body transform names, so the grafting loop below
                // can tell body bones from part-only ones.
                all_bones[transform.name] = transform;
            }

            foreach (GameObject part in parts_)
            {
                if (part != null)
                {
                    foreach (Transform transform in part.GetComponentsInChildren<Transform>())
                    {
                        // Requires every transform in a part to have a parent, including the part
                        // root. A transform whose parent shares a body bone's name, but whose own
                        // name is not a body bone, is moved under that body bone, and its subtree
                        // moves with it.
                        string parent_name = transform.parent.name;
                        if (all_bones.ContainsKey(parent_name) && !all_bones.ContainsKey(transform.name))
                        {
                            transform.parent = all_bones[parent_name];
                        }
                    }
                }
            }
            // The hierarchy changed, so the table is rebuilt from the body root; grafted part
            // bones now appear in it too.
            all_bones.Clear();
            Transform[] skeletal_transforms = standardBodyTransform.GetComponentsInChildren<Transform>();
            bind_poses = new Matrix4x4[skeletal_transforms.Length];
            int count = 0;
            foreach (Transform transform in skeletal_transforms)
            {
                string transform_name = transform.name;
                all_bones[transform_name] = transform;
                // The index is the position in GetComponentsInChildren order. For example, body
                // transforms Root, Hips, Spine get indices 0, 1, 2, and bind_poses[i] belongs to
                // the transform with index i.
                skeletal_bones[transform_name] = count;
                // Bind poses are the current world-to-local matrices, so the combined mesh takes
                // the skeleton's pose at this moment as its rest pose.
                bind_poses[count] = transform.worldToLocalMatrix;
                count++;
            }
        }

        /// <summary>
        /// Collects renderers in slot order Hair through Shoes. That order decides vertex order in
        /// the merged mesh and which material instance wins a name collision in Combine.
        /// </summary>
        private List<SkinnedMeshRenderer> GetSkinnedMeshRenderers()
        {
            List<SkinnedMeshRenderer> skinned_mesh_renderers = new List<SkinnedMeshRenderer>();
            foreach (GameObject part in parts_)
            {
                if (part != null)
                {
                    foreach (SkinnedMeshRenderer skinned_mesh_renderer in part.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        skinned_mesh_renderers.Add(skinned_mesh_renderer);
                    }
                }
            }
            return skinned_mesh_renderers;
        }

        /// <summary>
        /// Rewrites every bone index in each renderer's bone weights. A renderer-local index
        /// becomes a bone name, and that name becomes an index in the standard skeleton. A name
        /// missing from skeletal_bones throws KeyNotFoundException inside the task, and awaiting
        /// WhenAll rethrows it.
        /// </summary>
        private async Task<Dictionary<Mesh, BoneWeight[]>> ReattachBoneWeightIndexAsync(List<SkinnedMeshRenderer> skinnedMeshRenderers, Dictionary<string, int> skeletal_bones)
        {
            Dictionary<Mesh, BoneWeight[]> bone_weights = new Dictionary<Mesh, BoneWeight[]>();
            Transform[] renderer_bones = null;
            string[][] renderer_bone_names = new string[skinnedMeshRenderers.Count][];
            BoneWeight[][] renderer_bone_weights = new BoneWeight[skinnedMeshRenderers.Count][];
            List<Task> tasks = new List<Task>();
            for(int i = 0; i < skinnedMeshRenderers.Count; i++)
            {
                SkinnedMeshRenderer skinned_mesh_renderer = skinnedMeshRenderers[i];
                renderer_bones = skinned_mesh_renderer.bones;
                // Bone names are read on the calling thread, so the worker tasks read only plain
                // strings and arrays and never touch a Transform.
                renderer_bone_names[i] = new string[renderer_bones.Length];
                for (int j = 0; j < renderer_bones.Length; j++)
                {
                    renderer_bone_names[i][j] = renderer_bones[j].name;
                }
                renderer_bone_weights[i] = skinned_mesh_renderer.sharedMesh.boneWeights;
                int index = i;
                // The weights are split into eight ranges. For example, 1003 weights give 125 per
                // range: seven tasks cover 0..874 and the last covers 875..1002. With fewer than
                // eight weights the first seven ranges are empty and the last task does all the
                // work.
                int divided_loop_length = renderer_bone_weights[index].Length / 8;

                for (int j = 0; j < 7; j++)
                {
                    // Copies the loop counter so each closure keeps its own range instead of the
                    // counter's final value.
                    int temp = j;
                    tasks.Add(Task.Run(() =>
                    {
                        string[] temp_renderer_bone_names = renderer_bone_names[index];
                        BoneWeight[] current_bone_weights = renderer_bone_weights[index];
                        for (int k = divided_loop_length * temp; k < divided_loop_length * (temp + 1); k++)
                        {
                            ref BoneWeight weight = ref current_bone_weights[k];
                            // Each task writes only its own slice of the array and only reads
                            // skeletal_bones, so the tasks never write to shared data.
                            weight.boneIndex0 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex0]];
                            weight.boneIndex1 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex1]];
                            weight.boneIndex2 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex2]];
                            weight.boneIndex3 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex3]];
                        }
                    }));
                }
                tasks.Add(Task.Run(() =>
                {
                    string[] temp_renderer_bone_names = renderer_bone_names[index];
                    BoneWeight[] current_bone_weights = renderer_bone_weights[index];
                    
                    for (int j = divided_loop_length * 7; j < current_bone_weights.Length; j++)
                    {
                        ref BoneWeight weight = ref current_bone_weights[j];
                        weight.boneIndex0 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex0]];
                        weight.boneIndex1 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex1]];
                        weight.boneIndex2 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex2]];
                        weight.boneIndex3 = skeletal_bones[temp_renderer_bone_names[weight.boneIndex3]];
                    }
                }));
            }

            await Task.WhenAll(tasks);
            foreach(Task task in tasks) { task.Dispose(); }

            // Unity's overloaded null check: if the component was destroyed during the await, it
            // returns null, and Combine stops.
            if (this == null) { return null; }

            for (int i = 0; i < skinnedMeshRenderers.Count; i++)
            {
                SkinnedMeshRenderer skinned_mesh_renderer = skinnedMeshRenderers[i];
                // Keyed by shared mesh, so renderers sharing one mesh end up with the weights of
                // the last such renderer.
                bone_weights[skinned_mesh_renderer.sharedMesh] = renderer_bone_weights[i];
            }
            
            return bone_weights;
        }

        /**
         * @brief: ボーンを組み替え、メッシュを合体する処理を行う
         * @param: is_enable_render  分離されたボディを有効にするかどうか
         * @param: combineType スキニングメッシュの処理のタイプ
         */
        public async void Combine(bool is_enable_render, CombineType combineType, Action callback)
        {
            CurrentCombineType = combineType;
            Dictionary<string, Transform> bones = null;
            Matrix4x4[] bind_poses = null;
            Dictionary<Mesh, BoneWeight[]> bone_weights = null;
            Dictionary<string, int> skeletal_bones = null;

            // Frees the previous combined mesh and atlas material before building new ones, so
            // repeated calls don't leak them.
            DestroyResources();

            List<SkinnedMeshRenderer> skinnedMeshRenderers = GetSkinnedMeshRenderers();
            foreach(SkinnedMeshRenderer skinned_mesh_renderer in skinnedMeshRenderers)
            {
                // The parts' own renderers follow is_enable_render too, in every combine mode.
                skinned_mesh_renderer.enabled = is_enable_render;
            }

            // ボーンだけ結合する
            if (combineType.HasFlag(CombineType.BoneOnly))
            {
                // CombineBone runs whenever the BoneOnly bit is set, and OneMesh and TextureAtlas
                // both include that bit. So bones, skeletal_bones and bind_poses are always filled
                // before the later stages read them.
                CombineBone(out bones, out skeletal_bones, out bind_poses);

                foreach (var skinned_mesh_renderer in skinnedMeshRenderers)
                {
                    // ルートボーンを標準ボディのものに差し替える
                    if (skinned_mesh_renderer.rootBone != null)
                    {
                        // Root and bone lookups go by name; a part bone whose name is not on the
                        // body throws KeyNotFoundException here.
                        skinned_mesh_renderer.rootBone = bones[skinned_mesh_renderer.rootBone.name];
                    }

                    // ボーンを標準ボディのものに差し替える
                    Transform[] current_bones = skinned_mesh_renderer.bones;
                    Transform[] new_bones = new Transform[current_bones.Length];
                    for (int i = 0; i < current_bones.Length; i++)
                    {
                        new_bones[i] = bones[current_bones[i].name];
                    }
                    skinned_mesh_renderer.bones = new_bones;

                    // 1メッシュに結合しない場合、bindPosesを挿げ替える
                    if (!combineType.HasFlag(CombineType.OneMesh))
                    {
                        // In BoneOnly mode each part keeps its own mesh, so its shared mesh's bind
                        // poses are replaced with the new bones' current world-to-local matrices.
                        // The merged path uses the full skeleton's bind_poses instead.
                        var new_bind_poses = new Matrix4x4[new_bones.Length];

                        int count = 0;
                        foreach (Transform transform in new_bones)
                        {
                            new_bind_poses[count] = transform.worldToLocalMatrix;
                            count++;
                        }
                        
                        skinned_mesh_renderer.sharedMesh.bindposes = new_bind_poses;
                    }
                }
            }

            // ボーンごと結合する行程
            if(combineType.HasFlag(CombineType.OneMesh))
            {
                // bind_poseの差し替えが反映されないため再取得
                bone_weights = await ReattachBoneWeightIndexAsync(skinnedMeshRenderers, skeletal_bones);

                // A null result means the component was destroyed while awaiting, so the rest of
                // Combine and the callback are skipped.
                if(bone_weights == null) { return; }

                // メッシュとマテリアルを集積する
                Dictionary<Material, List<CombineInstance>> combine_meshs = new Dictionary<Material, List<CombineInstance>>();
                foreach (var skinned_mesh_render in skinnedMeshRenderers)
                {
                    for (int sub_mesh_index = 0; sub_mesh_index < skinned_mesh_render.sharedMesh.subMeshCount; sub_mesh_index++)
                    {
                        // Assumes each renderer has at least as many shared materials as its mesh
                        // has submeshes.
                        Material current_material = skinned_mesh_render.sharedMaterials[sub_mesh_index];
                        // An empty material slot is logged and skipped, so that submesh's
                        // triangles do not reach the combined mesh.
                        if (current_material == null)
                        {
                            Debug.LogError(skinned_mesh_render.gameObject.name + "に設定されていないマテリアルがあります。");
                            continue;
                        }

                        // 既存マテリアルと同じ名前を持つマテリアルを検索
                        List<Material> registered_materials = combine_meshs.Keys.ToList();
                        // Material instances that share a name fall into one group, held by the
                        // first instance seen. For example, a Hair material and a Tops material
                        // both named "Skin" become one submesh drawn with the Hair instance.
                        if(!registered_materials.Any(mat => mat.name == current_material.name))
                        {
                            combine_meshs[current_material] = new List<CombineInstance>();
                            registered_materials.Add(current_material);
                        }

                        combine_meshs[registered_materials.First(mat => mat.name == current_material.name)].Add(new CombineInstance()
                        {
                            transform = skinned_mesh_render.transform.localToWorldMatrix,
                            subMeshIndex = sub_mesh_index,
                            mesh = skinned_mesh_render.sharedMesh
                        });
                    }
                }

                // 結合メッシュ用GameObjectを新規作成
                combinedMesh_ = new GameObject("Combined Mesh");
                // Parented to the standard body at zero local position, so the merged vertices
                // share the skeleton's space.
                combinedMesh_.transform.parent = standardBodyTransform;
                combinedMesh_.transform.localPosition = Vector3.zero;

                Mesh combined_mesh = new Mesh();
                List<Vector3> vertices = new List<Vector3>();
                List<Vector3> normals = new List<Vector3>();
                List<int[]> triangles = new List<int[]>();
                List<BoneWeight> combined_bone_weights = new List<BoneWeight>();
                // One entry per material group; materials[k] and triangles[k] describe the same
                // submesh.
                Material[] materials = new Material[combine_meshs.Count];
                Dictionary<Mesh, int> offset_index = new Dictionary<Mesh, int>();
                List<Vector2> uvs = new List<Vector2>();

                var index_offset = 0;
                var material_index = 0;
                foreach (var combine_mesh in combine_meshs)
                {
                    materials[material_index++] = combine_mesh.Key;

                    var sub_mesh_trianges = new List<int>();
                    foreach (var mesh in combine_mesh.Value)
                    {
                        // Vertices of each distinct mesh are appended once, even when several of
                        // its submeshes go into different material groups; offset_index remembers
                        // where they start.
                        if (!offset_index.ContainsKey(mesh.mesh))
                        {
                            vertices.AddRange(mesh.mesh.vertices);
                            normals.AddRange(mesh.mesh.normals);
                            uvs.AddRange(mesh.mesh.uv);
                            combined_bone_weights.AddRange(bone_weights[mesh.mesh]);
                            offset_index[mesh.mesh] = index_offset;
                            // Example: mesh A with 100 vertices gets offset 0 and mesh B gets
                            // offset 100, so B's triangle index 7 becomes 107 below.
                            index_offset += mesh.mesh.vertexCount;
                        }
                        var offset = offset_index[mesh.mesh];
                        // GetTriangles returns a fresh array, so shifting it in place leaves the
                        // source mesh unchanged.
                        var triangle = mesh.mesh.GetTriangles(mesh.subMeshIndex);
                        for (var i = 0; i < triangle.Length; i++)
                        {
                            triangle[i] += offset;
                        }

                        sub_mesh_trianges.AddRange(triangle);
                    }

                    triangles.Add(sub_mesh_trianges.ToArray());
                }

                // subMeshCount and the 32-bit index format must be set before vertices and
                // triangles are assigned. A 16-bit index buffer cannot address more than 65535
                // vertices.
                combined_mesh.subMeshCount = materials.Length;
                if (vertices.Count > 65535)
                {
                    combined_mesh.indexFormat = IndexFormat.UInt32;
                }
                // Only positions, normals, UVs and bone weights go into the merged mesh; each
                // source mesh needs normals and UVs with one entry per vertex to keep the arrays
                // aligned.
                combined_mesh.vertices = vertices.ToArray();
                combined_mesh.normals = normals.ToArray();
                combined_mesh.boneWeights = combined_bone_weights.ToArray();
                combined_mesh.uv = uvs.ToArray();
                for (int i = 0; i < triangles.Count; i++)
                {
                    combined_mesh.SetTriangles(triangles[i], i);
                }

                // 合体したメッシュを登録する
                SkinnedMeshRenderer combined_skinned_mesh_render = combinedMesh_.AddComponent<SkinnedMeshRenderer>();
                combined_skinned_mesh_render.sharedMesh = combined_mesh;
                // The bone order must match the skeletal_bones indices written into the weights
                // and the order of bind_poses.
                combined_skinned_mesh_render.bones = bones.Values.ToArray();
                combined_skinned_mesh_render.sharedMesh.bindposes = bind_poses;
                combined_skinned_mesh_render.sharedMaterials = materials;
                combined_skinned_mesh_render.enabled = is_enable_render;
                // Bounds are recalculated from the new vertices, because an empty new Mesh()
                // starts with zero bounds.
                combined_skinned_mesh_render.sharedMesh.RecalculateBounds();
                combined_skinned_mesh_render.shadowCastingMode = ShadowCastingMode.Off;
            }

            // 1メッシュに結合したメッシュからテクスチャアトラスを作る
            if (combineType.HasFlag(CombineType.TextureAtlas))
            {
                // combinedMesh_ exists here because TextureAtlas includes the OneMesh bit.
                await ConvertToAtlas(combinedMesh_.GetComponent<SkinnedMeshRenderer>());
                if(this == null) { return; }
            }

            // 一体化したメッシュを使うのでパーツは不要になる
            if(combineType.HasFlag(CombineType.OneMesh))
            {
                // The merged renderer replaces the parts, so the parts and their material
                // instances are destroyed. In BoneOnly mode they stay, since they still render.
                for (PartsType partsType = PartsType.Hair; partsType < PartsType.Max; partsType++)
                {
                    DestroyParts(partsType);
                }
            }

            // Runs only when every selected stage has finished; the early returns after a
            // destroyed component skip it.
            callback?.Invoke();
        }

        /**
         * @brief: UV座標を変換する
         * @param: oldUV アトラス化前のUV
         * @param: rect アトラステクスチャ内に割り振られたテクスチャ領域
         * @return UV座標を変換したもの
         */
        private Vector2 ConvertUV(Vector2 oldUV, Rect rect)
        {
            // Maps a source UV into the texture's region of the atlas. Mathf.Lerp clamps t to
            // 0..1, so tiled UVs outside that range stick to the region's edge. Example: rect x
            // 0.5..1 and y 0..0.25 with uv (0.5, 0.5) gives (0.75, 0.125).
            return new Vector2(Mathf.Lerp(rect.xMin, rect.xMax, oldUV.x), Mathf.Lerp(rect.yMin, rect.yMax, oldUV.y));
        }

        /**
         * @brief: どのマテリアルに属しているか
         * @param: trianglesHashSetList マテリアルごとの頂点番号のハッシュセット
         * @param: vertex_index 頂点番号
         * @return 属しているマテリアルの添え字（見つからない場合は-1）
         */
        private int GetSubMeshIndex(HashSet<int>[] trianglesHashSetList, int vertex_index)
        {
            // A vertex used by several submeshes maps to the lowest submesh index that contains
            // it.
            for (int sub_mesh_index = 0; sub_mesh_index < trianglesHashSetList.Length; sub_mesh_index++)
            {
                if (trianglesHashSetList[sub_mesh_index].Contains(vertex_index))
                {
                    return sub_mesh_index;
                }
            }
            return -1;
        }

        /**
         * @brief: 服のマテリアルを検索
         * @return 服用マテリアル
         */
        private Material GetTopsMaterial()
        {
            // Returns null when the Tops slot is empty or no material matches; the result only
            // seeds the atlas material's properties.
            var gameObject = parts_[(int)PartsType.Tops];
            if (gameObject != null)
            {
                var skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    var materials = skinnedMeshRenderer.sharedMaterials;
                    foreach (var material in materials)
                    {
                        if (material.name.Contains("PartsTops") && material.shader.name == "Unlit/Texture")
                        {
                            return material;
                        }
                    }
                }

                // Second pass, run only when no "PartsTops" material with that shader is found.
                foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    var materials = skinnedMeshRenderer.sharedMaterials;
                    foreach (var material in materials)
                    {
                        if (material.name.Contains("SkinBody") && material.shader.name == "Unlit/Texture")
                        {
                            return material;
                        }
                    }
                }
            }

            return null;
        }
        
        /**
         * @brief: 服のマテリアルから設定を引き継ぐ
         * @param: src コピー元
         * @param: dst コピー先
         */
        private void CopyMaterialProperties(Material src, Material dst)
        {
            // A null source, for example when GetTopsMaterial finds nothing, leaves dst with its
            // shader defaults.
            if (src != null && dst != null)
            {
                dst.CopyPropertiesFromMaterial(src);
            }
        }

        private void CopyMaterialShadeColorProperties(Material src, Material dst)
        {
            if (src != null && dst != null)
            {
                // Copies only these shade colors. When dst has _Color, it gets the source's
                // _BaseColor rather than the source's own _Color.
                dst.SetColor("_BaseColor", src.GetColor("_BaseColor"));
                dst.SetColor("_1st_ShadeColor", src.GetColor("_1st_ShadeColor"));
                dst.SetColor("_2nd_ShadeColor", src.GetColor("_2nd_ShadeColor"));
                if (dst.HasProperty("_Color")) 
                {
                    dst.SetColor("_Color", src.GetColor("_BaseColor"));
                }
            }
        }
        
        /**
         * @brief: テクスチャアトラスにする
         * @param: skinned_mesh_renderer スキンメッシュレンダラー
         */
        private async Task ConvertToAtlas(SkinnedMeshRenderer skinned_mesh_renderer, bool[] has_uv = null)
        {
            // Empties the texture map so textures from an earlier Combine do not enter this atlas.
            ClearSourceTexturesForAtlas();

            // アトラス用テクスチャを収集
            Material[] source_materials = skinned_mesh_renderer.sharedMaterials;
            foreach (var material in source_materials)
            {
                // Materials whose main texture is not a Texture2D add nothing; their
                // packed_texture_rects entry stays as the default zero Rect, and their UVs
                // collapse to (0, 0).
                var tex = material.mainTexture as Texture2D;
                if (tex != null)
                {
                    sourceTexturesForAtlas_[tex.name] = tex;
                }
            }

            // テクスチャをアトラス化
            AtlasTexture atlas_texture = GetComponentInParent<DefaultAvatar>().GetAtlasTexture();

            // Keys and Values of a Dictionary enumerate in the same order, so atlas_rects[k]
            // belongs to texture_names[k].
            Rect[] atlas_rects = atlas_texture.PackTextures(sourceTexturesForAtlas_.Values.ToArray());
            List<string> texture_names = sourceTexturesForAtlas_.Keys.ToList();
            Rect[] packed_texture_rects = new Rect[source_materials.Length];
            for (int m = 0; m < source_materials.Length; m++)
            {
                var tex = source_materials[m].mainTexture as Texture2D;
                if (tex != null)
                {
                    packed_texture_rects[m] = atlas_rects[texture_names.IndexOf(tex.name)];
                }
            }

            // Destroys any previous atlas material; on a null field the Destroy call has nothing
            // to release.
            Destroy(atlasMaterial_);
            atlasMaterial_ = new Material(ShaderCache.GetShader("Unlit/Texture"));
            // Properties are copied before the atlas texture is assigned; the other order would
            // let the copied main texture overwrite the atlas.
            CopyMaterialProperties(GetTopsMaterial(), atlasMaterial_);
            atlasMaterial_.mainTexture = atlas_texture.GetAtlasTexture();
            // All submeshes now draw with this one material, and the end of this method merges
            // their triangles into one submesh.
            skinned_mesh_renderer.sharedMaterials = new Material[] { atlasMaterial_ };

            // UV，トライアングル取得
            Mesh new_mesh = skinned_mesh_renderer.sharedMesh;
            // Read before subMeshCount is lowered, because lowering the count discards the
            // triangles of the removed submeshes.
            int[] new_triangles = new_mesh.triangles;

            var sub_mesh_count = new_mesh.subMeshCount;
            var trianglesHashSetList = new HashSet<int>[sub_mesh_count];
            var triangles = new int[sub_mesh_count][];

            for (int sub_mesh_index = 0; sub_mesh_index < sub_mesh_count; sub_mesh_index++) 
            {
                triangles[sub_mesh_index] = new_mesh.GetTriangles(sub_mesh_index);
            }

            // One hash set per submesh, built on the thread pool from triangle arrays already read
            // on the calling thread.
            var sub_mesh_triangles_tasks = new Task[sub_mesh_count];

            for (int index = 0; index < sub_mesh_count; index++)
            {
                int sub_mesh_index = index;
                sub_mesh_triangles_tasks[sub_mesh_index] = Task.Run(() => 
                { 
                    trianglesHashSetList[sub_mesh_index] = new HashSet<int>(triangles[sub_mesh_index]); 
                });
            }

            await Task.WhenAll(sub_mesh_triangles_tasks);
            foreach (var task in sub_mesh_triangles_tasks) { task.Dispose(); }
            if (this == null) { return; }

            var vertex_count = new_mesh.vertexCount;
            var uv = new_mesh.uv;
            Vector2[] new_uvs = new Vector2[uv.Length];

            var tasks = new Task[8];

            // Same eight-way split as the bone-weight remap: seven equal ranges of vertex_count /
            // 8, and the last task takes the remainder.
            var divided_loop_length = vertex_count / 8;

            var i = 0;
            for(; i < tasks.Length - 1; i++)
            {
                int temp = i;
                tasks[i] = Task.Run(() =>
                {
                    // Each task caches the current submesh's set and rect. Only when a vertex
                    // falls outside the cached set does it search every submesh, so runs of
                    // vertices from one submesh skip the search.
                    Rect packed_texture_rect = packed_texture_rects[0];
                    ref var trianglesHashSet = ref trianglesHashSetList[0];
                    for (int j = divided_loop_length * temp; j < divided_loop_length * (temp + 1); j++)
                    {
                        if(!trianglesHashSet.Contains(j))
                        {
                            int sub_mesh_index = GetSubMeshIndex(trianglesHashSetList, j);
                            // When no submesh references the vertex (-1), the cached rect from the
                            // previous vertex is kept; the first such vertices use submesh 0's
                            // rect.
                            if (0 <= sub_mesh_index && sub_mesh_index < packed_texture_rects.Length && sub_mesh_index < trianglesHashSetList.Length)
                            {
                                // Re-points the ref local at another array slot; the array of sets
                                // itself is never written here.
                                trianglesHashSet = ref trianglesHashSetList[sub_mesh_index];
                                packed_texture_rect = packed_texture_rects[sub_mesh_index];
                            }
                        }

                        // Each task writes a disjoint range of new_uvs, and uv is assumed to hold
                        // one entry per vertex.
                        new_uvs[j] = ConvertUV(uv[j], packed_texture_rect);
                    }
                });
            }

            tasks[i] = Task.Run(() =>
            {
                Rect packed_texture_rect = packed_texture_rects[0];
                ref var trianglesHashSet = ref trianglesHashSetList[0];
                // The last range runs to vertex_count, covering the remainder left by integer
                // division.
                for (int j = divided_loop_length * 7; j < vertex_count; j++)
                {
                    if (!trianglesHashSet.Contains(j))
                    {
                        int sub_mesh_index = GetSubMeshIndex(trianglesHashSetList, j);
                        if (0 <= sub_mesh_index && sub_mesh_index < packed_texture_rects.Length && sub_mesh_index < trianglesHashSetList.Length)
                        {
                            trianglesHashSet = ref trianglesHashSetList[sub_mesh_index];
                            packed_texture_rect = packed_texture_rects[sub_mesh_index];
                        }
                    }

                    new_uvs[j] = ConvertUV(uv[j], packed_texture_rect);
                }
            });

            await Task.WhenAll(tasks);

            foreach (var task in tasks) { task.Dispose(); }
            if (this == null) { return; }

            // Lowering subMeshCount to 1 before assigning triangles puts every triangle in submesh
            // 0, which matches the single atlas material.
            new_mesh.subMeshCount = 1;
            new_mesh.uv = new_uvs.ToArray();
            new_mesh.triangles = new_triangles;
        }

        /// <summary>
        /// Counts only the merged mesh's runtime memory; it returns 0 when there is no combined
        /// mesh or no renderer on it.
        /// </summary>
        public long GetRendererMeshSize()
        {
            long size = 0;
            SkinnedMeshRenderer skinned_mesh_renderer;
            if (combinedMesh_ != null && combinedMesh_.TryGetComponent<SkinnedMeshRenderer>(out skinned_mesh_renderer))
            {
                size += Profiler.GetRuntimeMemorySizeLong(skinned_mesh_renderer.sharedMesh);
            }

            return size;
        }
    }
}
