/*
 * Receive handlers for server messages. Each recv_ method either forwards its arguments unchanged
 * to a static delegate field that other code assigns, or acts directly on IWClient, its Voice
 * object, WaitingLineManager, VideoSelector and the other managers named in recv_world_message.
 * Except for recv_pong, the delegate forwarders wrap the call in try/catch and log any exception
 * with Debug.LogError. A failing handler, or an unassigned delegate raising
 * NullReferenceException, is therefore logged instead of thrown. Chat and world payloads arrive as
 * UTF-8 bytes and are decoded here before dispatch.
 */
using System;
using UnityEngine;

using Delta.Core.Utility;
using Delta.VtClient.Gimmick;
using iw;
using obvara;
using Delta.EditMode;
using Delta.Network.Container;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.Ui.GameMenu;
using Delta.WaitingLine;

/// <summary>
/// イワクラからデータを受け取る時に呼ばれる関数をまとめたデリゲートをここに列挙する 
/// </summary>
public class ClientReceiver : Mrs
{
	/// <summary>
	/// Each delegate's parameter list matches the recv_ method that invokes it, and co is handed
	/// through unchanged from the caller.
	/// </summary>
	public delegate void EntityCreateResultDelegate(System.IntPtr co, System.UInt64 server_eid, double create_time, System.UInt16 len);
	public delegate void EntityHolderDelegate(System.IntPtr co, System.UInt64 server_eid, System.UInt64 holder_eid);
	public delegate void EntityPositionDelegate(System.IntPtr co, System.UInt64 server_eid, Int32 x, Int32 y, Int32 z);
	public delegate void EntityQueryDelegate(System.IntPtr co, System.UInt64 server_eid, System.UInt64 uuid, System.UInt64 holder_eid, Int32 et, byte[] data);
	public delegate void EntityRemoveNotifyDelegate(System.IntPtr co, System.UInt64 server_eid);
	public delegate void EntityUpdateDelegate(System.IntPtr co, System.UInt64 server_eid, System.UInt16 offset, byte[] data);
	public delegate void JoinResultDelegate(System.IntPtr co, iw.ResultCode result_code, System.UInt64 entity_id);
	public delegate void PongDelegate(System.IntPtr co, float send_time, double current_time);
	public delegate void RoomNotifyDelegate(System.IntPtr co, System.UInt64 user_id);
	public delegate void SystemMessageDelegate(System.IntPtr co, System.UInt16 type, byte[] data);
	public delegate void UnicastDelegate(System.IntPtr co, System.UInt64 from_user_id, System.UInt64 from_entity_id, ushort offset, byte[] data);

	/// <summary>
	/// 入室完了通知を受け取る関数.
	/// </summary>
	public static JoinResultDelegate join_result;

	/// <summary>
	/// エンティティ更新を受け取る関数.
	/// </summary>
	public static EntityUpdateDelegate entity_update;

	/// <summary>
	/// エンティティポジションを受け取る関数.
	/// </summary>
	public static EntityPositionDelegate entity_position;

	/// <summary>
	/// ユニキャスト通知を受け取る関数.
	/// </summary>
	public static UnicastDelegate unicast_result;

	/// <summary>
	/// エンティティクエリ結果を受け取る関数.
	/// </summary>
	public static EntityQueryDelegate entity_query;

	/// <summary>
	/// エンティティ所持者を受け取る関数.
	/// </summary>
	public static EntityHolderDelegate entity_holder;

	/// <summary>
	/// エンティティ生成結果を受け取る関数.
	/// </summary>
	public static EntityCreateResultDelegate entity_create_result;

	/// <summary>
	/// エンティティ削除を受け取る関数.
	/// </summary>
	public static EntityRemoveNotifyDelegate entity_remove_notify;

	/// <summary>
	/// システムメッセージを受け取る関数.
	/// </summary>
	public static SystemMessageDelegate sys_msg;

	/// <summary>
	/// ユーザー入室通知を受け取る関数.
	/// </summary>
	public static RoomNotifyDelegate join_notify;

	/// <summary>
	/// ユーザー退室通知を受け取る関数.
	/// </summary>
	public static RoomNotifyDelegate leave_notify;

	/// <summary>
	/// ping応答を受け取る関数
	/// </summary>
	public static PongDelegate pong;

	/// <summary>
	/// Values 0, 1 and 2 line up with the byte type that recv_tchat_result and recv_tchat_limit
	/// cast directly; a byte outside that range gives an enum value with no name rather than an
	/// error.
	/// </summary>
	public enum ChannelType
	{
		C_WORLD,
		C_GUILD,
		C_PERSONAL
	}

