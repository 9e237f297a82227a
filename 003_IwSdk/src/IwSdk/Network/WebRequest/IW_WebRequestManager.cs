/*
 * Queues web requests as GameObjects and runs at most four of them at a time. The Start methods
 * build a task component with its URL, form fields and callback, then append its object to
 * requestList_ without starting it. Update starts idle tasks in list order while fewer than LIMIT
 * are running, and destroys the head entry once it has ended. A download for a binary ID already
 * in the list is dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common.Constant;
using IwSdk.Common;
using UnityEngine.Networking;

namespace IwSdk.Network.WebRequest
{
    public class IW_WebRequestManager : MonoBehaviour
    {
        public void Initialize()
        {
            mInitialize = true;
        }

        /// <summary>
        /// Maps the running platform to the ID sent as binary_platform; any platform not listed
        /// falls back to Windows.
        /// </summary>
        private PlatformId GetPlatformType()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return PlatformId.mac;  // は使わないボツ
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return PlatformId.Windows;
                case RuntimePlatform.IPhonePlayer:
                    return PlatformId.iOS;
                case RuntimePlatform.Android:
                    return PlatformId.Android;
            }
			return PlatformId.Windows;
        }

		// アバターのダウンロードを開始する(汎用性を高めるためにdoneDelegateによる、完了検知仕様とした)
		public void StartDownloadRequest(string accountToken, string characteruuid, string deviceuuid, string url, string modelBinaryId, CategoryId category, AvatarRequestTask.AvatarWebRequestDelegate doneDelegate = null, CallbackContext context = null)
		{
			// 既に同じidのリクエストが存在している場合は何もしない
			foreach (GameObject avatar in requestList_)
			{
				AvatarRequestTask task = avatar.GetComponent<AvatarRequestTask>();
				if( task != null && task.BinaryId == modelBinaryId )
				{
					// A duplicate call returns without calling this doneDelegate, so only the
					// first caller's callback and context are used.
					return;
				}
			}

			GameObject avatarGet = new GameObject();
			avatarGet.name = "CacheWorker";

			// 所定のパラメータをセットしてリクエスト実行
			AvatarRequestTask avatarRequest = avatarGet.AddComponent<AvatarRequestTask>();
			avatarRequest.BinaryId = modelBinaryId;
			avatarRequest.URL = url + "binary/download";
			avatarRequest.SetPostParam("account_token", accountToken);
			avatarRequest.SetPostParam("account_uuid", characteruuid);
			avatarRequest.SetPostParam("character_uuid", characteruuid);
			avatarRequest.SetPostParam("binary_code", modelBinaryId);
			avatarRequest.SetPostParam("category_id", (int)category);
			avatarRequest.SetPostParam("binary_platform", (int)GetPlatformType());
			avatarRequest.SetPostParam("device_uuid", deviceuuid);
			// SetDelegate points the task's ResultDelegate at its Result method even when
			// doneDelegate is null.
			avatarRequest.SetDelegate(doneDelegate, context);

			// このコンポーネントの子オブジェクトとして登録
			avatarGet.transform.parent = transform;

			// リストに登録し処理待ちにする
			requestList_.Add(avatarGet);
		}

		// ワールドリスト一覧を取得する
		public void StartWorldListRequest(string accountToken, string characteruuid, string url, IW_RequestListTask.ListTaskDelegate delg)
		{
			GameObject worldList = new GameObject();
			worldList.name = "WorldList";

			// 所定のパラメータをセットしてリクエスト実行
			IW_RequestListTask listRequest = worldList.AddComponent<IW_RequestListTask>();
			listRequest.SetDelegate(delg);
			listRequest.URL = url + "my/world_list";
			listRequest.SetPostParam("account_token", accountToken);
			listRequest.SetPostParam("account_uuid", characteruuid);
			listRequest.SetPostParam("character_uuid", characteruuid);
			listRequest.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);

			// リストに登録し処理待ちにする
			requestList_.Add(worldList);
		}

		// アバターリスト一覧を取得する
		public void StartAvatarListRequest(string accountToken, string characteruuid, string url, IW_RequestListTask.ListTaskDelegate delg)
		{
			GameObject worldList = new GameObject();
			worldList.name = "AvatarList";

			// 所定のパラメータをセットしてリクエスト実行
			IW_RequestListTask listRequest = worldList.AddComponent<IW_RequestListTask>();
			listRequest.SetDelegate(delg);
			listRequest.URL = url + "my/avatar_list";
			listRequest.SetPostParam("account_token", accountToken);
			listRequest.SetPostParam("account_uuid", characteruuid);
			listRequest.SetPostParam("character_uuid", characteruuid);
			listRequest.SetPostParam("device_uuid", SystemInfo.deviceUniqueIdentifier);

			// リストに登録し処理待ちにする
			requestList_.Add(worldList);
		}

		// 暗号鍵を入手する
		public void StartCryptKey(string accountToken, string characteruuid, string deviceuuid, string url, string code,int category, AvatarCryptTask.AvatarCryptRequestDelegate delg = null, CallbackContext context = null)
		{
			GameObject worldList = new GameObject();
			worldList.name = "GetCrypt";

			// 所定のパラメータをセットしてリクエスト実行
			AvatarCryptTask cryptRequest = worldList.AddComponent<AvatarCryptTask>();
			cryptRequest.SetDelegate(delg, context);
			cryptRequest.SetBinaryId(code);
			cryptRequest.URL = url + "binary/key_list";
			cryptRequest.SetPostParam("account_token", accountToken);
			cryptRequest.SetPostParam("account_uuid", characteruuid);
			cryptRequest.SetPostParam("character_uuid", characteruuid);
			cryptRequest.SetPostParam("category_id", (int)category);
			cryptRequest.SetPostParam("device_uuid", deviceuuid);
			cryptRequest.SetPostParam("binary_codes", code);

			// リストに登録し処理待ちにする
			requestList_.Add(worldList);
		}
        void Start()
        {
			// 初期化されてなかったら初期化
			if (!mInitialize)
			{
				Initialize();
			}
		}

		// Update is called once per frame
		void Update()
		{
			// 終わったリクエストがあれば一個消す
			if (requestList_.Count > 0)
			{
				// Only the head entry is checked, so a finished task behind an unfinished one
				// stays listed until every entry before it has been removed.
				IW_WebRequestTask requestTask = requestList_[0].GetComponent<IW_WebRequestTask>();
				if (requestTask.IsEnd)
				{
					Destroy(requestList_[0]);

					requestList_.RemoveAt(0);
				}
			}

			// 待機中なら動かす
			int currentCount = 0;
			// Example: with six idle tasks, the first four start and currentCount reaches 4, so at
			// index 4 the method returns and the last two wait for a later frame.
			for (int i = 0; i < requestList_.Count; i++)
			{
				IW_WebRequestTask requestTask = requestList_[i].GetComponent<IW_WebRequestTask>();

				// 通信制限
				if (currentCount >= LIMIT)
				{
					IWLog.Log("同時リクエスト制限", 4294967296ul);
					return;
				}
				// 待機中 
				if (requestTask.IsIdle)
				{
					Debug.Log("start URL " + requestTask.URL);
					requestTask.StartRequest();
					++currentCount;
				}
				// 処理中
				else if (requestTask.IsExec)
				{
					++currentCount;
				}
			}
		}

		// リクエストマネージャの作成
		public static GameObject CreateWebRequestManager()
		{
			GameObject obj = new GameObject();
			obj.name = "CacheManager";
			obj.AddComponent<IW_WebRequestManager>();
			return obj;
		}

		// リクエスト処理中または終了しているが
		// 結果を受けとられていないアバターリクエスト
		private List<GameObject> requestList_ = new List<GameObject>();

		/// <summary>
		/// Set by Initialize, either when called from outside or from Start if it is still false.
		/// </summary>
		private bool mInitialize = false;

		/// <summary>
		/// Counts both tasks started this frame and tasks still executing.
		/// </summary>
		private const int LIMIT = 4;
	}
}
