/*
 * Runs an automatic connection test against a downloaded list of servers and reports the result to
 * the title screen. GetServerList downloads the list, SuccessGetServer drops its first entry, and
 * ConnectServerTest then either starts the next check or finishes with ResultContentTest.
 * ServerConnectType starts one coroutine per entry, and serverNonConnectFlag_ keeps only one check
 * in flight. Each coroutine advances currentServerNo_, currentPortNo_ and the per-type counters
 * typeCount_ and typeMaxCount_, and records failures in errorCodeList. An empty errorCodeList at
 * the end means success; otherwise a failure popup lets the user continue anyway.
 */
using System.Collections;
using Delta.Core.Utility;
using Delta.Network.FileDownload;
using Delta.Network.RealTime;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;
using static Mrs;
using Delta.Network.Protocol.Common;
using System.Linq;
using Delta.Network.Protocol.Response.Common;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Delta.Ui.Common.NetworkTest
{
    public class AutoTestController : BenchmarkBase
    {
        #region Fields
        /// <summary>
        /// Width passed to every CreateText call that fills the failure popup.
        /// </summary>
        private const float POPUP_TEXT_WIDTH = 940f;

        #endregion

        #region 自動起動時の通信テスト

        /// <summary>
        /// Set to true when every server passed, or when the user presses the accept button on the
        /// failure popup.
        /// </summary>
        public bool testClearFlag;

        /// <summary>
        /// テスト情報を残さないための初期化
        /// </summary>
        public override void ClearInfo()
        {
            // Clears the results and counters of a previous run so a new run starts at the first
            // server, with no AppRT or voice chat group marked as passed.
            csvDatas.Clear();
            errorCodeList.Clear();
            currentServerNo_ = 0;
            appRTConnectFlag_ = false;
            vcRTConnectFlag_ = false;
            currentTestType_ = TestType.AUTO;
            currentStep_ = TestStep.GET_SERVER;
            dotLeader = "";
        }

        /// <summary>
        /// 最新のサーバーリストを再取得する処理
        /// </summary>
        public override void GetServerList()
        {
            // The stopwatch runs from here until ResultContentTest, so the logged time covers both
            // the list download and every server check.
            timer.Restart();
            // debugFlag[0] only selects which list file is requested; the other entries of
            // debugFlag are indexed by server type in ServerConnectType.
            if (!TitleUi.debugFlag[0])
                StartCoroutine(DownloadServerList($"{GetServerUrl}{Delta.Network.WebRequest.WebRequestManager.URLtype}aaaa.csv"));
            else
                StartCoroutine(DownloadServerList($"{GetServerUrl}{Delta.Network.WebRequest.WebRequestManager.URLtype}.csv"));
        }

        /// <summary>
        /// サーバーリスト上での比較
        /// </summary>
        public override void ConnectServerTest()
        {
            // currentServerNo_ only moves forward inside the connection coroutines, so once it
            // reaches the list length every entry has been handled or skipped and the run ends.
            if (currentServerNo_ < serverData_.Count)
                ServerConnectType();
            else
                ResultContentTest();
        }

        /// <summary>
        /// テスト完了
        /// </summary>
        public void ResultContentTest()
        {
            timer.Stop();
            currentStep_ = TestStep.TEST_RESULT;
            // Logs the elapsed time rounded to two decimals, e.g. 12.3456 s is logged as
            // "testTime:12.35s".
            UnityEngine.Debug.Log($"testTime:{Math.Round(timer.Elapsed.TotalSeconds, 2)}s");

            // A run passes only when no error remains in errorCodeList, including after the RT
            // checks have removed errors from earlier ports.
            if (errorCodeList.Count == 0)
                ResultSuccessTest();
            else
                ResultFailedTest();
        }

        /// <summary>
        /// すべてのサーバーが問題なかった場合
        /// </summary>
        public void ResultSuccessTest()
        {
            resultTestState_ = TestState.CLEAR;
            testClearFlag = true;
            // When the app was launched with an event code, the title screen is not told that the
            // test ended.
            if (!UniversalDeepLinkManager.IsLaunchWithEventCode)
                TitleUi.EndAutoTest(true);
        }

        /// <summary>
        /// サーバーに接続中に失敗した場合
        /// </summary>
        public void ResultFailedTest()
        {
            resultTestState_ = TestState.FAILED;

            // The popup gets a FAQ button, a close or return button and an accept button, set up
            // below and passed to Initialize in that order.
            var obj = (AutoTestFailedPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AutoTestFailedPopup", true, false);

            AutoTestFailedPopup.Param param1 = new AutoTestFailedPopup.Param(
                "FAQ",
                () => Application.OpenURL(NetworkErrorFAQ),
                false);

            AutoTestFailedPopup.Param param3 = null;
            // When launched with an event code, the second button ends loading and returns to the
            // title. Otherwise it only closes the popup, and the title screen is told at once that
            // the test failed.
            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                param3 = new AutoTestFailedPopup.Param(
                    "タイトルへ戻る",
                    () =>
                    {
                        SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
                        SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                    },
                    true);
            }
            else
            {
                param3 = new AutoTestFailedPopup.Param(
                    "閉じる",
                    null,
                    true);
                TitleUi.EndAutoTest(false);
            }

            // Accepting lets the user go on despite the failure: it sets testClearFlag and reports
            // success to the title screen, unless launched with an event code.
            AutoTestFailedPopup.Param param4 = new AutoTestFailedPopup.Param(
                "承諾",
                () =>
                {
                    testClearFlag = true;
                    if (!UniversalDeepLinkManager.IsLaunchWithEventCode)
                        TitleUi.EndAutoTest(true);
                },
                true);

            // contentObj_ is pointed at the popup's content object before the two CreateText calls
            // below.
            contentObj_ = obj.contentObj;
            // The message quotes param3.title, so it names whichever close button was chosen
            // above.
            CreateText($"サーバーとの接続に問題があったため、ご使用になっているデバイスのネットワーク設定及び、「FAQ」をご確認ください。また、「{param3.title}」を押下し、「接続テスト」をお試しください。", "", "", TextType.SINGLE, 30, TextAnchor.UpperLeft, POPUP_TEXT_WIDTH, Mrs3.MrsConnectionType.None);
            CreateText("\n通信エラーの発生の恐れがありますが、XR CLOUDの利用を希望する場合は、「承諾」のボタンを押下してください。", "", "", TextType.SINGLE, 30, TextAnchor.UpperLeft, POPUP_TEXT_WIDTH, Mrs3.MrsConnectionType.None);

            obj?.Initialize("通信エラー", param1, param3, param4);
        }

        public override void FailedGetServer()
        {
            ResultFailedTest();
        }

        public override void SuccessGetServer()
        {
            // The first entry of the downloaded list is dropped before any server is checked, so
            // server checks start from the second row.
            serverData_.RemoveAt(0);
            currentStep_ = TestStep.SERVER_CHECK;
        }

        private void ServerConnectType()
        {
            // serverNonConnectFlag_ is cleared before a coroutine starts, and each coroutine
            // result branch sets it back to true. Repeated calls therefore start nothing while a
            // check is still running.
            if (serverNonConnectFlag_)
            {
                serverNonConnectFlag_ = false;
                // The flag index is the server type plus one, because debugFlag[0] belongs to the
                // server list download. When that flag is false, a fixed suffix is appended to the
                // stored address.
                if (!TitleUi.debugFlag[int.Parse(serverData_[currentServerNo_].type) + 1])
                {
                    serverData_[currentServerNo_].address += "aaa";
                }

                // typeMaxCount_ is 0 at the start of each group, and is then set to the number of
                // list entries with the current type. Example: with types [0, 0, 2] at index 0 it
                // becomes 2, so the type-0 group passes after two successful entries.
                if (typeMaxCount_ == 0)
                {
                    testLogDotKeepFlag_ = false;

                    for (int i = 0; i < serverData_.Count; i++)
                    {
                        if (serverData_[i].type == serverData_[currentServerNo_].type)
                        {
                            typeMaxCount_++;
                        }
                    }
                }

                // Auth, asset download and game server entries are checked with an HTTP GET. AppRT
                // entries are checked through IWClient, and voice chat entries through
                // MMVVServiceManager, each with the entry's protocol name converted to a
                // connection type.
                switch (int.Parse(serverData_[currentServerNo_].type))
                {
                    case (int)ServerTestType.AccountAuthServer:
                        StartCoroutine(ConnectServerWebRequest($"{serverData_[currentServerNo_].address}"));
                        break;

                    case (int)ServerTestType.AssetDownload:
                        StartCoroutine(ConnectServerWebRequest($"{serverData_[currentServerNo_].address}"));
                        break;

                    case (int)ServerTestType.AppRTProxyServer:
                        StartCoroutine(ConnectAppRTServer(ConvertMrsType(serverData_[currentServerNo_].protocols)));
                        break;

                    case (int)ServerTestType.VoiceChatRTProxyServer:
                        StartCoroutine(ConnectVoiceChatRTServer(ConvertMrs3Type(serverData_[currentServerNo_].protocols)));
                        break;

                    case (int)ServerTestType.AppRTSignalingServer:
                        StartCoroutine(ConnectAppRTServer(ConvertMrsType(serverData_[currentServerNo_].protocols)));
                        break;

                    case (int)ServerTestType.VoiceChatRTSignalingServer:
                        StartCoroutine(ConnectVoiceChatRTServer(ConvertMrs3Type(serverData_[currentServerNo_].protocols)));
                        break;

                    case (int)ServerTestType.GameServer:
                        StartCoroutine(ConnectServerWebRequest($"{serverData_[currentServerNo_].address}"));
                        break;
                }
            }
        }

        private Mrs.MrsConnectionType ConvertMrsType(string type)
        {
            // Compares the protocol string with the names of enum values 0 to 6. Example: "TCP"
            // returns the value whose name is TCP. An unmatched string returns value 0.
            for (int i = 0; i <= 6; i++)
            {
                Mrs.MrsConnectionType protocol = (Mrs.MrsConnectionType)i;
                if (protocol.ToString() == type)
                    return protocol;
            }

            return (Mrs.MrsConnectionType)0;
        }

        private Mrs3.MrsConnectionType ConvertMrs3Type(string type)
        {
            for (int i = 0; i <= 6; i++)
            {
                Mrs3.MrsConnectionType protocol = (Mrs3.MrsConnectionType)i;
                if (protocol.ToString() == type)
                    return protocol;
            }

            // Unlike ConvertMrsType, an unmatched name falls back to TCP by name, not by value 0.
            return Mrs3.MrsConnectionType.TCP;
        }

        IEnumerator ConnectServerWebRequest(string url)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            // UnityWebRequest timeout is in seconds, so each HTTP check waits at most 5 s.
            request.timeout = 5;
            yield return request.SendWebRequest();

            // Both HTTP status errors and network errors count as a failure of the current entry.
            if (request.isHttpError || request.isNetworkError)
            {
                UnityEngine.Debug.Log("UnityWebRequestError:" + request.error);
                connectFlag_.Add(false);
                // The error text key is built from the type number, e.g. type "2" gives
                // "text_system_error_bm_2".
                errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].address,
                                                                GetErrorCode((Error_Code)int.Parse(serverData_[currentServerNo_].type), $"text_system_error_bm_{serverData_[currentServerNo_].type}"),
                                                                serverData_[currentServerNo_].type));
                serverNonConnectFlag_ = true;

                var type = int.Parse(serverData_[currentServerNo_].type);
                // After a failure, the rest of the group is skipped: the index moves past each
                // following entry with the same type. Example: types [0, 0, 2] failing at index 0
                // ends at index 2.
                while (type == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                            break;
                    }
                }
                typeCount_ = 0;
                typeMaxCount_ = 0;
            }
            else
            {
                // A success only records connectFlag_ true once the number of successes equals the
                // group size found in ServerConnectType; before that it just moves to the next
                // entry.
                typeCount_++;

                if (typeCount_ == typeMaxCount_)
                {
                    currentServerNo_++;
                    typeCount_ = 0;
                    typeMaxCount_ = 0;
                    serverNonConnectFlag_ = true;
                    connectFlag_.Add(true);
                }
                else
                {
                    currentServerNo_++;
                    serverNonConnectFlag_ = true;
                }
            }
        }

        IEnumerator ConnectAppRTServer(Mrs.MrsConnectionType type)
        {
            //接続テスト対象のサーバーの情報
            PortData[] portdata = new PortData[1] {new PortData
                {
                    // Only one port, the one at currentPortNo_, is tested per connection. The
                    // other ports are tried by later calls as currentPortNo_ advances.
                    port = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]),
                    type = type
                }};

            IWClient.Instance.ConnectServer(portdata, serverData_[currentServerNo_].address, 5000u);

            // Only the first entry of IWClient's connection list is watched, so the wait below
            // depends on that slot belonging to this connection.
            IWClient.ConnectionState state = IWClient.Instance.connectionList[0];

            //接続完了するまで待っている
            yield return new WaitUntil(() => state.state != RealtimeConst.CONNECTION_STATE.CONNECTING);

            // An AppRT failure is only recorded as an error while no AppRT group has fully passed;
            // after appRTConnectFlag_ is set, later failures add only connectFlag_ false.
            if (state.state == RealtimeConst.CONNECTION_STATE.FAILED) //接続に失敗した場合
            {
                connectFlag_.Add(false);

                serverNonConnectFlag_ = true;

                if (!appRTConnectFlag_)
                {
                    errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].address,
                                                                    GetErrorCode((Error_Code)int.Parse(serverData_[currentServerNo_].type), $"text_system_error_bm_{serverData_[currentServerNo_].type}"),
                                                                    serverData_[currentServerNo_].type));
                }

                var type2 = int.Parse(serverData_[currentServerNo_].type);
                while (type2 == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                            break;
                    }
                }
                typeCount_ = 0;
                typeMaxCount_ = 0;
                currentPortNo_ = 0;
            }
            else if (state.state == RealtimeConst.CONNECTION_STATE.SUCCEEDED) //接続成功した場合
            {
                //連番確認
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1) //まだ未確認のポートがあるか
                {
                    currentPortNo_++; //次のポートの確認
                    serverNonConnectFlag_ = true;
                }
                else //全ポート確認済み
                {
                    typeCount_++;

                    //エラーリストに前のポートで失敗したリストを削除
                    for (int i = 0; i < errorCodeList.Count; i++)
                    {
                        // Error entries whose serverType equals the AppRT proxy type's code string
                        // are removed once all ports of an entry have connected.
                        if (errorCodeList[i].serverType == ServerTestType.AppRTProxyServer.GetHashCode().ToString())
                            errorCodeList.RemoveAt(i);
                    }

                    if (typeCount_ == typeMaxCount_)
                    {
                        currentServerNo_++;
                        typeCount_ = 0;
                        typeMaxCount_ = 0;
                        serverNonConnectFlag_ = true;
                        appRTConnectFlag_ = true;
                        connectFlag_.Add(true);
                    }
                    else
                    {
                        currentServerNo_++;
                        serverNonConnectFlag_ = true;
                    }
                    // The port index is reset to 0 so the next entry starts from its first port.
                    currentPortNo_ = 0;
                }
            }

            //切断する
            IWClient.Instance.Disconnect();
        }

        IEnumerator ConnectVoiceChatRTServer(Mrs3.MrsConnectionType type)
        {
            //テスト対象のサーバー
            ushort port = ushort.Parse(serverData_[currentServerNo_].ports[currentPortNo_]);

            // The same None connection type is used for the server info, Connect, IsConnected and
            // Disconnect, so they all refer to the same channel.
            var connectType = MMVVServiceManager.ConnectionType.None;
            var serverInfo = new cyvevik.ServerInfo[1, 1];
            serverInfo[0, 0] = new cyvevik.ServerInfo(serverData_[currentServerNo_].address, port, type);

            //初期化
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Login("ServerTestChara_UUID", "ServerTestRoom_UUID");
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(connectType, serverInfo);
            //接続開始
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(connectType, SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName($"{MMVVServiceManager.ConnectionType.None.ToString()}"), true);

            // The stopwatch is restarted right after Connect, so IsConnectVCServer measures the
            // timeout from this attempt only.
            stopwatch.Restart();

            //接続完了するまで待ってもらう
            yield return new WaitUntil(() => IsConnectVCServer(ServerTimeOut, connectType));

            // The wait also ends on timeout, so connection state is checked again here to tell a
            // timeout apart from a connection.
            if (!SingletonMonoBehaviour<MMVVServiceManager>.Instance.IsConnected(connectType)) //接続に失敗した場合
            {
                connectFlag_.Add(false);

                serverNonConnectFlag_ = true;

                // As with AppRT, a voice chat failure becomes an error only while no voice chat
                // group has fully passed.
                if (!vcRTConnectFlag_)
                {
                    errorCodeList.Add(new ErrorData(serverData_[currentServerNo_].name, serverData_[currentServerNo_].address,
                                                                    GetErrorCode((Error_Code)int.Parse(serverData_[currentServerNo_].type), $"text_system_error_bm_{serverData_[currentServerNo_].type}"),
                                                                    serverData_[currentServerNo_].type));
                }

                var type2 = int.Parse(serverData_[currentServerNo_].type);
                while (type2 == int.Parse(serverData_[currentServerNo_].type))
                {
                    if (currentServerNo_ <= serverData_.Count)
                    {
                        currentServerNo_++;

                        if (serverData_.Count == currentServerNo_)
                            break;
                    }
                }
                typeCount_ = 0;
                typeMaxCount_ = 0;
                currentPortNo_ = 0;
            }
            else //接続に成功した場合
            {
                if (currentPortNo_ < serverData_[currentServerNo_].ports.Length - 1) //まだ未確認のポートがあるか
                {
                    currentPortNo_++; //次のポートの確認
                    serverNonConnectFlag_ = true;
                }
                else //全ポート確認済み
                {
                    typeCount_++;

                    //エラーリストに前のポートで失敗したリストを削除
                    for (int i = 0; i < errorCodeList.Count; i++)
                    {
                        if (errorCodeList[i].serverType == ServerTestType.VoiceChatRTProxyServer.GetHashCode().ToString())
                            errorCodeList.RemoveAt(i);
                    }

                    if (typeCount_ == typeMaxCount_)
                    {
                        currentServerNo_++;
                        typeCount_ = 0;
                        typeMaxCount_ = 0;
                        serverNonConnectFlag_ = true;
                        vcRTConnectFlag_ = true;
                        connectFlag_.Add(true);
                    }
                    else
                    {
                        currentServerNo_++;
                        serverNonConnectFlag_ = true;
                    }
                    currentPortNo_ = 0;
                }
            }

            // Logout and Disconnect run after every attempt so the next port or entry starts from
            // a fresh login.
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.None, null);
        }

        bool IsConnectVCServer(int timeOutMillSecond, Delta.Core.Utility.MMVVServiceManager.ConnectionType connectType)
        {
            // Returns true once the attempt exceeds the time limit or the service reports a
            // connection. Example: with a limit of 3000 it returns true after more than 3000 ms
            // even if not connected.
            if (stopwatch.Elapsed.TotalMilliseconds > timeOutMillSecond)
                return true;

            if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.IsConnected(connectType))
                return true;

            return false;
        }
        #endregion

        #region Field

        /// <summary>
        /// One entry is added per group result or per failed attempt: true when a whole type group
        /// passed, false for each failure.
        /// </summary>
        List<bool> connectFlag_ = new List<bool>();
        /// <summary>
        /// Measures the whole run from GetServerList to ResultContentTest, which logs it.
        /// </summary>
        protected Stopwatch timer = new Stopwatch();

        #endregion
    }
}
