/*
 * Base for per-frame update components: Polling runs an optional delegate with the elapsed time
 * and the component, and Manipulate is an empty hook for subclasses.
 */
using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Component.Update
{
    public class IW_UpdateBase : MonoBehaviour
    {
		// delegate
		public delegate void executePolling(float delta, IW_UpdateBase rThis);
		protected executePolling executePolling_ = null;

		/// <summary>
		/// Write-only; assigning replaces any previous delegate rather than adding to it.
		/// </summary>
		public executePolling ExecutePolling { set { executePolling_ = value; } }

		// 状態のポーリング
		virtual public void Polling(float delta, IW_UpdateBase rThis)
		{
			if (executePolling_ != null)
			{
				executePolling_(delta, rThis);
			}
		}

		virtual public void Manipulate(float time)
		{
		}
    }
}
