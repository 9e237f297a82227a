/*
 * Finds or builds an avatar's attachment points: hands, camera and back. An assigned hand field
 * takes precedence; otherwise the hand getters read the matching bone from an Animator on the
 * avatar. The static helpers look for a humanoid Animator on an object or its children.
 * MakeAdjustNode creates or re-poses an adjuster node under the hand bone and stores it in the
 * hand field, adding this component if needed, so later hand lookups return the adjuster.
 * ComponentCustomDataSet fills an empty camera field from the head bone.
 */
using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Avatar
{
    public class IW_AvatarCustom : MonoBehaviour
    {

        [SerializeField]
        private Transform lHandTransform;
        [SerializeField]
        private Transform rHandTransform;
        [SerializeField]
        private Transform cameraTransform;

        [SerializeField]
        private bool isBillboard;

        /// <summary>
        /// Returns true if this object's own Animator is humanoid, or if any Animator on it or
        /// below it is. It returns false only when there is no Animator at all; if Animators exist
        /// but none is humanoid, the last line still returns true.
        /// </summary>
        public bool IsHumanoid()
        {
            var animator = gameObject.GetComponent<Animator>();
            if (animator != null && animator.isHuman == true) return true;

            Animator[] animators = gameObject.GetComponentsInChildren<Animator>();
            if (animators == null || animators.Length == 0)
            {
                return false;
            }

            foreach (Animator anim in animators)
            {
                if (anim.isHuman)
                {
                    return true;
                }
            }

            return true; // ここは弾かない
        }

        public Transform LHandTransform
        {
            get
            {
                // A field set in the inspector or by MakeAdjustNode takes precedence over the bone
                // lookup.
                if (lHandTransform != null)
                {
                    return lHandTransform;
                }

                // なければ自機
                if (IsHumanoid() == true)
                {
                    var anim = gameObject.GetComponentInChildren<Animator>();
                    if (anim != null)
                    {
                        return anim.GetBoneTransform(HumanBodyBones.LeftHand);
                    }
                }
                return null;
            }
        }

        public Transform RHandTransform
        {
            get
            {
                if (rHandTransform != null)
                {
                    return rHandTransform;
                }

                // なければ自機
                if (IsHumanoid() == true)
                {
                    var anim = gameObject.GetComponentInChildren<Animator>();
                    if (anim != null)
                    {
                        return anim.GetBoneTransform(HumanBodyBones.RightHand);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the field as it is; it stays null until set in the inspector or by
        /// ComponentCustomDataSet.
        /// </summary>
        public Transform CameraTransform
        {
            get
            {
                return cameraTransform;
            }
        }

        /// <summary>
        /// Gives raw access to the left hand field, with no bone fallback. MakeAdjustNode reads it
        /// to find an existing adjuster and writes the new adjuster here.
        /// </summary>
        public Transform LHandAdjuster
        {
            get
            {
                return lHandTransform;
            }
            set
            {
                lHandTransform = value;
            }
        }

        public Transform RHandAdjuster
        {
            get
            {
                return rHandTransform;
            }
            set
            {
                rHandTransform = value;
            }
        }

        public bool IsBillboard
        {
            get
            {
                return isBillboard;
            }
            set
            {
                isBillboard = value;
            }
        }

        /// <summary>
        /// 背中にトランスフォームを作る
        /// </summary>
        /// <param name="avatar"></param>
        /// <returns></returns>
        public static Transform CreateBackTransform(GameObject avatar)
        {
            // Each call adds a new child named backTransform under the first Animator's UpperChest
            // bone, at -0.2 on that bone's local z axis. Returns null when there is no Animator or
            // no UpperChest bone.
            var anim = avatar.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                var transform = anim.GetBoneTransform(HumanBodyBones.UpperChest);
                if (transform != null)
                {
                    var back = new GameObject("backTransform");
                    back.transform.SetParent(transform, false);
                    back.transform.localPosition = new Vector3(0, 0, -0.2f);
                    return back.transform;// よかった、これ消えないんだ（ｃｒｙ
                }
            }
            return null;
        }

        public static Transform GetHumanBoneTransform(GameObject obj, HumanBodyBones get)
        {
            // Takes the bone from the object's own Animator when that one is humanoid. Otherwise
            // it uses the first humanoid Animator on the object or its children, and returns null
            // if there is none.
            if (obj == null)
            {
                return null;
            }
            // なければ自機
            var anim = obj.GetComponent<Animator>();
            if (anim != null && anim.isHuman == true)
            {
                return anim.GetBoneTransform(get);
            }

            var animators = obj.GetComponentsInChildren<Animator>();
            if (animators == null || animators.Length == 0)
            {
                return null;
            }

            foreach (var animator in animators)
            {
                if (animator.isHuman)
                {
                    return animator.GetBoneTransform(get);
                }
            }
            return null;
        }

        // カメラの追加
        // カメラを動体に設定するのもここで行う
        public void ComponentCustomDataSet()
        {
            // カメラ設定
            if (cameraTransform == null)
            {
                // Runs only while no camera transform is set, so repeated calls create at most one
                // object. Without a head bone, nothing is created and the field stays null.
                var headtrans = GetHumanBoneTransform(gameObject, HumanBodyBones.Head);
                if (headtrans != null)
                {
                    var avatar_camera_object = new GameObject("avatar_camera_object");
                    cameraTransform = avatar_camera_object.transform;
                    // The new object is parented to the avatar root, not to the head bone, so it
                    // moves with the root. Its world position is set after parenting.
                    cameraTransform.SetParent(transform);
                    // グローバル基準で設定する。
                    cameraTransform.position = headtrans.position;
                }
            }
        }

        /// <summary>
        /// Builds the adjuster for the side chosen by righty and does nothing for a null object. A
        /// new node is made when the avatar has no IW_AvatarCustom or no adjuster on that side. An
        /// existing adjuster is re-posed unless alreadyAdjusterNoAdjust is true, in which case it
        /// is left as it is.
        /// </summary>
        public static void MakeAdjustNode(GameObject targetObject , bool alreadyAdjusterNoAdjust = false, bool righty = false)
        {
            GameObject adjuser = null;

            if(targetObject == null)
            {
                return;
            }
            // アバター作成
            var hand = GetHumanBoneTransform(targetObject, righty ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand);
            var forearm = GetHumanBoneTransform(targetObject, righty ? HumanBodyBones.RightLowerArm : HumanBodyBones.LeftLowerArm);

            if (targetObject.TryGetComponent<IW_AvatarCustom>(out var custom) == false)
            {
                custom = targetObject.AddComponent<IW_AvatarCustom>();
                adjuser = new GameObject(righty ? "IW_RHandPickAdjust" : "IW_LHandPickAdjust");
            }
            else
            {
                Transform tr = righty ? custom.RHandAdjuster : custom.LHandAdjuster;
                if (tr != null)
                {
                    if (alreadyAdjusterNoAdjust == false)
                    {
                        adjuser = tr.gameObject;
                    }
                }
                else
                {
                    adjuser = new GameObject(righty ? "IW_RHandPickAdjust" : "IW_LHandPickAdjust");
                }
            }
            // This exit covers a kept existing adjuster, where adjuser is still null, and a target
            // whose hand or lower arm bone is missing.
            if (adjuser == null || hand == null || forearm == null)
            {
                return;
            }

            var mat = new Matrix4x4();
            var temp = targetObject.transform.forward;

            // The y axis runs from the hand toward the lower arm, up the forearm.
            var yaxis = forearm.position - hand.position;
            yaxis.Normalize();
            
            // 甲の方向を向くように調整
            var zaxis = righty? Vector3.Cross(yaxis, temp) : Vector3.Cross(temp, yaxis);
            // Swapping the cross operands flips z for the right hand. If the forearm lies along
            // the avatar's forward vector, the cross product is zero and Normalize leaves it zero.
            zaxis.Normalize();
            // x is built from z and y, so all three axes are perpendicular even when y and forward
            // were not.
            var xaxis = Vector3.Cross(zaxis, yaxis);
            xaxis.Normalize();


            // The axes are written as matrix rows in the order y, x, z with no translation, and
            // the adjuster's rotation is read back from this matrix.
            mat.SetRow(0, new Vector4(yaxis.x, yaxis.y, yaxis.z, 0));
            mat.SetRow(1, new Vector4(xaxis.x, xaxis.y, xaxis.z, 0));
            mat.SetRow(2, new Vector4(zaxis.x, zaxis.y, zaxis.z, 0));
            mat.SetRow(3, new Vector4(0, 0, 0, 1));

            adjuser.transform.position = hand.position;
            adjuser.transform.rotation = mat.rotation;

            // これだけはローカル換算
            adjuser.transform.SetParent(hand, true);

            // 逆に親で相殺ｗ
            var scale = Vector3.one;
            if (hand)
            {
                // Setting the local scale to the reciprocal of the hand's world scale brings the
                // adjuster's world scale near 1. For example, a hand lossyScale of (2, 2, 0.5)
                // gives (0.5, 0.5, 2). A zero component stays 1 so there is no division by zero.
                scale.x = hand.lossyScale.x != 0 ? 1f / hand.lossyScale.x : 1f;
                scale.y = hand.lossyScale.y != 0 ? 1f / hand.lossyScale.y : 1f;
                scale.z = hand.lossyScale.z != 0 ? 1f / hand.lossyScale.z : 1f;
            }
            adjuser.transform.localScale = scale;

            if (righty)
            {
                // Storing the adjuster here makes the matching hand getter return it instead of
                // the bone.
                custom.RHandAdjuster = adjuser.transform;
            }
            else
            {
                custom.LHandAdjuster = adjuser.transform;
            }
        }

    }
}
