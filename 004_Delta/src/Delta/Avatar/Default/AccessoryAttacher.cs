/*
 * Keeps one attach-point Transform per AccessoryType and parents accessory objects under those
 * points. SetUpBones must run first. It fills only the Eyewear, Pupil and Eyebrow slots by looking
 * up names under the given root. For every other type, Set does nothing and GetAccessoryGameObject
 * returns null. Set replaces whatever hangs under a slot. SetRendererEnabled switches every
 * Renderer under every filled slot.
 */
using System.Linq;
using UnityEngine;

namespace Delta.Avatar.Default
{
    /// <summary>
    /// Avatarにアクセサリーを設定するコンポーネント
    /// </summary>
    public sealed class AccessoryAttacher : MonoBehaviour
    {
        public enum AccessoryType
        {
            Eyewear = 0,
            Chest,
            Head,
            LeftHand,
            RightHand,
            Back,
            LeftEar,
            RightEar,
            Pupil,
            Eyebrow,
            /// <summary>
            /// Max is not an accessory: it sizes the slot array, giving ten slots for the ten types
            /// above it.
            /// </summary>
            Max
        }
        
        /// <summary>
        /// Bone情報をセットする
        /// </summary>
        public void SetUpBones(Transform root)
        {
            accessoryAttachTransforms_[(int)AccessoryType.Eyewear] = root.FindRecursive("eyewear_acs_position");
            accessoryAttachTransforms_[(int)AccessoryType.Pupil] = root.FindRecursive("eyes_acs_position");
            accessoryAttachTransforms_[(int)AccessoryType.Eyebrow] = root.FindRecursive("eyebrow_acs_position");
        }
        
        /// <summary>
        /// 指定した型のアクセサリを設定する
        /// </summary>
        /// <param name="type">アクセサリの型。</param>
        /// <param name="accessory">アクセサリ用のゲームオブジェクト。</param>
        public void Set(AccessoryType type, GameObject accessory)
        {
            // The enum value is used directly as the array index, so Max or a cast value outside
            // 0–9 throws.
            var attachTransform = accessoryAttachTransforms_[(int)type];
            if (attachTransform != null)
            {
                // すべて除去
                for (var i = 0; i < attachTransform.childCount; ++i)
                {
                    // Destroy takes effect only at the end of the frame, so childCount does not
                    // shrink during this loop and every existing child is removed.
                    Destroy(attachTransform.GetChild(i).gameObject);
                }

                // アタッチ
                if (accessory != null)
                {
                    // Assigning parent keeps the world pose, so the local values are reset
                    // afterwards to snap the accessory onto the attach point.
                    accessory.transform.parent = attachTransform;
                    accessory.transform.localPosition = Vector3.zero;
                    accessory.transform.localScale = Vector3.one;
                    accessory.transform.localRotation = Quaternion.identity;

                    // Only MeshRenderer shadows are turned off; other renderer kinds keep their
                    // own setting.
                    foreach (var mr in accessory.GetComponentsInChildren<MeshRenderer>())
                    {
                        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                }
            }
        }

        /// <summary>
        /// 指定した型に設定されているアクセサリを返す
        /// </summary>
        /// <param name="type">アクセサリの型。</param>
        /// <returns>設定されているアクセサリ。無ければnull.</returns>
        public GameObject GetAccessoryGameObject(AccessoryType type)
        {
            var attachTransform = accessoryAttachTransforms_[(int)type];
            if (attachTransform != null && attachTransform.childCount > 0)
            {
                // Returns the first child only; Set expects one accessory per slot.
                return attachTransform.GetChild(0)?.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Rendererの表示/非表示を行う
        /// </summary>
        /// <param name="isEnabled"></param>
        public void    SetRendererEnabled(bool    isEnabled)
        {
            foreach (var attachTransform in accessoryAttachTransforms_)
            {
                if (attachTransform != null)
                {
                    for (var i = 0; i < attachTransform.childCount; ++i)
                    {
                        // Collects every Renderer kind under each child, particle renderers
                        // included.
                        var childParticleRenderers = attachTransform.GetChild(i).GetComponentsInChildren<Renderer>();
                        foreach(var childRenderer in childParticleRenderers)
                        {
                            childRenderer.enabled = isEnabled;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every slot starts null; SetUpBones fills the slots it knows.
        /// </summary>
        private Transform[] accessoryAttachTransforms_ = Enumerable.Repeat((Transform)null, (int)AccessoryType.Max).ToArray();
    }
}
