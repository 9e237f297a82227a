/*
 * Keeps a queue of WebRequest objects and runs them one at a time, head first. The public
 * StartRequest builds a request from the current base URL plus an API name, attaches the buffered
 * setRequestObject, enqueues it and starts the head if idle. Each request calls FinishRequest when
 * done, which either removes a completed head and starts the next or parks a failed head in
 * failedRequest until RetryRequest or FailedNextRequest is called. The static URL property picks
 * the server base from URLtype and SSLEnabled, and DefaultFailureHandling is the shared failure
 * callback that shows popups by error code.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Delta.Core.Utility;
using Delta.Core.GameTime;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Core.Language;
using Delta.EditMode;
using Delta.CloudGaming;

namespace Delta.Network.WebRequest
{
	/// <summary>
	/// WebRequestマネージャ
	/// サーバーとのコネクションシーケンスを管理する.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Runtime", "CS2002:単一のパブリック staic プロパティにアクセスしないでください", Justification = "<保留中>")]
	public class WebRequestManager : SingletonMonoBehaviour<WebRequestManager>
    {
		/// <summary>
		/// 通信中かどうか
		/// </summary>
		public bool NowLoading;

		#region URL

        /// <summary>
        /// サーバー指定用Enum
        /// </summary>
        /// <remarks>
        /// 接続先を設定したいときに使用する
        /// 例：WebRequestManager.URLtype = WebRequestManager.ConnectURLtype.Stg;
        /// </remarks>
        public enum ConnectURLtype
        {
            /// <summary>
            /// 開発
            /// </summary>
            Dev,
            /// <summary>
            /// ステージング
            /// </summary>
            Stg,
            /// <summary>
            /// 評価
            /// </summary>
            Env01,
            /// <summary>
            /// ローカル
            /// </summary>
            Local,
			/// <summary>
			/// 負荷試験
			/// </summary>
			Load,
            /// <summary>
            /// 審査
            /// </summary>
            Review,
            /// <summary>
            /// 結合01
            /// </summary>
            Test01,
            /// <summary>
            /// 結合02
            /// </summary>
            Test02,
            /// <summary>
            /// odev00
            /// </summary>
            ODev00,
            /// <summary>
            /// odev01
            /// </summary>
            ODev01,
            /// <summary>
            /// odev02
            /// </summary>
            ODev02,
            /// <summary>
            /// odev03
            /// </summary>
            ODev03,
            /// <summary>
            /// odev04
            /// </summary>
            ODev04,
            /// <summary>
            /// odev05
            /// </summary>
            ODev05,
            /// <summary>
            /// odev06
            /// </summary>
            ODev06,
            /// <summary>
            /// odev07
            /// </summary>
            ODev07,
            /// <summary>
            /// odev08
            /// </summary>
            ODev08,
            /// <summary>
            /// odev09
            /// </summary>
            ODev09,
            /// <summary>
            /// odev10
            /// </summary>
            ODev10,
            /// <summary>
            /// odev11
            /// </summary>
            ODev11,
            /// <summary>
            /// 審査テスト用
            /// </summary>
            ReviewTest,
            /// <summary>
            /// リリース周り確認用
            /// </summary>
            Release,
        }

        /// <summary>
        /// When false, servers built from a constant without a scheme use http instead of https;
        /// Local, Load, Review and ODev05 ignore it.
        /// </summary>
        public static bool SSLEnabled = true;

		const string http = "http";
		const string https = "https";

		// サーバーURL
		/// <summary>
		/// 開発サーバー
		/// </summary>
		public const string DevURL     = "://dev.game-api.example:8083/";
        /// <summary>
        /// ステージング
        /// </summary>
        public const string StgURL     = "://stg.game-api.example/";
        /// <summary>
        /// 評価サーバー
        /// </summary>
        public const string Env01URL     = "://env01.game-api.example/";
        /// <summary>
        /// 本番
        /// </summary>
        public const string PrdURL     = "://prd.game-api.example/";
		/// <summary>
		/// ローカル
		/// </summary>
		public const string LocalURL   = "http://local.game-api.example/";
		/// <summary>
		/// 負荷試験
		/// </summary>
		public const string LoadURL    = "http://loadtest.game-api.example:8040/";
		/// <summary>
		/// Only the host part is stored in these constants; the URL property adds the scheme.
		/// </summary>
		public const string Test01URL  = "://dev.game-api.example:8080/";
		public const string Test02URL  = "://dev.game-api.example:8083/";
        public const string ODev00URL  = "://odev.game-api.example:40000/";
        public const string ODev01URL  = "://odev.game-api.example:8080/";
        public const string ODev02URL  = "://odev.game-api.example:8083/";
        public const string ODev03URL  = "://odev.game-api.example:8030/";
        public const string ODev04URL  = "://odev.game-api.example:8040/";
        public const string ODev05URL  = "://odev5.game-api.example/";
        public const string ODev06URL  = "://odev.game-api.example:8060/";
        public const string ODev07URL  = "://odev.game-api.example:8070/";
        public const string ODev08URL  = "://odev.game-api.example:8086/";
        public const string ODev09URL  = "://odev.game-api.example:8090/";
        public const string ODev10URL  = "://container10.odev.game-api.example/";
        public const string ODev11URL  = "://odev.game-api.example:8110/";
        /// <summary>
        /// 審査テスト用
        /// </summary>
        public const string ReviewTestURL     = "://review.game-api.example/";
        /// <summary>
        /// リリース周り確認用
        /// </summary>
        public const string ReleaseURL  = "://app.release.example/";

        /// <summary>
        /// 審査テスト用の値保存
        /// </summary>
        public static string ReviewURL = "";

        /// <summary>
        /// Stores a full base URL for the Review target and switches URLtype to it. URL then
        /// returns ReviewURL unchanged, so it must include the scheme and the trailing slash that
        /// API names are appended to.
        /// </summary>
        public static void SetReviewUrl(string url)
        {
            ReviewURL = url;
            URLtype = ConnectURLtype.Review;
        }

		/// <summary>
		/// WebRequestする先
		/// </summary>
		public static ConnectURLtype URLtype = ConnectURLtype.Dev;

		/// <summary>
		/// URL		
		/// </summary>
		public static string URL
		{
			get
			{
				// Constants without a scheme get https or http from SSLEnabled, while LocalURL and
				// LoadURL already contain http. Example: Stg with SSLEnabled false gives http
				// followed by StgURL.
				switch(URLtype)
				{
					case ConnectURLtype.Dev:    return (SSLEnabled ? https : http) + DevURL;
					case ConnectURLtype.Stg:    return (SSLEnabled ? https : http) + StgURL;
					case ConnectURLtype.Env01:    return (SSLEnabled ? https : http) + Env01URL;
					case ConnectURLtype.Local:  return LocalURL;
					case ConnectURLtype.Load:   return LoadURL;
					// Review returns ReviewURL, which stays empty until SetReviewUrl is called.
					case ConnectURLtype.Review: return ReviewURL;
					case ConnectURLtype.Test01: return (SSLEnabled ? https : http) + Test01URL;
					case ConnectURLtype.Test02: return (SSLEnabled ? https : http) + DevURL;
					case ConnectURLtype.ODev00: return (SSLEnabled ? https : http) + ODev00URL;
					case ConnectURLtype.ODev01: return (SSLEnabled ? https : http) + ODev01URL;
					case ConnectURLtype.ODev02: return (SSLEnabled ? https : http) + ODev02URL;
					case ConnectURLtype.ODev03: return (SSLEnabled ? https : http) + ODev03URL;
					case ConnectURLtype.ODev04: return (SSLEnabled ? https : http) + ODev04URL;
					// ODev05 always uses https, whatever SSLEnabled says.
					case ConnectURLtype.ODev05: return https + ODev05URL;
					case ConnectURLtype.ODev06: return (SSLEnabled ? https : http) + ODev06URL;
					case ConnectURLtype.ODev07: return (SSLEnabled ? https : http) + ODev07URL;
					case ConnectURLtype.ODev08: return (SSLEnabled ? https : http) + ODev08URL;
					case ConnectURLtype.ODev09: return (SSLEnabled ? https : http) + ODev09URL;
					case ConnectURLtype.ODev10: return (SSLEnabled ? https : http) + ODev10URL;
					case ConnectURLtype.ODev11: return (SSLEnabled ? https : http) + ODev11URL;
					case ConnectURLtype.ReviewTest: return (SSLEnabled ? https : http) + ReviewTestURL;
					case ConnectURLtype.Release: return (SSLEnabled ? https : http) + ReleaseURL;
					default: return DevURL;
				}
			}
		}

		/// <summary>
		/// リソース用URLの設定
		/// </summary>
		private static string resURL = "";

		/// <summary>
		/// リソースのURLセット
		/// </summary>
		/// <param name="url"></param>
		public static void SetResourceURL(string url)
		{
			resURL = url;
		}

		/// <summary>
		/// リソース用URLの取得
		/// </summary>
		/// <returns></returns>
		public static string GetResourceURL()
		{
			// An empty resURL falls back to the API base URL, so resources come from the API
			// server until SetResourceURL gives a value.
			if (resURL == "")
			{
				return URL;
			}
			else
			{
				return resURL;
			}
		}
		#endregion

		/// <summary>
		/// WebAPIから受け取るデータの種類
		/// </summary>
		public enum ReceiveType
		{
			Json,
			Byte,
		}

		/// <summary>
		/// 送受信したJson
		/// </summary>
		[System.NonSerialized]
		public string JsonText;

		/// <summary>
		/// 送受信したBytes
		/// </summary>
		[System.NonSerialized]
		public byte[] Bytes;

		/// <summary>
		/// WebRequestのクラス
		/// </summary>
		private List<WebRequest> webRequestList = new List<WebRequest>();

        /// <summary>
        /// URLをセットしてリクエスト処理とコールバック処理を開始する.
        /// </summary>
        /// 
        /// <example>
        ///  // エラーが発生した時のコールバックを使用した例.
        /// WebRequestManager.Instance.StartRequest("account/link", (Action)OnAccountLinkComplete, (Action<int>)OnError);
        /// 
        ///  // エラー発生したら、共通処理で失敗時の動作を行わない例.
        /// WebRequestManager.Instance.StartRequest("account/link", (Action)OnAccountLinkComplete);
        /// </example>
        /// 
		/// <param name="failure">
        /// リクエスト中に失敗した場合のコールバック.
        /// メソッドの引数(int)にはエラーコードが渡される.
        /// nullの場合、エラーが起きた時の共通処理(リトライorタイトルに戻る)が発生し、
        /// コールバックは成功時にのみ呼ばれる.
        /// </param>
        /// <param name="url">リクエスト時に使用するURL.</param>
        /// <param name="success">リクエスト中に成功した場合のコールバック.</param>
        /// <param name="type">リクエスト時に受け取るデータの種類</param>. 使わないときはJsonで
		/// <param name="data">送るデータ</param>
		public void StartRequest(string apiName, ReceiveType type = ReceiveType.Json, WWWForm data = null, System.Action success = null, System.Action<int, ErrorContainer> failure = null)
        {
            // The full URL is fixed at enqueue time, so changing URLtype later does not redirect
            // requests already queued. A null failure callback is replaced by
            // DefaultFailureHandling, so every failure reaches some handler.
            var req = new WebRequest()
			{
				URL = URL + apiName,
				ReceiveDataType = type,
				RequestData = data,
				SuccessCallBack = success,
                FailureCallBack = failure ?? DefaultFailureHandling,
				ConnectState = WebRequest.State.None
			};
			// setRequestObject is a one-shot buffer: the next enqueued request takes it and it is
			// cleared, so set it just before calling StartRequest.
			req.requestBuff = setRequestObject;
			setRequestObject = null;
            webRequestList.Add(req);

			int index = 0;

			// Only the queue head is ever run. If the head is Ready or Loading, the new request
			// waits until FinishRequest advances the queue; otherwise the head is started, and
			// that may be an earlier request rather than this one.
			var webReq = webRequestList[index];
			if(webReq.ConnectState == WebRequest.State.Loading 
				|| webReq.ConnectState == WebRequest.State.Ready){ return; }

			// リクエスト開始.
			StartRequest();

        }


        /// <summary>
        /// リクエストの終了
        /// </summary>
        public void FinishRequest()
        {
            // Each WebRequest calls this after setting its final state; only the head is
            // inspected, and it is the request that ran.
            if(webRequestList.Count < 1){ return; }

			int index = 0;

            var webReq = webRequestList[index];

			if(webReq.ConnectState == WebRequest.State.Complete)
			{
				// Removing the head before StartRequest makes the next queued request the new
				// head.
				webRequestList.RemoveAt(index);
				StartRequest();
			}
			else if(webReq.ConnectState == WebRequest.State.Failed)
			{
				// A failed head stays in the queue and blocks later requests until RetryRequest
				// reruns it or FailedNextRequest drops it.
				failedRequest = webReq;
			}
		}

		WebRequest failedRequest;

		public bool isErrorLoadStop;

		/// <summary>
		/// Drops the parked failed request from the queue and starts the next one; does nothing
		/// when no failure is parked.
		/// </summary>
		public void FailedNextRequest(){
			if(failedRequest == null)
			{
				return;
			}

			webRequestList.Remove(failedRequest);
			failedRequest = null;

            StartRequest();
		}

		/// <summary>
		/// Restarts the parked failed request in place and returns true. False means there was
		/// nothing to retry, and DefaultFailureHandling answers that by showing the error again.
		/// </summary>
		public bool RetryRequest(){

			if(failedRequest == null)
			{
				return false;
			}

			failedRequest.StartRequest();
			failedRequest = null;
			return true;
		}

        /// <summary>
        /// Empties the queue without aborting running requests or clearing failedRequest; the error
        /// popups call it when going back to the title.
        /// </summary>
        public void ClearRequests()
        {
            webRequestList.Clear();
        }

		/// <summary>
		/// Flags every queued request, but only those currently Loading abort; each of those then
		/// reports RequestAbort through its failure callback, which the default handler ignores.
		/// </summary>
		public void AllAbortRequests()
		{
            foreach (var req in webRequestList)
            {
				req?.Abort();
            }
		}

		/// <summary>
		/// リクエストを開始する.
		/// </summary>
		private void StartRequest()
		{
			// Runs the head unless it is already Ready or Loading, so at most one request is in
			// flight.
			if(webRequestList.Count < 1){ return; }

			int index = 0;

            var webReq = webRequestList[index];
            if(webReq.ConnectState == WebRequest.State.Loading
                || webReq.ConnectState == WebRequest.State.Ready)
            { return; }

            webReq.StartRequest();
		}


        void Start()
        {
            // Keeps the manager alive across scene loads so its queue survives scene changes.
            DontDestroyOnLoad(gameObject);
        }

        #region Callback共通処理

        /// <summary>
        /// リクエストに失敗した時の共通処理.
        /// このメソッドで、以降のリトライ、もしくはタイトルに戻る処理を行う.
        /// </summary>
        /// <param name="errorCode"></param>
        public static void DefaultFailureHandling(int errorCode, ErrorContainer container)
        {
            // Hides the edit-mode menu, when an EditModeManager instance exists, before any popup
            // is shown.
            if(SingletonMonoBehaviour<EditModeManager>.HasInstance)
            {
                SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.HideEditMenuCanvas();
            }
            switch(errorCode)
            {
                case WebRequest.NetworkError:
                    // Network errors offer a retry; a retry that finds no parked failure re-enters
                    // this handler with the same code, and the title option only clears the queue.
                    ErrorPopup.CreateTypeAPI("text_system_error_webrequestmanager_1_1", errorCode)
                    .RetryButtonSetting((retry) =>
                    {
                        if(!WebRequestManager.Instance.RetryRequest())
                        {
							DefaultFailureHandling(errorCode, container);
                        }
                    },
                    (title) =>
                    {
                        WebRequestManager.Instance.ClearRequests();
                    });
                    break;
                case WebRequest.RequestAbort:
                    // 何もしないただ中断するだけ
                    break;
                case WebRequest.FatalError:
                    ErrorPopup.CreateTypeAPI("text_system_error_webrequestmanager_2_1", errorCode)
                    .BackToTitleButtonSetting((title) =>
                    {
                        WebRequestManager.Instance.ClearRequests();
                    });
					break;
				// Maintenance closes all popups first, then shows a localized message whose only
				// action returns to the title.
				case WebRequest.ErrorMaintenance:
					PopupManager.Instance.CloseAllPopup(() =>
					{
	                    ErrorPopup.CreateTypeLocaliz("text_system_error_webrequestmanager_3_1", "text_system_error_webrequestmanager_3_2")
	                    .BackToTitleButtonSetting((title) =>
	                    {
	                        WebRequestManager.Instance.ClearRequests();
	                    });
                    });
                    break;
				// On a cloud-gaming build the message goes over the cloud data channel instead of
				// a popup and the user is logged out at once; otherwise a popup logs out when its
				// title button is pressed. Both paths reset ErrorPopup.Error_Popup_Flag and clear
				// the queue.
				case -12007: // 多重ログイン
					PopupManager.Instance.CloseAllPopup(() =>
					{
						if(AppConfig.IsCloudGaming)
						{
							SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("ErrorPopUp", Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_multiple_login2"));
							ErrorPopup.Error_Popup_Flag = false;
							WebRequestManager.Instance.ClearRequests();
							AppConfig.LogOut();
							return;
						}
				        ErrorPopup.CreateTypeLocaliz("text_system_error_multiple_login", "text_system_error_common_title")
	                    .BackToTitleButtonSetting((title) =>
	                    {
							ErrorPopup.Error_Popup_Flag = false;
							WebRequestManager.Instance.ClearRequests();
	                        AppConfig.LogOut();
	                    });
					});
					break;
				default:
					// Other codes show the server's errMsg when a container exists and a generic
					// localized text otherwise; a null popup from CreateTypeAPI ends handling with
					// no button set.
					string message = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_webrequestmanager_2_1");
					if(container != null)	
					{
						message = container.errMsg;
					}
                    var err = ErrorPopup.CreateTypeAPI(message, errorCode);
					if(err == null) return;
                    err.BackToTitleButtonSetting((title) =>
                    {
                        WebRequestManager.Instance.ClearRequests();
                    });
                    break;

            }
        }
        #endregion
      
		/// <summary>
		/// Holds the finishing request's buffered object only while FinishRequest and its callbacks
		/// run; WebRequest resets it to null afterwards.
		/// </summary>
		public object requestObject;

		/// <summary>
		/// 送信と同時に設定を行うオブジェクトのバッファ
		/// </summary>
		public object setRequestObject;

    }
}
