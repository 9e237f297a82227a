/*
 * Implements IW_VideoControllerBase on top of a Unity VideoPlayer, which it finds on the
 * IW_VideoPlayer's object or adds there. Init configures render-texture output. LoadUrl and
 * LoadVideoClip set up audio, subscribe a one-shot prepareCompleted handler and call Prepare. When
 * preparation completes, a RenderTexture sized to the video is created and placed on every mesh in
 * _renderMeshList; the meshes' original textures are saved once so that BackupRestoreRenderTexture
 * can bring them back. Play seeks to the time elapsed since StartPlayTime, so viewers who start
 * late stay in step.
 */
namespace Delta.VtClient.Gimmick.VideoPlayerAction {
	using UnityEngine;
	using UnityEngine.Video;
	using System.Collections.Generic;
	using IwSdk.Component;
	using IwSdk.Component.Gimmick.Gadget;
	using Delta.Sound;

	/// <summary>
	/// 動画再生のコントローラ
	/// </summary>
	public class IW_VideoPlayerController : IW_VideoControllerBase {
		// 再生設定のComponent
		private IW_VideoPlayer iwVideoPlayer_ = null;
		// 動画再生機能
		private VideoPlayer videoPlayer_ = null;
		// 直前の動画の長さを記録しておく
		private float lastDuration_ = 0f;
		/// <summary>
		/// Holds one slot per entry in _renderMeshList, in the same order. A slot stays null when
		/// its entry has no mesh.
		/// </summary>
		private List<Texture> prevTexture_ = new List<Texture>();


		/// <summary>
		/// 再生先を指定する
		/// </summary>
		public void SetRenderTexture(RenderTexture renderTex_, int texW_, int texH_) {
			videoPlayer_.targetTexture = renderTex_;

			var length = iwVideoPlayer_._renderMeshList.Count;
			{
				// バックアップが必要だけど、初回は指定があるので事前に差込
				if (prevTexture_.Count != length) {
					prevTexture_.Clear();
					for (int i = 0; i < length; i++) {
						prevTexture_.Add(null);
						var item = iwVideoPlayer_._renderMeshList[i];
						var mesh = item.videoMesh_;
						if (mesh != null) {
							var mat = mesh.material;
							prevTexture_[i] = mat.GetTexture(item.textureName_);
						}
					}
				}
			}

			for (int i = 0; i < length; i++) {
				var item = iwVideoPlayer_._renderMeshList[i];
				var mesh = item.videoMesh_;
				if (mesh != null) {
					mesh.material.SetTexture(item.textureName_, renderTex_);

					// ビデオの比率を保障する
					{
						// Scales the mesh to keep the video's proportions within the background's
						// world scale. For example, with a 1920x1080 video and a background scale
						// of (4,3), fitting to height would make the width 5.33, which is wider
						// than 4. The code therefore fits to width and sets the mesh scale to (4,
						// 2.25).
						if (iwVideoPlayer_.isSizeRatioSet_ && item.videoBG_ != null) {
							var bgTrans = item.videoBG_;
							var scale = bgTrans.lossyScale;
							var isHei = scale.y < scale.x;

							var divW = 1f / (float)texW_;
							var divH = 1f / (float)texH_;

							var basT = (!isHei) ? divW : divH;
							var fitW = texW_ * divW * scale.x;
							var fitH = texH_ * divH * scale.y;

							var nextScale = 1f;
							if (isHei) {
								nextScale = scale.y;
								basT = divH;
								if (fitW < (texW_ * divH * nextScale)) {
									nextScale = scale.x;
									basT = divW;
								}
							} else {
								nextScale = scale.x;
								basT = divW;
								if (fitH < (texH_ * divW * nextScale)) {
									nextScale = scale.y;
									basT = divH;
								}
							}
							// The depth scale is copied from the background's local scale, so only
							// width and height are fitted.
							mesh.transform.localScale = new Vector3(texW_ * basT * nextScale, texH_ * basT * nextScale, bgTrans.transform.localScale.z);
						}
					}
				}
			}
		}


		//---------- コントローラー初期化処理 ------------

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(IW_VideoPlayer iwVideoPlayer) {
			// Reuses a VideoPlayer already on the object when there is one. Automatic playback is
			// turned off, because playback starts only through this class. Frames go to a render
			// texture with FitInside aspect, and looping follows the gadget's setting.
			this.iwVideoPlayer_ = iwVideoPlayer;
			this.videoPlayer_ = iwVideoPlayer.GetComponent<VideoPlayer>();
			if (this.videoPlayer_ == null) { this.videoPlayer_ = iwVideoPlayer.gameObject.AddComponent<VideoPlayer>(); }
			this.videoPlayer_.playOnAwake = false;
			this.videoPlayer_.isLooping = iwVideoPlayer.isLoop;
			this.videoPlayer_.waitForFirstFrame = true;
			this.videoPlayer_.renderMode = VideoRenderMode.RenderTexture;
			this.videoPlayer_.aspectRatio = VideoAspectRatio.FitInside;
			this.videoPlayer_.loopPointReached += this.OnLoopPointReached;
			this.videoPlayer_.errorReceived += this.OnError;
		}

