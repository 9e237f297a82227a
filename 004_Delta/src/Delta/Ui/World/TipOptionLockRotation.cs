/*
 * Keeps the object at the rotation it had in Awake by restoring it after each frame's updates,
 * including changes coming from a parent.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipOptionLockRotation : MonoBehaviour
	{
		private Quaternion fixedRotation = Quaternion.identity;

		private void Awake()
		{
			fixedRotation = transform.rotation;
		}

		private void LateUpdate()
		{
			transform.rotation = fixedRotation;
		}
	}
}
