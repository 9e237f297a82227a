/*
 * Lets scene logic drive an IW_Slide through one static callback. Play, Stop, Pause, Next and Prev
 * each pass this object's IW_GimmickSynchronize, the target slide and the matching eSLIDE_TYPE to
 * that callback. Each of them does nothing until both the target and the callback are set. Awake
 * reserves synchronized data for a SetSlide action when a synchronizer is attached. OnReset builds
 * an untriggered cluster whose action has this GameObject as its receiver.
 */
using UnityEngine;

using IwSdk.Common;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using Constant = IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_SlideOperation : IW_GimmickBase
	{
		
		[SerializeField] public IW_Slide operationTargetSlide_;

		public delegate void SlideOperationFunc(IW_GimmickSynchronize sync,IW_Slide gmk,IW_Slide.eSLIDE_TYPE type);

		/// <summary>
		/// This field is static, so the last value set through OperationFunc replaces the callback
		/// for every instance. There is no getter.
		/// </summary>
		static SlideOperationFunc soundOperationFunc;
		public static SlideOperationFunc OperationFunc {
			set { soundOperationFunc = value; }
		}

		bool IsOperation { get {
			return operationTargetSlide_ != null && soundOperationFunc != null;
		} }

		void Awake()
		{
			var sync = GetComponent<IW_GimmickSynchronize>();
			if ( sync != null ) {
				sync.AddAction(Constant.IW_GimmickActionType.SetSlide,IW_GimmickActionCluster.GetSynchroDataSize(Constant.IW_GimmickActionType.SetSlide));
			}
		}

		protected override void OnReset()
		{
			base.OnReset();

			MakeTriggerCluster(Constant.IW_GimmickTriggerType.None);

			// Index 0 is read without a check, so this step relies on MakeTriggerCluster above
			// having added an entry to the trigger list.
			var act = GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>().MakeActionCluster(Constant.IW_GimmickActionType.None);
			if ( act != null ) {
				act.AddReceiver(gameObject);
			}

		}

		public void Play()   {
			if ( IsOperation ) {
				// If no synchronizer is attached, GetComponent gives null, and the callback
				// receives that null as is.
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSlide_,IW_Slide.eSLIDE_TYPE.START);
			}
		}
		public void Stop()   {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSlide_,IW_Slide.eSLIDE_TYPE.STOP);
			}
		}
		public void Pause()  {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSlide_,IW_Slide.eSLIDE_TYPE.PAUSE);
			}
		}
		public void Next()   {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSlide_,IW_Slide.eSLIDE_TYPE.NEXT);
			}
		}
		public void Prev()	 {
			if ( IsOperation ) {
				soundOperationFunc(this.GetComponent<IW_GimmickSynchronize>(),operationTargetSlide_,IW_Slide.eSLIDE_TYPE.PREV);
			}
		}

	}
}
