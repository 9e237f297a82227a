/*
 * Timeline clip asset holding a fade color. Each playable it creates is a copy of template, and
 * ClipCaps.Blending lets overlapping clips blend.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ScreenFaderClip : PlayableAsset, ITimelineClipAsset
{
    public ScreenFaderBehaviour template = new ScreenFaderBehaviour ();

    public ClipCaps clipCaps
    {
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable( PlayableGraph graph, GameObject owner )
    {
        return ScriptPlayable<ScreenFaderBehaviour>.Create (graph, template);
    }
}
