namespace Theater
{
    /// <summary>
    /// Chooses which group of players a kick applies to.
    /// </summary>
    public enum KickTarget
	{
        KickAll,
		KickAudience,
		KickPlayers,
	}

	public enum RPCTarget
	{
	    All,
        Others,
        LimitedPlayer,
        Host,
        AllViaServer,
        AllInSession,
        OthersInSession,
        AllInSessionViaServer,
        AllBuffered,
        OthersBuffered,
        AllViaServerBuffered,
        AllInSessionBuffered,
        OthersInSessionBuffered,
        AllInSessionViaServerBuffered,
        LimitedRoom,
	}

    /// <summary>
    /// Chooses who receives voice data: all clients, everyone in the session, chosen players, or
    /// everyone in a given room.
    /// </summary>
    public enum VoiceStream
	{
        BROADCAST,                  // 같은 클라이언트 전체가 실행되고 있는 모든 어플리케이션에 방송
        BROADCAST_INSESSION,        // 같은 클라이언트 전체가 실행되고 있는 모든 어플리케이션에 방송 (세션 내의 모두)
        MULTICAST_PLAYER,           // 지정된 플레이어 
        MULTICAST_ROOM,             // 지정 된 방 안의 모두
	}
}
