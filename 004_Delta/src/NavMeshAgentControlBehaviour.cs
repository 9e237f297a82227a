/*
 * Per-clip navigation target. destinationSet is reset when the playable is created, so the mixer
 * sets the destination once per playable.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class NavMeshAgentControlBehaviour : PlayableBehaviour
{
    public Transform destination;

    public bool destinationSet;

    public override void OnPlayableCreate( Playable playable )
    {
        destinationSet = false;
    }
}
