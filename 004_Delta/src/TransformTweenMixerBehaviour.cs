using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Moves the bound Transform along each clip's tween, from its start location (or the Transform's
/// own place when none is set) to its end location, blending the clips by their weights; what the
/// weights leave below 1 keeps the Transform's own place.
/// </summary>
public class TransformTweenMixerBehaviour : PlayableBehaviour
{
	Transform m_TrackBinding;
	Vector3 m_DefaultPosition;
	Quaternion m_DefaultRotation;

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		var trackBinding = playerData as Transform;
		if (trackBinding == null)
			return;

		if (m_TrackBinding != trackBinding)
		{
			m_TrackBinding = trackBinding;
			m_DefaultPosition = trackBinding.position;
			m_DefaultRotation = trackBinding.rotation;
		}

		Vector3 position = Vector3.zero;
		Quaternion rotation = m_DefaultRotation;
		float totalWeight = 0f;
		int inputCount = playable.GetInputCount();
		for (int i = 0; i < inputCount; i++)
		{
			float inputWeight = playable.GetInputWeight(i);
			TransformTweenBehaviour input = ((ScriptPlayable<TransformTweenBehaviour>)playable.GetInput(i)).GetBehaviour();
			if (inputWeight <= 0f || input.endLocation == null)
				continue;

			Vector3 fromPosition = input.startLocation != null ? input.startLocation.position : m_DefaultPosition;
			Quaternion fromRotation = input.startLocation != null ? input.startLocation.rotation : m_DefaultRotation;
			position += Vector3.Lerp(fromPosition, input.endLocation.position, input.progress) * inputWeight;
			Quaternion tweened = Quaternion.Lerp(fromRotation, input.endLocation.rotation, input.progress);
			rotation = totalWeight > 0f ? Quaternion.Slerp(rotation, tweened, inputWeight / (totalWeight + inputWeight)) : tweened;
			totalWeight += inputWeight;
		}

		float rest = Mathf.Max(0f, 1f - totalWeight);
		trackBinding.position = position + m_DefaultPosition * rest;
		trackBinding.rotation = Quaternion.Slerp(m_DefaultRotation, rotation, Mathf.Min(1f, totalWeight));
	}

	public override void OnGraphStop(Playable playable)
	{
		if (m_TrackBinding != null)
		{
			m_TrackBinding.position = m_DefaultPosition;
			m_TrackBinding.rotation = m_DefaultRotation;
		}
		m_TrackBinding = null;
	}
}
