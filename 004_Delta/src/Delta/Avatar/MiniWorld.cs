/*
 * Places pooled marker objects in the world, one per entity id, grounded by a downward raycast and
 * optionally following a tracked object. DistantSymbolManager takes symbols from an ObjectPool and
 * keeps them in a dictionary by id. DistantSymbol follows its target in LateUpdate; when that
 * target is destroyed it calls back DestroySymbol, which returns it to the pool and drops the
 * entry. Initialize must run before CreateSymbol, because without a pool CreateSymbol logs an
 * error and returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Core;
using Delta.Network.RealTime;
using Delta.VtClient;
using Delta.Network.RealTime.Event;
using System;
using MEC;
using IWSDK.DataManager;
using IWSDK.Dtos.Place;
using Newtonsoft.Json;
using Cinemachine;

namespace Delta.Avatar
{
	public class DistantSymbol : MonoBehaviour
	{
		[SerializeField]
		private GameObject symbolPrefab;

		private GameObject symbolObject;

		private GameObject trackedObject;
		private ulong entityId;
		private Action<ulong> OnTrackedObjectLost;
		private Vector3 trackPosOffset = Vector3.zero;
		public bool tracking { get; private set; }

		private void Awake()
		{
			if (symbolObject == null && symbolPrefab != null)
			{
				symbolObject = Instantiate(symbolPrefab, this.transform);
			}

			// The default lost-target action destroys this object; SetTrackingMode replaces or
			// clears it.
			OnTrackedObjectLost = (ulong eid) =>
			{
				if (this.gameObject != null)
				{
					Destroy(this.gameObject);
				}
			};
		}

		/// <summary>
		/// LateUpdate moves the symbol after that frame's Update calls have moved targets.
		/// </summary>
		private void LateUpdate()
		{
			if (this.tracking)
			{
				// A destroyed target compares equal to null; tracking is switched off first so the
				// callback fires once.
				if (trackedObject == null)
				{
					this.tracking = false;
					if (OnTrackedObjectLost != null)
					{
						OnTrackedObjectLost(entityId);
					}
				}
				else
				{
					// Example: a target at (2,0,5) with offset (0,2,0) puts the symbol at (2,2,5).
					transform.position = trackedObject.transform.position + trackPosOffset;
				}
			}
		}

		public void SetTrackingMode(ulong entityID, GameObject trackingTarget, Vector3 posOffset, Action<ulong> targetLostCallback)
		{
			// A null target stops any previous tracking.
			if (trackingTarget == null)
			{
				tracking = false;
				trackedObject = null;
				OnTrackedObjectLost = null;
				return;
			}

			this.entityId = entityID;
			trackedObject = trackingTarget;
			trackPosOffset = posOffset;
			tracking = true;
			OnTrackedObjectLost = targetLostCallback;
		}
	}

	public class DistantSymbolManager : SingletonMonoBehaviour<DistantSymbolManager>
	{
		private const int SYMBOL_POOL_INIT_NUM = 5;
        private const int SYMBOL_POOL_MAX_NUM = 30;
		private static readonly string DISTANT_SYMBOL_PREFAB_PATH = "Prefab/DistantSymbol/DistantSymbol";

		public static readonly Vector3 VEC3ZERO = Vector3.zero;

		private Dictionary<ulong, DistantSymbol> symbolObjects = new Dictionary<ulong, DistantSymbol>();

		private GameObject symbolOrigin;
		private ObjectPool symbolPool;

		protected override void Awake()
		{
			base.Awake();
		}

		public void Initialize()
		{
			if (this.symbolOrigin == null)
			{
				this.symbolOrigin = Resources.Load<GameObject>(DISTANT_SYMBOL_PREFAB_PATH);
			}

			if (symbolPool == null)
			{
                GameObject obj = new GameObject("SymbolPool");
                if (obj)
                {
                    obj.transform.SetParent(this.transform, false);
                    this.symbolPool = obj.AddComponent<ObjectPool>();
                    this.symbolPool.targetObject = this.symbolOrigin;
                    this.symbolPool.poolObjectNum = SYMBOL_POOL_INIT_NUM;
                    this.symbolPool.poolObjectNumLimit = SYMBOL_POOL_MAX_NUM;
                    this.symbolPool.CreatePool();
                }
			}
		}

		/// <summary>
		/// Tears down the pool and every registered symbol; since symbolPool is nulled, Initialize
		/// can build a new pool afterwards.
		/// </summary>
		public void Destroy()
		{
			if (symbolPool != null)
			{
				symbolPool.StopPoolCoroutines();
				symbolPool.DestroyPoolObjects();
				Destroy(symbolPool.gameObject);
				symbolPool = null;
			}

			if (symbolObjects != null)
			{
				foreach (var kv in symbolObjects)
				{
					DistantSymbol symbol = kv.Value;

					if (symbol != null)
					{
						Destroy(symbol.gameObject);
					}
				}

				symbolObjects.Clear();
			}
		}

		public GameObject CreateSymbol(ulong entityID, Vector3 pos, Quaternion rot, GameObject trackedObject, Vector3 trackPosOffset)
		{
			// One symbol per id: an existing one is returned to the pool before the new one is
			// taken.
			if (HasSymbol(entityID))
			{
				DestroySymbol(entityID);
			}

			GameObject symbolObject = symbolPool?.GetObject(true, this.transform);
			DistantSymbol symbol = symbolObject?.GetComponent<DistantSymbol>();
			// A null pool or a pooled object without DistantSymbol ends here, and the object is
			// destroyed rather than returned.
			if (symbol == null)
			{
				Debug.LogError("DistantSymbolManager.CreateSymbol> Failed to create symbol entityID=" + entityID);

				if (symbolObject != null)
				{
					UnityEngine.Object.Destroy(symbolObject);
				}

				return null;
			}

            const float adjustY = 1.0f;
            int mask = ~(1 << LayerMask.NameToLayer("Delta_Player"));
            RaycastHit hit;
            // Cast from 1 unit above pos, ignoring the player layer and triggers. On a hit only y
            // changes, e.g. pos (5,2,3) over ground at 0.4 becomes (5,0.4,3); with no hit pos is
            // kept.
            if (Physics.Raycast(pos + Vector3.up * adjustY, Vector3.down, out hit, float.MaxValue, mask, QueryTriggerInteraction.Ignore))
            {
                pos.y = hit.point.y;
            }
            symbolObject.transform.position = pos;
			symbolObject.transform.rotation = rot;

			if (trackedObject != null)
			{
				symbol.SetTrackingMode(entityID, trackedObject, trackPosOffset, DestroySymbol);
			}
			else
			{
				// A null target clears tracking left on a reused pooled object.
				symbol.SetTrackingMode(entityID, null, trackPosOffset, null);
			}
			
			// Add cannot throw on a duplicate here, since any existing id was removed above.
			symbolObjects.Add(entityID, symbol);

			return symbolObject;
		}

		/// <summary>
		/// Unknown ids are ignored; symbols are released to the pool rather than destroyed.
		/// </summary>
		public void DestroySymbol(ulong entityID)
		{
			if (!HasSymbol(entityID))
			{
                return;
            }

			GameObject symbolObject = symbolObjects[entityID]?.gameObject;
			if ( symbolObject != null )
				symbolPool?.ReleasePool(symbolObject);

            symbolObjects.Remove(entityID);
		}

		public DistantSymbol FindSymbol(ulong entityID)
		{
			if (!HasSymbol(entityID))
			{
				return null;
			}

			return symbolObjects[entityID];
		}

		public bool HasSymbol(ulong entityID)
		{
			return symbolObjects.ContainsKey(entityID);
		}

		public void SetSymbolPosition(ulong entityID, Vector3 pos)
		{
			DistantSymbol symbol = FindSymbol(entityID);

			// Tracked symbols are skipped because LateUpdate would overwrite the position.
			if (symbol != null && symbol.tracking)
			{
				return;
			}

			Transform symbolTransform = symbol?.transform;

			if (symbolTransform != null)
			{
				symbolTransform.position = pos;
			}
		}
    }
}
