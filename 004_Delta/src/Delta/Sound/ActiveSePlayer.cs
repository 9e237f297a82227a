/*
 * Plays a configured sound whenever the object is enabled, either at once or after a delay, with
 * an optional fade-in.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Sound
{
	public class ActiveSePlayer : MonoBehaviour
	{
		[SerializeField]
		private string soundPath = string.Empty;

		[SerializeField]
		private float delaySeconds = 0f;

		[SerializeField]
		private float fadeInTime = 0f;

		private void OnEnable()
		{
			if (this.delaySeconds > 0)
			{
				this.StartCoroutine(this.Delay());
			}
			else
			{
				this.PlaySE();
			}
		}

		private void OnDisable()
		{
			// Cancels a pending delayed play, so disabling before the delay ends skips the sound.
			this.StopAllCoroutines();
		}

		private IEnumerator Delay()
		{
			yield return new WaitForSeconds(this.delaySeconds);
			this.PlaySE();
		}

		private void PlaySE()
		{
			IWAudioManager.Instance.PlaySound(this.soundPath, this.fadeInTime);
		}
	}
}
