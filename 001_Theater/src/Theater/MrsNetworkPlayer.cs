/*
 * Abstract description of a player in a room: whether it is local, its numeric ID, its name and
 * its key-value parameters.
 */
using System.Collections.Generic;

namespace Theater
{
    /// <summary>
    /// プレイヤー
    /// </summary>
    public abstract class MrsNetworkPlayer
    {

        public abstract bool isLocal { get; }

        public abstract uint ID { get; }

        public abstract string Name { get; }

        public abstract Dictionary<string, object> Parameter { get; }
    }
}
