/*
 * Keeps one Vuplex prefab and detects its startup by polling. LoadWebViewObject or
 * LoadCanvasObject instantiates a prefab, but only when none is loaded yet. Exec must then be
 * called repeatedly. Once the prefab's WebView exists, Exec invokes the stored init callback once
 * and loads any URL reserved through ReserveURL. GoBack and GoForward allow one pending history
 * check at a time through checkStep_. Destroy resets everything so a new load can start.
 */
using System;
using UnityEngine;
using Vuplex.WebView;

namespace Delta.Webview
{
	public class VuplexWebViewObject
	{
		//内部チェック処理進行状況(主に戻る、進む)
		public enum CheckStep : int
		{
			None = 0,
			CheckBack = 1,	//戻る可能か
			CheckForward = 2,//進む可能か
		}
		/// <summary>
		/// This guard lets only one CanGoBack or CanGoForward query be pending at a time.
		/// </summary>
		CheckStep checkStep_ = CheckStep.None;

		//webview初期化用プレハブ
		WebViewPrefab webViewPrefab_;
		CanvasWebViewPrefab canvasPrefab_;

		//web起動完了フラグ
		bool inited_;


		//prefabのgameobjecrをキープするための変数
		GameObject loadObject_;
		public GameObject loadObject
		{
			get{return loadObject_;}
		}

		//web起動後、指定URLを開く
		public void ReserveURL(string url)
		{
			openURL_ = url;
			// Resetting the step makes a pending history callback do nothing, because each
			// callback acts only while its own step is still set.
			checkStep_ = CheckStep.None;
		}

		//webviewを破棄
		public void Destroy()
		{
			UnityEngine.Object.Destroy(loadObject_);
			webViewPrefab_ = null;
			canvasPrefab_ = null;
			loadObject_ = null;
			// Clearing inited_ and loadObject_ allows the next Load call and a fresh init
			// callback.
			inited_ = false;
		}

        //起動完了したら初期化コールバックをdelegateで呼び出す
		event Action<WebViewPrefab> initWebViewAction_;
		event Action<CanvasWebViewPrefab> initCanvasAction_;
		public void Exec()
		{
			// inited_ turns true at most once per load, so the init callback fires only once.
			if( !inited_ ){
				//起動完了を判定(コルーチン不要で起動できるのでポーリングにしている)
				if( webViewPrefab_ != null && webViewPrefab_.WebView != null ){
					initWebViewAction_?.Invoke(webViewPrefab_);
					inited_ = true;
				}
				if( canvasPrefab_ != null && canvasPrefab_.WebView != null ){
					initCanvasAction_?.Invoke(canvasPrefab_);
					inited_ = true;
				}
			}

			if( !inited_ )
				return;

			//開いていない場合はここで開く
			if( openURL_ != "" ){
				webViewPrefab_?.WebView.LoadUrl( openURL_ );
				canvasPrefab_?.WebView.LoadUrl( openURL_ );
				openURL_ = "";
			}
		}

		//Webviewプレハブ取得
		public WebViewPrefab GetWebViewPrefab()
		{
			if(webViewPrefab_ == null)
				return null;
			return webViewPrefab_;
		}

		//Canvasウェブビュープレハブ取得
		public CanvasWebViewPrefab GetCanvasWebViewPrefab()
		{
			if(canvasPrefab_ == null)
				return null;
			return canvasPrefab_;
		}

		//Webviewコントローラー取得
		public IWebView GetWebView()
		{
			// When both prefabs exist, the object prefab's WebView takes priority.
			if( webViewPrefab_ == null && canvasPrefab_ == null )
				return null;

			if( webViewPrefab_ != null )
				return webViewPrefab_.WebView;
			else
				return canvasPrefab_.WebView;
		}

		//戻る
		public void GoBack()
		{
			// Requests made before initialization, or while a check is still pending, are dropped
			// and not queued.
			if( inited_ && checkStep_ == CheckStep.None ){
				checkStep_ = CheckStep.CheckBack;
				webViewPrefab_?.WebView.CanGoBack(GoBackCallback);
				canvasPrefab_?.WebView.CanGoBack(GoBackCallback);
			}
		}

		//進む
		public void GoForward()
		{
			if( inited_ && checkStep_ == CheckStep.None ){
				checkStep_ = CheckStep.CheckForward;
				webViewPrefab_?.WebView.CanGoForward(GoForwardCallback);
				canvasPrefab_?.WebView.CanGoForward(GoForwardCallback);
			}
		}

		//Webviewランタイムを取得して起動開始
		//preLoadedはデバッグで使って下さい。
		public void LoadWebViewObject( GameObject preLoaded, Action<WebViewPrefab> initAction )
		{
			// If an object is already loaded, this call is ignored, even when it asks for a
			// different prefab kind.
			if ( loadObject_ == null ) {
				GameObject loadPrefab = (preLoaded == null)? (GameObject)Resources.Load("WebViewPrefab") : preLoaded;
				loadObject_ = UnityEngine.Object.Instantiate (loadPrefab);
				webViewPrefab_ = loadObject_.GetComponent<WebViewPrefab> ();
				initWebViewAction_ = initAction;
			}
		}

		//CanvasWebviewランタイムを取得して起動開始
		//preLoadedはデバッグで使って下さい。
		public void LoadCanvasObject( GameObject preLoaded, Action<CanvasWebViewPrefab> initAction )
		{
			if ( loadObject_ == null ) {
				GameObject loadPrefab = (preLoaded == null)? (GameObject)Resources.Load("CanvasWebViewPrefab") : preLoaded;
				loadObject_ = UnityEngine.Object.Instantiate (loadPrefab);
				canvasPrefab_ = loadObject_.GetComponent<CanvasWebViewPrefab> ();
				initCanvasAction_ = initAction;
			}
		}

		//戻る可能かCallbackで返却される
		private void GoBackCallback(bool ok)
		{
			if (ok && checkStep_ == CheckStep.CheckBack ) {
				webViewPrefab_?.WebView.GoBack();
				canvasPrefab_?.WebView.GoBack();
			}
			// The step is reset on both outcomes, so a refused move still frees the guard for the
			// next request.
			checkStep_ = CheckStep.None;
		}

		//進む可能かCallbackで返却される
		private void GoForwardCallback(bool ok)
		{		
			if (ok && checkStep_ == CheckStep.CheckForward) {
				webViewPrefab_?.WebView.GoForward();
				canvasPrefab_?.WebView.GoForward();
			}
			checkStep_ = CheckStep.None;
		}
		//開いているURL(変更があったらReserveURLで設定する)
		string openURL_ = "";
	}
}
