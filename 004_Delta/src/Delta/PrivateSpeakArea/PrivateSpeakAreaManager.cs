#define MMVV_ENABLE

using System;
using System.Collections;
using System.Collections.Generic;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Avatar;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Sound;

using UnityEngine;
using UnityEngine.Events;

using IwSdk.Component.Area;

using cyvevik;

using ImageDistribution;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Delta.PrivateSpeakArea
{
    public class PrivateSpeakAreaManager : SingletonMonoBehaviour<PrivateSpeakAreaManager>
    {
        [Serializable]
        public class AreaElement
        {
            public GameObject _areaObj;                 // エリアオブジェクト
            public bool _joinAreaFlag;                  // エリアに入っているか
            public string _areaChannelName = "";        // エリアチャンネル名
        }

        [SerializeField]
        private List<AreaElement> _voiceChatAreas = new List<AreaElement>();    // ボイスチャットのエリアたち
        [SerializeField]
        private string _nowJoinChannel = "";                                    // 現在のチャンネル

        private float _updateWaitTime;      // 更新できるまでのタイマー
        private float _maxUpdateWaitTime = 1.5f; // 何秒に1回更新するか

        private IEnumerator _channelChange;

        private bool _enableWorldJoinSetUp;
        private bool _setUpCompleteFlag;

        private void Update()
        {
            WorldJoinSetUp();

            if (!_setUpCompleteFlag) return;

            if (_voiceChatAreas.Count > 0)
            {
                _updateWaitTime += Time.deltaTime;
                if (_updateWaitTime >= _maxUpdateWaitTime)
                    _updateWaitTime = 0;
                else
                    return;

                for (int i = 0; i < _voiceChatAreas.Count; i++)
                {
                    if (MMVVEngineManager.Instance.loginState != MMVVEngineManager.LoginState.LoggedIn)
                    {
                        break;  // MMVVサーバーに接続されていない場合は処理をしないように
                    }

                    if (_nowJoinChannel != "")
                    {
                        MMVVServiceManager.ConnectionType stackTransType = MMVVServiceManager.Instance.GetConnectionTypeOfTransmitting();
                        bool noJoinArea = !(
                               stackTransType == MMVVServiceManager.ConnectionType.LoudspeakerWorld
                            || stackTransType == MMVVServiceManager.ConnectionType.LoudspeakerArea
                            || stackTransType == MMVVServiceManager.ConnectionType.PrivateWorld
                            || stackTransType == MMVVServiceManager.ConnectionType.PrivateArea
                            || stackTransType == MMVVServiceManager.ConnectionType.Echo
                        );
                        if (noJoinArea && _nowJoinChannel == _voiceChatAreas[i]._areaChannelName && _voiceChatAreas[i]._joinAreaFlag == true)
                        {
                            if (MMVVServiceManager.Instance.IsExistDelayConnectInfo(MMVVServiceManager.ConnectionType.PrivateArea) == false)
                            {
                                int ii = i;

                                // アバターStateの更新
                                string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                                NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: true);

                                // interphone系の情報追加
                                if (PrivateInfomationManager.Instance.HasInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea) == false)
                                {
                                    IWAudioManager.Instance.PlaySound("se_speakjoin_001");

                                    PrivateInfomationManager.Instance.AddInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                                    VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(true);
                                }

                                MMVVServiceManager.Instance.Connect(MMVVServiceManager.ConnectionType.PrivateArea, _voiceChatAreas[ii]._areaChannelName, true, () =>
                                    {
                                    });

                                ImageDistributionServiceManager.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.PrivateArea, _voiceChatAreas[ii]._areaChannelName);
                            }
                        }
                    }
                }

                for (int i = 0; i < _voiceChatAreas.Count; i++)
                {
                    if (_voiceChatAreas[i]._areaObj != null && _voiceChatAreas[i]._areaObj.activeInHierarchy == false && _voiceChatAreas[i]._joinAreaFlag == true &&
                        MMVVServiceManager.Instance.IsConnected(MMVVServiceManager.ConnectionType.PrivateArea, null, _voiceChatAreas[i]._areaChannelName) == true && _nowJoinChannel != "")
                    {
                        // アバターStateの更新
                        string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: false);

                        _nowJoinChannel = "";
                        _voiceChatAreas[i]._joinAreaFlag = false;

                        // interphone系の情報削除
                        IWAudioManager.Instance.PlaySound("se_speakout_001");
                        PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                        VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(false);

                        MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateArea);
                        MMVVServiceManager.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
                        ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateArea);
                    }

                    if (_voiceChatAreas[i]._areaObj == null)
                    {
                        if (MMVVServiceManager.Instance.IsConnected(MMVVServiceManager.ConnectionType.PrivateArea, null, _voiceChatAreas[i]._areaChannelName) == true && _nowJoinChannel != "")
                        {
                            // アバターStateの更新
                            string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: false);

                            _nowJoinChannel = "";
                            _voiceChatAreas[i]._joinAreaFlag = false;

                            // interphone系の情報削除
                            IWAudioManager.Instance.PlaySound("se_speakout_001");
                            PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                            VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(false);

                            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateArea);
                            MMVVServiceManager.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
                            ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateArea);
                        }
                        _voiceChatAreas.Remove(_voiceChatAreas[i]);
                    }
                    else if (_voiceChatAreas[i]._joinAreaFlag == false && _voiceChatAreas[i]._areaChannelName != _nowJoinChannel &&
                        _nowJoinChannel != "" && MMVVServiceManager.Instance.IsConnected(MMVVServiceManager.ConnectionType.PrivateArea, null, _voiceChatAreas[i]._areaChannelName) == true)
                    {
                        // アバターStateの更新
                        string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: false);

                        _nowJoinChannel = "";
                        _voiceChatAreas[i]._joinAreaFlag = false;

                        // interphone系の情報削除
                        IWAudioManager.Instance.PlaySound("se_speakout_001");
                        PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                        VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(false);

                        MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateArea);
                        MMVVServiceManager.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
                        ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateArea);
                    }
                }
            }
        }

        private void ChannelChangeNullCheck(IEnumerator enumerator)
        {
            if (_channelChange != null)
            {
                StopCoroutine(_channelChange);
                _channelChange = null;
            }

            _channelChange = enumerator;
            StartCoroutine(_channelChange);
        }

        public void WorldJoinSetUp()
        {
            if (_setUpCompleteFlag || !_enableWorldJoinSetUp)
                return;

            if (MMVVEngineManager.Instance.loginState != MMVVEngineManager.LoginState.LoggedIn)
            {
                return;
            }

            // サーバー接続中に作られていたら接続を全切り
            if (_nowJoinChannel != "" && MMVVServiceManager.Instance.IsConnected(MMVVServiceManager.ConnectionType.PrivateArea, null, _nowJoinChannel) == true)
            {
                // アバターStateの更新
                string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: false);

                for (int i = 0; i < _voiceChatAreas.Count; i++)
                {
                    _voiceChatAreas[i]._joinAreaFlag = false;
                }

                // interphone系の情報削除
                PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(false);

                MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateArea);
                MMVVServiceManager.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
                ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateArea);
            }
            _nowJoinChannel = "";
            _voiceChatAreas.Clear();

            var parallelIdx = 0;
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo != null
                && SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel == true
                && MoveManager.Instance.roomAllowData != null)
            {
                // 並列システムが有効と見なされている
                parallelIdx = MoveManager.Instance?.roomAllowData?.parallelRoomNum ?? 0;
            }

            IW_PrivateSpeakerArea[] areaObj = (IW_PrivateSpeakerArea[])FindObjectsOfType(typeof(IW_PrivateSpeakerArea));

            for (int i = 0; i < areaObj.Length; i++)
            {
                string areaName = $"p_{parallelIdx} Name-{areaObj[i].gameObject.name}";   // HashCode はセッションごとに固有⇒二重フロアでも影響が無いようにナンバリングを付与する
                string sdkId = $"SdkPSAC_ID-{i}-{areaName.GetHashCode()}";

                AreaElement areaElement = new AreaElement();
                areaElement._areaChannelName = MMVVServiceManager.Instance.MakeChannelName(sdkId);
                areaElement._areaObj = areaObj[i].gameObject;
                areaElement._joinAreaFlag = false;
                _voiceChatAreas.Add(areaElement);
            }
            _enableWorldJoinSetUp = false;
            _setUpCompleteFlag = true;

            if (areaObj.Length == 0)
            {
                Destroy(gameObject);
            }
        }

        public void Initialize()
        {
            _enableWorldJoinSetUp = true;
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        public void AreaEnter(GameObject areaobj)
        {
            if (_setUpCompleteFlag == false || MMVVEngineManager.Instance.loginState != MMVVEngineManager.LoginState.LoggedIn)
            {
                return;
            }

            for (int i = 0; i < _voiceChatAreas.Count; i++)
            {
                if (_voiceChatAreas[i]._areaObj == areaobj && _voiceChatAreas[i]._joinAreaFlag == false)
                {
                    int ii = i;

                    // アバターStateの更新
                    string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: true);

                    _nowJoinChannel = _voiceChatAreas[ii]._areaChannelName;
                    _voiceChatAreas[ii]._joinAreaFlag = true;

                    // 送信モード
                    MMVVServiceManager.ConnectionType stackTransType = MMVVServiceManager.Instance.GetConnectionTypeOfTransmitting();
                    bool noJoinArea = !(
                           stackTransType == MMVVServiceManager.ConnectionType.LoudspeakerWorld
                        || stackTransType == MMVVServiceManager.ConnectionType.PrivateWorld
                    );

                    // ワールド拡声器は常に自分が喋っている為、送信モードをこれに設定
                    if (stackTransType == MMVVServiceManager.ConnectionType.LoudspeakerWorld
                        || stackTransType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
                    {
                        MMVVServiceManager.Instance.PushStackTransmittingConnectionType(MMVVServiceManager.ConnectionType.PrivateArea);
                    }

                    // interphone系の情報追加
                    IWAudioManager.Instance.PlaySound("se_speakjoin_001");
                    PrivateInfomationManager.Instance.AddInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                    VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(true);

                    float retryIntervalSec = 0.0f;
                    float retryMinIntervalSec = 2.0f;
                    {
                        // サーバ再接続の場合のリトライ遅延を考慮する
                        // 現状の仕様上、直近の２秒以内に切断した場合にのみ、その差分を遅延させるように実装
                        // Unity の FixedUpdate とかで同時に接続が行われても、内部処理がティックベースのようなので、確実に時間差は生まれる気がするが、
                        // 時間経過取得が正確である保証もないことと、同時接続なのか時間差が生じる可能性が捨て切れないので、事故防止も兼ねてとりあえずの遅延を設けておく。
                        if (MMVVEngineManager.Instance.sinceDisconnectedElapsedTimeSec < retryMinIntervalSec)
                        {
                            retryIntervalSec = retryMinIntervalSec - MMVVEngineManager.Instance.sinceDisconnectedElapsedTimeSec;
                        }
                    }
                    MMVVServiceManager.Instance.DelayConnect(MMVVServiceManager.ConnectionType.PrivateArea,
                        _voiceChatAreas[ii]._areaChannelName,
                        noJoinArea,
                        () =>
                        {
                        },
                        null,
                        () =>
                        {
                            MMVVServiceManager serviceManager = MMVVServiceManager.Instance;

                            MMVVServiceManager.ConnectionType found = serviceManager.PeekStackTransmittingConnectionType();
                            if (found == MMVVServiceManager.ConnectionType.PrivateWorld)
                            {
                                // プライベートワールドの場合は、
                                // 送信チャンネル優先度を PrivateWorld > PrivateArea に引き継ぐ為、一旦スタックから外して、両方を強制的に入れ直す
                                serviceManager.PopStackTransmittingConnectionType();
                                serviceManager.PushStackTransmittingConnectionType(MMVVServiceManager.ConnectionType.PrivateArea);
                                serviceManager.PushStackTransmittingConnectionType(found);
                            }
                            else
                            {
                                serviceManager.PushStackTransmittingConnectionType(MMVVServiceManager.ConnectionType.PrivateArea);
                            }
                            UserInfoManager.Instance.SendVoiceChatState();
                        },
                        retryIntervalSec);

                    ImageDistributionServiceManager.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.PrivateArea, _voiceChatAreas[ii]._areaChannelName);
                }
            }
        }

        public void AreaExit(GameObject areaobj)
        {
            if (_setUpCompleteFlag == false)
            {
                return;
            }

            for (int i = 0; i < _voiceChatAreas.Count; i++)
            {
                if (_voiceChatAreas[i]._areaObj == areaobj && _nowJoinChannel != "")
                {
                    // アバターStateの更新
                    string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: false);

                    _nowJoinChannel = "";
                    _voiceChatAreas[i]._joinAreaFlag = false;

                    // interphone系の情報削除
                    IWAudioManager.Instance.PlaySound("se_speakout_001");
                    PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
                    VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(false);

                    MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateArea);
                    MMVVServiceManager.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
                    ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateArea);
                }
            }
        }

        public bool GetNowAreaChat()
        {
            for (int i = 0; i < _voiceChatAreas.Count; i++)
            {
                if (_voiceChatAreas[i]._joinAreaFlag == true)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetNowAreaChannelName()
        {
            for (int i = 0; i < _voiceChatAreas.Count; i++)
            {
                if (_voiceChatAreas[i]._joinAreaFlag == true)
                {
                    return _voiceChatAreas[i]._areaChannelName;
                }
            }
            return "";
        }

        /// <summary>
        /// 参加失敗ダイアログを開く
        /// </summary>
        public void OverParticipationFailureDialog()
        {
            // アバターStateの更新
            string characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateSpeakAreaState(characterUuid, setflag: false);

            _nowJoinChannel = "";

            for (int i = 0; i < _voiceChatAreas.Count; i++)
            {
                _voiceChatAreas[i]._joinAreaFlag = false;
            }

            // interphone系の情報削除
            PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.PrivateSpeakArea);
            VoiceChatInfoManager.Instance.SetAreaVoiceChatActive(false);

            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateArea);
            MMVVServiceManager.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
            ImageDistributionServiceManager.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateArea);

            // レスポーン地点に戻す
            MoveManager.Instance.ResSpwan();

            // ダイアログを開く。利用制限中はエリア内に再トライしても失敗するので、表示はずっとこのまま
            PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
            popupCommonOk.Initialize(
                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_privatespeakareamanager_1_1")
            );
        }
    }
}
