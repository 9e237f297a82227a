/*
 * Triggers arrival by time. elapsedTime grows by each frame's delta; passing preparingElapsedTime
 * switches MOVE to PRE and fires the deform trigger, and passing arrivalElapsedTime calls Arrival.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	//経過時間を利用して着弾予兆と着弾を行う
	public class TipArrivalElapsedTime : TipArrivalBase
	{
		[SerializeField]
		private Animator animator = null;

		//着弾予兆までの経過時間
		[SerializeField]
		float preparingElapsedTime = 0f;

		//着弾までの経過時間
		[SerializeField]
		float arrivalElapsedTime = 0f;

		private float elapsedTime = 0f;

		private void OnValidate()
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
		}

		private void Update()
		{
			// Each frame advances at most one state, so with both thresholds at 0, PRE comes on
			// the first frame and arrival on the second.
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
