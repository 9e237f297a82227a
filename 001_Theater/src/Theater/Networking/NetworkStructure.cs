/*
 * Abstract read-only views of a network player and room: identity, name, ownership, join time and
 * string-keyed parameters. Implementations supply the storage, and room setters stay protected so
 * that only subclasses assign them.
 */
using System.Collections.Generic;


namespace Theater.Networking
{
	public abstract class MrsNetworkPlayer
	{
		public abstract bool isLocal { get; }
		public abstract uint ID { get; }
		public abstract string Name { get; }

		#region Room Parameter
		public abstract Dictionary<string, object> Parameter { get; }
		#endregion
	}
	
	public abstract class MrsNetworkRoom
	{
		public abstract ulong ID { get; protected set; }
		public abstract string Name { get; protected set; }
		public abstract uint OwnerID { get; protected set; }
		public abstract ulong JoinTime { get; protected set; }
  
		#region Room Parameter
        public abstract Dictionary<string, object> Parameter { get; protected set; }
		#endregion
	}
}
