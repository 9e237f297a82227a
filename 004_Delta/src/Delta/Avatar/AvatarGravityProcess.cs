/*
 * Adds a downward change to an avatar's vertical velocity each frame, and the change grows the
 * longer a fall lasts. Processing scales CalcGravity's result by Time.deltaTime. CalcGravity keeps
 * the fall start time across calls, so one instance must be reused per avatar for the increase to
 * build.
 */
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// アバター制御の重力処理
    /// </summary>
    public class AvatarGravityProcess : IAvatarMovementProcess
    {
        private static readonly float gravityCoefficient = 0.5f;

        private float totalFallTime;

        /// <summary>
        /// 重力
        /// </summary>
        private float gravity = 0;

        /// <summary>
        /// 前回の落下開始時刻
        /// </summary>
        private float lastFallStartTime = -1.0f;

        public AvatarGravityProcess()
        {
            // Half of the project gravity; with a Physics.gravity.y of -9.81 this is -4.905.
            this.gravity = Physics.gravity.y * gravityCoefficient;
        }

        /// <summary>
        /// アバター制御の処理
        /// </summary>
        public void Processing(ref Vector3 velocity, object isFalling)
        {
            // The param must be a boxed bool; unboxing any other type or null throws.
            velocity.y += CalcGravity( ( bool )isFalling ) * Time.deltaTime;
        }

        /// <summary>
        /// Interface entry; the IK controller and hit flag are not used here.
        /// </summary>
        void IAvatarMovementProcess.Processing(ref Vector3 movePosition, object param, IKController iKController, bool isControllerHit)
        {
            Processing(ref movePosition, param);
        }

        private float CalcGravity( bool isFalling )
        {
            float coefficient = 1.0f;
            
            if (isFalling)
            {
                // 現在落下中
                if (this.lastFallStartTime < 0.0f)
                {
                    // 前回が落下中では無かった場合
                    this.lastFallStartTime = Time.realtimeSinceStartup;
                }

                // Real time since startup, so the increase ignores Time.timeScale. Example: 2 s
                // into a fall the coefficient becomes 3 and the result is 3 × gravity.
                this.totalFallTime = Time.realtimeSinceStartup - this.lastFallStartTime;

                //加速度を加算していく
                coefficient += this.totalFallTime;
            }
            else
            {
                // 現在落下中では無い
                this.lastFallStartTime = -1.0f;
                this.totalFallTime = 0.0f;
            }
            
            return gravity * coefficient;
        }
    }
}
