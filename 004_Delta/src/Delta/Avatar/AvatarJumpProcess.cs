/*
 * Moves an avatar through a timed jump: Jump records the start height and arms a countdown, then
 * each Processing call rewrites movePosition.y as the vertical step toward a sine-eased rise above
 * that start. OptimizeJumpHeight must run first, because it scales jumpHeight and jumpTime by
 * avatar size into the values the arc actually uses.
 */
using System;
using UnityEngine;

namespace Delta.Avatar
{
    [Serializable]
    public class AvatarJumpProcess : IAvatarMovementProcess
    {
        [Range(0f, 3)] public float jumpHeight = 1.5f;
        [Range(0, 1)] public float jumpTime = 0.5f;

        private float optimizedJumpHeight;
        private float optimizedJumpTime;
        private float lastJumpTime;
        private float jumpStartPosY;
        private bool isJumping;
        public float OptimizedJumpHeight => optimizedJumpHeight;
        public float OptimizedJumpTime => optimizedJumpTime;
        public bool IsJumping => isJumping;

        /// <summary>
        /// Only the raw values change; the optimized height and time keep their old values until
        /// OptimizeJumpHeight runs again.
        /// </summary>
        public void SetJumpParams(float height, float time)
        {
            jumpHeight = height;
            jumpTime = time;
        }

        public void Processing(ref Vector3 movePosition, object avatarPosY , IKController iKController , bool isControllerHit)
        {
            if (!this.isJumping) return;

            // ジャンプ中にコントローラーで何かにめりこんだらジャンプを終わる
            if (isControllerHit)
            {
                this.lastJumpTime = 0f;
            }

            if (this.lastJumpTime <= 0f)
            {
                movePosition.y = this.optimizedJumpHeight;
                this.isJumping = false;
            }
            else
            {
                // Progress runs from 0 to 1 as the countdown drains and maps onto 0–90°: height
                // 1.5, time 0.5, 0.25 s left gives sin(45°)·1.5 ≈ 1.06.
                movePosition.y = Mathf.Sin(((this.optimizedJumpTime - this.lastJumpTime) / this.optimizedJumpTime) * 90 * Mathf.Deg2Rad) * this.optimizedJumpHeight;
                if (iKController != null) iKController.onceDisableFootIK = true;
            }

            // Turns the absolute arc height into a step relative to the avatar's current Y;
            // avatarPosY must hold a boxed float for the unboxing cast.
            movePosition.y = this.jumpStartPosY + movePosition.y - (float)avatarPosY;
            this.lastJumpTime -= Time.deltaTime;
        }

        public void Jump(float posY)
        {
            this.lastJumpTime = this.optimizedJumpTime;
            this.jumpStartPosY = posY;
            this.isJumping = true;
        }

        public void StopJump()
        {
            this.isJumping = false;
        }

        public void OptimizeJumpHeight(float defaultAvatarHeight, float avatarHeight)
        {
            // defaultAvatarHeight must be nonzero; default 1.6 and avatar 0.8 give 0.5, halving
            // both height and duration.
            float percentage = avatarHeight / defaultAvatarHeight;
            this.optimizedJumpHeight = this.jumpHeight * percentage;
            this.optimizedJumpTime = this.jumpTime * percentage;
        }
    }
}
