/*
 * A popup that lets the user choose a webcam, shows a live preview of it and, on OK, passes the
 * chosen camera on for video sharing or chat. Initialize sets the texts for the mode, fills the
 * device dropdown and starts the SetupWebCamera coroutine. That coroutine opens the chosen device,
 * waits until it reports a real frame size, fills selectedWebCameraInfo_, builds the preview
 * textures and only then enables the OK button. Update copies camera pixels into the preview each
 * frame. Event1 and Event2 stop any pending setup and close the popup, and both release the input
 * lock that Initialize took.
 */
namespace Delta.Ui.Common
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Delta.Core.Language;
	using Delta.Core.Animation;
	using Delta.Core.Utility;
	using Delta.Sound;
	using Delta.Device;
	using Delta.Avatar;
	using Delta.PrivateSpeakArea;
	using Delta.Ui.GameMenu;
	using ImageDistribution;

	/// <summary>
	/// 共聴カメラ共有カメラ選択ポップアップ
	/// </summary>
	public class SetupShareCameraPopup : PopupBase
	{
		/// <summary>
		/// ポップアップパラメーター
		/// </summary>
		public class Param
		{
			/// <summary>
			/// ボタンタイトル
			/// </summary>
			public string title;
			/// <summary>
			/// ボタンが押されたときの再生S.E
			/// </summary>
			public string se;
			/// <summary>
			/// ボタンが押されたときの動作
			/// </summary>
			public Action action;
			/// <summary>
			/// ボタンが押された後閉じるか
			/// </summary>
			public bool isClose;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="_title">ボタンタイトル</param>
			/// <param name="_action">ボタンが押されたときの動作</param>
			/// <param name="close">ボタンが押された後閉じるか</param>
			public Param(string _title, Action _action = null, bool close = true, string _se = "")
			{
				// Only stores the values; a null action is allowed because callers invoke it with
				// ?.Invoke, and an empty se means no sound is played.
				title = _title;
				action = _action;
				isClose = close;
				se = _se;
			}
		}

		/// <summary>
		/// WebCameraモード
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// モードなし
			/// </summary>
			None,
			/// <summary>
			/// 映像共有
			/// </summary>
			Share,
			/// <summary>
			/// チャットカメラ
			/// </summary>
			Chat,
		}

		/// <summary>
		/// ボタンイベント取得
		/// </summary>
		public UiColliderCallbacker eventbtn { get { return this.eventButton1; } }

		/// <summary>
		/// ボタンイベント用パラメータ
		/// </summary>
		[SerializeField]
		protected UiColliderCallbacker eventButton1;
		/// <summary>
		/// ボタンイベント用パラメータ
		/// </summary>
		[SerializeField]
		protected UiColliderCallbacker eventButton2;
		/// <summary>
		/// ポップアップタイトル
		/// </summary>
		[SerializeField]
		private Text mTitle;

		/// <summary>
		/// ポップアップテキスト
		/// </summary>
		[SerializeField]
		protected Text mBody = null;

		/// <summary>
		/// WebCamデバイス変更用プルダウン
		/// </summary>
		[SerializeField]
		private Dropdown webCameraDeviceChangeUI = null;

		/// <summary>
		/// 表示オブジェクト
		/// </summary>
		[SerializeField]
		private GameObject viewObject = null;

		/// <summary>
		/// 画像のフレームオブジェクト
		/// </summary>
		[SerializeField]
		private GameObject viewFrame = null;

		/// <summary>
		/// 画像のサイズテキスト
		/// </summary>
		[SerializeField]
		private Text imageSizeText = null;

		/// <summary>
		/// 左右反転ボタンを制御するオブジェクト(解像度が見つからないと非表示)
		/// </summary>
		[SerializeField]
		private GameObject flipCheckObject = null;
		/// <summary>
		/// WebCameraの上下反転チェックボックスオン/オフ画像オブジェクト
		/// </summary>
		[SerializeField]
		private Image flipCheckImage = null;

		/// <summary>
		/// 画像マスク
		/// </summary>
		[SerializeField]
		private RectMask2D imageMask = null;

		/// <summary>
		/// 選択したカメラの情報
		/// </summary>
		private WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo_ = new WebCameraController.SelectedWebCameraInfo();

		/// <summary>
		/// Webカメラのプレビュー
		/// </summary>
		private PreviewInfo previewInfo_ = new PreviewInfo();

		/// <summary>
		/// ボタン1パラメータ
		/// </summary>
		private Param mButtonParam1;
		/// <summary>
		/// ボタン2パラメータ
		/// </summary>
		private Param mButtonParam2;

		/// <summary>
		/// 取得したWebCameraデバイス情報
		/// </summary>
		WebCamDevice[] webCamDevices_;

		/// <summary>
		/// カメラ準備用コルーチン(キャンセル用に保持)
		/// </summary>
		private Coroutine coroutineSetupWebCamera_;

		/// <summary>
		/// 配信映像表示用オブジェクト
		/// </summary>
		private GameObject viewingObject_;

		/// <summary>
		/// モード
		/// </summary>
		private Mode mode_;

		/// <summary>
		/// 送信するWebカメラ映像のビットレート
		/// </summary>
		private int bitrate_;

		/// <summary>
		/// Receives selectedWebCameraInfo_ in Event1's close callback, after the popup has closed
		/// and, in Share mode, only if a microphone was added.
		/// </summary>
		private Action<WebCameraController.SelectedWebCameraInfo> okCallback_;

		public Action<WebCameraController.SelectedWebCameraInfo> okCallback
		{
			set
			{
				okCallback_ = value;
			}
		}

		/// <summary>
		/// エリアチャット共聴中かどうか
		/// </summary>
		private bool isNowAreaChat_;

		/// <summary>
		/// 指定したモードで初期化
		/// </summary>
		/// <param name="viewingObject">映像共有用のオブジェクト</param>
		/// <param name="mode">利用モード</param>
		/// <param name="bitrate">送信するWebカメラ映像のビットレート(bps)</param>
		public void Initialize(GameObject viewingObject, Mode mode, int bitrate = 0)
		{

			//ボタンパラメータ作成
			Param param1 = new Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), null, true, "se_common_ok");
			// Both buttons close the popup and carry no action of their own; the OK and cancel
			// behaviour lives in the Close callbacks of Event1 and Event2.
			Param param2 = new Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel");

			this.viewingObject_ = viewingObject;
			this.mode_ = mode;
			// Not used for display; it is copied into selectedWebCameraInfo_.bitrate once a camera
			// has started, so the default of 0 ends up in the selection unchanged.
			this.bitrate_ = bitrate;

			Localizer localize = Singleton<ApplicationLanguage>.Instance.Localiz;

			if (mode_ == Mode.Share)
			{
				if (mTitle)
				{
					mTitle.text = localize.GetUIText("text_ui_custom_setupsharecamerapopup_1_1") + " (β)";

				}

				if (mBody)
				{
					// The area-chat state is read once here and kept, so Event1 later decides
					// about the loudspeaker microphone from this value, not the state at close
					// time.
					this.isNowAreaChat_ = SingletonMonoBehaviour<PrivateSpeakAreaManager>.Instance.GetNowAreaChat();
					if (this.isNowAreaChat_)
					{
						mBody.text = localize.GetUIText("text_ui_custom_setupsharecamerapopup_1_2");
					}
					else
					{
						mBody.text = localize.GetUIText("text_ui_custom_setupsharecamerapopup_1_3");
					}
				}
			}
			else if (mode_ == Mode.Chat)
			{
				if (mTitle)
				{
					mTitle.text = localize.GetUIText("text_ui_custom_setupsharecamerapopup_2_1");
				}

				if (mBody)
				{
					mBody.text = localize.GetUIText("text_ui_custom_setupsharecamerapopup_2_2");
				}
			}

			if (param1 != null)
			{
				if (eventButton1)
				{
					eventButton1.SetText = param1.title;
				}
			}
			if (param2 != null)
			{
				if (eventButton2)
				{
					eventButton2.SetText = param2.title;
				}
			}

			mButtonParam1 = param1;
			mButtonParam2 = param2;

			previewInfo_.viewFrame = viewFrame;
			previewInfo_.viewObject = viewObject;

			// The flip checkbox always starts unchecked, so each opening starts unflipped because
			// SetupWebCamera copies flipCheckImage.enabled into the selection.
			flipCheckImage.enabled = false;
			// The size label stays hidden until a camera reports a usable resolution in
			// SetupWebCamera.
			imageSizeText.transform.parent.gameObject.SetActive(false);
			imageSizeText.text = "";

			// The mask clips the preview only in Chat mode, where CreateTexture gives the frame a
			// square 1:1 ratio around a non-square image.
			imageMask.enabled = mode_ == Mode.Chat;

			// OK stays disabled until SetupWebCamera has a valid camera, so Event1 cannot hand on
			// an empty selection.
			eventButton1.GetComponent<Button>().interactable = false;

			// WebCameraデバイス変更用プルダウンの更新
			this.UpdateWebCameraDevicePullDown();

			// 前回と同じデバイスを選択する
			this.ChangeWebCameraDeviceChange();

			// コントローラーの入力制御（権利要求）
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("SetupShareCameraPopup");
		}

		/// <summary>
		/// ボタン1イベント
		/// </summary>
		public void Event1()
		{
			// Stopping the setup here keeps a half-started camera from being written into the
			// selection after the user has already decided.
			if (this.coroutineSetupWebCamera_ != null)
			{
				StopCoroutine(this.coroutineSetupWebCamera_);
				this.coroutineSetupWebCamera_ = null;
			}

			if (mButtonParam1 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam1.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam1.se);
				}

				if (mButtonParam1.isClose)
				{
					// Work that touches the camera runs in the Close callback, so it happens only
					// after the popup has finished closing.
					this.Close(() =>
					{
						//共聴中だったらマイク追加し、マイクがなかったら処理を終了する
						if (this.mode_ == Mode.Share && !this.isNowAreaChat_)
						{
							// In Share mode outside area chat, a failed microphone request stops
							// the camera and clears the selection, and returns before okCallback_
							// or any share registration.
							if (!this.AddLoudspeakerMicrophone())
							{
								//選択状態を解除しポップアップだけを閉じる
								if (selectedWebCameraInfo_.webCamTexture != null)
								{
									selectedWebCameraInfo_.webCamTexture.Stop();
								}
								selectedWebCameraInfo_.Destroy();
								return;
							}
						}

						mButtonParam1.action?.Invoke();

						// Called after the button's own action and before the share sender is set
						// up, with the same selectedWebCameraInfo_ object that the share setup
						// then uses.
						this.okCallback_?.Invoke(selectedWebCameraInfo_);

						if (mode_ == Mode.Share)
						{
							//自分を共有したい人として新規登録
							string sendCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
							// An unknown login falls back to an empty uuid; the size and flip
							// passed here are the values the coroutine measured and the flip the
							// user set.
							ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.CreateShareWebCameraInfo (sendCharacterUuid, this.viewingObject_, this.selectedWebCameraInfo_.textureWidth, this.selectedWebCameraInfo_.textureHeight, this.selectedWebCameraInfo_.flip);
							SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.SetupWebCameraForShareSender(shareWebCameraInfo, this.selectedWebCameraInfo_);
						}
					});
				}
				else
				{
					// With isClose false the popup stays open and the camera keeps running; only
					// the action runs.
					mButtonParam1.action?.Invoke();
				}
			}
			else
			{
				//閉じる
				Close();
			}

			// コントローラーの入力制御（権利解放）
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("SetupShareCameraPopup");
		}

		/// <summary>
		/// ボタン2イベント
		/// </summary>
		public void Event2()
		{
			if (this.coroutineSetupWebCamera_ != null)
			{
				StopCoroutine(this.coroutineSetupWebCamera_);
				this.coroutineSetupWebCamera_ = null;
			}

			if (this.mButtonParam2 != null)
			{
				if (!string.IsNullOrEmpty(mButtonParam2.se))
				{
					IWAudioManager.Instance.PlaySound(mButtonParam2.se);
				}

				if (this.mButtonParam2.isClose)
				{
					// Cancel always stops and clears the camera after the action has run, so
					// nothing is passed to okCallback_.
					this.Close(() =>
					{
						this.mButtonParam2.action?.Invoke();

						//選択状態を解除しポップアップだけを閉じる
						if (selectedWebCameraInfo_.webCamTexture != null)
						{
							selectedWebCameraInfo_.webCamTexture.Stop();
						}
						this.selectedWebCameraInfo_.Destroy();
					});
				}
				else
				{
					this.mButtonParam2.action?.Invoke();
				}
			}
			else
			{
				//閉じる
				Close();
			}

			// コントローラーの入力制御（権利解放）
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("SetupShareCameraPopup");
		}

		/// <summary>
		/// 入場時の動作
		/// </summary>
		/// <returns>Y</returns>
		protected override IEnumerator EnterAction()
		{
			// Old callbacks are cleared first so that reopening the popup does not attach Event1
			// or Event2 twice.
			this.eventButton1.ClearCallback();
			this.eventButton1.Callback = this.Event1;

			this.eventButton2.ClearCallback();
			this.eventButton2.Callback = this.Event2;

			yield return base.EnterAction();
		}

		/// <summary>
		/// 毎フレーム更新
		/// </summary>
		private void Update()
		{
			if (this.selectedWebCameraInfo_ != null)
			{
				// webCamColor is null from the start of SetupWebCamera until the new device
				// reports its size, so no copy runs while the camera is switching.
				if (this.selectedWebCameraInfo_.webCamTexture != null && this.selectedWebCameraInfo_.webCamColor != null)
				{
					// The buffer is sized to the width times height measured at startup, and the
					// preview texture is created with the same size in CreateTexture.
					this.selectedWebCameraInfo_.webCamTexture.GetPixels32(this.selectedWebCameraInfo_.webCamColor);

					this.previewInfo_.viewObjectTexture.SetPixels32(this.selectedWebCameraInfo_.webCamColor);
					this.previewInfo_.viewObjectTexture.Apply();
				}
			}
		}

		/// <summary>
		/// 表示用オブジェクトとプレビュー用テクスチャを作成する
		/// </summary>
		private void CreateTexture()
		{
			if (this.previewInfo_.viewObject != null)
			{
				Vector3 scale = this.previewInfo_.viewObject.transform.localScale;
				// Abs keeps this idempotent: y becomes -|y| when flipped and |y| when not, so a
				// scale of 1 becomes -1 and never flips back by being applied twice.
				scale.y = this.selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1f : Mathf.Abs(scale.y);
				this.previewInfo_.viewObject.transform.localScale = scale;

				//プレビュー用テクスチャを作成
				this.previewInfo_.CreateViewObjectTexture(this.selectedWebCameraInfo_.textureWidth, this.selectedWebCameraInfo_.textureHeight);
				// Both textures take the measured size, so they match the pixel buffer that Update
				// copies every frame.
				this.previewInfo_.CreateShrinkTexture(this.selectedWebCameraInfo_.textureWidth, this.selectedWebCameraInfo_.textureHeight);

				//表示用オブジェクトのアスペクト比を画像と同じにする。
				AspectRatioFitter aspectRatioFitter = previewInfo_.viewObject.GetComponent<AspectRatioFitter>();
				if (aspectRatioFitter != null)
				{
					aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
					// For example 1280x720 gives 1.777…, so the preview keeps the camera's shape
					// as its width changes.
					aspectRatioFitter.aspectRatio = (float)this.selectedWebCameraInfo_.textureWidth / (float)this.selectedWebCameraInfo_.textureHeight;
				}

				//表示用オブジェクトのフレームのアスペクト比を設定する。
				aspectRatioFitter = previewInfo_.viewFrame.GetComponent<AspectRatioFitter>();
				if (aspectRatioFitter != null)
				{
					aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;

					if (this.mode_ == Mode.Share)
					{
						//共有画面は画像のアスペクト比とする。
						aspectRatioFitter.aspectRatio = (float)this.selectedWebCameraInfo_.textureWidth / (float)this.selectedWebCameraInfo_.textureHeight;
					}
					else if (this.mode_ == Mode.Chat)
					{
						//チャットは正方形とする。
						aspectRatioFitter.aspectRatio = 1.0f;
					}
				}
			}
		}

		/// <summary>
		/// Webカメラ変更用ドロップダウン操作時の動作
		/// </summary>
		public void ChangeWebCameraDeviceChange()
		{
			// An empty or missing dropdown leaves the current camera as it is and starts nothing.
			if (this.webCameraDeviceChangeUI == null || this.webCameraDeviceChangeUI.options == null || this.webCameraDeviceChangeUI.options.Count <= 0)
			{
				return;
			}
			for (int i = 0; i < this.webCameraDeviceChangeUI.options.Count; i++)
			{
				if (this.webCameraDeviceChangeUI.value == i)
				{
					//WebカメラデバイスpullDownで見たく変更時の処理
					string webCameraDeviceName = this.webCameraDeviceChangeUI.options[i].text;
					// The choice is saved before the camera starts, so
					// UpdateWebCameraDevicePullDown below moves this device to the top.
					AppConfig.Instance.SetShareWebCameraDeviceSetting(webCameraDeviceName);

					if (coroutineSetupWebCamera_ != null)
					{
						// Only one setup coroutine runs at a time; starting a new one cancels any
						// earlier one.
						StopCoroutine(coroutineSetupWebCamera_);
					}
					coroutineSetupWebCamera_ = StartCoroutine(this.SetupWebCamera(webCameraDeviceName));
					break;
				}
			}
			// Rebuilding the list here reorders the options, so the chosen device ends up at index
			// 0 and selected.
			this.UpdateWebCameraDevicePullDown();
		}

		/// <summary>
		/// カメラ選択用PullDownの更新
		/// </summary>
		public void UpdateWebCameraDevicePullDown()
		{
			if (this.webCameraDeviceChangeUI != null && this.webCameraDeviceChangeUI.options != null)
			{
				this.webCameraDeviceChangeUI.ClearOptions();
				List<string> optionList = new List<string>();
				//デバイスの情報をpullDownに入れる
				this.webCamDevices_ = WebCamTexture.devices;
				if (this.webCamDevices_ != null && this.webCamDevices_.Length > 0)
				{
					foreach (var device in this.webCamDevices_)
					{
						optionList.Add(device.name);
					}
				}

				string prevDev = AppConfig.Instance.shareWebCameraDeviceSetting;
				for (var i = 0; i < optionList.Count; i++)
				{
					// Moves the saved device to the front by swapping; for [A, B, C] with C saved,
					// the list becomes [C, B, A].
					if (optionList[i] == prevDev)
					{
						var tmp = optionList[0];
						optionList[0] = prevDev;
						optionList[i] = tmp;
					}
				}

				this.webCameraDeviceChangeUI.AddOptions(optionList);

				//前回設定されていたデバイスがあるならセット
				for (var i = 0; i < this.webCameraDeviceChangeUI.options.Count; i++)
				{
					// If the saved name is no longer present, value is left unchanged and the
					// dropdown keeps whatever index it already had.
					if (this.webCameraDeviceChangeUI.options[i].text == AppConfig.Instance.shareWebCameraDeviceSetting)
					{
						this.webCameraDeviceChangeUI.value = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// WebCameraの初期化処理
		/// </summary>
		/// <param name="webCameraDeviceName">初期化するデバイスの名前</param>
		private IEnumerator SetupWebCamera(string webCameraDeviceName)
		{
			//黒塗りにして再取得中に変なものが見えないようにする
			TextureUtils.SetPixelFull(previewInfo_.viewObjectTexture, Color.black, true);

			this.imageSizeText.transform.parent.gameObject.SetActive(false);
			this.imageSizeText.text = "";

			//共聴の開始ボタンのみ画像取得後に有効化する
			this.eventButton1.GetComponent<Button>().interactable = false;

			//変更後のデバイスで送信画像を取得した時点で上書きされる
			selectedWebCameraInfo_.webCamColor = null;

			//カメラ選択用ポップアップが何もない状態から表示された場合
			//カメラ情報の初期化時に使用していたWebCamera情報を初期化してから、WebCameraデバイスを洗い出す。
			//WebCamera情報を初期化してから余剰に時間を開けて初期化しないとカメラアクセスエラー（git#1469）が発生する場合がある様子
			yield return new WaitForSeconds(0.5f);

			//このタイミングで停止/削除
			if (selectedWebCameraInfo_.webCamTexture != null)
			{
				selectedWebCameraInfo_.webCamTexture.Stop();
			}
			selectedWebCameraInfo_.Destroy();

			//取得したデバイス情報を元に選択されたデバイスのインスタンスを生成する。
			WebCamDevice[] webCamDevices = WebCamTexture.devices;
			if (webCamDevices.Length > 0)
			{
				//popupが開いてたらクローズ待ち(このタイミングでちゃんと取れてないと画像がキャッシュで入ったりする
				while (PopupManager.Instance.PopupAnimation)
				{
					yield return null;
				}

				//取得画像サイズ
				int requestedWidth = 1280;
				int requestedHeight = 720;

				if (this.mode_ == Mode.Chat)
				{
					requestedWidth = 320;
					requestedHeight = 240;
				}

				for (int webCamIndex = 0; webCamIndex < webCamDevices.Length; webCamIndex++)
				{
					// Devices are matched by name, so the first device with the dropdown's text is
					// the one opened.
					if (webCamDevices[webCamIndex].name == webCameraDeviceName)
					{
						//webCameraDeviceの起動
						WebCamTexture webCamTexture = new WebCamTexture(webCamDevices[webCamIndex].name, requestedWidth, requestedHeight);
						webCamTexture.Play();

						this.selectedWebCameraInfo_.webCamTexture = webCamTexture;

						//カメラ起動を待つ
						int texWidth = 0, texHeight = 0;
						//カメラへのアクセス権限がない場合は許可を求めるダイアログが出るためここでcoroutineが止まる
						//16以下だとエラー
						do
						{
							texWidth = webCamTexture.width;
							texHeight = webCamTexture.height;

							yield return null;
						}
						while (texWidth <= 16 || texHeight <= 16);

						if (!(texWidth <= 16) && !(texHeight <= 16))
						{
							//FPSが足りないと送られて来る映像がはぼ動かなくなる（体感的に5程度だとはぼ動かない
							webCamTexture.requestedFPS = 15;

							//選択した情報をメンバーに保存
							this.selectedWebCameraInfo_.webCamTexture = webCamTexture;
							this.selectedWebCameraInfo_.webCamDevice = webCamDevices[webCamIndex];
							this.selectedWebCameraInfo_.webCamIndex = webCamIndex;
							this.selectedWebCameraInfo_.textureWidth = texWidth;
							this.selectedWebCameraInfo_.textureHeight = texHeight;
							// For a measured 1280x720 this buffer holds 921600 pixels, one frame
							// of the camera.
							this.selectedWebCameraInfo_.webCamColor = new Color32[this.selectedWebCameraInfo_.textureWidth * this.selectedWebCameraInfo_.textureHeight];
							// The current checkbox state is carried into the new camera, so
							// switching devices keeps the user's flip choice.
							this.selectedWebCameraInfo_.flip = this.flipCheckImage.enabled;
							this.selectedWebCameraInfo_.bitrate = this.bitrate_;

							this.imageSizeText.transform.parent.gameObject.SetActive(true);
							this.imageSizeText.text = string.Format("{0}x{1}", texWidth, texHeight);

							// OK is enabled only here, once the selection is fully filled in and
							// the preview textures exist.
							this.eventButton1.GetComponent<Button>().interactable = true;

							// Must come after the size fields are set, because CreateTexture uses
							// textureWidth and textureHeight for the textures and the aspect
							// ratios.
							CreateTexture();
							break;
						}
					}

					// Waits one frame between devices, except after the last one.
					if (webCamIndex + 1 < webCamDevices.Length)
					{
						yield return null;
					}

				}
			}
		}

		/// <summary>
		/// 左右反転ボタン押下イベント
		/// </summary>
		public void OnClickFlipCheck()
		{
			this.flipCheckImage.enabled = !flipCheckImage.enabled;

			// The flag is written straight into the selection, so a flip changed after startup
			// still reaches okCallback_ and the share setup.
			this.selectedWebCameraInfo_.flip = this.flipCheckImage.enabled;

			// Uses the same Abs-based rule as CreateTexture, so the preview matches the flag after
			// every toggle.
			Vector3 scale = this.previewInfo_.viewObject.transform.localScale;
			scale.y = this.selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1f : Mathf.Abs(scale.y);
			this.previewInfo_.viewObject.transform.localScale = scale;
		}

		/// <summary>
		/// Returns whether the loudspeaker manager gave a live-camera microphone; when the
		/// loudspeaker area is already enabled, it passes false as the second argument to
		/// GetMicExecute.
		/// </summary>
		private bool AddLoudspeakerMicrophone()
		{
			bool isEnabledLoudspeakerArea = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
			// The index is passed on without a check, so GetMicExecute's return value alone
			// decides success.
			int micIndex = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.FindAvailableMicIndex();
			return SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.GetMicExecute(micIndex, !isEnabledLoudspeakerArea, LoudSpeakerVoiceChatManager.GetMicFrom.LiveCamera);
		}
	}
}
