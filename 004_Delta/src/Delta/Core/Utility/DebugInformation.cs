using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Platform;
using Delta.AvatarStudio;
using Delta.Device;
using System.Linq;
using Delta.Ui;
using Delta.Ui.World;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Network.WebRequest;
using ImageDistribution;
using UnityEngine.Profiling;
using System.Collections.Concurrent;
using cyvevik;
#if UNITY_ANDROID
using UnityEngine.Android;
#endif

namespace Delta.Core.Utility {
  [DefaultExecutionOrder(20000)]
  public class DebugInformation : SingletonMonoBehaviour<DebugInformation> {
    private int prevScreenWidth_ = 0;
    private Vector2 sizeDelta_ = Vector2.zero;
    private bool initializedScale_ = false;
    private bool initialized_ = false;
    private string fps_ = "";

    private GameObject Button_Appear_;

    private GameObject ScrollView_;
    private GameObject Content_;

    public Text Fps;
    public Text Info1;
    public Text Info2;
    public Text Info3;

    private float updateTime_ = 0;

    public static System.Int64 GetIOSSystemMemory() {
      return 0;
    }

    public static System.Int64 GetIOSResidentMemory() {
      return 0;
    }

    public bool initialized {
      get { return initialized_; }
      set { initialized_ = value; }
    }
    private void Start() {
      StartCoroutine(Initialize());
    }

    private void Update() {
      if (!initialized) {
        return;
      }

      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.I)) {
        bool active = true;
        if (ScrollView_ != null) {
          active = ScrollView_.activeSelf;
        }
        if (active == false) {
          if (ScrollView_ != null) {
            ScrollView_.SetActive(true);
          }
        } else {
          if (ScrollView_ != null) {
            ScrollView_.SetActive(false);
          }
          if (Button_Appear_ != null) {
            Button_Appear_.SetActive(false);
          }
        }
      }

      updateTime_ += Time.deltaTime;
      if (updateTime_ > 1f) {
        updateTime_ -= 1f;
        fps_ = string.Format("{0:.00}", 1 / Time.deltaTime);
      }

      if (ScrollView_ == null || ScrollView_.activeSelf == false) {
        return;
      }

      string info1 = "";

      // FPSの表示
      info1 = string.Format("FPS: {0:.00} ({1:.00})\n", 1 / Time.deltaTime, fps_);
      info1 += string.Format("AutoFrameRate ({0}) : {1} \n", AppConfig.Instance.autoFrameRateEnabled, TargetFrameRateAutoSwitcher.Instance.status);
      info1 += string.Format("TargetFrameRate: {0}\n", Application.targetFrameRate);
      info1 += string.Format("Ping = {0:0.0000}\n", IWClient.Instance.Ping * 1000.0);

      // ---- メモリー表示の追加 ------------------------------------------------------
      float monoUsedSize = Profiler.GetMonoUsedSizeLong() / 1024f / 1024f;
      float monoHeapSize = Profiler.GetMonoHeapSizeLong() / 1024f / 1024f;
      float totalSize = Profiler.GetTotalAllocatedMemoryLong() / 1024f / 1024f;
      float reservedSize = Profiler.GetTotalReservedMemoryLong() / 1024f / 1024f;
      info1 += string.Format("monoUsedSize = {0}\n", monoUsedSize);
      info1 += string.Format("monoReservedSize = {0}\n", monoHeapSize);
      info1 += string.Format("unityUsedSize = {0}\n", totalSize);
      info1 += string.Format("unityReservedSize = {0}", reservedSize);
      // -----------------------------------------------------------------------------

      // 最後に「Fps.text」へ代入
      Fps.text = info1;


