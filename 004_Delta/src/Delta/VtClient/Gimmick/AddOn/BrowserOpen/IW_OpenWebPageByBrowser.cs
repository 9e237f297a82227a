/*
 * Component whose Execute passes the serialized URL_ string unchanged to DeltaUtility.OpenUrl.
 */
using UnityEngine;
using UnityEngine.Networking;
using IwSdk.Component.Utility;
using Delta.Core.Utility;

namespace Delta.VtClient.Gimmick.AddOn.BrowserOpen
{
	public class IW_OpenWebPageByBrowser : IW_LocalExecuteComponentBase
	{
		[SerializeField]
		private string URL_ = "";

		public override void Execute()
		{
			DeltaUtility.OpenUrl( URL_ );
		}
	}
}
