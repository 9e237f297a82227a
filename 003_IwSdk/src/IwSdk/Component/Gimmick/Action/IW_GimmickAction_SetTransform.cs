/*
 * Transform action that stores a target Transform, a target position, rotation and scale, and
 * flags for which of them to use. It can also keep a snapshot of the receivers' starting
 * transforms. RegistInitialTransform fills three parallel lists, one entry per receiver in
 * receiver order, and GetInitial later reads the entry at a receiver index. So registration must
 * run before GetInitial can return true, and both do nothing unless useInitializePosition_ is set.
 */
using System.Collections.Generic;

using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetTransform
	//
	//  @brief       ギミックアクション群の「位置・回転・拡縮操作」操作コンポーネント
	//               受信者の transform関連の操作

	public class IW_GimmickAction_SetTransform : IW_GimmickActionCluster
	{
		[SerializeField]	private string	clientFunctionName_ = "";			// クラスインスタンスにアクセスできる関数名

		[SerializeField]	bool			usePosition_  = true;
		[SerializeField]	Transform		targetTransform_ = null;
		[SerializeField]	Vector3			targetPosition_ = Vector3.zero;
		[SerializeField]	bool			useRotation_  = true;
		[SerializeField]	Quaternion		targetRotation_ = Quaternion.identity;
		[SerializeField]	Vector3			targetScale_ = Vector3.one;
		[SerializeField]	bool			useInitializePosition_ = false;
		[SerializeField]	bool			useLossyScale_ = false;
		[SerializeField]	bool			useScale_ = false;

		/// <summary>
		/// Parallel lists built by RegistInitialTransform: index i in each list belongs to
		/// receiver_[i]. All three stay null until registration runs with useInitializePosition_
		/// set.
		/// </summary>
		List<Vector3>		initialPositions_ = null;
		List<Quaternion>	initialQuaternions_ = null;
		List<Vector3>		initialScales_ = null;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public string ClientFunctionName
		{
			get { return clientFunctionName_; }
			set { clientFunctionName_ = value; }
		}
		public Transform TargetTransform
		{
			get { return targetTransform_; }
		}
		public Vector3 TargetPosition
		{
			get { return targetPosition_; }
		}
		public Quaternion TargetRotation
		{
			get { return targetRotation_; }
		}
		public Vector3 TargetScale
		{
			get { return targetScale_; }
		}
		public bool UsePosition
		{
			get { return usePosition_; }
		}
		public bool UseRotation
		{
			get { return useRotation_; }
		}
		public bool UseScale
		{
			get { return useScale_; }
		}
		public bool UseLossyScale
		{
			get { return useLossyScale_; }
		}

		//-------------------------------------------------------------------
		// アクセサ
		//-------------------------------------------------------------------
		public void SetTargetPosition( Vector3 pos )
		{
			targetPosition_ = pos;
		}
		public void SetTargetRotation( Quaternion quat )
		{
			targetRotation_ = quat;
		}
		public void SetTargetScale( Vector3 scale )
		{
			targetScale_ = scale;
		}
		public bool GetInitial( int receiverAssign, out Vector3 pos, out Quaternion quat, out Vector3 scale ) 
		{
			// The outputs default to zero position, identity rotation and unit scale, and the
			// caller gets these whenever false is returned.
			pos = Vector3.zero;
			quat = Quaternion.identity;
			scale = Vector3.one;

			// Fails when the option is off, the receiver list is null, or the index is outside 0
			// to Count-1. For example, with 3 receivers an index of 3 returns false.
			if ( useInitializePosition_ && receiver_ != null && 0 <= receiverAssign && receiverAssign < receiver_.Count ) {
				// The lists are required too, so calling this before RegistInitialTransform
				// returns false even for a valid index.
				if ( initialPositions_ != null && initialQuaternions_ != null && initialScales_ != null ) {
					pos		= initialPositions_[ receiverAssign ];
					quat	= initialQuaternions_[ receiverAssign ];
					scale   = initialScales_[ receiverAssign ];
					return true;
				}
			}

			return false;
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetTransform;
		}

		//-------------------------------------------------------------------
		protected override void OnReset()
		{
			base.OnReset();
		}
		//=============================================================================
		//	初期値登録
		//=============================================================================
		public void RegistInitialTransform()
		{
			if ( receiver_ != null && useInitializePosition_ )
			{
				// Each call makes fresh lists, so a second registration replaces the earlier
				// snapshot rather than appending to it.
				initialPositions_  = new List<Vector3>();
				initialQuaternions_= new List<Quaternion>();
				initialScales_     = new List<Vector3>();

				for ( int i=0 ; i < receiver_.Count ; ++i ) {
					Vector3 pos		= Vector3.zero;
					Quaternion quat = Quaternion.identity;
					Vector3 scale   = Vector3.one;

					GameObject obj = receiver_[i];
					// A null receiver still gets an entry holding the default values, which keeps
					// the lists aligned with the receiver indices.
					if ( obj != null )
					{
						// Position and rotation are world-space but scale is local, so GetInitial
						// returns that mix.
						pos 		= obj.transform.position;
						quat 		= obj.transform.rotation;
						scale 		= obj.transform.localScale;
					}
					initialPositions_.Add( pos );
					initialQuaternions_.Add( quat );
					initialScales_.Add( scale );
				} 
			}
		}
	}
}
