/*
 * Applies voice-chat debug commands on this client and builds, sends and shows a text report of
 * voice and video state. Request either switches one MMVVEngineManager setting off or restores
 * them all, then shows a toast. For GetInfo it instead builds a report with GetDebugInfo and sends
 * it through the self avatar's RPC to from_uuid. OutDebugInfo takes a report, keeps it in the
 * static debugInfo_ and shows it. ShowDebugInfo reopens the last report, and ClearDebugInfo
 * forgets it.
 */
using System.Text;
using UnityEngine;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using cyvevik;

namespace Delta.Core.Utility
{
    public class VoiceChatDebugger
    {
        /// <summary>
        /// Off undoes the four switches that follow it, each of which turns one feature off, and
        /// GetInfo asks for the report.
        /// </summary>
        public enum DebugId
        {
            Off = 0,
            EchoCancel = 1,
            NoiseCancel = 2,
            SendThres = 3,
            RecvThres = 4,
            GetInfo = 5,
        };

        /// <summary>
        /// Holds the last report passed to OutDebugInfo; null means none is kept, and then
        /// ShowDebugInfo does nothing.
        /// </summary>
        private static string debugInfo_;

        public static void Request(string from_uuid, DebugId debugId)
        {
            var self_avater = NetworkPlayerManager.Instance.SelfAvatar;
            // Without a self avatar, every command is ignored, including those that only change
            // local settings.
            if (self_avater != null)
            {
                switch (debugId)
                {
                    case DebugId.Off:
                        {
                            // Echo cancelling and noise suppression are put back through
                            // AppConfig, while the two thresholds are simply set to true.
                            AppConfig.Instance.RestoreEchoCanceller();
                            AppConfig.Instance.RestoreNoiseSuppression();
                            MMVVEngineManager.Instance.sendThresholdEnabled = true;
                            MMVVEngineManager.Instance.recvThresholdEnabled = true;
                            ToastMessageManager.Instance.Show(string.Format("VC Debug : 解除"), 3.0f);
                        }
                        break;
                    case DebugId.EchoCancel:
                        {
                            // Each of these cases only ever turns its feature off. The toast reads
                            // the value back after the assignment, so it shows what the engine now
                            // reports.
                            MMVVEngineManager.Instance.echoCancellerEnabled = false;
                            ToastMessageManager.Instance.Show(string.Format("VC Debug : エコーキャンセル = {0}", MMVVEngineManager.Instance.echoCancellerEnabled ? "ON" : "OFF"), 3.0f);
                        }
                        break;
                    case DebugId.NoiseCancel:
                        {
                            MMVVEngineManager.Instance.enableNoiseSuppression = false;
                            ToastMessageManager.Instance.Show(string.Format("VC Debug : ノイズキャンセル = {0}", MMVVEngineManager.Instance.enableNoiseSuppression ? "ON" : "OFF"), 3.0f);
                        }
                        break;
                    case DebugId.SendThres:
                        {
                            MMVVEngineManager.Instance.sendThresholdEnabled = false;
                            ToastMessageManager.Instance.Show(string.Format("VC Debug : 送信閾値判定 = {0}", MMVVEngineManager.Instance.sendThresholdEnabled ? "ON" : "OFF"), 3.0f);
                        }
                        break;
                    case DebugId.RecvThres:
                        {
                            MMVVEngineManager.Instance.recvThresholdEnabled = false;
                            ToastMessageManager.Instance.Show(string.Format("VC Debug : 受信閾値判定 = {0}", MMVVEngineManager.Instance.recvThresholdEnabled ? "ON" : "OFF"), 3.0f);
                        }
                        break;
                    case DebugId.GetInfo:
                        {
                            string debugInfo = GetDebugInfo();
                            // The report goes to the requester's uuid and is not shown locally.
                            self_avater.RpcSend_VoiceChatDebug_Info(from_uuid, debugInfo);
                        }
                        break;
                }
            }
        }

        public static void OutDebugInfo(string debugInfo)
        {
            debugInfo_ = debugInfo;
            // The report is logged and stored before the popup opens, so ShowDebugInfo can show it
            // again later.
            ActionLogger.MessageFormat("VoiceChatDebugInto : \n{0}" , debugInfo);
            ToastMessageManager.Instance.Show(string.Format("VC Debug : デバッグ情報取得"), 3.0f);
            ShowDebugInfo();
        }

