/*
 * Drives the text chat footer node. Clicking it opens or closes a NodeTextChatInput, and a type
 * switch control chooses the chat channel used for input. The current channel is held in
 * tcInputTyp_ and shown by activating the matching typeSwitch entry and applying its frame sprite
 * to this node's Image. While input is open, the type switch button is disabled and the footer
 * button state is set; closing reverses this and moves a personal channel back to world. The
 * static ErrorSet methods turn an input error type into a localized alert popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Delta.Ui.Common;
using Delta.Core.Language;

namespace Delta.Ui.GameMenu
{
	public class NodeTextChat : NodeBase
	{
		/// <summary>
		/// Pairs an error type with a message for ErrorSet, though only the type decides which
		/// popup appears.
		/// </summary>
		public class TCInputErrorInfo
		{
			public TCInputErrorType err_typ_;
			public string err_msg_ = "";

			public TCInputErrorInfo() { }

			public TCInputErrorInfo(TCInputErrorType _typ, string _msg)
			{
				err_typ_ = _typ;
				err_msg_ = _msg;
			}
		}

		/// <summary>
		/// One entry per channel, looked up by the channel type's integer value.
		/// </summary>
		[Serializable]
		public class TCInputTypeSwitch
		{
			public string id = "";
			public GameObject btn;
			public Sprite frameImage;
		}

		/// <summary>
		/// Byte-sized; None, and any value without a case in ErrorSet, shows no popup.
		/// </summary>
		public enum TCInputErrorType : byte
		{
			None = 0,
			NGWord,
			CharactersLimit,
			EmptyMessage,
			NetworkError,
			NawConecting,
			UnImp,
			Restriction,
		}

		[SerializeField]
		private NodeTextChatInput nodeTextChatInput = null;
		public NodeTextChatInput TextChatInput { get => nodeTextChatInput; }

		[SerializeField]
		private UiColliderBase typeSwitchCol = null;
        
		[SerializeField]
		private TCInputTypeSwitch[] typeSwitch = null;

		private Button typeSwitchBtn;

		/// <summary>
		/// The current input channel; it holds the enum's zero value until ChangeInputType runs.
		/// </summary>
		private ClientReceiver.ChannelType tcInputTyp_;

		private void Awake()
		{
			var col = this.GetComponent<UiColliderBase>();
			if (col != null)
			{
				col.Initialize();
			}

			// The switch collider's button action is routed to ChangeInputType, and its Button is
			// kept so it can be disabled while input is open.
			var typegg = typeSwitchCol?.GetComponent<UiColliderBase>();
			if (typegg != null)
			{
				typegg.Initialize();
				typegg.ButtonAction = ChangeInputType;
				typeSwitchBtn = typegg.GetComponent<Button>();
			}

			// Lets the input node request a channel change through the same mapping.
			nodeTextChatInput.ChangeInputTypeNode = (type) =>
			{
				ChangeInputType(type);
				return;
			};
		}

		public override void OnClickNode()
		{
			if (nodeTextChatInput != null)
			{
				// 現在の表示状態を見て開閉させる
				if (nodeTextChatInput.ViewObject.activeSelf == false)
				{
					OpenTextChatInput(ClientReceiver.ChannelType.C_WORLD);
				}
				else
				{
					CloseTextChatInput();
				}
			}
		}

		public void OpenTextChatInput(ClientReceiver.ChannelType _typ = ClientReceiver.ChannelType.C_WORLD, ulong? _id = null)
		{
			if (nodeTextChatInput != null)
			{
				// The input node receives the current tcInputTyp_ and uses CloseTextChatInput as
				// its close callback.
				nodeTextChatInput.OpenTextChatInput(tcInputTyp_, _id, CloseTextChatInput);
			}

			// ボタンアニメーションを変更
			MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.TextChat, true);

			if (typeSwitchBtn != null)
			{
				typeSwitchBtn.interactable = false;
			}
		}

		public void CloseTextChatInput()
		{
			if (nodeTextChatInput != null)
			{
				nodeTextChatInput.CloseTextChatInput();
			}

			// A personal channel does not survive closing; it is reset to world.
			if (tcInputTyp_ == ClientReceiver.ChannelType.C_PERSONAL) { ChangeInputRoom();}

			// ボタンアニメーションを変更
			MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.TextChat, false);

			if (typeSwitchBtn != null)
			{
				typeSwitchBtn.interactable = true;
			}
		}

		private void ChangeInputRoom()
		{
			ChangeInputType(ClientReceiver.ChannelType.C_WORLD);
		}

		public void ChangeInputType(UiColliderBase uicol)
		{
			// Feeds the current channel back into the mapping: personal becomes guild, guild
			// becomes world, and world or any other channel stays as it is.
			ChangeInputType(tcInputTyp_);
		}

		private void ChangeInputType(ClientReceiver.ChannelType _typ)
		{			
			if (_typ == ClientReceiver.ChannelType.C_PERSONAL)
            {
				_typ = ClientReceiver.ChannelType.C_GUILD;
            }
			else if (_typ == ClientReceiver.ChannelType.C_GUILD)
            {
                _typ = ClientReceiver.ChannelType.C_WORLD;
            }

			tcInputTyp_ = _typ;

			// The enum value is the typeSwitch index. If the array is too short, the channel is
			// still stored but nothing visual changes.
			int _idx = (int)_typ;

			if (typeSwitch != null && typeSwitch.Length > _idx)
			{
				for (int i = 0; i < typeSwitch.Length; i++)
				{
					typeSwitch[i].btn?.SetActive(false);
				}

				typeSwitch[_idx].btn?.SetActive(true);

				var im = this.GetComponent<Image>();
				if (im) { im.sprite = typeSwitch[_idx].frameImage; }
			}
		}

		public static void ErrorSet(TCInputErrorType _errType, string _errMsg)
		{
			ErrorSet(new TCInputErrorInfo(_errType, _errMsg));
		}

		public static void ErrorSet(TCInputErrorInfo _err)
		{
			string poptyp = @"Alert";
			ErrorPopup pop = null;
			// Each known error maps to its own localized key, and every popup uses the Alert type.
			switch (_err.err_typ_)
			{
			case TCInputErrorType.NGWord:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_1", poptyp);
				break;
			case TCInputErrorType.CharactersLimit:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_2", poptyp);
				break;
			case TCInputErrorType.EmptyMessage:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_3", poptyp);
				break;
			case TCInputErrorType.NetworkError:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_4", poptyp);
				break;
			case TCInputErrorType.NawConecting:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_5", poptyp);
				break;
			case TCInputErrorType.UnImp:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_6", poptyp);
				break;
			case TCInputErrorType.Restriction:
				pop = ErrorPopup.CreateTypeLocaliz("text_system_error_nodetextchat_7", poptyp);
				break;
			}

			// Only a popup that was created gets its continue button set, with no actions.
			if (pop != null)
			{
				pop.ContinueButtonSetting(null, null);
			}
		}
	}
}
