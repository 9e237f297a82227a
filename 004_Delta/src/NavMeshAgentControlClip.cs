/*
 * Timeline clip that sends a NavMeshAgent toward a scene Transform. The destination is an
 * ExposedReference, because an asset cannot refer to scene objects directly. It is resolved
 * through the graph's resolver into each playable's copy of template. ClipCaps.None turns blending
 * off.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class NavMeshAgentControlClip : PlayableAsset, ITimelineClipAsset
{
    [HideInInspector]
    public NavMeshAgentControlBehaviour template = new NavMeshAgentControlBehaviour();
    public ExposedReference<Transform> destination;

    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<NavMeshAgentControlBehaviour>.Create(graph, template);
        var clone = playable.GetBehaviour();
        clone.destination = destination.Resolve(graph.GetResolver());
        return playable;
    }
}
