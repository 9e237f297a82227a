/*
 * Runs a step-by-step network diagnostic and shows its progress as text rows under contentObj_. It
 * downloads a server list, then walks the list in order: a download speed test, repeated HTTP
 * requests, realtime and voice chat connects each followed by a round of pings, and video server
 * requests. At the end it grades the run. ConnectServerTest drives the run by handing the current
 * server to ServerConnectType. ServerConnectType starts a coroutine only when
 * serverNonConnectFlag_ is set and clears that flag. A coroutine, or the ping round that follows a
 * realtime connect, sets the flag again and advances currentServerNo_ or currentPortNo_, so the
 * run only moves on if ConnectServerTest is called again. Errors collect in errorCodeList, summary
 * values in sendResult, and the round counters are shared between the coroutines.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Generic;
using static Mrs;
using Delta.Core.Framework.Variable;
using Delta.Core.Utility;
using Newtonsoft.Json;
using UnityEngine.UI;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Title;

namespace Delta.Ui.Common.NetworkTest
{
    public class DetailTestController : BenchmarkBase
    {
        /// <summary>
        /// One Ping instance reused for every ping; PingConnect calls its synchronous Send.
        /// </summary>
        private System.Net.NetworkInformation.Ping pingSystem = new System.Net.NetworkInformation.Ping();
        /// <summary>
        /// Round-trip times in ms of the successful pings for the current port; cleared after each
        /// 20-ping round.
        /// </summary>
        private List<int> pingSystemList = new List<int>();

        /// <summary>
        /// Shared by the HTTP test and the ping test; whichever finishes a round of 20 counted
        /// results resets both to 0.
        /// </summary>
        private int successCount;
        private int failedCount;

        /// <summary>
        /// Set when a realtime or voice chat connect phase ends, either on success or on the 10th
        /// failure; while it is true, ServerConnectType starts pings instead of new connects.
        /// </summary>
        private bool connectSuccessFlag_;
        /// <summary>
        /// Failed connect attempts for the current port; reaching 10 ends the connect phase and
        /// marks the port NG.
        /// </summary>
        private int connectFailedCount_;
        /// <summary>
        /// Keeps at most one PingConnect in flight at a time.
        /// </summary>
        private bool pingPendingFlag_;

        /// <summary>
        /// HTTP response times in ms for the current server; failures are stored as 0, and the
        /// first entry is a warm-up that is removed before statistics are taken.
        /// </summary>
        private List<int> connectTime = new List<int>();
        /// <summary>
        /// Type number whose STEP header row was last written; starting at -1 means the first
        /// server always writes a header.
        /// </summary>
        private int connectServerTypeNo_ = -1;

        /// <summary>
        /// True while the content pivot is at the bottom (y = 0), so ControllBar changes the pivot
        /// only once per switch.
        /// </summary>
        private bool changeScrollBar_ = false;
        
        /// <summary>
        /// Starts at 1 because STEP1 is the server list; ServerConnectType increments it before the
        /// first server, so the first server group is STEP2.
        /// </summary>
        private int currentStepNo_ = 1;       // 現在のステップ数
        private string prevServerType_ = "";  // 接続確認中の1つ前のサーバー種類（BtoF）

        /// <summary>
        /// Resets the display and run state so a new run starts at server 0 with a top-anchored,
        /// empty content area. successCount, failedCount, connectTime, pingSystemList and
        /// connectFailedCount_ are not reset here.
        /// </summary>
        public override void ClearInfo()
        {
            //表示されている結果の削除
            DestroyImmediateChildObject(contentObj_.transform);

            //情報の初期化
            completedTestFlag_ = false;

            // Both the server-list state and the final result state go back to PLAY.
            serverTestState_ = TestState.PLAY;
            resultTestState_ = TestState.PLAY;
            csvDatas.Clear();
            textDataList.Clear();
            errorCodeList.Clear();
            inquiryTextList_.Clear();
            currentServerNo_ = 0;
            progressBaseCount_ = 0;
            progressText_.fontStyle = FontStyle.Normal;

            appRTConnectFlag_ = false;
            vcRTConnectFlag_ = false;

            //バーを上に戻す
            contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0.0f, 1.0f);
            resultContentHeight_ = 0f;

            scrollFlag_ = false;

            currentStepNo_ = 1;       // 現在のステップ数
            prevServerType_ = "";  // 接続確認中の1つ前のサーバー種類（BtoF）
        }

        /// <summary>
        /// Writes the STEP1 header and a DOUBLE row, then starts the CSV download; SuccessGetServer
        /// later appends its mark to the last row, which is this DOUBLE row.
        /// </summary>
        public override void GetServerList()
        {
            CreateText("STEP1:サーバー一覧取得", "", "", TextType.SINGLE, 45, TextAnchor.UpperLeft);
            CreateText("      サーバーデータ一覧取得", "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft);
            if (TitleUi.debugFlag[0]) //デバッグフラグ0がtrueの場合
            {
                var url = $"{GetServerUrl}{WebRequestManager.URLtype}.csv";
                StartCoroutine(DownloadServerList(url));
            }
            else //デバッグフラグ0がfalseの場合
            {
                // With debug flag 0 off, the file name gets an extra suffix, so the request
                // targets a different file than the one in the true branch.
                var url = $"{GetServerUrl}{WebRequestManager.URLtype}aaaa.csv";
                StartCoroutine(DownloadServerList(url));
            }
        }

        /// <summary>
        /// サーバー一覧取得失敗時の処理
        /// </summary>
        public override void FailedGetServer()
        {
            resultContentHeight_ = 0f; 

            //サーバー取得失敗のエラー記録
            errorCodeList.Add(new ErrorData("", "", GetErrorCode(Error_Code.Error00, "text_system_error_bm_0"), ""));
            // The server-list summary sent out holds the error code name instead of "OK".
            sendResult.getServerList = Error_Code.Error00.ToString();

            //ネットワーク未接続＞端末ネットワーク設定見直しのため、回線の向上はできない。PDFへのボタンだけ
            LogButtonParam bt1 = new LogButtonParam("ネットワーク環境について", () => Application.OpenURL(NetworkErrorPDF));
            ResultContentView(string.Format("サーバー情報の取得に失敗しました。\nインターネットに接続していない可能性があります。\n使用デバイスのネットワーク設定を確認のうえ、再度お試しください。"), bt1); 
        }

        /// <summary>
        /// サーバー一覧の取得に成功した際の処理
        /// </summary>
        public override void SuccessGetServer()
        {
            // Appends the success mark to the last content row, the DOUBLE row written by
            // GetServerList.
            GetServerResultText(contentObj_.transform.childCount - 1).text += ConnectTest(true);
            sendResult.getServerList = "OK";
            // Moving to SERVER_CHECK hands control to the per-server loop in ConnectServerTest.
            currentStep_ = TestStep.SERVER_CHECK; 
        }

        /// <summary>
        /// サーバー接続テスト
        /// </summary>
        public override void ConnectServerTest()
        {
            // currentServerNo_ is advanced only by the coroutines, so this test keeps routing to
            // ServerConnectType until every listed server has been handled.
            if (currentServerNo_ < serverData_.Count)
            {
                ServerConnectType();
            }
            else
            {
                // Once the list is exhausted, the step switches to TEST_RESULT and the final
                // rating rows are appended.
                currentStep_ = TestStep.TEST_RESULT;
                CreateText("", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);  //2行の空欄の空欄
                ResultContentTest();
            }

            // Runs after every step so the scroll position follows newly added rows.
            ControllBar();
        }

        #region スクロールバーの操作
        /// <summary>
        /// スクロールバーの操作
        /// </summary>
        public void ControllBar()
        {
            //テスト中は上から始まる
            if (scrollbar_ != null)     //この処理より前にcontentのtransformが破棄される場合がある
            {
                //contentサイズが画面サイズより大きい(スクロールサイズが1ではない) && scrollFlag_ == false場合
                if (scrollFlag_ == false && scrollbar_.size != 1f)
                {
                    // Triggers on the first call where the content is larger than the view: the
                    // scrollbar is moved to value 0 and the pivot to the bottom edge, once per
                    // run, because scrollFlag_ is set.
                    scrollFlag_ = true;

                    changeScrollBar_ = true;
                    scrollbar_.value = 0f;
                    contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0, 0f);
                }

                //contentサイズが画面サイズより大きい(スクロールサイズが1ではない) && scrollFlag_ == true の場合
                if (scrollbar_.size != 1f)
                {
                    //スクロールバーの数値が0以上の場合
                    if (scrollbar_.value > 0)
                    {
                        // While the test is still running and the user has scrolled away from
                        // value 0, the pivot goes back to the top edge, so the top of the content
                        // stays fixed as rows are added.
                        if (currentStep != TestStep.TEST_RESULT)
                        {
                            if (changeScrollBar_ == true)
                            {
                                contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0, 1f);
                                changeScrollBar_ = false;
                            }
                        }
                    }
                    else
                    {
                        // Back at value 0, the content is pinned to the bottom again, once,
                        // guarded by changeScrollBar_.
                        if (changeScrollBar_ == false)
                        {
                            scrollbar_.value = 0f;
                            contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0, 0f);
                            changeScrollBar_ = true;
                        }

                        // Clamps a negative scrollbar value back to 0.
                        if (scrollbar_.value < 0)
                        {
                            scrollbar_.value = 0;
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// 接続テスト結果
        /// </summary>
        public void ResultContentTest()
        {
            //スクロールバーの位置を戻す
            Canvas.ForceUpdateCanvases();

            //結果テキスト
            resultContentHeight_ = contentObj_.GetComponent<RectTransform>().rect.height;

            // resultContentHeight_ is read after the forced canvas update, so it covers every row
            // added so far but none of the result rows added from here on.
            CreateText($"■接続テスト結果", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);

            string addStr = "";
            string hex = "";

            // Both thresholds are inclusive: a speed equal to NetworkSpeedCheck[0] rates as 低速
            // (slow), and one equal to NetworkSpeedCheck[1] rates as 普通 (normal).
            if (networkSpeed_ <= NetworkSpeedCheck[0])
            {
                hex = "ff0000";
                addStr += AddColorText("低速", hex);
            }
            else if (networkSpeed_ <= NetworkSpeedCheck[1])
            {
                hex = "0000ff";
                addStr += AddColorText("普通", hex);
            }
            else
            {
                hex = "00ff00";
                addStr += AddColorText("快速", hex);
            }

            // The colored speed word is the middle segment of a three-part row.
            CreateText($"回線速度は", $"{addStr}", $"です", TextType.TRIPLE, 40, TextAnchor.UpperLeft); //回線速度が示されている
            // Strips the color markup from addStr again using the same hex value.
            addStr = RemoveColorText(addStr, hex);

            //テスト成功かどうか
            if (errorCodeList.Count == 0 && networkSpeed_ > NetworkSpeedCheck[0])  //エラーコードを持っていない場合
            {
                resultTestState_ = TestState.CLEAR;

                ResultSuccessTest();
            }
            else   //エラーコードが存在している場合
            {
                resultTestState_ = TestState.FAILED;

                ResultFailedTest();
            }

        }

        /// <summary>
        /// 接続テストに成功した場合
        /// </summary>
        public void ResultSuccessTest()
        {
            //「接続テスト中」が「接続テストを完了しました」に切り替わる処理
            progressText_.text = string.Format("接続テストを完了しました。");
            // The progress label switches to bold completion text before the success rows are
            // added.
            progressText_.fontStyle = FontStyle.Bold;

            CreateText("", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
            CreateText($"サーバーとの接続に問題がありませんでした。\nお使いのネットワークはXR CLOUDをプレイするにあたり、必要最低限のネットワーク条件を満たしております。", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);

            // Completion is flagged before the results are saved, and isFinished_ is set last.
            completedTestFlag_ = true;

            SaveTestData();

            isFinished_ = true;
        }

        /// <summary>
        /// 接続テストに失敗した場合
        /// </summary>
        public void ResultFailedTest()
        {
            //FAQへのボタン(端末ネットワーク設定の見直しのため、回線の改善はできない)
            LogButtonParam button1 = new LogButtonParam("FAQ", () => Application.OpenURL(NetworkErrorFAQ));
            ResultContentView($"サーバーとの接続に問題があったため、ご使用になっているデバイスのネットワーク設定及び、「FAQ」をご確認ください。", button1);
        }

        /// <summary>
        /// Called once per ConnectServerTest while servers remain. The STEP counter and the dot
        /// leader are updated on every call; a test coroutine starts only when
        /// serverNonConnectFlag_ is set; otherwise a ping may start.
        /// </summary>
        private void ServerConnectType()
        {
            // 接続中のサーバータイプが前回と異なる場合はステップ数を1増やす
            if (serverData_[currentServerNo_].type != prevServerType_)
            {
                // Example: for server types "0","0","1" in order, the step becomes 2, stays 2,
                // then becomes 3.
                prevServerType_ = serverData_[currentServerNo_].type;
                currentStepNo_++;
            }

            // While testLogDotKeepFlag_ is false, each call passes the last row's dot text to
            // DotLeder; otherwise dotLeader is emptied.
            if (testLogDotKeepFlag_ == false)
            {
                var dotText = GetDotText(contentObj_.transform.GetChild((contentObj_.transform.childCount) - 1));
                DotLeder(dotText);
            }
            else
            {
                dotLeader = "";
            }

            string host = serverData_[currentServerNo_].address;

            // Flag index is type + 1 because index 0 belongs to the server list; for example, type
            // "3" reads debugFlag[4]. When that flag is off, the host gets an extra suffix, and
            // PingConnect then counts every ping for it as a failure.
            if (TitleUi.debugFlag[int.Parse(serverData_[currentServerNo_].type) + 1] == false)
            {
                host = serverData_[currentServerNo_].address + "aaa";
            }

            // Clearing the flag before starting the coroutine keeps later calls from starting a
            // second one; the coroutine sets it again when its attempt ends.
            if (serverNonConnectFlag_)
            {
                serverNonConnectFlag_ = false;

                switch (int.Parse(serverData_[currentServerNo_].type))
                {
                    // Type 0 is the download speed test.
                    case 0:
                        NetworkSpeedTest();
                        return;

                    // Types 1 and 2 use the repeated HTTP GET test.
                    case 1:
                        StartCoroutine(ConnectServerWebRequest(host));
                        return;
                    case 2:
                        StartCoroutine(ConnectServerWebRequest(host));
                        return;
                    // Types 3 and 5 connect through IWClient using the protocol name converted to
                    // MrsConnectionType.
                    case 3:
                        var mrs1 = ConvertMrsType(serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectAppRTServer(host, mrs1));
                        return;
                    // Types 4 and 6 connect through MMVVServiceManager using the protocol name
                    // converted to Mrs3.MrsConnectionType.
                    case 4:
                        var mrs2 = ConvertMrs3Type(serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectVoiceChatRTServer(host, mrs2));
                        return;
                    case 5:
                        var mrs3 = ConvertMrsType(serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectAppRTServer(host, mrs3));
                        return;
                    case 6:    
                        var mrs4 = ConvertMrs3Type(serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectVoiceChatRTServer(host, mrs4));
                        return;
                    // Type 7 runs the video server request test.
                    case 7:
                        StartCoroutine(ConnectVideoServer(host));
                        return;
                    // Any other type starts nothing.
                    default:
                        return;
                }
            }

            // Reached only when no new connect was started: once a connect phase has ended, pings
            // are started one at a time until PingConnect counts 20 results.
            if (connectSuccessFlag_ && !pingPendingFlag_)
            {
                pingPendingFlag_ = true;
                StartCoroutine(PingConnect(host));
            }
        }

        /// <summary>
        /// ProtocolType変換処理
        /// </summary>
        /// <param name="type">変換前の型</param>
        private MrsConnectionType ConvertMrsType(string type)
        {
            // Matches the protocol string against the names of enum values 0 through 6 by exact,
            // case-sensitive comparison; if nothing matches, the enum's default (value 0) is
            // returned.
            for (int i = 0; i <= 6; i++)
            {
                var conType = (MrsConnectionType)i;
                if (conType.ToString() == type)
                {
                    return conType;
                }
            }

            return default(MrsConnectionType);
        }

        /// <summary>
        /// ProtocolType変換処理
        /// </summary>
        /// <param name="type">変換前の型</param>
        private Mrs3.MrsConnectionType ConvertMrs3Type(string type)
        {
            for (int i = 0; i <= 6; i++)
            {
                var conType = (Mrs3.MrsConnectionType)i;
                if (conType.ToString() == type)
                {
                    return conType;
                }
            }

            // An unmatched protocol name falls back to TCP.
            return Mrs3.MrsConnectionType.TCP;
        }

        /// <summary>
        /// 回線速度テスト
        /// </summary>
        private void NetworkSpeedTest()
        {
            // The header rows are written only when the type differs from the last one that got a
            // header.
            if (connectServerTypeNo_ != int.Parse(serverData_[currentServerNo_].type))
            {
                CreateText($"STEP{currentStepNo_}:{"回線スピードテスト"}", "", "", TextType.SINGLE, 45, TextAnchor.UpperLeft); //回線速度が示されている
                CreateText($"      お使いの回線速度(ダウンロード)", "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft);
                connectServerTypeNo_ = int.Parse(serverData_[currentServerNo_].type);
            }

            stopwatch.Restart();
            // The callback receives Mbps, not bytes; it writes the speed into the last row,
            // mirrors that row into textDataList, and then advances to the next server.
            StartCoroutine(DownloadSpeedTest($"{serverData_[currentServerNo_].address}", ((bytes) => 
            {
                networkSpeed_ = (float)bytes;

                // Pads dotLeader up to three dots; for example, "." gets two more and becomes
                // "...". A leader that is already three or more characters is left unchanged.
                var count = 3 - dotLeader.Length;
                for (int i = 0; i < count; i++)
                {
                    dotLeader += ".";
                }
                var dotText = GetDotText(contentObj_.transform.GetChild((contentObj_.transform.childCount) - 1));
                dotText.text = dotLeader;

                var resultText = GetServerResultText(contentObj_.transform.childCount - 1);
                resultText.text = string.Empty; 

                resultText.text += $"{networkSpeed_}{Mbps}";
                // Reads the row's label text from its first grandchild so the stored line is
                // label, dots and result together; textDataList is indexed in step with the
                // content rows.
                var dotItemText = contentObj_.transform.GetChild((contentObj_.transform.childCount) - 1).GetChild(0).GetChild(0).GetComponent<Text>();
                var str = dotItemText.text;
                textDataList[contentObj_.transform.childCount - 1] = $"{str}{dotLeader}{resultText.text}";

                //ツールに送る情報
                sendResult.connectSpeed = networkSpeed_.ToString() + " Mbps";

                // Re-arms ServerConnectType and freezes the dot leader for the rows that follow.
                serverNonConnectFlag_ = true;
                testLogDotKeepFlag_ = true;

                currentServerNo_++;
            })));

        }

        /// <summary>
        /// 回線速度テスト
        /// </summary>
        private IEnumerator DownloadSpeedTest(string url, Action<double> bytes)
        {
            // While this is false, ServerConnectType animates the dot leader on each call during
            // the download.
            testLogDotKeepFlag_ = false;
            // The speed is measured from this restart, so it covers only the request itself.
            stopwatch.Restart();
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                var req = www.SendWebRequest();
                // ダウンロード完了まで毎フレーム確認する
                while (true)
                {
                    //詳細テストがOFF時、Error01をはじいている
                    if (www.isHttpError || www.isNetworkError || !TitleUi.debugFlag[1])
                    {
                        bytes(0);
                        yield break;
                    }

                    double strMbps;

                    // Downloads are capped at 10 s; the speed is then computed from the bytes
                    // received so far, and the using block disposes the request as the coroutine
                    // exits.
                    if (stopwatch.Elapsed.TotalMilliseconds >= 10000)
                    {
                        stopwatch.Stop();
                        // The multiply and the first divide are integer arithmetic on the byte
                        // count, so whole megabits are divided by seconds; for example, 2,500,000
                        // bytes in 2.0 s gives 20,000,000 / 1,000,000 = 20, then 20 / 2.0 = 10
                        // Mbps.
                        double speedCalculate = www.downloadedBytes * 8 / 1000000 / stopwatch.Elapsed.TotalSeconds;
                        bytes(Math.Round(speedCalculate, 2));
                        yield break;
                    }
                    else if (req.isDone)
                    {
                        stopwatch.Stop();
                        double speedCalculate = www.downloadedBytes * 8 / 1000000 / stopwatch.Elapsed.TotalSeconds;
                        bytes(Math.Round(speedCalculate, 2));
                        yield break;
                    }
                    else
                    {
                        // The interim readout refreshes once speedTestValue has counted past 10
                        // and then resets it, so after the first refresh it updates every 11th
                        // frame.
                        if (this.speedTestValue < 10)
                        {
                            this.speedTestValue += 1;
                        }
                        else
                        {
                            var resultText = GetServerResultText(contentObj_.transform.childCount - 1);
                            resultText.text = string.Empty; 

                            double speedCalculate = www.downloadedBytes * 8 / 1000000 / stopwatch.Elapsed.TotalSeconds;
                            strMbps = Math.Round(speedCalculate, 2);
                            resultText.text += $"{strMbps}Mbps";

                            this.speedTestValue = 0;
                        }
                    }

                    // Waits one frame before checking progress again.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// 接続テスト結果
        /// </summary>
        private void DetailTestText(string result, string stable, int success, float failed, int min, int max, int avg)
        {
            CreateText("  接続:" + result, "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
            CreateText("  安定性:" + stable, "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
            CreateText($"  アクセス数:{success + failed}", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
            CreateText($"  成功回数:{success}", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
            float rate = 0;
            if (failed != 0 || success != 0)
            {
              // failed is a float, so 3 / 20 is 0.15 here, not 0.
              rate = (failed / 20) * 100;
            }
            CreateText($"  失敗回数:{failed}(失敗率:{Math.Round(rate)}%)", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
            CreateText($"  MIN:{min}ms MAX:{max}ms AVG:{avg}ms\n", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Web接続テスト
        /// </summary>
        /// <param name="url">HPのURL</param> 
        private IEnumerator ConnectServerWebRequest(string url)
        {
            // typeMaxCount_ is 0 only at the start of a server's round, so the header and count
            // run once, not on every retry.
            if (typeMaxCount_ == 0)
            {
                if (connectServerTypeNo_ != int.Parse(serverData_[currentServerNo_].type))
                {
                    CreateText($"STEP{currentStepNo_}:{serverData_[currentServerNo_].name}接続テスト", "", "", TextType.SINGLE, 45, TextAnchor.UpperLeft);
                    connectServerTypeNo_ = int.Parse(serverData_[currentServerNo_].type);
                }

                // Counts every listed server that shares this type, wherever it appears in the
                // list.
                for (int i = 0; serverData_.Count > i ; i++ )
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_ += 1; 
                    }
                }
            } 

            stopwatch.Restart();

            UnityWebRequest request = UnityWebRequest.Get(url);
            // Requests that take longer than 5 s end as errors.
            request.timeout = 5;
            yield return request.SendWebRequest();

            if (request.isHttpError || request.isNetworkError)
            {
                serverNonConnectFlag_ = true; 

                // The very first result is kept out of the counters while connectTime is still
                // empty, which makes it the warm-up entry.
                if (connectTime.Count != 0)
                {
                    failedCount++; 
                }
                // Failures are stored as 0 ms, so any failure pulls MIN to 0 and lowers AVG.
                connectTime.Add(0);
            }
            else
            {
                if (connectTime.Count != 0)
                {
                    successCount++;
                }
                stopwatch.Stop();
                connectTime.Add((int)stopwatch.ElapsedMilliseconds);
                serverNonConnectFlag_ = true;
            }

            // Reached on the 21st request: 1 warm-up plus 20 counted results.
            if (successCount + failedCount == 20)
            {
                // Dropping index 0 removes the warm-up, leaving exactly 20 times for MIN, MAX and
                // AVG.
                connectTime.RemoveAt(0); 

                //失敗表示
                if (failedCount != 0)
                {
                   ErrorData errorData = new ErrorData(serverData_[currentServerNo_].name, url, GetErrorCode((Error_Code)(int.Parse(serverData_[currentServerNo_].type)), $"text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type);
                   errorCodeList.Add(errorData);
                }

                var resultStr = failedCount == 0 ? AddColorText("OK", "0000ff") : AddColorText("NG", "ff0000");
                var cFlag = failedCount == 0 ? AddColorText("安定", "0000ff") : AddColorText("不安定", "ff0000");

                DetailTestText(resultStr, cFlag, successCount, failedCount, connectTime.Min(), connectTime.Max(), (int)connectTime.Average());

                // Resets the counters and advances to the next server; serverNonConnectFlag_ is
                // already set, so ServerConnectType starts it next.
                successCount = failedCount = 0;
                connectTime.Clear();
                currentServerNo_++;

                typeMaxCount_ = 0;
            }
        }

        /// <summary>
        /// リアルタイムサーバーの接続テスト
        /// </summary> 
        private IEnumerator ConnectAppRTServer(string address, Mrs.MrsConnectionType type)
        {
            if (typeMaxCount_ == 0)
            {
                if (connectServerTypeNo_ != int.Parse(serverData_[currentServerNo_].type))
                {
                    CreateText($"STEP{currentStepNo_}:{serverData_[currentServerNo_].name}接続テスト", "", "", TextType.SINGLE, 45, TextAnchor.UpperLeft);
                    connectServerTypeNo_ = int.Parse(serverData_[currentServerNo_].type);
                }

                for (int i = 0; serverData_.Count > i; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_ += 1;
                    }
                }
            }

            // The per-port row is written only on the first attempt for the port, so retries add
            // no rows.
            if (connectFailedCount_ == 0)
            {
                if (serverData_[currentServerNo_].ports.Length == 1)
                {
                    CreateText($"  STEP{currentStepNo_}.{serverData_[currentServerNo_].id}:{address}({serverData_[currentServerNo_].ports[currentPortNo_]})", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
                }
                else
                {
                    // With several ports, the port index is added; for example, step 3, id 2,
                    // index 1 shows "STEP3.2.1:host(port)".
                    CreateText($"  STEP{currentStepNo_}.{serverData_[currentServerNo_].id}.{currentPortNo_}:{address}({serverData_[currentServerNo_].ports[currentPortNo_]})", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
                }

            }

            // Exactly one port is tried per attempt, taken from currentPortNo_.
            PortData[] portDatas_ = new[] { new PortData { port = UInt16.Parse(serverData_[currentServerNo_].ports[currentPortNo_]), type = type } };
            
            IWClient.Instance.ConnectServer(portDatas_, address);
             
            //realtime用のCOnnectionState
            var conInfo = IWClient.Instance.connectionList[0];

            // Suspends until the first connection leaves the CONNECTING state.
            yield return new WaitUntil(() => conInfo.state != RealtimeConst.CONNECTION_STATE.CONNECTING);

            if (conInfo.state == RealtimeConst.CONNECTION_STATE.FAILED)
            {
                connectFailedCount_++;
                // On the 10th failure, the phase ends and pings still run; PingConnect reads
                // connectFailedCount_ == 10 as NG.
                if (connectFailedCount_ == 10)
                {
                    connectSuccessFlag_ = true;
                }
                // 指定回数失敗した場合は即時リトライする
                else
                {
                    serverNonConnectFlag_ = true;
                }
            }
            else if (conInfo.state == RealtimeConst.CONNECTION_STATE.SUCCEEDED)
            {
                //最後のポート指定でなければ
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1)  
                { 
                    //接続テスト成功
                    connectSuccessFlag_ = true;
                }
                else
                { 
                    //接続テスト成功
                    connectSuccessFlag_ = true;
                }
            }

            // The connection is closed after every attempt, whatever its outcome.
            IWClient.Instance.Disconnect();
        }

        /// <summary> 
        /// PingConnect処理
        /// </summary>
        /// <param name="address">URL</param>
        private IEnumerator PingConnect(string address)
        {
            // Send is synchronous and always pings the listed address, blocking until a reply
            // arrives or 1000 ms pass; the yield below only defers the rest of the method.
            var reply = pingSystem.Send(serverData_[currentServerNo_].address, 1000);
            yield return reply;
            pingPendingFlag_ = false;

            // A ping counts as a success only when the host passed in equals the listed address,
            // so a host changed by the debug suffix fails all 20 pings.
            if (address == serverData_[currentServerNo_].address && reply.Status == IPStatus.Success)
            {
                pingSystemList.Add((int)reply.RoundtripTime);
                successCount++;
            }
            else
            {
                failedCount++;
            }

            if (successCount + failedCount == 20)
            {
                int min = 0;
                int max = 0;
                int avg = 0;
                // If no ping succeeded, MIN, MAX and AVG are shown as 0.
                if (pingSystemList.Count != 0)
                {
                    min = pingSystemList.Min();
                    max = pingSystemList.Max();
                    avg = (int)pingSystemList.Average();
                }

                //失敗表示
                if (connectFailedCount_ == 10)
                {
                    List<string> serverTypeList = new List<string>();
                    foreach (var data in errorCodeList)
                    {
                        serverTypeList.Add(data.serverType);
                    }

                    // Adds at most one error per server type, even when several ports or servers
                    // of that type fail.
                    if (serverTypeList.Contains(serverData_[currentServerNo_].type) == false)
                    {
                        errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, address, GetErrorCode((Error_Code)(int.Parse(serverData_[currentServerNo_].type)), $"text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type));
                    }
                }

                // The connect result depends on connect failures, while stability depends only on
                // ping failures.
                var resultStr = connectFailedCount_ == 10 ? AddColorText("NG", "ff0000") : AddColorText("OK", "0000ff");
                var cFlag = failedCount == 0 ? AddColorText("安定", "0000ff") : AddColorText("不安定", "ff0000");

                DetailTestText(resultStr, cFlag, successCount, failedCount, min, max, avg);

                //最後のポート指定であれば次のサーバー指定に移行する
                if (currentPortNo_ >= serverData_[currentServerNo_].ports.Length - 1)
                {
                    currentPortNo_ = 0;
                    currentServerNo_++;
                }
                else
                {
                    currentPortNo_++;
                }

                successCount = failedCount = 0;
                typeMaxCount_ = 0;
                pingSystemList.Clear();
                connectSuccessFlag_ = false;
                connectFailedCount_ = 0;
                // Re-arming the flag lets ServerConnectType start the connect for the next port or
                // server.
                serverNonConnectFlag_ = true;
            }
        }

        /// <summary>
        /// ボイスチャットサーバーの接続テスト
        /// </summary> 
        private IEnumerator ConnectVoiceChatRTServer(string address, Mrs3.MrsConnectionType type)
        {
            if (typeMaxCount_ == 0)
            {
                if (connectServerTypeNo_ != int.Parse(serverData_[currentServerNo_].type))
                {
                    CreateText($"STEP{currentStepNo_}:{serverData_[currentServerNo_].name}接続テスト", "", "", TextType.SINGLE, 45, TextAnchor.UpperLeft);
                    connectServerTypeNo_ = int.Parse(serverData_[currentServerNo_].type);
                }

                for (int i = 0; serverData_.Count > i; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_ += 1;
                    }
                }
            }

            if (connectFailedCount_ == 0)
            {
                if (serverData_[currentServerNo_].ports.Length == 1)
                {
                    CreateText($"  STEP{currentStepNo_}.{serverData_[currentServerNo_].id}:{address}({serverData_[currentServerNo_].ports[currentPortNo_]})", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
                }
                else
                {
                    CreateText($"  STEP{currentStepNo_}.{serverData_[currentServerNo_].id}.{currentPortNo_}:{address}({serverData_[currentServerNo_].ports[currentPortNo_]})", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft);
                }
            }

            var port = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]);
            var connectType = MMVVServiceManager.ConnectionType.None;

            // A 1×1 server table that holds only the address and port under test.
            var servers = new cyvevik.ServerInfo[1, 1];
            servers[0, 0] = new cyvevik.ServerInfo(address, port, type);

            // Logs in with fixed test IDs before the server info is set and the connect call is
            // made.
            MMVVServiceManager.Instance.Login("ServerTestChara_UUID", "ServerTestRoom_UUID");

            MMVVServiceManager.Instance.SetServerInfos(connectType, servers);
            MMVVServiceManager.Instance.Connect(connectType, MMVVServiceManager.Instance.MakeChannelName(MMVVServiceManager.ConnectionType.None.ToString()), true, null, null, null);

            // Starts the timer that IsConnectVCServer compares against its timeout.
            stopwatch.Restart();

            yield return new WaitUntil(() => IsConnectVCServer(1000, connectType));

            // A timeout is detected here by the connection still being down after the wait.
            if (MMVVServiceManager.Instance.IsConnected(connectType) == false)
            {
                connectFailedCount_++;
                if (connectFailedCount_ == 10)
                {
                    connectSuccessFlag_ = true;
                }
                // 指定回数失敗した場合は即時リトライする
                else
                {
                    serverNonConnectFlag_ = true;
                }
            }
            else
            {
                connectSuccessFlag_ = true;
            }

            // Logs out and disconnects after every attempt, whatever its outcome.
            MMVVServiceManager.Instance.Logout();
            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.None);
        }

        /// <summary>
        /// Used as a WaitUntil predicate and polled every frame: it returns true once the
        /// connection is up or the timeout has passed.
        /// </summary>
        private bool IsConnectVCServer(int timeOutMillSecond, MMVVServiceManager.ConnectionType connectType)
        {
            if (stopwatch.Elapsed.TotalMilliseconds > timeOutMillSecond)
            {
                return true;
            }

            if (MMVVServiceManager.Instance.IsConnected(connectType))
            {
                return true;
            }

            return false;
        }

        /// <summary> 
        /// 映像サーバーへの接続
        /// </summary>
        /// <param name="url">入力されたURL</param> 
        private IEnumerator ConnectVideoServer(string url)
        {
            if (typeMaxCount_ == 0)
            {
                if (connectServerTypeNo_ != int.Parse(serverData_[currentServerNo_].type))
                {
                    CreateText($"STEP{currentStepNo_}:{serverData_[currentServerNo_].name}接続テスト", "", "", TextType.SINGLE, 45, TextAnchor.UpperLeft);
                    CreateText("      接続結果", "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft);
                    connectServerTypeNo_ = int.Parse(serverData_[currentServerNo_].type);
                }

                // Lets ServerConnectType animate the dot leader while the requests run.
                testLogDotKeepFlag_ = false;
                for (int i = 0; serverData_.Count > i; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_ += 1; 
                    }
                }
            }

            //接続テストに必要な情報
            UnityWebRequest request = UnityWebRequest.Get(url);
            // Requests that take longer than 5 s end as errors.
            request.timeout = 5;

            //接続テスト
            yield return request.SendWebRequest();

            //接続エラー判定
            if (request.isHttpError || request.isNetworkError)
            {
                var resultText = GetServerResultText(contentObj_.transform.childCount - 1); 
                // Removes the dots from the result text before the NG mark is appended.
                resultText.text = resultText.text.Replace(".", ""); 

                resultText.text += ConnectTest(false);
                errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, url, GetErrorCode((Error_Code)(int.Parse(serverData_[currentServerNo_].type)), $"text_system_error_bm_{serverData_[currentServerNo_].type}"), serverData_[currentServerNo_].type));
                serverNonConnectFlag_ = true;

                //失敗した場合の送信処理
                sendResult.serverData.Add(new ResultServerData(url, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)(int.Parse(serverData_[currentServerNo_].type))).ToString()));

                var type = int.Parse(serverData_[currentServerNo_].type);
                //現在のサーバー番号が最大サーバーの場合はループを止める
                while (type == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                        {
                            break; 
                        }
                    }
                }

                //カウントループを初期化
                typeCount_ = 0; 
                typeMaxCount_ = 0; 
            }
            else
            {
                //送信したサーバー結果の送信
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));

                // typeCount_ counts successes within the type; the row is marked OK only when it
                // reaches typeMaxCount_.
                typeCount_++;  

                // For example, with three type-7 servers, the OK mark is appended after the third
                // success.
                if (typeCount_ == typeMaxCount_ )
                {
                    var resultText = GetServerResultText(contentObj_.transform.childCount - 1);
                    resultText.text = resultText.text.Replace(".", "");  

                    resultText.text += ConnectTest(true);
                    currentServerNo_++;
                    typeCount_ = 0;  
                    typeMaxCount_ = 0; 
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    // Partial success moves to the next server without changing the row.
                    currentServerNo_++;
                    serverNonConnectFlag_ = true;
                }
            }
        }
    }
}
