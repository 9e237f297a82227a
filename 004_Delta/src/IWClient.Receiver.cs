/*
 * Binds ClientReceiver's decoder callbacks to IWClient's static events and its own state handlers,
 * passes every incoming record to iw.Client's reader, and sends text chat. HookReceiver runs from
 * Awake and UnhookReceiver from OnDestroy, as the bodies of the partial methods declared in
 * IWClient.
 */
using System;
using System.Text;
using Delta.Ui.GameMenu;
using UnityEngine;
using iw;

/// <summary>
/// The parts of IWClient that go through ClientReceiver: the decoded records reach the client's
/// handlers here, and text chat, whose channels and messages ClientReceiver and the chat log define.
/// </summary>
public partial class IWClient
{
	/// <summary>
	/// Serializable holder for one chat line; systemLogtype is None unless a system message passes
	/// another type.
	/// </summary>
	[Serializable]
	public class TextChatMessage
	{
		public string uuid;
		public string text;
		public string to_uuid;
		public string send_uuid;
		public string to_name;
		public string my_name;
		public bool isSystemMessage;
		public UiRTLogNode.SystemLogtype systemLogtype;

		public TextChatMessage(string uuid, string text, string to_uuid, string send_uuid, string to_name, string my_name, bool isSystemMessage,
			UiRTLogNode.SystemLogtype systemLogtype = UiRTLogNode.SystemLogtype.None)
		{
			this.uuid = uuid;
			this.text = text;
			this.to_uuid = to_uuid;
			this.send_uuid = send_uuid;
			this.to_name = to_name;
			this.my_name = my_name;
			this.isSystemMessage = isSystemMessage;
			this.systemLogtype = systemLogtype;
		}
	}

	public delegate void ChatDelegate(ulong userID, ClientReceiver.ChannelType type, string message);
	public delegate void ChatLimitDelegate(ClientReceiver.ChannelType type, byte period, byte times);

	public static ChatDelegate OnChat;
	public static ChatLimitDelegate OnChatLimit;

	public static IWClientVoice Voice { get; private set; }

	partial void HookReceiver()
	{
		// GetComponent returns null when no IWClientVoice sits on the same GameObject, so every
		// use of Voice goes through ?.
		Voice = GetComponent<IWClientVoice>();
		// join_result, entity_remove_notify and pong are bound to instance methods because they
		// change inRoom, PlayerEntityID or Ping. The other handlers drop the connection argument
		// and raise the matching static event only when it has subscribers.
		ClientReceiver.join_result = join_result;
		ClientReceiver.join_notify = (co, user_id) => OnOtherJoinRoom?.Invoke(user_id);
		ClientReceiver.leave_notify = (co, user_id) => OnOtherDisconnected?.Invoke(user_id);
		ClientReceiver.entity_update = (co, eid, offset, data) => OnEntityUpdate?.Invoke(eid, offset, data);
		ClientReceiver.entity_position = (co, eid, x, y, z) => OnEntityPosition?.Invoke(eid, x, y, z);
		ClientReceiver.entity_holder = (co, eid, holder) => OnHolder?.Invoke(eid, holder);
		ClientReceiver.entity_query = (co, eid, uuid, holder, et, data) => OnEntityQuery?.Invoke(eid, uuid, holder, et, data);
		ClientReceiver.unicast_result = (co, user, eid, offset, data) => OnUnicastResult?.Invoke(user, eid, offset, data);
		ClientReceiver.entity_create_result = (co, eid, time, len) => OnEntityCreate?.Invoke(eid, time, len);
		ClientReceiver.entity_remove_notify = entity_remove_notify;
		ClientReceiver.sys_msg = (co, type, data) => OnSysMsg?.Invoke(type, data);
		ClientReceiver.pong = pong;
	}

	partial void UnhookReceiver()
	{
		// Only the voice reference is released; the ClientReceiver handlers stay assigned.
		Voice = null;
	}

	partial void ReadRecord(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len)
	{
		// Body of the ReadRecord hook that on_read_record calls after counting the record; it
		// passes every argument on unchanged.
		iw.Client.readRecordCallback(connection, connection_data, seqnum, options, payload_type, payload, payload_len);
	}

	partial void EndPersonalChannel()
	{
		// Closes only the personal voice channel; it does nothing when no IWClientVoice is
		// present.
		Voice?.ChannelEnd(ClientReceiver.ChannelType.C_PERSONAL);
	}

	public void TextChat(ClientReceiver.ChannelType type, string message, byte isSendAllParallelWorld = 0, bool eventAll = false)
	{
		// Chat sent outside a room is dropped silently.
		if (!inRoom)
			return;
		// UTF8Encoding(false) encodes without a byte order mark.
		var data = new UTF8Encoding(false).GetBytes(message);
		// eventAll takes precedence, and in that case isSendAllParallelWorld is not sent.
		if (eventAll)
			iw.Client.send_text_chat_event_all(conn, (byte)type, data);
		else
			iw.Client.send_text_chat(conn, (byte)type, data, isSendAllParallelWorld);
	}
}
