using UnityEngine;

namespace IwSdk.Component.Utility
{
	/// <summary>
	/// A component on a gimmick that the app runs locally each time the gimmick's trigger passes.
	/// </summary>
	public class IW_LocalExecuteComponentBase : MonoBehaviour
	{
		public virtual void Execute() { }
	}
}