		/// <summary>
		/// オーディオの初期化
		/// </summary>
		private void InitAudio() {
			// Runs on every new load. On WebGL, audio is routed directly per track when audio
			// sources exist, and turned off otherwise. Elsewhere, track i goes to audioArray[i].
			// Each source is registered with IWAudioManager as MOVIE audio.
			if (Application.platform == RuntimePlatform.WebGLPlayer) {
				// WebGLはAudioSourceネイティブ直接取得に切り替えてみる
				var audioArray = iwVideoPlayer_.audioSourceArray;
				if (audioArray != null && 0 < audioArray.Length) {
					videoPlayer_.audioOutputMode = VideoAudioOutputMode.Direct;

					for (ushort i = 0; i < audioArray.Length; i++) {
						videoPlayer_.EnableAudioTrack(i, true);
						videoPlayer_.SetTargetAudioSource(i, audioArray[i]);
						IWAudioManager.Instance.LoadAudioSourcesInHierarchy(audioArray[i].gameObject, Delta.Sound.AudioType.MOVIE, true);
					}
				} else {
					videoPlayer_.audioOutputMode = VideoAudioOutputMode.None;
				}

			} else {
				var audioArray = iwVideoPlayer_.audioSourceArray;
				videoPlayer_.audioOutputMode = VideoAudioOutputMode.AudioSource;

				// 再生で設定
				if (audioArray != null)
				{
					for (ushort i = 0; i < audioArray.Length; i++)
					{
						videoPlayer_.EnableAudioTrack(i, true);
						videoPlayer_.SetTargetAudioSource(i, audioArray[i]);
						IWAudioManager.Instance.LoadAudioSourcesInHierarchy(audioArray[i].gameObject, Delta.Sound.AudioType.MOVIE,true);
					}
				}
			}
		}


		/// <summary>
		/// 読み込み完了
		/// </summary>
		private void OnCompletePrepare(VideoPlayer vp) {
			// Unsubscribing inside the handler means each Prepare call produces exactly one
			// callback.
			this.videoPlayer_.prepareCompleted -= this.OnCompletePrepare;

			{
				if (vp.texture != null) {
					int w = vp.texture.width;
					int h = vp.texture.height;
					// Each completed preparation creates a new ARGB32 texture with the video's own
					// width and height and assigns it to the player and the meshes.
					SetRenderTexture(new RenderTexture(w, h, 1, RenderTextureFormat.ARGB32), w, h);
				}
			}

			if (this.onCompletePrepareCallback_ != null) { this.onCompletePrepareCallback_(); }
		}


		/// <summary>
		/// 再生終了
		/// </summary>
		private void OnLoopPointReached(VideoPlayer vp) {
			if (this.onLoopPointReachedCallback_ != null) { this.onLoopPointReachedCallback_(); }
		}


		/// <summary>
		/// エラー
		/// </summary>
		private void OnError(VideoPlayer source, string message) {
			Debug.LogError(message);
			// After an error, the pending prepare handler is removed so that a later success
			// cannot trigger a stale callback.
			this.videoPlayer_.prepareCompleted -= this.OnCompletePrepare;
			if (this.onErrorCallback_ != null) { this.onErrorCallback_(); }
		}


		//---------- コントローラー基本機能処理 ------------

		/// <summary>
		/// 起動時に再生するフラグ
		/// </summary>
		public override bool IsPlayOnAwake() { return this.videoPlayer_.playOnAwake; }


		/// <summary>
		/// 再生中
		/// </summary>
		public override bool IsPlaying() { return this.videoPlayer_.isPlaying; }


		/// <summary>
		/// 一時停止中
		/// </summary>
		public override bool IsPaused() { return false; }


		/// <summary>
		/// ループ
		/// </summary>
		public override bool IsLooping() { return this.videoPlayer_.isLooping; }


		//---------- 再生系処理 ------------

		/// <summary>
		/// URLを指定し再生
		/// </summary>
		public override bool LoadUrl(string url) {
			// If the URL is already set, the video plays immediately and false is returned. This
			// tells the caller that no preparation started and no completion callback will follow.
			if (this.videoPlayer_.url == url) {
				this.Play();
				return false;
			}

			this.InitAudio();
			// Removing the handler before adding it keeps at most one subscription, even if a
			// previous load never completed.
			this.videoPlayer_.prepareCompleted -= this.OnCompletePrepare;
			this.videoPlayer_.prepareCompleted += this.OnCompletePrepare;
			this.videoPlayer_.url = url;
			this.videoPlayer_.source = VideoSource.Url;
			this.videoPlayer_.Prepare();
			return true;
		}


