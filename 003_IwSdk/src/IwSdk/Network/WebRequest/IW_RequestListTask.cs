/*
 * Fetches a list of the user's uploaded binaries and reports their codes through a
 * ListTaskDelegate. SetDelegate stores the callback and points the base task's ResultDelegate at
 * Result. Result parses the JSON body, collects each entry's binaryCode and builds an error
 * message on any failure.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using IwSdk.Common;

namespace IwSdk.Network.WebRequest
{
    public class IW_RequestListTask : IW_WebRequestTask
    {
		// @brief 処理完了なアバター読み込みを通知するデリゲート
		public delegate void ListTaskDelegate(bool isSuccess, string errorCode, string[] resultArray);

		public void SetDelegate(ListTaskDelegate delg)
		{
			taskDelegate_ = delg;
			ResultDelegate = Result;
		}

		// webリクエストが終わったら行う処理
		private void Result(string url, UnityWebRequest request)
		{
			// errorMes stays empty only on success, which decides whether a warning is logged; the
			// callback gets this text in its errorCode parameter.
			bool isSuccess = false;
			string errorMes = "";
			var resultCodeArray = new System.Collections.Generic.List<string>();
			if ( request.isNetworkError || request.isHttpError )
			{
				// ネット接続エラー
				errorMes = "List Request Network Error";
			}
			else
			{
				// 通信成功
				if( request.responseCode == 200 )
				{
					try
					{
                            // レスポンスの解析
						var json = UnityEngine.JsonUtility.FromJson<JSON_GetListResponse>(request.downloadHandler.text);
						// Only __dat.result == "OK" counts as success; for example, two
						// uploadFiles entries give a two-element array, isSuccess true and no
						// warning.
						if (json != null && json.__dat != null && json.__dat.result == "OK")
						{
							// If uploadFiles is missing, Length throws here, and the catch turns
							// that into "List Request exception" with an empty result.
							IWLog.Log("********** return code " + json.__dat.uploadFiles.Length, 4294967296ul);
							foreach (var file in json.__dat.uploadFiles)
							{
								resultCodeArray.Add(file.binaryCode);
							}
							isSuccess = true;
						}
						if( isSuccess == false )
						{
							errorMes = "List Request error : ";
							if (json != null && json.__err != null)
							{
								errorMes += json.__err.errMsg;
							}
						}
                        }
					catch (System.Exception)
					{
						errorMes = "List Request exception";
                    }
				}
				else
				{
					errorMes = "List Request Server Error : " + request.responseCode;
                }
			}

			if( errorMes != "" )
			{
				IWLog.Warning(errorMes, 1ul);
			}

			if (taskDelegate_ != null)
			{
				// The array is never null; on failure it is empty.
				taskDelegate_(isSuccess, errorMes, resultCodeArray.ToArray());
			}
		}

		// アバターリストリクエスト受信用JSONクラス（asdk_utilityのネストは動いてくれない）
		[Serializable]
		public class JSON_GetListResponse
		{
			public dat __dat;
			public err __err;

			[Serializable]
			public class dat
			{
				public UploadFiles[] uploadFiles;
				public string result;

				[Serializable]
				public class UploadFiles
				{
					public int binaryId;
					public int characterId;
					public string binaryCode;
					public string binaryName;
					public string binaryProfile;
					public string binaryHash;
					public string binaryPath;
					public string created;
					public string modified;
				}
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

		// web リクエストが終わったらすること
		private ListTaskDelegate taskDelegate_;
    }
}
