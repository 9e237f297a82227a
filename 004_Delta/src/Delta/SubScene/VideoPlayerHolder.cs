/*
 * Seeks a scene's video to a timeline time minus a configured start offset, but only after
 * sub-scene loading ends and the player is prepared and playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
namespace Delta.SubScene
{
	public class VideoPlayerHolder : MonoBehaviour
	{
		[SerializeField]
		private VideoPlayer video;

		[SerializeField]
		private double start;

		public IEnumerator SetTime(double time)
		{
			yield return SetTimeImpl(time);
		}
		private IEnumerator SetTimeImpl(double time)
		{
			if(video == null)
			{
				yield break;
			}
			// Each wait re-checks the player because it can be destroyed between frames.
			while (SubSceneManager.Instance.IsLoading)
			{
				yield return null;
				if(video == null)
				{
					yield break;
				}
			}

			if (!video.isPrepared)
			{
				video.Prepare();
			}

			while (!video.isPrepared)
			{
				yield return null;
				if (video == null)
				{
					yield break;
				}
			}

			if(!video.isPlaying)
			{
				video.Play();
			}
			while (!video.canSetTime)
			{
				yield return null;
			}
			// Example: time 12.5 with start 2 seeks the video to 10.5 seconds.
			video.time = time - start;
		}
	}
}
