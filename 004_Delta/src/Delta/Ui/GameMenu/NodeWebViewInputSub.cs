/*
 * Resizes a chat-style InputField window that switches between a fixed one-line layout and a
 * multi-line layout whose height follows the text. Each LateUpdate either pins the window to a
 * fixed height and the y recorded in Start, or grows it from the field's preferred height.
 * SwitchMode and SetMode change the state and call SetTextArea, which shows one text and
 * placeholder pair, hides the other and rebinds the InputField to the visible pair.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class NodeWebViewInputSub : MonoBehaviour
	{
		[SerializeField]
		private RectTransform targetWindowTransform_;
		[SerializeField]
		private InputField myInputField_;

		[SerializeField]
		private RectTransform targetTextTransform_;
		[SerializeField]
		private RectTransform placeHolderTextTransform_;
		[SerializeField]
		private RectTransform targetTextTransformOne_;
		[SerializeField]
		private RectTransform placeHolderTextTransformOne_;


		/// <summary>
		/// Recorded in Start; one-line mode restores this y every frame.
		/// </summary>
		private Vector3 initWindowPosition_ = Vector3.zero;
		/// <summary>
		/// Last preferred size NormalMode acted on; only a height change against it causes a
		/// resize, so a zero value forces one.
		/// </summary>
		private Vector2 currentTextSize_ = Vector2.zero;
		private bool oneLineMode_ = false;
		public bool IsOneLineMode { get { return oneLineMode_; } }

		private const float WINDOW_HEIGHT = 72f;
		private const float ONELINE_SPAN = 34.6f;

		private const float TEXTAREA_LINE = 10f;
		private const float MIF_PHEIGHT = 33f;
		private const float MIF_GAIN_LINE = 2f;


		void Start()
		{
			initWindowPosition_ = new Vector3(targetWindowTransform_.localPosition.x, targetWindowTransform_.localPosition.y, targetWindowTransform_.localPosition.z);
		}

		void LateUpdate()
		{
			if (myInputField_ != null)
			{
				if (oneLineMode_)
				{
					OneLineMode();
				}
				else
				{
					NormalMode();
				}
			}
		}

		/// <summary>
		/// Copies the multi-line placeholder wording to the one-line placeholder so both layouts
		/// show the same hint.
		/// </summary>
		public void Initialize()
		{
			placeHolderTextTransformOne_.GetComponent<Text>().text = placeHolderTextTransform_.GetComponent<Text>().text;
		}

		private void NormalMode()
		{
			Vector2 currentPreferredTextSize = new Vector2(myInputField_.preferredWidth, myInputField_.preferredHeight);
			if (currentPreferredTextSize.y != currentTextSize_.y)
			{
				// Example: a height of 40 is under 66, so it becomes 80, diff is 45.4 and the
				// window height is 69.2 + 45.4 = 114.6. From 363.3 up the size is kept, yet the
				// height is still recorded, so the check waits for the next change.
				if (363.3f > currentPreferredTextSize.y)
				{
					if (currentPreferredTextSize.y < MIF_PHEIGHT * MIF_GAIN_LINE)
					{
						currentPreferredTextSize.y = currentPreferredTextSize.y * MIF_GAIN_LINE;
					}
					float diff = currentPreferredTextSize.y - ONELINE_SPAN;
					targetWindowTransform_.sizeDelta = new Vector2(targetWindowTransform_.sizeDelta.x, ONELINE_SPAN * MIF_GAIN_LINE + diff);
				}
				currentTextSize_ = currentPreferredTextSize;
			}
		}
		private void OneLineMode()
		{
			// Applied every frame, so any growth left from normal mode is undone at once.
			targetWindowTransform_.localPosition = new Vector3(targetWindowTransform_.localPosition.x, initWindowPosition_.y, targetWindowTransform_.localPosition.z);
			targetWindowTransform_.sizeDelta = new Vector2(targetWindowTransform_.sizeDelta.x, WINDOW_HEIGHT);
		}

		public void SwitchMode()
		{
			oneLineMode_ = !oneLineMode_;
			if(!oneLineMode_)
			{
				// Zeroing the stored size makes the next NormalMode pass recompute the height.
				currentTextSize_ = Vector2.zero;
			}
			SetTextArea(oneLineMode_);

			myInputField_.caretPosition = 0;
		}

		public void SetMode(bool onLine)
		{
			oneLineMode_ = onLine;
			if(!oneLineMode_)
			{
				currentTextSize_ = Vector2.zero;
			}
			SetTextArea(oneLineMode_);

			myInputField_.caretPosition = 0;
		}

		public void SetTextArea(bool isOneLine)
		{
			if (isOneLine)
			{
				targetTextTransformOne_.gameObject.SetActive(true);
				placeHolderTextTransformOne_.gameObject.SetActive(true);
				targetTextTransform_.gameObject.SetActive(false);
				placeHolderTextTransform_.gameObject.SetActive(false);

				// Taken from the multi-line text object here, while the other branch copies the
				// InputField's own text.
				targetTextTransformOne_.GetComponent<Text>().text = targetTextTransform_.GetComponent<Text>().text;
				if (!string.IsNullOrEmpty(myInputField_.text))
				{
					placeHolderTextTransformOne_.GetComponent<Text>().enabled = false;
				}
				else
				{
					placeHolderTextTransformOne_.GetComponent<Text>().enabled = true;
				}
				// Rebinding makes the InputField draw into the visible pair, not the hidden one.
				myInputField_.textComponent = targetTextTransformOne_.GetComponent<Text>();
				myInputField_.placeholder = placeHolderTextTransformOne_.GetComponent<Text>();

				// Here the text stays active but fully transparent, and the placeholder is hidden.
				if (AppConfig.WebViewDirectInputMethod)
				{
					targetTextTransformOne_.gameObject.SetActive(true);
					targetTextTransformOne_.gameObject.GetComponent<Text>().color = new Color(0, 0, 0, 0);
					placeHolderTextTransformOne_.gameObject.SetActive(false);
				}
			}
			else
			{
				targetTextTransformOne_.gameObject.SetActive(false);
				placeHolderTextTransformOne_.gameObject.SetActive(false);
				targetTextTransform_.gameObject.SetActive(true);
				placeHolderTextTransform_.gameObject.SetActive(true);

				targetTextTransform_.GetComponent<Text>().text = myInputField_.text;
				if (!string.IsNullOrEmpty(myInputField_.text))
				{
					placeHolderTextTransform_.GetComponent<Text>().enabled = false;
				}
				else
				{
					placeHolderTextTransform_.GetComponent<Text>().enabled = true;
				}
				myInputField_.textComponent = targetTextTransform_.GetComponent<Text>();
				myInputField_.placeholder = placeHolderTextTransform_.GetComponent<Text>();

				if (AppConfig.WebViewDirectInputMethod)
				{
					targetTextTransform_.gameObject.SetActive(true);
					targetTextTransform_.gameObject.GetComponent<Text>().color = new Color(0, 0, 0, 0);
					placeHolderTextTransform_.gameObject.SetActive(false);
				}
			}
		}
	}
}