		/// <summary>
		/// 動画クリップ指定し再生
		/// </summary>
		/// <param name="videoClip">再生対象 動画クリップ</param>
		public override void LoadVideoClip(VideoClip videoClip) {
			// WebGL cannot play clips, so the request is reported through the same error path as a
			// player error.
			if (Application.platform == RuntimePlatform.WebGLPlayer) {
				this.OnError(videoPlayer_, "WebGL cannot support videoclips!");
				return;
			}
			if (this.videoPlayer_.clip == videoClip) {
				this.Play();
				return;
			}

			this.InitAudio();
			this.videoPlayer_.prepareCompleted -= this.OnCompletePrepare;
			this.videoPlayer_.prepareCompleted += this.OnCompletePrepare;
			this.videoPlayer_.source = VideoSource.VideoClip;
			this.videoPlayer_.clip = videoClip;
			this.videoPlayer_.Prepare();
		}


		/// <summary>
		/// 最後にロードした物を再生
		/// </summary>
		public override void Play() {
			// The registered play callback fires before playback starts.
			if (this.playMoment_ != null) { this.playMoment_(); }
			this.videoPlayer_.Play();
			var timeDelta = IWTime.CurrentTime - base.StartPlayTime;
			if (0.0 < timeDelta) {
				// Duration is frameCount / frameRate. While either value is still zero, the
				// duration from the previous Play call is used instead.
				var vidDur = (this.videoPlayer_.frameCount == 0L || this.videoPlayer_.frameRate == 0f) ? this.lastDuration_ : ((float)this.videoPlayer_.frameCount / this.videoPlayer_.frameRate);
				var setTime = 0f;
				// With a 10 s video and 25 s elapsed, a looping video seeks to 25 - 2*10 = 5 s,
				// while a non-looping one is clamped to 10 s. When no time has elapsed, there is
				// no seek.
				if (this.videoPlayer_.isLooping) {
					// ループに対応するために、vidDur内ならそのまま、それを超えたとしてもループして時間を反映する
					setTime = (timeDelta < vidDur) ? (float)(timeDelta) : (float)(timeDelta - (int)(timeDelta / vidDur) * vidDur);
				} else {
					setTime = (timeDelta < vidDur) ? (float)(timeDelta) : (vidDur);
				}
				this.lastDuration_ = vidDur;
				this.videoPlayer_.time = setTime;
			}
		}


		/// <summary>
		/// 一時停止
		/// </summary>
		public override void Pause() {
			this.videoPlayer_.Pause();
		}


		/// <summary>
		/// 停止
		/// </summary>
		public override void Stop() {
			this.videoPlayer_.Stop();
			// Stopping also clears the texture through the base class.
			base.TextureClear();
		}


		//---------- 通常取得処理 ------------

		/// <summary>
		/// 取得：テクスチャ
		/// </summary>
		public override RenderTexture GetTexture() {
			return this.videoPlayer_.targetTexture;
		}


		/// <summary>
		/// 設定：テクスチャ
		/// </summary>
		public override void SetTexture(RenderTexture texture) {
			this.videoPlayer_.targetTexture = texture;
		}


		/// <summary>
		/// 全再生時間
		/// </summary>
		public override float GetPlayTime() {
			// Returns 0 until preparation has completed. After that, a clip reports its length and
			// a URL reports frameCount / frameRate.
			if (!this.videoPlayer_.isPrepared) { return 0.0f; }

			if (this.videoPlayer_.source == VideoSource.VideoClip) {
				if (this.videoPlayer_.clip != null) {
					return (float)this.videoPlayer_.clip.length;
				}
			} else if (this.videoPlayer_.source == VideoSource.Url) {
				if (!string.IsNullOrEmpty(this.videoPlayer_.url)) {
					return (float)this.videoPlayer_.frameCount / this.videoPlayer_.frameRate;
				}
			}

			return 0.0f;
		}


		/// <summary>
		/// 現在の再生時間
		/// </summary>
		public override float GetCurrntTime() {
			return (float)this.videoPlayer_.time;
		}


		/// <summary>
		/// 現在の再生時間設定
		/// </summary>
		public override void SetCurrntTime(float time) {
			this.videoPlayer_.time = time;
		}


		/// <summary>
		/// 再生時間が設定が可能か
		/// </summary>
		public override bool CanSetCurrntTime() {
			return this.videoPlayer_.canSetTime;
		}

		/// <summary>
		/// Puts back the textures that SetRenderTexture saved from each mesh material. If the mesh
		/// list has changed size since then, nothing is restored.
		/// </summary>
		public override void BackupRestoreRenderTexture() {
			var length = iwVideoPlayer_._renderMeshList.Count;
			{
				if (prevTexture_.Count != length) {
					// 指定したのに数が違ったというのは、通常ではありえない
					return;
				}
			}

			for (int i = 0; i < length; i++) {
				var item = iwVideoPlayer_._renderMeshList[i];
				var mesh = item.videoMesh_;
				if (mesh != null) {
					mesh.material.SetTexture(item.textureName_, prevTexture_[i]);
				}
			}
		}
	}
}
