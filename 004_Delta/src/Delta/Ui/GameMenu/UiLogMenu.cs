using System;
using UnityEngine;

namespace Delta.Ui.GameMenu {

	/// <summary>
	/// The chat log panel a picked-up chat item opens: its buttons shrink, enlarge, release or
	/// delete the item through the callbacks its opener sets.
	/// </summary>
	public class UiLogMenu : MonoBehaviour {

		public Action reduceCallback;
		public Action expandCallback;
		public Action releaseCallback;
		public Action deleteCallback;

		public void Open() {
			gameObject.SetActive( true );
		}

		public void OnReduce() { reduceCallback?.Invoke(); }
		public void OnExpand() { expandCallback?.Invoke(); }
		public void OnRelease() { releaseCallback?.Invoke(); }
		public void OnDelete() { deleteCallback?.Invoke(); }
	}
}
