using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.WebRequestHelper
{
	/// <summary>
	/// A component that adds parameters to the web request actions that list it.
	/// </summary>
	public class IW_MakeWebRequestParameterBase : MonoBehaviour
	{
		public virtual IEnumerable<IW_GimmickAction_WebRequest.ParameterData> MakeParameter()
		{
			return new IW_GimmickAction_WebRequest.ParameterData[0];
		}
	}
}
