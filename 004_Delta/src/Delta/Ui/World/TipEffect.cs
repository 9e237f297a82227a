/*
 * Runs one tip effect as three prefab phases loaded from an asset bundle package under
 * gift_effect/. Start records giver and receiver and requests the assets; CompleteLoadAsset then
 * spawns the start phase. The start phase's TipStartBase calls StartMove to spawn the moving
 * phase, and that phase's TipArrivalBase calls Receive to spawn the receive phase. The receive
 * phase's TipReceiveBase calls Finish. Spawned objects are kept in phaseObjects until Finish
 * destroys them and unregisters the effect from TipEffectManager. Positions are looked up live by
 * character uuid, falling back to those passed to Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Asset_Bundle;

namespace Delta.Ui.World
{
	public class TipEffect
	{
		public const string TipEffectFolder = "gift_effect/";

		public const string PHASE_ASSET_START = "phase_start";
		public const string PHASE_ASSET_MOVE = "phase_move";
		public const string PHASE_ASSET_RECEIVE = "phase_receive";

		private Object startAsset = null;
		private Object moveAsset = null;
		private Object receiveAsset = null;

		private Vector3 useCharacterPos = Vector3.zero;
		private Vector3 targetCharacterPos = Vector3.zero;

		private string tipEffectName;
		private string useCharacterUuid;
		private string targetCharacterUuid;

		private List<GameObject> phaseObjects = new List<GameObject>();

		public void Start(string name, string useUuid, string targetUuid, Vector3 usePos, Vector3 targetPos)
		{
			tipEffectName = name;
			useCharacterUuid = useUuid;
			targetCharacterUuid = targetUuid;
			useCharacterPos = usePos;
			targetCharacterPos = targetPos;

			string assetPath = TipEffectFolder + name;
			TipEffectManager.Instance.GetEffectAssets(assetPath, CompleteLoadAsset);
		}

		private void CompleteLoadAsset(Dictionary<string, object> objDic)
		{
			// Assets are sorted by substring match on their keys, checked in start, move, receive
			// order. A key containing several phase names goes to the first, and a later key for
			// the same phase overwrites the earlier asset.
			foreach (KeyValuePair<string, object> data in objDic)
			{
				if (data.Key.Contains(PHASE_ASSET_START))
				{
					startAsset = (Object)data.Value;
				}
				else if (data.Key.Contains(PHASE_ASSET_MOVE))
				{
					moveAsset = (Object)data.Value;
				}
				else if (data.Key.Contains(PHASE_ASSET_RECEIVE))
				{
					receiveAsset = (Object)data.Value;
				}
			}

			// Without a start asset nothing is spawned, so the later phases are never triggered.
			if (startAsset == null)
			{
				Debug.LogErrorFormat("[TipEffect] none asset startAsset <{0}>", tipEffectName);
				return;
			}

			Transform parentTransform = GameMenu.UseTipController.GetCharacterTransform(useCharacterUuid);
			Vector3 usePos = GetUseCharacterPosition();
			Vector3 targetPos = GetTargetCharacterPosition();
			Quaternion lookRot = GameMenu.UseTipController.GetLookRotation(usePos, targetPos);
			GameObject phaseObject = null;

			// When the giver's transform is found, the start phase is parented to it and follows
			// that character; otherwise it is placed at the giver's position in world space.
			if (parentTransform != null)
			{
				phaseObject = Object.Instantiate(startAsset, parentTransform.position , lookRot, parentTransform) as GameObject;
			}
			else
			{
				phaseObject = Object.Instantiate(startAsset, usePos, lookRot) as GameObject;
			}

			if (phaseObject != null)
			{
				TipStartBase tipStart = phaseObject.GetComponent<TipStartBase>();
				if (tipStart != null)
				{
					tipStart.Initialize(StartMove);
				}

				phaseObjects.Add(phaseObject);
			}
		}

		public void StartMove()
		{
			if (moveAsset == null)
			{
				Debug.LogErrorFormat("[TipEffect] none asset moveAsset");
				return;
			}

			Vector3 usePos = GetUseCharacterPosition();
			Vector3 targetPos = GetTargetCharacterPosition();
			Quaternion lookRot = GameMenu.UseTipController.GetLookRotation(usePos, targetPos);

			GameObject phaseObject = Object.Instantiate(moveAsset, usePos, lookRot) as GameObject;
			if (phaseObject != null)
			{
				TipMoveBase tipMove = phaseObject.GetComponent<TipMoveBase>();
				if (tipMove != null)
				{
					// The move and arrival components receive the position method itself rather
					// than a value, so each reads the target's current position when it needs it.
					tipMove.Initialize(GetTargetCharacterPosition);
				}
				TipArrivalBase tipArrival = phaseObject.GetComponent<TipArrivalBase>();
				if (tipArrival != null)
				{
					tipArrival.Initialize(Receive, GetTargetCharacterPosition);
				}

				phaseObjects.Add(phaseObject);
			}
		}

		public void Receive()
		{
			if (receiveAsset == null)
			{
				Debug.LogErrorFormat("[TipEffect] none asset receiveAsset");
				return;
			}

			Vector3 usePos = GetUseCharacterPosition();
			Vector3 targetPos = GetTargetCharacterPosition();
			Quaternion lookRot = GameMenu.UseTipController.GetLookRotation(usePos, targetPos);
			// The receive phase appears at the receiver's position, still facing from giver to
			// receiver.
			GameObject phaseObject = Object.Instantiate(receiveAsset, targetPos, lookRot) as GameObject;
			if (phaseObject != null)
			{
				TipReceiveBase tipReceive = phaseObject.GetComponent<TipReceiveBase>();
				if (tipReceive != null)
				{
					tipReceive.Initialize(Finish);
				}

				phaseObjects.Add(phaseObject);
			}
		}

		public void Finish()
		{
			foreach (GameObject obj in phaseObjects)
			{
				Object.Destroy(obj);
			}

			TipEffectManager.Instance.FinishTipEffect(this);
		}

		/// <summary>
		/// Returns the giver's live position, or the position passed to Start when
		/// GetCharacterPosition reports false.
		/// </summary>
		public Vector3 GetUseCharacterPosition()
		{
			Vector3 pos = Vector3.zero;
			if (!GameMenu.UseTipController.GetCharacterPosition(useCharacterUuid, ref pos))
			{
				pos = useCharacterPos;
			}
			
			return pos;
		}

		public Vector3 GetTargetCharacterPosition()
		{
			Vector3 pos = Vector3.zero;
			if (!GameMenu.UseTipController.GetCharacterPosition(targetCharacterUuid, ref pos))
			{
				pos = targetCharacterPos;
			}
			
			return pos;
		}
	}
}
