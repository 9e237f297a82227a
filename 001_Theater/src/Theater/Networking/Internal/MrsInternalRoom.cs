/*
 * Client-side model of one room: ID, name, owner, join time, member list and room parameters.
 * PlayerJoin and PlayerLeave maintain the member list, keyed by player ID. Parameters use two
 * maps. Parameter is the visible state. UpdatedParameter holds the last accepted value per key, so
 * the UpdateRoomParameter overloads return only entries whose value changed, or every given entry
 * when forceSync is set. SetRoomParameter replaces both maps at once, and ClearRoomParameter
 * empties both.
 */
using System.Collections.Generic;
using System.Linq;
using mrs;
using mrs_core;

namespace Theater.Networking.Internal
{
	public class MrsInternalRoom : MrsNetworkRoom
	{
		/// <summary>
		/// Member list. PlayerJoin keeps its IDs unique.
		/// </summary>
		public List<MrsInternalPlayer> Players { get; protected set; }

		public override ulong ID { get; protected set; }
		public override string Name { get; protected set; }
		public override uint OwnerID { get; protected set; }
		public override Dictionary<string, object> Parameter { get; protected set; }
		public override ulong JoinTime { get; protected set; }
		public int
		GetPlayerCount()
		{
			return Players.Count;
		}

		/// <summary>
		/// Change-detection baseline. It is kept apart from Parameter so that forced entries do not
		/// overwrite it.
		/// </summary>
		private Dictionary<string, object> UpdatedParameter { get; set; }

		/// <summary>
		/// joinTime defaults to 0 when the caller has no value. Every collection starts empty.
		/// </summary>
		public MrsInternalRoom(ulong id, string name, uint ownerId, ulong joinTime = 0)
		{
			ID = id;
			Name = name;
			OwnerID = ownerId;
			Players = new List<MrsInternalPlayer>();
			Parameter = new Dictionary<string, object>();
			UpdatedParameter = new Dictionary<string, object>();
			JoinTime = joinTime;
		}

		public void SetOwnerId(uint ownerPlayerId)
		{
			OwnerID = ownerPlayerId;
		}

		/// <summary>
		/// Linear search by ID. A player already present is left untouched, and null is returned,
		/// so callers must check for null before using the result.
		/// </summary>
		public MrsInternalPlayer PlayerJoin(uint id, string name, bool isSelf)
		{
			bool isContain = false;
			for (int i = 0; i < Players.Count; i++)
			{
				if (Players[i].ID == id)
				{
					isContain = true;
					break;
				}
			}

			if (!isContain)
			{
				// isSelf becomes the player's isLocal flag.
				var player = new MrsInternalPlayer(isSelf, id, name);
				Players.Add(player);
				return player;
			}
			return null;
		}

		/// <summary>
		/// Removes the first player with this ID. An unknown ID changes nothing.
		/// </summary>
		public void PlayerLeave(uint id)
		{
			for (int i = 0; i < Players.Count; i++)
			{
				if (Players[i].ID == id)
				{
					Players.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Both maps get identical contents, so updating a key right afterwards with the same value
		/// is reported as unchanged.
		/// </summary>
		public void SetRoomParameter(ref Dictionary<string, object> parameter)
		{
			Parameter.Clear();
			UpdatedParameter.Clear();

			foreach (KeyValuePair<string, object> x in parameter)
			{
				Parameter.Add(x.Key, x.Value);
				UpdatedParameter.Add(x.Key, x.Value);
			}
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public Dictionary<string, object> UpdateRoomParameter(string key, object value, bool forceSync = false)
		{
			var outParameter = new Dictionary<string, object>();
			UpdateRoomParameter(key, value, ref outParameter, forceSync);
			return outParameter;
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public bool UpdateRoomParameter(string key, object value, ref Dictionary<string, object> outParameter, bool forceSync = false)
		{
			{
				// not null, not different client parameter setting
				bool result = false;

				// find parameter by key
				if (UpdatedParameter.ContainsKey(key))
				{
					// client -> server
					if (UpdatedParameter[key] == value)
					{
					}
					else
					{
						// Reference inequality alone is not enough, so both values are serialized
						// through Converter.ToBuffer inside one-entry Hashtables and their bytes
						// compared. Example: two separately boxed 5s serialize alike and count as
						// unchanged.
						var prevObject = new System.Collections.Hashtable { { "", UpdatedParameter[key] }, };
						var prev = Converter.ToBuffer(prevObject);
						var updatedObject = new System.Collections.Hashtable { { "", value }, };
						var updated = Converter.ToBuffer(updatedObject);
						if (prev.GetData().SequenceEqual(updated.GetData()))
						{

						}
						else
						{
							result = true;
						}
					}
				}
				else
				{
					// A key missing from the baseline, for example after ClearRoomParameter, is
					// always a change.
					result = true;
				}


				if (result)
				{
					UpdatedParameter[key] = value;
				}

				// Unchanged entries go out only when forced. A key already present in outParameter
				// makes Add throw.
				if (result || forceSync)
				{
					outParameter.Add(key, value);
				}

			}

			// Copies every outParameter entry, including caller-supplied ones, into the visible
			// map. The return value is always true.
			foreach (KeyValuePair<string, object> x in outParameter)
			{
				Parameter[x.Key] = x.Value;
			}

			return true;
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public Dictionary<string, object> UpdateRoomParameter(Dictionary<string, object> parameter, bool forceSync = false)
		{
			var outParameter = new Dictionary<string, object>();
			UpdateRoomParameter(parameter, ref outParameter, forceSync);
			return outParameter;
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public bool UpdateRoomParameter(Dictionary<string, object> parameter, ref Dictionary<string, object> outParameter, bool forceSync = false)
		{
			// Applies the single-key rules to each entry in turn. Example: baseline {a:1}, input
			// {a:1, b:2} yields {b:2}, or both entries with forceSync.
			foreach (var pair in parameter)
			{
				// not null, not different client parameter setting
				bool result = false;

				// find parameter by key
				if (UpdatedParameter.ContainsKey(pair.Key))
				{
					// client -> server
					if (UpdatedParameter[pair.Key] == pair.Value)
					{
					}
					else
					{
						var prevObject = new System.Collections.Hashtable { { "", UpdatedParameter[pair.Key] }, };
						var prev = Converter.ToBuffer(prevObject);
						var updatedObject = new System.Collections.Hashtable { { "", pair.Value }, };
						var updated = Converter.ToBuffer(updatedObject);
						if (prev.GetData().SequenceEqual(updated.GetData()))
						{

						}
						else
						{
							result = true;
						}
					}
				}
				else
				{
					result = true;
				}

				if (result)
				{
					UpdatedParameter[pair.Key] = pair.Value;
				}

				if (result || forceSync)
				{
					outParameter.Add(pair.Key, pair.Value);
				}
			}

			foreach (KeyValuePair<string, object> x in outParameter)
			{
				Parameter[x.Key] = x.Value;
			}

			return true;
		}

		/// <summary>
		/// clear client player room parameter
		/// </summary>
		public void ClearRoomParameter(bool forceSync = false)
		{
			// With both maps empty, the next update of any key counts as changed.
			UpdatedParameter.Clear();
			Parameter.Clear();
		}
	}
}
