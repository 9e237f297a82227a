/*
 * Per-clip settings for time dilation clips: a timeScale that defaults to 1.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class TimeDilationBehaviour : PlayableBehaviour
{
	public float timeScale = 1f;
}
