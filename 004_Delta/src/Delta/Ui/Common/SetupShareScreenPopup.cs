/*
 * Lets the user choose a monitor or window to share. Initialize lists one grid cell for each
 * monitor and window found. Update then runs a phase machine: it waits for the popup animation,
 * captures one frame from every monitor, then one from every window, and turns each frame into a
 * preview sprite. Capture callbacks store raw frames in captureInfos_ under a lock, and Update
 * moves them into keepCaptureInfos_, whose order decides which cell shows which source. OK becomes
 * usable only after capture finishes and a cell with a preview is selected. On OK, the chosen
 * source is set up as a monitor screen sender, gated on area chat or on getting a loudspeaker
 * microphone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.PrivateSpeakArea;
using Delta.Sound;
using Delta.Ui.GameMenu;
using ImageDistribution;
using SL;
using UnityEngine;
using UnityEngine.UI;
using Window = SL.Screen_Capture.Window;
using Monitor = SL.Screen_Capture.Monitor;
using Image = SL.Screen_Capture.Image;
using ScreenCaptureManager = SL.Screen_Capture.ScreenCaptureManager;
using CaptureConfiguration = SL.Screen_Capture.CaptureConfiguration;

namespace Delta.Ui.Common
{
	/// <summary>
	/// 設置確認ポップアップ.
	/// </summary>
	public class SetupShareScreenPopup : PopupBase
	{
		bool initialized_ = false;

		/// <summary>
		/// Bounding box for preview sprites. CreateTexture fits each frame inside it while keeping
		/// the aspect ratio.
		/// </summary>
		[SerializeField]
		Vector2Int previewImageFrameSize = new Vector2Int(426, 240);

		[SerializeField]
		protected UiColliderCallbacker eventButton1;

		[SerializeField]
		protected UiColliderCallbacker eventButton2;

		[SerializeField]
		Text mTitle;

		[SerializeField]
		protected Text mBody;
		
		[SerializeField]
		ShareScreenGridScrollView gridScroll;

		Common2ButtonPopup.Param mButtonParam1;
		Common2ButtonPopup.Param mButtonParam2;

		GameObject viewingObject_;
		int bitrate_;
		NodeShareScreenGridScrollData selectedData_;
		/// <summary>
		/// Raw frames keyed by monitor name or by the string of the window handle's hash. The
		/// capture callbacks and Update both use it, so it is accessed under its own lock.
		/// </summary>
		Dictionary<string, CaptureInfo> captureInfos_ = new Dictionary<string, CaptureInfo>();
		/// <summary>
		/// Processed sources in the order their frames were handled. Cell id i shows and shares
		/// keepCaptureInfos_[i], and every grid cell holds a reference to this same list.
		/// </summary>
		List<CaptureInfo> keepCaptureInfos_ = new List<CaptureInfo>();

		Monitor[] screenCaptureMonitors_;
		Window[] screenCaptureWindows_;
		int screenCaptureNum_;
		ScreenCaptureManager screenCaptureManager_;
		/// <summary>
		/// 0 waits for the popup animation, 1000 captures monitors, 2000 captures windows, and -1
		/// means setup is finished.
		/// </summary>
		int setupPhase_;
		/// <summary>
		/// Counts frames turned into previews. Its value is the cell index where the next preview
		/// is shown.
		/// </summary>
		int screenIndex_;
		/// <summary>
		/// The capture callbacks accept frames only while this matches their type, so setting it to
		/// None stops new entries.
		/// </summary>
		CaptureType captureType_;
		bool isNowAreaChat_;
		bool isSelcted_;

		public System.Action<WebCameraController.SelectedWebCameraInfo> okCallback
		{
			set
			{
				okCallback_ = value;
			}
		}
		System.Action<WebCameraController.SelectedWebCameraInfo> okCallback_;

		public void Initialize(GameObject viewingObject, int bitrate = 0)
		{
			// Both buttons close the popup and play se_common_ok or se_common_cancel. Neither
			// carries its own action.
			var okButtonParam = new Common2ButtonPopup.Param($"{Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok")}", null, true, "se_common_ok");
			var cancelButtonParam = new Common2ButtonPopup.Param($"{Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")}", null, true, "se_common_cancel");
			var localiz = Singleton<ApplicationLanguage>.Instance.Localiz;
			mTitle.gameObject.SetActive(true);
			mTitle.text = localiz.GetUIText("text_ui_custom_setupsharescreenpopup_1_1") + " (β)";
			mBody.gameObject.SetActive(true);
			// The body text and the microphone gate in Event1 both depend on whether the user is
			// in area chat at this moment.
			isNowAreaChat_ = SingletonMonoBehaviour<PrivateSpeakAreaManager>.Instance.GetNowAreaChat();
			if (isNowAreaChat_)
			{
				mBody.text = localiz.GetUIText("text_ui_custom_setupsharescreenpopup_1_2");
			}
			else
			{
				mBody.text = localiz.GetUIText("text_ui_custom_setupsharescreenpopup_1_3");
			}
			viewingObject_ = viewingObject;
			bitrate_ = bitrate;

			if (okButtonParam != null && eventButton1)
			{
				eventButton1.SetText = okButtonParam.title;
			}

			if (cancelButtonParam != null && eventButton2)
			{
				eventButton2.SetText = cancelButtonParam.title;
			}
			mButtonParam1 = okButtonParam;
			mButtonParam2 = cancelButtonParam;
			// OK stays disabled until the end of phase 2000, or until OnClickScreen finds a
			// preview for the selected cell.
			eventButton1.ColliderButton.interactable = false;
			isSelcted_ = false;
			CreateCaptureImageList();
			// The key added here is removed again in Event1 and Event2.
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("SetupShareScreenPopup");
			initialized_ = true;
		}
		public void Event1()
		{
			if (mButtonParam1 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam1.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam1.se);
				}
				if (mButtonParam1.isClose)
				{
					Close(() =>
					{
						// Sharing continues only in area chat or when a loudspeaker microphone was
						// obtained. Because || short-circuits, no microphone is requested while in
						// area chat.
						if (isNowAreaChat_ || AddLoudspeakerMicrophone())
						{
							mButtonParam1.action?.Invoke();
							if (selectedData_ != null)
							{
								// The cell id indexes the processed list. Width and height come
								// from the full captured frame, not from the preview size.
								var info = keepCaptureInfos_[(int)selectedData_.id];
								var width = info.scImage.Bounds.width;
								var height = info.scImage.Bounds.height;
								var shared = true;
								// Each link is null-conditional, so missing user or login info
								// yields the fallback instead of throwing.
								var identificationId = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
								var info2 = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.CreateShareWebCameraInfo(identificationId, viewingObject_, width, height, shared);
								MonitorScreenController.ScreenCaptureInfo captureInfo = new MonitorScreenController.ScreenCaptureInfo();
								captureInfo.monitor = info.monitor;
								captureInfo.window = info.window;
								captureInfo.bitrate = bitrate_;
								SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.SetupMonitorScreenSender(info2, captureInfo);
							}
						}
					});
				}
				else
				{
					mButtonParam1.action?.Invoke();
				}
			}
			else
			{
				Close(null);
			}
			// Runs right after Close is called in every branch. Destroy then disposes any capture
			// manager that is still running.
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("SetupShareScreenPopup");
			Destroy();
		}
		public void Event2()
		{
			if (mButtonParam2 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam2.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam2.se);
				}
				if (mButtonParam2.isClose)
				{
					Close(() =>
					{
						mButtonParam2.action?.Invoke();
					});
				}
				else
				{
					mButtonParam2.action?.Invoke();
				}
			}
			else
			{
				Close(null);
			}
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("SetupShareScreenPopup");
			Destroy();
		}

		#region PopupBase
		protected override IEnumerator EnterAction()
		{
			eventButton1.ClearCallback();
			eventButton1.Callback = Event1;
			eventButton2.ClearCallback();
			eventButton2.Callback = Event2;
			yield return base.EnterAction();
		}
		#endregion

		private void Update()
		{
			if (initialized_)
			{
				if (setupPhase_ == 0)
				{
					// 設定フェーズ0：ポップアップアニメーション終了待ち
					{
						// Capture starts only after the popup animation has finished.
						if (!PopupManager.Instance.PopupAnimation)
						{
							screenCaptureManager_ = CreateScreenCaptureManagerMonitorType();
							setupPhase_ = 1000;
						}
					}
				}
				else if (setupPhase_ == 1000)
				{
					// 設定フェーズ1000：モニター画像取得
					bool monitorsDone = false;
					lock (captureInfos_)
					{
						// Frames flagged by GetImage become previews here. The cell updated is the
						// arrival count, not the source's position in the monitor list. For
						// example, with two monitors, whichever frame is processed first fills
						// cell 0.
						foreach (var info in captureInfos_.Values)
						{
							if (info.scDataChanged)
							{
								info.scDataChanged = false;
								CreateTexture(info);
								gridScroll.UpdateImage((uint)screenIndex_);
								screenIndex_++;
							}
						}
						// Once each monitor has one entry, further callbacks are ignored, so each
						// monitor is captured only once. A listed monitor no longer connected never
						// delivers a frame, so it is not waited for.
						var monitors = SL.Screen_Capture.GetMonitors();
						if (screenCaptureMonitors_.All(m => captureInfos_.ContainsKey(m.Name) || !monitors.Any(o => o.Name == m.Name)))
						{
							captureType_ = CaptureType.None;
							monitorsDone = true;
						}
					}
					if (monitorsDone)
					{
						// The dictionary is emptied so window keys start fresh, and the monitor
						// manager is disposed before the window manager starts.
						captureInfos_.Clear();
						if (screenCaptureManager_ != null)
						{
							screenCaptureManager_.Dispose();
						}
						screenCaptureManager_ = CreateScreenCaptureManagerWindowType();
						setupPhase_ = 2000;
					}
				}
				else if (setupPhase_ == 2000)
				{
					// 設定フェーズ2000：ウィンドウ画像取得
					bool windowsDone = false;
					lock (captureInfos_)
					{
						foreach (var info in captureInfos_.Values)
						{
							if (info.scDataChanged)
							{
								info.scDataChanged = false;
								CreateTexture(info);
								gridScroll.UpdateImage((uint)screenIndex_);
								screenIndex_++;
							}
						}
						// A listed window closed since never delivers a frame, so it is not waited for.
						var windows = SL.Screen_Capture.GetWindows();
						// Windows are matched by the same handle-hash key that ImageWindowCallback
						// stores.
						if (screenCaptureWindows_.All(w => captureInfos_.ContainsKey(w.Handle.GetHashCode().ToString()) || !windows.Any(o => o.Handle == w.Handle)))
						{
							captureType_ = CaptureType.None;
							windowsDone = true;
						}
					}
					if (windowsDone)
					{
						captureInfos_.Clear();
						if (screenCaptureManager_ != null)
						{
							screenCaptureManager_.Dispose();
						}
						// Setting -1 stops any further phase work in Update and lets OnClickScreen
						// set OK directly.
						setupPhase_ = -1;
						// The cell of a source that delivered no frame has no preview to share.
						if (isSelcted_ && selectedData_.id < keepCaptureInfos_.Count)
						{
							// Example: five cells, but one window closed, so only four previews
							// exist. Selecting cell 4 keeps OK disabled.
							eventButton1.ColliderButton.interactable = true;
						}
					}
				}
			}
		}

		void OnApplicationQuit()
		{
			Destroy();
		}

		/// <summary>
		/// Sets captureType_ to None before disposing, so callbacks that arrive in the meantime are
		/// ignored. Nulling the field makes later calls do nothing.
		/// </summary>
		void Destroy()
		{
			if (screenCaptureManager_ != null)
			{
				captureType_ = CaptureType.None;
				screenCaptureManager_.Dispose();
				screenCaptureManager_ = null;
			}
		}

		/// <summary>
		/// キャプチャ画像リスト作成.
		/// </summary>
		private void CreateCaptureImageList()
		{
			gridScroll.Clear();
			screenCaptureMonitors_ = SL.Screen_Capture.GetMonitors();
			screenCaptureWindows_ = SL.Screen_Capture.GetWindows();
			// The cell count is fixed here from the lists taken now; a source that appears later
			// gets no cell.
			screenCaptureNum_ = screenCaptureMonitors_.Length + screenCaptureWindows_.Length;
			uint index = 0;
			var dataList = new List<NodeShareScreenGridScrollData>();
			for (int i = 0; i < screenCaptureNum_; i++)
			{
				var data = new NodeShareScreenGridScrollData();
				data.id = index++;
				data.mSelectCellDlg = new NodeShareScreenGridScrollData.SelectCellDlg(OnClickScreen);
				data.captureInfos = keepCaptureInfos_;
				dataList.Add(data);
			}
			gridScroll.Initialize(dataList, 0, NORMEREL.ReuseScroll.GridScrollView<NodeShareScreen, NodeShareScreenGridScrollData>.SpecifiedPositionType.FIT);
		}

		/// <summary>
		/// 描画用テクスチャ作成.
		/// </summary>
		private void CreateTexture(CaptureInfo captureInfo)
		{
			// The byte buffer holds 4 bytes per pixel, which matches BGRA32, so LoadRawTextureData
			// receives exactly width*height*4 bytes.
			captureInfo.scTexture = new Texture2D(captureInfo.scImage.Bounds.width, captureInfo.scImage.Bounds.height, TextureFormat.BGRA32, false);
			captureInfo.scTexture.LoadRawTextureData(captureInfo.scBytes);
			captureInfo.scTexture.Apply();

			//取得した画像をプレビュー用画像にリサイズ
			int previewImageSizeX = previewImageFrameSize.x;
			int previewImageSizeY = previewImageFrameSize.y;
			
			// The longer side is fitted to the frame and the other side is scaled by the same
			// ratio, then truncated to an int. A source already inside the frame keeps its size,
			// and a square source takes the portrait branch. Example: 1920x1080 gives a ratio of
			// 426/1920 = 0.221875 and a height of 239.625, so the preview is 426x239. A 1080x1920
			// source gives a ratio of 240/1920 = 0.125 and a preview of 135x240.
			if(captureInfo.scImage.Bounds.width > captureInfo.scImage.Bounds.height)
            {
				//横長のモニター
				if(captureInfo.scImage.Bounds.width > previewImageSizeX)
                {
					float ratio = (float)previewImageSizeX / (float)captureInfo.scImage.Bounds.width;
					previewImageSizeY = (int)((float)captureInfo.scImage.Bounds.height * ratio);
				}
				else
                {
					previewImageSizeX = captureInfo.scImage.Bounds.width;
					previewImageSizeY = captureInfo.scImage.Bounds.height;
				}
			}
			else
			{
				//縦長のモニター
				if (captureInfo.scImage.Bounds.height > previewImageSizeY)
				{
					float ratio = (float)previewImageSizeY / (float)captureInfo.scImage.Bounds.height;
					previewImageSizeX = (int)((float)captureInfo.scImage.Bounds.width * ratio);
				}
				else
				{
					previewImageSizeX = captureInfo.scImage.Bounds.width;
					previewImageSizeY = captureInfo.scImage.Bounds.height;
				}
			}
				
			TextureUtils.Scale(captureInfo.scTexture, previewImageSizeX, previewImageSizeY);
			TextureUtils.FlipV(captureInfo.scTexture);
			// SetPixels32 needs exactly previewX*previewY pixels, so this relies on Scale having
			// resized scTexture to the preview size.
			var sprite = Sprite.Create(new Texture2D(previewImageSizeX, previewImageSizeY), new Rect(0.0f, 0.0f, previewImageSizeX, previewImageSizeY), new Vector2(0.5f, 0.5f));
			sprite.texture.SetPixels32(captureInfo.scTexture.GetPixels32());
			sprite.texture.Apply();

			// Appending here fixes this source's cell index for both Event1 and OnClickScreen.
			keepCaptureInfos_.Add(captureInfo);
			captureInfo.sprite = sprite;
		}

		/// <summary>
		/// スクリーンキャプチャー開始(モニター指定).
		/// </summary>
		private ScreenCaptureManager CreateScreenCaptureManagerMonitorType()
		{
			captureType_ = CaptureType.Monitor;
			// captureType_ is set before capture starts so the first frames are not dropped. The
			// configuration's source list is a copy of the monitors listed in
			// CreateCaptureImageList, and the callback is registered before capturing begins.
			var monitorCaptureConfig = CaptureConfiguration.CreateCaptureConfiguration(() => screenCaptureMonitors_.Take(screenCaptureMonitors_.Length).ToArray());
			SL.Screen_Capture.onNewFrame(monitorCaptureConfig, ImageMonitorCallback);
			ScreenCaptureManager monitorCaptureMgr = SL.Screen_Capture.start_capturing(monitorCaptureConfig);
			monitorCaptureMgr.setFrameChangeInterval(1);
			return monitorCaptureMgr;
		}

		/// <summary>
		/// スクリーンキャプチャー開始(ウィンドウ指定).
		/// </summary>
		private ScreenCaptureManager CreateScreenCaptureManagerWindowType()
		{
			captureType_ = CaptureType.Window;
			// Same setup as the monitor case, using the window list and ImageWindowCallback.
			var windowCaptureConfig = CaptureConfiguration.CreateCaptureConfiguration(() => screenCaptureWindows_.Take(screenCaptureWindows_.Length).ToArray());
			SL.Screen_Capture.onNewFrame(windowCaptureConfig, ImageWindowCallback);
			ScreenCaptureManager windowCaptureMgr = SL.Screen_Capture.start_capturing(windowCaptureConfig);
			windowCaptureMgr.setFrameChangeInterval(1);
			return windowCaptureMgr;
		}

		/// <summary>
		/// 画像取得.
		/// </summary>
		private void GetImage(CaptureInfo captureInfo, Image img)
		{
			if (captureInfo == null)
			{
				return;
			}
			lock (captureInfo.scBytes)
			{
				if (img != null)
				{
					captureInfo.scImage = img;
					// Example: a 1920x1080 frame needs 1920*1080*4 = 8,294,400 bytes. The buffer
					// is reallocated only when that size changes.
					int imgSize = img.Bounds.width * img.Bounds.height * 4;
					if (captureInfo.scBytes.Length != imgSize)
					{
						captureInfo.scBytes = new byte[imgSize];
					}
					// Copies from the unmanaged frame pointer, then flags the entry for Update to
					// consume.
					Marshal.Copy(img.Data, captureInfo.scBytes, /*dest_Index */0, captureInfo.scBytes.Length);
					captureInfo.scDataChanged = true;
				}
			}
		}

		/// <summary>
		/// モニター画像取得.
		/// </summary>
		void ImageMonitorCallback(Image img, Monitor monitor)
		{
			lock (captureInfos_)
			{
				// Only the first frame from each monitor creates an entry. Later frames from the
				// same monitor are ignored.
				if (captureType_ == CaptureType.Monitor
					&& captureInfos_.ContainsKey(monitor.Name)//モニター名
					== false)
				{
					var captureInfo = new CaptureInfo();
					captureInfo.monitor = monitor;
					captureInfos_.Add(monitor.Name, captureInfo);
					GetImage(captureInfo, img);
				}
			}
		}

		/// <summary>
		/// ウィンドウ画像取得.
		/// </summary>
		void ImageWindowCallback(Image img, Window window)
		{
			lock (captureInfos_)
			{
				if (captureType_ != CaptureType.Window)
				{
					return;
				}
				// The string of the handle's hash is the key, matching the completion check in
				// phase 2000.
				string key = window.Handle.GetHashCode().ToString();
				if (!captureInfos_.ContainsKey(key))
				{
					var captureInfo = new CaptureInfo();
					captureInfo.window = window;
					captureInfos_.Add(key, captureInfo);
					GetImage(captureInfo, img);
				}
			}
		}

		public void OnClickScreen(int index, NodeShareScreenGridScrollData data)
		{
			// While capture is still running, a click only records the selection, and phase 2000
			// enables OK when it ends. After capture, OK follows whether the clicked cell has a
			// preview.
			if (setupPhase_ != -1)
			{
				isSelcted_ = true;
			}
			else
			{
				eventButton1.ColliderButton.interactable = data.id < keepCaptureInfos_.Count;
			}
			selectedData_ = data;
			gridScroll.SetSelected(data.id, true);
		}

		bool AddLoudspeakerMicrophone()
        {
			// Asks the loudspeaker manager for a free microphone index and requests that
			// microphone for screen sharing, passing whether the loudspeaker area is disabled. The
			// result decides whether Event1 goes on to share.
			bool isAreaChat = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
			int targetMicIdx = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.FindAvailableMicIndex();
			return SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.GetMicExecute(targetMicIdx, !isAreaChat, LoudSpeakerVoiceChatManager.GetMicFrom.ShareScreen);
        }

		/// <summary>
		/// One source's captured frame: the bytes and Image come from the callback, and the texture
		/// and sprite are built in Update by CreateTexture.
		/// </summary>
		public class CaptureInfo
		{
			public Image scImage;
			public Texture2D scTexture;
			public bool scDataChanged;
			public Monitor monitor;
			public Window window;
			public Sprite sprite;
			/// <summary>
			/// Starts empty so that GetImage can lock on it and compare its length before the first
			/// frame arrives.
			/// </summary>
			public byte[] scBytes = new byte[0];
		}

		enum CaptureType
		{
			None,
			Monitor,
			Window
		};
	}
}
