/*
 * Wraps the asynchronous steps used for master data in small task objects: web download, threaded
 * file load and save, StreamingAssets read, and gzip decompression. Each task starts its work in
 * its constructor and exposes IsWaiting and IsSucceeded for polling. Most tasks also accept a
 * callback that runs on completion. A load or save that cannot start is marked finished and failed
 * at once, and its callback runs before the constructor returns.
 */
using System.Threading.Tasks;
using System.IO;
using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using IwSdk.Common;

namespace Delta.Network.Master {
	internal class BaseTask {
		/// <summary>
		/// Both flags start true, and each task sets them when it finishes or fails to start.
		/// </summary>
		protected bool isWaiting = true;
		public bool IsWaiting { get { return isWaiting; } }

		protected bool isSucceeded = true;
		public bool IsSucceeded { get { return isSucceeded; } }
	}

	internal class WebDLTask : BaseTask {
		public byte[] result;

		private Action<bool, byte[]> onFinishFunc;

		public WebDLTask(string apiName, Container.BaseRequestData data = null, WebRequestManager.ReceiveType type = WebRequestManager.ReceiveType.Byte, Action<bool, byte[]> onFinish = null) {
			var manager = Core.Utility.SingletonMonoBehaviour<WebRequestManager>.Instance;

			this.onFinishFunc = onFinish;
			// The request starts immediately, and only one of OnSucceed or OnError is expected to
			// finish the task.
			manager.StartRequest(apiName, type, (WWWForm)data, OnSucceed, OnError);
		}

		private void OnSucceed() {
			this.isWaiting = false;
			this.isSucceeded = true;

			// The bytes are read from the request manager's shared Bytes property rather than from
			// a per-request value.
			this.result = Core.Utility.SingletonMonoBehaviour<WebRequestManager>.Instance.Bytes;
			this.onFinishFunc?.Invoke(this.isSucceeded, this.result);
		}

		private void OnError(int code, Container.ErrorContainer container) {
			this.isWaiting = false;
			this.isSucceeded = false;

			// On error the result is left as it was, normally null.
			WebRequestManager.DefaultFailureHandling(code, container);
			this.onFinishFunc?.Invoke(this.isSucceeded, this.result);
		}
	}

	internal class LoadTask : BaseTask {
		public byte[] result;

		public static ThreadFileLoaderManager fileLoaderManager;

		private Action<bool, byte[]> onDoneFunc;

		public LoadTask(string fileName, string folderPath, Action<bool, byte[]> onDoneFunc = null) {
			bool isLoaded = true;

			// The manager is looked up once and cached in a static field that every LoadTask
			// shares.
			if (fileLoaderManager == null) {
				fileLoaderManager = UnityEngine.Object.FindObjectOfType<ThreadFileLoaderManager>();
				if (fileLoaderManager == null) {
					isLoaded = false;
					UnityEngine.Debug.Log("ThreadFileLoaderManagerオブジェクトがありません");
				}
			}

			this.onDoneFunc = onDoneFunc;

			// A return value of 0 from StartLoad is treated as failure to start, and the callback
			// then receives false and null.
			if (!isLoaded || fileLoaderManager.StartLoad(fileName, folderPath, OnDone) == 0) {
				isWaiting = false;
				isSucceeded = false;
				this.onDoneFunc?.Invoke(false, null);
			}
		}

		private void OnDone(string fileName, string folderPath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context) {
			isWaiting = false;
			// Only Reason.Success counts as success, and the returned bytes are stored in either
			// case.
			isSucceeded = reason == ThreadFileLoader.Reason.Success;
			this.result = result;

			this.onDoneFunc?.Invoke(this.isSucceeded, this.result);
		}
	}

	internal class StreamingAssetsLoadTask : BaseTask {
		public byte[] Result { get; private set; }

		private DoneFunc onDoneDelegate;
		public delegate void DoneFunc(bool isSuccessful, byte[] result);

		private UnityWebRequest request;

		public StreamingAssetsLoadTask(string filePath, DoneFunc onDoneFunc = null) {
			onDoneDelegate = onDoneFunc;

            var url = $"{Application.streamingAssetsPath}/{filePath}";
            request = UnityWebRequest.Get(url);
            request.SendWebRequest().completed += OnDone;
		}

		private void OnDone(AsyncOperation obj) {
			isWaiting = false;
			// Success here depends only on isNetworkError.
			isSucceeded = !request.isNetworkError;
			Result = request.downloadHandler.data;
			onDoneDelegate?.Invoke(IsSucceeded, Result);
		}
	}

	internal class SaveTask : BaseTask {
		private static ThreadFileLoaderManager fileLoaderManager;
		private Action<bool, string> doneDelegate;

		public SaveTask(string fileName, string folderPath, byte[] data, Action<bool, string> doneDelegate = null) {
			bool isLoaded = true;

			if (fileLoaderManager == null) {
				fileLoaderManager = UnityEngine.Object.FindObjectOfType<ThreadFileLoaderManager>();
				if (fileLoaderManager == null) {
					isLoaded = false;
					UnityEngine.Debug.Log("ThreadFileLoaderManagerオブジェクトが存在しません");
				}
			}

			this.doneDelegate = doneDelegate;

			// If the save cannot start, the callback receives folderPath + fileName.
			if (!isLoaded || fileLoaderManager.StartSave(fileName, folderPath, data, OnDone) == 0) {
				isWaiting = false;
				isSucceeded = false;

				this.doneDelegate?.Invoke(this.isSucceeded, folderPath + fileName);
			}
		}

		private void OnDone(string fileName, string folderPath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context) {
			isWaiting = false;
			isSucceeded = reason == ThreadFileLoader.Reason.Success;

			// On completion, the callback receives folderPath alone.
			this.doneDelegate?.Invoke(this.isSucceeded, folderPath);
		}
	}

	internal class UnzipTask : BaseTask {
		public byte[] unzipped;

		/// <summary>
		/// バイナリの解凍。別スレッドで行われる
		/// </summary>
		/// <param name="data">圧縮されているバイナリ</param>
		private async void unzip(byte[] data) {
			// 別スレで解凍
			try {
			// Decompression runs on a thread-pool task, and the method returns to the constructor
			// at the first await.
			await Task.Run(() => {
				using (var input = new MemoryStream(data))
				using (var zipStream = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress)) {
					var outStream = new MemoryStream();

					// 読み込みのバイト数
					int readByte;
					// 読み込み用バッファ
					byte[] buffer = new byte[1024];
					// The output is copied in 1024-byte chunks until Read returns 0, which marks
					// the end of the gzip stream.
					while ((readByte = zipStream.Read(buffer, 0, buffer.Length)) > 0) {
						outStream.Write(buffer, 0, readByte);
					}

					unzipped = outStream.ToArray();
				}
			});
			} catch (Exception e) {
				UnityEngine.Debug.LogException(e);
			}

			// 処理の終了
			if (unzipped != null) {
				// Success is judged only by whether decompressed bytes were produced. An exception
				// leaves unzipped null and the task failed.
				isSucceeded = true;
			}
			// IsWaiting is cleared last, so a poller that sees it false can already read the final
			// unzipped value and success flag.
			isWaiting = false;
		}

		public UnzipTask(byte[] data) {
			// Null input finishes the task at once as failed, and no decompression starts.
			if (data == null) {
				isWaiting = false;
				isSucceeded = false;
				return;
			}

			unzipped = null;
			isWaiting = true;
			isSucceeded = false;

			unzip(data);
		}
	}
}