      // ここから「Info1」の表示の続き（途中で出力先を変更しているので、注意）
      if (OtherAvatarManager.Instance != null) {
        info1 = "";
        info1 += string.Format("ProjectId: {0}\n", AppConfig.projectId.ToString());
        info1 += string.Format("Connect: {0}\n", WebRequestManager.URLtype.ToString());
        info1 += string.Format("validAvatarNum: {0} / {1}\n", OtherAvatarManager.Instance.validAvatarNum, OtherAvatarManager.Instance.validAvatarMax);
        info1 += string.Format("keepWaitingFPS: {0}\n", OtherAvatarManager.Instance.instantiateKeepWaitingFPS);
        info1 += string.Format("OtherList.UserDic.Count: {0}\n", OtherAvatarManager.Instance.OtherList?.UserDic?.Count);
        info1 += string.Format("Screen: w={0}, h={1}, dpi={2}\n", Screen.width, Screen.height, Screen.dpi);
        info1 += string.Format("SafeArea: (x1,y1,x2,y2)=({0},{1},{2},{3})\n", Screen.safeArea.xMin, Screen.safeArea.yMin, Screen.safeArea.xMax, Screen.safeArea.yMax);
        info1 += string.Format("Resolution: w={0}, h={1}\n", Screen.currentResolution.width, Screen.currentResolution.height);
        info1 += string.Format("Mouse: x={0}, y={1}\n", Input.mousePosition.x, Input.mousePosition.y);
        Vector3 avatarPos = SingletonMonoBehaviour<MoveManager>.HasInstance ? SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position : Vector3.zero;
        info1 += string.Format("CharacterPos: x={0:F3}, y={1:F3}, z={2:F3}\n", avatarPos.x, avatarPos.y, avatarPos.z);
        var roomInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo;

        int normalAvatarNum = 0;
        int dummyAvatarNum = 0;
        if (OtherAvatarManager.Instance.OtherList != null) {
          foreach (KeyValuePair<string, OtherPlayer> pair in OtherAvatarManager.Instance.OtherList.UserDic) {
            OtherPlayer otherPlayer = pair.Value;
            if (otherPlayer && otherPlayer.SyncObj) {
              if (otherPlayer.munObjavatarObj != null) {
                normalAvatarNum += 1;
              }
              if (DistantSymbolManager.Instance.HasSymbol(otherPlayer.SyncObj.EntityID)) {
                dummyAvatarNum += 1;
              }
            }
          }
        }
        info1 += string.Format("normalAvatarNum: {0}\n", normalAvatarNum);
        info1 += string.Format("dummyAvatarNum: {0}\n", dummyAvatarNum);

        info1 += "========================\n";

        info1 += string.Format("audioOutputStarted: {0}\n", AudioSettings.Mobile.audioOutputStarted);
        info1 += string.Format("muteState: {0}\n", AudioSettings.Mobile.muteState);

        info1 += "========================\n";

        if (AppConfig.VoiceChatEnabled) {
          var mmvvAudioParam = SingletonMonoBehaviour<MMVVServiceManager>.Instance.mmvvAudioParam;

          info1 += string.Format("VC A Distance: {0}\n", mmvvAudioParam.audibleDistance);
          info1 += string.Format("VC C Distance: {0}\n", mmvvAudioParam.conversationalDistance);

          var nearCastRange = RoomManager.GetNearCastRange();
          if (nearCastRange != null) {
            info1 += string.Format("NearCastRange\n");
            info1 += string.Format("  ThresholdMin: {0}\n", nearCastRange.thresholdMin);
            info1 += string.Format("  Small: {0}\n", nearCastRange.nearCastRangeSmall);
            info1 += string.Format("  Middle1: {0}\n", nearCastRange.nearCastRangeMiddle1);
            info1 += string.Format("  Middle2: {0}\n", nearCastRange.nearCastRangeMiddle2);
            info1 += string.Format("  Middle3: {0}\n", nearCastRange.nearCastRangeMiddle3);
            info1 += string.Format("  Big: {0}\n", nearCastRange.nearCastRangeBig);
          }

          var mmvvEngines = MMVVEngineManager.Instance.mmvvEngines;
          if (mmvvEngines != null) {
            info1 += "========================\n";
            info1 += " CType (Port : Id / Max) (lastRTTms) (inputThres)\n";

            var connTypeSending = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.T)) {
              var mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connTypeSending);
              if (mmvvEngine != null) {
                float inputThres = 0f;
                if (mmvvEngine.inputThres < 0.015f) {
                  inputThres = 0.015f;
                } else if (mmvvEngine.inputThres < 0.030f) {
                  inputThres = 0.030f;
                }
                MMVVEngineManager.Instance.SetInputThreshold(inputThres);
              }
            }

