/*
 * Voice-channel object whose GuildChannel, WorldChannel, MapUpdate and PersonalChannel methods
 * each return immediately. MicVolume always reports 0, and only MicSensitive, SendType and the two
 * flags hold state.
 */
using iw;
using obvara;
using UnityEngine;

public class IWClientVoice : Mrs
{
	public const ushort MRS_OPTION = 6;

	/// <summary>
	/// 発話音量
	/// </summary>
	private int talkingThreshold_;

	public bool needReset;
	private bool isJoinedChanel;

	public ClientReceiver.ChannelType SendType { get; private set; }

	public float MicVolume
	{
		get
		{
			return 0f;
		}
	}

	/// <summary>
	/// マイク関連の項目。
	/// </summary>
	public int MicSensitive
	{
		// Reads and writes talkingThreshold_ directly, with no range enforced.
		get { return talkingThreshold_; }
		set
		{
            talkingThreshold_ = value;
		}
	}

	private void Awake()
	{
	}

	private void Update()
	{

	}

	private void OnDestroy()
	{
	}

	public void GuildChannel(ushort addr_port)
	{
		return;
	}

	public void WorldChannel(ushort[] list)
	{
		return;
	}

	public void MapUpdate(byte[] ftsv_index)
	{
		return;
	}

	public void ChannelEnd(ClientReceiver.ChannelType type)
	{}

	public void PersonalChannel(ushort addr_port)
	{
		return;
	}

	public void SendUserBroadcast(byte broadcast)
	{}

	public void SendUserPriority(ulong user_id, byte priority)
	{}
}
