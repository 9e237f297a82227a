/*
 * Tracks, per server entity id, whether an entity is lost, whether it needs re-querying and when
 * its last query result arrived, and sends queries through IWClient.Instance. EntityLost flags an
 * entity. InsideNearcast clears the lost flag and re-queries when the flag is set and the last
 * result is older than QUERY_TIME, or when the id is unknown. Pending ids and gimmicks stay in
 * lists, so a query is not resent until QueryResult or EntityRemove clears them. Entity id 0 means
 * none and is ignored.
 */
using System.Collections.Generic;
using IwSdk.Component.Gimmick;
using UnityEngine;

/// <summary>
/// エンティティの更新状態追跡と再問合せ
/// </summary>
public class IWEntityQuery
{
	private const double QUERY_TIME = 3.0f;
	private static volatile Object lockObj = new Object();
	private static Dictionary<ulong, EntityState> states = new Dictionary<ulong, EntityState>();
	private static List<IW_GimmickSynchronize> gimmickQuery = new List<IW_GimmickSynchronize>();
	private static List<ulong> entityQuery = new List<ulong>();

	private class EntityState
	{
		public bool IsLost { get; set; }
		public bool NeedQuery { get; set; }
		public double LastUpdateTime { get; set; }
	}

	/// <summary>
	/// エンティティをロスト状態にする
	/// </summary>
	/// <param name="entityID"></param>
	public static void EntityLost(ulong entityID)
	{
		if (entityID == 0) return;

		EntityState state = null;
		lock (lockObj)
		{
			if (states.ContainsKey(entityID))
			{
				state = states[entityID];
			}
			else
			{
				state = new EntityState();
				states.Add(entityID, state);
			}
		}

		state.IsLost = true;
		state.NeedQuery = true;
	}

	public static bool IsEntityLost(ulong entityID)
	{
		lock (lockObj)
		{
			if (states.ContainsKey(entityID))
			{
				return states[entityID].IsLost;
			}
		}
		return false;
	}

	public static void QueryEntity(ulong entityID)
	{
		if (entityID == 0 || entityQuery.Contains(entityID)) return;

		IWClient.Instance.QueryEntity(entityID);
		entityQuery.Add(entityID);
	}

	/// <summary>
	/// エンティティを問合せする
	/// EntityIDを知っている場合はそれで、知らない場合はUUIDで
	/// </summary>
	/// <param name="gimmick"></param>
	public static void QueryEntity(IW_GimmickSynchronize gimmick)
	{
		if (gimmick == null) return;
		// A holder-synchronized gimmick that already has an entity id is never queried here.
		if (gimmick.EntityID > 0 && gimmick is IW_HolderSynchronize) return;

		if (gimmick.EntityID > 0)
		{
			QueryEntity(gimmick.EntityID);
		}
		else
		{
			// Without an entity id, UUID is the only key. The gimmick object itself is stored as
			// pending, and UUID 0 sends nothing.
			if (gimmick.UUID > 0 && !gimmickQuery.Contains(gimmick))
			{
				IWClient.Instance.QueryEntityByUUID(gimmick.UUID);
				gimmickQuery.Add(gimmick);
			}
		}
	}

	public static void QueryResult(ulong entityID, ulong UUID)
	{
		if (entityID == 0) return;

		entityQuery.Remove(entityID);
		// Gimmicks are matched by either id, since one queried by UUID had no entity id when it
		// was added.
		gimmickQuery.RemoveAll(x => x.EntityID == entityID || x.UUID == UUID);

		EntityState state = null;
		lock (lockObj)
		{
			if (states.ContainsKey(entityID))
			{
				state = states[entityID];
			}
			else
			{
				state = new EntityState();
				states.Add(entityID, state);
			}
		}

		state.IsLost = false;
		state.NeedQuery = false;
		state.LastUpdateTime = IWTime.CurrentTime;
	}

	//エリアキャストを送信してきたエンティティIDをもとに、問い合わせ待機
	public static void InsideNearcast(ulong entityID)
	{
		lock (lockObj)
		{
			if (states.ContainsKey(entityID))
			{
				EntityState state = states[entityID];
				state.IsLost = false;
				// Example: LastUpdateTime 10.0 and CurrentTime 13.5 give 3.5 > QUERY_TIME, so a
				// query goes out, while at 12.0 it waits. An entity flagged lost before any result
				// has LastUpdateTime 0, so it is queried at the first nearcast once CurrentTime
				// passes 3.0.
				if (state.NeedQuery && (IWTime.CurrentTime - state.LastUpdateTime > QUERY_TIME))
				{
					QueryEntity(entityID);
				}
			}
			else
			{
				QueryEntity(entityID);
			}
		}
	}

	public static void EntityRemove(ulong entityID)
	{
		lock (lockObj)
		{
			if (states.ContainsKey(entityID))
			{
				states.Remove(entityID);
			}
		}

		entityQuery.Remove(entityID);
		gimmickQuery.RemoveAll(x => x.EntityID == entityID);
	}

	public static void Clear()
	{
		lock (lockObj)
		{
			states.Clear();
		}

		gimmickQuery.Clear();
		entityQuery.Clear();
	}
}