        public static void ShowDebugInfo()
        {
            if(debugInfo_ != null)
            {
                // The header gives the report's size in UTF-8 bytes, which exceeds the character
                // count when the text holds non-ASCII characters.
                string debugInfo = string.Format("DebugInfoSize: {0}\n{1}", Encoding.UTF8.GetByteCount(debugInfo_), debugInfo_);
                var popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_Text", true, false);
                popup.Initialize("デバッグ情報", debugInfo, null, null, true);
            }
        }

        public static void ClearDebugInfo()
        {
            debugInfo_ = null;
        }

        public static string GetDebugInfo()
        {
            // The report is built by string concatenation. If no transmitting engine or engine
            // table is found, only the opening and closing lines are returned.
            string info = "";
            info += "===== Voice Chat Debug Information =====\n";
            // The engine for the connection type now transmitting supplies the single-engine
            // fields; allEngines is walked afterwards to build the per-connection table.
            var id = MMVVServiceManager.Instance.GetConnectionTypeOfTransmitting();
            var engine = MMVVServiceManager.Instance.GetMMVVEngine(id);
            var allEngines = MMVVEngineManager.Instance.mmvvEngines;
            if (engine != null && allEngines != null)
            {
                info += string.Format("ProjectId: {0}\n", AppConfig.projectId.ToString());
                info += string.Format("Connect: {0}\n", Delta.Network.WebRequest.WebRequestManager.URLtype.ToString());
                info += string.Format("appRoomId: {0}\n", engine.appRoomId);
                // userId falls back to an empty string when any link in the chain to characterUuid
                // is null.
                info += string.Format("userId: {0}\n", Delta.Avatar.UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
                info += "=====\n";
                info += string.Format("TargetFrameRate: {0}\n", Application.targetFrameRate);
                // Ping is multiplied by 1000 and printed with four decimals.
                info += string.Format("Ping = {0:0.0000}\n", IWClient.Instance.Ping * 1000.0d);
                info += "=====\n";
                info += string.Format("EchoCancellerEnabled={0}\n", MMVVEngineManager.Instance.echoCancellerEnabled);
                info += string.Format("EnaeNoiseSuppression={0}\n", MMVVEngineManager.Instance.enableNoiseSuppression);
                info += string.Format("SendThresholdEnabled={0}\n", MMVVEngineManager.Instance.sendThresholdEnabled);
                info += string.Format("RecvThresholdEnabled={0}\n", MMVVEngineManager.Instance.recvThresholdEnabled);
                info += "=====\n";
                info += string.Format("useSequenced: {0}\n", MMVVEngine.useSequenced);
                info += string.Format("MaxJitter: {0}\n", MMVVEngineManager.Instance.maxJitter);
                info += string.Format("updateMaxJitterEnabled: {0}\n", MMVVEngineManager.Instance.updateMaxJitterEnabled);
                info += string.Format("micFrequency: {0}\n", MMVVEngine.micFrequency);
                info += string.Format("dspBufferSize: {0}\n", AudioSettings.GetConfiguration().dspBufferSize);
                info += string.Format("autoThresholdChangeEnabled: {0}\n", MMVVEngineManager.Instance.autoThresholdChangeEnabled);
                info += string.Format("recvFadeinEnabled: {0}\n", MMVVEngine.recvFadeinEnabled);
                info += "=====\n";
                info += string.Format("OpusDelay: {0}\n", MMVVEngine.opusDelay);
                info += string.Format("SamplingRate: {0}\n", MMVVEngine.samplingRate);
                info += string.Format("ERL: {0}\n", engine.echoReturnLoss);
                info += string.Format("ENH: {0}\n", engine.echoReturnLossEnhancement);
                info += string.Format("Edelay: {0}\n", engine.echoDelayMs);
                info += string.Format("CurrentRttJitter: {0:.00} / {1:.00}\n", engine.calcCurrentRttJitter(), engine.overallMaxRttJitter);
                info += string.Format("PingLossRate: {0:.00} / {1:.00}\n", engine.calcPingLossRate(), engine.overallMaxPingLossRate);
                info += string.Format("TotalSkipSeq: {0}\n", engine.GetTotalSkipSeq());
                info += "=====\n";
                info += string.Format("enableRepeatOnPacketLoss: {0}\n", engine.enableRepeatOnPacketLoss);
                info += string.Format("enableAec3: {0}\n", engine.enableAec3);
                info += string.Format("enableOpus: {0}\n", engine.enableOpus);
                info += string.Format("isMicMuted: {0}\n", engine.appData.isMicMuted);
                info += string.Format("isCamMuted: {0}\n", engine.appData.isCamMuted);
                info += string.Format("micLevelMultiplier: {0}\n", engine.micLevelMultiplier);
                info += "=====\n";
                // Indexes 0 to 3 of totalCastSents are read, so that array must hold at least four
                // entries.
                info += string.Format("TotalCastSent: {0:00}, {1:00}, {2:00}, {3:00}\n",
                                      engine.debugInfo.totalCastSents[0],
                                      engine.debugInfo.totalCastSents[1],
                                      engine.debugInfo.totalCastSents[2],
                                      engine.debugInfo.totalCastSents[3]);
                info += "=====\n";
                info += string.Format("CType (Port : Id / Max) (lastRTTms) (inputThres)\n");
                // One line per engine. A leading * marks the engine whose key matches the
                // transmitting connection type, and a * before inputThres marks simple gain
                // control. The address and port come from the connection chosen by
                // sendConnectionInfoId, and the value under lastRTTms is rttLogMs[0].
                foreach (var item in allEngines)
                {
                    string mark1 = " ";
                    string mark2 = "";

                    var connectionInfo = item.Value.connectionInfos[item.Value.sendConnectionInfoId];
                    if (item.Key == id.ToString())
                    {
                        mark1 = "*";
                    }
                    if (item.Value.enableSimpleGainControl)
                    {
                        mark2 = "*";
                    }
                    info += string.Format("{0}{1} ({2}:{3} : {4} / {5}) ({6}) ({7}{8:f4}) ({9})\n", mark1, item.Key, connectionInfo.currentIpAddress, connectionInfo.currentPortNumber, item.Value.sendConnectionInfoId, item.Value.connectionInfos.Length, item.Value.rttLogMs[0], mark2, item.Value.inputThres, connectionInfo.currentConnType);
                }

                info += "=========== [CastController] ===========\n";
                // Camera and encoder state come from ImageDistributionManager's castController and
                // webCameraController, which are used directly, so both must be non-null when the
                // report is built.
                var castCtrl = ImageDistribution.ImageDistributionManager.Instance.castController;
                var webCameraCtrl = ImageDistribution.ImageDistributionManager.Instance.webCameraController;
                bool isPlaying = false;
                // isPlaying stays false when no web camera texture is selected, so the line reads
                // false instead of throwing.
                if (webCameraCtrl.selectedWebCameraInfo.webCamTexture != null)
                {
                    isPlaying = webCameraCtrl.selectedWebCameraInfo.webCamTexture.isPlaying;
                }
                info += string.Format("webCamTexture = {0}\n", webCameraCtrl.selectedWebCameraInfo.webCamTexture != null);
                info += string.Format("isPlaying = {0}\n", isPlaying);
                info += string.Format("bitrate = {0}\n", castCtrl.currentBitrate);
                info += string.Format("encodeEnabled = {0}\n", castCtrl.encodeEnabled);
                info += string.Format("encodePause = {0}\n", castCtrl.encodePause);
                info += string.Format("encodeLimitSize = {0}\n", castCtrl.encodeLimitSize);
                info += string.Format("threadCount = {0}\n", ImageDistribution.FFmpegUtils.threadCount);
                info += string.Format("elapsedTime = Now={0:0.000} : Ave={1:0.000} : Max={2:0.000}\n", castCtrl.elapsedTime, castCtrl.elapsedTimeAve, castCtrl.elapsedTimeMax);
                info += string.Format("TextureInfoEnabled = {0}\n", castCtrl.textureInfo.IsEnabled());
                info += string.Format("mmvvEngineEnabled = {0}\n", castCtrl.mmvvEngine != null);
                info += string.Format("castCounter = {0}\n", castCtrl.castCounter);
                info += string.Format("encodedSizeMax = {0}\n", castCtrl.encodedSizeMax);
            }
            // Appended in both cases to close the report.
            info += "========================================\n";
            return info;
        }
    }
}
