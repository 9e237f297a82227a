/*
 * Downloads one binary by ID and passes its bytes to a delegate the caller supplies. BinaryId or
 * SetBinaryId names the binary. SetDelegate stores the callback and context and points the base
 * task's ResultDelegate at Result, which runs when the request ends. A network or HTTP error, or
 * any status other than 200, is reported with an empty byte array.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using IwSdk.Common.Constant;
using IwSdk.Common;

namespace IwSdk.Network.WebRequest
{
    public class AvatarRequestTask : IW_WebRequestTask
    {
		// アバターIDをセットする
		public void SetBinaryId(string binaryId)
		{
			binaryId_ = binaryId;
		}

		// 処理が終わったらdelegateを呼ぶ
		public void SetDelegate(AvatarWebRequestDelegate func, CallbackContext context)
		{
			doneDelegate_ = func;
			doneContext_ = context;
			// 先ではResult中で処理する
			ResultDelegate = Result;
		}

		// アバターIDのセット
		// BinaryId : 対象となるアバターのID
		public string BinaryId
		{
			get { return binaryId_; }
			set { binaryId_ = value; }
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
					// Failure passes a zero-length array, never null.
					doneDelegate_(binaryId_, url, new byte[0], doneContext_);
				}
			}
			else
			{
				// 通信成功
				if (request.responseCode == 200)
				{
					try
					{
                            isSuccess = true;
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
						doneDelegate_(binaryId_, url, request.downloadHandler.data, doneContext_);
					}
					else
					{
						// 失敗
						doneDelegate_(binaryId_, url, new byte[0], doneContext_);
					}
				}
			}
		}

		// アバターがダウンロードがDoneしたらデリゲートを起動する
		public delegate void AvatarWebRequestDelegate(string binaryId, string fullURL, byte[] result, CallbackContext context);

		// バイナリリクエスト受信用JSONクラス（ネストしてる場合、asdk_utilityはうまく動かない）
		[Serializable]
		public class JSON_BinaryResponse
		{
			public dat __dat;
			public err __err;
			[Serializable]
			public class dat
			{
				public string result;
			}
			[Serializable]
			public class err
			{
				public int errCode;
				public string errMsg;
				public int errVar;
				public int errLoc;
			}
		}

		// アバター（バイナリファイル）のID
		private string binaryId_;

		// 終了したら呼んでもらうデリゲート
		private AvatarWebRequestDelegate doneDelegate_;
		// 上のデリゲートに申送るコンテキスト
		private CallbackContext doneContext_;
    }
}
