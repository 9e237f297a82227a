/*
 * Base for the parts that decide when a moving tip effect arrives. Initialize stores the arrival
 * callback and the target-position source. Subclasses move state from MOVE to PRE through
 * PreparingArrival and then call Arrival, which invokes the callback before setting ARRIVAL.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipArrivalBase : MonoBehaviour
	{
		public delegate void ReceiveDlg();
		public delegate Vector3 GetTargetPosDlg();

		protected enum State { MOVE, PRE, ARRIVAL }

		protected State state;
	
		protected ReceiveDlg receive;
		protected GetTargetPosDlg getTargetPos;

		public void Initialize(ReceiveDlg receive, GetTargetPosDlg getTargetPos)
		{
			this.receive = receive;
			this.getTargetPos = getTargetPos;
		}

		protected virtual void PreparingArrival()
		{
			state = State.PRE;
		}
		
		protected void Arrival()
		{
			if (receive != null)
			{
				receive();
			}
			state = State.ARRIVAL;
		}
	}
}
