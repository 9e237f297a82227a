/*
 * Keeps a static registry of synchronized gimmick components: each instance adds itself in Awake
 * and removes itself in OnDestroy, and callers find one by UUID or entity ID. Each instance holds
 * an ordered list of action types with a byte size for each, from which it works out where each
 * action's data sits in a packed sync payload. When no sizes were recorded, sizes come from
 * IW_GimmickActionCluster instead. Positions are turned into integers in tenths of a unit, and the
 * holder and entity ID setters fire per-instance callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Collections;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick
{
	public class IW_GimmickSynchronize : MonoBehaviour
	{
		/// <summary>
		/// Registry of live instances; Clear destroys their objects and empties it.
		/// </summary>
		protected static List<IW_GimmickSynchronize> syncs = new List<IW_GimmickSynchronize>();
		/// <summary>
		/// Maps a sync to its parent; the first mapping for a key stays, because AddDynamicRelation
		/// skips keys already present.
		/// </summary>
		protected static Dictionary<IW_GimmickSynchronize, IW_GimmickSynchronize>
														dynamicRelation = new Dictionary<IW_GimmickSynchronize, IW_GimmickSynchronize>();

		public delegate bool IsHolderDelegate(IW_GimmickSynchronize sync);
		public delegate void SynchronizeDelegate(IW_GimmickSynchronize sync);
		/// <summary>
		/// These static hooks are null unless some other code assigns them; this class never sets
		/// them.
		/// </summary>
		public static IsHolderDelegate IsHolder;
		public static SynchronizeDelegate SetHolder;
		public static SynchronizeDelegate ReleaseHolder;
		public SynchronizeDelegate OnHolderChanged;
		public SynchronizeDelegate OnEntityIDChanged;

		/// <summary>
		/// actions_ stays sorted by enum value, and eachByte_[i] is the size of actions_[i];
		/// AddAction keeps the two lists aligned.
		/// </summary>
		[SerializeField, ReadOnly]
		private List<IW_GimmickActionType> actions_ = new List<IW_GimmickActionType>();
		[SerializeField, ReadOnly]
		private List<int> eachByte_ = new List<int>();

		[SerializeField, ReadOnly]
		private ulong uuid_;
		[SerializeField, ReadOnly]
		private int totalByte_;

		[SerializeField]
		private Vector3 initialPosition_ = Vector3.zero;                    // (0,0,0)	
		public Vector3 InitialPosition
        {
            get { return initialPosition_; }
            set { initialPosition_ = value; }
        }

		[SerializeField]
		private Quaternion initialQuaternion_ = Quaternion.identity;        // (identity)
		public Quaternion InitialQuaternion
        {
            get { return initialQuaternion_; }
            set { initialQuaternion_ = value; }
        }

		[SerializeField, ReadOnly]
		private ulong EntityID_;
		[SerializeField, ReadOnly]
		private int initX_;
		[SerializeField, ReadOnly]
		private int initY_;
		[SerializeField, ReadOnly]
		private int initZ_;

		/// <summary>
		/// Per-action timestamps; GetExecuteTime reads a type that was never set as 0.
		/// </summary>
		Dictionary<IW_GimmickActionType, long> executeTime_ = new Dictionary<IW_GimmickActionType, long>();

		[SerializeField]
		bool requestHolderGlobal_ = false;
		/// <summary>
		/// グローバルに holderはこのCharacterだけにしてください
		/// させてくださいリクエスト
		/// </summary>
		public bool RequestHolderGlobal
		{
			get { return requestHolderGlobal_; }
			set { requestHolderGlobal_ = value; }
		}

		public long GetExecuteTime(IW_GimmickActionType tp)
		{
			long v;
			if( executeTime_.TryGetValue(tp, out v))
			{
				return v;
			}
			else
			{
				return 0;
			}
		}
		public void SetExecuteTime(IW_GimmickActionType tp, long val)
		{
			executeTime_[tp] = val;
		}

		public ulong UUID
		{
			get { return uuid_; }
			set { uuid_ = value; }
		}

		public int TotalByte
		{
			get { return totalByte_; }
		}

		public int InitX
		{
			get { return initX_; }
			set { initX_ = value; }
		}

		public int InitY
		{
			get { return initY_; }
			set { initY_ = value; }
		}

		public int InitZ
		{
			get { return initZ_; }
			set { initZ_ = value; }
		}

		public ulong EntityID
		{
			get { return EntityID_; }
			set
			{
				EntityID_ = value;
				if( OnEntityIDChanged != null ) { OnEntityIDChanged(this); }
			}
		}

		private bool isSet_;

		public bool IsSet
		{
			get { return isSet_; }
			set { isSet_ = value; }
		}

		private ulong _holderID;

		public ulong HolderID
		{
			get
			{
				return _holderID;
			}
			set
			{
				_holderID = value;
				// The field is updated before the callback runs, so handlers see the new hex text,
				// e.g. 255 becomes "ff".
				checkHolderId = _holderID.ToString("x");
				if( OnHolderChanged != null ) { OnHolderChanged(this); }
			}
		}
		public string checkHolderId = "";

		public long ServerSetTime
		{
			get; set;
		}

		public long ServerAccessTime
		{
			get; set;
		}

		public List<IW_GimmickActionType> ActionTypes
		{
			get { return actions_; }
		}

		public List<int> EachByte
		{
			get { return eachByte_; }
		}

		public static List<IW_GimmickSynchronize> SyncList
		{
			get { return IW_GimmickSynchronize.syncs; }
		}

		public ulong CreateCharacterID
		{
			get; set;
		}

		public static IW_GimmickSynchronize GetSynchronizeByUUID(ulong uuid)
		{
			// If two registered syncs share a UUID, SingleOrDefault throws
			// InvalidOperationException; a UUID of 0 never matches and gives null.
			return IW_GimmickSynchronize.syncs.SingleOrDefault(s => (s.UUID == uuid && uuid != 0));
		}

		public static IW_GimmickSynchronize GetSynchronizeByEntityID(ulong entityid)
		{
			return IW_GimmickSynchronize.syncs.SingleOrDefault(s => (s.EntityID == entityid && entityid != 0));
		}

		public static void ConvertNearcastPosition(Transform t, ref int x, ref int y, ref int z)
		{
			if( t != null ){
				ConvertNearcastPosition(t.position.x, t.position.y, t.position.z, ref x, ref y, ref z);
			}else{
				// A null transform gives the origin.
				x = y = z = 0; 
			}
		}

		public static void ConvertNearcastPosition(Vector3 pos, ref int x, ref int y, ref int z)
		{
			ConvertNearcastPosition(pos.x, pos.y, pos.z, ref x, ref y, ref z);
		}

		public static void ConvertNearcastPosition( float posX, float posY, float posZ, ref int x, ref int y, ref int z)
		{
			// Scales by 10 and truncates toward zero, so 1.27 becomes 12 and -1.27 becomes -12.
			x = (int)(posX * 10.0f);
			y = (int)(posY * 10.0f);
			z = (int)(posZ * 10.0f);
		}

		// ここに来るときには手元のロケーションをdataとして持っているが
		// それを上記ロケーションでinitPositionに置き換えるのは、
		// キャラが手に持ったりした時に手元になるのでダメ。そのためにinitial位置を持う。
		public static SyncType AddSynchronize<SyncType>(GameObject obj)
			where SyncType : IW_GimmickSynchronize
		{
			// Unity's bool conversion is also false for an object that has been destroyed.
			if (obj)
			{
				SyncType sync = obj.GetComponent<SyncType>();
				if (sync == null)
				{
					sync = obj.AddComponent<SyncType>();
				}

				// The init coordinates are written straight into the fields and replace any
				// earlier values, even when the component already existed.
				ConvertNearcastPosition(obj.transform, ref sync.initX_, ref sync.initY_, ref sync.initZ_);

				return sync;
			}
			else
			{
				return default(SyncType);
			}
		}

		public static void Clear()
		{
			foreach (IW_GimmickSynchronize s in syncs)
			{
				if (s && s.gameObject)
				{
					// Unity defers Destroy to the end of the frame, so OnDestroy's removal does
					// not change the list while this loop runs.
					GameObject.Destroy(s.gameObject);
				}
			}
			syncs.Clear();
		}

		public static void AddDynamicRelation(IW_GimmickSynchronize sync, IW_GimmickSynchronize parant)
		{
			if ((sync != null) && (parant != null) && !dynamicRelation.ContainsKey(sync))
			{
				dynamicRelation.Add(sync, parant);
			}
		}

		public static IW_GimmickSynchronize GetDynamicRelation(IW_GimmickSynchronize sync)
		{
			// sync must not be null, because Dictionary.ContainsKey throws on a null key.
			if (dynamicRelation.ContainsKey(sync))
			{
				return dynamicRelation[sync];
			}
			else
			{
				return null;
			}
		}

		public virtual void SetupSynchronize()
		{
		}

		protected virtual void Awake()
		{
			// A subclass that overrides Awake must call base.Awake, or it is never registered.
			CheckInList();
		}

		public void CheckInList()
		{
			if (!syncs.Contains(this))
			{
				syncs.Add(this);
			}
		}

		void OnDestroy()
		{
			syncs.Remove(this);
			dynamicRelation.Remove(this);
		}

		public void ResetAction()
		{
			actions_.Clear();
			eachByte_.Clear();
			totalByte_ = 0;
		}

		public void AddAction(IW_GimmickActionType type, int size)
		{
			// A type already present is ignored, and its size is not added again.
			if (actions_.IndexOf(type) < 0)
			{
				actions_.Add(type);
				// Example: types 1 and 3 with sizes [4,8], then add type 2 with size 2. After
				// sorting the types are [1,2,3], type 2 is found at index 1, and the sizes become
				// [4,2,8] with a total of 14.
				actions_.Sort();

				for (int i = 0; i < actions_.Count; ++i)
				{
					if (actions_[i] == type)
					{
						eachByte_.Insert(i, size);
						break;
					}
				}

				totalByte_ += size;
			}
		}

		public UInt16 GetOffset(IW_GimmickActionType type)
		{
			UInt16 ret = 0;
			// This sums the sizes of the entries that come before the type; with [4,2,8], type 3
			// starts at offset 6. A type that is absent returns the sum of all sizes, and a sum
			// over 65535 wraps.
			if (eachByte_.Count > 0)
			{
				for (int i = 0; i < actions_.Count; ++i)
				{
					if (actions_[i] == type)
					{
						break;
					}
					ret += (UInt16)eachByte_[i];
				}
			}
			else
			{
				// This branch runs when no per-action sizes were recorded.
				foreach (IW_GimmickActionType s in actions_)
				{
					if (s == type)
					{
						break;
					}
					ret += (UInt16)IW_GimmickActionCluster.GetSynchroDataSize(s);
				}
			}

			return ret;
		}

		public UInt16 GetEachSize(IW_GimmickActionType type)
		{
			UInt16 ret = 0;
			if (eachByte_.Count > 0)
			{
				for (int i = 0; i < actions_.Count; ++i)
				{
					// A type that is not in the list leaves ret at 0.
					if (actions_[i] == type)
					{
						ret = (UInt16)eachByte_[i];
						break;
					}
				}
			}
			else
			{
				foreach (IW_GimmickActionType s in actions_)
				{
					if (s == type)
					{
						ret = (UInt16)IW_GimmickActionCluster.GetSynchroDataSize(s);
						break;
					}
				}
			}

			return ret;
		}

		public IW_GimmickActionType GetTypeByOffset(UInt16 offset)
		{
			UInt16 size = 0;
			if (eachByte_.Count > 0)
			{
				for (int i = 0; i < actions_.Count; ++i)
				{
					// This returns a type only when the offset falls exactly at the start of an
					// entry; with [4,2,8], offset 4 gives type 2, while 5 or any offset of 14 or
					// more gives None.
					if (size == offset)
					{
						return actions_[i];
					}
					size += (UInt16)eachByte_[i];
				}
			}
			else
			{
				foreach (IW_GimmickActionType s in actions_)
				{
					if (size == offset)
					{
						return s;
					}
					size += (UInt16)IW_GimmickActionCluster.GetSynchroDataSize(s);
				}
			}

			return IW_GimmickActionType.None;
		}

	}
}
