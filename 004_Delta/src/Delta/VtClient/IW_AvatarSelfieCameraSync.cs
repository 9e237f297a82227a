/*
 * Makes the object it sits on follow a target avatar by driving an IW_AttachTransform added in
 * Awake. SetAvatarSelfieCamera stores the avatar, an attach bone, a look-at bone and an offset,
 * and applies them at once. Update reapplies them whenever the attach component reports itself not
 * enabled. Once the avatar is gone, Update clears the attach data and switches this component off.
 * Humanoid avatars use the chosen bones, and any other avatar uses its root.
 */
using UnityEngine;

namespace Delta.VtClient
{
    /// <summary>
    /// アバター追尾カメラを実現するためのコンポーネント
    /// </summary>
    public class IW_AvatarSelfieCameraSync : MonoBehaviour
    {
        /// <summary>
        /// セルフィーカメラ対象のアバターに追加するコンポーネント
        /// </summary>
        IwSdk.Component.IW_AttachTransform selfieAttach_;

        /// <summary>
        /// セルフィーカメラ対象のアバターGameObject
        /// </summary>
        GameObject avatarObject_;

        /// <summary>
        /// カメラの向きを決める基準となるボーン
        /// </summary>
        HumanBodyBones selfieAttachBone_;

        /// <summary>
        /// カメラが見る対象として使われるボーン
        /// </summary>
        HumanBodyBones selfieLookatBone_;

        /// <summary>
        /// ボーンからの距離
        /// </summary>
        float selfieOffset_;

        /// <summary>
        /// Setting a bone only stores it. It takes effect the next time SetupSelfieAttach runs,
        /// either from SetAvatarSelfieCamera or from Update.
        /// </summary>
        public HumanBodyBones AvatarSelfieAttachBone
        {
            set
            {
                selfieAttachBone_ = value;
            }
            get
            {
                return selfieAttachBone_;
            }
        }
        /// <summary>
        /// Same as AvatarSelfieAttachBone, for the look-at bone.
        /// </summary>
        public HumanBodyBones AvatarSelfieLockatBone
        {
            set
            {
                selfieLookatBone_ = value;
            }
            get
            {
                return selfieLookatBone_;
            }
        }
        /// <summary>
        /// Creates the IW_AttachTransform this component drives and defaults both bones to Head
        /// until SetAvatarSelfieCamera overrides them.
        /// </summary>
        private void Awake()
        {
            // enable は操作可能状態になった時に true にし、ロスト等で false にする
            selfieAttach_ = this.gameObject.AddComponent< IwSdk.Component.IW_AttachTransform >();

            selfieLookatBone_ = selfieAttachBone_ = HumanBodyBones.Head;
        }

        void Update()
        {
            // Unity's == also treats a destroyed avatar as null. Destroying the avatar therefore
            // clears the attach target and turns this component off, after which Update stops
            // running.
            if (avatarObject_ == null)
            {
                base.enabled = false;
                if (selfieAttach_ != null)
                {
                    selfieAttach_.SetAttachData(null, null, 0.0f, null);
                    selfieAttach_.transDirObj = null;
                }
                return;
            }
            // Setup is reapplied every frame until IW_AttachTransform reports that it is enabled.
            if (selfieAttach_ != null && !selfieAttach_.IsAttachEnable())
            {
                // アバターが変わったら対象ボーン再計算
                // 遅延処理もあるので このタイミング
                SetupSelfieAttach();
            }
        }

        void SetupSelfieAttach()
        {
            // リセットなど
            if (avatarObject_ != null)
            {
                // ヒューマノイドの場合
                Animator animator = avatarObject_.GetComponentInChildren<Animator>();
                Transform attachBonesTransform = null;
                Transform lookatBonesTransform = null;
                // GetBoneTransform returns null when the humanoid has no such bone, and the
                // fallbacks below then use the avatar root.
                if (animator != null && animator.isHuman)
                {
                    // 頭だけ検出
                    attachBonesTransform = animator.GetBoneTransform(selfieAttachBone_);
                    lookatBonesTransform = animator.GetBoneTransform(selfieLookatBone_);
                }
                else
                {
                    // その他の場合は家ルート
                    attachBonesTransform = avatarObject_.transform;
                    attachBonesTransform = avatarObject_.transform;
                }

                if (selfieAttach_ != null)
                {
                    // A null bone falls back to the avatar root, e.g. a non-humanoid avatar never
                    // sets a look-at bone and so gets the root for both attach and look-at.
                    selfieAttach_.SetAttachData(attachBonesTransform == null ? avatarObject_.transform : attachBonesTransform,
                                                  lookatBonesTransform == null ? avatarObject_.transform : lookatBonesTransform,
                                                  selfieOffset_, null);
                    // The avatar root is also given as transDirObj, and Update clears it together
                    // with the attach data.
                    selfieAttach_.transDirObj = avatarObject_.transform;
                }
            }
        }
        /// <summary>
        /// The attach argument is stored as the attach bone and lookat as the lookat bone.
        /// </summary>
        public void SetAvatarSelfieCamera(GameObject avatar, HumanBodyBones attach, HumanBodyBones lookat, float offset)
        {
            // 対象アバターのセルフィーを有効化する
            avatarObject_ = avatar;
            selfieAttachBone_ = attach;
            selfieLookatBone_ = lookat;
            selfieOffset_ = offset;

            // セルフィー実行
            SetupSelfieAttach();
        }

    }
}
