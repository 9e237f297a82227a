/*
 * Runs an externally assigned look-at callback every frame, passing the serialized root, target
 * and angle limit. It does nothing while no callback is assigned.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Avatar
{
	public class IW_AvatarLookAt : MonoBehaviour
	{
		[SerializeField]
		private Transform rootNode;
		[SerializeField]
		private Transform lookTarget;
		[SerializeField]
		private float limitAngle;

		public delegate void ExecuteLookAtFunction(Transform root,
													Transform lookTgt,
													float limit);

		public ExecuteLookAtFunction executeFunction_;

		private void Update()
		{
			executeFunction_?.Invoke(rootNode, lookTarget, limitAngle);
		}
	}

}
