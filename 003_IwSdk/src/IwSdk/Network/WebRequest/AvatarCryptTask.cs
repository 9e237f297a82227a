/*
 * Fetches the encryption key for one binary and passes it to a delegate the caller supplies. The
 * caller names the binary with SetBinaryId and gives the callback with SetDelegate, which also
 * points the base task's ResultDelegate at Result. When the request ends, Result checks the
 * transport status, parses the JSON body and, if a delegate is set, calls it once on every path.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using IwSdk.Common;

namespace IwSdk.Network.WebRequest
{
	public class AvatarCryptTask : IW_WebRequestTask
	{
        // 暗号鍵獲得要求対計のアバターIDをセットする
        public void SetBinaryId(string binaryId)
		{
			binaryId_ = binaryId;
		}

		// 処理が終わったらdelegateを呼ぶ
		public void SetDelegate(AvatarCryptRequestDelegate func, CallbackContext context)
		{
			doneDelegate_ = func;
			doneContext_ = context;
			// 先ではResult中で処理する
			ResultDelegate = Result;
		}

		// webリクエストが終わったら行う処理
		private void Result(string url, UnityWebRequest request)
		{
			bool isSuccess = false;
			// ネット接続エラー
			if (request.isNetworkError || request.isHttpError)
			{
				IWLog.Warning("Request error " + request.responseCode + " " + url + " -> " + request.error, 4294967296ul);
				// 失敗
				if (doneDelegate_ != null)
				{
					// Network and HTTP failures pass a null key and a null body, but binaryId_ and
					// the context still go back so the caller can match the answer to its request.
					doneDelegate_(null, binaryId_, url, null, doneContext_);
				}
			}
			else
			{
				JSON_CryptResponse response = JsonUtility.FromJson<JSON_CryptResponse>(PreParseResponse(request.downloadHandler.data));
				byte[] key = null;
				// 通信成功
				if (request.responseCode == 200)
				{
					try
					{
						// Success needs status 200, result "OK" and exactly one key pair; a
						// response with two pairs, or none, falls through to the failure call with
						// a null key.
						if (response != null && response.__dat != null && response.__dat.result == "OK" && response.__dat.keyPairs != null && response.__dat.keyPairs.Count == 1)
						{
							// Convert.FromBase64String throws FormatException on malformed text;
							// the catch below logs it and isSuccess stays false.
							key = Convert.FromBase64String(response.__dat.keyPairs[0].aesKey);

                            IWLog.Log("CryptKey OK", 4294967296ul);
							isSuccess = true;
						}
					}
					catch (Exception e)
					{
						IWLog.Warning("down exception " + e.ToString(), 1ul);
					}
				}
				else
				{
					IWLog.Warning("down error response = " + request.responseCode, 1ul);
				}
				if (doneDelegate_ != null)
				{
					if (isSuccess)
					{
						// 成功
						doneDelegate_(key, binaryId_, url, request.downloadHandler.data, doneContext_);
					}
					else
					{
						// 失敗
						doneDelegate_(null, binaryId_, url, null, doneContext_);
					}
				}
			}
		}

		// アバターがダウンロードがDoneしたらデリゲートを起動する
		public delegate void AvatarCryptRequestDelegate(byte[] cryptKey, string binaryId, string fullURL, byte[] result, CallbackContext context);

		// アバター（バイナリファイル）のID
		private string binaryId_;

		// 終了したら呼んでもらうデリゲート
		private AvatarCryptRequestDelegate doneDelegate_;
		// 上のデリゲートに申送るコンテキスト
		private CallbackContext doneContext_;
	}
}
