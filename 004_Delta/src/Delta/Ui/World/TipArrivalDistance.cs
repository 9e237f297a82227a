/*
 * Triggers arrival by distance. Within preparingDistance the state goes from MOVE to PRE and the
 * animator's deform trigger fires. Within arrivalDistance, Arrival is called.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	//近づいたら着弾状態にする
	public class TipArrivalDistance : TipArrivalBase
	{
		[SerializeField]
		Animator animator = null;

		[SerializeField]
		float preparingDistance;

		//着弾までの距離
		[SerializeField]
		float arrivalDistance;

		private Vector3 targetPos = Vector3.zero;

		private void OnValidate()
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
		}

		void Start()
		{
			// Initialize must have set getTargetPos before Start runs. The target is read only
			// here, so a target that moves later is not followed.
			targetPos = getTargetPos();
		}

		void Update()
		{
			// 着弾予兆判定
			switch (state)
			{
				case State.MOVE:
					if (Vector3.Distance(transform.position, targetPos) <= preparingDistance)
					{
						PreparingArrival();
					}
					break;
				case State.PRE:
					// 着弾
					if (Vector3.Distance(transform.position, targetPos) <= arrivalDistance)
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
