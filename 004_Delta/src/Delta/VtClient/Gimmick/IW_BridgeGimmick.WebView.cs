/*
 * Displays web pages on scene meshes or in a full-screen viewer, routes keyboard input into those
 * web views, syncs web page and web video player state over the network, checks JSON responses
 * against configured rules, and handles the active-select, ride-on, ride-off and 3D view local
 * notifications. Web page state flows one way: WebPageOperation turns an operation into a display
 * flag, page index and send flag; SendWebViewDisplay packs these into a byte buffer;
 * RecieveWebViewDisplay unpacks it and calls SetWebPageDisplay. SetWebPageDisplay either drives
 * the singleton WebviewControl viewer or builds per-mesh views through RegistWebViewer. Per-mesh
 * views live in webViewDictionary_, keyed by MeshRenderer, and the input handlers all act on
 * lastClick_.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using UnityEngine;
using UnityEngine.SceneManagement;

using Cinemachine;
using MEC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;
using UniRx.Async;
using Streamed.MessagePack;

using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.RideOn;
using IwSdk.Component.WebRequestHelper;
using IwSdk.Utility;

using Delta.Core.Utility;
using Delta.KanaInput;
using Delta.Device;
using Delta.Apps;
using Delta.MyCamera;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.VtClient.Gimmick.AddOn.WebPage.WebPageDisplay;
using Delta.VtClient.Gimmick.AddOn.KeyPad;
using Delta.Webview;

using IW_GIMMICK_ACTION = IwSdk.Common.Constant.IW_GimmickActionType;
using Vector3 = UnityEngine.Vector3;
using ValueType = IwSdk.Component.WebRequestHelper.IW_ResponseExtractor.ValueType;
using System.Linq;

namespace Delta.VtClient.Gimmick
{
/// <summary>
/// ブリッジ管理クラス
/// </summary>
public partial class IW_BridgeGimmick : MonoBehaviour
{
    /// <summary>
    /// Webviewにフォーカスが入力されたらメニューを召喚、フォーカスが解除されたらメニュー回収
    /// </summary>
    private void FocusedInputFieldChanged(object sender, Vuplex.WebView.FocusedInputFieldChangedEventArgs eventArgs)
	{
		UnityEngine.Debug.Log($"[IW_BridgeGimmickAction_WebPageDisplay.FocusedInputFieldChanged] type: {eventArgs.Type}");

		// Only the Input focus type opens a keyboard; every other type closes input on
		// lastClick_'s controller.
		if (eventArgs.Type == Vuplex.WebView.FocusedInputFieldType.Input)
		{
			UnityEngine.Debug.Log("[IW_BridgeGimmickAction_WebPageDisplay.FocusedInputFieldChanged] Focus on input.");

			// The comparison relies on the Device enum order: Pc and every value after it count as
			// desktop. Desktop devices without 3D UI get the on-screen input with per-character,
			// backspace and delete callbacks. Every other case gets the VR input.
			if ((SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.Pc) &&
			    (!SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
			{
				// Nothing opens when inputObject has no NodeWebViewInput in its children.
				var NodeWebViewInput = SingletonMonoBehaviour<WebviewControl>.Instance.inputObject.GetComponentInChildren<NodeWebViewInput>();
				if (NodeWebViewInput != null)
				{
					// Input needs a controller to attach to, so nothing opens while lastClick_ is
					// null.
					if (lastClick_ != null)
					{
						// The three callbacks forward typed text and edit keys to lastClick_'s web
						// view.
						SingletonMonoBehaviour<WebviewControl>.Instance.OpenInput(lastClick_.VuplexWebviewController,
																				  InputAction, null, null,
																				  BackSpaceAction, DeleteAction);
					}
				}
			}
			else
			{
				SingletonMonoBehaviour<WebviewControl>.Instance.OpenVRInput(lastClick_.VuplexWebviewController);
			}
		}
		else
		{
			UnityEngine.Debug.Log("[IW_BridgeGimmickAction_WebPageDisplay.FocusedInputFieldChanged] Focus not on input.");
			SingletonMonoBehaviour<WebviewControl>.Instance.CloseInput(lastClick_.VuplexWebviewController);
		}
	}

    /// <summary>
    /// WEBVIEW表示対象登録
    /// </summary>
    private PairWebView RegistWebViewer(string url, MeshRenderer mesh, IW_WebPageDisplay display)
	{
		// A null mesh and a mesh missing from webViewDictionary_ both return null. This method
		// only fills in existing entries and never adds keys, so callers must treat null as "no
		// view for this mesh".
		if (mesh == null)
		{
			return null;
		}

		if (!webViewDictionary_.ContainsKey(mesh))
		{
			return null;
		}

        //表示設定
        PairWebView view = webViewDictionary_[mesh];
		// The mesh and display references are refreshed on every call. The hide path in
		// SetWebPageDisplay later uses refMesh_ to re-enable the original renderer.
		view.refMesh_ = mesh;
		view.refDisplay_ = display;
		if (view.VuplexWebviewController == null)
		{
			// The controller is created only once per mesh entry. Later calls reuse it and load
			// the new url into the existing web view.
			view.VuplexWebviewController = new VuplexWebviewController();
			//非同期読み込み設定
			view.VuplexWebviewController.LoadObjectWebView(url,
						(loaded) => {
							// The load result arrives as an object and is cast to the prefab type.
							// The progress, focus and click handlers are attached to each newly
							// created prefab. After a view is destroyed and its controller set to
							// null, a new controller gets fresh handlers on its new prefab.
							var prefab = (Vuplex.WebView.BaseWebViewPrefab)loaded;
							UnityEngine.Debug.Log("[IW_BridgeGimmickAction_WebPageDisplay.OpenWebviewFullScreen] On Vuplex Canvas Webview Initialized.");

                            //ロード進捗
                            prefab.WebView.LoadProgressChanged += WebView_ProgressCheck;
                            //Inputチェック
                            prefab.WebView.FocusedInputFieldChanged += FocusedInputFieldChanged;
                            //クリックチェック
                            prefab.Clicked += WebView_Clicked;
						},
						null);

			//スケール設定
			Vector2 meshScale = new Vector2(mesh.transform.lossyScale.x, mesh.transform.lossyScale.y);
			// The canvas keeps the mesh's aspect ratio with the longer side at 1. For example, a
			// lossy scale of 4 by 2 gives canvasScale (1, 0.5), and 1 by 3 gives (0.333, 1).
			Vector2 canvasScale = Vector2.one;
			// When both components are zero no division happens, and the canvas stays at (1, 1).
			if (meshScale.magnitude > 0)
			{
				// The sides are compared with Abs, so a mirrored mesh still picks its longer side.
				// The ratio keeps the sign: (-4, 2) gives y = -0.5.
				if (Mathf.Abs(meshScale.x) > Mathf.Abs(meshScale.y))
				{
					canvasScale.y = meshScale.y / meshScale.x;
				}
				else
				{
					canvasScale.x = meshScale.x / meshScale.y;
				}
			}
			// The prefab must already exist right after LoadObjectWebView returns, because it is
			// scaled here before the async load callback runs.
			view.VuplexWebviewController.VuplexWebviewPrefab.transform.localScale = new Vector3(canvasScale.x, canvasScale.y, 1);
		}
		else
		{
			// A controller already exists, so the new URL loads into it. If GetWebView returns
			// null, the null-conditional call skips loading.
			view.GetWebView()?.LoadUrl(url);
		}
		return view;
	}

    /// <summary>
    /// Webview出力の位置を調整
    /// </summary>
    private void AdjustWebviewTransform( Vuplex.WebView.BaseWebViewPrefab makeWebView, MeshRenderer mesh, float scaleRate )
	{
		// The WebView needs to be a tad out from the surface of the plane
		// otherwise it will share grouping with the plane and be positioned
		// at the wrong overrlay index.
		Vector3 surfaceScaleRate = mesh.transform.lossyScale * scaleRate;
		// The offset uses half the scaled width but half the unscaled height, rotated into the
		// mesh's frame. For example, lossy scale (2, 1, 1) with scaleRate 0.5 gives a local offset
		// of (0.5, 0.5, 0).
		Vector3 localTweenInPosition = mesh.transform.rotation * new Vector3(surfaceScaleRate.x * 0.5f, mesh.transform.lossyScale.y * 0.5f, 0);
		makeWebView.transform.position = mesh.transform.position + localTweenInPosition;
		// The 180 degree turn about the up axis makes the view face opposite to the mesh's forward
		// direction.
		makeWebView.transform.rotation = mesh.transform.rotation * Quaternion.AngleAxis(180, Vector3.up);
		// The final scale is the mesh's lossy scale multiplied uniformly by scaleRate.
		makeWebView.transform.localScale = mesh.transform.lossyScale * scaleRate;
	}

    /// <summary>
    /// 文字入力時のアクション
    /// </summary>
    private void InputAction(string inputed)
	{
		// Each character goes to the web view as its own key string, so "ab" is sent as "a" and
		// then "b". An empty string sends nothing.
		if (lastClick_ != null)
		{
			foreach (char code in inputed)
			{
				lastClick_.GetWebView().HandleKeyboardInput(code.ToString());
			}
		}
	}

    /// <summary>
    /// バックスペースキーアクション
    /// </summary>
    private void BackSpaceAction()
	{
		// The named key "Backspace" is sent only when both lastClick_ and its web view exist.
		if ((lastClick_ != null) &&
			(lastClick_.GetWebView() != null))
		{
			lastClick_.GetWebView()?.HandleKeyboardInput("Backspace");
		}
	}

    /// <summary>
    /// デリートキーアクション
    /// </summary>
    private void DeleteAction()
	{
		// The named key "Delete" is sent under the same conditions as backspace.
		if ((lastClick_ != null) &&
			(lastClick_.GetWebView() != null))
		{
			lastClick_.GetWebView()?.HandleKeyboardInput("Delete");
		}
	}

    /// <summary>
    /// WEBVIEW表示
    /// </summary>
    private void OpenByWebView(string url, bool isDisp)
	{
		// When the flag is false, the viewer closes regardless of the URL.
		if (isDisp)
		{
			SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url);
		}
		else
		{
			SingletonMonoBehaviour<WebviewControl>.Instance.Close();
		}
	}

    /// <summary>
    /// webView表示切り替え(アクション内から発生するもの。ECMなどからの要求は、WebPageDisplayを直呼び出し)
    /// </summary>
    private void SetWebPageDisplay(GameObject obj, bool isDisp, int assign, bool isViewer, bool isLocal)
	{
        //ターゲットオブジェクトの
        if ((obj != null) && (obj.TryGetComponent<IW_WebPageDisplay>(out var display)))
		{
			// Viewer mode uses the single full-screen WebviewControl instead of per-mesh views.
			if (isViewer)
			{
				string url = "";
				// When assign has no URL, nothing changes, including the recorded display state.
				if (display.GetURL(assign, ref url))
				{
					if (isDisp)
					{
						SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url);
					}
					else
					{
						SingletonMonoBehaviour<WebviewControl>.Instance.Close();
					}
					// The display state is recorded only after the viewer has been opened or
					// closed.
					display.SetCurrentDisplay(isDisp, assign);
				}
			}
			else
			{
				// Hiding also needs assign to resolve to a URL. Otherwise the views stay as they
				// are and the state is not updated.
				string url = "";
				if (display.GetURL(assign, ref url))
				{
					if (isDisp)
					{
						// Each target with a mesh gets its web view, and its renderer is disabled
						// so only the web content shows. When RegistWebViewer returns null, the
						// mesh stays visible.
						foreach (var target in display.GetDisplayTargetList())
						{
							//既にwebをセットしている訳ではない
							if (target.displayMesh_ != null)
							{
								//対象のWEBVIEWを作成
								var view = RegistWebViewer(url, target.displayMesh_, display);
								if (view != null)
								{
									view.Visible = true;
									target.displayMesh_.enabled = false;
								}
							}
						}
					}
					else
					{
						// Only targets with a dictionary entry are hidden. Their renderer is
						// turned back on through refMesh_.
						foreach (var target in display.GetDisplayTargetList())
						{
							//既にwebをセットしている訳ではない
							if ((target.displayMesh_ != null) &&
								(webViewDictionary_.ContainsKey(target.displayMesh_)))
							{
								//PairWebViewの破棄
								var view = webViewDictionary_[target.displayMesh_];
								view.Visible = false;
								if (view.refMesh_ != null)
								{
									view.refMesh_.enabled = true;
								}
								// The input is closed before the view is destroyed. The controller
								// is then cleared so the next RegistWebViewer call builds a new
								// one instead of reloading a destroyed view.
								if (view.GetWebViewPrefab() != null)
								{
									SingletonMonoBehaviour<WebviewControl>.Instance.CloseInput(view.VuplexWebviewController);
									view.Destroy();
									view.VuplexWebviewController = null;
								}
							}
						}
					}
					// The state is recorded even when no target had a view to show or hide.
					display.SetCurrentDisplay(isDisp, assign);
				}
			}
		}
	}

    /// <summary>
    /// ネットワーク送信処理
    /// </summary>
    private void SendWebViewDisplay(GameObject obj, bool isDisp, int assign, bool isViewer, bool isBroad)
	{
		if (obj != null)
		{
			IW_GimmickSynchronize synchro = GetGimmickSynchronize(obj);
			// A missing or destroyed synchronize component evaluates as false, so only a warning
			// is logged and nothing is sent.
			if (synchro)
			{
				// The buffer layout is: byte 0 is a valid flag, byte 1 isDisp, bytes 2 to 5 the
				// int32 assign, and byte 6 isViewer. RecieveWebViewDisplay reads the same offsets,
				// so both methods must change together.
				byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GIMMICK_ACTION.WEBPAGE_DISPLAY)];
				MrsGen.set_bool(data, 0, true);
				MrsGen.set_bool(data, 1, isDisp);
				MrsGen.set_i32(data, 2, assign);
				MrsGen.set_bool(data, 6, isViewer);
				SendSynchronize(synchro, IW_GIMMICK_ACTION.WEBPAGE_DISPLAY, data, isBroad);
			}
			else
			{
				Debug.LogWarning($"Cannot find IW_GimmickSynchronize when IW_GimmickAction_WebPageDisplay : {obj}");
			}
		}
	}

    /// <summary>
    /// ネットワーク受信処理
    /// </summary>
    private void RecieveWebViewDisplay(IW_GimmickSynchronize obj, byte[] data)
	{
		// Data is applied only when the valid flag is set. Received changes are applied with
		// isLocal set to false.
		if (MrsGen.get_bool(data, 0) == true)
		{
			var disp = MrsGen.get_bool(data, 1);
			var assign = MrsGen.get_i32(data, 2);
			var isViewer = MrsGen.get_bool(data, 6);
			SetWebPageDisplay(obj.gameObject, disp, assign, isViewer, false);
		}
	}

    private void WebPageOperation(
        IW_GimmickAction_WebPageDisplay rThis, IW_WebPageDisplay display, IW_GimmickAction_WebPageDisplay.Operation operation, int urlAssign,
        ref bool send, ref bool setDisp, ref int setPage)
    {
        // Each output is reset first, so any operation that does not set them (the zoom
        // operations, or an unmatched one) leaves send false and nothing is synced.
        bool currentDisp = display.IsDisplayed();
        int currentPage = display.CurrentAssign();

        int maxPage = display.MaxURLNum();
        setDisp = false;
        setPage = 0;
        send = false;
        switch (operation)
        {
            // The toggle flips visibility and keeps the current page.
            case IW_GimmickAction_WebPageDisplay.Operation.TOGGLE_DISPLAY:
                setDisp = !currentDisp;
                setPage = currentPage;
                send = true;
                break;
            // Specifying a page forces display on with urlAssign. No range check happens here, and
            // an invalid index later fails GetURL.
            case IW_GimmickAction_WebPageDisplay.Operation.CHANGE_PAGE_SPECIFY:
                setPage = urlAssign;
                setDisp = true;
                send = true;
                break;
            case IW_GimmickAction_WebPageDisplay.Operation.CLOSE_PAGE:
                setPage = currentPage;
                setDisp = false;
                send = true;
                break;
            // Forward wraps past the end. With maxPage 3, page 2 becomes 3 and then 0. The change
            // is sent only while the page is displayed, so paging a hidden page syncs nothing.
            // With maxPage 0, forward gives 0.
            case IW_GimmickAction_WebPageDisplay.Operation.CHANGE_PAGE_FORWARD:
                setDisp = currentDisp;
                setPage = currentPage + 1;
                if (setPage >= maxPage)
                {
                    setPage = 0;
                }
                send = (currentDisp == true);
                break;
            // Back wraps below zero. With maxPage 3, page 0 becomes -1 and then 2. With maxPage 0,
            // back gives -1.
            case IW_GimmickAction_WebPageDisplay.Operation.CHANGE_PAGE_BACK:
                setDisp = currentDisp;
                setPage = currentPage - 1;
                if (setPage < 0)
                {
                    setPage = maxPage - 1;
                }
                send = (currentDisp == true);
                break;
            // Zooming acts only on local per-mesh views, never on the viewer, and is never sent.
            case IW_GimmickAction_WebPageDisplay.Operation.ZOOM_IN:
                if (!rThis.IsUseViewer())
                {
                    ZoomWebPage(display, true);
                }
                break;
            case IW_GimmickAction_WebPageDisplay.Operation.ZOOM_OUT:
                if (!rThis.IsUseViewer())
                {
                    ZoomWebPage(display, false);
                }
                break;
            // In viewer mode, if the first receiver has an IW_WebPageDisplay, the page reopens and
            // is sent using the display argument's current page.
            case IW_GimmickAction_WebPageDisplay.Operation.TOGGLE_PUSH_PRESSED:
                if (rThis.IsUseViewer() && (rThis.GetReceiver().Count > 0) && (rThis.GetReceiver()[0] != null))
                {
                    if (rThis.GetReceiver()[0].TryGetComponent<IW_WebPageDisplay>(out var viewDisp))
                    {
                        setDisp = true;
                        setPage = display.CurrentAssign();
                        maxPage = display.MaxURLNum();
                        send = true;
                    }
                }
                break;
        }
    }

    private void ZoomWebPage(IW_WebPageDisplay display, bool isIn)
    {
        // Zooming applies to every target whose mesh has a dictionary entry and a live web view.
        // Other targets are skipped.
        foreach (var targetData in display.GetDisplayTargetList())
        {
            if ((targetData.displayMesh_ != null) && (webViewDictionary_.ContainsKey(targetData.displayMesh_)))
            {
                var webView = webViewDictionary_[targetData.displayMesh_].GetWebView();
                if (webView != null)
                {
                    if (isIn)
                    {
                        webView.ZoomIn();
                    }
                    else
                    {
                        webView.ZoomOut();
                    }
                }
            }
        }
    }

	/// <summary>
	/// あるキー情報の存在チェック
	/// </summary>
	private bool CheckJSonDictionary(IDictionary<string, JToken> dictData, IW_ResponseExtractor.ParameterData check)
	{
        // Returns true when the key is absent or no check fails. Dictionary keys are unique, so at
        // most one entry matches keyName_.
        foreach (var jsonData in dictData)
        {
            if (check.keyName_ == jsonData.Key)     //keyが存在する
            {
                switch (check.valueType_)
                {
                    case ValueType.ARRAY:
                    case ValueType.OBJECT:
                        {
                            // Recursion happens only for JObject values under the EXIST command,
                            // so a JArray value is not descended into. Every child check must
                            // pass, and the first failing child returns false.
                            if ((jsonData.Value.GetType() == typeof(JObject))&&
                                (check.command_== IW_ResponseExtractor.Command.EXIST))
                            {
                                for (int cnt = 0; cnt < check.data_.Count; ++cnt)
                                {
                                    if (!CheckJSonDictionary((JObject)jsonData.Value, check.data_[cnt]))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        break;
                    case ValueType.STRING:
                        {
                                // A value of another JSON type, or any command other than COMPARE,
                                // skips the comparison silently. Every matching compare entry runs
                                // its results, and a failing result stops the check.
                                if ((jsonData.Value.Type == JTokenType.String) &&
                                    (check.command_ == IW_ResponseExtractor.Command.COMPARE))
								{
                                    for (int cnt = 0; cnt < check.compare_.Count; ++cnt)
                                    {
                                        if (ValueCompare(check.compare_[cnt].compareType_, check.compare_[cnt].compareString_, ((string)jsonData.Value)))
                                        {
                                            if (!ComareResultDoing(check.compare_[cnt]))
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                        }
                        break;
                    case ValueType.FLOAT:
                        {
                            // The same rule applies to float values, which are read through a
                            // float cast.
                            if ((jsonData.Value.Type == JTokenType.Float) &&
                                    (check.command_ == IW_ResponseExtractor.Command.COMPARE))
							{
                                for (int cnt = 0; cnt < check.compare_.Count; ++cnt)
                                {
                                    if (ValueCompare(check.compare_[cnt].compareType_, check.compare_[cnt].compareFloat_, ((float)jsonData.Value)))
                                    {
                                        if (!ComareResultDoing(check.compare_[cnt]))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case ValueType.INTEGER:
                        {
                            // The same rule applies to integer values, which are read through an
                            // int cast.
                            if ((jsonData.Value.Type == JTokenType.Integer) &&
                                    (check.command_ == IW_ResponseExtractor.Command.COMPARE))
							{
                                for (int cnt = 0; cnt < check.compare_.Count; ++cnt)
                                {
                                    if (ValueCompare(check.compare_[cnt].compareType_, check.compare_[cnt].compareInt_, ((int)jsonData.Value)))
                                    {
                                        if (!ComareResultDoing(check.compare_[cnt]))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case ValueType.BOOL:
                        {
                            // The same rule applies to boolean values.
                            if ((jsonData.Value.Type == JTokenType.Boolean) &&
                                    (check.command_ == IW_ResponseExtractor.Command.COMPARE))
                            {
                                for (int cnt = 0; cnt < check.compare_.Count; ++cnt)
                                {
                                    if (ValueCompare(check.compare_[cnt].compareType_, check.compare_[cnt].compareBool_, ((bool)jsonData.Value)))
                                    {
                                        if (!ComareResultDoing(check.compare_[cnt]))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }


            }
        }
		//なにもない
		return true;
    }

    /// <summary>
    /// チェック結果処理
    /// </summary>
    private bool ComareResultDoing(IW_ResponseExtractor.CompareValue compareValue)
    {
        // Results run in list order. For example, [LOG, RETURN, TRIGGER] logs, returns false and
        // never fires the trigger, while actions before a RETURN have already run.
        for (int cnt = 0; cnt < compareValue.result_.Count; ++cnt)
        {
            switch (compareValue.result_[cnt].resultExecute_)
            {
                case IW_ResponseExtractor.CompareResultExecuteType.TRIGGER:
                    {
                        for (int gimCnt = 0; gimCnt < compareValue.result_[cnt].gimmick_.Count; ++gimCnt)
                        {
                            // Null gimmick entries are skipped. Each other entry fires its own
                            // under-trigger action.
                            var targetGimmick = compareValue.result_[cnt].gimmick_[gimCnt];
                            if (targetGimmick != null)
                            {
                                var trg = targetGimmick.GetUnderTriggerAction();
                                ExecuteTrigger(targetGimmick, trg);
                            }
                        }
                    }
                    break;
                case IW_ResponseExtractor.CompareResultExecuteType.LOG:
                    {
                        UnityEngine.Debug.Log(compareValue.result_[cnt].log_);
                    }
                    break;
                case IW_ResponseExtractor.CompareResultExecuteType.RETURN:
                    {
                        return false;
                    }
            }
        }
        return true;
    }

    /// <summary>
    /// The configured value is on the left of CompareTo, so HIGHER means the JSON value is greater.
    /// For example, configured 10 and JSON 12 gives 10.CompareTo(12) &lt; 0, which is true. NOT
    /// always matches, and an unknown compare type returns false.
    /// </summary>
    private static bool ValueCompare<T>(IW_ResponseExtractor.Compare compareType, T compareValue, T JSonValue)
		where T : System.IComparable
	{
		bool result = false;
        switch (compareType )
        {
            case IW_ResponseExtractor.Compare.NOT:
                result = true;
                break;
            case IW_ResponseExtractor.Compare.EQUAL:
                {
                    if ( compareValue.CompareTo(JSonValue) == 0)
                    {
                        return true;
                    }
                }
                break;
            case IW_ResponseExtractor.Compare.DIFFRENT:
                {
                    if (compareValue.CompareTo(JSonValue) != 0)
                    {
                        return true;
                    }
                }
                break;
            case IW_ResponseExtractor.Compare.HIGHER_AND_EQUAL:
                {
                    if (compareValue.CompareTo(JSonValue) <= 0)
                    {
                        return true;
                    }
                }
                break;
            case IW_ResponseExtractor.Compare.HIGHER:
                {
                    if (compareValue.CompareTo(JSonValue) < 0)
                    {
                        return true;
                    }
                }
                break;
            case IW_ResponseExtractor.Compare.LOWER_AND_EQUAL:
                {
                    if (compareValue.CompareTo(JSonValue) >= 0)
                    {
                        return true;
                    }
                }
                break;
            case IW_ResponseExtractor.Compare.LOWER:
                {
                    if (compareValue.CompareTo(JSonValue) > 0)
                    {
                        return true;
                    }
                }
                break;
        }
        return result;
	}

    public List<IW_WebVideoPlayer> WebVideoPlayerList { get { return webVideoPlayerList_; } }

    /// <summary>
    /// WebVideoPlayerの操作
    /// </summary>
    private void SetWebVideoPlayer(GameObject obj, byte operation, double operationTime, double reloadTime, bool isLocal)
	{
        // The operation byte is cast to VideoOperation. An unmatched value does nothing.
        if ((obj != null) && (obj.TryGetComponent<IW_WebVideoPlayer>(out var player)))
        {
            UnityEngine.Debug.Log("Synchro " + player.SynchroPlay.ToString());
            switch ((IW_GimmickAction_WebVideoPlayer.VideoOperation)operation)
            {
                case IW_GimmickAction_WebVideoPlayer.VideoOperation.PLAY:
                    player.OnDemandOperateTime = operationTime;
					UnityEngine.Debug.Log("@todo ここでOnDemandの再生");

					// The timeline player is looked up by the player's MonitorName.
					UMP_EX timeLine = VideoSelector.PlayersEx[player.MonitorName];

					// GetPlayerEntered is evaluated again after rewinding, and that second result
					// is passed to OnPlay.
					if (GetPlayerEntered(timeLine))
					{
						// 再生中に再生指示された場合は最初に戻して再生する
						timeLine.LocalPosition = 0;
					}

					VideoSelector.OnPlay(
                        player.MonitorName,
                        isLocal,
                        GetPlayerEntered(timeLine),
                        player.SynchroPlay);
                    break;
                case IW_GimmickAction_WebVideoPlayer.VideoOperation.STOP:
                    player.OnDemandOperateTime = operationTime;
                    UnityEngine.Debug.Log("@todo ここでOnDemandの再生停止");
                    VideoSelector.OnPause(
                        player.MonitorName,
                        isLocal);
                    break;
                case IW_GimmickAction_WebVideoPlayer.VideoOperation.END:
                    player.OnDemandOperateTime = operationTime;
                    UnityEngine.Debug.Log("@todo ここでOnDemandの再生終了");
                    VideoSelector.OnStop(
                        player.MonitorName,
                        isLocal);
                    break;
                case IW_GimmickAction_WebVideoPlayer.VideoOperation.RELOAD:
                    // Only a strictly newer reload time is accepted, so repeated or out-of-order
                    // reloads never move the stored time back.
                    if (player.OnDemandURLReloadtTime < reloadTime)
                    {
                        UnityEngine.Debug.Log("@todo ここでOnDemandのURLを更新");
                        player.OnDemandURLReloadtTime = reloadTime;
                    }
                    break;
            }
        }

	}

    /// <summary>
    /// ネットワーク送信処理
    /// </summary>
    private void SendWebVideoPlayer(
        GameObject obj, byte operation, double operationTime, double reloadTime, bool isBroadCast)
    {
        if (obj != null)
			{
				IW_GimmickSynchronize synchro = GetGimmickSynchronize(obj);
				if (synchro)
				{
					// The buffer layout is: byte 0 is a valid flag, byte 1 the operation, bytes 2
					// to 9 the double operationTime, and bytes 10 to 17 the double reloadTime.
					// RecieveWebVideoPlayer mirrors these offsets.
					byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GIMMICK_ACTION.WEBVIDEO_PLAYER)];
					MrsGen.set_bool(data, 0, true);
                    MrsGen.set_u8(data, 1, operation);
                    MrsGen.set_f64(data, 2, operationTime);
                    MrsGen.set_f64(data, 10, reloadTime);
                    SendSynchronize(synchro, IW_GIMMICK_ACTION.WEBVIDEO_PLAYER, data, isBroadCast);
				}
				else
				{
					Debug.LogWarning($"Cannot find IW_GimmickSynchronize when IW_GimmickAction_WebVideoPlayer : {obj}");
				}
			}

	}

    /// <summary>
    /// ネットワーク受信処理
    /// </summary>
    private void RecieveWebVideoPlayer(IW_GimmickSynchronize obj, byte[] data)
    {
        // Only data with the valid flag set is applied. It is applied as a non-local change.
        if (MrsGen.get_bool(data, 0) == true)
        {
			byte operation = MrsGen.get_u8(data, 1);
			double operationTime = MrsGen.get_f64(data, 2);
			double reloadTime = MrsGen.get_f64(data, 10);
			SetWebVideoPlayer(obj.gameObject, operation, operationTime, reloadTime, false);
        }
	}

    /// <summary>
    /// LocalNotify用のメッセージ処理
    /// </summary>
    private void LocalNotify_ActiveSelect(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
    {
        IW_GimmickAction_LocalNotify.Parameter param;
        // Nothing happens unless the notify has the parameter named "CallActiveSelectCall".
        if (rThis.FindParameter("CallActiveSelectCall", out param))
        {
            foreach (var receiver in rThis.GetReceiver())
            {
                if ((receiver != null) &&(receiver.activeSelf) && 
                    (receiver.TryGetComponent<IW_ActiveSelectCall>(out var callActiveSelect)))
                {
                    // Each receiver gets its own new copy of the int parameters, so a receiver
                    // cannot change the list another receiver sees.
                    List<int> plusParam = new List<int>();
                    foreach (var tmp in param.IntParams)
                    {
                        plusParam.Add(tmp);
                    }
					callActiveSelect.InteractList(plusParam);
                }
            }
        }
    }

    /// <summary>
    /// LocalNotify用のメッセージ処理
    /// </summary>
    private void LocalNotify_RideOn(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
    {
        var parent = rBase.gameObject;
        foreach (var receiver in rThis.GetReceiver())
        {
            if (receiver != null)
            {
                if ((receiver.activeSelf) &&
                    (receiver.TryGetComponent<IW_RideOnTarget>(out var ride)))
                {
					// The avatar is reparented and the ride-on is sent only when it is not already
					// parented to this receiver. With several qualifying receivers, each one
					// reparents in turn and the last ends as the parent.
					if (SingletonMonoBehaviour<MoveManager>.Instance.GetAvatarPosParentObj() != receiver)
					{
						SingletonMonoBehaviour<MoveManager>.Instance.SetParentObject(receiver, ride.SerialId);
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SendLocalMode(SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform, false, true, ride.SerialId);
					}
				}
			}
        }
    }

    /// <summary>
    /// 乗り降りギミック（降りる）
    /// </summary>
    private void LocalNotify_RideOff(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
    {
        foreach (var receiver in rThis.GetReceiver())
        {
            if (receiver != null)
            {
                if ((receiver.activeSelf) &&
                    (receiver.TryGetComponent<IW_RideOnTarget>(out var ride)))
                {
					// The avatar detaches if it has any parent, whichever object that is. Once
					// detached, later receivers skip because the parent is now null. The SerialId
					// sent is the receiver's.
					if (SingletonMonoBehaviour<MoveManager>.Instance.GetAvatarPosParentObj() != null)
					{
						SingletonMonoBehaviour<MoveManager>.Instance.SetParentObject(null, 0);
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SendLocalMode(SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform, false, false, ride.SerialId);
					}
				}
			}
        }
    }


    /// <summary>
    /// view3d
    /// </summary>
    private void LocalNotify_View3D(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
    {
        UnityEngine.Debug.Log("ENTER VIEW MODE");
        var parent = rBase.gameObject;
        GameObject[] dodai = rThis.GetView3DObjectList();

        // The layer is resolved by name on every call.
        ViewLayer = LayerMask.NameToLayer("Delta_AlwaysDisplay");

        // The prefab is loaded from Resources once and cached in tmp_canvas.
        if (tmp_canvas == null)
        {
            tmp_canvas = Resources.Load<GameObject>("Prefab/3DView/3DView");
        }

        // A second call while ViewMode is set returns here, before the base objects are logged.
        if (!ViewMode)
        {
            UnityEngine.Debug.Log("ViewMode START");
            EnterViewMode(parent, dodai);
        }
        else
        {
            return;
        }

        foreach (var model in dodai)
        {
            UnityEngine.Debug.Log(" 土台オブジェクト " + model.name);
        }

    }

    private void EnterViewMode(GameObject obj, GameObject[] dodai)
    {
        if (ViewMode)
            return;

        // The flag is set before the coroutine starts, so a repeat call returns at the guard while
        // the async entry is still running.
        ViewMode = true;
        StartCoroutine(EnterViewModeAsync(obj, dodai));
    }

}
}
