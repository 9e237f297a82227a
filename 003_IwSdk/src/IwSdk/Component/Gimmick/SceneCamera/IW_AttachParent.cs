/*
 * Each frame this re-parents the object to positionAttachTarget when needed, resets its local pose
 * to the stored offsets, and then turns it toward lookAtTarget, so LookAt replaces rotateOffset
 * whenever a look target is set.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.SceneCamera
{
    public class IW_AttachParent : MonoBehaviour
    {
        [SerializeField] private Transform lookAtTarget;
        [SerializeField] private Transform positionAttachTarget;
        [SerializeField] private Vector3 positionOffset;
        [SerializeField] private Quaternion rotateOffset;

        // Update is called once per frame
        private void Update()
        {
            if (positionAttachTarget != null && transform.parent != positionAttachTarget)
            {
                transform.parent = positionAttachTarget;
            }

            // With no attach target set, the offsets are applied relative to whatever parent the
            // object already has.
            transform.localPosition = positionOffset;
            transform.localRotation = rotateOffset;

            if (lookAtTarget != null)
            {
                transform.LookAt(lookAtTarget);
            }
        }
    }
};
