/*
 * ScriptableObject holding one asset bundle URL per WebRequestManager.ConnectURLtype value. The
 * serialized array is sized to the enum's member count and exposed through a getter.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;
namespace Delta.Core.Asset_Bundle
{
	public class AssetBundleURLByConnectURLType : ScriptableObject
	{
		public string[] AssetBundleURLList
		{
			get
			{
				return this.assetBundleURLList;
			}
		}

		[SerializeField]
		[EnumNamedArray(typeof(WebRequestManager.ConnectURLtype))]
		private string[] assetBundleURLList = new string[global::System.Enum.GetNames(typeof(WebRequestManager.ConnectURLtype)).Length];
	}
}
