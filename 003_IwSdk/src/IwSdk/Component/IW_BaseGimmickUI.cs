using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component
{
	/// <summary>
	/// Marks an object of a world that the app gives a gimmick UI of the named type.
	/// </summary>
	public class IW_BaseGimmickUI : MonoBehaviour
	{
		[SerializeField] public GimmickUI uiGimmickType_;
	}
}
