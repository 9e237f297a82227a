using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Blends the clips' fade colors by their weights onto the bound Image; what the weights leave
/// below 1 keeps the Image's own color, which is put back when the graph stops.
/// </summary>
public class ScreenFaderMixerBehaviour : PlayableBehaviour
{
    Image m_TrackBinding;
    Color m_DefaultColor;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var image = playerData as Image;
        if (image == null)
            return;

        if (m_TrackBinding != image)
        {
            m_TrackBinding = image;
            m_DefaultColor = image.color;
        }

        Color color = Color.clear;
        float totalWeight = 0f;
        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScreenFaderBehaviour input = ((ScriptPlayable<ScreenFaderBehaviour>)playable.GetInput(i)).GetBehaviour();
            color += input.color * inputWeight;
            totalWeight += inputWeight;
        }

        image.color = color + m_DefaultColor * Mathf.Max(0f, 1f - totalWeight);
    }

    public override void OnGraphStop(Playable playable)
    {
        if (m_TrackBinding != null)
            m_TrackBinding.color = m_DefaultColor;
        m_TrackBinding = null;
    }
}
