/*
 * Base selector component; Execute returns -1 unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace IwSdk.Component.Gimmick.Selector
{
	public class IW_ActionSelectorBase : MonoBehaviour
	{
		private enum SelectType
		{
			None = 0,
			Always,
		}
		

		public virtual int Execute()
		{
			return -1;
		}
	}
}
