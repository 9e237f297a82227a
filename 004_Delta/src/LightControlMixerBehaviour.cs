/*
 * Timeline mixer for a track bound to a Light. Each frame, ProcessFrame remembers the light's own
 * values when the binding is new, sums every input clip's color, intensity, bounce intensity and
 * range times its input weight, and writes the result. OnGraphStop writes the remembered values
 * back and drops the binding.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Blends the clips' light values by their weights; what the weights leave below 1 is filled from
/// the light's own values, taken when the track first drives it and put back when the graph stops.
/// </summary>
public class LightControlMixerBehaviour : PlayableBehaviour
{
    Light m_TrackBinding;
    Color m_DefaultColor;
    float m_DefaultIntensity;
    float m_DefaultBounceIntensity;
    float m_DefaultRange;

    public override void ProcessFrame( Playable playable, FrameData info, object playerData )
    {
        var light = playerData as Light;
        if (light == null)
            return;

        // The snapshot is taken only on a new binding; taking it every frame would capture last
        // frame's blended values as the defaults.
        if (m_TrackBinding != light)
        {
            m_TrackBinding = light;
            m_DefaultColor = light.color;
            m_DefaultIntensity = light.intensity;
            m_DefaultBounceIntensity = light.bounceIntensity;
            m_DefaultRange = light.range;
        }

        Color color = Color.clear;
        float intensity = 0f, bounceIntensity = 0f, range = 0f, totalWeight = 0f;
        int inputCount = playable.GetInputCount ();
        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight (i);
            // Every input is assumed to be a LightControlBehaviour playable.
            LightControlBehaviour input = ((ScriptPlayable<LightControlBehaviour>)playable.GetInput (i)).GetBehaviour ();
            color += input.color * inputWeight;
            intensity += input.intensity * inputWeight;
            bounceIntensity += input.bounceIntensity * inputWeight;
            range += input.range * inputWeight;
            totalWeight += inputWeight;
        }

        // Weights summing to 1 or more leave no default share. For example, one clip at weight
        // 0.25 with intensity 4 over a default of 2 gives 1 + 2 × 0.75 = 2.5.
        float rest = Mathf.Max (0f, 1f - totalWeight);
        light.color = color + m_DefaultColor * rest;
        light.intensity = intensity + m_DefaultIntensity * rest;
        light.bounceIntensity = bounceIntensity + m_DefaultBounceIntensity * rest;
        light.range = range + m_DefaultRange * rest;
    }

    public override void OnGraphStop( Playable playable )
    {
        if (m_TrackBinding == null)
            return;
        m_TrackBinding.color = m_DefaultColor;
        m_TrackBinding.intensity = m_DefaultIntensity;
        m_TrackBinding.bounceIntensity = m_DefaultBounceIntensity;
        m_TrackBinding.range = m_DefaultRange;
        // Cleared so the next ProcessFrame takes a fresh snapshot.
        m_TrackBinding = null;
    }
}
