/*
 * Base for the receive phase: Initialize stores the finish callback, and Finish invokes it if one
 * is set.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipReceiveBase : MonoBehaviour
	{
		public delegate void FinishDlg();

		protected FinishDlg finish;

		public void Initialize(FinishDlg finish)
		{
			this.finish = finish;
		}

		public void Finish()
		{
			if (finish != null)
			{
				finish();
			}
		}
	}
}
