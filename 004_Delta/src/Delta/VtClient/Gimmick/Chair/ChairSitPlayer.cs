/*
 * Matches avatars to chairs for the local player by horizontal distance. Chairs are registered
 * through AddChairList once Awake has emptied the inspector list. Every check sets both heights to
 * zero and counts a match when distance * 2.2 is below average (0.75), that is, closer than about
 * 0.34 units. GetNearbyChair returns the first chair near one player. GetSitPlayerList pairs other
 * avatars whose Animator has IsOnChair set with the chairs they are near. GetOtherPlayerSitCheck
 * tells whether a seated other player occupies a chair.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using IwSdk.Component.Gimmick.Gadget;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Device;
using Delta.Avatar;

namespace Delta.VtClient.Gimmick.Chair
{
	[System.Serializable]
	public class ChairSitPlayer
	{
		[Header( "座っているプレイヤー" )]
		public MunObjSync player = null;

		[Header( "座られている椅子" )]
		public IW_Chair chair = null;
	}

	/// <summary>
	/// ローカルプレイヤーの椅子を管理するマネージャー
	/// </summary>
	public class LocalChairManager : SingletonMonoBehaviour<LocalChairManager>
	{
		/// <summary>
		/// 全ての椅子のリスト
		/// </summary>
		[Header( "全ての椅子のリスト" )]
		[SerializeField]
		private List<IW_Chair> chairs = new List<IW_Chair>();

		/// <summary>
		/// Match threshold compared against distance * 2.2 in every search below.
		/// </summary>
		private float average = 0.75f;

		private static float searchTime = 1f;

		private float seconds = LocalChairManager.searchTime;

		/// <summary>
		/// Any chair added through AddChairList before Awake runs is dropped here.
		/// </summary>
		private void Awake()
		{
			this.chairs.Clear();
		}

		/// <summary>
		/// For each chair, first switches its BoxCollider on, then off again if any listed player
		/// is within the threshold of posGetObject_. A chair without posGetObject_ keeps its
		/// collider enabled.
		/// </summary>
		private void ChairSearch( List<GameObject> players )
		{
			for ( int i = 0; i < this.chairs.Count; i++ )
			{
				GameObject posObject = this.chairs[ i ]?.posGetObject_;
				BoxCollider boxCollider = this.chairs[ i ]?.GetComponent<BoxCollider>();
				if ( boxCollider != null && !boxCollider.enabled )
				{
					boxCollider.enabled = true;
				}
				if ( posObject == null ) continue;
				foreach ( GameObject obj in players )
				{
					Vector3 position = posObject.transform.position;
					Vector3 position2 = obj.transform.position;
					// Zeroing both heights leaves only horizontal separation. For example, chair
					// at (1,0,1) and player at (1.2,1.7,1.1) gives 0.224, times 2.2 is 0.49, which
					// is below 0.75, so it is a match.
					position.y = ( position2.y = 0f );
					if ( Vector3.Distance( position, position2 ) * 2.2f < this.average )
					{
						if ( boxCollider != null && boxCollider.enabled )
						{
							boxCollider.enabled = false;
						}
					}
				}
			}
		}

		public void AddChairList( IW_Chair chair )
		{
			this.chairs.Add( chair );
		}

		/// <summary>
		/// Returns chairs in list order, so the first chair in range wins. Returns null when player
		/// or its avatarObj is null, or when no chair is near.
		/// </summary>
		public IW_Chair GetNearbyChair( MunObjSync player )
		{
			if ( player != null )
			{
				for ( int i = 0; i < this.chairs.Count; i++ )
				{
					GameObject posObject = this.chairs[ i ]?.posGetObject_;
					if ( !( posObject == null ) && !( player.avatarObj == null ) )
					{
						Vector3 position = posObject.transform.position;
						Vector3 position2 = player.avatarObj.transform.position;
						position.y = ( position2.y = 0f );
						if ( Vector3.Distance( position, position2 ) * 2.2f < this.average )
						{
							return this.chairs[ i ];
						}
					}
				}
			}
			return null;
		}

		public List<ChairSitPlayer> GetSitPlayerList()
		{
			List<ChairSitPlayer> list = new List<ChairSitPlayer>();
			Transform otherList = OtherAvatarManager.Instance.OtherList.transform;
			if ( otherList != null )
			{
				List<MunObjSync> sitPlayers = new List<MunObjSync>();
				foreach ( object obj in otherList )
				{
					MunObjSync munObjSync = ( (Transform)obj )?.GetComponent<MunObjSync>();
					if ( munObjSync != null && munObjSync.avatarObj != null )
					{
						// Stays null when the avatar has no Animator, and such avatars are
						// skipped.
						bool? flag = munObjSync.avatarObj?.GetComponentInChildren<Animator>()?.GetBool( "IsOnChair" );
						if ( flag != null && flag.Value )
						{
							sitPlayers.Add( munObjSync );
						}
					}
				}
				// One player near two chairs yields two entries, and one chair with two nearby
				// players also yields two.
				for ( int i = 0; i < this.chairs.Count; i++ )
				{
					GameObject posObject = this.chairs[ i ]?.posGetObject_;
					if ( posObject == null ) continue;
					foreach ( MunObjSync sitPlayer in sitPlayers )
					{
						Vector3 position = posObject.transform.position;
						Vector3 position2 = sitPlayer.avatarObj.transform.position;
						position.y = ( position2.y = 0f );
						if ( Vector3.Distance( position, position2 ) * 2.2f < this.average )
						{
							list.Add( new ChairSitPlayer
							{
								player = sitPlayer,
								chair = this.chairs[ i ]
							} );
						}
					}
				}
			}
			return list;
		}

		public bool GetOtherPlayerSitCheck( IW_Chair chair )
		{
			bool result = false;
			Transform otherList = OtherAvatarManager.Instance.OtherList.transform;
			if ( chair != null && otherList != null )
			{
				foreach ( Transform other in otherList )
				{
					// Only others whose child MunObjSync reports isOnChair are tested.
					bool? isOnChair = other?.GetComponentInChildren<MunObjSync>()?.isOnChair;
					if ( isOnChair != null && isOnChair.Value )
					{
						Vector3? vector = chair.posGetObject_?.transform?.position;
						// A missing chair or other position falls back to Vector3.zero before the
						// distance test.
						Vector3 chairPos = ( ( vector != null ) ? vector.GetValueOrDefault() : Vector3.zero );
						vector = other?.transform?.position;
						Vector3 otherPos = ( ( vector != null ) ? vector.GetValueOrDefault() : Vector3.zero );
						chairPos.y = ( otherPos.y = 0f );
						if ( Vector3.Distance( chairPos, otherPos ) * 2.2f < this.average )
						{
							result = true;
							break;
						}
						// If the transform is not close enough, tests the last received avatar
						// point from a MunObjSync on the object itself. Either hit returns true at
						// once.
						vector = other?.GetComponent<MunObjSync>()?.RecvLastAvatarPoint;
						otherPos = ( ( vector != null ) ? vector.GetValueOrDefault() : Vector3.zero );
						chairPos.y = ( otherPos.y = 0f );
						if ( Vector3.Distance( chairPos, otherPos ) * 2.2f < this.average )
						{
							result = true;
							break;
						}
					}
				}
			}
			return result;
		}
	}
}
