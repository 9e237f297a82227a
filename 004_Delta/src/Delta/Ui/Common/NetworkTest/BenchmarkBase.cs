/*
 * Base MonoBehaviour for a network connection test screen: derived classes fetch a server list,
 * probe each server and report results, while this class builds the scrolling log UI, tracks
 * progress and sends the results. Initialize or ReCheckTest resets state through ClearInfo and
 * calls GetServerList; DownloadServerList parses the CSV into serverData_ and calls
 * SuccessGetServer or FailedGetServer; Update then calls ConnectServerTest every frame while
 * currentStep_ is SERVER_CHECK. Each log row made by CreateText becomes a child of contentObj_
 * and, in most cases, an entry in textDataList, and ConnectTest writes results back by child
 * index, so the two must stay in step. ResultContentView ends a run: it adds the closing text and
 * buttons, copies uncoloured lines into inquiryTextList_ for the inquiry mail popup, and posts
 * sendResult as JSON.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using UniRx;
using UniRx.Async;
using System;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using UnityEngine.Networking;
using Delta.Core.Model;
using Delta.Network.WebRequest;
using Delta.Devise;
using Valve.Newtonsoft.Json;
using static Mrs3;
using Delta.Network.Const;
using Delta.Ui.Title;
using Delta.Network.Container;
using Debug = UnityEngine.Debug;

namespace Delta.Ui.Common.NetworkTest
{
    public abstract class BenchmarkBase : MonoBehaviour
    {
        public const string NetworkErrorPDF = "https://content.example/support/network/network.pdf";
        public const string NetworkErrorFAQ = "https://support.example/#faq";
        protected const string GetServerUrl = "https://content.example/NetworkTest/serverData_";
        protected const int ConnectTimeOut = 10000;
        protected const int ServerTimeOut = 5000;
        protected const string InquiryMailAddress = "support@support.example";
        protected const string Mbps = "Mbps";

        /// <summary>
        /// Count of speed samples; not read in the code shown here.
        /// </summary>
        protected const int SpeedTestValueCount = 10;
        /// <summary>
        /// 回線速度のチェック
        /// DL回線(10Mbps),UL回線(30Mbps)
        /// </summary>
        protected static readonly int[] NetworkSpeedCheck = new int[] { 10, 30 };

        /// <summary>
        /// 接続チェックで表示されたテキストの横幅の余白値
        /// </summary>
        public static readonly int[] StartDialogValue = new int[] { 40, 15 };

        /// <summary>
        /// Parent of every log row, text and button this class instantiates; set by the
        /// four-argument Initialize, and its child order matches textDataList.
        /// </summary>
        protected GameObject contentObj_ = null;
        protected Scrollbar scrollbar_ = null;
        protected bool serverNonConnectFlag_ = true;
        /// <summary>
        /// Set to true by both ConnectTest overloads after the last row's text has been recorded in
        /// textDataList.
        /// </summary>
        protected bool testLogDotKeepFlag_ = false;
        protected float resultContentHeight_;
        protected float networkSpeed_;


        /// <summary>
        /// Not started or read in the code shown here.
        /// </summary>
        protected Stopwatch stopwatch = new Stopwatch();

        protected TestType currentTestType_ = TestType.SIMPLE;

        /// <summary>
        /// UpdateProggressFlag stops progress once this becomes FAILED.
        /// </summary>
        protected TestState serverTestState_ = TestState.PLAY;
        protected TestState resultTestState_ = TestState.PLAY;


        /// <summary>
        /// Alpha 128 of 255 makes these colours about half transparent.
        /// </summary>
        protected Color halfClearBlue_ = new Color32(0, 0, 255, 128);
        protected Color halfClearBlack_ = new Color32(0, 0, 0, 128);

        protected Text progressText_;

        /// <summary>
        /// Step part of the progress percentage; UpdateProggressText refreshes it only while
        /// currentStep_ is below TEST_RESULT, so at TEST_RESULT it keeps the last step's value.
        /// </summary>
        protected int progressBaseCount_;

        /// <summary>
        /// Added to progressBaseCount_ to give the numerator of the progress percentage.
        /// </summary>
        protected int currentServerNo_ = 0;
        protected int currentPortNo_ = 0;
        /// <summary>
        /// Toggle number of the toggle most recently turned on; SetToggleNum writes it only on
        /// switch-on, so turning a toggle off keeps the old number.
        /// </summary>
        protected int pushToggleNo_ = 0;
        protected bool completedTestFlag_ = false;
        protected bool appRTConnectFlag_ = false;
        protected bool vcRTConnectFlag_ = false;

        protected TestStep currentStep_ = TestStep.NONE;
        protected int typeCount_ = 0;
        protected int typeMaxCount_ = 0;

        /// <summary>
        /// Error lines shown after the log in ResultContentView; their colour tags are removed in
        /// place once displayed.
        /// </summary>
        protected List<ErrorData> errorCodeList = new List<ErrorData>();

        /// <summary>
        /// Serialized field by field with JsonConvert in SaveTestData, so its field names become
        /// the JSON keys.
        /// </summary>
        protected JsonSendResult sendResult = new JsonSendResult();
        /// <summary>
        /// Uncoloured log and error lines gathered by ResultContentView; the inquiry popup body and
        /// the inquiry JSON are both built from it.
        /// </summary>
        protected List<string> inquiryTextList_ = new List<string>();
        /// <summary>
        /// Stays null until the inquiry popup is opened; Update reads it only when it is set.
        /// </summary>
        protected Button inquiryButton_;
        protected InquiryTestPopup inquiryTest_ = new InquiryTestPopup();

        protected int speedTestValue;
        protected bool scrollFlag_;
        protected float elapsedTime;
        protected bool isFinished_;

        /// <summary>
        /// References to the rows CreateText makes with a WS or MRU connection type, so derived
        /// classes can update those rows later.
        /// </summary>
        protected Text VoiceChatRTServerText;
        protected Text VoiceChatRTProxyServerTextText;
        protected string VoiceChatRTServerLabel;
        protected string VoiceChatRTProxyServerLabel;
        protected Text VoiceChatRTServerResultText;
        protected Text VoiceChatRTProxyServerResultText;
        protected Text VoiceChatRTServerDotText;
        protected Text VoiceChatRTProxyServerDotText;

        /// <summary>
        /// Dot animation target in AUTO mode; set only by the one-argument Initialize when it gets
        /// a non-null object.
        /// </summary>
        private Text TextInfo;

        /// <summary>
        /// Raw CSV rows from DownloadServerList, each split on commas; row 0 is skipped as a
        /// header.
        /// </summary>
        protected List<string[]> csvDatas = new List<string[]>();
        public List<ServerData> serverData_ = new List<ServerData>();
        /// <summary>
        /// Plain text of each log row, kept in the order of contentObj_'s children so ConnectTest
        /// can overwrite an entry by child index.
        /// </summary>
        protected List<string> textDataList = new List<string>();

        public int currentServerNo => currentServerNo_;

        /// <summary>
        /// テスト完了フラグ
        /// </summary>
        public bool completedTestFlag => completedTestFlag_;

        /// <summary>
        /// スクロール操作を行うかどうかのフラグ(true：スクロールを行う false：行わない）
        /// </summary>
        public bool scrollFlag
        {
            set
            {
                scrollFlag_ = value;
            }
            get
            {
                return scrollFlag_;
            }
        }

        public GameObject contentObj { get { return contentObj_; } }

        public float resultContentHeight { get { return resultContentHeight_; } }

        public TestType currentTestType { get { return currentTestType_; } }

        public TestStep currentStep { get { return currentStep_; } }

        public TestState resultTestState { get { return resultTestState_; } }

        /// <summary>
        /// Dots currently appended by DotLeder; ConnectTest also sets it to "..." while recording a
        /// result and then clears it.
        /// </summary>
        protected string dotLeader = "";
        /// <summary>
        /// Seconds between dot animation steps, matched against the sum of Time.deltaTime.
        /// </summary>
        protected float timeOut = 0.5f;

        /// <summary>
        /// テスト完了フラグ
        /// trueの場合、完了
        /// </summary>
        public bool isFinished
        {
            set { isFinished_ = value; }
            get { return isFinished_; }
        }

        /// <summary>
        /// Called before every GetServerList call in this class, so a derived class can reset its
        /// per-run state there.
        /// </summary>
        public abstract void ClearInfo();

        public abstract void GetServerList();

        /// <summary>
        /// Called every frame from Update while currentStep_ is SERVER_CHECK, so each call should
        /// do only a slice of the work or check progress.
        /// </summary>
        public abstract void ConnectServerTest();

        /// <summary>
        /// Called by DownloadServerList when the request fails or a CSV row cannot be parsed.
        /// </summary>
        public abstract void FailedGetServer();

        /// <summary>
        /// Called by DownloadServerList once every data row has been parsed into serverData_.
        /// </summary>
        public abstract void SuccessGetServer();

        /// <summary>
        /// 接続テスト情報の初期化処理
        /// </summary>
        /// <param name="progressObj">進捗状況のテキスト</param>
        /// <param name="scrollViewObj">接続テスト情報のオブジェクト</param>
        public void Initialize(GameObject progressObj, GameObject scrollViewObj, GameObject contenObj, TestType type)
        {
            // The progress label is child 0 of progressObj; it is enabled here because
            // UpdateProggressText writes to it.
            GameObject progressObject = progressObj.transform.GetChild(0).gameObject;
            progressObject.SetActive(true);
            progressText_ = progressObject.GetComponent<Text>();
            // 初期化
            scrollViewObj.SetActive(true);
            contentObj_ = contenObj;
            // The scroll view is expected to have its Scrollbar at child index 1.
            scrollbar_ = scrollViewObj.transform.GetChild(1).GetComponent<Scrollbar>();
            currentTestType_ = type;
            // ClearInfo runs after the type is stored, so a derived reset can depend on
            // currentTestType_.
            ClearInfo();
            // 親オブジェクトの変更
            contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0, 1);

            // Set before GetServerList so the list fetch starts in the GET_SERVER step.
            currentStep_ = TestStep.GET_SERVER;

            GetServerList();

            sendResult.deviceData = SystemInfo.deviceModel;
        }

        /// <summary>
        /// オートモード接続テスト情報の初期化処理
        /// </summary>
        public void Initialize(GameObject obj)
        {
            if (obj != null)
            {
                // The text that gets the dots is child 0 of obj's child 1, as GetDotText finds it.
                var txt = GetDotText(obj.transform);
                TextInfo = txt;
                txt.text = "";
            }

            ClearInfo();
            GetServerList();
            sendResult.deviceData = SystemInfo.deviceModel;
        }

        /// <summary>
        /// Each branch calls ConnectServerTest only while the step is SERVER_CHECK; AUTO mode also
        /// animates the dots on TextInfo until the result step, while the other modes enable the
        /// inquiry send button only for a valid mail address.
        /// </summary>
        private void Update()
        {
            // オートモード
            if (currentTestType_ == TestType.AUTO)
            {
                // ステップが接続テストの時
                if (currentStep_ == TestStep.SERVER_CHECK)
                {
                    ConnectServerTest();
                }

                // ステップがテスト結果じゃない
                if (currentStep_ != TestStep.TEST_RESULT)
                {
                    if (TextInfo != null)
                    {
                        DotLeder(TextInfo);
                    }
                }
            }
            else
            {
                // ステップが接続テストの時
                if (currentStep_ == TestStep.SERVER_CHECK)
                {
                    ConnectServerTest();
                }

                if (inquiryButton_ != null)
                {
                    // Runs every frame outside AUTO mode once the inquiry popup has opened (inquiryButton_
                    // is null until then).
                    inquiryButton_.interactable = PushInquiry(inquiryTest_.mailAddress.text);
                }
            }
        }

        /// <summary>
        /// Wraps msg in a rich-text colour tag; for example ("NG", "ff0000") gives
        /// "&lt;color=#ff0000&gt;NG&lt;/color&gt;".
        /// </summary>
        protected string AddColorText(string msg = "", string colorCode = "")
        {
            return "<color=#" + colorCode + ">" + msg + "</color>";
        }

        /// <summary>
        /// Removes the opening tag for this one colour and every "&lt;/color&gt;" tag; for example
        /// ("&lt;color=#ff0000&gt;NG&lt;/color&gt;", "ff0000") gives "NG".
        /// </summary>
        protected string RemoveColorText(string msg = "", string colorCode = "")
        {
            string[] removeList = { "<color=#" + colorCode + ">", "</color>" };

            for (int i = 0; i < removeList.Length; i++)
            {
                msg = msg.Replace(removeList[i], "");
            }

            return msg;
        }

        /// <summary>
        /// 親オブジェクトに貼付けた子オブジェクトの削除
        /// </summary>
        /// <param name="parent_trans">親オブジェクトのtransform</param>
        public static void DestroyImmediateChildObject(Transform parent_trans)
        {
            // Walks from the last child down because DestroyImmediate removes a child at once and
            // moves the later indices down; a forward loop would skip children.
            for (int i = parent_trans.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(parent_trans.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// 接続チェック中に点滅する表示
        /// </summary>
        /// <param name="text">点滅するテキスト</param>
        public void DotLeder(Text text)
        {

            // Builds up frame time so the dots change once every timeOut seconds, not once per
            // frame.
            elapsedTime += Time.deltaTime;

            if (elapsedTime >= timeOut)
            {
                Text dot = text;

                // Once the text shows a speed result in Mbps the animation stops, and neither the
                // text nor elapsedTime is changed.
                if (dot.text.Contains(Mbps))
                {
                    return;
                }

                // Removes every '.' in the text, not only the trailing dots, before the new dot
                // string is appended.
                dot.text = dot.text.Replace(".", "");
                elapsedTime = 0;

                // Cycles the dots "", ".", "..", "...", then "" again, one step every 0.5 seconds.
                if (dotLeader.Length < 3)
                {
                    dotLeader += ".";
                }
                else
                {
                    dotLeader = "";
                }
                dot.text += dotLeader;
            }
        }

        /// <summary>
        /// 進捗フラグの更新
        /// </summary>
        /// <returns>通信の進捗状況を進める場合はtrue</returns>
        public bool UpdateProggressFlag()
        {
            // True while the server test has not failed and the result step has not been reached.
            if (serverTestState_ != TestState.FAILED && currentStep_ != TestStep.TEST_RESULT)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 進捗状況の%表記の部分を更新する
        /// </summary>
        public void UpdateProggressText()
        {
            // TestStep values double as step counts, so GET_SERVER gives 0 and SERVER_CHECK gives
            // 1; from TEST_RESULT on the earlier value is kept.
            if (currentStep_ < TestStep.TEST_RESULT)
            {
                progressBaseCount_ = (int)currentStep_;
            }

            float percent = 0;

            if (currentStep_ != TestStep.NONE)
            {
                // With 4 servers, at SERVER_CHECK (base 1) with currentServerNo_ 2: (2 + 1) / (4 +
                // 2 - 1) = 3 / 5, shown as 60%. With no servers the divisor is 1, so there is no
                // division by zero.
                percent = (currentServerNo_ + progressBaseCount_) / (float)((serverData_.Count + 2) - 1);
            }

            progressText_.text = string.Format("接続テストを実行中です。     {0}%", Mathf.Round(percent * 100));
        }

        /// <summary>
        /// テストログ用の子オブジェクトの表示切替用テキストの取得
        /// </summary>
        /// <param name="trans">親のオブジェクトのtransform</param>
        /// <returns>テストログ用の子オブジェクトの表示切替用テキストのコンポーネント</returns>
        protected Text GetDotText(Transform trans)
        {
            // The dot text sits at child(1).child(0) of a log row.
            return trans.GetChild(1).GetChild(0).GetComponent<Text>();
        }

        /// <summary>
        /// サーバー比較結果用のコンポーネントを取得する
        /// </summary>
        /// <param name="contentNo">比較するログオブジェクトの場所</param>
        /// <returns>比較結果のオブジェクト</returns>
        protected Text GetServerResultText(int contentNo)
        {
            // Result text of the row at index contentNo, at child(2).child(0) of that row.
            return contentObj_.transform.GetChild(contentNo).transform.GetChild(2).GetChild(0).GetComponent<Text>();
        }

        /// <summary>
        /// OK/NG の文字を着色する
        /// </summary>
        /// <param name="result">接続成功ならtrue</param>
        protected string ConnectTest(bool result)
        {
            // Updates the newest log row and returns the coloured OK/NG string for the caller to
            // display.
            string msg = "";

            dotLeader = "...";
            // The newest row is the last child of contentObj_, so this always marks the row added
            // most recently.
            GetDotText(contentObj_.transform.GetChild(contentObj_.transform.childCount - 1)).text = dotLeader;

            if (result)
            {
                msg += AddColorText("OK", "0000ff");
            }
            else
            {
                msg += AddColorText("NG", "ff0000");
            }

            // 履歴を残す
            Text logText = contentObj_.transform.GetChild(contentObj_.transform.childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>();
            // Writes to the textDataList entry at the newest child's index, which expects one list
            // entry for each content child up to that row; the stored line is label, "..." and the
            // coloured result.
            textDataList[contentObj_.transform.childCount - 1] = logText.text + dotLeader + msg;
            dotLeader = "";
            testLogDotKeepFlag_ = true;

            return msg;
        }

        /// <summary>
        /// テストログ情報を更新
        /// </summary>
        protected void ConnectTest(Mrs3.MrsConnectionType _type)
        {
            // 履歴を残す
            Text logText = contentObj_.transform.GetChild(contentObj_.transform.childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>();
            // Records the newest row's label with whatever dots dotLeader holds now; unlike the
            // bool overload, dotLeader is not reset.
            textDataList[contentObj_.transform.childCount - 1] = logText.text + dotLeader;
            testLogDotKeepFlag_ = true;
        }

        /// <summary>
        /// コンテンツの表示を追加する
        /// </summary>
        /// <param name="msg">エラー情報</param>
        /// <param name="errorBtn">ボタンパラメータ</param>
        protected void ResultContentView(string msg, LogButtonParam errorBtn)
        {
            // 履歴を残す
            inquiryTextList_.Clear();
            // Strips the three colour tags this class uses (red, blue, green) so the inquiry text
            // is plain.
            for (int i = 0; i < textDataList.Count; i++)
            {
                textDataList[i] = RemoveColorText(textDataList[i], "ff0000");
                textDataList[i] = RemoveColorText(textDataList[i], "0000ff");
                textDataList[i] = RemoveColorText(textDataList[i], "00ff00");

                inquiryTextList_.Add(textDataList[i]);
            }

            for (int i = 0; i < errorCodeList.Count; i++)
            {
                // Each error is shown coloured first and then stored uncoloured, so the order of
                // these two lines matters.
                CreateText(errorCodeList[i].message);
                errorCodeList[i].message = RemoveColorText(errorCodeList[i].message, "ff0000");
                inquiryTextList_.Add(errorCodeList[i].message);
            }

            progressText_.text = string.Format("接続テストを完了しました。");
            progressText_.fontStyle = FontStyle.Bold;
            // An empty SINGLE row spaces out the display and adds nothing to textDataList.
            CreateText();
            CreateText(string.Format(msg));

            CreateButton(errorBtn);

            CreateText("ネットワーク設定を見直した後、問題が解決されない場合は、お問い合わせにて問題の詳細をお知らせください。\n問題の根本原因を特定するのに役立ちます。");
            // The popup is opened only on click, and the inquiry text is read from
            // inquiryTextList_ at that moment, one line per entry.
            LogButtonParam contactButton = new LogButtonParam("メールでのお問い合わせ", () =>
            {
                InquiryTestPopup popupLoading = (InquiryTestPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Inquiry_Test", true, false);
                inquiryTest_ = popupLoading;
                // Once set, Update turns this button on only while PushInquiry accepts the typed
                // address.
                inquiryButton_ = popupLoading.eventbtn.gameObject.GetComponent<Button>();

                var parm = new InquiryTestPopup.Param("送信", () =>
                {
                    InquirySend(popupLoading.mailAddress.text, popupLoading);
                });
                string sendMsg = "";
                for (int i = 0; i < inquiryTextList_.Count; i++)
                {
                    sendMsg += inquiryTextList_[i] + "\n";
                }
                popupLoading?.Initialize("", sendMsg, parm);
            });

            CreateButton(contactButton);

            LogButtonParam reCheckButton = new LogButtonParam("テストの再試行", () =>
            {
                ReCheckTest();
            });
            CreateButton(reCheckButton);
            // Marks the run complete and then posts the collected results; isFinished_ is set
            // after the request has been started.
            completedTestFlag_ = true;
            SaveTestData();
            isFinished_ = true;
        }

        /// <summary>
        /// パラメータに応じて、ログ表示用テキストを生成
        /// </summary>
        /// <param name="logText">左側のテキスト</param>
        /// <param name="logText2">右側のテキスト</param>
        /// <param name="type">テキストの数</param>
        /// <param name="fontSize">フォントサイズ</param>
        /// <param name="anchor">テキストの配置</param>
        /// <param name="width">orgSize横幅</param>
        protected void CreateText(string logText = "", string logText2 = "", string logText3 = "", TextType type = TextType.SINGLE, int fontSize = 40, TextAnchor anchor = TextAnchor.UpperLeft, float width = 1350f, MrsConnectionType _MrsConnectionType = MrsConnectionType.None)
        {
            // SINGLE rows use one text prefab, DOUBLE rows a label plus result prefab, and TRIPLE
            // rows three texts side by side; each row is parented to contentObj_ as its new last
            // child.
            GameObject obj = null;

            switch (type)
            {
                // 一つのテキストを生成
                case TextType.SINGLE:
                    // Spaces become non-breaking spaces so Unity's Text does not wrap the line at
                    // them.
                    logText = logText.Replace(" ", "\u00A0");

                    // Empty SINGLE rows add a content child but no textDataList entry.
                    if (!string.IsNullOrEmpty(logText))
                    {
                        textDataList.Add(logText);
                    }
                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/ContentLogText"));
                    obj.transform.SetParent(contentObj_.transform);
                    obj.transform.localScale = Vector3.one;
                    var text = obj.GetComponent<Text>();
                    // Only the width comes from the argument; the prefab's height is kept.
                    text.rectTransform.sizeDelta = new Vector2(width, text.rectTransform.sizeDelta.y);
                    text.text = logText;
                    text.fontSize = fontSize;
                    text.alignment = anchor;

                    break;

                // 二つのテキスト生成
                case TextType.DOUBLE:
                    logText = logText.Replace(" ", "\u00A0");
                    // DOUBLE rows always add an entry, even when logText is empty.
                    textDataList.Add(logText);
                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/TestLogText"));
                    obj.transform.SetParent(contentObj_.transform);
                    obj.transform.localScale = Vector3.one;
                    Text logTxt = obj.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>();

                    // WS and MRU rows keep references to their label, result and dot texts for
                    // later updates; the dot text starts hidden. childCount - 1 is this new row,
                    // since SetParent has just made it the last child.
                    switch (_MrsConnectionType)
                    {
                        case MrsConnectionType.WS:
                            VoiceChatRTProxyServerTextText = logTxt;
                            VoiceChatRTProxyServerResultText = GetServerResultText(contentObj_.transform.childCount - 1);
                            VoiceChatRTProxyServerDotText = GetDotText(contentObj_.transform.GetChild(contentObj_.transform.childCount - 1));
                            VoiceChatRTProxyServerDotText.gameObject.SetActive(false);
                            break;
                        case MrsConnectionType.MRU:
                            VoiceChatRTServerText = logTxt;
                            VoiceChatRTServerResultText = GetServerResultText(contentObj_.transform.childCount - 1);
                            VoiceChatRTServerDotText = GetDotText(contentObj_.transform.GetChild(contentObj_.transform.childCount - 1));
                            VoiceChatRTServerDotText.gameObject.SetActive(false);
                            break;
                        default:
                            break;
                    }
                    logTxt.text = logText;
                    logTxt.fontSize = fontSize;

                    Text logTxt2 = obj.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>();
                    logTxt2.text = logText2;
                    logTxt2.fontSize = fontSize;

                    break;

                // 三つのテキスト生成
                case TextType.TRIPLE:
                    // TRIPLE rows store the three parts joined with no separator and keep their
                    // spaces as they are.
                    textDataList.Add(logText + logText2 + logText3);
                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/SpeedTestLogText"));
                    obj.transform.SetParent(contentObj_.transform);
                    obj.transform.localScale = Vector3.one;
                    Text speedTxt = obj.transform.GetChild(0).gameObject.GetComponent<Text>();
                    speedTxt.text = logText;
                    speedTxt.fontSize = fontSize;

                    Text speedTxt2 = obj.transform.GetChild(1).gameObject.GetComponent<Text>();
                    // Only the first and third texts get the font size; the middle one keeps the
                    // prefab's size.
                    speedTxt2.text = logText2;

                    Text speedTxt3 = obj.transform.GetChild(2).gameObject.GetComponent<Text>();
                    speedTxt3.text = logText3;
                    speedTxt3.fontSize = fontSize;

                    break;
            }
        }

        protected void SetSeverTypeText(string logText = "", Text _sreverTextComponent = null)
        {
            // Same non-breaking-space swap as CreateText, applied to an existing Text component.
            logText = logText.Replace(" ", "\u00A0");
            _sreverTextComponent.text = logText;
        }
        /// <summary>
        /// パラメータに応じて、ボタン生成
        /// </summary>
        /// <param name="param">ボタンパラメータ</param>
        protected void CreateButton(LogButtonParam param)
        {
            GameObject obj = null;

            switch (param.type)
            {
                case ButtonType.SINGLE:
                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/SingleLogButton"));
                    obj.transform.SetParent(contentObj_.transform);
                    obj.transform.localScale = Vector3.one;
                    Button sbtn = obj.transform.GetChild(0).gameObject.GetComponent<Button>();
                    sbtn.onClick.AddListener(param.action1);
                    sbtn.GetComponentInChildren<Text>().text = param.buttonName1;

                    // ボタンの横幅を表示文字の横幅によって変更する
                    var trans = sbtn.gameObject.GetComponent<RectTransform>();
                    // Labels wider than 400 widen the prefab's button by half their width; for
                    // example 600 adds 300. Narrower labels get a fixed width of 500.
                    if (sbtn.GetComponentInChildren<Text>().preferredWidth > 400)
                    {
                        trans.sizeDelta = new Vector2(trans.sizeDelta.x + sbtn.GetComponentInChildren<Text>().preferredWidth / 2, trans.sizeDelta.y);
                    }
                    else
                    {
                        trans.sizeDelta = new Vector2(500, trans.sizeDelta.y);
                    }

                    break;

                case ButtonType.DOUBLE:
                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/DoubleLogButton"));
                    obj.transform.SetParent(contentObj_.transform);
                    obj.transform.localScale = Vector3.one;
                    Button dbtn1 = obj.transform.GetChild(0).gameObject.GetComponent<Button>();
                    dbtn1.onClick.AddListener(param.action1);
                    dbtn1.GetComponentInChildren<Text>().text = param.buttonName1;

                    Button dbtn2 = obj.transform.GetChild(1).gameObject.GetComponent<Button>();
                    dbtn2.onClick.AddListener(param.action2);
                    dbtn2.GetComponentInChildren<Text>().text = param.buttonName2;

                    break;

                case ButtonType.SIDE_TEXT:

                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/ButtonSideTextLog"));
                    obj.transform.SetParent(contentObj_.transform);
                    obj.transform.localScale = Vector3.one;
                    Button stbtn = obj.transform.GetChild(0).gameObject.GetComponent<Button>();
                    stbtn.onClick.AddListener(param.action1);
                    stbtn.GetComponentInChildren<Text>().text = param.buttonName1;
                    Text bStbtn = obj.transform.GetChild(1).gameObject.GetComponent<Text>();
                    bStbtn.text = param.sideText;

                    // ボタンの横幅を表示文字の横幅によって変更する
                    var rectTrans = stbtn.gameObject.GetComponent<RectTransform>();
                    // SIDE_TEXT buttons always grow by half the label's preferred width, whatever
                    // its size.
                    rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x + stbtn.GetComponentInChildren<Text>().preferredWidth / 2, rectTrans.sizeDelta.y);

                    break;

                case ButtonType.TOGGLE:

                    // 名前でToggleGroupを取得する
                    GameObject setTrans = contentObj_?.transform?.Find("ToggleGroup")?.gameObject ?? null;
                    GameObject toggleGroupObj = setTrans;

                    if (toggleGroupObj == null)
                    {
                        toggleGroupObj = new GameObject("ToggleGroup");
                        toggleGroupObj.AddComponent<ToggleGroup>();
                        // The group sizes itself to its stacked toggles, and the layout leaves
                        // each toggle's own size as it is.
                        toggleGroupObj.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                        VerticalLayoutGroup vLayout = toggleGroupObj.AddComponent<VerticalLayoutGroup>();
                        vLayout.childControlWidth = vLayout.childControlHeight = false;

                        toggleGroupObj.transform.SetParent(contentObj_.transform);
                        var groupTrans = toggleGroupObj.GetComponent<RectTransform>();
                        // Top-left pivot, like the content object, so the group extends downward.
                        groupTrans.pivot = new Vector2(0, 1);
                        groupTrans.transform.position = Vector3.zero;
                        groupTrans.transform.localScale = Vector3.one;
                    }

                    obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/_Main/TestLogToggle"));
                    obj.transform.SetParent(toggleGroupObj.transform);
                    obj.transform.localScale = Vector3.one;
                    Text btTbtn = obj.transform.GetChild(1).gameObject.GetComponent<Text>();
                    btTbtn.text = param.sideText;
                    var tgBtn = obj.GetComponent<Toggle>();
                    // Toggles start off, and the listener records param.toggleNo only when this
                    // toggle is turned on.
                    tgBtn.isOn = false;
                    tgBtn.group = toggleGroupObj.GetComponent<ToggleGroup>();
                    tgBtn.onValueChanged.AddListener(a => SetToggleNum(param.toggleNo, tgBtn.isOn));

                    break;

                default:
                    Debug.LogError("ボタンの生成失敗");
                    break;
            }
        }
        private void SetToggleNum(int num, bool isOn)
        {
            if (isOn)
            {
                pushToggleNo_ = num;
            }
        }
        /// <summary>
        /// テストを初めから再試行するかの確認ポップアップを表示する
        /// </summary>
        protected void ReCheckTest()
        {
            // The OK action runs the same reset as Initialize: step back to GET_SERVER, ClearInfo,
            // GetServerList, then the device model again.
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
            var comPopup = popup.GetComponentInChildren<Common2ButtonPopup>();
            comPopup.Initialize("確認", "接続テストを初めから再試行しますか？", new Common2ButtonPopup.Param("OK", () =>
            {
                currentStep_ = TestStep.GET_SERVER;
                ClearInfo();
                GetServerList();
                sendResult.deviceData = SystemInfo.deviceModel;
            }), new Common2ButtonPopup.Param("キャンセル"), 1000);
        }

        /// <summary>
        /// 指定文字のコピー
        /// </summary>
        /// <param name="msg"></param>
        protected void CopyStringData(string copyText, string msg)
        {
            // GUIUtility.systemCopyBuffer writes to the system clipboard; the popup then confirms
            // what was copied.
            GUIUtility.systemCopyBuffer = copyText;    // クリップボードにコピー
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
            var comPopup = popup.GetComponentInChildren<PopupCommonOk>();
            comPopup.Initialize("確認", msg + "をクリップボードにコピーしました。");
        }


        /// <summary>
        /// エラーコードの生成
        /// </summary>
        /// <param name="code">エラーコード</param>
        /// <param name="localiz">エラー内容のローカライズ</param>
        /// <returns>エラーコード:エラー内容(Error01:誰も招待されていません)</returns>
        protected string GetErrorCode(Error_Code code, string localiz)
        {
            // For example Error01 with a localization key gives "<color=#ff0000>Error01</color>:"
            // followed by the localized text.
            return AddColorText(code.ToString(), "ff0000") + ":" + ApplicationLanguage.Instance.Localiz.GetSystemText(localiz);
        }

        /// <summary>
        /// Uses the domain when present and falls back to the IP when the domain is null or empty.
        /// </summary>
        private string AddressCheck(string domain, string ip)
        {
            string msg = domain;

            if (string.IsNullOrEmpty(domain))
            {
                msg = ip;
            }

            return msg;
        }

        protected bool PushInquiry(string mailAddress)
        {
            if (string.IsNullOrEmpty(mailAddress))
            {
                return false;
            }

            // MailAddress throws on a malformed string, which counts as invalid; comparing Address
            // with the input also rejects forms such as a display name with the address in angle
            // brackets, where Address differs from the input.
            try
            {
                // メールアドレスの正当性を確認
                var addr = new System.Net.Mail.MailAddress(mailAddress);
                return addr.Address == mailAddress;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// レポートをサーバへ送る
        /// </summary>
        public void SaveTestData()
        {
            // Serializes the whole sendResult, including the per-server results a derived class
            // has added.
            string data = JsonConvert.SerializeObject(sendResult, Formatting.Indented);

            BaseRequestData send = BenchmarkSendResultContainer.GetRequestData(data);
            // The callback only logs whether the response result is "OK"; no retry is made here.
            WebRequestManager.Instance.StartRequest("/benchmark/send/result", WebRequestManager.ReceiveType.Json, send, () =>
            {
                // 成功
                if (BenchmarkSendResultContainer.GetResponse(WebRequestManager.Instance.JsonText).__bas.result == "OK")
                {
                    Debug.Log("テスト内容をサーバーへ保存しました。");
                    return;
                }

                // 失敗
                Debug.Log("テスト内容の保存に失敗しました。");
            }, null);
        }

        /// <summary>
        /// ポートヒットチェック用のサーバー情報の取得
        /// </summary>
        /// <param name="url">取得するサーバー情報</param>
        protected IEnumerator DownloadServerList(string url)
        {
            // Run as a coroutine; the using block disposes the request on every exit, including
            // the yield break paths.
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.isNetworkError || request.isHttpError)
                {
                    FailedGetServer();
                    yield break;
                }

                StringReader reader = new StringReader(request.downloadHandler.text);
                // Peek returns -1 at the end of the text, so every line, including the first, is
                // split on commas into csvDatas.
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    csvDatas.Add(line.Split(','));
                }

                serverData_.Clear();

                // Starts at row 1 to skip the header. Columns are id, name, domain, IP, ports
                // joined by '/', protocols and type; for example "80/443" gives two ports.
                for (int i = 0; i < csvDatas.Count - 1; i++)
                {
                    try
                    {
                        ServerData addData = new ServerData();
                        addData.id = csvDatas[i + 1][0];
                        addData.name = csvDatas[i + 1][1];
                        addData.address = AddressCheck(csvDatas[i + 1][2], csvDatas[i + 1][3]);
                        addData.ports = csvDatas[i + 1][4].Split('/');
                        addData.protocols = csvDatas[i + 1][5];
                        addData.type = csvDatas[i + 1][6];
                        serverData_.Add(addData);
                    }
                    catch
                    {
                        FailedGetServer();
                        yield break;
                    }
                }

                SuccessGetServer();
            }
        }
        /// <summary>
        /// お問い合わせメール送信
        /// </summary>
        /// <param name="mailAddress">返信先のメールアドレス</param>
        /// <param name="popup">お問い合わせポップアップ</param>
        private void InquirySend(string mailAddress, InquiryTestPopup popup)
        {
            // The inquiry body is the uncoloured log lines as an indented JSON string array.
            string sendData = JsonConvert.SerializeObject(inquiryTextList_, Formatting.Indented);
            BaseRequestData send = BenchmarkSendInquiryContainer.GetRequestData(mailAddress, sendData);

            WebRequestManager.Instance.StartRequest("/benchmark/send/inquiry", WebRequestManager.ReceiveType.Json, send, () =>
            {
                // 送信成功
                if (BenchmarkSendInquiryContainer.GetResponse(WebRequestManager.Instance.JsonText).__bas.result == "OK" && TitleUi.debugFlag[9])
                {
                    var okPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    var okComPopup = okPopup.GetComponentInChildren<PopupCommonOk>();
                    okComPopup.Initialize("確認", "お問い合わせを送信しました。", null, () =>
                    {
                        popup.Close();
                    });
                    return;
                }
                // 送信失敗
                InquiryFailedPopup.Param doneParam = new InquiryFailedPopup.Param("テスト結果をコピー", () =>
                {
                    CopyStringData(sendData, "テスト結果");
                },
                false);

                var failedPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/InquiryFailedPopup");
                var failedComPopup = failedPopup.GetComponentInChildren<InquiryFailedPopup>();
                failedComPopup.Initialize("確認", "お問い合わせの送信に失敗しました。\nお手数ですが、お問い合わせを希望される場合は以下のメールアドレスにテスト結果を送信してください。", InquiryMailAddress, doneParam, new InquiryFailedPopup.Param("閉じる"));
            }, null);
        }

        /// <summary>
        /// ログ表示用ボタンのパラメータ
        /// </summary>
        public class LogButtonParam
        {
            public ButtonType type;
            public UnityEngine.Events.UnityAction action1;
            public UnityEngine.Events.UnityAction action2;
            public int toggleNo;
            public string buttonName1 = "";
            public string buttonName2 = "";
            public string sideText = "";

            /// <summary>
            /// A call with a name and one action, such as ("Retry", () =&gt; ...), binds here,
            /// because C# prefers the overload that needs no default arguments over the SIDE_TEXT
            /// one.
            /// </summary>
            public LogButtonParam(string name = "", UnityEngine.Events.UnityAction act = null)
            {
                buttonName1 = name;
                action1 = act;
                type = ButtonType.SINGLE;
            }

            /// <summary>
            /// Two strings bind here; the two actions are optional.
            /// </summary>
            public LogButtonParam(string name1 = "", string name2 = "", UnityEngine.Events.UnityAction act1 = null, UnityEngine.Events.UnityAction act2 = null)
            {
                buttonName1 = name1;
                buttonName2 = name2;
                action1 = act1;
                action2 = act2;
                type = ButtonType.DOUBLE;
            }

            /// <summary>
            /// Reached with a third string argument, the side text shown next to the button.
            /// </summary>
            public LogButtonParam(string btnName = "", UnityEngine.Events.UnityAction act = null, string text = "")
            {
                buttonName1 = btnName;
                action1 = act;
                sideText = text;
                type = ButtonType.SIDE_TEXT;
            }

            /// <summary>
            /// A string and an int bind here; the int is passed to SetToggleNum when the toggle is
            /// turned on.
            /// </summary>
            public LogButtonParam(string text = "", int no = 0)
            {
                sideText = text;
                toggleNo = no;
                type = ButtonType.TOGGLE;
            }
        }

        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;

            /// <summary>
            /// isClose defaults to true and the sound name to empty when not given.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        /// <summary>
        /// 接続テスト対象のサーバー情報
        /// </summary>
        public class ServerData
        {
            /// <summary>
            /// Filled from one CSV row by DownloadServerList; address holds the domain or, when
            /// that is empty, the IP.
            /// </summary>
            public string id;
            public string name;
            public string address;
            public string protocols;
            public string[] ports;
            public string type;
        }

        /// <summary>
        /// One probe result per host and port, serialized inside JsonSendResult.
        /// </summary>
        public class ResultServerData
        {
            public string host;
            public string port;
            public string status;

            public ResultServerData(string addr, string portNo, string result)
            {
                host = addr;
                port = portNo;
                status = result;
            }
        }

        /// <summary>
        /// message holds coloured rich text until ResultContentView strips it.
        /// </summary>
        public class ErrorData
        {
            public string serverName;
            public string ipAddress;
            public string message;
            public string serverType;

            public ErrorData(string name, string ip, string msg, string type)
            {
                serverName = name;
                ipAddress = ip;
                message = msg;
                serverType = type;
            }
        }

        /// <summary>
        /// サーバーへ送信するテスト結果
        /// </summary>
        public class JsonSendResult
        {
            public string getServerList;
            public string connectSpeed;
            public string deviceData;
            public List<ResultServerData> serverData = new List<ResultServerData>();
        }

        public enum ButtonType
        {
            SINGLE = 0,
            DOUBLE = 1,
            SIDE_TEXT = 2,
            TOGGLE = 3,
        }

        public enum Error_Code
        {
            Error00 = 0,
            Error01 = 1,
            Error02 = 2,
            Error03 = 3,
            Error04 = 4,
            Error05 = 5,
            Error06 = 6,
            Error07 = 7,
        }

        public enum PopupType
        {
            SELECT = 0,
            NETWORK_TEST = 1,
        }

        /// <summary>
        /// The aliases below share the numeric values of the base names, so Enum.ToString on such a
        /// value may return any of its names.
        /// </summary>
        public enum ServerTestType
        {
            CDN = 0,
            WebServer = 1,
            AppAPIServer = 2,
            AppRTProxyServer = 3,
            VoiceChatRTProxyServer = 4,
            AppRTServer = 5,
            VoiceChatRTServer = 6,
            VideoServer = 7,
            // The same servers under the names the test controllers use.
            NetworkSpeed = CDN, AssetDownload = CDN, MainWebServer = WebServer, AccountAuthServer = WebServer, AppWebServer = AppAPIServer, GameServer = AppAPIServer,
            AppRTSignalingServer = AppRTServer, VoiceChatRTSignalingServer = VoiceChatRTServer, Hls = VideoServer,
        }

        public enum TestState
        {
            PLAY = 0,
            CLEAR = 1,
            FAILED = 2,
        }

        /// <summary>
        /// The order matters: UpdateProggressText casts the step to int for progress and tests for
        /// steps below TEST_RESULT, and NONE gives 0%.
        /// </summary>
        public enum TestStep
        {
            NONE = -1,
            GET_SERVER = 0,
            SERVER_CHECK = 1,
            TEST_RESULT = 2,
            MAX = 3,
        }

        public enum TestType
        {
            SIMPLE = 0,
            DETAIL = 1,
            VIDEO = 2,
            AUTO = 3,
        }

        public enum TextType
        {
            SINGLE = 0,
            DOUBLE = 1,
            TRIPLE = 2,
        }
    }
}
