using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
	/// <summary>
	/// Live floor: the monitor that shows the stream and the timeline of the live.
	/// </summary>
	public class IW_LiveFloor : MonoBehaviour
	{
		[SerializeField] public IW_StreamingOBS liveMonitorMovie_;
		[SerializeField] public IW_Timeline liveLiveTimeline_;

		/// <summary>
		/// Scales the screen to show a w x h picture whole inside the background's scale.
		/// </summary>
		public static void SetScreenSize(GameObject obj, GameObject bg, int w, int h)
		{
			Vector3 s = bg.transform.lossyScale;
			bool isTall = s.y < s.x;
			float scW = 1.0f / w;
			float scH = 1.0f / h;
			float nsc;
			float sc;
			if (isTall)
			{
				nsc = s.y; sc = scH;
				if (w * scW * s.x < w * scH * nsc) { nsc = s.x; sc = scW; }
			}
			else
			{
				nsc = s.x; sc = scW;
				if (h * scH * s.y < h * scW * nsc) { nsc = s.y; sc = scH; }
			}
			obj.transform.localScale = new Vector3(w * sc * nsc, h * sc * nsc, bg.transform.localScale.z);
		}
	}
}
