/*
 * Gives animation events a method that plays the sound at the path they pass.
 */
using UnityEngine;

namespace Delta.Sound
{
	#region Event
	public class AnimationSePlayer : MonoBehaviour
	{
		private void PlaySE(string soundPath)
		{
			IWAudioManager.Instance.PlaySound(soundPath);
		}
	}
	#endregion
}
