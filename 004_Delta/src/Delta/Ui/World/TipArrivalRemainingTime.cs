/*
 * Times the arrival phases from the end of the animation now playing. Awake reads the length of
 * the first clip on layer 0 and turns the configured remaining times into elapsed-time thresholds.
 * Update then advances MOVE to PRE and PRE to ARRIVAL as elapsedTime passes them.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	//アニメーションの残り時間を利用して着弾予兆と着弾を行う
	public class TipArrivalRemainingTime : TipArrivalBase
	{
		[SerializeField]
		private Animator animator = null;

		//着弾予兆までの残り時間
		[SerializeField]
		float preparingRemainingTime;

		//着弾までの残り時間
		[SerializeField]
		float arrivalRemainingTime;

		private float preparingElapsedTime;
		private float arrivalElapsedTime;
		private float elapsedTime;

		private void OnValidate()
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
		}

		private void Awake()
		{
			//現在ステートのクリップの時間を取得する
			AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(0);
			if (clips == null)
			{
				Debug.LogError("[TipArrivalRemainingTime] none clip");
				return;
			}

			int clipCount = clips.Length;
			float animationLength = 0f;
			for (int i = 0; i < clipCount; i++)
			{
				AnimatorClipInfo info = clips[i];
				if (info.clip != null)
				{
					animationLength = info.clip.length;
					break;
				}
			}

			// A 3 s clip with preparingRemainingTime 1 and arrivalRemainingTime 0.5 gives
			// thresholds of 2 s and 2.5 s. If no entry has a clip, the length stays 0 and the
			// thresholds go negative, so PRE comes on the first frame and arrival on the second.
			preparingElapsedTime = animationLength - preparingRemainingTime;
			arrivalElapsedTime = animationLength - arrivalRemainingTime;
		}

		private void Update()
		{
			elapsedTime += Time.deltaTime;

			// 着弾予兆判定
			switch (state)
			{
				case State.MOVE:
					if (elapsedTime >= preparingElapsedTime)
					{
						PreparingArrival();
					}
					break;
				case State.PRE:
					// 着弾
					if (elapsedTime >= arrivalElapsedTime)
					{
						Arrival();
					}
					break;
				case State.ARRIVAL:
				default:
					break;
			}
		}

		protected override void PreparingArrival()
		{
			animator.SetTrigger("deform");
			
			base.PreparingArrival();
		}
	}
}
