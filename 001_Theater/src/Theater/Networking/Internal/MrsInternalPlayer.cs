/*
 * Holds one room member's ID, name, local flag and key/value parameters, and narrows parameter
 * updates down to the entries that really changed. Two maps share the work: m_parameter is the
 * visible state exposed through Parameter, and UpdatedParameter keeps the last value accepted per
 * key for change detection. SetPlayerParameter replaces both maps; the UpdatePlayerParameter
 * overloads test each incoming value against UpdatedParameter and return the changed or
 * force-synced entries.
 */
using System.Collections.Generic;
using System.Linq;
using mrs;
using mrs_core;

namespace Theater.Networking.Internal
{
	public class MrsInternalPlayer : MrsNetworkPlayer
	{
		public readonly bool m_isLocal;
		public override bool isLocal => m_isLocal;

		private uint m_playerId;
		public override uint ID => m_playerId;

		private string m_name = string.Empty;
		public override string Name => m_name;

		/// <summary>
		/// Last accepted value per key. Only SetPlayerParameter and updates that detect a change
		/// write to it.
		/// </summary>
		private Dictionary<string, object> UpdatedParameter { get; set; }
		private Dictionary<string, object> m_parameter = new Dictionary<string, object>();
		public override Dictionary<string, object> Parameter => m_parameter;

		public MrsInternalPlayer(bool isLocal, uint playerID, string name)
		{
			m_playerId = playerID;
			m_isLocal = isLocal;
			m_name = name;
			m_parameter = new Dictionary<string, object>();
			UpdatedParameter = new Dictionary<string, object>();
		}

		public void SetName(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// Clears both maps, then fills them with the same entries, so later updates compare
		/// against this snapshot.
		/// </summary>
		public void SetPlayerParameter(ref Dictionary<string, object> parameter)
		{
			m_parameter.Clear();
			UpdatedParameter.Clear();

			foreach (KeyValuePair<string, object> x in parameter)
			{
				m_parameter.Add(x.Key, x.Value);
				UpdatedParameter.Add(x.Key, x.Value);
			}
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public Dictionary<string, object> UpdatePlayerParameter(string key, object value, bool forceSync = false)
		{
			var outParameter = new Dictionary<string, object>();
			UpdatePlayerParameter(key, value, ref outParameter, forceSync);
			return outParameter;
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public bool UpdatePlayerParameter(string key, object value, ref Dictionary<string, object> outParameter, bool forceSync = false)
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
						// The == above compares object references, so two separately boxed equal
						// values differ there. Each value is wrapped in a one-entry Hashtable, and
						// the bytes from Converter.ToBuffer are compared instead. Example: stored
						// boxed 10 against a new boxed 10 gives equal bytes and no change; 10
						// against 11 is a change.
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
					// A key not stored yet always counts as a change.
					result = true;
				}


				if (result)
				{
					UpdatedParameter[key] = value;
				}

				// forceSync reports the entry even when it is unchanged. Add throws if the
				// caller's outParameter already holds this key.
				if (result || forceSync)
				{
					outParameter.Add(key, value);
				}

			}

			// Every entry in outParameter is copied into the visible parameters, including any
			// entry the caller placed there beforehand. The method always returns true.
			foreach (KeyValuePair<string, object> x in outParameter)
			{
				m_parameter[x.Key] = x.Value;
			}

			return true;
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public Dictionary<string, object> UpdatePlayerParameter(Dictionary<string, object> parameter, bool forceSync = false)
		{
			var outParameter = new Dictionary<string, object>();
			UpdatePlayerParameter(parameter, ref outParameter, forceSync);
			return outParameter;
		}

		/// <summary>
		/// update client player room parameter
		/// </summary>
		public bool UpdatePlayerParameter(Dictionary<string, object> parameter, ref Dictionary<string, object> outParameter, bool forceSync = false)
		{
			// Each entry follows the single-key rules. An empty input adds nothing, but any prior
			// contents of outParameter are still copied below.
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
				m_parameter[x.Key] = x.Value;
			}

			return true;
		}
	}
}
