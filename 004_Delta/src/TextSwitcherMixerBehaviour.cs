using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Blends the clips' colors and font sizes by their weights onto the bound Text and shows the text
/// of the heaviest clip; with no clip playing the Text keeps its own values, put back when the graph
/// stops.
/// </summary>
public class TextSwitcherMixerBehaviour : PlayableBehaviour
{
	Text m_TrackBinding;
	Color m_DefaultColor;
	int m_DefaultFontSize;
	string m_DefaultText;

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		var text = playerData as Text;
		if (text == null)
			return;

		if (m_TrackBinding != text)
		{
			m_TrackBinding = text;
			m_DefaultColor = text.color;
			m_DefaultFontSize = text.fontSize;
			m_DefaultText = text.text;
		}

		Color color = Color.clear;
		float fontSize = 0f, totalWeight = 0f, greatestWeight = 0f;
		string shown = m_DefaultText;
		int inputCount = playable.GetInputCount();
		for (int i = 0; i < inputCount; i++)
		{
			float inputWeight = playable.GetInputWeight(i);
			TextSwitcherBehaviour input = ((ScriptPlayable<TextSwitcherBehaviour>)playable.GetInput(i)).GetBehaviour();
			color += input.color * inputWeight;
			fontSize += input.fontSize * inputWeight;
			totalWeight += inputWeight;
			if (inputWeight > greatestWeight)
			{
				shown = input.text;
				greatestWeight = inputWeight;
			}
		}

		float rest = Mathf.Max(0f, 1f - totalWeight);
		text.color = color + m_DefaultColor * rest;
		text.fontSize = Mathf.RoundToInt(fontSize + m_DefaultFontSize * rest);
		text.text = shown;
	}

	public override void OnGraphStop(Playable playable)
	{
		if (m_TrackBinding == null)
			return;
		m_TrackBinding.color = m_DefaultColor;
		m_TrackBinding.fontSize = m_DefaultFontSize;
		m_TrackBinding.text = m_DefaultText;
		m_TrackBinding = null;
	}
}
