/*
 * Text-input popup with up to two configurable buttons. Initialize fills the texts and stores each
 * button's Param. While a room has been entered, it also adds a PopupCommonInput entry to
 * MoveController's EnableControlStacker, which Event1 and Event2 remove under the same check.
 * EnterAction wires the two colliders to Event1 and Event2. Each event plays its sound, then
 * either runs its action once the close finishes or runs it straight away and leaves the popup
 * open. AddIntegerPlus optionally rewrites negative input as its positive value.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Sound;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	public class PopupCommonInput : PopupBase
	{
		/// <summary>
		/// Describes one button: its label, an optional sound name, the action to run and whether
		/// pressing it closes the popup. close defaults to true, and the sound defaults to empty,
		/// which plays nothing.
		/// </summary>
		public class Param
		{
			public string title;
			public string se;
			public Action action;
			public bool isClose;

			public Param(
				string _title,
				Action _action = null,
				bool close = true,
				string _se = ""
			)
			{
				this.title = _title;
				this.action = _action;
				this.isClose = close;
				this.se = _se;
			}
		}

		[SerializeField]
		protected UiColliderCallbacker eventButton1;

		[SerializeField]
		protected UiColliderCallbacker eventButton2;

		[SerializeField]
		private Text titleText;

		[SerializeField]
		private Text bodyText;

		[SerializeField]
		private InputField input;

		[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_COMMONINPUT))]
		private Text[] localizeTexts;

		private Param mButtonParam1;

		private Param mButtonParam2;

		public void Initialize(
			string title,
			string body,
			Param btn1 = null,
			Param btn2 = null
		)
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_COMMONINPUT)));
			this.titleText.text = title;
			this.bodyText.text = body;
			// A null Param or an unassigned button leaves that button's label as it was.
			if (btn1 != null && this.eventButton1)
			{
				this.eventButton1.SetText = btn1.title;
			}
			if (btn2 != null && this.eventButton2)
			{
				this.eventButton2.SetText = btn2.title;
			}
			this.mButtonParam1 = btn1;
			this.mButtonParam2 = btn2;

			// The same three-part check guards the removal in Event1 and Event2, so the entry is
			// only added and removed while a room has been entered.
			if (SingletonMonoBehaviour<MoveController>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("PopupCommonInput");
			}
		}

		public string GetInputString()
		{
			return this.input.text;
		}

		public void SetInputString(string text)
		{
			this.input.text = text;
		}
		//  更新可能かどうか
		public void SetInputInteractable(bool interactable)
		{
			this.input.interactable = interactable;
		}
		// 入力の種類を設定する
		public void SetInputContentType(InputField.ContentType contenttype)
		{
			this.input.contentType = contenttype;
		}

		public void Event1()
		{
			// With no Param the button just closes the popup; otherwise the sound plays before
			// anything else.
			if (this.mButtonParam1 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam1.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam1.se);
				}
				if (this.mButtonParam1.isClose)
				{
					// When closing, the action is wrapped into the callback passed to Close. It
					// runs through PopupManager's close, not immediately.
					this.Close(() =>
					{
						this.mButtonParam1.action?.Invoke();
					});
				}
				else
				{
					this.mButtonParam1.action?.Invoke();
				}
			}
			else
			{
				this.Close();
			}

			if (SingletonMonoBehaviour<MoveController>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("PopupCommonInput");
			}
		}

		public void Event2()
		{
			// Same flow as Event1, using the second button's Param.
			if (this.mButtonParam2 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam2.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam2.se);
				}
				if (this.mButtonParam2.isClose)
				{
					this.Close(() =>
					{
						this.mButtonParam2.action?.Invoke();
					});
				}
				else
				{
					this.mButtonParam2.action?.Invoke();
				}
			}
			else
			{
				this.Close();
			}

			if (SingletonMonoBehaviour<MoveController>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("PopupCommonInput");
			}
		}

		protected override IEnumerator EnterAction()
		{
			// Unassigned buttons are skipped, so a layout with one button needs no second
			// collider.
			if (this.eventButton1) this.eventButton1.Callback = Event1;
			if (this.eventButton2) this.eventButton2.Callback = Event2;

			yield return base.EnterAction();
		}

		/// <summary>
		///    へやのなまえとかで，整数しか受付られないようにするやつ
		/// </summary>
		public void AddIntegerPlus()
		{
			// Rewrites the field after each change. A lone minus sign is cleared, and a negative
			// integer is replaced by its positive value, so -12 becomes 12. Setting the text fires
			// the listener again with 12, which parses as positive and is left alone. Text that
			// does not parse as an int, such as letters or a number outside int range, stays as
			// typed.
			if (this.input != null)
			{
				this.input.onValueChanged.AddListener(
					(inputed) =>
					{
						try
						{
							if (inputed == "-")
							{
								this.SetInputString("");
							}
							else if (int.TryParse(inputed, out var num) && num < 0)
							{
								this.SetInputString((num * -1).ToString());
							}
						}
						catch
						{
						}
					}
				);
			}
		}
	}
}
