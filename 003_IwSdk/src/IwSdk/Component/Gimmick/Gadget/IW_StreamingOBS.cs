/*
 * Drives a display that shares one set of view objects across three sources. A URL stream plays on
 * objViewMesh_ through an IW_VideoControllerBase, while camera render textures and a selfie camera
 * are shown on objViewCamera_. OnReset builds one trigger cluster with SetURL,
 * TargetTextureCameraActive and SelfieCamera actions. It then finds those actions in this object
 * or its children and points them back here so they can call the methods below. Showing a camera
 * calls EndedStreamingOBS to hide the stream mesh and stop the controller. Starting a stream hides
 * the camera screen and disables the selfie camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using Constant = IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
	/// <summary>
	/// OBS撮像機
	/// </summary>
	public class IW_StreamingOBS : IW_GimmickBase
	{
		[Serializable]
		public class CameraActiveData {
			/// <summary>
			/// Resizes datActive_ to max entries, keeping the old flags that still fit and filling
			/// new ones with false. E.g. 16 flags resized to 4 keep the first 4; resizing back to 8
			/// then adds 4 false entries. A max below 1 sets the array to null.
			/// </summary>
			public void SetActiveCount(int max){
				if ( max < 1 ) {
					datActive_ = null;
					return;
				}
				bool[] newData = new bool[max];		// 新しいデータ
				// The copy count is the shorter of the old and new lengths, or 0 when there is no
				// old array.
				int copyMax = (datActive_ == null) ? 0 : (max<datActive_.Length) ? max : datActive_.Length;
				for( int i = 0; i < copyMax ; i++ ) {
					newData[i] = datActive_[i];
				}
				datActive_ = newData;
			}

			[SerializeField] public bool[] datActive_ = new bool[16];
		}

		[SerializeField] public string                                            obsSyncURL_;
		[SerializeField] public IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL obsSendURL_;

		[SerializeField] public IwSdk.Component.Gimmick.Action.IW_GimmickAction_TargetTextureCameraActive obsCameraActive_;
		[SerializeField] public IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetSelfieCamera obsSelfieCamera_;

		[SerializeField] public IW_BaseGimmickUI obsGimmickUI_;
		[SerializeField] public List<CameraActiveData> obsCameraActiveData_;
		[SerializeField] public List<string>    obsDefaultURLs_;

		[SerializeField] public GameObject      objViewMesh_;
		[SerializeField] public GameObject      objViewMeshBG_;
		[SerializeField] public GameObject       objViewCamera_;

		IW_VideoControllerBase videoController_;
		public IW_VideoControllerBase ControllerOBS {
			get { return videoController_; }
			set { videoController_ = value; }
		}

		protected override void OnReset()
		{
			base.OnReset();

			// ギミック設定
			{
				// URL設定
				var trigger = MakeTriggerCluster(Constant.IW_GimmickTriggerType.None);
				if ( trigger != null ) {
					IW_GimmickTriggerCluster actTri = trigger.GetComponent<IW_GimmickTriggerCluster>();
					if( actTri   != null )   actTri.MakeActionCluster(Constant.IW_GimmickActionType.SetURL);
					if( actTri   != null )   actTri.MakeActionCluster(Constant.IW_GimmickActionType.TargetTextureCameraActive);
					if( actTri   != null )   actTri.MakeActionCluster(Constant.IW_GimmickActionType.SelfieCamera);
				}
			}

			// Takes the first matching action found in this object or its children, so only one
			// SetURL action is linked back.
			obsSendURL_ = this.gameObject.GetComponentInChildren<IW_GimmickAction_SetURL>();
			if ( obsSendURL_ != null ) {
				obsSendURL_.GimmickOBS = this;
			}

			obsCameraActive_ = this.gameObject.GetComponentInChildren<IW_GimmickAction_TargetTextureCameraActive>();
			if ( obsCameraActive_ != null ) {
				obsCameraActive_.TargetStreamingOBS = this;
			}
			obsSelfieCamera_ = this.gameObject.GetComponentInChildren<IW_GimmickAction_SetSelfieCamera>();
			if ( obsSelfieCamera_ != null ) {
				obsSelfieCamera_.SelfieStreamingOBS = this;
			}
		}

		// 再生開始
		public void BeginStreamingOBS(string url)
		{
			if ( objViewCamera_ != null ) {
				objViewCamera_.SetActive(false);
			}
			if ( objViewMesh_ != null ) {
				objViewMesh_.SetActive(true);
			}
			// Turns the selfie camera off while the stream is shown. The reference is kept, so
			// SetSelfieCamera can compare against it later.
			if ( selfireCamera_ != null ) {
				selfireCamera_.enabled = false;
			}

			obsSyncURL_ = url;
			if ( ControllerOBS != null ) {
				ControllerOBS.LoadUrl(obsSyncURL_);
			}
		}

		public void EndedStreamingOBS()
		{
			if ( objViewMesh_ != null ) {
				objViewMesh_.SetActive(false);
			}
			if ( ControllerOBS != null ) {
				ControllerOBS.Stop();
			}

		}

		Camera selfireCamera_ = null;

		public void SetMonitorRenderTexture(IW_GimmickAction_TargetTextureCameraActive act)
		{
			if ( act == null || act.cameras == null ) return;

			// Stops any running stream before a camera texture takes over the screen.
			EndedStreamingOBS();

			GameObject objViewScreen = objViewCamera_;
			GameObject objViewBG = objViewMeshBG_;

			// Each enabled camera with a target texture is applied in turn, so the last such
			// camera in the list sets the screen's texture and size.
			for( int i = 0 ; i < act.cameras.Count ; i++ ) {
				var cam = act.cameras[i];
				if ( cam == null ) continue;
				if ( cam.enabled == false ) continue;
				if ( objViewScreen == null ) continue;
				if ( cam.targetTexture == null ) continue;

				var mshbase = objViewScreen.GetComponent<MeshRenderer>();
				if ( mshbase != null ) {
					mshbase.material.mainTexture = cam.targetTexture;
					IW_LiveFloor.SetScreenSize( objViewScreen, objViewBG, cam.targetTexture.width, cam.targetTexture.height );
				}
			}

			if ( objViewCamera_ != null ) {
				objViewCamera_.SetActive(true);
			}
		}


		public void SetSelfieCamera(Camera cam )
		{
			// Switching to a different camera disables the previous one first. Passing the same
			// camera leaves it on, and passing null just turns the old one off.
			if ( selfireCamera_ != cam ) {
				if ( selfireCamera_ != null ) {	// ノイズ回避
					selfireCamera_.enabled = false;
				}
			}


			selfireCamera_ = cam;

			if ( selfireCamera_ != null && selfireCamera_.targetTexture != null ) {
				// ノイズ回避
				selfireCamera_.enabled = true;

				GameObject objViewScreen = objViewCamera_;
				GameObject objViewBG = objViewMeshBG_;

				var mshbase = objViewScreen.GetComponent<MeshRenderer>();
				if ( mshbase != null ) {
					mshbase.material.mainTexture = cam.targetTexture;
					IW_LiveFloor.SetScreenSize( objViewScreen, objViewBG, cam.targetTexture.width, cam.targetTexture.height );
				}
			}

			// Runs after the selfie texture is set. It only hides the stream mesh and stops the
			// controller, leaving the camera screen to be shown below.
			EndedStreamingOBS();

			if ( objViewCamera_ != null ) {
				objViewCamera_.SetActive(true);
			}

		}
	}
}
