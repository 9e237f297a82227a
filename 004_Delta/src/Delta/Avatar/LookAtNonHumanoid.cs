/*
 * Turns a head-like transform of a non-humanoid avatar toward the look-at point built by
 * IKController.UpdateLookAt. With limitAngle at or below 0, the target simply looks at that point
 * unless an emote plays. With a positive limit, the turn away from the root's forward is capped at
 * limitAngle. The new rotation is then reached by blending from the previous one over AIM_COUNT
 * seconds. The blend advances one Time.deltaTime step per call to ExecuteLookAtFunction, in the
 * timer block at its end.
 */
using Cinemachine;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using UnityEngine;
using Delta.VtClient;

namespace Delta.Avatar
{
    public class LookAtNonHumanoid : MonoBehaviour
    {
        private Quaternion from_ = Quaternion.identity;
        private Quaternion to_ = Quaternion.identity;

        private float timer_ = 0f;
        private float maxTimer_ = 0f;
        /// <summary>
        /// Blend length in seconds; at 60 fps about 8 calls reach the final rotation.
        /// </summary>
        private const float AIM_COUNT = 0.133333333f;
        private Vector3 lastAimingPosition_ = Vector3.zero;
        /// <summary>
        /// Ratio from the previous limited turn; 1 means the last target was within limitAngle.
        /// </summary>
        private float rate = 1f;

        private float lastBetween_ = 0f;

        private bool isOtherPlayer;

        private void Start()
        {
            this.isOtherPlayer = this.GetComponentInParent<OtherPlayer>() != null;
        }

        public void ExecuteLookAtFunction(Transform rootNode, Transform lookTarget, float limitAngle)
        {
            if (lookTarget == null || rootNode == null || !TryGetComponent<AvatarParameter>(out var avatarParam)) { return; }

            float userHeight = 1.5f;

            // Other players take height from their parent MunObjSync, and the local player from
            // its synced avatar when present; otherwise the height is 1.5.
            if (this.isOtherPlayer)
            {
                userHeight = this.GetComponentInParent<MunObjSync>().avatarHeight;
            }
            else if(SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
            {
                userHeight = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.avatarHeight;
            }

            Vector3 lookAtPos = IKController.UpdateLookAt(avatarParam, this.transform.position, userHeight, this.isOtherPlayer, out var headPos, out var lookAtVec);

            if (Vector3.Distance(lookAtPos, this.lastAimingPosition_) > Mathf.Epsilon)
            {
                //手本限定
                if (limitAngle <= 0f)
                {
                    bool isEmote = false;
                    if (this.isOtherPlayer)
                    {
                        if (avatarParam != null && avatarParam.AnimationManager != null)
                        {
                            isEmote = avatarParam.AnimationManager.IsCurrentState(AnimationManager.AnimationType.Emote);
                        }
                    }
                    else
                    {
                        isEmote = SingletonMonoBehaviour<MoveManager>.Instance.IsEmote;
                    }

                    if (!isEmote)
                    {
                        lookTarget.LookAt(lookAtPos);
                    }
                }
                //生徒用
                else
                {
                    bool isEmote = false;
                    if (this.isOtherPlayer)
                    {
                        if (avatarParam != null && avatarParam.AnimationManager != null) {
                            isEmote = avatarParam.AnimationManager.IsCurrentState(AnimationManager.AnimationType.Emote);
                        }
                    }
                    else
                    {
                        isEmote = SingletonMonoBehaviour<MoveManager>.Instance.IsEmote;
                    }

                    // Rotation before any probing, used as the blend start.
                    Quaternion qStart = lookTarget.rotation;
                    if (!isEmote)
                    {
                        // Uses the previous call's rate. Within the limit the target faces the
                        // point; otherwise it faces lookAtVec with its component along the
                        // object's forward flipped by Vector3.Reflect.
                        if (rate == 1f)
                        {
                            lookTarget.LookAt(lookAtPos);
                        }
                        else
                        {
                            var reflect = Vector3.Reflect(lookAtVec, this.gameObject.transform.forward);
                            lookTarget.rotation = Quaternion.LookRotation(reflect);
                        }
                    }

                    Vector3 userLookAt = lookAtVec.normalized;
                    Vector3 root = rootNode.forward;
                    root.Normalize();

                    float between = Vector3.Angle(root, userLookAt);
                    lastBetween_ = between;

                    // The LookAt calls below only probe rotations; the timer block at the end of
                    // this call overwrites lookTarget.rotation.
                    Quaternion qBefore = qStart;

                    //クォータニオンの決定
                    lookTarget.LookAt(lookAtPos);

                    Quaternion qProposal = lookTarget.rotation;

                    lookTarget.LookAt(root + headPos);

                    // Rest pose: facing along the root's forward from the head, against the full
                    // turn taken just above.
                    Quaternion qDefault = lookTarget.rotation;

                    //補間率の決定
                    rate = between > limitAngle ? limitAngle / between : 1.0f;
                    // Example: a 60° gap with a 30° limit gives rate 0.5, halfway from the rest
                    // pose toward the proposal.
                    to_ = Quaternion.Slerp(qDefault, qProposal, rate);

                    from_ = qBefore;

                    // Over the limit, the goal blends toward the flipped direction instead of the
                    // proposal.
                    if (rate < 1f)
                    {
                        Quaternion reflectQ = Quaternion.LookRotation(Vector3.Reflect(lookAtVec, this.gameObject.transform.forward));
                        to_ = Quaternion.Slerp(qDefault, reflectQ, rate);
                    }


                    // Restarts the blend from qBefore each time the goal is recomputed.
                    this.maxTimer_ = AIM_COUNT;
                    this.timer_ = 0f;
                }

            }

            //タイマー処理
            if (this.maxTimer_ > 0f)
            {
                this.timer_ += Time.deltaTime;
                // At or past the end, the goal is set exactly and blending stops until the next
                // goal.
                if (this.timer_ >= this.maxTimer_)
                {
                    lookTarget.rotation = to_;
                    this.maxTimer_ = 0f;
                    return;
                }
                float p = this.timer_ / this.maxTimer_;

                lookTarget.rotation = Quaternion.Slerp(from_, to_, p);
            }

        }

    }

}
