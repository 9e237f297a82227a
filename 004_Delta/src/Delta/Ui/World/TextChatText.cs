/*
 * Shows one chat line in a speech-bubble UI. ShowText passes the text through WordChecker, trims
 * it, joins its lines with spaces, caps it at 14 characters plus an ellipsis, picks a bubble
 * sprite and starts a timer. While _otherFlag is set, Update counts that timer down and calls
 * HideText at zero; otherwise the line stays until HideText is called. Visibility is the active
 * state of the bubble image's GameObject, so SetDisplay and GetDisplay both work through
 * CalloutImage.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;

namespace Delta.Ui.World
{
	public class TextChatText : MonoBehaviour
	{
		[HeaderAttribute("自分以外が発言したチャットかの識別用")]
		[SerializeField]
		public bool			_otherFlag				= true;				

		[SerializeField]
		Text ChatText;
		[SerializeField]
		Image CalloutImage;
		[SerializeField]
		ImageInfo[] calloutImageList;
		
		private Camera targetCamera;
		private bool showContinue;

		// チャットの外部参照用
		public bool showFlag;
		public float showTimer;

		private void Awake()
		{
			HideText();
		}

		// Update is called once per frame
		void Update()
		{
			if (_otherFlag == true)
			{
				showTimer -= Time.deltaTime;
				if (showTimer <= 0.0f)
				{
					HideText();
				}
			}
		}

		public void ShowText(string _text, int _callout = 0, bool _showContinue = false , float _showTime = 5.0f)
		{
			if (ChatText != null) { ChatText.text = _showContinue ? ChatText.text + _text : _text; }
			ChatText.text = WordChecker.Replace(ChatText.text);
			ChatText.text = ChatText.text.Trim();
			ChatText.text = ChatText.text.Replace("\n", " ");

			// A 20-character message becomes its first 14 characters plus '…', 15 in all. With
			// _showContinue the new text is appended before this cap, so a continued line is also
			// cut at 14.
			if (ChatText.text.Length > 14)
			{
				ChatText.text = ChatText.text.Substring(0, 14) + "…";
			}

			if (CalloutImage != null)
			{
				// An out-of-range _callout index leaves the previous sprite in place.
				if (calloutImageList != null && calloutImageList.Length > _callout)
				{
					CalloutImage.sprite = calloutImageList[_callout].img;
				}
			}

			showFlag		=			true;
			showContinue	=			_showContinue;
			showTimer		=			_showTime;
			SetDisplay(true);
		}

		public void HideText()
		{
			if (ChatText != null) { ChatText.text = ""; }
			showFlag		=			false;
			showContinue	=			false;
			showTimer		=			0f;
			SetDisplay(false);
		}

		public void SetDisplay(bool _enable)
		{
			if (CalloutImage && CalloutImage.gameObject.activeSelf != _enable)
			{ CalloutImage.gameObject.SetActive(_enable); }
		}

		public bool GetDisplay()
		{
			if (CalloutImage) { return (CalloutImage.gameObject.activeSelf); }
			return false;
		}

		[System.Serializable]
		public class ImageInfo
		{
			public Sprite			img;
			public string			id = string.Empty;
		}
	}
}
