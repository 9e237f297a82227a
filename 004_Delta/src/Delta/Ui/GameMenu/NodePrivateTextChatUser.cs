/*
 * Fills one row of the private text chat user list and opens that user's private chat log when the
 * row's right button is pressed. SetInfo checks whether the user is still in the room; if not, it
 * dims the row and tags the name. It also connects the row's badge Text to the user's unread badge
 * controller. OnClickRight finds the Private tab in the chat log pile-up menu, points the direct
 * chat log and its logger at this user and presses that tab.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Core.Language;
using UnityEngine.UI;
using Delta.Core.Utility;
using Import.MsgPack;
using System;
using Delta.Network.RealTime;

namespace Delta.Ui.GameMenu
{
	public class NodePrivateTextChatUser : NodeBase
	{
		/// <summary>
		/// Values the caller passes to SetInfo; SetInfo overwrites isOnline on the passed object.
		/// </summary>
		public class ProfileInfo
		{
			public string name = "";
			public string uuId = "";
			public RoomInfoManager.AuthorityType authority = RoomInfoManager.AuthorityType.None;
			public bool isOfficial = false;
			public bool isOnline = false;
			public bool isVisibleVoiceChatMode = false;
		}

		[SerializeField]
		public UserBaseInfoDisplayController userBaseInfoDisplayController;
				
		[SerializeField]
		public Button buttonLeft;
		[SerializeField]
		public Button buttonRight;

		[SerializeField]
		public Text badgeText;

		[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NODEPROFILESMALL))]
		private Text[] localizeTexts = null;

		public void SetInfo(ProfileInfo info)
		{
			// フレンド情報を取得する前にユーザーが退室している可能性を検知
			// ユーザがルーム内に存在しているかを判定
			info.isOnline = SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistJoinUser(info.uuId);
			// A user who has left gets a suffix after their name; an online user gets none.
			string suffix = info.isOnline ? "" : " (退席中)";
	        userBaseInfoDisplayController.Setup(info.name, info.uuId, suffix);
			// UserIdListInfo を受け取るまで false でいい
			userBaseInfoDisplayController.isOnline = info.isOnline;
			// オンラインメンバーなら色合いを変えておく
			if (info.isOnline)
			{
				GetComponent<Image>().color = Color.white;
			}
			else
			{
				GetComponent<Image>().color = Color.gray;
			}

			// Each call resets the badge, left button and right button to a fixed state, and a
			// badge controller, if one is found, then receives this row's badge Text and is
			// refreshed.
			badgeText.transform.parent.gameObject.SetActive(false);
			buttonLeft.gameObject.SetActive(false);
			buttonRight.gameObject.SetActive(true);

			// 未読チェック
			var key = MainMenu.Instance.badgeManager.MakeKey(info.uuId);
			var controller = MainMenu.Instance.badgeManager.GetBadgeController(key);
			if (controller != null)
			{
				controller.text = badgeText;
				controller.Update();
			}
		}

		public void OnClickLeft()
		{
		}

		public void OnClickRight()
		{
	        PileupTabMenu pileupTabMenu = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.None).GetComponent<PileupTabMenu>();
	        // Only the first tab flagged Private is used; if there is none, the click does
	        // nothing.
	        foreach (UiPileupTab tab in pileupTabMenu.pileupTabs)
	        {
	            if (tab.pileupTabFlag == PileupTabFlag.Private)
	            {
	                // UiRTDirectTextChatLog内で未読バッジ更新・死活チェック
	                SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.SetUserUUID(userBaseInfoDisplayController.uuid, userBaseInfoDisplayController.name);
	                SingletonMonoBehaviour<RTPrivateLogLogger>.Instance.ReadSaveRTPrivateLogLoggerData(userBaseInfoDisplayController.uuid);
	                
	                pileupTabMenu.OnPressTab(tab);
	                // Resets Unity's input state after the tab switch so the same press is not
	                // read again.
	                Input.ResetInputAxes();
	                break;
	            }
	        }
		}
	}
}
