/*
 * Abstract base for the camera wrappers that maps a zoom rate between 0 and 1 to a field of view.
 * A subclass stores its starting FOV in defaultFOV and then calls base Start, which fixes
 * zoomFOVRange. Rate 0 then gives defaultFOV, and rate 1 gives defaultFOV divided by maxZoomLevel.
 */
using UnityEngine;

namespace Delta.Cinemachine
{
    public abstract class CameraBase : MonoBehaviour
    {
        public enum Mode
        {
            Photo_In,
            Photo_Out,
        }

        [SerializeField, Range(1, 10)]
        protected float maxZoomLevel;

        [SerializeField, Range(0, 20)]
        protected float zoomSpeed;

        protected float defaultFOV = 0f;
        protected float zoomFOVRange = 0f;
        protected float zoomRate;

        public float ZoomRate
        {
            get { return zoomRate; }
        }

        public float ZoomLevel
        {
            get { return defaultFOV / CalcFOV(); }
        }

        public abstract void UpdateCameraState();

        public abstract void SetLookAt(Transform lookAtObj);

        public abstract void SetFollowTarget(Transform followTarget);

        public abstract void Zoom(float value);

        public abstract void ZoomIn();

        public abstract void ZoomOut();

        protected virtual void Start()
        {
            // With defaultFOV 60 and maxZoomLevel 3 the range is 40, so CalcFOV gives 60 at rate 0
            // and 20 at rate 1, and ZoomLevel reads 60 / 20 = 3.
            zoomFOVRange = defaultFOV - (defaultFOV / maxZoomLevel);
        }

        public virtual void LookAt(Transform lookAt)
        {
            transform.LookAt(lookAt);
        }

        protected float CalcFOV()
        {
            return defaultFOV - (zoomFOVRange * zoomRate);
        }
    }
}
