/*
 * Runs the simple network test as a sequence of steps. It fetches a server list CSV, then works
 * through serverData_ one entry at a time, and finally shows a pass/fail summary on a scrolling
 * list of rows under contentObj_. ConnectServerTest can be called repeatedly. A new per-server
 * test starts only when serverNonConnectFlag_ is true, and each test coroutine sets it true again
 * when it finishes, so tests never overlap. Each entry's numeric type picks the probe: speed
 * download, HTTP GET, app real-time socket, or voice chat connection. Entries of the same type
 * form a group that shares one display row through typeCount_/typeMaxCount_. Failures feed
 * errorCodeList and sendResult, and errorCodeList decides the final verdict.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Delta.Ui.Title;
using Delta.Network.WebRequest;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static Delta.Core.Utility.MMVVServiceManager;

namespace Delta.Ui.Common.NetworkTest
{
    /// <summary>
    /// 簡易ネットワークテストでのUI制御
    /// </summary>
    public class SimpleTestController : BenchmarkBase
    {
        // MRS:WS用接続ステート表示用
        System.Action MRS_WS_Connected_SetVoiceChatRTServerText      = null;
        /// <summary>
        /// These four delegates are assigned by ConnectVoiceChatRTServer and invoked only in the
        /// Hls case of ServerConnectType. Voice chat labels and OK/NG marks are therefore written
        /// when an Hls entry is reached, not when the voice chat test ends. MRU_WS_ConnectedResult
        /// becomes true once any voice chat entry connects on its last port, and the result
        /// delegates read it when they run.
        /// </summary>
        System.Action MRS_WS_Connected_SetVoiceChatRTServerResultText      = null;
        System.Action MRS_WS_Connected_SetVoiceChatRTProxyServerText = null;
        System.Action MRS_WS_Connected_SetVoiceChatRTProxyServerResultText = null;

        // MRS:WS用接続ステート表示用
        bool MRU_WS_ConnectedResult = false;

        // 簡易ネットワーク情報を初期化する
        public override void ClearInfo()
        {
            // Removes the existing rows first, because much of the code locates the current row as
            // the last child (childCount - 1).
            DestroyImmediateChildObject(contentObj_.transform);

            // Reset both states to PLAY so a rerun does not start with the previous CLEAR/FAILED
            // verdict.
            completedTestFlag_ = false;
            serverTestState_ = TestState.PLAY;
            resultTestState_ = TestState.PLAY;

            csvDatas.Clear();
            textDataList.Clear();
            errorCodeList.Clear();
            inquiryTextList_.Clear();

            // The test walks serverData_ from index 0. The per-type counters and port index are
            // reset elsewhere, at the end of each group.
            currentServerNo_ = 0;

            progressBaseCount_ = 0;
            progressText_.fontStyle = FontStyle.Normal;

            // These flags record whether an app RT or voice chat group has fully succeeded. While
            // true, later failures of the same kind add no entry to errorCodeList.
            appRTConnectFlag_ = false;
            vcRTConnectFlag_ = false;
            MRU_WS_ConnectedResult = false;

            // A top-left pivot makes the rows grow downward from the top while the test runs.
            contentObj_.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
            resultContentHeight_ = 0f;
        }

        // サーバーリストを取得する
        public override void GetServerList()
        {
            // Heading row for the list download. SuccessGetServer later appends its result mark to
            // this same last row.
            CreateText("サーバー一覧取得", "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);

            // When debugFlag[0] is false, "aaaa" is appended to the file name; otherwise the plain
            // ".csv" name is requested.
            if (!TitleUi.debugFlag[0])
            {
                StartCoroutine(DownloadServerList(GetServerUrl + WebRequestManager.URLtype + "aaaa.csv"));
            }
            else
            {
                StartCoroutine(DownloadServerList(GetServerUrl + WebRequestManager.URLtype + ".csv"));
            }
        }

        // サーバーリスト取得失敗
        public override void FailedGetServer()
        {
            // 結果画面の最大縦幅を取得
            resultContentHeight_ = 0f;

            // エラー情報を格納
            errorCodeList.Add(
                new ErrorData("", 
                "", 
                GetErrorCode(Error_Code.Error00, "text_system_error_bm_0"), 
                ""));

            // サーバーリスト取得のエラーコードを格納
            sendResult.getServerList = Error_Code.Error00.ToString();

            // 失敗報告
            LogButtonParam param = new LogButtonParam("FAQ", () => { Application.OpenURL(NetworkErrorFAQ); });
            // Height is reset to 0 above, so this failure view is laid out without the measured
            // test content that ResultContentTest would record.
            ResultContentView("サーバーとの接続に問題があったため、ご使用になっているデバイスのネットワーク設定及び、「FAQ」をご確認ください。", param);
        }

        // サーバーリスト取得成功
        public override void SuccessGetServer()
        {
            // The row created in GetServerList is still the last child, so the success mark lands
            // on it.
            GetServerResultText(contentObj_.transform.childCount - 1).text += ConnectTest(true);
            sendResult.getServerList = "OK";

            // Moves the flow on to the per-server checks, which ConnectServerTest drives.
            currentStep_ = TestStep.SERVER_CHECK;
        }

        // サーバーの接続確認を行う
        public override void ConnectServerTest()
        {
            // 継続するかどうかの判定
            if (currentServerNo_ < serverData_.Count)
            {
                // 各サーバーの確認
                ServerConnectType();
            }
            else
            {
                // Reached once currentServerNo_ has passed the last entry, including when a failed
                // group's skip loop pushed it to Count.
                currentStep_ = TestStep.TEST_RESULT;

                CreateText("", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);

                // 結果出力
                ResultContentTest();
            }

            // A scrollbar size below 1 means the rows are taller than the view. Only then is the
            // value reset, to follow the newest rows as they are added.
            if(scrollbar_.size != 1)
            {
                scrollbar_.value = 0f;
            }
        }

        #region 結果 (C-3, WF-16, C-7, C-9)

        // 接続テスト結果画面を表示する
        public void ResultContentTest()
        {
            // Forces layout first so the rect height below includes rows created earlier in this
            // frame.
            Canvas.ForceUpdateCanvases();

            // 結果画面の最大縦幅を取得
            resultContentHeight_ = contentObj_.GetComponent<RectTransform>().rect.height;

            CreateText("■接続テスト結果", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);

            // 回線速度チェック
            string coloredText = "";
            string color;
            // Two thresholds split the measured Mbps into three bands. A value equal to
            // NetworkSpeedCheck[0] counts as slow, a value equal to NetworkSpeedCheck[1] counts as
            // normal, and anything above counts as fast.
            if (networkSpeed_ <= NetworkSpeedCheck[0])
            {
                // 低速
                color = "ff0000";
                coloredText += AddColorText("低速", color);
            }
            else if (networkSpeed_ <= NetworkSpeedCheck[1])
            {
                // 普通
                color = "0000ff";
                coloredText += AddColorText("普通", color);
            }
            else
            {
                // 快速
                color = "00ff00";
                coloredText += AddColorText("快速", color);
            }

            CreateText("回線速度は", coloredText, "です", TextType.TRIPLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);

            coloredText = RemoveColorText(coloredText, color);

            // エラーコードを基に成功か失敗か結果画面を表示する
            if (errorCodeList.Count == 0 && networkSpeed_ > NetworkSpeedCheck[0])
            {
                // A pass needs both an empty errorCodeList and a speed above the slow band. A slow
                // line alone makes the test fail even when every server answered.
                resultTestState_ = TestState.CLEAR;
                ResultSuccessTest();
            }
            else
            {
                // Failed covers any recorded server error or a slow result, including a speed of 0
                // reported by a failed download.
                resultTestState_ = TestState.FAILED;
                ResultFailedTest();
            }
        }

        // 成功時
        public void ResultSuccessTest()
        {
            progressText_.text = string.Format("接続テストを完了しました。");
            progressText_.fontStyle = FontStyle.Bold;

            CreateText("", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);
            CreateText("サーバーとの接続に問題がありませんでした。\nお使いのネットワークはXR CLOUDをプレイするにあたり、必要最低限のネットワーク条件を満たしております。", "", "", TextType.SINGLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);

            // The completion flag is set before SaveTestData runs and isFinished_ after it.
            completedTestFlag_ = true;
            SaveTestData();
            isFinished_ = true;
        }

        // 失敗時
        public void ResultFailedTest()
        {
            // 失敗報告
            LogButtonParam param = new LogButtonParam("FAQ", () => { Application.OpenURL(NetworkErrorFAQ); });
            ResultContentView("サーバーとの接続に問題があったため、ご使用になっているデバイスのネットワーク設定及び、「FAQ」をご確認ください。", param);
        }

        #endregion 結果 (C-3, WF-16, C-7, C-9)

        #region 各サーバー確認 (C-5B)

        /// <summary>
        /// 接続タイプを確認しサーバー確認を行う
        /// </summary>
        private void ServerConnectType()
        {
            // While testLogDotKeepFlag_ is false, the dot leader of the newest row is updated
            // through DotLeder on each call. Once a result has been written it is kept and
            // dotLeader is cleared instead.
            if (!testLogDotKeepFlag_)
            {
                DotLeder(GetDotText(contentObj_.transform.GetChild(contentObj_.transform.childCount - 1)));
            }
            else
            {
                dotLeader = "";
            }

            // This gate is what prevents two probes from running at once. It is cleared here and
            // set back to true only by the running coroutine or callback when that probe finishes.
            if (serverNonConnectFlag_)
            {
                serverNonConnectFlag_ = false;

                // debugFlag対応
                if (!TitleUi.debugFlag[int.Parse(serverData_[currentServerNo_].type) + 1])
                {
                    serverData_[currentServerNo_].address += "aaa";
                }

                // int.Parse throws on a non-numeric type. A number that matches no case starts no
                // probe and leaves the gate cleared.
                switch ((int.Parse(serverData_[currentServerNo_].type)))
                {
                    case (int)ServerTestType.NetworkSpeed:
                        ActionLogger.Message("SimpleController::ServerConnectType : Network Speed Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        NetworkSpeedTest();
                        break;
                    case (int)ServerTestType.MainWebServer:
                        ActionLogger.Message("SimpleController::ServerConnectType : Web Server Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectServerWebRequest(serverData_[currentServerNo_].address));
                        break;
                    case (int)ServerTestType.AppWebServer:
                        ActionLogger.Message("SimpleController::ServerConnectType : App Web Server Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectServerWebRequest(serverData_[currentServerNo_].address));
                        break;
                    case (int)ServerTestType.AppRTProxyServer:
                        ActionLogger.Message("SimpleController::ServerConnectType : App RealTime Proxy Server Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectAppRTServer(ConvertMrsType(serverData_[currentServerNo_].protocols)));
                        break;
                    case (int)ServerTestType.VoiceChatRTProxyServer:
                        ActionLogger.Message("SimpleController::ServerConnectType : VoiceChat RealTime Proxy Server Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectVoiceChatRTServer(ConvertMrs3Type(serverData_[currentServerNo_].protocols)));
                        break;
                    case (int)ServerTestType.AppRTServer:
                        ActionLogger.Message("SimpleController::ServerConnectType : App RealTime Proxy Server Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectAppRTServer(ConvertMrsType(serverData_[currentServerNo_].protocols)));
                        break;
                    case (int)ServerTestType.VoiceChatRTServer:
                        ActionLogger.Message("SimpleController::ServerConnectType : VoiceChat RealTime Server Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectVoiceChatRTServer(ConvertMrs3Type(serverData_[currentServerNo_].protocols)));
                        break;
                    case (int)ServerTestType.Hls:
                        // Flushes any deferred voice chat row texts before the HLS check runs.
                        // Delegates still null are skipped by the null-conditional call.
                        MRS_WS_Connected_SetVoiceChatRTServerText?.Invoke();
                        MRS_WS_Connected_SetVoiceChatRTServerResultText?.Invoke();
                        MRS_WS_Connected_SetVoiceChatRTProxyServerText?.Invoke();
                        MRS_WS_Connected_SetVoiceChatRTProxyServerResultText?.Invoke();

                        ActionLogger.Message("SimpleController::ServerConnectType : HLS Streaming URL Connect Test Exec");
                        ActionLogger.MessageFormat("SimpleController::ServerConnectType : Params : addr : {0} / ports : {1} / protocols : {2}", serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], serverData_[currentServerNo_].protocols);
                        StartCoroutine(ConnectServerWebRequest(serverData_[currentServerNo_].address));
                        break;
                }

            }
        }

        /// <summary>
        /// MrsConnectionTypeに変換する
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private Mrs.MrsConnectionType ConvertMrsType(string type)
        {
            // Tries enum values 0 through 6 and returns the first whose name equals the string
            // exactly, case included. For example "WS" matches only if an Mrs value named WS lies
            // in that range.
            for (int i = 0; i <= 6; i++)
            {
                Mrs.MrsConnectionType num = (Mrs.MrsConnectionType)i;
                if (num.ToString() == type)
                {
                    return num;
                }
            }
            // With no match, the enum's zero value is returned.
            return default(Mrs.MrsConnectionType);
        }

        private Mrs3.MrsConnectionType ConvertMrs3Type(string type)
        {
            // Same name lookup as ConvertMrsType but over the Mrs3 enum. Only the fallback
            // differs.
            for (int i = 0; i <= 6; i++)
            {
                Mrs3.MrsConnectionType num = (Mrs3.MrsConnectionType)i;
                if (num.ToString() == type)
                {
                    return num;
                }
            }
            // An unmatched name falls back to TCP, not to the zero value.
            return Mrs3.MrsConnectionType.TCP;
        }

        /// <summary>
        /// 回線スピードテスト
        /// </summary>
        private void NetworkSpeedTest()
        {
            // 回線スピードテスト開始文字列を生成、現在通信速度を取得
            if (contentObj_.transform.childCount == 1)//第１項目のトップしかないなら・・・
            {
                // A child count of 1 means only the list-download row exists, so the speed row is
                // created. Otherwise the newest existing row is reused.
                CreateText("回線スピードテスト", "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);// 回線スピードテスト
            }

            // DownloadSpeedTest restarts the same stopwatch again at its start, so the timing
            // actually begins there.
            stopwatch.Restart();
            StartCoroutine(DownloadSpeedTest(serverData_[currentServerNo_].address, (double bytes) =>
            {
                // The callback receives the rounded rate in Mbps, or 0 when the download failed.
                networkSpeed_ = (float)bytes;

                // ドット残りを文章に挿入
                int dotCount = 3 - dotLeader.Length;
                // Pads the leader to three dots. For example "." gets two more and becomes "...".
                // A leader already three or longer gets nothing, because dotCount is zero or
                // negative.
                for (int i = 0; i < dotCount; i++)
                {
                    dotLeader += ".";
                }

                // Only the final dots are written here. During the download, the result text shows
                // the live rate instead.
                GetDotText(contentObj_.transform.GetChild(contentObj_.transform.childCount - 1)).text = dotLeader;

                // 常に対象表示を最新の検証のサーバー項目に
                Text resultText = GetServerResultText(contentObj_.transform.childCount - 1);
                resultText.text = string.Empty;
                resultText.text += string.Format("{0}{1}", networkSpeed_, Mbps);

                // ログを取る
                string testLog = contentObj_.transform.GetChild(contentObj_.transform.childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text;
                // Assigns through the indexer, so textDataList must already hold an element at
                // index childCount - 1 or this throws.
                textDataList[contentObj_.transform.childCount - 1] = string.Format("{0}{1}{2}", testLog, dotLeader, resultText.text);

                // 送信データ退避
                sendResult.connectSpeed = string.Format("{0} {1}", networkSpeed_, Mbps);

                // Reopens the gate and, together with the index increment, moves ConnectServerTest
                // on to the next entry.
                serverNonConnectFlag_ = true;

                // Makes the next ServerConnectType clear dotLeader instead of driving the finished
                // row's dots.
                testLogDotKeepFlag_ = true;

                // The speed entry is never retried or grouped. The index advances even when the
                // download failed.
                currentServerNo_++;
            }));
        }

        /// <summary>
        /// ファイルのダウンロード　回線速度計測に使う
        /// </summary>
        /// <param name="url"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private IEnumerator DownloadSpeedTest(string url, System.Action<double> bytes)
        {
            // The coroutine polls once per frame until it calls the callback exactly once and
            // exits. The using block disposes the request on every exit path.
            ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : Start");

            // Resets the dot mode so the speed row's leader is driven while the download runs.
            testLogDotKeepFlag_ = false;
            stopwatch.Restart();
            using (var www = UnityWebRequest.Get(url))
            {
                var operation = www.SendWebRequest();

                while (true)
                {
                    // Checked every frame, before the download finishes. A false debugFlag[1]
                    // sends the test down this failure path even when the network is fine.
                    if (www.isHttpError || www.isNetworkError || !TitleUi.debugFlag[1])
                    {
                        // 失敗
                        Debug.LogError(www.error + ":通信速度測定失敗");
                        ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : Failed");

                        // Failure reports 0 Mbps to the callback.
                        bytes(0);

                        ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : End");
                        yield break;
                    }
                    else
                    {
                        // 成功
                        // ある程度時間が経ったら終了
                        if (stopwatch.Elapsed.TotalMilliseconds >= 10000)
                        {
                            // 計測終了
                            stopwatch.Stop();
                            ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : Success");

                            // The rate is bits over elapsed seconds, in megabits. For example
                            // 25,000,000 bytes after 10 s gives 25,000,000 × 8 / 1,000,000 = 200
                            // Mb, divided by 10 = 20 Mbps.
                            bytes(System.Math.Round(((double)www.downloadedBytes * 8 / 1000000) / stopwatch.Elapsed.TotalSeconds, 2));

                            ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : End");
                            yield break;
                        }
                        else if (operation.isDone)
                        {
                            stopwatch.Stop();
                            ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : Success");

                            // Same formula as the time cap, applied when the download completes
                            // before 10 seconds, so small files are measured over their actual
                            // duration.
                            bytes(System.Math.Round(((double)www.downloadedBytes * 8 / 1000000) / stopwatch.Elapsed.TotalSeconds, 2));

                            ActionLogger.Message("SimpleTestController::DownloadSpeedTest() : End");
                            yield break;
                        }
                        else
                        {
                            // 数値をリアルタイム表示更新
                            if (speedTestValue < 10)
                            {
                                // speedTestValue counts frames. Starting from 0 it climbs to 10,
                                // and the next frame updates the text and resets it, so the live
                                // value refreshes every 11th frame.
                                speedTestValue += 1;
                            }
                            else
                            {
                                // Same Mbps formula as the final result, using the bytes received
                                // so far.
                                double doubleValue = ((double)www.downloadedBytes * 8 / 1000000) / stopwatch.Elapsed.TotalSeconds;

                                Text serverResultText = GetServerResultText(contentObj_.transform.childCount - 1);
                                serverResultText.text = string.Empty;
                                serverResultText.text += string.Format("{0}{1}", System.Math.Round(doubleValue, 2), Mbps);
                                speedTestValue = 0;
                            }

                            // Waits one frame before polling the request again.
                            yield return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// サーバー項目を表示し、同じ種別のサーバー数を数える
        /// </summary>
        private void CountNumberServer()
        {
            // typeMaxCount_ of 0 means a new type group is starting. Only then is its row created
            // and the group size counted, so later entries of the same type share the row.
            if (typeMaxCount_ == 0)
            {
                CreateText(serverData_[currentServerNo_].name + "接続テスト", "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft, 1350, Mrs3.MrsConnectionType.None);
                testLogDotKeepFlag_ = false;

                // Counts matching type strings across the whole list, not just adjacent entries.
                // For types "1","2","2","3" at index 1 this gives 2.
                for (int i = 0; i < serverData_.Count; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_++;
                    }
                }
            }
        }

        /// <summary>
        /// ボイスチャットRTサーバー項目を表示し、同じ種別のサーバー数を数える
        /// </summary>
        /// <param name="_type"></param>
        private void CountNumberVoiceChatRTServer(Mrs3.MrsConnectionType _type)
        {
            if (typeMaxCount_ == 0)
            {
                // The label is stored instead of being passed to CreateText, and the row starts
                // with empty text. The MRU delegate in ConnectVoiceChatRTServer writes the label
                // later.
                VoiceChatRTServerLabel = serverData_[currentServerNo_].name + "接続テスト";
                // The connection type is passed to CreateText here, unlike CountNumberServer,
                // which passes None.
                CreateText(string.Empty, "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft, 1350, _type);
                testLogDotKeepFlag_ = false;

                for (int i = 0; i < serverData_.Count; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_++;
                    }
                }
            }
        }

        /// <summary>
        /// ボイスチャットRTプロキシサーバー項目を表示し、同じ種別のサーバー数を数える
        /// </summary>
        /// <param name="_type"></param>
        private void CountNumberVoiceChatRTProxyServer(Mrs3.MrsConnectionType _type)
        {
            if (typeMaxCount_ == 0)
            {
                // Proxy counterpart of CountNumberVoiceChatRTServer. It stores its own label,
                // which the WS delegate writes later.
                VoiceChatRTProxyServerLabel = serverData_[currentServerNo_].name + "接続テスト";
                CreateText(string.Empty, "", "", TextType.DOUBLE, 40, TextAnchor.UpperLeft, 1350, _type);
                testLogDotKeepFlag_ = false;

                for (int i = 0; i < serverData_.Count; i++)
                {
                    if (serverData_[i].type == serverData_[currentServerNo_].type)
                    {
                        typeMaxCount_++;
                    }
                }
            }
        }

        /// <summary>
        /// WebRequestにて生存確認を行う
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private IEnumerator ConnectServerWebRequest(string url)
        {
            ActionLogger.Message("SimpleTestController::ConnectServerWebRequest() : Start");

            // Must run before the request so that the group row exists and typeMaxCount_ is known
            // when the result is handled.
            CountNumberServer();

            // webrequest処理
            UnityWebRequest request = UnityWebRequest.Get(url);
            // The timeout is in seconds. A server silent for 5 seconds reaches the error branch.
            request.timeout = 5;  // 5秒タイムアウト
            yield return request.SendWebRequest();

            // エラー処理
            if (request.isHttpError || request.isNetworkError)
            {
                ActionLogger.Message("SimpleTestController::ConnectServerWebRequest() : Failed");

                Debug.LogError("UnityWebRequestError:" + request.error);

                // Strips the dot leader from the result text before appending the NG mark.
                Text serverResultText = GetServerResultText(contentObj_.transform.childCount - 1);
                serverResultText.text = serverResultText.text.Replace(".", "");
                serverResultText.text += ConnectTest(false);

                // エラーを格納
                errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].address,
                    GetErrorCode((Error_Code)int.Parse(serverData_[currentServerNo_].type), "text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type));

                serverNonConnectFlag_ = true;

                // The failure code is the entry's type number cast to Error_Code, and the error
                // text key is that type string appended to the key prefix. For example type "2"
                // gives Error_Code value 2 and key suffix "_2".
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)int.Parse(serverData_[currentServerNo_].type)).ToString()));

                // Skips the rest of the failed group by advancing while the current type equals
                // the failed one. For types "1","2","2","3", a failure at index 1 moves to index
                // 3. Hitting Count stops the loop before it indexes past the end.
                int j = int.Parse(serverData_[currentServerNo_].type);
                while (j == int.Parse(serverData_[currentServerNo_].type))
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

                // Clearing the counters lets the next group create its own row.
                typeCount_ = 0;
                typeMaxCount_ = 0;
            }
            // メインURL
            else
            {
                ActionLogger.Message("SimpleTestController::ConnectServerWebRequest() : Success");

                // Every success is recorded per entry, but the row shows OK only after all entries
                // of the type have succeeded.
                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));

                typeCount_++;
                if (typeCount_ == typeMaxCount_)
                {
                    // Reached when this success completes the group. For a group of 2, the first
                    // success leaves typeCount_ at 1 and takes the else branch, and the second
                    // reaches 2 and marks OK.
                    Text serverResultText = GetServerResultText(contentObj_.transform.childCount - 1);
                    serverResultText.text = serverResultText.text.Replace(".", "");
                    serverResultText.text += ConnectTest(true);

                    currentServerNo_++;
                    typeCount_ = 0;
                    typeMaxCount_ = 0;
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    // A partial group success moves to the next entry without touching the row or
                    // the counters.
                    currentServerNo_++;
                    serverNonConnectFlag_ = true;
                }
            }

            ActionLogger.Message("SimpleTestController::ConnectServerWebRequest() : End");
        }

        /// <summary>
        /// アプリRTにて生存確認を行う
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private IEnumerator ConnectAppRTServer(Mrs.MrsConnectionType type)
        {
            ActionLogger.Message("SimpleTestController::ConnectAppRTServer() : Start");

            CountNumberServer();

            // IWClient側接続処理
            Network.RealTime.PortData[] portData = new Network.RealTime.PortData[1]
            {
                new Network.RealTime.PortData
                {
                    // ushort.Parse throws on a non-numeric port or one above 65535.
                    port = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]),
                    type = type
                }
            };
            // The value is in milliseconds and is passed to IWClient's own connect call.
            const uint timeOut = 5000;	// IWClient側のタイムアウト
            IWClient.Instance.ConnectServer(portData, serverData_[currentServerNo_].address, timeOut);
            // The state is read from the first connection slot after the connect call, and the
            // WaitUntil below polls that same object.
            IWClient.ConnectionState iwClientConnectState = IWClient.Instance.connectionList[0]; // 接続ステート参照用

            // Waits frame by frame until the state leaves CONNECTING. Only FAILED and SUCCEEDED
            // are handled below.
            yield return new WaitUntil(() => (iwClientConnectState.state != Network.RealTime.RealtimeConst.CONNECTION_STATE.CONNECTING));

            // Same bookkeeping as the HTTP failure, plus resetting the port index.
            if (iwClientConnectState.state == Network.RealTime.RealtimeConst.CONNECTION_STATE.FAILED)
            {
                ActionLogger.Message("SimpleTestController::ConnectAppRTServer() : Failed");

                Text serverResultText = GetServerResultText(contentObj_.transform.childCount - 1);
                serverResultText.text = serverResultText.text.Replace(".", "");
                serverResultText.text += ConnectTest(false);

                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)int.Parse(serverData_[currentServerNo_].type)).ToString()));

                // The error is recorded only while no app RT group has fully succeeded in this
                // run.
                if (!appRTConnectFlag_)
                {
                    errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].address,
                    GetErrorCode((Error_Code)int.Parse(serverData_[currentServerNo_].type), "text_system_error_bm_" + serverData_[currentServerNo_].type), serverData_[currentServerNo_].type));
                }

                Debug.LogError("ServerConnectError:Address:" + serverData_[currentServerNo_].address + ",port:" + serverData_[currentServerNo_].ports[currentPortNo_]);

                serverNonConnectFlag_ = true;

                // Same skip of the remaining same-type entries as in ConnectServerWebRequest.
                int j = int.Parse(serverData_[currentServerNo_].type);
                while(j == int.Parse(serverData_[currentServerNo_].type))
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

                typeCount_ = 0;
                typeMaxCount_ = 0;
                // The next entry starts from its first port.
                currentPortNo_ = 0;
            }
            else if (iwClientConnectState.state == Network.RealTime.RealtimeConst.CONNECTION_STATE.SUCCEEDED)
            {
                ActionLogger.Message("SimpleTestController::ConnectAppRTServer() : Success");

                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));

                // ポート数の確認
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1)
                {
                    // The same entry runs again with its next port while the index stays put. For
                    // 3 ports the index goes 0, 1, 2, and only the success on index 2 counts
                    // toward the group.
                    currentPortNo_++;
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    // The entry counts as succeeded only after every one of its ports connected.
                    typeCount_++;

                    // Removes recorded app RT proxy errors after a full app RT success, so they do
                    // not fail the final verdict.
                    for (int i = 0; i < errorCodeList.Count; i++)
                    {
						// An enum's GetHashCode returns its underlying value, so this compares
						// against the type number as text, the same form stored in serverType.
						if (errorCodeList[i].serverType == ServerTestType.AppRTProxyServer.GetHashCode().ToString())
						{
							errorCodeList.RemoveAt(i);
						}
					}

					if (typeCount_ == typeMaxCount_)
					{
						Text serverResultText = GetServerResultText(contentObj_.transform.childCount - 1);
						serverResultText.text = serverResultText.text.Replace(".", "");
						serverResultText.text += ConnectTest(true);

						currentServerNo_++;
						typeCount_ = 0;
						typeMaxCount_ = 0;
						serverNonConnectFlag_ = true;
						// From here on, app RT failures in this run add no error entries.
						appRTConnectFlag_ = true;
					}
                    else
                    {
                        // A partial group success advances to the next entry and keeps the
                        // counters.
                        currentServerNo_++;
                        serverNonConnectFlag_ = true;
                    }

                    currentPortNo_ = 0;
                }
            }

            // Runs after every outcome, so the next real-time probe starts without this
            // connection.
            IWClient.Instance.Disconnect();

            ActionLogger.Message("SimpleTestController::ConnectAppRTServer() : End");
        }

        /// <summary>
        /// VoiceChatRTにて生存確認を行う
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private IEnumerator ConnectVoiceChatRTServer(Mrs3.MrsConnectionType type)
        {
            ActionLogger.Message("SimpleTestController::ConnectVoiceChatRTServer() : Start");

            // Only WS and MRU get a deferred label and a group row. Any other type runs the
            // connection without either.
            switch (type)
            {
                case Mrs3.MrsConnectionType.WS:
                    // The label is written later, from the Hls case, through this delegate.
                    MRS_WS_Connected_SetVoiceChatRTProxyServerText = () =>
                    {
                        SetSeverTypeText(VoiceChatRTProxyServerLabel ?? "", VoiceChatRTProxyServerTextText);
                    };

                    CountNumberVoiceChatRTProxyServer(type);
                    break;
                case Mrs3.MrsConnectionType.MRU:
                    MRS_WS_Connected_SetVoiceChatRTServerText = () =>
                    {
                        SetSeverTypeText(VoiceChatRTServerLabel ?? "", VoiceChatRTServerText);
                    };

                    CountNumberVoiceChatRTServer(type);
                    break;
            }

            // 変数定義
            ushort portNumber                 = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]);

            Delta.Core.Utility.MMVVServiceManager.ConnectionType connectType = Delta.Core.Utility.MMVVServiceManager.ConnectionType.None;

            // VoiceChat用接続情報
            cyvevik.ServerInfo[, ] addressList = new cyvevik.ServerInfo[, ]
            {
                    {
                        new cyvevik.ServerInfo(
                            serverData_[ currentServerNo_ ].address,//hlsの時は、addressとここの区別ができるようポート番号なしに修正
                            portNumber,
                            type
                        )
                    }
                };

            // サーバー情報登録
            Delta.Core.Utility.MMVVServiceManager.Instance.Login("ServerTestChara_UUID", "ServerTestRoom_UUID");
            // The fixed login IDs and the None connection type are used only for this probe.
            Delta.Core.Utility.MMVVServiceManager.Instance.SetServerInfos(connectType, addressList);
            // The channel name is built from the None type's name, matching the connectType used
            // for the server info.
            Delta.Core.Utility.MMVVServiceManager.Instance.Connect(connectType, Delta.Core.Utility.MMVVServiceManager.Instance.MakeChannelName(Delta.Core.Utility.MMVVServiceManager.ConnectionType.None.ToString()), true, null, null, null);
            // IsConnectVCServer measures its timeout from this restart.
            stopwatch.Restart();
            // The wait ends on either connection or timeout. The IsConnected check below tells the
            // two apart.
            yield return new WaitUntil(() => IsConnectVCServer(ServerTimeOut , connectType));

            // 切断処理
            if (!Delta.Core.Utility.MMVVServiceManager.Instance.IsConnected(connectType))
            {
                ActionLogger.Message("SimpleTestController::ConnectVoiceChatRTServer() : Failed");

                // The NG/OK choice inside these delegates reads MRU_WS_ConnectedResult when the
                // Hls case runs them. A failed row can therefore show OK if another voice chat
                // entry succeeded before then.
                switch (type)
                {
                    case Mrs3.MrsConnectionType.WS:
                        MRS_WS_Connected_SetVoiceChatRTProxyServerResultText = () =>
                        {
                            VoiceChatRTProxyServerResultText.text = VoiceChatRTProxyServerResultText.text.Replace(".", "");

                            VoiceChatRTProxyServerResultText.text += !MRU_WS_ConnectedResult ?
                                                           AddColorText("NG", "ff0000") :
                                                           AddColorText("OK", "0000ff");

                            VoiceChatRTProxyServerDotText.gameObject.SetActive(true);
                            VoiceChatRTProxyServerDotText.text = "...";
                        };

                        break;
                    case Mrs3.MrsConnectionType.MRU:
                        MRS_WS_Connected_SetVoiceChatRTServerResultText = () =>
                        {
                            VoiceChatRTServerResultText.text = VoiceChatRTServerResultText.text.Replace(".", "");

                            VoiceChatRTServerResultText.text += !MRU_WS_ConnectedResult ?
                                                     AddColorText("NG", "ff0000") :
                                                     AddColorText("OK", "0000ff");

                            VoiceChatRTServerDotText.gameObject.SetActive(true);
                            VoiceChatRTServerDotText.text = "...";
                        };

                        break;
                }

                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], ((Error_Code)int.Parse(serverData_[currentServerNo_].type)).ToString()));

                // Recorded only while no voice chat group has fully succeeded in this run.
                if (!vcRTConnectFlag_)
                {
                    errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].address,
                        GetErrorCode((Error_Code)int.Parse(serverData_[currentServerNo_].type), "text_system_error_bm_" + serverData_[currentServerNo_].type),
                        serverData_[currentServerNo_].type));

                }

                Debug.LogError("ServerConnectError:Address:" + serverData_[currentServerNo_].address + ",port:" + serverData_[currentServerNo_].ports[currentPortNo_]);

                serverNonConnectFlag_ = true;

                // Same skip of the remaining same-type entries as the other probes.
                int j = int.Parse(serverData_[currentServerNo_].type);
                while (j == int.Parse(serverData_[currentServerNo_].type))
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

                typeCount_ = 0;
                typeMaxCount_ = 0;
                currentPortNo_ = 0;
            }
            else
            {
                ActionLogger.Message("SimpleTestController::ConnectVoiceChatRTServer() : Success");

                sendResult.serverData.Add(new ResultServerData(serverData_[currentServerNo_].address, serverData_[currentServerNo_].ports[currentPortNo_], "OK"));

                // Advances through the entry's ports exactly as ConnectAppRTServer does.
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1)
                {
                    currentPortNo_++;
                    serverNonConnectFlag_ = true;
                }
                else
                {
                    // Set on the final port of any voice chat entry, whether or not the group is
                    // complete. This makes every later-invoked result delegate show OK.
                    MRU_WS_ConnectedResult = true;
                    typeCount_++;

                    // Success of either voice chat type clears errors recorded for both types.
                    for (int i = 0; i < errorCodeList.Count; i++)
                    {
                        if (errorCodeList[i].serverType == ServerTestType.VoiceChatRTProxyServer.GetHashCode().ToString() ||
                            errorCodeList[i].serverType == ServerTestType.VoiceChatRTServer.GetHashCode().ToString())
                        {
                            errorCodeList.RemoveAt(i);
                        }
                    }

                    // Group complete: the deferred OK/NG writer is stored, the counters are reset,
                    // and vcRTConnectFlag_ stops further voice chat errors.
                    if (typeCount_ == typeMaxCount_)
                    {
                        ConnectTest(type);

                        switch (type)
                        {
                            case Mrs3.MrsConnectionType.WS:
                                MRS_WS_Connected_SetVoiceChatRTProxyServerResultText = () =>
                                {
                                    VoiceChatRTProxyServerResultText.text = VoiceChatRTProxyServerResultText.text.Replace(".", "");

                                    VoiceChatRTProxyServerResultText.text += !MRU_WS_ConnectedResult ?
                                                                    AddColorText("NG", "ff0000") :
                                                                    AddColorText("OK", "0000ff");

                                    VoiceChatRTProxyServerDotText.gameObject.SetActive(true);
                                    VoiceChatRTProxyServerDotText.text = "...";
                                };
                                break;
                            case Mrs3.MrsConnectionType.MRU:
                                MRS_WS_Connected_SetVoiceChatRTServerResultText = () =>
                                {
                                    VoiceChatRTServerResultText.text = VoiceChatRTServerResultText.text.Replace(".", "");

                                    VoiceChatRTServerResultText.text += !MRU_WS_ConnectedResult ?
                                                                  AddColorText("NG", "ff0000") :
                                                                  AddColorText("OK", "0000ff");

                                    VoiceChatRTServerDotText.gameObject.SetActive(true);
                                    VoiceChatRTServerDotText.text = "...";
                                };
                                break;
                        }

                        currentServerNo_++;
                        typeCount_ = 0;
                        typeMaxCount_ = 0;
                        serverNonConnectFlag_ = true;
                        vcRTConnectFlag_ = true;
                    }
                    else
                    {
                        currentServerNo_++;
                        serverNonConnectFlag_ = true;
                    }

                    currentPortNo_ = 0;
                }
            }

            // テスト終了処理
            Delta.Core.Utility.MMVVServiceManager.Instance.Logout();
            // Logout and disconnect run after every outcome, so each voice chat probe starts from
            // a fresh session.
            Delta.Core.Utility.MMVVServiceManager.Instance.Disconnect(Delta.Core.Utility.MMVVServiceManager.ConnectionType.None, null);

            ActionLogger.Message("SimpleTestController::ConnectVoiceChatRTServer() : End");
        }

        /// <summary>
        /// ボイスチャットサーバーチェック
        /// </summary>
        /// <param name="timeOutMillSecond"></param>
        /// <param name="connectType"></param>
        /// <returns></returns>
        private bool IsConnectVCServer(int timeOutMillSecond , ConnectionType connectType)
        {
            // The timeout is in milliseconds on the shared stopwatch. Returning true on timeout
            // ends the WaitUntil even without a connection.
            if (stopwatch.Elapsed.TotalMilliseconds > timeOutMillSecond)
            {
                return true;
            }
            // A live connection on the given type also ends the wait.
            if (Delta.Core.Utility.MMVVServiceManager.Instance.IsConnected(connectType))
            {
                return true;
            }

            return false;
        }

        #endregion 各サーバー確認 (C-5B)

    }
}
