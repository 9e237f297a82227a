using UnityEngine;

namespace IwSdk.Component.Gimmick
{
	/// <summary>
	/// トリガーコンポーネントに付加して、１つのトリガーで制御できるトリガーグループを記述するためのコンポーネント
	/// This component is used to write a 
	/// trigger group that can be controlled 
	/// by one trigger added to the trigger component.
	/// </summary>
	[AddComponentMenu("")]
	public class IW_GimmickTriggerBundle : MonoBehaviour
	{
	}
}
