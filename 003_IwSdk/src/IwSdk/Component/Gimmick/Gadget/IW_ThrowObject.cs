/*
 * Holds the parameters of one throw: direction, start position, power, a fired flag, a numeric
 * thrower id and a timer. useMass_ is set in the inspector and is read-only at run time. The class
 * has no behaviour of its own; its values change only through its setters, and the timer starts at
 * 0.
 */
using UnityEngine;

using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_ThrowObject : MonoBehaviour {

		[SerializeField] bool useMass_ = false;

		public bool UseMass { get { return useMass_; } }

		public UnityEngine.Vector3 Direction {
			set { direction_ = value; }
			get { return direction_; }
		}
		public UnityEngine.Vector3 Position {
			set { position_ = value; }
			get { return position_; }
		}
		public float Power {
			set { power_ = value; }
			get { return power_; }
		}
		public bool Fire {
			set { fired_ = value; }
			get { return fired_; }
		}
		public ulong Thrower {
			set { thrower_ = value; }
			get { return thrower_; }
		}
		public float Timer {
			set { timer_ = value; }
			get { return timer_; }
		}


		Vector3 direction_ = Vector3.zero;
		Vector3 position_  = Vector3.zero;
		float   power_     = (float)0;
		bool    fired_     = false;
		ulong   thrower_   = 0;
		float   timer_;

	}

}
