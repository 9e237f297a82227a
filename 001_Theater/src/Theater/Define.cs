/*
 * Shared sentinel constants: zero marks an invalid room, player or identity ID, and also the
 * global owner ID.
 */
namespace Theater
{
    public static class Define
	{
        // room
        public const ulong INVALID_ROOM_ID = 0;
        
        // player
        public const uint INVALID_PLAYER_ID = 0;
		
        // owner
        public const uint GLOBAL_OWNER_ID = 0;

        // mrs identity
        public const uint INVALIED_MRSIDENTITY_ID = 0;
	}
}
