/*
 * Mixer for NavMeshAgentControlTrack that checks every clip input each frame and sends the bound
 * agent to a clip's destination once. Nothing happens when no NavMeshAgent is bound.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.AI;

public class NavMeshAgentControlMixerBehaviour : PlayableBehaviour
{
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var agent = playerData as NavMeshAgent;

        if (agent == null)
            return;

        int inputCount = playable.GetInputCount ();

        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScriptPlayable<NavMeshAgentControlBehaviour> inputPlayable = (ScriptPlayable<NavMeshAgentControlBehaviour>)playable.GetInput(i);
            NavMeshAgentControlBehaviour input = inputPlayable.GetBehaviour ();

            // A clip counts as active once its weight passes 0.5. destinationSet keeps
            // SetDestination from repeating on later frames, and an agent off the NavMesh waits
            // until it is on one.
            if (inputWeight > 0.5f && !input.destinationSet && input.destination != null && agent.isOnNavMesh)
            {
                agent.SetDestination (input.destination.position);
                input.destinationSet = true;
            }
        }
    }
}
