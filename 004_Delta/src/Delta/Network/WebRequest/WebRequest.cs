/*
 * Runs one HTTP call as a coroutine and turns the outcome into a single integer code. StartRequest
 * marks the request Ready and drives RequestCoroutine, which sends a POST when form data is given
 * and a GET otherwise, waits for completion, decodes the body and parses it as a BaseResponse.
 * After ErrorCheck sets Complete or Failed, the coroutine applies server time and inventory diffs,
 * hands the buffered object to WebRequestManager and calls its FinishRequest, then invokes the
 * success or failure callback. The reply text and bytes are published on the manager singleton for
 * the container classes to read.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Core.GameTime;
using Delta.Network.Inventory;

namespace Delta.Network.WebRequest
{
	/// <summary>
	/// WebRequestのクラス
	/// </summary>
	public class WebRequest
	{
        /// <summary>
        /// 成功
        /// </summary>
        public const int Success = 0;
        /// <summary>
        /// ネットワークエラー
        /// </summary>
        public const int NetworkError = 100;
        /// <summary>
        /// 致命的なエラー
        /// </summary>
        public const int FatalError = 200;
        /// <summary>
        /// リクエスト中止(回線落ちも含む)
        /// </summary>
        public const int RequestAbort = 101;

        /// <summary>
        /// Server error code for maintenance; DefaultFailureHandling in the manager matches it to
        /// show the maintenance popup.
        /// </summary>
        public const int ErrorMaintenance = -11001;

		/// <summary>
		/// Error0 is compared with responseCode, which stays 0 when no HTTP response arrived.
		/// </summary>
		public const long Error0 = 0;
		public const long Error400 = 400;
		public const long Error500 = 500;

		public const int REQUEST_TIME_OUT = 120;

		/// <summary>
		/// 通信状態
		/// </summary>
		public enum State
		{
            /// <summary>
            /// 準備中
            /// </summary>
            Ready,
            /// <summary>
            /// 通信中
            /// </summary>
            Loading,
            /// <summary>
            /// 通信完了
            /// </summary>
            Complete,
            /// <summary>
            /// 通信失敗
            /// </summary>
            Failed,
            /// <summary>
            /// None
            /// </summary>
            None = -999,
		};


		/// <summary>
		/// 通信状態
		/// </summary>
		public State ConnectState = State.None;


		/// <summary>
		/// Reply text for this instance; it is set only on the JSON path, so for Byte requests it
		/// stays at its previous value, normally null, and that is what gets parsed.
		/// </summary>
		private string Json { get; set; }

		private byte[] bytes;

		#region Parameta


		/// <summary>
		/// リクエスト中止フラグ
		/// </summary>
		private bool IsAbort { get; set; }

		/// <summary>
        /// WebAPIのURL.
        /// </summary>
        public string URL;

		/// <summary>
		/// WebAPIから受け取るデータの種類
		/// </summary>
		public WebRequestManager.ReceiveType ReceiveDataType;

        /// <summary>
        /// リクエストに送る内容データ.
        /// </summary>
        public WWWForm RequestData;

        /// <summary>
        /// 成功時のコールバック
        /// </summary>
        /// <value></value>
        public System.Action SuccessCallBack;


        /// <summary>
        /// リクエストに失敗した時に呼び出されるハンドラー
        /// </summary>
        /// <value></value>
        public System.Action<int, ErrorContainer> FailureCallBack;

		/// <summary>
		/// 送信と同時に設定を行うオブジェクトのバッファ
		/// </summary>
		public object requestBuff;

        #endregion

        #region / Constructor

		/// <summary>
		/// リクエスト開始
		/// </summary>
		/// <value></value>
		public async void StartRequest()
		{

			// Ready is set before the coroutine starts so that the manager, which checks the head
			// of its queue for Ready or Loading, does not start this request a second time.
			ConnectState = State.Ready;
            await RequestCoroutine(URL, ReceiveDataType, RequestData, SuccessCallBack, FailureCallBack);
        }

		/// <summary>
		/// リクエストコルーチン
		/// </summary>
		/// <returns></returns>
		private IEnumerator RequestCoroutine(string url, WebRequestManager.ReceiveType type = WebRequestManager.ReceiveType.Json, WWWForm data = null, System.Action success = null, System.Action<int, ErrorContainer> failure = null)
        {
            ConnectState = State.Loading;
            UnityWebRequest request = null;

			// Up to three attempts. The loop continues only when the request was not aborted and
			// no HTTP status came back (responseCode 0), so any server answer, even an error
			// status, ends it. Example: code 0 and then 200 stops after the second attempt, while
			// three results of code 0 exhaust the loop and keep the last request.
			int retry = 0;
			while(retry++ < 3)
			{
	            // リクエスト生成.
	            if (data != null)
	            {
					request = UnityWebRequest.Post(url, data);
	            }
	            else
	            {
		            request = UnityWebRequest.Get(url);
		        }
				// リクエスト送信.
				var asyncop = request.SendWebRequest();

				// データ受信待ち.
				while (!asyncop.isDone)
				{
					// The abort flag is checked on every frame of the wait, so a call to Abort()
					// takes effect within one frame.
					if(IsAbort)
					{
						request.Abort();
					}
					yield return null;
				}

				if(IsAbort || request.responseCode != Error0){break;};
			}

			BaseResponse res = null;

			// Body handling is skipped on a network error; res stays null and ErrorCheck reports
			// NetworkError.
			if (!request.isNetworkError)
			{
				// 受信データ取得.
				if (request.downloadHandler != null)
				{
					//ダウンロードハンドラーを取得できたらテキストを取得して
					if(ReceiveDataType == WebRequestManager.ReceiveType.Json)
					{
						// The body is first treated as encrypted, compressed text; when
						// PreParseResponse returns null, the raw body is read as plain text
						// instead.
						Json = PreParseResponse(request.downloadHandler.data);
						if(Json == null)
						{
							Json = request.downloadHandler.text;
						}
					}

					// This is written for both receive types, so a Byte request publishes this
					// instance's Json, normally null.
					WebRequestManager.Instance.JsonText = Json;

					//ReceiveDatatypeがByteの時はbytesにサーバーデータを保存する
					if (ReceiveDataType == WebRequestManager.ReceiveType.Byte)
					{
						bytes = request.downloadHandler.data;
						WebRequestManager.Instance.Bytes = bytes;
					}
				}

				// 受信データのレスポンス解析.
				try
				{
					// Parse failures are only logged; res stays null and ErrorCheck then picks the
					// code from the HTTP status.
					res = BaseControll.GetResponse(Json);
				}
				catch(System.Exception e)
				{
					Debug.LogErrorFormat("response analysis failure Json:{0}", Json);
					Debug.LogErrorFormat("response analysis failure Exception:{0}", e);
				}
			}
			
			// The code and state are fixed before any side effect, so FinishRequest below already
			// sees Complete or Failed.
			int errorCode = ErrorCheck(request, res);
			ConnectState = errorCode == Success ? State.Complete : State.Failed;

			// Server time and inventory diffs are applied for failed replies too, whenever the
			// parsed body has a __bas section.
			TimeUpdate(res);
			InventoryUpdate(res);

            // requestObject holds this call's buffered object while FinishRequest and the
            // callbacks run, and it is cleared afterwards.
            WebRequestManager.Instance.requestObject = requestBuff;
            // FinishRequest runs before the callbacks. On success it removes this request from the
            // queue and starts the next one; on failure it parks this request for retry or skip.
            WebRequestManager.Instance.FinishRequest();

			switch(ConnectState)
			{
				case State.Complete: success?.Invoke(); break;
	            case State.Failed:
					Debug.LogWarningFormat("web request error : {0}, url : {1}", request.error, url);
	                // res?.__err is null when no body was parsed, so failure handlers must accept
	                // a null container.
	                failure?.Invoke(errorCode, res?.__err); 
		            break;
			}
			requestBuff = null;
			WebRequestManager.Instance.requestObject = null;
			request.Dispose();
		}

		/// <summary>
		/// エラー関連チェック
		/// </summary>
		/// <param name="request"></param>
		/// <param name="response"></param>
		/// <returns></returns>
		private int ErrorCheck(UnityWebRequest request, BaseResponse response)
		{
			// エラー
			int errorCode = Success;
			// Priority order: an abort wins over a network error, which wins over the checks based
			// on the body.
			if(IsAbort)
			{
				errorCode = WebRequest.RequestAbort;
			}
			else if(request.isNetworkError)
			{
				errorCode = WebRequest.NetworkError;
			}
			else
			{
				switch(ReceiveDataType)
				{
					case WebRequestManager.ReceiveType.Json:
						ErrorContainer errContainer = response?.__err;
						if(errContainer != null)
						{
							errorCode = errContainer.errCode;
						}
						else
						{
							// On the JSON path, Success comes only from an __err whose errCode is
							// 0. Without __err, a missing HTTP status (0) counts as NetworkError
							// and any status counts as FatalError; for example, a 200 whose body
							// lacks __err gives FatalError.
							errorCode = (request.responseCode == WebRequest.Error0)? WebRequest.NetworkError : WebRequest.FatalError;
						}
						break;
					case WebRequestManager.ReceiveType.Byte:
						if(request.isHttpError)
						{
							// Byte replies fail only on an HTTP error status, and the status
							// itself becomes the code; for example, 404 gives 404.
							errorCode = (int)request.responseCode;
						}
						break;
				}
			}
			return errorCode;
		}


		/// <summary>
		/// サーバー時間の反映
		/// </summary>
		/// <param name="response"></param>
		/// <returns></returns>
		private void TimeUpdate(BaseResponse response)
		{
			var container = response?.__bas;
			// A serverTime of 0 is treated as absent, so the game clock is set only from a
			// non-zero Unix time.
			if(container != null && container.serverTime != 0)
			{
				GameTimeManager.Instance.SetRequestTimeByUnixTime(container.serverTime);
			}
		}

		/// <summary>
		/// Inventoryの更新
		/// </summary>
		/// <param name="response"></param>
		/// <returns></returns>
		private void InventoryUpdate(BaseResponse response)
		{
			var container = response?.__bas;
			if(container?.addInventoryList != null)
			{
				// Add, remove and update diffs are applied in that order; each is skipped when its
				// list is missing or no InventoryManager instance exists.
				InventoryManager.Instance?.AddDiff(container.addInventoryList);
			}
			if(container?.removeInventoryList != null)
			{
				InventoryManager.Instance?.RemoveDiff(container.removeInventoryList);
			}
			if(container?.updateInventoryList != null)
			{
				InventoryManager.Instance?.UpdateDiff(container.updateInventoryList);
			}
		}

		/// <summary>
		/// 暗号化されたレスポンスを処理
		/// </summary>
		/// <param name="res"></param>
		/// <returns></returns>
		public static string PreParseResponse(byte[] res)
		{
			// Expected layout: the first 16 bytes are the CBC IV and the rest is ciphertext. A
			// body of 16 bytes or less, or one that fails to decrypt, yields null so the caller
			// falls back to raw text.
			var unzippedBytes = new System.Func<byte[]>(() => 
			{
				if(res.Length <= 16)
				{
					return null;
				}
				var iv = new byte[16];
				var ebarry = new byte[res.Length - 16];
				System.Buffer.BlockCopy(res, 0, iv, 0, 16);
				System.Buffer.BlockCopy(res, 16, ebarry, 0, ebarry.Length);
				// AES-256 in CBC mode with PKCS7 padding; a 128-bit block size makes these
				// Rijndael settings match AES.
				using (var rijndaelManaged = new System.Security.Cryptography.RijndaelManaged
				{
					BlockSize = 128,
					KeySize = 256,
					Mode = System.Security.Cryptography.CipherMode.CBC,
					Padding = System.Security.Cryptography.PaddingMode.PKCS7,
					IV = iv,
					Key = System.Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=")
				})
				{
					try
					{
						return rijndaelManaged.CreateDecryptor().TransformFinalBlock(ebarry, 0, ebarry.Length);
					}
					catch(System.Exception)
					{
						return null;
					}
				}
			})();

			if(unzippedBytes == null)
			{
				return null;
			}

			// The decrypted bytes are read as a gzip stream in 1024-byte chunks and decoded as
			// UTF-8.
			var pprese = new System.Func<string>(() => 
			{
				using(var source = new System.IO.MemoryStream(unzippedBytes))
				{
					using (var decompressionStream = new System.IO.Compression.GZipStream(source, System.IO.Compression.CompressionMode.Decompress))
					{
						var memoryStream = new System.IO.MemoryStream();
						int count = 0;
						var buffer = new byte[1024];
						while (0 < (count = decompressionStream.Read(buffer, 0, buffer.Length)))
						{
							memoryStream.Write(buffer, 0, count);
						}
						var bytes = memoryStream.ToArray();
						return System.Text.Encoding.UTF8.GetString(bytes);
					}
				}
			})();
			return pprese;
		}

		/// <summary>
		/// リクエスト中止
		/// </summary>
		/// <value></value>
		public void Abort()
		{
			// Only a Loading request can be flagged; a request in any other state ignores Abort.
			if(ConnectState == State.Loading)
			{
				IsAbort = true;
			}
		}


		#endregion
	}
}
