/*
 * Timeline track that accepts LightControlClip clips and binds to a scene Light. It builds a
 * LightControlMixerBehaviour playable with one input per clip and leaves property gathering to the
 * base TrackAsset.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackClipType (typeof (LightControlClip))]
[TrackBindingType (typeof (Light))]
[TrackColor (0.9454092f, 0.9779412f, 0.3883002f)]
public class LightControlTrack : TrackAsset
{
    public override Playable CreateTrackMixer( PlayableGraph graph, GameObject go, int inputCount )
    {
        return ScriptPlayable<LightControlMixerBehaviour>.Create (graph, inputCount);
    }

    public override void GatherProperties( PlayableDirector director, IPropertyCollector driver )
    {
        base.GatherProperties (director, driver);
    }
}
