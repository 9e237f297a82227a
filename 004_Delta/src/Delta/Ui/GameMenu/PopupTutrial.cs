/*
 * Shows a paged tutorial popup in which each page pairs localized title and body text with one
 * image GameObject. Initialize filters the serialized images by project and device into a list of
 * 1-based image numbers, spawns one page button per remaining page and opens the requested page.
 * NextPage, PreviousPage and MovePage then step through that list. pageNum is a 1-based position
 * in that list, not an image number. Cancel can store a per-character read flag, and once it is
 * stored a later Initialize call with checking enabled returns without building anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Device;
using Delta.SaveData;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// 操作チュートリアル
	/// </summary>
	public class PopupTutrial : PopupBase
	{
		[SerializeField]
		private Text titleText;

		[SerializeField]
		private GameObject[] tutrialImageDatas;
		private GameObject[] imageDatas;

		[SerializeField]
		private Text tutrialText;

		/// <summary>
		/// Clones of basePageButton in page order; position i stands for page i + 1, and MovePage
		/// finds a clicked button by its name.
		/// </summary>
		private List<UiColliderTutrial> pageButtons = new List<UiColliderTutrial>();

		[SerializeField]
		private Button previousButton;

		[SerializeField]
		private Button nextButton;

		[SerializeField]
		private UiColliderTutrial basePageButton;
		[SerializeField]
		private Transform parentPageButton;

		[SerializeField]
		private UiColliderTutrial closeButton;
		private Action onClose;
		public Action onClose_
		{
			set { onClose = value; }
		}

		public void Initialize(int tab = 1, int pageMax = 13, int page = 1, bool isCheck = true)
		{
			// When checking is on and this character's saved flag already equals READ_CHECK_TEXT,
			// the popup is left unbuilt, with no buttons and no page shown.
			if ((isCheck) && (SaveDataManager.GetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", "") == READ_CHECK_TEXT))
			{
				return;
			}

			tabNum = tab;
			maxPageNum = pageMax;
			isReadCheck = isCheck;

			imageDatas = tutrialImageDatas;
			// Collects the 1-based number of each image that survives the filters; for example,
			// with five images and the second hidden on PC, Objects becomes [1, 3, 4, 5].
			for (int i = 0; i < imageDatas.Count(); ++i)
			{
				if (((int)AppConfig.projectId == 0) && (projectDeltaIgnoreOptionObjects.Contains(imageDatas[i])))
				{
					continue;
				}

				switch (DeviceTypeManager.Instance.device)
				{
					case DeviceTypeManager.Device.Pc:
					{
						if (pcIgnoreOptionObjects.Contains(imageDatas[i]))
						{
							continue;
						}
					}
					break;
					case DeviceTypeManager.Device.Smartphone:
					{
						if (smartphoneIgnoreOptionObjects.Contains(imageDatas[i]))
						{
							continue;
						}
					}
					break;
				}

				Objects.Add(i + 1);
			}

			if (Objects.Count < maxPageNum)
			{
				maxPageNum = Objects.Count;
			}

			// A requested page that was filtered out falls back to the smallest surviving image
			// number; in the example above, page 2 becomes page 1.
			if (!Objects.Contains(page))
			{
				var lowPage = Objects[0];
				for (int i = 1; i < Objects.Count; ++i)
				{
					if (lowPage > Objects[i])
					{
						lowPage = Objects[i];
					}
				}
				page = lowPage;
			}

			for (int i = 0; i < maxPageNum; ++i)
			{
				var button = Instantiate(basePageButton, parentPageButton);
				pageButtons.Add(button);
				pageButtons[i].name = "page_button_" + i;
				pageButtons[i].gameObject.SetActive(true);
			}

			// Converts the image number into a position: page 3 in [1, 3, 4, 5] sets pageNum to 2
			// and highlights the second button.
			for (int i = 0; i < maxPageNum; ++i)
			{
				if (Objects[i] == page)
				{
					SetTutrial(tabNum, Objects[i]);
					EnablePageChange((i + 1));
					pageNum = i + 1;
					break;
				}
			}

			readCheck.SetActive(isReadCheck);
		}

		void Update()
		{
			// Runs every frame so the arrows follow pageNum however it changed: Previous is
			// disabled on the first page and Next on the last.
			if (previousButton != null)
			{
				if (pageNum == 1)
				{
					previousButton.interactable = false;
				}
				else
				{
					previousButton.interactable = true;
				}

				if (pageNum == maxPageNum)
				{
					nextButton.interactable = false;
				}
				else
				{
					nextButton.interactable = true;
				}
			}
		}

		public void SetTutrial(int tab, int page)
		{
			var tabString = "";

			// Both keys embed the tab and the image number, so the text for tab 1, image 3 is
			// looked up under keys containing "1_3page".
			titleText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_tutrialpopup_base_title_name_text") + " " + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_option_optionmenu_setting_scrollview_viewport_content_tutrial_" + tab + "_" + page + tabString + "page");
			tutrialText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_tutrialpopup_base_title_" + tab + "_" + page + tabString + "page_text");
			// Non-breaking spaces keep the Text component from wrapping lines at the spaces.
			tutrialText.text = tutrialText.text.Replace(" ", "\u00A0");

			EnableImageChange(tab, page);
		}

		public void NextPage()
		{
			if (pageNum < maxPageNum)
			{
				pageNum++;
				SetTutrial(tabNum, Objects[pageNum - 1]);
				EnablePageChange(pageNum);
			}
		}

		public void PreviousPage()
		{
			if (pageNum > 1)
			{
				pageNum--;
				SetTutrial(tabNum, Objects[pageNum - 1]);
				EnablePageChange(pageNum);
			}
		}

		public void MovePage(GameObject game)
		{
			for (int i = 0; i < pageButtons.Count; ++i)
			{
				// Buttons are matched by the page_button_ name given in Initialize, so the clicked
				// GameObject must be one of those clones.
				if (pageButtons[i].name == game.name)
				{
					pageNum = i + 1;
					SetTutrial(tabNum, Objects[i]);
					EnablePageChange(pageNum);
					break;
				}
			}
		}

		public void SwitchReadCheck()
		{
			this.readCheckImage.enabled = !(this.readCheckImage.enabled);
		}

		public void Cancel()
		{
			pageButtons.Clear();

			// The flag is written only when the checkbox image is on and nothing is stored yet for
			// this character; unticking it later never clears the flag.
			if ((isReadCheck) && (this.readCheckImage.enabled == true))
			{
				if (SaveDataManager.GetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", "") == "")
				{
					SaveDataManager.SetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", READ_CHECK_TEXT);
				}
			}

			Close(onClose);
		}

		private void EnableImageChange(int tab, int page)
		{
			var tabString = "";

			for (int i = 0; i < imageDatas.Length; ++i)
			{
				// The image whose name matches the tab and page, such as "1_3page_image", is shown
				// and all others are hidden.
				if (tab + "_" + page + tabString + "page_image" == imageDatas[i].name)
				{
					imageDatas[i].SetActive(true);
				}
				else
				{
					imageDatas[i].gameObject.SetActive(false);
				}
			}
		}

		private void EnablePageChange(int page)
		{
			for (int i = 0; i < pageButtons.Count; ++i)
			{
				var button = pageButtons[i].GetComponent<Button>();
				if (button)
				{
					if (page - 1 == i)
					{
						ButtonAnimSet(button, true);
					}
					else
					{
						ButtonAnimSet(button, false);
					}
				}
			}
		}

		private void ButtonAnimSet(Button button, bool enabled)
		{
			if (!button)
			{
				return;
			}

			// For the current page the triggers are swapped, so the button rests in its
			// Highlighted state and shows Normal on hover; the other buttons get the usual mapping
			// back.
			if (enabled)
			{
				button.animationTriggers.normalTrigger = "Highlighted";
				button.animationTriggers.highlightedTrigger = "Normal";
				button.animator.ResetTrigger("Normal");
				button.animator.Play("Highlighted");
			}
			else
			{
				button.animationTriggers.normalTrigger = "Normal";
				button.animationTriggers.highlightedTrigger = "Highlighted";
				button.animator.ResetTrigger("Highlighted");
				button.animator.Play("Normal");
			}
		}

		[SerializeField]
		private GameObject readCheck;
		[SerializeField]
		private Image readCheckImage;
		[SerializeField]
		private GameObject[] pcIgnoreOptionObjects;
		[SerializeField]
		private GameObject[] smartphoneIgnoreOptionObjects;
		[SerializeField]
		private GameObject[] projectDeltaIgnoreOptionObjects;
		public const string READ_CHECK_TEXT = "TutrialRead";
		private int tabNum = 0;
		private int pageNum = 0;
		private int maxPageNum = 0;
		private List<int> Objects = new List<int>();
		private bool isReadCheck = false;

		[SerializeField]
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_TUTRIALPOPUP))]
		Text[] localizeTexts;
	}
}
