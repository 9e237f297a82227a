/*
 * Every frame, copies the colour of this object's renderer material into the assigned color
 * checker, and does nothing when there is no checker or no renderer.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
	public class IW_ValueGetterRendererColor : MonoBehaviour
	{
		[SerializeField]
		private IW_ValueCheckColor targetChecker_;
		private void Update()
		{
			if (targetChecker_ == null)
			{
				return;
			}

			if (!TryGetComponent(out Renderer render))
			{
				return;
			}

			// Renderer.material creates a per-renderer material instance on first access.
			var material = render.material;

			if (material != null)
			{
				targetChecker_.SetNowColor(material.color);
			}
		}
	}
}
