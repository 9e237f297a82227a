/*
 * Base for the moving phase. Initialize stores a function that gives the target's current
 * position, and subclasses override Move and EndMove. Those method names equal START_EVENT and
 * END_EVENT, the animation event names the moving phase uses.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipMoveBase : MonoBehaviour
	{
		protected const string START_EVENT = "Move";
		protected const string END_EVENT = "EndMove";

		public delegate Vector3 GetTargetPosDlg();
		
		protected GetTargetPosDlg getTargetPos;

		public void Initialize(GetTargetPosDlg getTargetPos)
		{
			this.getTargetPos = getTargetPos;
		}
		
		public virtual void Move()
		{
		}

		public virtual void EndMove()
		{
		}
	}
}
