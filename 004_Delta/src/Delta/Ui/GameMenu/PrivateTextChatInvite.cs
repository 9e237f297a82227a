/*
 * Invitation card for a private text chat request, tracked in PrivateTextChatManager's invite
 * list. Open fills the header and a small profile of the sender, and wires the button to
 * RecvRequest for that sender. Close drops the head of the manager's shared node data queue.
 * Close(string) closes only a card whose request came from the given sender, and OnDestroy removes
 * the card from the manager's list.
 */
using Delta.Core.Utility;
using Delta.Network;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class PrivateTextChatInvite : ReceiveInviteRequestBase
	{
		private void OnDestroy()
		{
			// The loop stops right after Remove because changing a List while enumerating it would
			// throw on the next step.
			foreach (PrivateTextChatInvite invite in SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getPtciList)
			{
				if (invite == this)
				{
					SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getPtciList.Remove(this);
					break;
				}
			}
		}

		public override void Open(NodeData _data)
		{
			base.Open(_data);
			if (headertext != null)
			{
				headertext.text = "プライベートメッセージ申請";
			}
			NodeProfileSmall.ProfileInfo profileInfo = new NodeProfileSmall.ProfileInfo();
			profileInfo.name = $"<color={AppConfig.OtherNameTextColor}>{_data.RoomUserInfo.name}さん</color>から\nプライベートメッセージ申請が届きました。";
			profileInfo.uuId = _data.RoomUserInfo.characterUuid;
			profileInfo.isOfficial = _data.RoomUserInfo.isOfficial;
			profileInfo.isOnline = _data.RoomUserInfo.isOnline;
			nodeProfileSmall.SetInfo(profileInfo);
			// The closure captures _data, so the button always opens the profile of the sender
			// shown on this card.
			button.AddAction(delegate
			{
				SingletonMonoBehaviour<PrivateTextChatManager>.Instance.RecvRequest(_data.PrivateTextChatLogInfo.from_uuid);
			});
		}

		public override void Close()
		{
			base.Close();
			// Removes the oldest queued entry, which is not necessarily this card's own. An empty
			// list or a null head is left untouched.
			if (SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getNodeDataList != null && SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getNodeDataList.FirstOrDefault() != null)
			{
				SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getNodeDataList.RemoveAt(0);
			}
		}

		public void Close(string from_uuid)
		{
			// Cards with no data or no log info never match, so SendAccept and SendReject can call
			// this on every card.
			if (base.myNodeData != null && base.myNodeData.PrivateTextChatLogInfo != null && from_uuid == base.myNodeData.PrivateTextChatLogInfo.from_uuid)
			{
				base.Close();
			}
		}

		public NodeData GetHeadNodeData()
		{
			NodeData result = null;
			if (SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getNodeDataList.Count > 0)
			{
				result = SingletonMonoBehaviour<PrivateTextChatManager>.Instance.getNodeDataList[0];
			}
			return result;
		}
	}
}
