/*
 * Two components that add cost to every frame: one blocks the main thread for millisec
 * milliseconds per Update, the other sums tryNum random sine, cosine and tangent terms and
 * discards the result.
 */
using UnityEngine;
using System.Threading;

namespace Delta.Device
{
	public class DevelopDelay : MonoBehaviour
	{
		public int millisec = 1;

		void Update ()
		{
			Thread.Sleep (millisec);
		}
	}

	public class DevelopDelayWastedMath : MonoBehaviour
	{
		public int tryNum;

		void Update ()
		{
			float value = 0.0f;
			for (int i = 0; i < tryNum; i++) {
				float r = Random.Range (0.0f, 1.0f);
				value += Mathf.Sin (r);
				value += Mathf.Cos (r);
				value += Mathf.Tan (r);
			}
		}
	}
}
