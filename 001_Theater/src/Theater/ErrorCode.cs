namespace Theater
{
    public enum ConnectErrorCode
    {
        EXCEPTION_CONNECT,
        TIMEOUT,
        CONNECTION_LIMIT_OVER,
	    SERVER_DISCONNECT,
    }

    public enum RoomErrorCode
    {
        /// <summary>
        /// CANNOT_CREATE_ROOM starts at -100, so the codes after it count upward: -99, -98 and -97.
        /// </summary>
        FAILURE = -1,              //? 에러
        CANNOT_CREATE_ROOM = -100, //방 생성할 수 없음
        ROOM_NOT_FOUND,            //방을 찾을 수 없음
		PLAYER_ALREADY_JOINED,     //플레이어가 이미 방에 있음
		PLAYER_UNJOINED,           //플레이어가 방에 없음
    }
}