            var currentConnType = default(Mrs3.MrsConnectionType);
            foreach (var pair in mmvvEngines) {
              var connTypeTmp = " ";
              var logForInputThres = "";
              var mmvvEngine = pair.Value;
              var connInfo = mmvvEngine.connectionInfos[mmvvEngine.sendConnectionInfoId];
              if (pair.Key == connTypeSending.ToString()) {
                connTypeTmp = "*";
                currentConnType = connInfo.currentConnType;
              }
              if (mmvvEngine.enableSimpleGainControl) {
                logForInputThres = "*";
              }
              info1 += string.Format("{0}{1} ({2}:{3} : {4} / {5}) ({6}) ({7}{8:f4}) ({9})\n", connTypeTmp, pair.Key, connInfo.currentIpAddress, connInfo.currentPortNumber, mmvvEngine.sendConnectionInfoId, mmvvEngine.connectionInfos.Length, mmvvEngine.rttLogMs[0], logForInputThres, mmvvEngine.inputThres, connInfo.currentConnType);
            }

            info1 += "========================\n";

            var stackTransmittingConnectionType = MMVVEngineManager.Instance.stackTransmittingConnectionType.ToArray();
            if (stackTransmittingConnectionType.Length > 0) {
              foreach (var item in stackTransmittingConnectionType) {
                info1 += string.Format("StackCType: {0}\n", item);
              }
              info1 += "========================\n";
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Tab)) {
              int maxJitter = 0;
              if (Input.GetKeyDown(KeyCode.F1)) {
                maxJitter = 16384;
              } else if (Input.GetKeyDown(KeyCode.F2)) {
                maxJitter = 8192;
              } else if (Input.GetKeyDown(KeyCode.F3)) {
                maxJitter = 4096;
              } else if (Input.GetKeyDown(KeyCode.F4)) {
                maxJitter = 2048;  // 通常
              } else if (Input.GetKeyDown(KeyCode.F5)) {
                maxJitter = 1024;
              } else if (Input.GetKeyDown(KeyCode.F12)) {
                MMVVEngineManager.Instance.updateMaxJitterEnabled = true;  // 通常(デフォルト)は自動更新
              }

              if (maxJitter > 0) {
                MMVVEngineManager.Instance.updateMaxJitterEnabled = false;  // 手動で更新したらオート解除
                MMVVEngineManager.Instance.SetMaxJitter(maxJitter);
              }
            }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.E)) {
              MMVVEngineManager.Instance.echoCancellerEnabled = !MMVVEngineManager.Instance.echoCancellerEnabled;
            }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.H)) {
              MMVVEngineManager.Instance.autoThresholdChangeEnabled = !MMVVEngineManager.Instance.autoThresholdChangeEnabled;
            }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Y)) {
              MMVVEngine.recvFadeinEnabled = !MMVVEngine.recvFadeinEnabled;
            }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.J)) {
              // 20ms(0.02f)までで、諸々の調整が効くようする為、 0.005f → 0.010f → 0.015f → 0.020f
              MMVVEngine.networkThreadSleepBaseMS += 5;
              if (MMVVEngine.networkThreadSleepBaseMS > 20) {
                MMVVEngine.networkThreadSleepBaseMS = 5;
              }
            }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.U)) {
              MMVVEngine.networkThreadSleepAuto = !MMVVEngine.networkThreadSleepAuto;
            }

            info1 += string.Format("networkThreadFPS: {0:f2}\n", MMVVEngine.networkThreadFPS);
            if (MMVVEngine.networkThreadSleepAuto) {
              info1 += string.Format("networkThreadSleepMS: {0} -> {1}\n", MMVVEngine.networkThreadSleepBaseMS, MMVVEngine.networkThreadSleepMS);
            } else {
              info1 += string.Format("networkThreadSleepMS: {0}\n", MMVVEngine.networkThreadSleepMS);
            }

            info1 += string.Format("useSequenced: {0}\n", MMVVEngine.useSequenced);
            info1 += string.Format("CurrentConnType: {0}\n", currentConnType);
            info1 += string.Format("MaxJitter: {0}\n", MMVVEngineManager.Instance.maxJitter);
            info1 += string.Format("updateMaxJitterEnabled: {0}\n", MMVVEngineManager.Instance.updateMaxJitterEnabled);

            info1 += "\n";

            info1 += string.Format("micFrequency: {0}\n", MMVVEngine.micFrequency);
            info1 += string.Format("dspBufferSize: {0}\n", AudioSettings.GetConfiguration().dspBufferSize);
            info1 += string.Format("enableAec3: {0}\n", MMVVEngineManager.Instance.enableAec3);
            info1 += string.Format("echoCancellerEnabled: {0}\n", MMVVEngineManager.Instance.echoCancellerEnabled);
            info1 += string.Format("enableNoiseSuppression: {0}\n", MMVVEngineManager.Instance.enableNoiseSuppression);
            info1 += string.Format("sendThresholdEnabled: {0}\n", MMVVEngineManager.Instance.sendThresholdEnabled);
            info1 += string.Format("recvThresholdEnabled: {0}\n", MMVVEngineManager.Instance.recvThresholdEnabled);
            info1 += string.Format("autoThresholdChangeEnabled: {0}\n", MMVVEngineManager.Instance.autoThresholdChangeEnabled);
            info1 += string.Format("recvFadeinEnabled: {0}\n", MMVVEngine.recvFadeinEnabled);

            info1 += "\n";

            info1 += string.Format("micRecordingPositionStoppedDurationSec: {0}\n", MMVVEngine.micRecordingPositionStoppedDurationSec);

            info1 += "\n";

            info1 += string.Format("serverMixEnabled: {0}\n", MMVVEngineManager.Instance.serverMixEnabled);
            info1 += string.Format("sendServerMixEnabled: {0}\n", MMVVEngineManager.Instance.sendServerMixEnabled);
            info1 += string.Format("recvServerMixEnabled: {0}\n", MMVVEngineManager.Instance.recvServerMixEnabled);

            info1 += "========================\n";

            {
              var mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connTypeSending);
              if (mmvvEngine != null) {
                var locationInfos = mmvvEngine.GetLocationInfos();
                foreach (var member in mmvvEngine.members) {
                  if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.K)) {
                    if (mmvvEngine.inputThres >= 0.020f) {
                      mmvvEngine.inputThres = 0.000f;
                    } else if (mmvvEngine.inputThres >= 0.010f) {
                      mmvvEngine.inputThres = 0.020f;
                    } else if (mmvvEngine.inputThres >= 0.000f) {
                      mmvvEngine.inputThres = 0.010f;
                    }
                  }

                  info1 += string.Format("member: userId={0}: {1}\n", member.userId, member.appUserId);
                  var roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(member.appUserIntId);
                  if (roomUserinfo != null) {
                    info1 += string.Format("name: {0}\n", roomUserinfo.name);
                  } else {
                    info1 += string.Format("name: {0}\n", "");
                  }

                  if (locationInfos != null && locationInfos.ContainsKey(member.appUserIntId)) {
                    var locationInfo = locationInfos[member.appUserIntId];
                    info1 += string.Format("distance: {0}\n", locationInfo.distance);
                  } else {
                    info1 += string.Format("distance: {0}\n", "");
                  }
                }

                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.O)) {
                  mmvvEngine.enableNoiseSuppression = !mmvvEngine.enableNoiseSuppression;
                }

                info1 += "========================\n";

                info1 += string.Format(" appRoomId: {0}\n", mmvvEngine.appRoomId);

                info1 += "========================\n";

                info1 += string.Format(" currentMicDevice: {0}\n", MMVVEngine.currentMicDevice);

                info1 += "========================\n";

                info1 += string.Format(" nearcastCircleRadiusOrg: {0}\n", mmvvEngine.nearcastCircleRadiusOrg);
                info1 += string.Format(" nearcastCircleRadiusRev: {0}\n", mmvvEngine.nearcastCircleRadiusRev);
                info1 += string.Format(" nearcastCircleRatio: {0}\n", mmvvEngine.nearcastCircleRatio);

                info1 += "========================\n";

                info1 += string.Format(" OpusDelay: {0}\n", MMVVEngine.opusDelay);
                info1 += string.Format(" SamplingRate: {0}\n", MMVVEngine.samplingRate);
                info1 += string.Format(" ERL: {0}\n", mmvvEngine.echoReturnLoss);
                info1 += string.Format(" ENH: {0}\n", mmvvEngine.echoReturnLossEnhancement);
                info1 += string.Format(" Edelay: {0}\n", mmvvEngine.echoDelayMs);
                info1 += string.Format(" CurrentRttJitter: {0:.00} / {1:.00}\n", mmvvEngine.calcCurrentRttJitter(), mmvvEngine.overallMaxRttJitter);
                info1 += string.Format(" PingLossRate: {0:.00} / {1:.00}\n", mmvvEngine.calcPingLossRate(), mmvvEngine.overallMaxPingLossRate);
                info1 += string.Format(" TotalSkipSeq: {0}\n", mmvvEngine.GetTotalSkipSeq());

                info1 += "========================\n";

                info1 += string.Format(" inputThres: {0}\n", mmvvEngine.inputThres);
                info1 += string.Format(" sendEnabledTimer: {0}\n", mmvvEngine.sendEnabledTimer);

                info1 += "========================\n";

                info1 += string.Format(" encodebuf.timedMax: {0}\n", mmvvEngine.encodebuf.timedMax);
                info1 += string.Format(" mixedbufs[0].timedMax: {0}\n", mmvvEngine.mixedbufs[0].timedMax);
                info1 += string.Format(" mixedbufs[1].timedMax: {0}\n", mmvvEngine.mixedbufs[1].timedMax);

                info1 += "========================\n";

                info1 += string.Format(" enableRepeatOnPacketLoss: {0}\n", mmvvEngine.enableRepeatOnPacketLoss);
                info1 += string.Format(" enableNoiseSuppression: {0}\n", mmvvEngine.enableNoiseSuppression);
                info1 += string.Format(" enableAec3: {0}\n", mmvvEngine.enableAec3);
                info1 += string.Format(" enableOpus: {0}\n", mmvvEngine.enableOpus);
                info1 += string.Format(" isMicMuted: {0}\n", mmvvEngine.appData.isMicMuted);
                info1 += string.Format(" isCamMuted: {0}\n", mmvvEngine.appData.isCamMuted);

                info1 += string.Format(" micLevelMultiplier: {0}\n", mmvvEngine.micLevelMultiplier);

                info1 += "========================\n";

                info1 += string.Format(" enableVadGain: {0}\n", MMVVEngineManager.Instance.enableVadGain);
                info1 += string.Format(" vadGain: {0}\n", mmvvEngine.currentVadGain);

                info1 += "========================\n";

                info1 += string.Format(" TotalCastSent: {0:00}, {1:00}, {2:00}, {3:00}\n", mmvvEngine.debugInfo.totalCastSents[0], mmvvEngine.debugInfo.totalCastSents[1], mmvvEngine.debugInfo.totalCastSents[2], mmvvEngine.debugInfo.totalCastSents[3]);
                info1 += string.Format(" TotalCastSentBytes: {0}\n", mmvvEngine.debugInfo.totalCastSentBytesPrev);
                info1 += string.Format(" ToSendCounter: {0}\n", mmvvEngine.debugInfo.toSendCounterPrev);
                info1 += string.Format(" PushSampleNum: {0}\n", mmvvEngine.debugInfo.pushSampleNumPrev);
                info1 += string.Format(" ClipDataNum: {0}\n", mmvvEngine.debugInfo.clipDataNumPrev);
                info1 += string.Format(" ClipDataCounter: {0}\n", mmvvEngine.debugInfo.clipDataCounterPrev);
                info1 += string.Format(" ReadMixedPlaybackSamplesCounter: {0}\n", mmvvEngine.debugInfo.readMixedPlaybackSamplesCounterPrev);
                info1 += string.Format(" mixedbufsTotalPushed: {0}\n", mmvvEngine.debugInfo.mixedbufsTotalPushed);

                info1 += "========================\n";

                info1 += string.Format("ConnectionType: {0}\n", connTypeSending);
                info1 += string.Format("Recvbuf (UserId : Used : needToFillJitter : Timer : SkipSeq : TP : TS)\n");
                for (var i = 0; i < mmvvEngine.recvbufs.Length; i++) {
                  var recvbuf = mmvvEngine.recvbufs[i];
                  var decoder = mmvvEngine.decoders[i];
                  info1 += string.Format("Recvbuf ({0} : {1} : {2} : {3} : {4} : {5} : {6})\n", recvbuf.speakerUserId, recvbuf.GetUsed(), recvbuf.needToFillJitter, recvbuf.persistenceTimer, decoder.seqnumSkippedCount, recvbuf.totalPushed, recvbuf.totalShifted);
                }
              }
            }

            {
              var mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.ServerMix);
              if (mmvvEngine != null) {
                info1 += "========================\n";

                info1 += string.Format("ConnectionType: {0}\n", MMVVServiceManager.ConnectionType.ServerMix);
                info1 += string.Format("Recvbuf (UserId : Used : needToFillJitter : Timer : SkipSeq : TP : TS)\n");
                for (var i = 0; i < mmvvEngine.recvbufs.Length; i++) {
                  var recvbuf = mmvvEngine.recvbufs[i];
                  var decoder = mmvvEngine.decoders[i];
                  info1 += string.Format("Recvbuf ({0} : {1} : {2} : {3} : {4} : {5} : {6})\n", recvbuf.speakerUserId, recvbuf.GetUsed(), recvbuf.needToFillJitter, recvbuf.persistenceTimer, decoder.seqnumSkippedCount, recvbuf.totalPushed, recvbuf.totalShifted);
                }
              }
            }

          }
        }

        // 最後に「Info1」へ代入
        Info1.text = info1;
      }

      Info2.text = "";
      if (SingletonMonoBehaviour<ImageDistributionServiceManager>.HasInstance) {
        var info2 = "";
        if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn) {
          var imageDistributionServiceManager = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;

          info2 += "[FFmpeg]\n";
          info2 += string.Format("decoderMax = {0}\n", FFmpegUtils.decoderMax);
          info2 += string.Format("decoderNum = {0}\n", FFmpegUtils.decoderNum);
          info2 += "\n";

          info2 += "[Etc]\n";
          info2 += string.Format("uerInfos.Count = {0}\n", SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.userInfos.Count);
          info2 += string.Format("forChatViewingControllers.Count = {0}\n", SingletonMonoBehaviour<ImageDistributionManager>.Instance.forChatViewingControllers.Count);
          info2 += string.Format("webCamImages.Count = {0}\n", imageDistributionServiceManager.webCamImages.Count);
          info2 += "\n";

          {
            info2 += "[CastController]\n";

            var castController = SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController;
            var webCameraController = SingletonMonoBehaviour<ImageDistributionManager>.Instance.webCameraController;
            bool isPlaying = false;
            if (webCameraController.selectedWebCameraInfo.webCamTexture != null) {
              isPlaying = webCameraController.selectedWebCameraInfo.webCamTexture.isPlaying;
            }
            info2 += string.Format("webCamTexture = {0}\n", webCameraController.selectedWebCameraInfo.webCamTexture != null);
            info2 += string.Format("isPlaying = {0}\n", isPlaying);
            info2 += string.Format("bitrate = {0}\n", castController.currentBitrate);
            info2 += string.Format("encodeEnabled = {0}\n", castController.encodeEnabled);
            info2 += string.Format("encodePause = {0}\n", castController.encodePause);
            info2 += string.Format("encodeLimitSize = {0}\n", castController.encodeLimitSize);
            info2 += string.Format("threadCount = {0}\n", FFmpegUtils.threadCount);
            info2 += string.Format("elapsedTime = Now={0:0.000} : Ave={1:0.000} : Max={2:0.000}\n", castController.elapsedTime, castController.elapsedTimeAve, castController.elapsedTimeMax);
            info2 += string.Format("TextureInfoEnabled = {0}\n", castController.textureInfo.IsEnabled());
            info2 += string.Format("mmvvEngineEnabled = {0}\n", castController.mmvvEngine != null);
            info2 += string.Format("castCounter = {0}\n", castController.castCounter);
            info2 += string.Format("encodedSizeMax = {0}\n", castController.encodedSizeMax);

            if (castController.mmvvEngine != null) {
              var totalCastSentBits = castController.mmvvEngine.debugInfo.totalCastSentBytesPrev * 8;
              info2 += string.Format("TotalCastSentBytes: {0} ({1}Kbps)\n", castController.mmvvEngine.debugInfo.totalCastSentBytesPrev, totalCastSentBits / 1000);
            }
            info2 += "\n";
          }

          info2 += "[viewingControllers]\n";
          info2 += string.Format("StackImageInfoMax = {0}\n", 10);
          info2 += string.Format("ViewingControllerMax = {0}\n", 20);

          {
            info2 += "[viewingControllersForChat]\n";
            foreach (var vc in SingletonMonoBehaviour<ImageDistributionManager>.Instance.forChatViewingControllers) {
              if (vc.senderAppUserIntId != 0) {
                bool isInitializedDecoder = vc.decoder != null;
                bool isCreatedTexture = vc.IsCreatedTexture();
                bool isCompletedSetTexture = vc.IsCompletedSetTexture();
                int stackImageInfosCount = vc.GetImageInfosCount();
                int decodeCounter = vc.decodeCounter;
                info2 += string.Format("IntId={0}: {1}: {2}: {3}: IIC={4}: DC={5}\n", vc.senderAppUserIntId, isInitializedDecoder, isCreatedTexture, isCompletedSetTexture, stackImageInfosCount, decodeCounter);
              }
            }
          }

          {
            info2 += "[viewingControllersForShare]\n";
            foreach (var vc in SingletonMonoBehaviour<ImageDistributionManager>.Instance.forShareViewingControllers) {
              if (vc.senderAppUserIntId != 0) {
                bool isInitializedDecoder = vc.decoder != null;
                bool isCreatedTexture = vc.IsCreatedTexture();
                bool isCompletedSetTexture = vc.IsCompletedSetTexture();
                int stackImageInfosCount = vc.GetImageInfosCount();
                int decodeCounter = vc.decodeCounter;
                info2 += string.Format("IntId={0}: {1}: {2}: {3}: IIC={4}: DC={5}\n", vc.senderAppUserIntId, isInitializedDecoder, isCreatedTexture, isCompletedSetTexture, stackImageInfosCount, decodeCounter);
              }
            }
          }
          info2 += "\n";

          {
            var imageDistributionMMVVEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.ImageDistribution);
            if (imageDistributionMMVVEngine != null) {
              info2 += "[members]\n";
              foreach (var member in imageDistributionMMVVEngine.members) {
                info2 += string.Format("member: userId={0}: IntId={1}\n", member.userId, member.appUserIntId);
                var roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(member.appUserIntId);
                if (roomUserinfo != null) {
                  info2 += string.Format("name: {0}\n", roomUserinfo.name);
                } else {
                  info2 += string.Format("name: {0}\n", "");
                }
              }
            }
          }

          // 最後に「Info2」へ代入
          Info2.text = info2;
        }
      }
    }

    public IEnumerator Initialize() {
      ScrollView_ = transform.Find("Scroll View").gameObject;
      Content_ = transform.Find("Scroll View/Viewport/Content").gameObject;

      Fps = Content_.transform.Find("FPS/Text").GetComponent<Text>();
      Info1 = Content_.transform.Find("Info1/Text").GetComponent<Text>();
      Info2 = Content_.transform.Find("Info2/Text").GetComponent<Text>();   // 画像配信の情報を表示
      Info3 = Content_.transform.Find("Info3/Text").GetComponent<Text>();   // 不要のため、GameObject/「Info3」を非表示にしています
      Content_.transform.Find("Info1").gameObject.SetActive(true);
      Content_.transform.Find("Info2").gameObject.SetActive(true);
      Content_.transform.Find("Info3").gameObject.SetActive(false);
      int initFontSize = 26;
      var fonts = Content_.GetComponentsInChildren(typeof(Text), true);
      if (fonts != null) {
        foreach (var font in fonts) {
          ((Text)font).fontSize = initFontSize;
        }
      }

      Button_Appear_ = transform.Find("Button_Appear").gameObject;
      Button_Appear_.GetComponent<Button>().onClick.AddListener(() => {
        Content_.transform.Find("InputField1").GetComponent<InputField>().text = OtherAvatarManager.Instance.validAvatarNum.ToString();
        ScrollView_.SetActive(true);
        Button_Appear_.SetActive(false);
      });

      Content_.transform.Find("FPS").GetComponent<Button>().onClick.AddListener(() => {
        ScrollView_.SetActive(false);
        Button_Appear_.SetActive(true);
      });

      ScrollView_.SetActive(false);
      Button_Appear_.SetActive(true);

      InputField inputField1 = Content_.transform.Find("InputField1").GetComponent<InputField>();
      inputField1.text = OtherAvatarManager.Instance.validAvatarNum.ToString();
      inputField1.onValueChanged.AddListener((string input) => {
        int validAvatarNum = 0;
        if (!string.IsNullOrEmpty(input)) {
          validAvatarNum = int.Parse(input);
        }
        if (0 <= validAvatarNum && validAvatarNum <= 10000) {
          if (OtherAvatarManager.Instance != null) {
            OtherAvatarManager.Instance.validAvatarNum = validAvatarNum;
          }
        }
      });

      InputField inputField2 = Content_.transform.Find("InputField2").GetComponent<InputField>();
      inputField2.onValueChanged.AddListener((string input) => {
        int fps = 0;
        if (!string.IsNullOrEmpty(input)) {
          fps = int.Parse(input);
        }
        if (0 <= fps && fps <= 300) {
          if (OtherAvatarManager.Instance != null) {
            OtherAvatarManager.Instance.instantiateKeepWaitingFPS = fps;
          }
        }
      });

      Content_.transform.Find("Disable1/Button").GetComponent<Button>().onClick.AddListener(() => {
        if (SRDebug.Instance != null) {
          SRDebug.Instance.IsTriggerEnabled = !SRDebug.Instance.IsTriggerEnabled;
          this.UpdateSRDebugButtonText();
        }
      });
      this.UpdateSRDebugButtonText();
      Content_.transform.Find("Disable2/Button").GetComponent<Button>().onClick.AddListener(() => {
        if (ScrollView_ != null) {
          ScrollView_.SetActive(false);
        }
        if (Button_Appear_ != null) {
          Button_Appear_.SetActive(false);
        }
      });

      initialized = true;
      yield return null;
    }

    public void UpdateLayout() {
      Canvas.ForceUpdateCanvases();
      Content_.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
      Content_.GetComponent<ContentSizeFitter>().SetLayoutVertical();
    }

    private void UpdateSRDebugButtonText() {
      var button1Text = Content_.transform.Find("Disable1/Button/Text").GetComponent<Text>();
      if (SRDebug.Instance.IsTriggerEnabled) {
        button1Text.text = "SRDebug無効にする";
      } else {
        button1Text.text = "SRDebug有効にする";
      }
    }
  }
}
