using System;
using UnityEngine;

namespace Delta.Ui.GameMenu {

	/// <summary>
	/// A popup showing a copy of one chat log node; when it goes away the original node is handed
	/// back through destroyAction_.
	/// </summary>
	public class UiLogPopup : MonoBehaviour {

		public Action<UiRTLogNode> destroyAction_;

		private UiRTLogNode origin_;

		public void CreateLogNodeClone( GameObject node ) {
			origin_ = node.GetComponent<UiRTLogNode>();
			Instantiate( node, transform );
		}

		private void OnDestroy() {
			destroyAction_?.Invoke( origin_ );
		}
	}
}
