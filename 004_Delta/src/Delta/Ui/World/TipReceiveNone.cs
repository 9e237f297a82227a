/*
 * Calls Finish as soon as Start runs, ending the effect when this phase appears.
 */
using UnityEngine;

namespace Delta.Ui.World
{
	public class TipReceiveNone : TipReceiveBase
	{
		void Start()
		{
			Finish();
		}
	}
}
