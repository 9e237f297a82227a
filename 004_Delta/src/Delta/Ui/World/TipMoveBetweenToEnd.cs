/*
 * Moves the object to the target with iTween. The move takes as long as the span between the Move
 * and EndMove animation events in the current clip on layer 0.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Ui.World
{
	//「Move」から「EndMove」までの時間で対象へ移動する
	public class TipMoveBetweenToEnd : TipMoveBase
	{
		[SerializeField]
		private Animator animator = null;

		[SerializeField]
		iTween.EaseType easeType = iTween.EaseType.linear;

		private void OnValidate()
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
		}

		public override void Move()
		{
			// 現在ステートのクリップの時間を取得する
			AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(0);
			if (clips == null)
			{
				Debug.LogError("[TipMoveBetweenToArrival] none clip");
				return;
			}

			int clipCount = clips.Length;
			float moveEventTime = 0f;
			float endMoveEventTime = 0f;
			for (int i = 0; i < clipCount; i++)
			{
				AnimatorClipInfo info = clips[i];
				if (info.clip != null && info.clip.events != null)
				{
					// With no EndMove event the end is the clip length, and with no Move event the
					// start is 0. For example, Move at 0.5 s and EndMove at 1.5 s give a 1 s move.
					// Events after EndMove are not read.
					endMoveEventTime = info.clip.length;
					AnimationEvent[] events = info.clip.events;
					foreach (AnimationEvent aEvent in events)
					{
						if (aEvent.functionName.Equals(START_EVENT))
						{
							moveEventTime = aEvent.time;
						}
						else if (aEvent.functionName.Equals(END_EVENT))
						{
							endMoveEventTime = aEvent.time;
							break;
						}
					}
				}
			}

			Vector3 targetPos = getTargetPos();
			Hashtable args = new Hashtable();
			args.Add("position", targetPos);
			args.Add("time", endMoveEventTime - moveEventTime);
			args.Add("easeType", easeType);
			iTween.MoveTo(gameObject, args);
		}
	}
}
