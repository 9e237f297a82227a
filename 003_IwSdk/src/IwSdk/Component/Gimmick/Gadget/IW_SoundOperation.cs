/*
 * Forwards playback requests for an IW_Sound to one static callback shared by all instances. Play,
 * Stop, Pause, Next and Prev each pass this object's IW_GimmickSynchronize, the target sound and
 * the matching eSET_TYPE. Each call is skipped unless both the target and the callback are set.
 * Awake reserves synchronized data for a SetSound action when a synchronizer is attached. OnReset
 * creates a trigger cluster of type None whose action cluster has this GameObject as its receiver.
 */
using UnityEngine;


using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;

namespace IwSdk.Component.Gimmick.Gadget
{
	/// <summary>
	/// ギミックオペレーション
	/// </summary>
	public class IW_SoundOperation : IW_GimmickBase
	{
		
		[SerializeField] public IW_Sound operationTargetSound_;

		public delegate void SoundOperationFunc(IW_GimmickSynchronize sync,IW_Sound gmk,IW_Sound.eSET_TYPE type);

		/// <summary>
		/// This field is static, so setting OperationFunc on any instance replaces the callback for
		/// all of them. It cannot be read back.
		/// </summary>
		static SoundOperationFunc soundOperationFunc;
		public static SoundOperationFunc OperationFunc {
			set { soundOperationFunc = value; }
		}

		bool IsOperation { get {
			return operationTargetSound_ != null && soundOperationFunc != null;
		} }

		void Awake()
		{
			var sync = GetComponent<IW_GimmickSynchronize>();
			if ( sync != null ) {
				sync.AddAction(IwSdk.Common.Constant.IW_GimmickActionType.SetSound,IW_GimmickActionCluster.GetSynchroDataSize(IwSdk.Common.Constant.IW_GimmickActionType.SetSound));
			}
		}

		protected override void OnReset()
		{
			base.OnReset();

			MakeTriggerCluster(IwSdk.Common.Constant.IW_GimmickTriggerType.None);

			// Index 0 is read without a check, so this relies on MakeTriggerCluster above having
			// added a trigger.
			var act = GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>().MakeActionCluster(IwSdk.Common.Constant.IW_GimmickActionType.None);
			if ( act != null ) {
				act.AddReceiver(gameObject);
			}

		}

		public void Play()   {
			if ( IsOperation ) {
				// If no synchronizer is attached, GetComponent gives null, and the callback
				// receives that null unchanged.
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSound_,IW_Sound.eSET_TYPE.PLAY);
			}
		}
		public void Stop()   {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSound_,IW_Sound.eSET_TYPE.STOP);
			}
		}
		public void Pause()  {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSound_,IW_Sound.eSET_TYPE.PAUSE);
			}
		}
		public void Next()   {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSound_,IW_Sound.eSET_TYPE.NEXT);
			}
		}
		public void Prev()	 {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSound_,IW_Sound.eSET_TYPE.PREV);
			}
		}

	}
}
