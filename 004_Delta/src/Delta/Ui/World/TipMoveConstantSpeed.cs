/*
 * Moves the object to the target at a fixed speed with iTween, taking distance over
 * speedPerSecond: 6 units at 2 per second take 3 s.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Ui.World
{
	//一定の速度で対象へ移動する
	public class TipMoveConstantSpeed : TipMoveBase
	{
		[SerializeField]
		float speedPerSecond = 1f;

		[SerializeField]
		iTween.EaseType easeType = iTween.EaseType.linear;

		private bool moveFlag = false;

		public override void Move()
		{
			// Only the first Move call starts a tween; later calls return at once.
			if (moveFlag)
			{
				return;
			}
			moveFlag = true;

			Vector3 targetPos = getTargetPos();

			float dis = Vector3.Distance(transform.position, targetPos);
			float time = dis / speedPerSecond;

			Hashtable args = new Hashtable();
			args.Add("position", targetPos);
			args.Add("time", time);
			args.Add("easeType", easeType);
			iTween.MoveTo(gameObject, args);
		}
	}
}
