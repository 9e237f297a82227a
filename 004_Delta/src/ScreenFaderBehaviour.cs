/*
 * Per-clip fade color for a ScreenFaderClip, black by default.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class ScreenFaderBehaviour : PlayableBehaviour
{
    public Color color = Color.black;
}
