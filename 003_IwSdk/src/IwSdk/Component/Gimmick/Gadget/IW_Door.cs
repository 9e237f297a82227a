/*
 * Door gimmick holding the warp target (room type, my-room id, user selection type, room code), a
 * list of allowed users, one allowed user id, spawn points and a UI type. OnReset and
 * MakeDynamicAction both build two trigger clusters in a fixed order: a None-triggered WorldChange
 * warp action first, then an OnInteract RoomDoor check action second. Both methods cache the two
 * actions in doorWarpAction_ and doorCheckAction_. SetConstructor copies the settings from another
 * door, and the two delegate fields hold result callbacks with the signatures declared at the end
 * of the class.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_Door : IW_GimmickBase
	{
		#region Inspector Variable

		/// <summary>
		/// ドアの出入りチェック方法
		/// </summary>
		[SerializeField]
		private eCheckType doorCheckType_ = eCheckType.None;

		/// <summary>
		/// ワールドのルームの種類
		/// </summary>
		[SerializeField]
		private eRoomType doorWarpRoomType_ = eRoomType.World;

		/// <summary>
		/// マイルームのルームの種類
		/// </summary>
		[SerializeField]
		private eMyRoomId doorWarpMyRoomType_ = eMyRoomId.Living;

		/// <summary>
		/// マイルーム抽選種類
		/// </summary>
		[SerializeField]
		private eMyRoomUserType doorWarpUserType_ = eMyRoomUserType.Owner;


		/// <summary>
		/// ワープ先のルームコード
		/// </summary>
		[SerializeField]
		private string doorWarpRoomCode_ = "";

		/// <summary>
		/// 通過許可ユーザーリスト
		/// </summary>
		[SerializeField]
		private List<string> doorFixedUserList_ = new List<string>();

		/// <summary>
		/// ドア通過許可ユーザーID
		/// </summary>
		[SerializeField]
		private string doorAnyUserId_ = "";

		/// <summary>
		/// リスポーンポイント指定リスト
		/// </summary>
		[SerializeField]
		private List<GameObject> spawnPoint = new List<GameObject>();

		/// <summary>
		/// ワープのアクション
		/// </summary>
		[SerializeField]
		private Action.IW_GimmickAction_WorldChange doorWarpAction_;

		/// <summary>
		/// 出入りチェックのアクション
		/// </summary>
		[SerializeField]
		private Action.IW_GimmickAction_RoomDoor doorCheckAction_;

		#endregion

		/// <summary>
		/// Success callbacks receive the door and a room id; failure callbacks receive the door, an
		/// error code and a message.
		/// </summary>
		public IW_Door.GimmickApi_Success apiSuccess_;
		public IW_Door.GimmickApi_Failed apiFailed_;

		/// <summary>
		/// ドア通過許可ユーザー
		/// </summary>
		public string DoorAnyUserId => doorAnyUserId_;

		/// <summary>
		/// マイルームの抽選種類
		/// </summary>
		public eMyRoomUserType DoorWarpUserType => doorWarpUserType_;

		/// <summary>
		/// ワープアクションの参照
		/// </summary>
		public Action.IW_GimmickAction_WorldChange ActionWorldChange => doorWarpAction_;

		/// <summary>
		/// 出入りチェックのアクションの参照
		/// </summary>
		public Action.IW_GimmickAction_RoomDoor ActionRoomDoor => doorCheckAction_;




		#region Properties.

		/// <summary>
		/// UIの種類
		/// </summary>
		public eUIType DoorUIType => doorUIType_;

		/// <summary>
		/// ドアの出入りチェックタイプ
		/// </summary>
		public eCheckType DoorCheckType => doorCheckType_;

		/// <summary>
		/// ワールドで使用するルームの種類
		/// </summary>
		public eRoomType WarpRoomType => doorWarpRoomType_;

		/// <summary>
		/// マイルームで使用するルームの種類
		/// </summary>
		public eMyRoomId WarpMyRoomId => doorWarpMyRoomType_;

		/// <summary>
		/// ワープ先のルームID
		/// </summary>
		public string WarpRoomCode { get { return doorWarpRoomCode_; } set { doorWarpRoomCode_ = value; } }

		/// <summary>
		/// チェック対象ユーザー
		/// </summary>
		public List<string> CheckUserList { get { return doorFixedUserList_; } set { doorFixedUserList_ = value; } }

		/// <summary>
		/// Returns the live list rather than a copy, so callers that change it change this door.
		/// </summary>
		public List<GameObject> SpawnPoint => spawnPoint;

		#endregion

		/// <summary>
		/// Skips missing entries and logs a warning for each. For example, three entries whose
		/// middle object was destroyed give a two-element array, because Unity's == also treats
		/// destroyed objects as null.
		/// </summary>
		public Transform[] GetSpawnPoint()
		{
			var trans = new List<Transform>();
			foreach (var sp in spawnPoint)
			{
				if (sp != null && sp.transform != null)
				{
					trans.Add(sp.transform);
				}
				else
				{
					IWLog.Warning($"Null spawn point detect.", 1ul);
				}
			}

			return trans.ToArray();
		}

		/// <summary>
		/// The case-insensitive Compare passes "Spawn" against "spawn", but the exact == test then
		/// rejects it, so only exact names are returned. A null name gives an empty array, and null
		/// entries are skipped without a warning.
		/// </summary>
		public Transform[] GetSpawnPoint(string targetName)
		{
			var trans = new List<Transform>();
			if (targetName != null)
			{
				for (var i = 0; i < spawnPoint.Count; i++)
				{
					if(spawnPoint[i] != null && spawnPoint[i].transform != null)
					{
						if(string.Compare(targetName, spawnPoint[i].name, true) == 0)
						{
							if(spawnPoint[i].name == targetName)
							{
								trans.Add(spawnPoint[i].transform);
							}
						}
					}
				}
			}

			return trans.ToArray();
		}

		#region Function

		/// <summary>
		/// リセット時に呼ばれるメソッド
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();
			doorCheckType_ = eCheckType.None;
			doorWarpRoomCode_ = "";
			// Fresh lists are assigned instead of calling Clear, so a list shared with another
			// door through SetConstructor is not emptied.
			doorFixedUserList_ = new List<string>();
			spawnPoint = new List<GameObject>();

			MakeTriggerCluster(IW_GimmickTriggerType.None, true);
			// Index 0 is taken as the warp cluster, and below index 1 as the interact cluster.
			// These indexes depend on the order of the two MakeTriggerCluster calls.
			var triggerWarp = GetTriggerList()[0];
			var clusterWarp = triggerWarp.GetComponent<IW_GimmickTriggerCluster>();
			var actionWarp = clusterWarp.MakeActionCluster(IW_GimmickActionType.WorldChange, true);
			// The as cast leaves the field null if the created action is not a WorldChange action.
			doorWarpAction_ = actionWarp as Action.IW_GimmickAction_WorldChange;

			MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
			var trigger = GetTriggerList()[1];
			var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
			var action = cluster.MakeActionCluster(IW_GimmickActionType.RoomDoor, true);
			doorCheckAction_ = action as Action.IW_GimmickAction_RoomDoor;
		}

		public void MakeDynamicAction()
		{
			// Repeats the cluster building done in OnReset without clearing any settings, and
			// passes true to every call.
			MakeTriggerCluster(IW_GimmickTriggerType.None, true);
			var triggerWarp = GetTriggerList()[0];
			var clusterWarp = triggerWarp.GetComponent<IW_GimmickTriggerCluster>();
			var actionWarp = clusterWarp.MakeActionCluster(IW_GimmickActionType.WorldChange, true);
			doorWarpAction_ = actionWarp as Action.IW_GimmickAction_WorldChange;

			MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
			var trigger = GetTriggerList()[1];
			var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
			var action = cluster.MakeActionCluster(IW_GimmickActionType.RoomDoor, true);
			doorCheckAction_ = action as Action.IW_GimmickAction_RoomDoor;
		}

		/// <summary>
		/// 指定したドアの情報を自分にコピーします
		/// </summary>
		public void SetConstructor(IW_Door door_)
		{
			// The user list and the spawn points are copied by reference, so both doors share one
			// list and an edit on one shows on the other. The cached actions and the callbacks are
			// not copied, and a null door_ throws.
			doorUIType_ = door_.doorUIType_;
			doorCheckType_ = door_.DoorCheckType;
			doorWarpRoomCode_ = door_.doorWarpRoomCode_;
			doorFixedUserList_ = door_.CheckUserList;
			doorWarpRoomType_ = door_.WarpRoomType;
			doorWarpMyRoomType_ = door_.WarpMyRoomId;
			doorWarpUserType_ = door_.DoorWarpUserType;
			doorAnyUserId_ = door_.DoorAnyUserId;
			spawnPoint = door_.SpawnPoint;
		}

		#endregion




		#region Assistance Components

		/// <summary>
		/// UIの種類
		/// </summary>
		[SerializeField]
		private eUIType doorUIType_ = eUIType.None;



		/// <summary>
		/// UIの種類
		/// </summary>
		public enum eUIType
		{
			/// <summary>
			/// ドアのアクションに伴うUIは非表示
			/// </summary>
			None,

			/// <summary>
			/// ハウジングを起動
			/// </summary>
			Housing,
		}

		/// <summary>
		/// Values: None = 0, Friend = 1, Staff = 2. Because aliases share values, a switch cannot
		/// list both names for one value, and ToString may return either name.
		/// </summary>
		public enum eCheckType
		{
			None,
			Friend,
			Staff,
			// The same values under the names the app uses.
			OnlyChecked = Friend, Other = Staff,
		}

		public enum eMyRoomId
		{
			Living,
			Bed,
		}

		/// <summary>
		/// Values: Owner = 0, Self = 1, Any = 2; RoomManager, MyRoom and Set repeat them.
		/// </summary>
		public enum eMyRoomUserType
		{
			Owner,
			Self,
			Any,
			// The same values under the names the app uses.
			Set = Any, MyRoom = Self, RoomManager = Owner,
		}

		/// <summary>
		/// World and Normal are both 0; MyRoom is 1.
		/// </summary>
		public enum eRoomType
		{
			World,
			MyRoom,
			// The same values under the names the app uses.
			Normal = World,
		}

		public delegate void GimmickApi_Success(IW_Door gmk, string roomId);
		public delegate void GimmickApi_Failed(IW_Door gmk, int errorCode, string errMsg);


		#endregion
	}
}
