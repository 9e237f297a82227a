/*
 * Present gimmick action that records which present gimmick, box and target user to act on, plus a
 * sync mode. SetGimmick writes all three ids and makes sure the nearest IW_Present's GameObject is
 * in the receiver list. OnReset calls it with zeros and an empty user id, so a reset both clears
 * the ids and registers the parent present.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_RoomPresent
	//
	//  @brief       ギミックアクション群⑤プレゼントギミックを発火させる「ルームプレゼントギミック操作」

	public class IW_GimmickAction_RoomPresent : IW_GimmickActionCluster
	{
		/// <summary>
		/// Self and All alias Data and Open (0 and 1), so ASync takes the next value after All,
		/// which is 2.
		/// </summary>
		public enum	eSyncType
		{
			Data,
			Open,
			// The same values under the names the app uses, then a further value (ASync).
			Self = Data, All = Open, ASync,
		}

		[SerializeField]	long			presentBoxId_ = 0;
		[SerializeField]	long			presentGimmickId_ = 0;
		[SerializeField]	string			targetUserId_ = "";

		/// <summary>
		/// Not serialized, so it starts as Data on each load. It changes only through SyncType, and
		/// reset leaves it alone.
		/// </summary>
		eSyncType	syncType_ = eSyncType.Data;

		//-------------------------------------------------------------------
		public eSyncType SyncType {
			get { return syncType_; }
			set { syncType_ = value; }
		}
		public long PresentBoxId {
			get { return presentBoxId_; }
			set { presentBoxId_ = value; }
		}
		public long PresentGimmickId {
			get { return presentGimmickId_; }
			set { presentGimmickId_ = value; }
		}
		public string TargetUserId {
			get { return targetUserId_; }
			set { targetUserId_ = value; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.RoomPresent; }
		protected override void OnReset()
		{
			base.OnReset();

			SetGimmick( 0, 0, "" );
		}

		//-------------------------------------------------------------------
		public void SetGimmick( long gmkId, long boxId, string userId )
		{
			presentGimmickId_ = gmkId;
			presentBoxId_     = boxId;
			targetUserId_     = userId;

			var gmk = transform.GetComponentInParent<IW_Present>();
			// The Find check stops repeated calls from adding the same GameObject twice. With no
			// IW_Present above, the ids are still stored but no receiver is added.
			if ( gmk != null && receiver_.Find( e=>e == gmk.gameObject ) == null )
			{
				AddReceiver( gmk.gameObject );
			}
		}
	}
}
