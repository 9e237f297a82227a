using UnityEngine;
using IwSdk.Component.Gimmick.Gadget;

namespace IwSdk.Component
{
	/// <summary>
	/// Live operator UI of a live floor: the OBS gimmick whose URLs and cameras it offers.
	/// </summary>
	public class IW_LiveFloorUI : IW_BaseGimmickUI
	{
		[SerializeField] public IW_StreamingOBS obsGimmick_;
	}
}
