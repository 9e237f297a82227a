using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Sets Time.timeScale to the clips' time scales blended by their weights; what the weights leave
/// below 1 is filled from the time scale in force before the track ran, put back when the graph stops.
/// </summary>
public class TimeDilationMixerBehaviour : PlayableBehaviour
{
	readonly float m_DefaultTimeScale = Time.timeScale;

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		float timeScale = 0f, totalWeight = 0f;
		int inputCount = playable.GetInputCount();
		for (int i = 0; i < inputCount; i++)
		{
			float inputWeight = playable.GetInputWeight(i);
			TimeDilationBehaviour input = ((ScriptPlayable<TimeDilationBehaviour>)playable.GetInput(i)).GetBehaviour();
			timeScale += input.timeScale * inputWeight;
			totalWeight += inputWeight;
		}

		Time.timeScale = timeScale + m_DefaultTimeScale * Mathf.Max(0f, 1f - totalWeight);
	}

	public override void OnGraphStop(Playable playable)
	{
		Time.timeScale = m_DefaultTimeScale;
	}
}
