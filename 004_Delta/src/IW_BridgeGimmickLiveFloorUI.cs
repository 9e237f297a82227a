/*
 * Builds the live-floor operation panel once the base bridge hands it an IW_LiveFloorUI. Setup
 * fills the URL and camera scroll areas with clones of one button template, labels them, and wires
 * each click to a public delegate field. It also wires the URL send, timeline and selfie buttons
 * the same way. Every click handler reads its delegate field when the click happens, so delegates
 * assigned after Setup still take effect. When the live floor has a monitor movie, Setup attaches
 * a video controller and may bind the timeline delegate to the floor's timeline.
 */
using UnityEngine;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine.UI;

/// <summary>
/// LiveFloorUIのブリッジクラス
/// </summary>
public class IW_BridgeGimmickLiveFloorUI : IW_BridgeGimmickUI {
    //URL表示ボタンのUI
    [SerializeField]
    public Transform urlViewTrans_ = null;
    //カメラ表示ボタンのUI
    [SerializeField]
    public Transform camViewTrans_ = null;
    //URL送信ボタンのUI
    [SerializeField]
    public Button urlAnySend_ = null;
    //URL入力用のInputField
    [SerializeField]
    public InputField urlInputText_ = null;
    //UI選択ボタンのUI
    [SerializeField]
    public GameObject uiSelectButton_ = null;
    //自撮りカメラセットのUI
    [SerializeField]
    public Button camBastupSet_ = null;

    //URL変更delegate
    public delegate void Func_URLSend(string url);
    /// <summary>
    /// Receives either the typed URL or a default URL from the list; while it is null, those clicks
    /// do nothing.
    /// </summary>
    public Func_URLSend funcSendURL_ = null;

    //カメラ選択変更delegate
    public delegate void Func_CameraChange(IW_StreamingOBS.CameraActiveData data);
    public Func_CameraChange funcCameraSet_ = null;

    //Liveのタイムライン操作delegate
    public enum eTimelineOperation {
        Play,
        Stop,
        Time,
    }
    /// <summary>
    /// Play, Stop and Send all call this without a time, so time stays 0 and Send seeks the
    /// timeline to 0.
    /// </summary>
    public delegate void Func_TimelineOperator(eTimelineOperation type,int time = 0);
    /// <summary>
    /// Setup overwrites this when the live floor has a timeline, which replaces any delegate
    /// assigned before that.
    /// </summary>
    public Func_TimelineOperator funcLiveTimeline_ = null;

    //自撮りカメラdelegate
    public delegate void Func_SetSelfieCamera();
    public Func_SetSelfieCamera funcSelfieCamera = null;

    //UI操作用クラスの取得
    public IW_LiveFloorUI LiveFloorUI {
        // The as-cast yields null when the base UI is set but is not an IW_LiveFloorUI.
        get { return ((null == baseGimmickUI_) ? null : (baseGimmickUI_ as IW_LiveFloorUI)); }
    }

