/*
 * Arrives as soon as Start runs, so the receive callback fires with no waiting in this phase.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipArrivalNone : TipArrivalBase
	{
		void Start()
		{
			Arrival();
		}
	}
}
