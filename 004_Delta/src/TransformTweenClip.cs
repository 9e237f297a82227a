/*
 * Timeline clip that moves a bound Transform between two scene Transforms; each playable gets its
 * own behaviour built from template.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class TransformTweenClip : PlayableAsset, ITimelineClipAsset
{
	public TransformTweenBehaviour template = new TransformTweenBehaviour();
	public ExposedReference<Transform> startLocation;
	public ExposedReference<Transform> endLocation;

	public ClipCaps clipCaps
	{
		get { return ClipCaps.Blending; }
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		ScriptPlayable<TransformTweenBehaviour> playable = ScriptPlayable<TransformTweenBehaviour>.Create(graph, template);
		TransformTweenBehaviour clone = playable.GetBehaviour();

		// The exposed references resolve through the graph's resolver, so the start and end
		// Transforms come from the scene being played, and they are set on this playable's
		// behaviour rather than on template.
		clone.startLocation = startLocation.Resolve(graph.GetResolver());
		clone.endLocation = endLocation.Resolve(graph.GetResolver());

		return playable;
	}
}
