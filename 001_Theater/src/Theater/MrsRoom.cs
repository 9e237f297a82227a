/*
 * Abstract room description with ID, name, owner player ID, parameters and join time, which only
 * subclasses may set. OwnerID is what MrsNetworkCore.Host looks up. RoomSettings holds a room ID,
 * safety time and scene ID.
 */
namespace Theater
{
    /// <summary>
    /// ルーム情報
    /// </summary>
    public abstract class MrsNetworkRoom
    {
        public abstract ulong ID { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract uint OwnerID { get; protected set; }
        public abstract System.Collections.Generic.Dictionary<string, object> Parameter { get; protected set; }
        public abstract ulong JoinTime { get; protected set; }
    }

    public class RoomSettings
    {
        public ulong roomId;
        public ushort safetyTime;
        public int sceneId;
    }
}
