/*
 * Calls StartMove as soon as Start runs, so movement begins with no wait.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipStartNone : TipStartBase
	{
		void Start()
		{
			StartMove();
		}
	}
}
