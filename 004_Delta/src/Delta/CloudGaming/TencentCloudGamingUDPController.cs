/*
 * Bridges the game and a local peer over UDP on the loopback address. Initialize binds a datagram
 * socket and starts a background thread that blocks on ReceiveFrom and parses each datagram as a
 * JSON object with type and message fields. The handling of each message is posted to the
 * SynchronizationContext captured at initialization, so Unity objects are touched only on that
 * context's thread. Outgoing messages use the same JSON shape and go to whichever endpoint last
 * sent a datagram. Separately, Update calls the close endpoint of the web API each time a
 * countdown reaches zero while AppConfig.TcgUserId is set, and ResetLifeTimer messages can set
 * that countdown. All socket, thread and timer state is static, so it is shared by every instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Title;
using Delta.Webview;
using IwSdk.Common;
using cyvevik;

namespace Delta.CloudGaming
{
    public class TencentCloudGamingUDPController : SingletonMonoBehaviour<TencentCloudGamingUDPController>
    {
        private const string UDP_HOST = "127.0.0.1";
        private const int UDP_PORT = 11001;
        /// <summary>
        /// The socket is bound to this endpoint, and remote starts out as the same endpoint.
        /// </summary>
        private static IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(UDP_HOST), UDP_PORT);
        /// <summary>
        /// ReceiveFrom overwrites remote with each sender's address, so every later SendTo goes
        /// back to the peer that wrote most recently.
        /// </summary>
        private static EndPoint remote = ipEndPoint;
        private static Socket udpSocket;
        private static Thread rcvThread;
        /// <summary>
        /// Set in Initialize from SynchronizationContext.Current. Initialize must therefore run on
        /// the main thread, otherwise the posted handlers would run elsewhere or Post would have no
        /// context to use.
        /// </summary>
        private static SynchronizationContext context;

        private const string URL_TCG_CLOSE = "/tcg_cloud_gaming/close";
        /// <summary>
        /// Seconds left before Update calls the close API; it counts down only while
        /// AppConfig.TcgUserId is non-empty. Example: after a ResetLifeTimer message of "300", the
        /// first call comes 300 seconds later and every later call comes 60 seconds after the
        /// previous one.
        /// </summary>
        private static float cloudGamingLifeTimer = 60;
        /// <summary>
        /// Selects where InputText goes: true sends it to WebviewControl, false sends it to
        /// InputFieldFocusObserve.
        /// </summary>
        public static bool IsWebViewSendMessage = false;

        #region JSON Constant

        /// <summary>
        /// Wire format for both directions; JsonUtility writes and reads it as
        /// {"type":...,"message":...}.
        /// </summary>
        [Serializable]
        public class TencentCloudGamingMessage
        {
            [SerializeField]
            public string type;

            [SerializeField]
            public string message;
        }

        #endregion

        public bool Initialize()
        {
            try
            {
                // The captured context is used later by OnReceiveMessage, so it must be stored
                // before the receive thread can deliver anything.
                context = SynchronizationContext.Current;
                udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // If the port is already in use, Bind throws, the catch returns false and no
                // receive thread is started.
                udpSocket.Bind(ipEndPoint);

                // The thread is started only after Bind succeeds, because its loop blocks on this
                // socket.
                rcvThread = new Thread(CustomDataChanelReceiveMessage);
                rcvThread.Start();

                Debug.Log("Print Data Cache Path : ");
                Debug.Log("Application.persistentDataPath : " + Application.persistentDataPath);
                Debug.Log("Application.temporaryCachePath : " + Application.temporaryCachePath);
                Debug.Log("ThreadFileLoaderManager.GetBinaryFilePath() : " + ThreadFileLoaderManager.GetBinaryFilePath());
                Debug.Log("ThreadFileLoaderManager.GetSettingFilePath() : " + ThreadFileLoaderManager.GetSettingFilePath());

                // 画面遷移してもインスタンス消さない
                DontDestroyOnLoad(this);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[TencentCloudGamingUDPController.Initialize] : {e}");
                return false;
            }
        }

        public void OnDestroy()
        {
            try
            {
                // Closing the socket makes a blocked ReceiveFrom on the worker thread throw.
                // Because udpSocket is then set to null, the loop exits either through
                // ObjectDisposedException or through its null check on the next pass.
                if (udpSocket != null)
                {
                    udpSocket.Close();
                }
                if (rcvThread != null)
                {
                    rcvThread.Abort();
                }

                udpSocket = null;
                rcvThread = null;
            }
            catch (Exception e)
            {
                Debug.LogError($"[TencentCloudGamingUDPController.OnDestroy] : {e}");
            }
        }


        private void Update()
        {
            // Without a TCG user id the timer is frozen, not reset, until LaunchParameter stores
            // an id.
            if (string.IsNullOrEmpty(AppConfig.TcgUserId))
            {
                return;
            }

            cloudGamingLifeTimer -= Time.deltaTime;
            if (cloudGamingLifeTimer <= 0)
            {
                // The timer is reset before the request is sent, so the close request repeats
                // every 60 seconds for as long as the user id stays set.
                cloudGamingLifeTimer = 60;
                if (!string.IsNullOrEmpty(AppConfig.TcgUserId))
                {
                    BaseRequestData requestData = new BaseRequestData();
                    requestData.AddField("tcg_user_id", AppConfig.TcgUserId);
                    // No callback is passed, so the response to the close request is ignored.
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        URL_TCG_CLOSE,
                        WebRequestManager.ReceiveType.Json,
                        requestData,
                        null
                        );
                    Debug.Log("Tcg終了APIを呼ぶ");
                }
            }
        }

        public void OnGUI()
        {
        }

        /// <summary>
        /// カスタムデータチャンネル送信
        /// </summary>
        /// <param name="message">メール文字列</param>
        public void CustomDataChanelSendMessage(string type, string message)
        {
            try
            {
                TencentCloudGamingMessage sendMessage = new TencentCloudGamingMessage
                {
                    type = type,
                    message = message
                };

                //json
                string jsonStr = JsonUtility.ToJson(sendMessage);

                //string型のdataをbyte型に変換
                byte[] sendBytes = Encoding.UTF8.GetBytes(jsonStr);

                // The datagram goes to remote, the last sender seen by the receive loop. If
                // Initialize has not run, udpSocket is null and the resulting exception is only
                // logged.
                udpSocket.SendTo(sendBytes, sendBytes.Length, SocketFlags.None, remote);
                // Message text for password-field focus is masked in the log.
                Debug.Log("[TencentCloudGamingUDPController.CustomDataChanelSendMessage] type : " + type + ", message : " + (type == "OnFocusInputField_Password" ? "***" : message));
            }
            catch (Exception e)
            {
                Debug.LogError($"[TencentCloudGamingUDPController.CustomDataChanelSendMessage] : {e}");
            }
        }

        /// <summary>
        /// 受信
        /// </summary>
        private void CustomDataChanelReceiveMessage()
        {
            while(true){
                // OnDestroy sets udpSocket to null, so this check ends the thread after the closed
                // socket throws something other than ObjectDisposedException.
                if (udpSocket == null)
                {
                    break;
                }
            try
                {
                    // 受信後文字列格納用変数マテリアルを定義
                    string rcvmsg = "";
                    // 受信データのDatagramパケット化
                    byte[] buffer = new byte[65536];
                    // A 65536-byte buffer is larger than any UDP datagram, so no message is cut
                    // short.
                    int bufLen = udpSocket.ReceiveFrom(buffer, ref remote);
                    // 受信したメッセージを文字列に変換(application/jsonのみに対応)
                    Interlocked.Exchange(ref rcvmsg, Encoding.UTF8.GetString(buffer, 0, bufLen));


                    // Called on the worker thread; OnReceiveMessage only parses and logs there and
                    // defers the real work to the captured context.
                    OnReceiveMessage(rcvmsg);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception e)
                {
                    // Any other error is logged and the loop goes on receiving.
                    Debug.LogError($"[TencentCloudGamingUDPController.CustomDataChanelReceiveMessage] : {e}");
                }
            }
        }

        private void OnReceiveMessage(string message)
        {
            // An empty datagram is dropped without a reply.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // 受信した文字列をシリアライズ
            TencentCloudGamingMessage revJson = JsonUtility.FromJson<TencentCloudGamingMessage>(message);
            // Received InputText content is masked in the log.
            Debug.Log("[TencentCloudGamingUDPController.CustomDataChanelReceiveMessage] type : " + revJson.type + ", message : " + (revJson.type == "InputText" ? "***" : revJson.message));

            // Post queues the switch on the main-thread context, so the Unity and manager calls
            // below run there and not on the receive thread.
            context.Post(_ =>
            {
                switch (revJson.type)
                {
                    case "CallbackMessage":
                        // Echoes the message back unchanged under the same type.
                        CustomDataChanelSendMessage("CallbackMessage", revJson.message);
                        break;
                    case "ResetLifeTimer":
                        // Overrides the countdown with the number of seconds sent; the next reset
                        // in Update goes back to 60.
                        cloudGamingLifeTimer = float.Parse(revJson.message);
                        break;
                    case "InputText":
                        Debug.Log($"[TencentCloudGamingUDPController.CustomDataChanelReceiveMessage] InputText IsWebView : {IsWebViewSendMessage}");
                        if (IsWebViewSendMessage)
                        {
                            SingletonMonoBehaviour<WebviewControl>.Instance.InputAction(revJson.message);
                        }
                        else
                        {
                            SingletonMonoBehaviour<InputFieldFocusObserve>.Instance.InputFieldText(revJson.message);
                        }
                        break;
                    case "LaunchParameters":
                        LaunchParameter(revJson.message);
                        break;
                    case "ShowToastMessage":
                        // Skipped silently when no ToastMessageManager instance exists.
                        if (SingletonMonoBehaviour<ToastMessageManager>.HasInstance)
                        {
                            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(revJson.message, 10.0f);
                        }
                        break;
                    case "WindowClosing":
                        WindowClosing();
                        break;
                    default:
                        Debug.Log("[TencentCloudGamingUDPController.CustomDataChanelReceiveMessage] Type Not Found.");
                        break;
                }
            }, null);
        }

        /// <summary>
        /// 起動パラメータ
        /// </summary>
        /// <param name="parameters">起動パラメータ</param>
        private void LaunchParameter(string parameters)
        {
            Debug.Log("[TencentCloudGamingUDPController.LaunchParameter] parameters : " + parameters);
            // Removes every trailing slash, then every CR and LF anywhere in the string.
            parameters = parameters.TrimEnd('/');
            //  改行除去
            parameters = parameters.Replace("\n", "").Replace("\r", "");

            // Input that does not start with the deep-link scheme (compared ignoring case) is
            // ignored and gets no Success reply.
            if (!parameters.StartsWith(Ui.Common.UniversalDeepLinkManager.URLScheme, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            //  クエリパラメータ直接処理
            var query = UniversalDeepLinkManager.DecodeQueryParameters(new Uri(parameters));
            foreach (var pair in query)
            {
                // Each query pair is stored in UniversalDeepLinkManager, where the lookups below
                // read it back.
                UniversalDeepLinkManager.SetParameter(pair.Key, pair.Value);
                Debug.Log("[TencentCloudGamingUDPController.LaunchParameter] key : " + pair.Key + ", value : " + pair.Value);
            }

            //  別アカウントの場合は、ログインからやり直しなので、状態を巻き戻す
            if (string.IsNullOrWhiteSpace(AppConfig.TcgUserId)
               || AppConfig.TcgUserId != UniversalDeepLinkManager.GetParameter("tcg_user_id"))
            {
                // This runs before TcgUserId is overwritten, so the comparison sees the previous
                // id. A launch with no stored id always clears.
                TitleUi.ClearDeviceQuick();
            }
            //  Tcg起動のため、TCG_USER_IDを記録しておく
            AppConfig.TcgUserId = UniversalDeepLinkManager.GetParameter("tcg_user_id");
            // Recomputed on every launch message, so a later message without mobile set to "2"
            // turns the joystick off.
            AppConfig.CloudJoystick = AppConfig.IsCloudGaming && UniversalDeepLinkManager.GetParameter("mobile") == "2";


            // An "ec" parameter takes the direct-link path. Otherwise only the title screen's
            // maintenance state is refreshed, and only if a TitleUi exists.
            if (UniversalDeepLinkManager.IsExistsKey("ec"))
            {
                SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.DirectLinkExec();
            }
            else
            {
                if (TitleUi.HasInstance)
                {
                    TitleUi.Instance.UpdateMaintenance();
                }
            }
            // The Success reply is sent only after the parameters have been applied.
            CustomDataChanelSendMessage("LaunchParameters", "Success");
        }

        /// <summary>
        /// ウィンドウクローズ
        /// </summary>
        private void WindowClosing()
        {
            MMVVEngine.EndMicDevice();
        }
    }
}
