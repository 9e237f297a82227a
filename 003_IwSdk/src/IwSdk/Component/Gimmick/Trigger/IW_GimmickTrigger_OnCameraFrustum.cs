/*
 * Holds the settings for a trigger about a target object being in camera view: the target, a
 * counter, and X, Y, near and far range offsets, each with its own enable flag. GetTargetRenderer
 * and UseOffset hand these to callers; no check happens here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    /// <summary>
    /// カメラ描画範囲内で実行
    /// </summary>
    public class IW_GimmickTrigger_OnCameraFrustum : IW_GimmickTriggerCluster
    {
        public GameObject Target => targetObject_;
        public bool IsTriggered { get; set; }
        /// <summary>
        /// Returns the serialized starting value; ActiveCounter is a separate runtime property that
        /// starts at 0 and is not linked to it.
        /// </summary>
        public int GetOriginActiveCounter() { return activeCounter_; }
        public int ActiveCounter { get; set; }

        [SerializeField] int activeCounter_ = -1;

        //------------------------------------------------------------------
        // public: 
        //------------------------------------------------------------------
        public List<Renderer> GetTargetRenderer(bool checkNoActive)
        {
            // A new list on each call, empty when no target is set.
            List<Renderer> rls = new List<Renderer>();
            if(targetObject_ != null)
            {
                // checkNoActive is passed as Unity's includeInactive flag.
                rls.AddRange(targetObject_.GetComponentsInChildren<Renderer>(checkNoActive));
            }

            return rls;
        }
        public Vector4 UseOffset(out bool useX, out bool useY, out bool usenear, out bool usefar)
        {
            useX = useOffsetRangeX_;
            useY = useOffsetRangeY_;
            usenear = useOffsetNear_;
            usefar = useOffsetFar_;

            // x, y, z and w carry the X, Y, near and far ranges, and each is returned even when
            // its flag is off.
            return new Vector4(rangeX_, rangeY_, rangeNear_, rangeFar_);
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
        //------------------------------------------------------------------
        // private: 
        //------------------------------------------------------------------
        [SerializeField] GameObject targetObject_;
        [SerializeField] bool useOffsetRangeX_;
        [SerializeField] float rangeX_ = 0f;
        [SerializeField] bool useOffsetRangeY_;
        [SerializeField] float rangeY_ = 0f;
        [SerializeField] bool useOffsetNear_;
        [SerializeField] float rangeNear_ = 0f;
        [SerializeField] bool useOffsetFar_;
        [SerializeField] float rangeFar_ = 0f;
    }
}
