using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Mark;
using IwSdk.Common.Constant;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick.Action;
using Delta.Core.MacroManager;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Device.MacroAction;
using Delta.Ui.GameMenu.ShareContent;
using Delta.VtClient.Fort;
using Delta.VtClient.Gimmick.AddOn.AssignToParameter;

#if !VT_REMOTE_CLIENT
using Delta.Http;
#endif
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.VtClient.GimmickContent;
using Delta.Core.DebugScreen;
using Delta.Util;
using IwSdk.Component.Gimmick.Gadget;
using Cinemachine;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        //////////////////////////////////////////////////////
        //ワールド内のコンポーネント操作
        /////////////////////////////////////////////////////

        /// <summary>
        /// 追加情報を取得.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static bool CheckAddServerByte(
                                     byte[] data, int offset,
                                     out UInt64 receiveTime,
                                     out UInt64 launchTime,
                                     out UInt64 userId)
        {
            receiveTime = launchTime = userId = 0;

            if (data.Length < offset + SERVER_ADD_BYTE)
            {
                //ERROR
                return false;
            }

            receiveTime = MrsGen.get_u64(data, (uint)offset);
            launchTime = MrsGen.get_u64(data, (uint)(offset + sizeof(UInt64)));
            userId = MrsGen.get_u64(data, (uint)(offset + sizeof(UInt64) + sizeof(UInt64)));

            return true;
        }
        /// <summary>
        /// ワールドオブジェクトが保持している型のコンポーネントを取得.
        /// world+Objectのみ.
        /// Camera制御用を除く.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] GetComponentsInWorld<T>(bool includeNonActive)
        {
            if (this.allRootObject_ == null)
            {
                return new T[0];
            }

            List<T> ret = new List<T>();

            //起動されたオブジェクト
            foreach (var obj in allRootObject_)
            {
                if (obj != null)
                {
                    ret.AddRange(
                        obj.GetComponentsInChildren<T>(includeNonActive)
                       );
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// hideMode==falseのタグを検索.
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public bool ContainTag(string search)
        {
            if ((this.allTag_ == null) || (this.allTag_.Length == 0))
            {
                return false;
            }

            foreach (var s in this.allTag_)
            {
                if (s.Tag == search)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// オブジェクトにくっついているタグの内容から
        /// コンテナの情報を取り出し、
        /// nameで検索をかける.
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public IW_ObjectContainer.Container[] SearchContainer(string search)
        {
            List<IW_ObjectContainer.Container> containerArray = new List<IW_ObjectContainer.Container>();

            if ((this.allContainer_ == null) || (this.allContainer_.Length == 0))
            {
                return containerArray.ToArray();
            }

            foreach (var c in this.allContainer_)
            {
                var container = c.FindContainer(search);

                if (null != container)
                {
                    containerArray.AddRange(container);
                }
            }

            return containerArray.ToArray();
        }


        //////////////////////////////////
        /// 指定できるパラメータの反映
        /////////////////////////////////
        public void ApplyAssignToParameter(IW_AssignToParameter assignParam, GameObject[] clientAllObject)
        {
            //設定変更の一覧
            foreach (var param in assignParam.AssignParameterList)
            {
                //指定GameObjectのみ
                foreach (var obj in clientAllObject)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    if (!param.GameObjectName.Equals(obj.name))
                    {
                        continue;
                    }

                    var components = obj.GetComponentsInChildren<Component>(true);
                    foreach (var component in components)
                    {
                        //コンポーネント取得
                        //指定コンポーネント名と一致しているかPublicかチェック
                        if (!param.ComponentName.Equals(component.GetType().Name))
                        {
                            continue;
                        }

                        var errorString = param.ComponentName + " ";
                        try
                        {
                            var fields = component.GetType().GetFields(
                                        System.Reflection.BindingFlags.Public |
                                        System.Reflection.BindingFlags.Instance |
                                        System.Reflection.BindingFlags.Static
                                    );

                            foreach (var field in fields)
                            {
                                //変数名と一致しているか
                                if (!param.ParameterName.Equals(field.Name))
                                {
                                    continue;
                                }

                                errorString = errorString + param.ParameterName;
                                //コンポーネント変更
                                field.SetValue(component, param.AssignObject);
                            }
                        }
                        catch (Exception ex)
                        {
                            //該当パラメータ無し
                            Debug.LogError("ApplyAssignToParameter error in : " + errorString + " " + ex.ToString());
                        }
                    }
                }
            }
        }
        #region VideoPlayer
        /// <summary>
        /// Avaterの視野角にVideoPlayerがいるかチェック.
        /// </summary>
        /// <param name="gimmick"></param>
        public void SetWebVideoPlayerAction(IW_GimmickBase gimmick)
        {
            ExecuteTrigger(gimmick, IW_GimmickTriggerType.AVATAR_HIT);
        }

        /// <summary>
        /// 生成されたVideoの2DUIの表示チェック.
        /// </summary>
        /// <param name="webVideoPlayer"></param>
        /// <returns></returns>
        public bool CheckVideoPalyer2DUIDisplayDistance(IW_GimmickBase gimmick, IW_WebVideoPlayer webVideoPlayer)
        {
            //Avater Position
            Transform avatarTransform = MoveManager.Instance.AvatarPosTransform;

            //Video Screen
            Transform screenTransform = gimmick.transform;

            bool isHit = false;
            switch ((GimmickSettingPopup.PlayMovieAreaType)webVideoPlayer.AreaType)
            {
                case GimmickSettingPopup.PlayMovieAreaType.Circle:
                    isHit = IsHitOfVideoPlayArea(avatarTransform, screenTransform, webVideoPlayer.SettedDistance);
                    break;

                case GimmickSettingPopup.PlayMovieAreaType.Rectangle:
                    isHit = IsHitOfVideoPlayArea(avatarTransform, screenTransform, webVideoPlayer.SettedRect.x, webVideoPlayer.SettedRect.y);
                    break;

                default:
                    //特に処理なし
                    break;

            }
            return isHit;
        }


        private bool IsShowLog()
        {
            if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                return true;
            }
            return false;
        }

        #endregion VideoPlayer

        #region Area

        #region 判定エリアの登録と解除

        private void ClearChatAreaList()
        {
            areaList_.Clear();
            chatAreaList_.Clear();
            chatAreaListEntering_.Clear();

            webVideoAreaList_.Clear();
            webVideoAreaListEntering_.Clear();
            notSpeakerAreaList_.Clear();
            notSpeakerAreaListEntering_.Clear();
            loudSpeakerAreaList_.Clear();
            loudSpeakerAreaListEntering_.Clear();
            privateSpeakerAreaList_.Clear();
            privateSpeakerAreaListEntering_.Clear();

            fixedCameraAreaList_.Clear();
            fixedCameraAreaListEntering_.Clear();
        }

        /// <param name="gameObj"></param>
        public void SetupArea(GameObject gameObj)
        {
            // 音量調整値保存用リストをクリア
            MMVVServiceManager.Instance.InputVolumeAdjustmentStacker.Clear();

            IW_GimmickBase[] gimmicks = gameObj.GetComponentsInChildren<IW_GimmickBase>(true);
            IW_AreaBase[] areaBases = gameObj.GetComponentsInChildren<IW_AreaBase>(true);

            areaList_.AddRange(areaBases);

            //チャット用Area用の独自制御用分岐
            foreach (var area in areaBases)
            {
                if (area == null)
                {
                    continue;
                }

                if (area is IW_WebVideoPlayerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateWebVideoPlayer);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateWebVideoPlayer);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateWebVideoPlayer);

                    webVideoAreaList_.Add((IW_WebVideoPlayerArea)area);
                }

                if (area is IW_AuthorityChatArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateAuthorityArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateAuthorityArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateAuthorityArea);

                    chatAreaList_.Add((IW_AuthorityChatArea)area);
                }

                if (area is IW_NotSpeakerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateNotSpeakerArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateNotSpeakerArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateNotSpeakerArea);

                    notSpeakerAreaList_.Add((IW_NotSpeakerArea)area);
                }

                if (area is IW_LoudSpeakerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateLoudSpeakerArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateLoudSpeakerArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateLoudSpeakerArea);

                    loudSpeakerAreaList_.Add((IW_LoudSpeakerArea)area);
                }

                if (area is IW_PrivateSpeakerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegatePrivateSpeakerArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegatePrivateSpeakerArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegatePrivateSpeakerArea);

                    privateSpeakerAreaList_.Add((IW_PrivateSpeakerArea)area);
                }

                if (area is IW_GimmickSelectableArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateGimmickSelectableArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateGimmickSelectableArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateGimmickSelectableArea);
                }

                if (area is IW_FixedCameraArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateFixedCameraArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateFixedCameraArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateFixedCameraArea);

                    fixedCameraAreaList_.Add((IW_FixedCameraArea)area);
                }
            }

            //コンテンツギミックに設定されているSelectableArea(画面タッチ可能なエリア)には、
            //視野角に入っていた場合に動作する特定のギミック操作ハンドラを登録しておく。
            //(登録はワールド構築ツールでオブジェクトをアタッチしているギミックのみ)
            foreach (var gimmi in gimmicks)
            {
                //ギミックの持っているエリアを登録
                var gimmickSelectables = gimmi.GetSelectableAreaList();
                foreach (var selectableArea in gimmickSelectables)
                {
                    if (selectableArea != null)
                    {
                        selectableArea.SetTargetGimmick(gimmi);
                    }
                }
            }

            ResetInputVolumeAdjustment();
        }

        #endregion 判定エリアの登録と解除

        /// <summary>
        /// ビデオプレイヤーエリアとAvatarのヒットチェック
        /// </summary>
        /// <param name="avater"></param>
        /// <param name="screen"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public bool IsHitOfVideoPlayArea(Transform avater, Transform screen, float radius)
        {
            bool hitFlag = false;
            // 半径0指定のとき
            if (radius <= 0)
            {
                return hitFlag;
            }

            var diff = avater.position - screen.position;

            //範囲内に入った場合
            if (Mathf.Pow(diff.x, 2) + Mathf.Pow(diff.z, 2) <= Mathf.Pow(radius, 2))
            {
                hitFlag = true;
            }
            else
            {
                hitFlag = false;
            }
            return hitFlag;
        }

        /// <summary>
        /// ビデオプレイヤーエリアとAvatarのヒットチェック
        /// </summary>
        /// <param name="avater"></param>
        /// <param name="screen"></param>
        /// <param name="width"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public bool IsHitOfVideoPlayArea(Transform avater, Transform screen, float width, float depth)
        {
            bool hitFlag = false;
            // 横0指定、縦0指定のとき
            if (width <= 0 || depth <= 0)
            {
                return hitFlag;
            }

            // アバターの座標を取得
            var diff = avater.position - screen.position; 

            // Videoの回転角度(Rad値変換)
            float r = 0.017453292f * screen.eulerAngles.y;

            // アバター座標を回転角度にそって回転する。
            float xDiff = diff.x * Mathf.Cos(r) - diff.z * Mathf.Sin(r);
            float zDiff = diff.x * Mathf.Sin(r) + diff.z * Mathf.Cos(r);

            //範囲内に入った場合
            if (Math.Abs(xDiff) < width / 2.0f && 0 < -zDiff && -zDiff < depth)
            {
                hitFlag = true;
            }
            else
            {
                hitFlag = false;
            }
            return hitFlag;
        }

        /// <summary>
        /// 共有カメラ用モニターとAreaのヒットチェック
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public bool IsHitOfShareCameraMonitor(GameObject monitor, IW_AreaBase area)
        {
            bool hitFlag = false;
            var screen    = area.GetComponent<MeshRenderer>();
            float width   = screen.bounds.size.x;
            float height  = screen.bounds.size.z;
            var position  = screen.transform.position;
            float halfW   = width  * 0.5f;
            float halfH   = height * 0.5f;
            Vector2 leftTop     = new Vector2(position.x - halfW, position.z + halfH);
            Vector2 rightBottom = new Vector2(position.x + halfW, position.z - halfH);
            //エリア内のモニター位置（x,z成分のみ）
            Vector3 localPos =
                new Vector3(monitor.transform.localPosition.x, monitor.transform.localPosition.z);
            //エリア内か判定
            if (leftTop.x <= localPos.x && localPos.x <= leftTop.x + width &&
                rightBottom.y <= localPos.y && localPos.y <= rightBottom.y + height)
            {
                hitFlag = true;
            }

            return hitFlag;
        }

        public void CheckPlayVideoArea()
        {
            // 時分揃えが来ていなければ処理をスキップする
            IW_Bridge bridge = SingletonMonoBehaviour<IW_Bridge>.Instance;
            if (!bridge.isEndFirstTimeThumbnailOnOffCheck)
            {
                return;
            }

            List<IW_WebVideoPlayer> playerPlayList = new List<IW_WebVideoPlayer>();
            foreach (var visr in instance.WebVideoPlayerList)
            {
                //videoソースが登録されてなかったら判定しない
                if (visr == null)
                {
                    continue;
                }

                //サムネイルを持たないものは除外
                if (visr.GetComponent<IW_Thumbnail>() == null)
                {
                    continue;
                }

                //プレイエリアの範囲チェック
                int areaType = visr.AreaType;
                float distance = visr.SettedDistance; //エリア指定ラジアス値
                float width = visr.SettedRect.x;      //エリア横幅
                float depth = visr.SettedRect.y;      //エリア奥行

                //Avater Position
                Transform avatarTransform = MoveManager.Instance.AvatarPosTransform;

                //Video Screen
                Transform screenTransform = visr.GetComponent<Transform>();

                bool isSettingOff = false;

                bool isHit = false;
                switch ((GimmickSettingPopup.PlayMovieAreaType)areaType)
                {
                    case GimmickSettingPopup.PlayMovieAreaType.Circle:
                        if (visr.SettedDistance != 0.0f)
                        {
                            isHit = IsHitOfVideoPlayArea(avatarTransform, screenTransform, distance);
                        }
                        else
                        {
                            isSettingOff = true;
                        }
                        break;
                    case GimmickSettingPopup.PlayMovieAreaType.Rectangle:
                        if ((visr.SettedRect.x != 0.0f) || (visr.SettedRect.y != 0.0f))
                        {
                            isHit = IsHitOfVideoPlayArea(avatarTransform, screenTransform, width, depth);
                        }
                        else
                        {
                            isSettingOff = true;
                        }
                        break;
                    default:
                        //特に処理なし
                        break;
                }

                // 「エリア制限あり」の場合
                // 範囲内に入っている、または、範囲外かつTryPlayがtrue のとき
                if (!isSettingOff && (isHit || (!isHit && visr.TryPlay)))
                {
                    if (isHit == true)
                    {
                        if (visr.TryPlay == false)
                        {
                            //Try再生変更
                            visr.TryPlay = true;
                            if (false == playerPlayList.Contains(visr))
                            {
                                playerPlayList.Add(visr);
                            }
                        }
                    }
                    else
                    {
                        visr.TryPlay = false;
                        if (false == playerPlayList.Contains(visr))
                        {
                            playerPlayList.Add(visr);
                        }
                    }
                }
            }

            //WebVideoPlayerList中で動作しているもののみ
            foreach (var visr in playerPlayList)
            {
                if (visr && visr.TryPlay)
                {
                    StartPlayVideoSetup(visr);
                }
                else if (visr && !visr.TryPlay)
                {
                    StopPlayVideoSetup(visr);
                }
            }
        }

        public void CheckPlayShareCameraArea()
        {
            // 時分揃えが来ていなければ処理をスキップする
            IW_Bridge bridge = SingletonMonoBehaviour<IW_Bridge>.Instance;
            if (!bridge.isEndFirstTimeThumbnailOnOffCheck)
            {
                return;
            }

            foreach (IW_Thumbnail shareCamera in shareCameraList_)
            {
                if (shareCamera == null)
                {
                    continue;
                }

                //プレイエリアの範囲チェック
                var triggers = shareCamera.GetTriggerList();
                IW_GimmickAction_LocalNotify cluster = null;
                foreach (var trigger in triggers)
                {
                    IW_GimmickTriggerCluster resultCluster;
                    if (trigger.TryGetComponent(out resultCluster))
                    {
                        cluster = (IW_GimmickAction_LocalNotify)resultCluster.FindActionFirst(IW_GimmickActionType.LOCAL_NOTIFY_MSG) ?? cluster;
                    }
                }
                if (cluster != null)
                {
                    float distance = cluster.GetShareCameraDistance(); //エリア指定ラジアス値

                    //Avater Position
                    Transform avatarTransform = MoveManager.Instance.AvatarPosTransform;

                    //Video Screen
                    Transform screenTransform = shareCamera.GetComponent<Transform>();

                    if (distance != 0.0f && IsHitOfVideoPlayArea(avatarTransform, screenTransform, distance))
                    {
                        //共有カメラの再生チェックリスト内にGimmickNameがなければ以下の処理をする
                        if (false == shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                        {
                            // WebVideoPlayerと同様に開始信号用のGimmickNameリストに何度も入ることを防止
                            if (false == shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                            {
                                shareCameraPlayAreaIntoCheckedList.Add(shareCamera.GimmickName);
                            }

                            // 「オブジェクトの動作」で設定された「共有カメラのエリア(ラジアス値)内だった場合、設定情報をリクエスト
                            {
                                //共有カメラ利用中LIST内に含まれているものから再生処理を行う
                                //カメラを共有しているもののうち再生開始前のものを検索
                                string gimmickname = shareCamera.GimmickName;

                                // SceneInfo情報を取得
                                BaseRequestData sendData = GimmickContentShareCameraStatusContainer.GetRequestData(
                                    Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId),
                                    gimmickname);
                                WebRequestManager.Instance.StartRequest(
                                    GimmickContentShareCameraStatusContainer.URL,
                                    WebRequestManager.ReceiveType.Json,
                                    sendData,
                                    () => {
                                        //リクエストのリクエスト結果
                                        GimmickContentShareCameraStatusResponse response = GimmickContentShareCameraStatusContainer.GetResponse(WebRequestManager.Instance.JsonText);

                                        if (response.__bas.result == "OK")
                                        {
                                            //共有カメラの設定情報が取得できた
                                            GameObject gimmick = shareCamera.gameObject;
                                            int status = response.__dat.status;
                                            int width = response.__dat.resolutionWidth;
                                            int height = response.__dat.resolutionHeight;
                                            int flipSwitch = response.__dat.cameraFlip;
                                            string sender = response.__dat.shareCharacterUuid;
                                            var sourceType = (ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType)response.__dat.sourceType;
                                            //再生中
                                            if (status == 1)
                                            {
                                                //共有カメラの再生
                                                var imageDistribution = ImageDistribution.ImageDistributionServiceManager.Instance;
                                                if (sourceType == ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                                                {
                                                    if (false == imageDistribution.IsShareWebCamReceiverEnabled(gimmick))
                                                    {
                                                        imageDistribution.PlayShareWebCamReceiver(sender, gimmick, width, height, flipSwitch == 1 ? true : false);
                                                    }
                                                }
                                                else if (sourceType == ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                                                {
                                                    if (false == imageDistribution.IsShareMonitorScreenReceiverEnabled(gimmick))
                                                    {
                                                        imageDistribution.PlayShareMonitorScreenReceiver(sender, gimmick, width, height, flipSwitch == 1 ? true : false);
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    //エラー時
                                    (status, container) =>
                                    {
                                        Debug.Log(string.Format("GimmickContentShareCameraStatus\u3000ErrCode: {0}", status.ToString()));
                                    }
                            );
                            }
                        }
                    }
                    // エリア外へ出た
                    else if ((0.0f != distance) && (false == IsHitOfVideoPlayArea(avatarTransform, screenTransform, distance)) &&
                        (true == shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName)))
                    {
                        // 再生チェックリストから除外
                        if (true == shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                        {
                            shareCameraPlayAreaIntoCheckedList.Remove(shareCamera.GimmickName);
                        }

                        GameObject shareCamObj = shareCamera.gameObject;
                        var imageDistribution = ImageDistribution.ImageDistributionServiceManager.Instance;
                        bool isSender = imageDistribution.IsShareWebCamSenderEnabled(shareCamObj);
                        bool isReceiver = imageDistribution.IsShareWebCamReceiverEnabled(shareCamObj);

                        //カメラ共有再生中なら停止する
                        if ((false == isSender) && isReceiver)
                        {
                            //停止
                            imageDistribution.StopShareWebCam(shareCamObj, false);
                        }

                        //モニター画面共有再生中なら停止する
                        if ((false == imageDistribution.IsShareMonitorScreenSenderEnabled(shareCamObj)) && imageDistribution.IsShareMonitorScreenReceiverEnabled(shareCamObj))
                        {
                            imageDistribution.StopShareMonitorScreen(shareCamObj, false);
                        }
                    }
                }
            }
        }
        #endregion Area
    }
}
