/*
 * Per-clip light values that LightControlClip copies into each playable it creates on a timeline.
 */
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class LightControlBehaviour : PlayableBehaviour
{
    public Color color       = Color.white;
    public float intensity   = 1.0f;
    public float bounceIntensity = 1.0f;
    public float range     = 10.0f;
}
