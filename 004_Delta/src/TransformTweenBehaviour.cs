using System;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Per-clip tween ends; progress runs from 0 at the clip's start to 1 at its end.
/// </summary>
[Serializable]
public class TransformTweenBehaviour : PlayableBehaviour
{
	public Transform startLocation;
	public Transform endLocation;
	public float progress;

	public override void PrepareFrame(Playable playable, FrameData info)
	{
		double duration = playable.GetDuration();
		progress = duration > 0d ? Mathf.Clamp01((float)(playable.GetTime() / duration)) : 1f;
	}
}