    //初期化
    protected override void Setup() {
        // Setup expects the base UI to be an IW_LiveFloorUI. Everything below is skipped when it
        // has no OBS gimmick or no button template is assigned.
        IW_LiveFloorUI setgim = this.LiveFloorUI;
        if(setgim.obsGimmick_ != null && uiSelectButton_ != null) {
            //URLテキスト取得及びBaseクラスへリクエスト格納
            if(urlAnySend_ != null) {
                urlAnySend_.onClick.AddListener(() => {
                    // The input text is read at click time; with no input field, an empty string
                    // is sent.
                    string settext = ((urlInputText_ == null) ? ("") : (urlInputText_.text));
                    if(funcSendURL_ != null) funcSendURL_(settext);
                    return;
                });
            }


            //URLのボタンUI取得
            Vector2 buttonSize = uiSelectButton_.GetComponent<RectTransform>().sizeDelta;
            Vector2 buttonPos = Vector2.zero;
            Vector2 urlPanelSize = urlViewTrans_.GetComponent<RectTransform>().sizeDelta;
            RectTransform urlPanelRect = urlViewTrans_.GetComponent<RectTransform>();
            // URL buttons stack from y = 0 with a 5-unit left offset.
            buttonPos.x = 5.0f;
            //URL選択ボタンの設定
            foreach(string url in setgim.obsGimmick_.obsDefaultURLs_) {
                GameObject urlButtonObj = GameObject.Instantiate(uiSelectButton_, urlViewTrans_);
                //位置調整
                RectTransform buttonRect = urlButtonObj.GetComponent<RectTransform>();
                buttonRect.anchoredPosition = buttonPos;
                // Each button advances y by the template height plus a 5-unit gap. With a 40-unit
                // template and three URLs, buttons sit at 0, 45 and 90 and y ends at 135.
                buttonPos.y += buttonSize.y + 5.0f;
                // Only URL buttons get a fixed width of 385; camera buttons keep the template
                // width.
                buttonRect.sizeDelta = new Vector2(385.0f,buttonRect.sizeDelta.y);

                //ボタンの登録
                Button setbutton = urlButtonObj.GetComponentInChildren<Button>();
                if(setbutton != null) {
                    //表示テキストの取得
                    Text settext = setbutton.GetComponentInChildren<Text>();
                    if(settext != null) {
                        settext.text = url;
                    }
                    //クリック時の動作
                    setbutton.onClick.AddListener(() => {
                        Debug.Log(">. select URL: " + url);
                        // Each loop iteration captures its own url variable, so every button sends
                        // its own address.
                        if(funcSendURL_ != null) funcSendURL_(url);
                        return;
                    });
                }
            }
            //スクロールエリアのサイズ調整
            urlPanelRect.sizeDelta = new Vector2(urlPanelSize.x,buttonPos.y);


            //Cameraのボタン取得
            buttonSize = uiSelectButton_.GetComponent<RectTransform>().sizeDelta;
            // The camera list restarts at the origin with no x offset.
            buttonPos = Vector2.zero;
            int loopCntCam = 0;
            //Camera選択ボタンの設定
            foreach(IW_StreamingOBS.CameraActiveData dat in setgim.obsGimmick_.obsCameraActiveData_) {
                GameObject cameraButtonObj = GameObject.Instantiate(uiSelectButton_,camViewTrans_);
                //位置調整
                RectTransform buttonRect = cameraButtonObj.GetComponent<RectTransform>();
                buttonRect.anchoredPosition = buttonPos;
                buttonPos.y += buttonSize.y + 5.0f;

                //ボタンの登録
                Button setbutton = cameraButtonObj.GetComponentInChildren<Button>();
                if(setbutton != null) {
                    //表示テキストの取得
                    Text settext = setbutton.GetComponentInChildren<Text>();
                    if(settext != null) {
                        // Labels are numbered by list position, for example "Active Camera Data
                        // _0", "Active Camera Data _1".
                        settext.text = "Active Camera Data _" + loopCntCam.ToString();
                    }
                    //クリック時の動作
                    setbutton.onClick.AddListener(() => {
                        if(funcCameraSet_ != null) funcCameraSet_(dat);
                        return;
                    });
                }
                // The counter also advances when a clone has no Button, so labels stay aligned
                // with list positions.
                ++loopCntCam;
            }
            //スクロールエリアのサイズ調整
            RectTransform camPanelRect = camViewTrans_.GetComponent<RectTransform>();
            camPanelRect.sizeDelta = new Vector2(camPanelRect.sizeDelta.x,buttonPos.y);

            //タイムライン操作ボタンの初期化
            Transform buttonGroup = this.transform.Find("Timeline");
            if(buttonGroup != null) {
                Transform Play = buttonGroup.Find("Play");
                Transform Stop = buttonGroup.Find("Stop");
                Transform Send = buttonGroup.Find("Send");
                if(Play.GetComponentInChildren<Button>() != null) {
                    Play.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        if(funcLiveTimeline_ != null) funcLiveTimeline_(eTimelineOperation.Play);
                        return;
                    });
                }
                if(Stop.GetComponentInChildren<Button>() != null) {
                    Stop.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        if(funcLiveTimeline_ != null) funcLiveTimeline_(eTimelineOperation.Stop);
                        return;
                    });
                }
                if(Send.GetComponentInChildren<Button>() != null) {
                    Send.GetComponentInChildren<Button>().onClick.AddListener(() => {
                        // The button passes no time, so the default 0 is used.
                        if(funcLiveTimeline_ != null) funcLiveTimeline_(eTimelineOperation.Time);
                        return;
                    });
                }
            }

            //自撮りカメラボタンの初期化
            if(camBastupSet_ != null) {
                camBastupSet_.onClick.AddListener(() => {
                    if(funcSelfieCamera != null) funcSelfieCamera();
                    return;
                });
            }

            //LiveFloorにOBSGimmickスクリプトの送信
            IW_LiveFloor liveInput = baseGimmickUI_.GetComponent<IW_LiveFloor>();
            if(liveInput != null && liveInput.liveMonitorMovie_ != null) {
                IW_StreamingOBS implatOBS = liveInput.liveMonitorMovie_;
                // A new controller component is added to the monitor's GameObject on each Setup
                // call, and its setup result becomes the monitor's OBS controller.
                IW_VideoControllerUMP videoCon = implatOBS.gameObject.AddComponent<IW_VideoControllerUMP>();
                implatOBS.ControllerOBS = videoCon.SetupOBStoControllerUMP(implatOBS,this);
                //タイムライン操作とTimeline.csとの連携
                if(null != liveInput.liveLiveTimeline_) {
                    // Replaces the timeline delegate. The button handlers read the field on click,
                    // so from now on they drive the live timeline directly.
                    funcLiveTimeline_ = ((type,time) => {
                        switch(type) {
                            case eTimelineOperation.Play:
                                liveInput.liveLiveTimeline_.Play();
                                break;
                            case eTimelineOperation.Stop:
                                liveInput.liveLiveTimeline_.Stop();
                                break;
                            case eTimelineOperation.Time:
                                liveInput.liveLiveTimeline_.SetCurrentTime(time);
                                break;
                        }
                    });
                }
            }//if
        }//if
    }//Setup
}//IW_BridgeGimmickLiveFloorUI