	/// <summary>
	/// Forwards the join outcome to join_result. The try/catch keeps an exception from the handler,
	/// or from an unassigned join_result, inside this method and logs it.
	/// </summary>
	public static void recv_join_result(System.IntPtr co, iw.ResultCode result_code, System.UInt64 entity_id)
	{
		try
		{
			join_result(co, result_code, entity_id);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	/// <summary>
	/// Same forwarding pattern as recv_join_result; offset and data pass through untouched, so
	/// decoding the bytes at that offset is left to entity_update.
	/// </summary>
	public static void recv_entity_update(System.IntPtr co, System.UInt64 server_eid, System.UInt16 offset, byte[] data)
	{
		try
		{
			entity_update(co, server_eid, offset, data);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	/// <summary>
	/// x, y and z arrive as Int32 and are forwarded without conversion; any scaling to world units
	/// is up to entity_position.
	/// </summary>
	public static void recv_entity_position(System.IntPtr co, System.UInt64 server_eid, Int32 x, Int32 y, Int32 z)
	{
		try
		{
			entity_position(co, server_eid, x, y, z);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_entity_create_result(System.IntPtr co, System.UInt64 server_eid, double create_time, System.UInt16 len)
	{
		try
		{
			entity_create_result(co, server_eid, create_time, len);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_entity_remove_notify(System.IntPtr co, System.UInt64 server_eid)
	{
		try
		{
			entity_remove_notify(co, server_eid);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_sys_msg(System.IntPtr co, System.UInt16 type, byte[] data)
	{
		try
		{
			sys_msg(co, type, data);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_join_notify(System.IntPtr co, System.UInt64 user_id)
	{
		try
		{
			join_notify(co, user_id);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_leave_notify(System.IntPtr co, System.UInt64 user_id)
	{
		try
		{
			leave_notify(co, user_id);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_entity_holder(System.IntPtr co, System.UInt64 server_eid, System.UInt64 holder_eid)
	{
		try
		{
			entity_holder(co, server_eid, holder_eid);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	/// <summary>
	/// No try/catch surrounds this call, so an exception from pong, including one from an
	/// unassigned pong, reaches the caller.
	/// </summary>
	public static void recv_pong(System.IntPtr co, float send_time, double current_time)
	{
		pong(co, send_time, current_time);
	}

	public static void recv_entity_query_result(System.IntPtr co, System.UInt64 server_eid, System.UInt64 uuid, System.UInt64 holder_eid, Int32 et, byte[] data)
	{
		try
		{
			entity_query(co, server_eid, uuid, holder_eid, et, data);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_unicast_result(System.IntPtr co, System.UInt64 from_user_id, System.UInt64 from_entity_id, ushort offset, byte[] data)
	{
		try
		{
			unicast_result(co, from_user_id, from_entity_id, offset, data);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_guild_mixing(System.IntPtr co, ushort addr_port)
	{
		Debug.Log("recv_guild_mixing: " + addr_port);
		// The ?. means that when IWClient.Voice is null only the log line above takes effect.
		IWClient.Voice?.GuildChannel(addr_port);
	}

	public static void recv_mixing_addr(System.IntPtr co, UInt16[] list)
	{
		IWClient.Voice?.WorldChannel(list);
	}

	public static void recv_map_update(System.IntPtr co, byte[] ftsv_index)
	{
		IWClient.Voice?.MapUpdate(ftsv_index);
	}

	/// <summary>
	/// Accepts the request without any check: it records the asking user as the current chat
	/// partner, then replies RESULTCODE_SUCCESS with the asker's id and the local UserID. Without
	/// an IWClient instance no reply is sent at all.
	/// </summary>
	public static void recv_pchat_ask(System.IntPtr co, ulong userID)
	{
		Debug.Log("recv_pchat_ask: " + userID);
		if (IWClient.InstanceExist)
		{
			IWClient.Instance.CurrentChatUserID = userID;
			iw.Client.send_pchat_ask_result(co, iw.ResultCode.RESULTCODE_SUCCESS, userID, IWClient.Instance.UserID);
		}
	}

	public static void recv_pchat_request_fail(System.IntPtr co)
	{
		Debug.Log("recv_pchat_request_fail");
		// Without an IWClient instance the failure is only logged.
		if (IWClient.InstanceExist)
		{
			IWClient.Instance.OnPersonalVoiceFail();
		}
	}

	public static void recv_pchat_request_result(System.IntPtr co, ushort addr_port)
	{
		Debug.Log("recv_pchat_request_result: " + addr_port);
		IWClient.Voice?.PersonalChannel(addr_port);
	}

	public static void recv_pchat_stop_result(System.IntPtr co)
	{
		Debug.Log("recv_pchat_stop_result");
		if (IWClient.InstanceExist)
		{
			IWClient.Instance.OnPersonalVoiceStop();
		}
	}

	/// <summary>
	/// Decodes data as UTF-8, passes it through WordChecker.SplitFieldString and keeps only the
	/// first field. If the split returns null or an empty array, the message stays empty, but
	/// OnChat is still invoked with it.
	/// </summary>
	public static void recv_tchat_result(System.IntPtr co, ulong userID, byte type, byte[] data)
	{
		try
		{
			string message = "";
			var encode = new System.Text.UTF8Encoding(false);
			if (encode != null)
			{
				var split = WordChecker.SplitFieldString(encode.GetString(data));
				if (split != null)
				{
					message = split.Length > 0 ? split[0] : string.Empty; // 入力チェック後の文書を取得する
				}
			}
			ChannelType channelType = (ChannelType)type;

			IWClient.OnChat?.Invoke(userID, channelType, message);//デリゲート処理
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	/// <summary>
	/// period and times are forwarded as raw bytes; what they measure is left to OnChatLimit
	/// subscribers.
	/// </summary>
	public static void recv_tchat_limit(System.IntPtr co, byte type, byte period, byte times)
	{
		try
		{
			ChannelType channelType = (ChannelType)type;
			Debug.Log("ChatLimit: " + channelType + " p: " + period + " t: " + times);
			IWClient.OnChatLimit?.Invoke(channelType, period, times);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError(e);
		}
	}

	public static void recv_get_serial_number_result(System.IntPtr co, System.UInt64 serial_number)
	{
		Debug.Log("待機列用の整理券番号を取得しました : " + serial_number);
		// The number goes straight to WaitingLineManager.Instance with no try/catch around it.
		WaitingLineManager.Instance.ReceiveReferenceID(serial_number);
	}

	/// <summary>
	/// ワールド通知を受け取った時に呼ばれる関数
	/// </summary>
	public static void recv_world_message(System.IntPtr co, ushort type, byte[] data)
	{
		// The whole payload is decoded before the switch, so every case receives text, either
		// passed on as is or parsed by JsonUtility.
		var encode = new System.Text.UTF8Encoding(false);	//エンコードクラス作成.
		string message = encode.GetString(data);
		Debug.Log("ワールド通知を受け取りました : " + type + " , " + message);

		// Dispatches on type. 0, 2, 4 and 5 go to VideoSelector, with 4 and 5 sharing
		// OnReloadLowLatency. 1 passes tchatUuid to MainScene.Instance.DeleteLog, 6 goes to
		// GimmickSettingPopup, 7 applies a ranking board and 8 a speaker-area edit. 10 and 11 go
		// to ShareContentManager. Other values, such as 3 or 9, are only logged. No try/catch
		// here, so a JSON parse error propagates to the caller.
		switch (type)
		{
			case 0:
				VideoSelector.OnReloadLocal(message);
				break;
			case 1:
				// JsonUtility.FromJson fills only fields whose names match the JSON keys, here
				// tchatUuid.
				WorldMessageData worldMessage = JsonUtility.FromJson<WorldMessageData>(message);
				MainScene.Instance.DeleteLog(worldMessage.tchatUuid);
				break;
			case 2:
				VideoSelector.ReceiveMessage(message);
				break;
			case 4:
			case 5:
				VideoSelector.OnReloadLowLatency(message);
				break;
			case 6:
				GimmickSettingPopup.OnChangeThumbnailAction(message);
				break;
			case 7:
				MissionRankingCreate ranking = JsonUtility.FromJson<MissionRankingCreate>(message);
				IW_BridgeGimmick.instance.ApplyWorldRankingBoard(ranking.key, ranking.list);
				break;
			case 8:
				NotSpeakerAreaRTResponse speakerArea = JsonUtility.FromJson<NotSpeakerAreaRTResponse>(message);
				EditModeManager.Instance.ReceiveNotSpeakerAreaEdit(speakerArea);
				break;
			case 10:
				ShareContentManager.OnChangePdfPageRegist(message);
				break;
			case 11:
				ShareContentManager.OnChangePdfPageReset(message);
				break;
		}
	}

	public static void recv_mixed_voice(System.IntPtr co, byte type, uint seqnum, byte[] data)
	{
	}
	
	///--------------------ここからストリーム音声----------------------------

	public static void recv_channel_result(System.IntPtr co, obvara.ResultCode result, ulong user_id, byte type, ulong id)
	{
	}

	public static void recv_mute_result(System.IntPtr co, obvara.ResultCode result, ulong user_id, byte mute)
	{
	}

	public static void recv_user_priority_result(System.IntPtr co, obvara.ResultCode result, uint role, byte priority)
	{
	}

	public static void recv_voice_radius_result(System.IntPtr co, obvara.ResultCode result, float radius)
	{
	}

	/// <summary>
	/// Target type for case 1 of recv_world_message; its field name must match the JSON key
	/// tchatUuid.
	/// </summary>
	[SerializeField]
	private class WorldMessageData
	{
		public string tchatUuid;
	}

	[SerializeField]
	private class VideoMessageData
	{
	}
}
