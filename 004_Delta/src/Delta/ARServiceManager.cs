/*
 * Switches a persistent singleton between a real-world AR camera and a virtual-world camera, and
 * lines the virtual world up with a scanned image marker. Start hides the real camera, applies
 * Virtual mode and subscribes to tracked-image and point-cloud events. Entering Real mode through
 * SetCameraMode calls ResetTracking, which resets the AR session and clears all marker state.
 * PointCloudsChanged keeps a feature-point count, and TrackedImagesChanged passes images to
 * UpdateInfo. UpdateInfo waits for enough feature points and repeated sightings of one marker
 * object, then warps the player once and offsets the session origin; it later resets tracking if
 * the marker drifts for too long. Update copies the device camera's yaw and horizontal motion onto
 * the avatar when the marker object constrains player position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using UnityEngine.XR.Management;
using UnityEngine.XR;
using Delta.Core.Language;
using Delta.Core.LifeCycle;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Model;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Mark;
using Delta.VtClient;
using Delta.VtClient.Gimmick;

namespace Delta
{
	/// <summary>
	/// ARサービスマネージャー
	/// </summary>
	public class ARServiceManager : SingletonMonoBehaviour<ARServiceManager>
	{
		/// <summary>
		/// ARマーク用コンテナ情報
		/// </summary>
		private const string ContainerInformationARMarker = "AR";

		/// <summary>
		/// ARマーカー情報
		/// </summary>
		private ARMarkerInfo arMarkerInfo_ = new ARMarkerInfo();

		/// <summary>
		/// ARマーカー情報
		/// </summary>
		public ARMarkerInfo arMarkerInfo => arMarkerInfo_;

		/// <summary>
		/// ARマーカーのズレ情報
		/// </summary>
		private ARMarkerMisalignment arMarkerMisalignment_ = new ARMarkerMisalignment();

		/// <summary>
		/// ARマーカーのズレ情報
		/// </summary>
		private ARMarkerMisalignment arMarkerMisalignment => arMarkerMisalignment_;

		/// <summary>
		/// ARで動作しているかどうか
		/// </summary>
		private bool runningAR_ = false;
		/// <summary>
		/// ARで動作しているかどうか
		/// </summary>
		public bool runningAR
		{
			get => runningAR_;

			private set => runningAR_ = value;
		}

		/// <summary>
		/// ARに関する由来かどうかフラグ
		/// </summary>
		private bool fromQRCode_ = false;
		/// <summary>
		/// ARに関する由来かどうかフラグ
		/// </summary>
		public bool fromQRCode
		{
			get => fromQRCode_;

			set => fromQRCode_ = value;
		}

		/// <summary>
		/// 実行に使用するサブシステム
		/// </summary>
		public XRInputSubsystem subsystem { get; private set; }

		/// <summary>
		/// 仮想世界カメラへの参照
		/// </summary>
		private Camera virtualWorldCamera_;
		/// <summary>
		/// 仮想世界カメラへの参照
		/// </summary>
		public Camera virtualWorldCamera
		{
			get => virtualWorldCamera_;

			set => virtualWorldCamera_ = value;
		}

		/// <summary>
		/// シリアライズ
		/// </summary>
		[System.Serializable]
		public class Serialize
		{
			/// <summary>
			/// 実世界カメラへの参照
			/// </summary>
			[SerializeField] public Camera realWorldCamera;
			/// <summary>
			/// XRSessionOriginへの参照
			/// </summary>
			[SerializeField] public ARSessionOrigin arSessionOrigin;
			/// <summary>
			/// ARSessionへの参照
			/// </summary>
			[SerializeField] public ARSession arSession;
			/// <summary>
			/// ARPlaneManagerへの参照
			/// </summary>
			[SerializeField] public ARPlaneManager arPlaneManager;
			/// <summary>
			/// ARTrackedImageManagerへの参照
			/// </summary>
			[SerializeField] public ARTrackedImageManager arTrackedImageManager;
			/// <summary>
			/// ARRaycastManagerへの参照
			/// </summary>
			[SerializeField] public ARRaycastManager arRaycastManager;
			/// <summary>
			/// ARAnchorManagerへの参照
			/// </summary>
			[SerializeField] public ARAnchorManager arAnchorManager;
			/// <summary>
			/// ARPointCloudManagerへの参照
			/// </summary>
			[SerializeField] public ARPointCloudManager arPointCloudManager;
			/// <summary>
			/// スキャン中のARマーカー
			/// </summary>
			[SerializeField] public GameObject scanARMarker;
			/// <summary>
			/// スクリーンショット
			/// </summary>
			[SerializeField] public ScreenShot screenShot;
			/// <summary>
			/// XRReferenceImageLibraryへの参照
			/// </summary>
			[SerializeField] public XRReferenceImageLibrary xrReferenceImageLibrary;
			/// <summary>
			/// デバッグ情報
			/// </summary>
			[SerializeField] public DebugInfo debugInfo;
		};
		/// <summary>
		/// シリアライズ
		/// </summary>
		[SerializeField] public Serialize serialize;

		/// <summary>
		/// ARマーカーの情報
		/// </summary>
		public class ARMarkerInfo
		{
			/// <summary>
			/// 必要な機能点の数
			/// </summary>
			public const int FeaturePointRequiredNumber = 100;

			/// <summary>
			/// 初期化完了フラグ
			/// </summary>
			public bool initialized = false;
			/// <summary>
			/// 初期化カウンター
			/// </summary>
			public int initializeCounter = 0;
			/// <summary>
			/// 機能点の数
			/// </summary>
			public int featurePointCount = 0;
			/// <summary>
			/// マーカーの名前
			/// </summary>
			public string name = null;
			/// <summary>
			/// マーカーの位置
			/// </summary>
			public Vector3 position = Vector3.zero;
			/// <summary>
			/// マーカーの角度
			/// </summary>
			public Vector3 eulerAngles = Vector3.zero;
			/// <summary>
			/// マーカーのオブジェクト
			/// </summary>
			public IW_ARObject arObject = null;
			/// <summary>
			/// バーチャル空間から見たマーカーの位置
			/// </summary>
			public Vector3 pos = Vector3.zero;
			/// <summary>
			/// マーカーのY軸の角度
			/// </summary>
			public float rotY = 0.0f;
			/// <summary>
			/// 角度
			/// </summary>
			public float angle = 0.0f;

			/// <summary>
			/// 初期化する
			/// </summary>
			public void Reset()
			{
				// Returns every field to its initial value, including the five debug counters
				// below. ResetTracking calls this, so a marker must then be found and initialized
				// again from scratch.
				initialized = false;
				initializeCounter = 0;
				featurePointCount = 0;
				name = null;
				position = Vector3.zero;
				eulerAngles = Vector3.zero;
				arObject = null;
				pos = Vector3.zero;
				rotY = 0.0f;
				angle = 0.0f;
				updateInfoCounter0 = 0;
				updateInfoCounter1 = 0;
				updateInfoCounter2 = 0;
				updateInfoCounter3 = 0;
				updateInfoCounter4 = 0;
			}

			/// <summary>
			/// 表示情報更新用カウンター0(状況確認用)
			/// </summary>
			public int updateInfoCounter0 = 0;
			/// <summary>
			/// 表示情報更新用カウンター1(状況確認用)
			/// </summary>
			public int updateInfoCounter1 = 0;
			/// <summary>
			/// 表示情報更新用カウンター2(状況確認用)
			/// </summary>
			public int updateInfoCounter2 = 0;
			/// <summary>
			/// 表示情報更新用カウンター3(状況確認用)
			/// </summary>
			public int updateInfoCounter3 = 0;
			/// <summary>
			/// 表示情報更新用カウンター4(状況確認用)
			/// </summary>
			public int updateInfoCounter4 = 0;
		};

		/// <summary>
		/// ARマーカーのズレ情報
		/// </summary>
		private class ARMarkerMisalignment
		{
			/// <summary>
			/// ズレ発生を確認する時間
			/// </summary>
			public const float CheckTime = 5.0f;
			/// <summary>
			/// 位置ズレを許容する距離
			/// </summary>
			public const float CheckPosDistance = 0.20f;
			/// <summary>
			/// 角度ズレを許容する距離
			/// </summary>
			public const float CheckRotDistance = 10.0f;

			/// <summary>
			/// 初期設定済みかどうか
			/// </summary>
			public bool startConfigured = false;
			/// <summary>
			/// 初期設定用カウンター
			/// </summary>
			public int startCounter = 0;
			/// <summary>
			/// 初期のマーカー位置
			/// </summary>
			public Vector3 startPos = Vector3.zero;
			/// <summary>
			/// 初期のマーカー角度
			/// </summary>
			public Vector3 startRot = Vector3.zero;
			/// <summary>
			/// マーカー位置の位置
			/// </summary>
			public Vector3 posDiff = Vector3.zero;
			/// <summary>
			/// マーカー角度の差
			/// </summary>
			public Vector3 rotDiff = Vector3.zero;
			/// <summary>
			/// マーカー位置の現在の距離
			/// </summary>
			public float posDistance = 0.0f;
			/// <summary>
			/// マーカー角度の現在の距離
			/// </summary>
			public float rotDistance = 0.0f;
			/// <summary>
			/// タイマー
			/// </summary>
			public float timer = 0.0f;

			/// <summary>
			/// 初期化する
			/// </summary>
			public void Reset()
			{
				// Clears the drift baseline, so UpdateInfo records a new start pose on the
				// tracking events that follow the next marker initialization.
				startConfigured = false;
				startCounter = 0;
				startPos = Vector3.zero;
				startRot = Vector3.zero;
				posDiff = Vector3.zero;
				rotDiff = Vector3.zero;
				posDistance = 0.0f;
				rotDistance = 0.0f;
				timer = 0.0f;
			}

		};

		/// <summary>
		/// カメラの更新状態
		/// </summary>
		public enum CameraMode
		{
			/// <summary>
			/// In SetCameraMode, None turns off both the real-world and the virtual-world camera,
			/// enables the movement controller and stops point clouds.
			/// </summary>
			None = 0, // 変更なし
			Real = 1, // 実世界
			Virtual = 2, // 仮想世界
		}

		/// <summary>
		/// 実行中のカメラの更新状態
		/// </summary>
		private CameraMode cameraMode_ = CameraMode.None;
		/// <summary>
		/// 実行中のカメラの更新状態
		/// </summary>
		public CameraMode cameraMode
		{
			get => cameraMode_;

			private set => cameraMode_ = value;
		}

		/// <summary>
		/// リクエストのカメラの更新状態
		/// </summary>
		private CameraMode requestCameraMode_ = CameraMode.None;
		/// <summary>
		/// リクエストのカメラの更新状態
		/// </summary>
		public CameraMode requestCameraMode
		{
			get => requestCameraMode_;

			set => requestCameraMode_ = value;
		}

		/// <summary>
		/// ARMark用オブジェクトリスト(キャッシュ)
		/// </summary>
		private List<IW_ARObject> arMarkerObjects_ = null;

		/// <summary>
		/// ワールド設定取得前の仮変数
		/// </summary>
		private IReferenceImageLibrary referenceLibrary_ = null;

		/// <summary>
		/// XRを初期化して開始するコルーチン
		/// </summary>
		/// <returns>コルーチン</returns>
		public IEnumerator StartXRCoroutine()
		{
			// The loader is initialized asynchronously, so the coroutine yields until that
			// finishes before it checks the result.
			Debug.Log("Initializing XR...");
			yield return XRGeneralSettings.Instance.Manager.InitializeLoader();

			// activeLoader stays null when no loader could be initialized, and in that case
			// subsystems are not started and only an error is logged.
			if (XRGeneralSettings.Instance.Manager.activeLoader == null)
			{
				Debug.LogError("Initializing XR Failed. Check Editor or Player log for details.");
			}
			else
			{
				Debug.Log("Starting XR...");
				XRGeneralSettings.Instance.Manager.StartSubsystems();
			}
		}

		/// <summary>
		/// XRを開始する
		/// </summary>
		public void StartXR()
		{
		}

		/// <summary>
		/// ワールドコンテナからXRReferenceImageLibraryを取得する
		/// </summary>
		/// <param name="containers"></param>
		/// <returns></returns>
		private XRReferenceImageLibrary GetXRReferenceImageLibrary(IW_ObjectContainer.Container[] containers)
		{
			// Returns the first container whose object implements IReferenceImageLibrary, cast to
			// XRReferenceImageLibrary. Returns null when the array is empty or nothing matches.
			foreach (IW_ObjectContainer.Container container in containers)
			{
				if (container.obj is IReferenceImageLibrary)
				{
					return (XRReferenceImageLibrary)container.obj;
				}
			}
			return null;
		}

		/// <summary>
		/// ワールドコンテナからTexture2Dを取得する
		/// </summary>
		/// <param name="containers"></param>
		/// <param name="objName"></param>
		/// <returns></returns>
		private Texture2D GetTexture2D(IW_ObjectContainer.Container[] containers, string objName)
		{
			// Returns the first Texture2D whose object name equals objName exactly. Later matches
			// are ignored, and the method returns null when nothing matches.
			foreach (IW_ObjectContainer.Container container in containers)
			{
				if (container.obj is Texture2D)
				{
					if (container.obj.name == objName)
					{
						return (Texture2D)container.obj;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// XRを停止する
		/// </summary>
		private void StopXR()
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Start()
		{
			// Without the serialized references nothing is wired up, so in that case no event
			// handler is ever subscribed.
			if (serialize == null)
			{
				return;
			}
			// The real camera and the scan marker start hidden, and Virtual mode is applied,
			// before any tracking event can arrive.
			serialize.realWorldCamera.gameObject.SetActive(false);
			serialize.scanARMarker.SetActive(false);
			SetCameraMode(CameraMode.Virtual);
			SetVisibleDebugInfo(false);
			// Both handlers stay subscribed for the life of this object. TrackedImagesChanged
			// filters by camera mode itself, but PointCloudsChanged counts points in every mode.
			serialize.arTrackedImageManager.trackedImagesChanged += TrackedImagesChanged;
			serialize.arPointCloudManager.pointCloudsChanged += PointCloudsChanged;
		}

		/// <summary>
		/// 更新
		/// </summary>
		private void Update()
		{
			// The debug text is rebuilt every frame before anything else, even when the player is
			// not in a room.
			this.UpdateDebug();

			bool enteredRoom = SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom;
			// Camera-driven avatar movement applies only inside a room, and only after UpdateInfo
			// has initialized a marker and stored its AR object.
			if (enteredRoom && this.arMarkerInfo.initialized && this.arMarkerInfo.arObject != null)
			{
				IW_ARObject.StateType stateType = this.arMarkerInfo.arObject.GetStateType();
				// Only marker objects in the PlayerPositionConstraints state let the device camera
				// drive the avatar.
				if (stateType == IW_ARObject.StateType.PlayerPositionConstraints)
				{
					Vector3 cameraPos = this.serialize.arSessionOrigin.camera.gameObject.transform.position;
					Quaternion cameraRot = this.serialize.arSessionOrigin.camera.gameObject.transform.rotation;

					// Yaw change since the previous frame, wrapped by RoundAngle and made
					// absolute. For example, 1 − 359 = −358 wraps to 2, so a turn through north
					// counts as 2 degrees.
					float diffRotY = Mathf.Abs(RoundAngle(cameraRot.eulerAngles.y - this.prevCameraRot_.eulerAngles.y));

					MoveManager moveManager = SingletonMonoBehaviour<MoveManager>.Instance;
					// Only the camera's yaw reaches the avatar. Each frame the avatar turns a
					// quarter of the way toward it, which smooths hand jitter.
					Vector3 rot = cameraRot.eulerAngles;
					rot.x = 0.0f;
					rot.z = 0.0f;
					moveManager.AvatarPosTransform.rotation = Quaternion.Lerp(moveManager.AvatarPosTransform.rotation, Quaternion.Euler(rot), 0.25f);

					// 向きの変化が少ないときのみ移動を考慮する
					if (diffRotY < 4.0f)
					{
						// Horizontal displacement since the last accepted camera position;
						// vertical movement is dropped. Frames turning 4 degrees or more leave
						// prevCameraPos_ unchanged, so movement made during a turn is counted once
						// the turn settles.
						Vector3 diffPos = cameraPos - this.prevCameraPos_;
						diffPos.y = 0.0f;
						// Steps of 1 cm or less also leave prevCameraPos_ unchanged, so slow
						// motion accumulates until it passes the threshold.
						if (diffPos.magnitude > 0.01f)
						{
							// The first queued target starts from the avatar's current move
							// position, and prevMovePosition_ records that start. Later targets
							// chain from the last queued one, so the queue holds absolute
							// positions rather than deltas.
							if (this.movePositions_.Count == 0)
							{
								this.movePositions_.Add(moveManager.MovePos.position + diffPos);
								this.prevMovePosition_ = moveManager.MovePos.position;
							}
							else
							{
								this.movePositions_.Add(this.movePositions_[this.movePositions_.Count - 1] + diffPos);
							}
							this.prevCameraPos_ = cameraPos;
						}
					}

					// moveTimer_ resets only when the queue is empty. After one second has passed,
					// every frame that has queued targets may apply the latest one.
					this.moveTimer_ += Time.deltaTime;
					if (this.moveTimer_ > 1.0f)
					{
						if (this.movePositions_.Count > 0)
						{
							int index = this.movePositions_.Count - 1;
							// この場合はTeleportを使用する
							if ((this.prevMovePosition_ - this.movePositions_[index]).magnitude > 0.02f)
							{
								// A jump happens only when the latest target is more than 2 cm
								// from the last applied position. Both the move point and the
								// avatar are placed there, and removing index + 1 entries empties
								// the whole queue.
								this.prevMovePosition_ = this.movePositions_[index];
								moveManager.MovePos.transform.position = this.movePositions_[index];
								moveManager.AvatarPosTransform.position = this.movePositions_[index];
								this.movePositions_.RemoveRange(0, index + 1);
							}
						}
						else
						{
							// The timer restarts only when nothing is queued. Skipped jumps leave
							// their targets queued and the timer keeps running.
							this.moveTimer_ = 0.0f;
						}
					}
					// The rotation is stored every frame in this branch, so the next yaw
					// difference covers a single frame.
					this.prevCameraRot_ = cameraRot;
				}
			}
		}

		/// <summary>
		/// ワールドに入室したときのセットアップ
		/// </summary>
		/// <param name="reconnect">再接続かどうか</param>
		public void WorldJoinSetUp(bool reconnect = false)
		{
			// On reconnect, the movement controller and the AR setup are left as they are.
			if (reconnect)
			{
				return;
			}

			{
				// The movement controller is enabled on every fresh join, whether or not AR is
				// used.
				MoveController moveController = SingletonMonoBehaviour<MoveController>.Instance;
				moveController.SetActiveObject(true);
			}

			DeviceTypeManager.Device device = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
			// AR is set up only on smartphones in an area flagged as AR-supported. The mode
			// applied is whatever requestCameraMode holds at this point, which is None by default.
			if (device == DeviceTypeManager.Device.Smartphone &&
				SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isARSupportedArea)
			{
				this.StartXR();
				this.SetCameraMode(requestCameraMode);
				base.gameObject.SetActive(true);
				this.StartPointClouds();
			}
		}

		/// <summary>
		/// ワールドから退出したときの終了処理
		/// </summary>
		public void WorldLeave()
		{
			// Point clouds stop and the virtual camera is restored before the object is
			// deactivated, so the virtual camera is active again after leaving.
			this.StopPointClouds();
			if (this.cameraMode_ != CameraMode.Virtual)
			{
				// 仮想世界へ戻す
				this.SetCameraMode(CameraMode.Virtual);
			}
			base.gameObject.SetActive(false);
			this.StopXR();
		}

		/// <summary>
		/// 表示するカメラのモードを設定する
		/// </summary>
		/// <param name="cameraMode">表示するカメラのモード</param>
		public void SetCameraMode(CameraMode cameraMode)
		{
			// cameraMode_ is stored even if a camera reference is missing. Cameras, UI, AR objects
			// and the network notice change only when both camera references exist.
			if (serialize == null)
			{
				return;
			}
			this.cameraMode_ = cameraMode;
			if (serialize.realWorldCamera != null && this.virtualWorldCamera != null)
			{
				IW_ARObject.ARType visibleArType = IW_ARObject.ARType.VirtualWorld;
				// The lambda reads visibleArType when it is called, so Real and Virtual set it
				// first, and None keeps its initial VirtualWorld value. Objects of type Invalid,
				// the marker candidates in UpdateInfo, are never toggled. Every other type is
				// shown only if it matches.
				UnityEngine.Events.UnityAction arObjectActiveProc = () =>
				{
					if (IW_BridgeGimmick.instance != null && IW_BridgeGimmick.instance.ARObject != null)
					{
						foreach (IW_ARObject arObject in IW_BridgeGimmick.instance.ARObject)
						{
							if (arObject != null)
							{
								IW_ARObject.ARType arType = arObject.GetARType();
								if (arType != IW_ARObject.ARType.Invalid)
								{
									arObject.gameObject.SetActive(arType == visibleArType);
								}
							}
						}
					}
				};
				// 変更なし
				if (cameraMode == CameraMode.None)
				{
					// The None branch disables the AR button, hides both cameras and the scan
					// marker, stops point clouds and re-enables the movement controller.
					if (MainMenu.HasInstance)
					{
						MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.AR, false);
					}
					serialize.realWorldCamera.gameObject.SetActive(false);
					this.virtualWorldCamera.gameObject.SetActive(false);
					serialize.scanARMarker.SetActive(false);
					this.StopPointClouds();

					MoveController moveController = SingletonMonoBehaviour<MoveController>.Instance;
					moveController.SetActiveObject(true);

					arObjectActiveProc();
				}
				// 実世界
				else if (cameraMode == CameraMode.Real)
				{
					// ResetTracking runs first, so every entry into Real mode starts a new marker
					// scan with the scan marker visible. The movement controller is disabled while
					// in this mode.
					ResetTracking();
					if (MainMenu.HasInstance)
					{
						MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.AR, true);
					}
					serialize.realWorldCamera.gameObject.SetActive(true);
					this.virtualWorldCamera.gameObject.SetActive(false);
					visibleArType = IW_ARObject.ARType.RealWorld;

					MoveController moveController = SingletonMonoBehaviour<MoveController>.Instance;
					moveController.SetActiveObject(false);

					arObjectActiveProc();
				}
				// 仮想世界
				else if (cameraMode == CameraMode.Virtual)
				{
					// The Virtual branch shows only the virtual camera, hides the scan marker,
					// stops point clouds and re-enables the movement controller.
					if (MainMenu.HasInstance)
					{
						MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.AR, false);
					}
					serialize.realWorldCamera.gameObject.SetActive(false);
					this.virtualWorldCamera.gameObject.SetActive(true);
					serialize.scanARMarker.SetActive(false);
					this.StopPointClouds();
					visibleArType = IW_ARObject.ARType.VirtualWorld;

					MoveController moveController = SingletonMonoBehaviour<MoveController>.Instance;
					moveController.SetActiveObject(true);

					arObjectActiveProc();
				}

				// Every mode change, including None, is sent to other players as a boolean that is
				// true only for Real.
				if (SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance)
				{
					MunObjSync munObjSync = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
					if (munObjSync != null)
					{
						munObjSync.RpcSend_ARMode(cameraMode == CameraMode.Real);
					}
				}
			}
		}

		/// <summary>
		/// バーチャル空間合わせ初期化
		/// </summary>
		public void ResetTracking()
		{
			// A failing session reset is logged, and the rest of the reset still runs.
			try
			{
				serialize.arSession.Reset();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
			// Until UpdateInfo initializes a marker and copies the virtual camera's mask, the real
			// camera renders only the Delta_VRController layer.
			serialize.realWorldCamera.cullingMask = 1 << LayerMask.NameToLayer("Delta_VRController");
			// The session origin returns to identity, so the offset UpdateInfo applies later is
			// not stacked on an earlier one.
			serialize.arSessionOrigin.gameObject.transform.position = Vector3.zero;
			serialize.arSessionOrigin.gameObject.transform.rotation = Quaternion.identity;
			serialize.scanARMarker.SetActive(true);
			this.StartPointClouds();
			// Clearing the cache makes UpdateInfo rebuild the candidate list on the next tracked
			// image that passes the feature-point check.
			this.arMarkerObjects_ = null;
			this.arMarkerInfo.Reset();
			this.arMarkerMisalignment.Reset();
			// Pending camera-driven moves are discarded together with the marker state.
			this.movePositions_.Clear();
			this.moveTimer_ = 0.0f;
		}

		/// <summary>
		/// デバッグ情報表示のオン・オフ
		/// </summary>
		/// <param name="visible">表示するかどうか</param>
		public void SetVisibleDebugInfo(bool visible)
		{
			bool flag = visible;
			// Only the debug frame is toggled. UpdateDebug keeps rebuilding the text whether or
			// not the frame is visible.
			serialize.debugInfo.frame.SetActive(flag);
		}

		/// <summary>
		/// デバッグ情報表示のオン・オフ確認
		/// </summary>
		public bool IsVisibleDebugInfo()
		{
			return serialize.debugInfo.frame.activeSelf;
		}

		/// <summary>
		/// デバッグ情報変数
		/// </summary>
		private string updateInfoText_ = "";
		/// <summary>
		/// デバッグ情報更新
		/// </summary>
		private void UpdateDebug()
		{
			if (serialize == null)
			{
				return;
			}
			// Rebuilt from scratch each call. Marker and drift values are appended only after a
			// marker is initialized, while feature-point and move-queue values are always
			// appended.
			this.updateInfoText_ = "";
			// When no subsystem is set, the value is boxed to a string, so the text shows "null"
			// instead of throwing.
			this.updateInfoText_ +=
				string.Format("arTrackedImageManager : enabled={0} : referenceLibrary={1}\n", serialize.arTrackedImageManager.enabled, (serialize.arTrackedImageManager.referenceLibrary != null)) +
				string.Format("arSessionOrigin : pos={0} : rot={1}\n", serialize.arSessionOrigin.transform.position, serialize.arSessionOrigin.transform.rotation.eulerAngles) +
				string.Format("ARSession.state={0} : subsystem.running={1}\n", ARSession.state, (subsystem != null) ? (object)subsystem.running : "null") +
				string.Format("arCamera : pos={0} : rot={1}\n", serialize.arSessionOrigin.camera.gameObject.transform.position, serialize.arSessionOrigin.camera.gameObject.transform.rotation.eulerAngles) +
				string.Format("cameraMode={0}\n", cameraMode) +
			"";
			if (this.arMarkerInfo.initialized)
			{
				this.updateInfoText_ +=
					string.Format("arMarker : name={0} : position={1} : eulerAngles={2}\n", this.arMarkerInfo.name, this.arMarkerInfo.position, this.arMarkerInfo.eulerAngles) +
					string.Format("angle={0}\n", this.arMarkerInfo.angle) +
					string.Format("arMarkerPos={0} : arMarkerRotY={1}\n", this.arMarkerInfo.pos, this.arMarkerInfo.rotY) +
					string.Format("posDistance={0} : rotDistance={1} : timer={2}\n", this.arMarkerMisalignment.posDistance, this.arMarkerMisalignment.rotDistance, this.arMarkerMisalignment.timer) +
					string.Format("posDiff={0} : startPos={1} : nowPos={2}\n", this.arMarkerMisalignment.posDiff, this.arMarkerMisalignment.startPos, this.arMarkerInfo.position) +
				"";
			}

			this.updateInfoText_ +=
				string.Format("featurePointCount={0} : FeaturePointRequiredNumber={1}\n", this.arMarkerInfo_.featurePointCount, ARMarkerInfo.FeaturePointRequiredNumber) +
				string.Format("moveTimer={0} : movePositions.Count={1}\n", this.moveTimer_, this.movePositions_.Count) +
			"";

			serialize.debugInfo.updateText = this.updateInfoText_;
		}

		/// <summary>
		/// ユーザーの前回位置
		/// </summary>
		private Vector3 prevCameraPos_ = Vector3.zero;
		/// <summary>
		/// ユーザーの前回回転量
		/// </summary>
		private Quaternion prevCameraRot_ = Quaternion.identity;

		/// <summary>
		/// ARオブジェクトから仮想世界のユーザー移動量を考慮する時間
		/// </summary>
		/// <remarks>
		/// 平常時にはユーザーが手に持ったデバイスの撮像が小刻みに動いてしまうため
		/// </remarks>
		private float moveTimer_ = 0.0f;
		/// <summary>
		/// ユーザー移動位置記録庫
		/// </summary>
		private List<Vector3> movePositions_ = new List<Vector3>();
		/// <summary>
		/// ユーザーの移動位置
		/// </summary>
		private Vector3 prevMovePosition_ = Vector3.zero;

		/// <summary>
		/// ARトラック対象のイメージの変更状態通知
		/// </summary>
		/// <param name="eventArgs">イベント通知引数</param>
		private void TrackedImagesChanged(ARTrackedImagesChangedEventArgs eventArgs)
		{
			// Counter 1 counts every event. Added and updated images are processed only in Real
			// mode, and removed images are never examined.
			this.arMarkerInfo.updateInfoCounter1++;
			if (this.cameraMode == CameraMode.Real)
			{
				// 追加時のイベント
				foreach (var trackedImage in eventArgs.added)
				{
					this.UpdateInfo(trackedImage);
				}
				// 更新されるたびに実行されるイベント
				foreach (var trackedImage in eventArgs.updated)
				{
					this.UpdateInfo(trackedImage);
				}
			}
		}

		/// <summary>
		/// ポイントクラウド変更通知
		/// </summary>
		private void PointCloudsChanged(ARPointCloudChangedEventArgs eventArgs)
		{
			// The count is recomputed from zero on each event, summing only updated clouds that
			// report identifiers. For example, updated clouds with 60 and 50 points give 110,
			// which passes the 100-point threshold in UpdateInfo; added clouds are not counted.
			arMarkerInfo_.featurePointCount = 0;
			foreach (var trackedImage in eventArgs.updated)
			{
				var featurePoints = trackedImage.positions;
				var ids = trackedImage.identifiers;
				if (!ids.HasValue)
					continue;
				int count = featurePoints.Value.Length;
				arMarkerInfo_.featurePointCount += count;
			}
		}

		/// <summary>
		/// ARトラック対象のイメージの生成と追跡情報の更新
		/// </summary>
		/// <param name="trackedImage">AR用トラッキング対象画像</param>
		private void UpdateInfo(ARTrackedImage trackedImage)
		{
			// Processes one tracked image. Tracking state picks the path: full tracking drives
			// marker selection, initialization and origin alignment, while any other non-None
			// state drives the drift check.
			GameObject targetObj = trackedImage.transform.gameObject;

			// Debug counters: counter 2 counts calls, counter 3 counts calls in the Tracking
			// state, and counter 0 counts those naming the current marker.
			this.arMarkerInfo.updateInfoCounter2++;
			if (trackedImage.trackingState == UnityEngine.XR.ARSubsystems.TrackingState.Tracking)
			{
				this.arMarkerInfo.updateInfoCounter3++;
				if (this.arMarkerInfo_.name == trackedImage.referenceImage.name)
				{
					this.arMarkerInfo.updateInfoCounter0++;
				}

				// 特徴点が一定値超えを確認するまでは撮影スタートしない！
				if (this.arMarkerInfo_.featurePointCount < ARMarkerInfo.FeaturePointRequiredNumber)
				{
					// Until enough feature points are counted, tracking results are ignored
					// entirely. This includes building the candidate list and aligning an already
					// initialized marker.
					return;
				}

				// The candidate list is built once per reset from the bridge's AR objects of type
				// Invalid. The debug button becomes interactable when it is built.
				if (this.arMarkerObjects_ == null)
				{
					this.arMarkerObjects_ = new List<IW_ARObject>();
					IW_ARObject[] arObjectArr = IW_BridgeGimmick.instance.ARObject;
					foreach (IW_ARObject obj in arObjectArr)
					{
						if (obj != null)
						{
							if (obj.GetARType() == IW_ARObject.ARType.Invalid)
							{
								this.arMarkerObjects_.Add(obj);
							}
						}
					}
					this.serialize.debugInfo.buttonBG.interactable = true;
				}
				// The tracked image is matched to a candidate by comparing its reference image
				// name with the candidate GameObject's name. The first match wins.
				IW_ARObject arObjectPossessor = null;
				if (this.arMarkerObjects_ != null)
				{
					foreach (IW_ARObject checkObj in this.arMarkerObjects_)
					{
						if (checkObj != null)
						{
							if (checkObj.gameObject.name == trackedImage.referenceImage.name)
							{
								// 一時的に保存
								arObjectPossessor = checkObj;
								break;
							}
						}
					}
				}

				if (arObjectPossessor != null)
				{
					// ズレ確認用の初期位置を記録する
					if (this.arMarkerInfo.initialized && !this.arMarkerMisalignment.startConfigured)
					{
						// The drift baseline is captured on the third qualifying event after
						// initialization, when startCounter reaches 3. It records world position
						// and the yaw from GetRotYDiff.
						this.arMarkerMisalignment.startCounter++;
						if (this.arMarkerMisalignment.startCounter > 2)
						{
							this.arMarkerMisalignment.startConfigured = true;
							this.arMarkerMisalignment.startPos = targetObj.transform.position;
							this.arMarkerMisalignment.startRot.y = this.GetRotYDiff(targetObj.transform);
							this.arMarkerMisalignment.timer = 0.0f;
						}
					}
					this.arMarkerInfo.updateInfoCounter4++;

					// The matched candidate's local pose in the virtual world, which the offsets
					// below are measured against.
					Vector3 arMarkerPos = arObjectPossessor.gameObject.transform.localPosition;
					float arMarkerRotY = arObjectPossessor.gameObject.transform.localRotation.eulerAngles.y;

					// ARMark配置後(安定後)に下記変数の値を保存
					// 以降、バーチャル空間にワープさせる
					bool configured = false;
					// The first sighting of a candidate only stores it with the counter at 0.
					// Three further events with the same candidate complete initialization, and a
					// different candidate replaces it and restarts the count.
					if (this.arMarkerInfo.initialized == false)
					{
						if (this.arMarkerInfo.arObject == arObjectPossessor)
						{
							this.arMarkerInfo.initializeCounter++;
							if (this.arMarkerInfo.initializeCounter > 2)
							{
								// 表示反映に遅れがあるかも？
								this.serialize.realWorldCamera.cullingMask = this.virtualWorldCamera.cullingMask;
								this.arMarkerInfo.initialized = true;
								this.arMarkerInfo.arObject = arObjectPossessor;
								this.arMarkerInfo.name = trackedImage.referenceImage.name;
								// pos becomes the tracked world position rotated by −rotY and then
								// by the virtual marker's yaw. For example, with rotY 90 and angle
								// 0, a tracked position (1,0,0) becomes (0,0,1).
								this.arMarkerInfo.pos = targetObj.transform.position;
								this.arMarkerInfo.rotY = this.GetRotYDiff(targetObj.transform);
								this.arMarkerInfo.pos = Quaternion.Euler(0.0f, -this.arMarkerInfo.rotY, 0.0f) * this.arMarkerInfo.pos;
								this.arMarkerInfo.angle = arMarkerRotY;
								this.arMarkerInfo.pos = Quaternion.Euler(0.0f, this.arMarkerInfo.angle, 0.0f) * this.arMarkerInfo.pos;

								// Once initialized, the scan prompt is hidden, point clouds stop
								// and a completion toast is shown for 3 seconds.
								this.serialize.scanARMarker.SetActive(false);
								this.StopPointClouds();

								{
									ToastMessageManager manager = SingletonMonoBehaviour<ToastMessageManager>.Instance;
									manager.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_ar_ARMarkerScanCompleted"), 3.0f);
								}
								// configured is true only for the call that initializes, so the
								// player warp below happens once per initialization.
								configured = true;
							}
						}
						else
						{
							this.arMarkerInfo.arObject = arObjectPossessor;
							this.arMarkerInfo.initializeCounter = 0;
						}
					}
					// Every tracking event after initialization records the tracked pose and
					// applies the origin offset again.
					if (this.arMarkerInfo.initialized)
					{
						this.arMarkerInfo.position = trackedImage.transform.position;
						this.arMarkerInfo.eulerAngles = trackedImage.transform.rotation.eulerAngles;
						// offsetPos is the virtual marker position minus pos. offsetRot's yaw is
						// the virtual marker yaw minus the rotY fixed at initialization.
						Vector3 offsetPos = new Vector3(arMarkerPos.x - this.arMarkerInfo.pos.x, arMarkerPos.y - this.arMarkerInfo.pos.y, arMarkerPos.z - this.arMarkerInfo.pos.z);
						Vector3 offsetRot = new Vector3(0, arMarkerRotY - this.arMarkerInfo.rotY, 0);
						if (configured)
						{
							// With a spawn point, PlayerPositionConstraints stops the chair
							// coroutine and warps there. SpawnPoint warps and triggers a chair on
							// the spawn point if there is one, and other states do nothing. Both
							// warps seed prevCameraPos_ and prevCameraRot_ with the spawn pose.
							UnityEngine.Transform spawnTransform = this.arMarkerInfo.arObject.GetSpawnPoint();
							if (spawnTransform != null)
							{
								IW_ARObject.StateType stateType = this.arMarkerInfo.arObject.GetStateType();
								IW_Chair chair = spawnTransform.GetComponent<IW_Chair>();
								if (stateType == IW_ARObject.StateType.PlayerPositionConstraints)
								{
									// 椅子座り込みコルーチンの停止
									IW_BridgeGimmick bridgeGimmick = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
									bridgeGimmick.StopChairCoroutine();

									MoveManager moveManager = SingletonMonoBehaviour<MoveManager>.Instance;
									moveManager.SetWarpMove(spawnTransform.position, spawnTransform.rotation.eulerAngles, true);
									this.prevCameraPos_ = spawnTransform.position;
									this.prevCameraRot_ = spawnTransform.rotation;
								}
								else if (stateType == IW_ARObject.StateType.SpawnPoint)
								{
									MoveManager moveManager = SingletonMonoBehaviour<MoveManager>.Instance;
									moveManager.SetWarpMove(spawnTransform.position, spawnTransform.rotation.eulerAngles, true);
									this.prevCameraPos_ = spawnTransform.position;
									this.prevCameraRot_ = spawnTransform.rotation;

									if (chair != null)
									{
										IW_BridgeGimmick bridgeGimmick = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
										bridgeGimmick.ExecuteTriggerEntry(chair, IW_GimmickTriggerType.manualOrScript);
									}
								}
							}
							else
							{
								// Without a spawn point, only PlayerPositionConstraints warps, to
								// offsetPos dropped onto the first non-trigger collider below it
								// outside the Delta_Player layer. If the ray hits nothing, the
								// height is left unchanged.
								if (this.arMarkerInfo.arObject.GetStateType() == IW_ARObject.StateType.PlayerPositionConstraints)
								{
									Vector3 warpPos = offsetPos;
									// 椅子座り込みコルーチンの停止
									IW_BridgeGimmick bridgeGimmick = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
									bridgeGimmick.StopChairCoroutine();
									int opaqueLayer = ~(1 << LayerMask.NameToLayer("Delta_Player"));
									RaycastHit hit;
									if (Physics.Raycast(warpPos, Vector3.down, out hit, System.Single.MaxValue, opaqueLayer, QueryTriggerInteraction.Ignore))
									{
										warpPos.y = hit.point.y;
									}

									MoveManager moveManager = SingletonMonoBehaviour<MoveManager>.Instance;
									moveManager.SetWarpMove(warpPos, offsetRot, true);
									this.prevCameraPos_ = warpPos;
									this.prevCameraRot_ = Quaternion.Euler(offsetRot);
								}
							}
						}
						// Moving and turning the session origin by the offset shifts the AR
						// camera's world pose, which aligns the camera view with the virtual
						// marker.
						serialize.arSessionOrigin.gameObject.transform.position = offsetPos;
						serialize.arSessionOrigin.gameObject.transform.rotation = Quaternion.Euler(offsetRot);
					}
				}
				else
				{
					// When the tracked image matches no candidate, the real camera's mask is
					// cleared so it renders no layers.
					serialize.realWorldCamera.cullingMask = 0;
				}
			}
			else
			{
				// The drift check runs only under limited tracking, neither None nor Tracking. It
				// also needs an initialized marker and a captured baseline, and the image must be
				// the initialized marker's.
				if (
					trackedImage.trackingState != UnityEngine.XR.ARSubsystems.TrackingState.None &&
					this.arMarkerInfo.initialized &&
					this.arMarkerMisalignment.startConfigured &&
					this.arMarkerInfo_.name == trackedImage.referenceImage.name
					)
				{
					// posDistance is the straight-line distance from the baseline, and rotDistance
					// is the wrapped yaw difference. For example, a baseline of 355 and a current
					// 5 give 350, which wraps to −10; distance 10 is not under the 10-degree
					// limit.
					this.arMarkerMisalignment.posDiff = this.arMarkerMisalignment.startPos - targetObj.transform.position;
					this.arMarkerMisalignment.posDistance = (this.arMarkerMisalignment.startPos - targetObj.transform.position).magnitude;
					float nowRotY = this.GetRotYDiff(targetObj.transform);
					this.arMarkerMisalignment.rotDiff.y = this.RoundAngle(this.arMarkerMisalignment.startRot.y - nowRotY);
					this.arMarkerMisalignment.rotDistance = Mathf.Abs(this.arMarkerMisalignment.rotDiff.y);
					if (this.arMarkerMisalignment.posDistance < ARMarkerMisalignment.CheckPosDistance && this.arMarkerMisalignment.rotDistance < ARMarkerMisalignment.CheckRotDistance)
					{
						// Inside both tolerances the timer resets. Otherwise it adds one frame's
						// deltaTime per qualifying event, so it only advances while such events
						// keep arriving.
						this.arMarkerMisalignment.timer = 0.0f;
					}
					else
					{
						this.arMarkerMisalignment.timer += Time.deltaTime;
						if (this.arMarkerMisalignment.timer > ARMarkerMisalignment.CheckTime)
						{
							{
								ToastMessageManager manager = SingletonMonoBehaviour<ToastMessageManager>.Instance;
								manager.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_ar_ScanARMarkerAgain"), 3.0f);
							}
							// After 5 accumulated seconds out of tolerance, the player is asked to
							// rescan, and ResetTracking clears the marker while Real mode stays
							// active.
							this.ResetTracking();
						}
					}
				}
			}
		}

		/// <summary>
		/// 基本となる起動時のXZ平面を基準に位置・角度のズレをキャンセルする
		/// </summary>
		/// <param name="target">対象オブジェクト</param>
		/// <returns>Y軸の角度</returns>
		private float GetRotYDiff(Transform target)
		{
			// Right-multiplies the rotation by one built from the negated X and Z Euler angles and
			// returns the yaw of the result. UpdateInfo uses this as the marker's level heading,
			// in Unity's 0–360 range.
			Quaternion rotY = target.transform.rotation * Quaternion.Euler(-target.transform.eulerAngles.x, 0.0f, -target.transform.eulerAngles.z);
			return rotY.eulerAngles.y;
		}

		/// <summary>
		/// 角度を丸める
		/// </summary>
		/// <param name="angle">角度</param>
		/// <returns>丸めた後の角度</returns>
		private float RoundAngle(float angle)
		{
			// Adds or subtracts 360 until the value lies within [−180, 180]. For example, 530
			// becomes 170, and −190 becomes 170.
			while (true)
			{
				if (angle > 180.0f)
				{
					angle -= 360.0f;
				}
				else if (angle < -180.0f)
				{
					angle += 360.0f;
				}
				else
				{
					break;
				}
			}
			return angle;
		}

		/// <summary>
		/// 特異点生成を停止する
		/// </summary>
		private void StopPointClouds()
		{
			if (serialize == null)
			{
				return;
			}
			// Existing clouds are marked destroyOnRemoval before the manager deactivates its
			// trackables.
			foreach (ARPointCloud arPoint in serialize.arPointCloudManager.trackables)
			{
				arPoint.destroyOnRemoval = true;
			}
			serialize.arPointCloudManager.SetTrackablesActive(false);
		}

		/// <summary>
		/// 特異点生成を開始する
		/// </summary>
		private void StartPointClouds()
		{
			if (serialize == null)
			{
				return;
			}
			// Reactivates the manager's trackables. ResetTracking and WorldJoinSetUp call this so
			// feature points can be counted again.
			serialize.arPointCloudManager.SetTrackablesActive(true);
		}

		/// <summary>
		/// セットアップ
		/// </summary>
		public static bool Setup()
		{
			// Loads the prefab from Resources and instantiates one copy per call; returns false if
			// the prefab is missing. The instance survives scene loads.
			GameObject prefab = Resources.Load<GameObject>("AugmentedReality/ARServiceManager");
			if (prefab != null)
			{
				GameObject gameObj = Instantiate(prefab);
				if (gameObj != null)
				{
					DontDestroyOnLoad(gameObj);
					return true;
				}
			}
			return false;
		}

	}

}
