/*
 * Holds the setup and current position of a slide show gimmick: a serialized list of sprites, loop
 * and rate flags, and the background and sprite renderer the slides are shown on. The slide index
 * is -1 after both Awake and OnReset, which puts it before the first slide. OnReset also turns
 * looping on, sets the interval to 0.5 seconds, empties the list and drops both view references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using IwSdk.Common;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_Slide : IW_GimmickBase
	{
		public enum eSLIDE_TYPE {
			START = 0,
			NEXT,
			PREV,
			PAUSE,
			STOP,
			NONE,
			// The same values under the names the app uses.
			FIRST = START, BACK = PREV, WAIT = STOP, STILL = NONE,
		}

		[System.Serializable]
		public class CSlideData {
			[SerializeField] public Sprite viewImageSprite_ = null;
			/// <summary>
			/// This field is not saved with the scene, so it is 0 after every load.
			/// </summary>
			[NonSerialized]  public float viewImageRate_    = 0.0f;
		}
		[SerializeField] public List<CSlideData> slideList_ = new List<CSlideData>();
		[SerializeField] public bool slideImageLoop_;
		[SerializeField] public bool slideImageRate_ = true;
		float slideNextTime_;

		public int SlideIdx {
			set { viewSlideIdx_ = value; }
			get { return viewSlideIdx_; }
		}

		[SerializeField] public GameObject       slideBG_;
		[SerializeField] public SpriteRenderer   spriteView_;

		void Awake()
		{
			viewSlideIdx_ = -1;
		}

		int viewSlideIdx_;

		protected override void OnReset()
		{
			base.OnReset();

			viewSlideIdx_      = -1;
			slideImageLoop_    = true;
			slideNextTime_     = 0.5f;
			slideList_         = new List<CSlideData>();

			spriteView_ = null;
			slideBG_ = null;

			Debug.Log(">. IW_Slide OnReset ...");
		}

	}
}
