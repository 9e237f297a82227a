/*
 * Base for the start phase: Initialize stores the callback that begins movement, and StartMove
 * invokes it if one is set.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipStartBase : MonoBehaviour
	{
		public delegate void StartMoveDlg();

		protected StartMoveDlg startMove;

		public void Initialize(StartMoveDlg startMove)
		{
			this.startMove = startMove;
		}

		public void StartMove()
		{
			if (startMove != null)
			{
				startMove();
			}
		}
	}
}
