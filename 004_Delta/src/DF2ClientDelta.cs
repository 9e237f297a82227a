/*
 * Drives a Unity chatbot avatar through a per-frame state machine with the states Idle, Wait,
 * Listen, Load and Response. stateChatbotNext holds a requested state, and UpdateChatbot applies
 * it through the matching UpdateState2 method. User text can come from the input field, the
 * default question buttons or speech-to-text, and all of it reaches the chat client through
 * SendText. The reply returns through ApplyChatResponse, appears in the reply panels and, when
 * voice responses are on, becomes an audio clip whose arrival lets the Response state begin. Child
 * objects of objFlagState named after the states act as shared flags, and panels that fade their
 * CanvasGroup to zero are deactivated and re-enable their buttons. WorldLoadFinish must run the
 * base setup before the voice input or debug setup, because those reuse the clients and input mode
 * it assigns.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using UnityEngine.UI;

using Valve.Newtonsoft.Json;
using Valve.Newtonsoft.Json.Linq;

using Delta;
using Delta.VtClient;

using Delta.Device;

using System;

using UnityEngine.EventSystems;

using Debug = UnityEngine.Debug;
using Delta.Ui.GameMenu.VoiceChat;
using cyvevik;

/// <summary>
/// Keeps every chatbot UI reference, timer and flag on one MonoBehaviour; no chatbot logic runs per
/// frame until objTextChatText refers to a live object.
/// </summary>
public class DF2ClientDelta : MonoBehaviour
{
     //共通
     #region RequiesitionAssetsFromUnityMain
     public InputField            inputFieldUserMessage;//ベースプレハブから直接渡されてる
     public Button                buttonSendMessage;
     public Button                buttonCloseChat;

     /// <summary>
     /// This transform and transHUD are turned each frame to face the camera chosen by
     /// UpdateTransCamera; the null check on this field also gates that camera lookup.
     /// </summary>
     public RectTransform         rectTransTextChat; //ボタンを押したときのターゲット位置。
     public Canvas                canvasHUDBillboard;//カメラ関係
     public Canvas                canvasTextChatBillboard;//カメラ関係
     private Transform            transCamera; //カメラ関係

     private Transform            transHUD;//フェイスレイヤー？

     //通常表示/UI表示でチャット
     public Text                  textUserMessageNormal;//ユーザの発話表示
     public Text                  textUserMessageActive;
     public Text                  textChatbotReplyNormal;//キャラの発話表示
     public Text                  textChatbotReplyActive;
     //
     public Animator              animRing;//リングエフェクトのアニメロール
     public Animator              animHUD;//リングエフェクトのアニメロール（FaceLayerは別途）
     //UI用
     public Animator              animAvatar;//FaceLayerのアニメ

     public GameObject            objUserNormalPanel;//常時表示されているパネル
     public GameObject            objUserActivePanel;//少し大きいパネル。隠れてる。
     public GameObject            objChatbotNormalPanel;//常時表示されているパネル
     public GameObject            objChatbotActivePanel;//少し大きいパネル。隠れてる。

     //フラグ系
     public GameObject            objInputPopup;
     public GameObject            objChatbotGuidancePanel2;
     public GameObject            objButtonAcceptTextMessage;//チャット入力窓表示用のボタン
     public GameObject            objButtonAcceptVoiceMessage;//音声入力用ボタン
     /// <summary>
     /// Holds one placeholder entry until ExternalSetupBaseVirtualHuman fills it with eight panels
     /// and buttons. The indexes matter: 4 is objChatbotActivePanel, and 5, 6 and 7 are passed to
     /// SetEnableButtonComponent to choose which buttons come back.
     /// </summary>
     private GameObject[]         arrayObjWithAlphaVal = new GameObject[1];//alphaが0になると自動で消えるオブジェクト群
     public GameObject            objTriggerActive2Wait;
     public GameObject            objTriggerWait2Active;
     private GameObject           objButtonDefaultQuestion1;//デフォ質問ボタン群
     private GameObject           objButtonDefaultQuestion2;
     private GameObject           objButtonDefaultQuestion3;
     private GameObject           objButtonDefaultQuestion4;
     private GameObject           objButtonDefaultQuestion5;//背景が黒の質問ボタン
     private GameObject           objButtonDefaultQuestion6;//背景が黒の質問ボタン
     private GameObject           objButtonDefaultQuestion7;//背景が黒の質問ボタン
     private GameObject           objButtonDefaultQuestion8;//背景が黒の質問ボタン
     [SerializeField]
     private GameObject[]         arrayObjButtonDefQ = new GameObject[1];//デフォ質問ボタン群 配列版
     /// <summary>
     /// Filled during setup with each button's child "Text" label, so a default question sends
     /// exactly what its button displays.
     /// </summary>
     private string[]             arrayStrButtonDef = new string[8];//デフォ質問内容   配列版

     /// <summary>
     /// Total reveal time used when IsRenderTimeVariable is false: a 20-character message gets 2.0
     /// / 20 = 0.1 s per character.
     /// </summary>
     private float                TIME_SHOW_USER_MESSAGE = 2.0f;
     private const string         triggerEndResponseAnim = "facelayer_listen";
     /// <summary>
     /// Fixed per-character delay used when IsRenderTimeVariable is true, so the message length
     /// sets the total time: 20 characters take about 2 s.
     /// </summary>
     private const float          TIME_RENDER_EACH_CHAR = 0.1f;

     //テキスト
     private string               userMessage = "";//テキストのカタカタ用
     /// <summary>
     /// Parent whose children Idle, Wait, Listen, Load and Response are switched on one at a time
     /// as state flags; CheckStateObj reads the Listen and Wait children to request transitions.
     /// </summary>
     private GameObject           objFlagState;
     /// <summary>
     /// Start of the idle countdown. Setting it to float.MaxValue makes Time.time minus this value
     /// negative, which suspends the 30 s return to Idle.
     /// </summary>
     private float                timeElapseStart = 0f;
     private const float          TIME_STATE_IDLE = 30f;
     /// <summary>
     /// True from setup until the first Listen, so the first Idle after a world load plays no
     /// random idle animations.
     /// </summary>
     private bool                 isInitialIdle;
     /// <summary>
     /// Key added to and removed from MoveController.EnableControlStacker around text and voice
     /// input; MoveControllerVoiceInput holds the same value, so both input modes share one key.
     /// </summary>
     private const string         KEY_BIND_CONTROLLER = "TgW1BJ8OvQO1f4W";
     private Text                 textLoadingUserMessagePanel;
     /// <summary>
     /// Time the last character was revealed; SendText resets it together with the loading panel
     /// text.
     /// </summary>
     private float                timeDeltaStart;
     private GameObject           objTextChatText;

     [SerializeField]
     private VoiceEngine          voiceEngine = VoiceEngine.AzureTTS;

     //音声
     public AudioSource           voicePlayer;
     /// <summary>
     /// Selects the reveal timing in RenderLoadingUserMessage: true uses a fixed 0.1 s per
     /// character, false spreads TIME_SHOW_USER_MESSAGE over the message length.
     /// </summary>
     private bool                 IsRenderTimeVariable = true;
     public AudioClip             clipConnectHeavy; //通信中に鳴るSE
     /// <summary>
     /// Set when the response clip starts playing; UpdateChatbot clears it once the AudioSource
     /// stops, so the end-of-response steps run once per clip.
     /// </summary>
     private bool                 isAudioPlay;
     public bool                  isVoiceResponseOn;             //起動時の応答音声のオンオフ
     public Text                  textParamAudioOutput;
     public Text                  textParamVoiceEngine;
     //
     private bool                 isFirstInitialize = true; 
     /// <summary>
     /// Guards the EventTrigger entries on the voice button, so a second voice setup does not
     /// attach a second pair of press and release handlers.
     /// </summary>
     private bool                 isFirstSetupVoiceInput = true;
     private const string TEXT_RESPONSE_DEFAULT = "マイクに向かって質問してください。";
     private const string LANG_CODE = "ja";
     private const string USER_MESSAGE_FAILED_STT = "音声が認識できませんでした。";
     private const string USER_MESSAGE_TEXT_BRANK = "テキストの入力が確認できませんでした。";

    public string                 session;
    //テキスト
    private VirtualHumanChatRequest clientChat;
    private ClientVoiceEngineWebAPI clientVE;

    //ローディング状態管理
     private float                     timeStartLoading;//feelLayerアニメ終わったかの判定も兼ねています。
     /// <summary>
     /// Set only by SetRespAudioClip; the step from Load to Response waits for it as well as for
     /// the minimum load time.
     /// </summary>
     private bool                      isGotResponse;
     public bool                       isCheckConnectionLoad;

    /// <summary>
    /// stateChatbotNow is the state whose visuals are applied. stateChatbotNext is a request that
    /// UpdateChatbot compares against it each frame and hands to the matching UpdateState2 method.
    /// </summary>
    public StateChatbot stateChatbotNow;
    StateChatbot        stateChatbotNext;
     private bool                      isActiveChatLast = false;

     //AI
     private bool                      isActiveResponse = true; //チャット通信中の他操作を排除するためのフラグ



     //キャラのアイドルアニメ関係
     public  bool                      isUseGeneralTalker = true;
     public Text                       textParamGT;
     /// <summary>
     /// Built by InitializeChatbot from the listKeyCharacterPrompt array in textParamGT and passed
     /// to clientChat.Initialize.
     /// </summary>
     private string                    listKeyCharacterPrompt;

     [SerializeField]
     private bool                      isInAreaWithChatbot;

     /// <summary>
     /// Minimum number of seconds spent in Load, so the thinking animation shows briefly even when
     /// the voice clip arrives at once.
     /// </summary>
     private const int TIME_LOAD_MIN = 1;

     /// <summary>
     /// Random.Range with int arguments excludes the upper bound but returns the lower bound when
     /// both are equal. With 10 and 10, each random idle animation follows the previous one after
     /// 10 s.
     /// </summary>
     private int                       timeRandChangeIdleAnimMin = 10;
     private int                       timeRandChangeIdleAnimMax = 10;//ここはGTから取る方向で
     private float                     timeStartIdleAnimLast;
     private int                       timeStartIdleAnimNext;
     /// <summary>
     /// Percent weights for arrayTriggerAnim in the same order; they sum to 100 and are compared
     /// cumulatively in SetAnimAvatarIdleRandom.
     /// </summary>
     private int[]                     arrayProbAnim = new int[] { 1, 2, 5, 50, 42 };
     private string[]                  arrayTriggerAnim = new string[]{"facelayer_idle_raisearams",
                                                                       "facelayer_idle_dance_b",
                                                                       "facelayer_idle_dance_a",
                                                                       "facelayer_idle_shake_small",
                                                                       "facelayer_idle_wave_hands"};

     //TextChat/VoiceInput
     public ModeInputMessage              modeInputMessage;
     public bool                          isVoiceInputDev = true; //音声認識の開発中用


    //VoiceInput
    private const float          TIME_MAX_IMPUT_VOICE = 10f;
    private string               MoveControllerVoiceInput = KEY_BIND_CONTROLLER;
    private float                timeStartRecording;
    [SerializeField]
    private bool                 isPlayVoiceInput;
    public StateVoiceInput       stateVoiceInput;
    /// <summary>
    /// Created only by ExternalSetupVoiceInput. The checks in text mode reach ErrorSTT only after
    /// the Voice mode test has short-circuited.
    /// </summary>
    private VirtualHumanSpeechToText voiceInput;

    private bool                 isTriggerActive = true;

    //デバック
    private GameObject           objButtonTmp;
    private Toggle               toggleDebugRespText;
    private Toggle               toggleDebugRespVoice;
    private Toggle               toggleDebugSTT;
    #endregion

    /// <summary>
    /// Chatbot setup happens on world load completion, not here; OnDestroy removes the same handler
    /// so the static event stops calling this component.
    /// </summary>
    void Start()
    {
        //建物ロード完了時に発火
        IW_Bridge.OnWorldLoadFinish += WorldLoadFinish;
    }

    void OnDestroy()
    {
        IW_Bridge.OnWorldLoadFinish -= WorldLoadFinish;
    }

    void Update()
    {
        // Unity's bool conversion treats a destroyed object like null, so the chatbot stops
        // updating once that object is gone.
        isInAreaWithChatbot = objTextChatText ? true : false;

        if (isInAreaWithChatbot)
        {
            UpdateChatbot();
        }
    }

    /// <summary>
    /// Order matters here. The idle timeout is checked before the flag objects, so a Listen or Wait
    /// flag seen in the same frame overrides the timeout request. Transitions are also applied
    /// before the text, audio and voice checks that read stateChatbotNow.
    /// </summary>
    private void UpdateChatbot()
    {
        //Text用：カメラ起点の回転
        if (rectTransTextChat != null)
        {
            UpdateTransCamera();

            rectTransTextChat.LookAt(transCamera);
            transHUD.LookAt(transCamera);
        }

        CheckStateTimeElapsed();

        CheckStateObj();

        // Only a differing request triggers a transition. Load sets the next state to Response
        // itself, so UpdateState2Response is retried every frame until its conditions are met.
        if (stateChatbotNow != stateChatbotNext)
        {
            switch (stateChatbotNext)
            {
                case (StateChatbot.Idle):
                    UpdateState2Idle();
                    break;
                case (StateChatbot.Wait):
                    UpdateState2Wait();
                    break;
                case (StateChatbot.Listen):
                    UpdateState2Listen();
                    break;

                case (StateChatbot.Load):
                    UpdateState2Load();
                    break;
                case (StateChatbot.Response):
                    UpdateState2Response();
                    break;

                default:
                    break;
            }
        }

        //キャラのアイドルアニメーション＋α
        SetAnimAvatarIdleRandom();

        CheckObjWithAlphaVal();

        //ここからずっと直下までは、テキストだとかの話だからよ。
        if (stateChatbotNow == StateChatbot.Load && userMessage != "" && (textLoadingUserMessagePanel.text != userMessage))
        {
            RenderLoadingUserMessage();
        }

        //チャット応答終了待ち
        if (stateChatbotNow == StateChatbot.Response && isAudioPlay && !voicePlayer.isPlaying)
        {
            isAudioPlay = false;
            animAvatar.SetTrigger(triggerEndResponseAnim);
            timeElapseStart = Time.time;
        }

        //音声入力 モードがVoiceの時限定。Textの時はそもそも何もしない
        if (modeInputMessage == ModeInputMessage.Voice && stateChatbotNow == StateChatbot.Listen && stateVoiceInput == StateVoiceInput.Active)
        {
            //時間経過
            if ((Time.time - timeStartRecording) > TIME_MAX_IMPUT_VOICE)
            {
                ActionVoiceInputButtonUp();
            }
        }
    }//UpdateChatbot

    /// <summary>
    /// The Substring length is the current text length plus one, so each timeout appends the next
    /// character of userMessage. With a 4-character message and IsRenderTimeVariable false,
    /// characters appear every 0.5 s.
    /// </summary>
    private void RenderLoadingUserMessage()
    {
        float timeDelta = Time.time - timeDeltaStart;
        bool timeOut = false;

        if(IsRenderTimeVariable)
        {
            timeOut = timeDelta > TIME_RENDER_EACH_CHAR;
        }
        else
        {
            timeOut = timeDelta > TIME_SHOW_USER_MESSAGE / userMessage.Length;
        }

        if (timeOut)
        {
            textLoadingUserMessagePanel.text = userMessage.Substring(0, textLoadingUserMessagePanel.text.Length + 1);
            timeDeltaStart = Time.time;
        }
    }

    /// <summary>
    /// Picks the camera the billboards face: the real-world camera in Real mode, otherwise the
    /// selected gimmick camera, falling back to the device camera. Both canvases receive it as
    /// worldCamera.
    /// </summary>
    private void UpdateTransCamera()
    {
        Camera tempCamera = null;

        if (SingletonMonoBehaviour<ARServiceManager>.Instance.cameraMode == ARServiceManager.CameraMode.Real)
        {
            tempCamera = SingletonMonoBehaviour<ARServiceManager>.Instance.serialize.realWorldCamera;
        }
        else
        {
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.GetSelectedGimmickCamera() != null)
            {
                tempCamera = SingletonMonoBehaviour<IW_Bridge>.Instance.GetSelectedGimmickCamera();
            }
            else
            {
                tempCamera = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_;
            }
        }

        if (canvasHUDBillboard != null)
        {
            canvasHUDBillboard.worldCamera = tempCamera;
        }
        if (canvasTextChatBillboard != null)
        {
            canvasTextChatBillboard.worldCamera = tempCamera;
        }

        transCamera = tempCamera.transform;
    }

    /// <summary>
    /// textParamGT must hold JSON with a boolean isUse and a string array listKeyCharacterPrompt.
    /// The array is joined without quotes, so ["a","b"] becomes "[a,b]". Both reply texts are also
    /// reset to the default prompt.
    /// </summary>
    private void InitializeChatbot()
    {
        GetSessionName();

        if(isFirstInitialize)
        {
            clientChat.GetChatResponse += ApplyChatResponse;
            clientVE.SetRespAudioClipVE += SetRespAudioClipVE;

            isFirstInitialize = false;
        }

        textChatbotReplyNormal.text = textChatbotReplyActive.text = TEXT_RESPONSE_DEFAULT;
        JObject js = JObject.Parse(textParamGT.text);
        isUseGeneralTalker = (bool)js["isUse"];
        listKeyCharacterPrompt = "[" + string.Join(",", js["listKeyCharacterPrompt"].ToObject<List<string>>()) + "]";
    }//IntializeChatbot

    /// <summary>
    /// Stops any reply still playing. The panels show a substitute text for a failed recognition or
    /// a blank message, but clientChat receives argUserMessage unchanged: for a blank text entry
    /// the panel reads USER_MESSAGE_TEXT_BRANK while an empty string is sent.
    /// </summary>
    private void RequestVirtualHumanChat(string argUserMessage)
    {
        if (isActiveResponse)
        {
            //準備：再生中の応答音声を停止（音声入力中は強制完了しないこと！！）
            if (voicePlayer.isPlaying)
            {
                voicePlayer.Stop();
            }

            //異常判定
            string textSend = argUserMessage;
            if (modeInputMessage == ModeInputMessage.Voice && argUserMessage == voiceInput.ErrorSTT)
            {
                textSend = USER_MESSAGE_FAILED_STT;
            }
            else if (argUserMessage == "")
            {
                textSend = USER_MESSAGE_TEXT_BRANK;
            }

            textUserMessageNormal.text = textUserMessageActive.text = textSend;

            //デフォ質問リストからなら画像を使う場合の変換処理
            ReplaceUserTextPanel(textUserMessageNormal.text);

            //送る
            clientChat.RequestChat(argUserMessage);
        }
    }

    /// <summary>
    /// Handler for clientChat.GetChatResponse. SetVoicePlayerRespVoice reads the reply back from
    /// textChatbotReplyActive, so the text must be set before the voice request.
    /// </summary>
    public void ApplyChatResponse(string textNpcResponse)
    {
        textChatbotReplyNormal.text = textChatbotReplyActive.text = textNpcResponse;

        //音声応答が必要かどうか判定
        if (isVoiceResponseOn)
        {
            SetVoicePlayerRespVoice();
        }
    }

    /// <summary>
    /// Asks clientVE for speech of the displayed reply; the clip arrives through
    /// SetRespAudioClipVE.
    /// </summary>
    public void SetVoicePlayerRespVoice()
    {
        clientVE.GetVoiceAudioClip(textChatbotReplyActive.text, voiceEngine, this);
    }

    /// <summary>
    /// Storing the clip and setting isGotResponse is what lets UpdateState2Response leave Load.
    /// </summary>
    private void SetRespAudioClip(AudioClip clip)
    {
        voicePlayer.clip = clip;
        isGotResponse = true;
    }

    public void SetRespAudioClipVE(AudioClip clipResult)
    {
        SetRespAudioClip(clipResult);
    }


    /// <summary>
    /// Changes only the display. A default-question token is swapped for its button label, and the
    /// fixed error tokens are swapped for user-facing messages; any other text is left as shown.
    /// </summary>
    private void ReplaceUserTextPanel(string userText)
    {
        int indexReplace = IndexUserTextReplace(userText);

        if (indexReplace != -1)
        {
            textUserMessageNormal.text = textUserMessageActive.text = arrayStrButtonDef[indexReplace];
            return;
        }

        switch (textUserMessageNormal.text)
        {
            case "failed_text_recog":
                textUserMessageNormal.text = textUserMessageActive.text = "文章が認識できませんでした。";
                break;
            case "failed_voice_recog":
                textUserMessageNormal.text = textUserMessageActive.text = USER_MESSAGE_FAILED_STT;
                break;
            case "failed_use_mic":
                textUserMessageNormal.text = textUserMessageActive.text = "音声を取得できませんでした。";
                break;
            case "failed_generate_resp":
                textUserMessageNormal.text = textUserMessageActive.text = "お返事がうまく思いつきませんでした。";
                break;
        }
    }//ReplaceUserTextPanel内用の関数　ユーザのテキストがボタンから送られていたらテキストに変換
       /// <summary>
       /// Treats the last character as a one-based digit: "default_question3" has the prefix
       /// "default_question" and gives index 2. Text with any other prefix gives -1.
       /// </summary>
       private int IndexUserTextReplace(string userText)
    {
        int result = -1;

        if ((userText.Substring(0, userText.Length - 1)) == "default_question")
        {
            result = int.Parse(userText.Substring(userText.Length-1)) - 1;
        }

        return result;
    }



    //sendボタンからの送信
    public void SendText(string argUserMessage)
    {
        inputFieldUserMessage.text = "";

        // Removes half-width spaces, full-width spaces and newlines before the emptiness checks,
        // so a message made only of spaces and line breaks becomes empty and counts as blank.
        string textUserMessageSending = argUserMessage.Replace(" ", "").Replace("　", "").Replace("\n", "");

        // userMessage is what the reveal effect shows while loading: an error text for empty or
        // failed speech, a blank notice for empty typed text, otherwise the stripped message.
        if (modeInputMessage == ModeInputMessage.Voice && (textUserMessageSending == "" || argUserMessage == voiceInput.ErrorSTT))
        {
            userMessage = USER_MESSAGE_FAILED_STT;
        }
        else if (modeInputMessage == ModeInputMessage.Text && textUserMessageSending == "")
        {
            userMessage = USER_MESSAGE_TEXT_BRANK;
        }
        else
        {
            userMessage = textUserMessageSending;
        }

        RequestVirtualHumanChat(textUserMessageSending);

        // Restarting the reveal clock and emptying the panel lets RenderLoadingUserMessage type
        // the new message from its first character.
        timeDeltaStart = Time.time;
        textLoadingUserMessagePanel.text = "";
    }

    /// <summary>
    /// Falls back to defaultFallback when session is empty or contains only whitespace.
    /// </summary>
    string GetSessionName(string defaultFallback = "DefaultSession")
    {
        string sessionName = session;

        if (sessionName.Trim().Length == 0)
        {
            sessionName = defaultFallback;
        }

        return sessionName;
    }

    //  Step1.アイドル時間：一定時間（現状30秒ハードコーディング）過ぎたらNext2Idle
    private void CheckStateTimeElapsed()
    {
        // Only Listen, Wait and Response time out to Idle. Load is excluded, and Response is held
        // off by float.MaxValue until its clip ends.
        if (stateChatbotNow == StateChatbot.Listen || stateChatbotNow == StateChatbot.Wait || stateChatbotNow == StateChatbot.Response)
        {
            if (Time.time - timeElapseStart > TIME_STATE_IDLE)
            {
                stateChatbotNext = StateChatbot.Idle;
                // Going idle also drops the movement binding key that was added when text input
                // opened.
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(KEY_BIND_CONTROLLER);
            }
        }
    }

    // Step.2  音声認識 or 音声再生要求関係
    private void CheckStateObj()
    {
        //音声認識を待機する用
        if (stateChatbotNow == StateChatbot.Idle || stateChatbotNow == StateChatbot.Wait)
        {
            // An active Listen child requests Listen from Idle or Wait; an active Wait child below
            // requests Wait from Listen or Response.
            if (objFlagState.transform.Find("Listen").gameObject.activeSelf)
            {
                stateChatbotNext = StateChatbot.Listen;
            }
        }

        //音声認識cancelを待機する用
        if (stateChatbotNow == StateChatbot.Listen || stateChatbotNow == StateChatbot.Response)
        {
            if (objFlagState.transform.Find("Wait").gameObject.activeSelf)
            {
                stateChatbotNext = StateChatbot.Wait;
            }
        }
    }

    //  Step3.待機
    private void UpdateState2Listen()
    {
        // Leaving the initial idle allows random idle animations in later Idle states; the text
        // buffers are cleared for the next question.
        isInitialIdle = false;

        stateChatbotNow = StateChatbot.Listen;
        timeElapseStart = Time.time;//IDLEになるまでの時間をリフレッシュ
        userMessage = "";
        textLoadingUserMessagePanel.text = "";
    }

    //  Step4.読み込み中
    private void UpdateState2Load()
    {
        // Load immediately sets Response as the next request, which UpdateChatbot keeps retrying
        // until the reply audio and the minimum time are both in.
        stateChatbotNow = StateChatbot.Load;
        stateChatbotNext = StateChatbot.Response;

        isGotResponse = false;

        objTriggerActive2Wait.SetActive(false);

        animAvatar.SetTrigger("facelayer_think");

        if (!isPlayVoiceInput)
        {
            // Dropping the previous clip means the null check in UpdateState2Response plays only
            // audio delivered for this request.
            voicePlayer.clip = null;
        }

        UpdateStateObj(stateChatbotNow);

        //Response中にIdle戻りが起きないようにしておく
        timeElapseStart = float.MaxValue;
    }
    //  Step5.回答中ビジュアル
    private void UpdateState2Response()
    {
        //時間経過＋ボイスが受け取れていたら
        if (Time.time - timeStartLoading > TIME_LOAD_MIN && isGotResponse)
        {
            //リングエフェクトを通常状態待機モーションに戻す
            animRing.SetTrigger("Answer");
            animHUD.SetTrigger("Answer_Voice");

            //アバタのアニメ
            animAvatar.SetTrigger("facelayer_talk");

            //キャラの吹き出しを表示。
            objChatbotActivePanel.SetActive(true);
            objUserNormalPanel.SetActive(true);

            // stateChatbotNow changes only inside this branch; until then it stays Load and this
            // method runs again next frame. For example, if the message was sent at t=5.0 and the
            // audio arrived at t=5.4, the first frame after t=6.0 enters Response.
            stateChatbotNow = StateChatbot.Response;

            //フラグ系
            objTriggerActive2Wait.SetActive(true);

            //応答音声がセットされている場合
            if (voicePlayer.clip != null)
            {
                // isAudioPlay lets UpdateChatbot detect when playback ends and restart the idle
                // countdown.
                voicePlayer.Play();

                isAudioPlay = true;
            }

            UpdateStateObj(stateChatbotNow);
        }
    }
    //  Step6.チャットの終了待ち
    private void UpdateState2Wait()
    {
        // Restarting the countdown gives the user TIME_STATE_IDLE seconds in Wait before the
        // chatbot returns to Idle.
        stateChatbotNow = StateChatbot.Wait;

        timeElapseStart = Time.time;

        UpdateStateObj(stateChatbotNow);
        animRing.SetTrigger("Active");

        //応答音声の再生中に抜けてしまった場合
        if (voicePlayer.isPlaying)
        {
            voicePlayer.Stop();
        }
    }

    //  Step7.アイドル時間：一定時間（現状30秒ハードコーディング）過ぎたらNext2Idle
    private void UpdateState2Idle()
    {
        // Plays "Out" on every panel and input button; CheckObjWithAlphaVal later deactivates each
        // one when its CanvasGroup reaches alpha 0.
        stateChatbotNow = StateChatbot.Idle;

        animRing.SetTrigger("Normal");
        animAvatar.SetTrigger("facelayer_idle");

        UpdateStateObj(stateChatbotNow);

        //ボタンはアイドルのアニメだと戻ってこないので消したいけど、落ち着くまでは、一瞬見えているのを許して。
        animHUD.gameObject.transform.parent.gameObject.transform.parent.gameObject.SetActive(false);

        objChatbotGuidancePanel2.SetActive(false);

        //目的である質問をトリガにしているからalphaが0になる分には、分かりやす過ぎなくていい気がする
        if (modeInputMessage == ModeInputMessage.Text)
        {
            objButtonAcceptTextMessage.GetComponent<Animator>().SetTrigger("Out");
            if (objInputPopup.activeSelf)
            {
                objInputPopup.GetComponent<Animator>().SetTrigger("Out");
            }
        }
        else
        {
            objButtonAcceptVoiceMessage.GetComponent<Animator>().SetTrigger("Out");
        }
        objUserNormalPanel.GetComponent<Animator>().SetTrigger("Out");
        objUserActivePanel.GetComponent<Animator>().SetTrigger("Out");
        objChatbotNormalPanel.GetComponent<Animator>().SetTrigger("Out");
        objChatbotActivePanel.GetComponent<Animator>().SetTrigger("Out");

        // Schedules the first random idle animation from the moment Idle begins.
        timeStartIdleAnimLast = Time.time;
        timeStartIdleAnimNext = UnityEngine.Random.Range(timeRandChangeIdleAnimMin, timeRandChangeIdleAnimMax);
    }

    /// <summary>
    /// Turns every flag child off and then turns on the one named after the state; child names must
    /// match the names used in Find.
    /// </summary>
    private void UpdateStateObj(StateChatbot state)
    {
        //対象全消し
        foreach (Transform child in objFlagState.transform)
        {
            child.gameObject.SetActive(false);
        }

        //対象ON
        switch (state)
        {
            case StateChatbot.Idle:
                objFlagState.transform.Find("Idle").gameObject.SetActive(true);
                break;
            case StateChatbot.Wait:
                objFlagState.transform.Find("Wait").gameObject.SetActive(true);
                break;
            case StateChatbot.Listen:
                objFlagState.transform.Find("Listen").gameObject.SetActive(true);
                break;
            case StateChatbot.Load:
                objFlagState.transform.Find("Load").gameObject.SetActive(true);
                break;
            case StateChatbot.Response:
                objFlagState.transform.Find("Response").gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Draws a value from 1 to 100 and picks by cumulative weight, with limits 1, 3, 8, 58 and 100.
    /// For example, 5 selects facelayer_idle_dance_a and 60 selects facelayer_idle_wave_hands.
    /// </summary>
    private void SetAnimAvatarIdleRandom()
    {
        if (stateChatbotNow == StateChatbot.Idle && !isInitialIdle)
        {
            if (Time.time - timeStartIdleAnimLast > timeStartIdleAnimNext)
            {
                int randValue = UnityEngine.Random.Range(1, 101);

                if(randValue <= arrayProbAnim[0])
                {
                    animAvatar.SetTrigger(arrayTriggerAnim[0]);
                }
                else if(randValue <= (arrayProbAnim[0] + arrayProbAnim[1]))
                {
                    animAvatar.SetTrigger(arrayTriggerAnim[1]);
                }
                else if (randValue <= (arrayProbAnim[0] + arrayProbAnim[1] + arrayProbAnim[2]))
                {
                    animAvatar.SetTrigger(arrayTriggerAnim[2]);
                }
                else if (randValue <= (arrayProbAnim[0] + arrayProbAnim[1] + arrayProbAnim[2] + arrayProbAnim[3]))
                {
                    animAvatar.SetTrigger(arrayTriggerAnim[3]);
                }
                else
                {
                    animAvatar.SetTrigger(arrayTriggerAnim[4]);
                }

                timeStartIdleAnimLast = Time.time;
                timeStartIdleAnimNext = UnityEngine.Random.Range(timeRandChangeIdleAnimMin, timeRandChangeIdleAnimMax);
            }
        }
    }

    #region Button
    /// <summary>
    /// Listener for the text-entry button. The movement key stays held until the message is sent,
    /// the chat is closed or the idle timeout removes it.
    /// </summary>
    private void PushButtonAcceptTextMessage()
    {
        //MoveController.EnableControlStackerにキーを追加
        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(KEY_BIND_CONTROLLER);
    }

    //SendButtonの処理
    public void PushButtonSendMessage()
    {
        // Sends the typed text, then releases the movement key taken in
        // PushButtonAcceptTextMessage.
        string textConvertedMessage = inputFieldUserMessage.text;
        StartSendText(textConvertedMessage);

        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(KEY_BIND_CONTROLLER);
    }

    //チャット終了時のボタン
    public void PushButtonCloseChat()
    {
        // Re-running InitializeChatbot resets the reply text to the default prompt and reloads the
        // talker parameters; subscriptions are not repeated because isFirstInitialize is already
        // false.
        InitializeChatbot();

        stateChatbotNext = StateChatbot.Wait;
        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(KEY_BIND_CONTROLLER);
    }
    /// <summary>質問ボタンを押した時に発火。テキスト情報はアタッチされている情報だけ取得。</summary>
    public void PushButtonDefaultQuestion(int idxQ)
    {
        // idxQ is the zero-based index bound in the setup loop, so the first button sends
        // arrayStrButtonDef[0].
        string textConvertedMessage = arrayStrButtonDef[idxQ];
        StartSendText(textConvertedMessage);
    }

    private void StartSendText(string strUserMessage)
    {
        // Set before sending so the minimum load time counts from the send. Every button is then
        // disabled until fade-outs re-enable them.
        timeStartLoading = Time.time;
        SendText(strUserMessage);
        stateChatbotNext = StateChatbot.Load;
        SetEnableButtonComponent(false);
    }

    //response待ちになったらボタンは押せなくする
    public void SetEnableButtonComponent(bool isEnable, int idxArrayCheckAlpha=-1)
    {
        // Disabling affects all chat buttons at once, but enabling depends on the alpha-array
        // index. Index 5 (guidance panel) restores the default question buttons, 6 (text button)
        // restores the text, send and close buttons, and 7 (voice button) restores the voice
        // button; any other index enables nothing.
        if (isEnable)
        {
            if (idxArrayCheckAlpha == 5)
            {
                foreach (GameObject objDef in arrayObjButtonDefQ)
                {
                    objDef.GetComponent<Button>().enabled = isEnable;
                }
            }
            else if (idxArrayCheckAlpha == 6)
            {
                objButtonAcceptTextMessage.transform.Find("AnimRoot/Button").GetComponent<Button>().enabled = isEnable;
                buttonCloseChat.enabled = isEnable;
                buttonSendMessage.enabled = isEnable;
            }
            else if (idxArrayCheckAlpha == 7)
            {
                objButtonAcceptVoiceMessage.transform.Find("AnimRoot/Button").GetComponent<Button>().enabled = isEnable;
            }
        }
        else
        {
            foreach (GameObject objDef in arrayObjButtonDefQ)
            {
                objDef.GetComponent<Button>().enabled = isEnable;
            }
            buttonCloseChat.enabled = isEnable;
            buttonSendMessage.enabled = isEnable;
            objButtonAcceptTextMessage.transform.Find("AnimRoot/Button").GetComponent<Button>().enabled = isEnable;
            objButtonAcceptVoiceMessage.transform.Find("AnimRoot/Button").GetComponent<Button>().enabled = isEnable;
        }
    }

    #endregion

    #region ButtonVoiceInput

    private void CheckStartVoiceInput()
    {
        if (objUserActivePanel != null)
        {
            // Detects an edge: voice input starts only on the call where objUserActivePanel has
            // turned active since the previous call, tracked through isActiveChatLast.
            if (!isActiveChatLast && objUserActivePanel.activeSelf)//チャット非表示=>表示　投げかけ待ち
            {
                StartVoiceInput();
            }

            isActiveChatLast = objUserActivePanel.activeSelf;
        }
    }



    public void PushButtonEndVoiceInput()
    {
        EndVoiceInput();
    }

    public void PushButtonCancelVoiceInput()
    {
        // Stops recording without sending anything and returns the chatbot to Wait.
        CancelVoiceInput();

        //応答要求中でない場合
        stateChatbotNext = StateChatbot.Wait;
    }

    private void StartVoiceInput()
    {
        // Cycles the mic switcher off and on before enabling recognition; timeStartRecording
        // starts the TIME_MAX_IMPUT_VOICE limit checked in UpdateChatbot.
        stateVoiceInput = StateVoiceInput.Active;

        SwitchMic(false);
        SwitchMic(true);

        MMVVEngineManager.Instance.voiceRecognitionEnabled = true;

        timeStartRecording = Time.time;

        stateChatbotNext = StateChatbot.Listen;
    }

    private void CancelVoiceInput()
    {
        //音声認識自体をCancel
        stateVoiceInput = StateVoiceInput.Wait;

        SwitchMic(false);
        MMVVEngineManager.Instance.voiceRecognitionEnabled = false;

        stateChatbotNext = StateChatbot.Wait;
    }

    private void CheckStateVoiceInputInLogResponseText()
    {
        // Advances only from Pre to Explain; any other state is left unchanged.
        if (stateVoiceInput == StateVoiceInput.Pre)
        {
            stateVoiceInput = StateVoiceInput.Explain;
        }
    }

    private void EndVoiceInput()
    {
        // Requests Load before reading the recognition buffer; the elapsed recording time is
        // passed along with the bytes to the speech-to-text request.
        stateVoiceInput = StateVoiceInput.Wait;

        stateChatbotNext = StateChatbot.Load;

        SwitchMic(false);
        MMVVEngineManager.Instance.voiceRecognitionEnabled = false;

        float timeElipsedRecording = Time.time - timeStartRecording;
        byte[] voiceRecordedBuffer;
        voiceRecordedBuffer = MMVVEngineManager.Instance.GetVoiceRecognitionBuffer();

        StartSendVoice(voiceRecordedBuffer, timeElipsedRecording);
    }
    //処理は録音時も音声認識時も共通にしている
    private void StartSendVoice(byte[] byteUserVoice, float timeElapsed)
    {
        // A null buffer skips speech-to-text but still enters Load. SendText then receives
        // ErrorSTT, so the panels show the recognition failure text.
        bool isEmptyUserVoice = (byteUserVoice == null);

        timeStartLoading = Time.time;

        if(!isEmptyUserVoice)
        {
            // The recognized text returns through QuestionByVoiceInput, which
            // ExternalSetupVoiceInput subscribes to SendText.
            voiceInput.RequestSpeechToText(byteUserVoice, timeElapsed, this);
        }
        stateChatbotNext = StateChatbot.Load;
        SetEnableButtonComponent(false);

        //フラグ系。VoiceInputボタンで直接チャットになった時は影響無し
        objButtonAcceptVoiceMessage.GetComponent<Animator>().SetTrigger("Out");
        animHUD.SetTrigger("LoadingQuestion_Text");
        animRing.SetTrigger("Loading");
        objChatbotGuidancePanel2.GetComponent<Animator>().SetTrigger("Out");

        if (isEmptyUserVoice)
        {
            SendText(voiceInput.ErrorSTT);
        }
    }





    private void SwitchMic(bool IsOff2On)
    {
        // GameObject.Find returns only active objects, so the switcher is clicked only while the
        // button for the requested direction is showing; otherwise the call does nothing.
        GameObject objRef = IsOff2On ? GameObject.Find("ButtonOff2On") : GameObject.Find("ButtonOn2Off");
        if (objRef != null)
        {
            GameObject.Find("VoiceChatSwitcherMic")
                .GetComponent<VoiceChatSwitcherMic>()
                .OnClickButton();
        }
    }
    #endregion
    #region  //ワールド移動時 or 開始時に発火

    void WorldLoadFinish(bool success)//ワールド移動時に発火。シーン読み込み完了確認
    {
        //チャットボットを生成した世界に移動した時
        if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ContainTag("Chatbot"))
        {
            ExternalSetupBaseVirtualHuman();
        }

        if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ContainTag("Tmp"))
        {
            Debug.Log("called tmp");
        }
        if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ContainTag("VoiceInput"))
        {
            ExternalSetupVoiceInput();
        }
        if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ContainTag("VirtualHumanDebug"))
        {
            ExternalSetupDebug();
        }
    }


    public void ExternalSetupBaseVirtualHuman()
    { 
        clientChat = GetComponent<VirtualHumanChatRequest>();
        clientVE = GetComponent<ClientVoiceEngineWebAPI>();
        // Copied before InitializeChatbot clears isFirstInitialize, so button listeners are added
        // only on the first world load. Label texts, flags and states are still reset on every
        // load.
        bool isFirstSetup = isFirstInitialize;

        //コンポーネント取得　重複回避用にセットされている時間変数初期化
        InitializeChatbot();
        clientChat.Initialize(listKeyCharacterPrompt);

        //ボタン
        if (isFirstSetup)
        {
            objButtonAcceptTextMessage.transform.Find("AnimRoot/Button").GetComponent<Button>().onClick.AddListener(PushButtonAcceptTextMessage);
            buttonSendMessage.onClick.AddListener(PushButtonSendMessage);
            buttonCloseChat.onClick.AddListener(PushButtonCloseChat);
        }

        //Addで買えてる場合は初期設定を仕込む
        JObject paramAudioOutput = JObject.Parse(textParamAudioOutput.text);
        JObject paramVoiceEngine = JObject.Parse(textParamVoiceEngine.text);
        clientVE.InitializeParamVoiceEngine(voiceEngine, paramVoiceEngine);

        //chat画像用列挙
        arrayObjWithAlphaVal = new GameObject[] { objInputPopup, objUserNormalPanel, objUserActivePanel, objChatbotNormalPanel, objChatbotActivePanel, objChatbotGuidancePanel2, objButtonAcceptTextMessage, objButtonAcceptVoiceMessage };

        //デフォ質問列挙
        arrayObjButtonDefQ = new GameObject[] { objButtonDefaultQuestion1, objButtonDefaultQuestion2, objButtonDefaultQuestion3, objButtonDefaultQuestion4, objButtonDefaultQuestion5, objButtonDefaultQuestion6, objButtonDefaultQuestion7, objButtonDefaultQuestion8 };
        for (int i = 0; i < arrayObjButtonDefQ.Length; i++)
        {
            // Copied because a C# for-loop variable is shared by all closures; capturing i
            // directly would give every listener the value 8 after the loop.
            int count = i;
            if (isFirstSetup)
            {
                arrayObjButtonDefQ[i].GetComponent<Button>().onClick.AddListener(() => PushButtonDefaultQuestion(count));
            }
            arrayStrButtonDef[i] = arrayObjButtonDefQ[i].transform.Find("Text").GetComponent<Text>().text;
        }

        //その他
        stateChatbotNow = stateChatbotNext = StateChatbot.Idle;
        modeInputMessage = ModeInputMessage.Text;
        objTextChatText.SetActive(false);

        //Idle待ち時間管理　初回のIdle中はガチャガチャしないのを前提にしている
        isInitialIdle = true;
        // With isInitialIdle true and the countdown at float.MaxValue, the chatbot stays quietly
        // idle until the Listen flag appears.
        timeElapseStart = float.MaxValue;

        //その他Update用管理
        isAudioPlay = false;
        isVoiceResponseOn = true;
        isGotResponse = false;

        //状態系
        stateChatbotNow = StateChatbot.Idle;
        stateChatbotNext = StateChatbot.Idle;

        isActiveChatLast = false;

        //GTのIdelTalk等でstaticメモリが溜まらないようにしてる！これは重要だと思い追記・直下2つ
        voicePlayer.clip = null;
        userMessage = "";
        textLoadingUserMessagePanel.text = "";
    }//ExternalSetupBaseVirtualHuman

    #region 音声入力用
    public void ExternalSetupVoiceInput()
    {
        // A new speech-to-text object is created on each voice setup and its results go to
        // SendText. Voice mode set below overrides the Text mode chosen by the base setup.
        voiceInput = new VirtualHumanSpeechToText();
        voiceInput.Initialize(voicePlayer);
        voiceInput.QuestionByVoiceInput += SendText;

        GameObject objInputVoiceButton = objButtonAcceptVoiceMessage.transform.Find("AnimRoot/Button").gameObject;
        if (isFirstSetupVoiceInput)
        {
            AddTriggerButtonUpDownVoiceInput(objInputVoiceButton);
            isFirstSetupVoiceInput = false;
        }

        modeInputMessage = ModeInputMessage.Voice;
    }

    private void AddTriggerButtonUpDownVoiceInput(GameObject button)
    {
        // Sets up press-and-hold: PointerDown starts recording, and PointerUp ends the recording
        // and sends it.
        button.AddComponent<EventTrigger>();
        EventTrigger trigger = button.GetComponent<EventTrigger>();
        EventTrigger.Entry entryPointerDown = new EventTrigger.Entry();
        entryPointerDown.eventID = EventTriggerType.PointerDown;
        entryPointerDown.callback.AddListener((eventData) => { ActionVoiceInputButtonDown(); });
        trigger.triggers.Add(entryPointerDown);

        EventTrigger.Entry entryPointerUp = new EventTrigger.Entry();
        entryPointerUp.eventID = EventTriggerType.PointerUp;
        entryPointerUp.callback.AddListener((eventData) => { ActionVoiceInputButtonUp(); });
        trigger.triggers.Add(entryPointerUp);
    }
    #endregion／音声入力用
    #region デバック　ベースにつけて動いてる
    private void ExternalSetupDebug()
    {
        // Hands the debug toggles to each client; the speech-to-text toggle is passed only when
        // the voice setup has run and set Voice mode.
        clientChat.SetToggleDebugMode = toggleDebugRespText;
        clientVE.SetToggleDebugMode = toggleDebugRespVoice;
        if (modeInputMessage == ModeInputMessage.Voice)
        {
            //STT初期化している場合のみ2回目
            voiceInput.SetToggleDebugMode = toggleDebugSTT;
        }
    }
    #endregion／デバック
    #endregion／ワールド移動時 or 開始時にアタッチ

    #region 音声入力を放した時・離した時に実行する事
    #region Update経由で
    private void ActionVoiceInputButtonDown()
    {
        Debug.Log("Pressed");
        // Presses count only in Listen; the movement key is held for as long as recording lasts.
        if (stateChatbotNow == StateChatbot.Listen)
        {
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(MoveControllerVoiceInput);
            StartVoiceInput();
        }
    }

    private void ActionVoiceInputButtonUp()
    {
        // A release in Listen disables the buttons and ends recording; the same path runs when the
        // recording time limit is reached.
        if (stateChatbotNow == StateChatbot.Listen)
        {
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(MoveControllerVoiceInput);
            SetEnableButtonComponent(false);
            EndVoiceInput();
        }
    }
    #endregion

    #endregion

    #region 画像表示などに必要なフラグ用 
    private void  CheckObjWithAlphaVal()
    {
        for (int i = 0; i < arrayObjWithAlphaVal.Length; i++)
        {
            GameObject  objWithAlphaVal = arrayObjWithAlphaVal[i];

            // Index 4 is objChatbotActivePanel. When it starts fading while visible,
            // objTriggerWait2Active is turned off; when it reaches zero, the chatbot is asked to
            // go to Wait and that trigger is turned back on.
            if(i==4&&isTriggerActive && objWithAlphaVal.activeSelf && objWithAlphaVal.GetComponent<CanvasGroup>().alpha < 1)
            {
                objTriggerWait2Active.SetActive(false);
            }

            if (objWithAlphaVal.activeSelf && objWithAlphaVal.GetComponent<CanvasGroup>().alpha == 0)
            {
                objWithAlphaVal.SetActive(false);
                // Resetting alpha to 1 after deactivation makes the object fully opaque the next
                // time it is activated; the following call re-enables the buttons tied to this
                // index.
                objWithAlphaVal.GetComponent<CanvasGroup>().alpha = 1;
                SetEnableButtonComponent(true, i);

                if(i == 4)
                {
                    //Wait状態になるまで進捗を待つ
                    stateChatbotNext = StateChatbot.Wait;
                    objTriggerWait2Active.SetActive(true);
                    isTriggerActive = true;
                }
            }
        }
    }
    #endregion
}
