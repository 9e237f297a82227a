/*
 * Timeline clip asset holding light values. Each playable it creates is a copy of template, and
 * ClipCaps.Blending lets overlapping clips blend.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class LightControlClip : PlayableAsset, ITimelineClipAsset
{
    public LightControlBehaviour template = new LightControlBehaviour ();

    public ClipCaps clipCaps
    {
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable( PlayableGraph graph, GameObject owner )
    {
        return ScriptPlayable<LightControlBehaviour>.Create (graph, template);
    }
}
