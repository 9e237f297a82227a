/*
 * Switches on or off the parts grouped under a specially named parent as colliders enter, stay in
 * or leave this object's trigger.
 */
using UnityEngine;

public class LogPartsCheckActive : MonoBehaviour
{
    public static readonly string LOG_SLOT_PARTS_NAME_ = "LogSlotParts_3DCub";

    private void OnTriggerEnter(Collider other)
	{
        SetHitCollider(other.transform, true);
	}

	private void OnTriggerExit(Collider other)
	{
        SetHitCollider(other.transform, false);
    }

	private void OnTriggerStay(Collider other)
	{
        // Stay re-asserts the active state on every physics step while the overlap lasts.
        SetHitCollider(other.transform, true);
    }

    private void SetHitCollider(Transform other, bool active)
    {
        if (other != null && other.parent != null)
        {
            if (other.parent.name.Equals(LOG_SLOT_PARTS_NAME_))
            {
                // Children that have a BoxCollider are left as they are; only the others are shown
                // or hidden.
                foreach (Transform t in other.parent)
                {
                    if (t != null && !t.GetComponent<BoxCollider>())
                    {
                        t.gameObject.SetActive(active);
                    }
                }
            }
        }
    }
}
