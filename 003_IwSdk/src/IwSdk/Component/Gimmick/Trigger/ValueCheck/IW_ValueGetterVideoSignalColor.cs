/*
 * Every frame, forwards SignalColor, which is set from outside through its property, to the
 * assigned color checker.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
	public class IW_ValueGetterVideoSignalColor : MonoBehaviour
	{
		[SerializeField]
		private IW_ValueCheckColor targetChecker_;
		public IW_ValueCheckColor TargetChecker => targetChecker_;

		[SerializeField]
		private float interval_;
		public float Interval { get { return interval_; } set { interval_ = value; } }

		private UnityEngine.Color signalColor_;
		public UnityEngine.Color SignalColor { get { return signalColor_; } set { signalColor_ = value; } }

		private void Update()
		{
			if (targetChecker_ == null)
			{
				return;
			}

			// Sent each frame whether or not the colour changed. Until it is set, signalColor_ is
			// the default Color, with all components zero; Interval is not read here.
			targetChecker_.SetNowColor(signalColor_);
		}
	}
}
