/*
 * Stores the configuration of a web video monitor gimmick: its monitor name, play type, display
 * mesh and managing area, player UI and chroma key options, audio outputs, and the on-demand, live
 * and low latency stream identifiers. Inspector values are serialized fields, and most are exposed
 * through properties. Distance, area type, autoplay, movie feature flags, audio attenuation, low
 * latency strings and operate times exist only at run time and are set through their setters. The
 * static methods scan every IW_WebVideoPlayer under given root objects, including inactive ones.
 * One reports missing or duplicate monitor names, and two return monitor names split by whether
 * the play type is LowLatency.
 */
using IwSdk.Common.Utils;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    public class IW_WebVideoPlayer : IW_GimmickBase
    {
        /// <summary>
        /// monitorName_ identifies the player in ErrorCheckOverAll and the name collections;
        /// SetMonitorName can also change it at run time.
        /// </summary>
        [SerializeField]
        string monitorName_ = "";
        [SerializeField]
        PlayType playType_;
        [SerializeField]
        MeshRenderer monitorMesh_;
        /// <summary>
        /// Assigned in the inspector or by SetColliderArea.
        /// </summary>
        [SerializeField]
        Component.Area.IW_WebVideoPlayerArea manageArea_;
        /// <summary>
        /// プログレスバー非表示
        /// </summary>
        [SerializeField]
        bool disableProgressBar_;
        /// <summary>
        /// フルスクリーン非表示
        /// </summary>
        [SerializeField]
        bool disableFullScreen_;
        /// <summary>
        /// クロマキー処理有効
        /// </summary>
        [SerializeField]
        bool enableChromaKey_;
        /// <summary>
        /// 色指定
        /// </summary>
        [SerializeField]
        Color chromaKeyColor_ = Color.green;
        /// <summary>
        /// 低輝度側クロマキー範囲設定
        /// </summary>
        [SerializeField]
        float chromaKeyColorNearDown_ = 0.2f;
        /// <summary>
        /// 高輝度側クロマキー範囲設定
        /// </summary>
        [SerializeField]
        float chromaKeyColorNearTop_ = 0.6f;
        /// <summary>
        /// 同期再生刺激
        /// コンテンツレイアウトにて登録する際のマーカー
        /// </summary>
        [SerializeField]
        bool synchroPlay_;
        /// <summary>
        /// 音声出力先指定
        /// </summary>
        [SerializeField]
        System.Collections.Generic.List<AudioSource> audioSourceList_ = new System.Collections.Generic.List<AudioSource>();

        /// <summary>
        /// 距離を満たしている場合の単一判定用
        /// ※同期刺激受領を判断するため（同期再生刺激の場合は刺激受領で操作する)
        /// </summary>
        float settedDistance_;

        /// <summary>
        /// 範囲返信返信除外対応
        /// 0 : 通常（発生あり）
        /// 1: 範囲範囲返信ガジェット（発生なし）
        /// </summary>
        int areaType_;
        /// <summary>
        /// 設定範囲ループトライフラグ（見つかるまでループする)
        /// areaType_ = 0 or 1 のときだけ判定する
        /// </summary>
        bool tryPlay_;
        /// <summary>
        /// 指定距離に達したら強制再生
        /// </summary>
        bool autoPlay_;
        /// <summary>
        /// OnDemand再生中に同期再生開始
        /// </summary>
        bool movieSync_;
        /// <summary>
        /// OnDemand再生中にチャット開始
        /// </summary>
        bool movieChat_;
        /// <summary>
        /// OnDemand再生中にハート送信開始
        /// </summary>
        bool movieHeart_;
        /// <summary>
        /// OnDemand再生中にエモート送信開始
        /// </summary>
        bool movieEmote_;

        /// <summary>
        /// 距離減衰有効
        /// </summary>
        bool distanceAttenuationEnabled_;
        /// <summary>
        /// 可聴距離
        /// </summary>
        float audibleDistance_;
        /// <summary>
        /// 会話距離
        /// </summary>
        float conversationalDistance_;

        /// <summary>
        /// OnDemand URL
        /// </summary>
        [SerializeField]
        string onDemand_URL_ = "";
        /// <summary>
        /// Live EventName
        /// </summary>
        [SerializeField]
        string live_EventName_ = "";
        /// <summary>
        /// Live OutputName
        /// </summary>
        [SerializeField]
        string live_OutputName_ = "";
        /// <summary>
        /// Live StreamingEndPointName
        /// </summary>
        [SerializeField]
        string live_StreamingEndPointName_ = "";
        /// <summary>
        /// Live StreamingLocatorName
        /// </summary>
        [SerializeField]
        string live_streamingLocatorName_ = "";

        /// <summary>
        /// 再生種別
        /// </summary>
        public enum PlayType
        {
            /// <summary>
            /// LowLatency is the value the two name collections split on; LiveStreaming and
            /// OnDemand monitors both go to CollectionMonitorName.
            /// </summary>
            LiveStreaming,
            OnDemand,
            LowLatency
        }

        /// <summary>
        /// 同期再生刺激
        /// コンテンツレイアウトにて登録する際のマーカー
        /// </summary>
        public bool SynchroPlay
        {
            // There is no setter, so synchroPlay_ comes only from serialized data.
            get { return synchroPlay_; }
        }

        /// <summary>
        /// 距離を満たしている場合の単一判定用
        /// ※同期刺激受領を判断するため（同期再生刺激の場合は刺激受領で操作する)
        /// </summary>
        public float SettedDistance
        {
            // settedDistance_ is not serialized, so it starts at 0 on each load until assigned
            // here.
            get { return settedDistance_; }
            set { settedDistance_ = value; }
        }

        /// <summary>
        /// Exists only at run time like settedDistance_ and starts at Vector2.zero.
        /// </summary>
        private Vector2 settedRect_ = Vector2.zero;
        public Vector2 SettedRect
        {
            get { return settedRect_; }
            set { settedRect_ = value; }
        }

        /// <summary>
        /// 範囲返信返信除外対応
        /// 0 : 通常（発生あり）
        /// 1: 範囲範囲返信ガジェット（発生なし）
        /// </summary>
        public int AreaType
        {
            // Stored as a plain int without a range check, so values other than the documented 0
            // and 1 are kept as given.
            get { return areaType_; }
            set { areaType_ = value; }
        }

        /// <summary>
        /// 設定範囲ループトライフラグ（見つかるまでループする)
        /// areaType_ = 0 or 1 のときだけ判定する
        /// </summary>
        public bool TryPlay
        {
            get { return tryPlay_; }
            set { tryPlay_ = value; }
        }

        /// <summary>
        /// 指定距離に達したら強制再生
        /// </summary>
        public bool AutoPlay
        {
            get { return autoPlay_; }
            set { autoPlay_ = value; }
        }

        /// <summary>
        /// OnDemand再生中に同期再生開始
        /// </summary>
        public bool MovieSync
        {
            // MovieSync, MovieChat, MovieHeart and MovieEmote are independent flags backed by
            // non-serialized fields, so all are false after load until set.
            get { return movieSync_; }
            set { movieSync_ = value; }
        }

        /// <summary>
        /// OnDemand再生中にチャット開始
        /// </summary>
        public bool MovieChat
        {
            get { return movieChat_; }
            set { movieChat_ = value; }
        }

        /// <summary>
        /// OnDemand再生中にハート送信開始
        /// </summary>
        public bool MovieHeart
        {
            get { return movieHeart_; }
            set { movieHeart_ = value; }
        }

        /// <summary>
        /// OnDemand再生中にエモート送信開始
        /// </summary>
        public bool MovieEmote
        {
            get { return movieEmote_; }
            set { movieEmote_ = value; }
        }

        /// <summary>
        /// OnDemand URL
        /// </summary>
        public string OnDemand_URL
        {
            get { return onDemand_URL_; }
            set { onDemand_URL_ = value; }
        }

        /// <summary>
        /// 再生種別取得
        /// </summary>
        public PlayType GetPlayType()
        {
            // A method rather than a property; both collection methods call it to sort monitors by
            // play type.
            return playType_;
        }

        /// <summary>
        /// モニタ―名称
        /// </summary>
        public string MonitorName
        {
            get { return monitorName_; }
        }
        /// <summary>
        /// モニタ―名称設定
        /// </summary>
        public void SetMonitorName(string monitorName)
        {
            // A rename at run time changes what ErrorCheckOverAll and the collection methods
            // report on their next scan, and an empty name is flagged there.
            monitorName_ = monitorName;
        }

        /// <summary>
        /// PC筐体メッシュ
        /// </summary>
        public MeshRenderer MonitorMesh
        {
            get { return monitorMesh_; }
        }

        /// <summary>
        /// PC筐体メッシュ設定
        /// </summary>
        /// <param name="monitorMesh"></param>
        public void SetMonitorMesh(MeshRenderer monitorMesh)
        {
            // Replaces the serialized mesh reference; passing null clears it.
            monitorMesh_ = monitorMesh;
        }

        /// <summary>
        /// DPコライダーエリアとして設定する
        /// </summary>
        public void SetColliderArea(Component.Area.IW_WebVideoPlayerArea area)
        {
            // Replaces the area set in the inspector; passing null clears it.
            manageArea_ = area;
        }

        /// <summary>
        /// プログレスバー
        /// </summary>
        public bool DisableProgressBar
        {
            // Among the UI and chroma key settings, only DisableProgressBar has a setter;
            // DisableFullScreen and the chroma key values are read-only.
            get { return disableProgressBar_; }
            set { disableProgressBar_ = value; }
        }

        /// <summary>
        /// フルスクリーン
        /// </summary>
        public bool DisableFullScreen
        {
            get { return disableFullScreen_; }
        }

        /// <summary>
        /// クロマキー処理有効
        /// </summary>
        public bool EnableChromaKey
        {
            get { return enableChromaKey_; }
        }
        /// <summary>
        /// クロマキー色
        /// </summary>
        public Color ChromaKeyColor
        {
            // The defaults are green, with 0.2 for the lower setting and 0.6 for the upper one,
            // until changed in the inspector.
            get { return chromaKeyColor_; }
        }
        /// <summary>
        /// クロマキー下限値
        /// </summary>
        public float ChromaKeyColorNearDown
        {
            get { return chromaKeyColorNearDown_; }
        }
        /// <summary>
        /// クロマキー上限値
        /// </summary>
        public float ChromaKeyColorNearTop
        {
            get { return chromaKeyColorNearTop_; }
        }

        /// <summary>
        /// These three times are auto-properties and are not serialized, so each starts at 0 on
        /// load and holds whatever a caller stores.
        /// </summary>
        public double OnDemandURLReloadtTime { get; set; }

        public double OnDemandOperateTime { get; set; }
        public double LiveStreamingOperateTime { get; set; }

        /// <summary>
        /// Live EventName
        /// </summary>
        public string Live_EventName
        {
            // Like OnDemand_URL, the four Live names are serialized and also writable, so code can
            // replace the inspector value at run time.
            get { return live_EventName_; }
            set { live_EventName_ = value; }
        }

        /// <summary>
        /// Live OutputName
        /// </summary>
        public string Live_OutputName
        {
            get { return live_OutputName_; }
            set { live_OutputName_ = value; }
        }
        /// <summary>
        /// Live StreamingEndPointName
        /// </summary>
        public string Live_StreamingEndPointName
        {
            get { return live_StreamingEndPointName_; }
            set { live_StreamingEndPointName_ = value; }
        }
        /// <summary>
        /// Live StreamingLocatorName
        /// </summary>
        public string Live_StreamingLocatorName
        {
            get { return live_streamingLocatorName_; }
            set { live_streamingLocatorName_ = value; }
        }

        /// <summary>
        /// Unlike the live and on-demand identifiers, these low latency strings are not serialized,
        /// so they start empty and are filled only through their setters.
        /// </summary>
        string lowLatency_SignalingURL_ = "";
        string lowLatency_ChannelId_ = "";
        string lowLatency_SignalingKey_ = "";

        /// <summary>
        /// LowLatency SignalingURL
        /// </summary>
        public string LowLatency_SignalingURL
        {
            get { return lowLatency_SignalingURL_; }
            set { lowLatency_SignalingURL_ = value; }
        }

        /// <summary>
        /// LowLatency ChannelId
        /// </summary>
        public string LowLatency_ChannelId
        {
            get { return lowLatency_ChannelId_; }
            set { lowLatency_ChannelId_ = value; }
        }

        /// <summary>
        /// LowLatency SignalingKey
        /// </summary>
        public string LowLatency_SignalingKey
        {
            get { return lowLatency_SignalingKey_; }
            set { lowLatency_SignalingKey_ = value; }
        }

        /// <summary>
        /// 距離減衰有効
        /// </summary>
        public bool distanceAttenuationEnabled
        {
            // The attenuation flag and the two distances exist only at run time and take whatever
            // the setters receive; this class never compares audibleDistance with
            // conversationalDistance.
            get { return distanceAttenuationEnabled_; }
            set { distanceAttenuationEnabled_ = value; }
        }

        /// <summary>
        /// 可聴距離
        /// </summary>
        public float audibleDistance
        {
            get { return audibleDistance_; }
            set { audibleDistance_ = value; }
        }

        /// <summary>
        /// 会話距離
        /// </summary>
        public float conversationalDistance
        {
            get { return conversationalDistance_; }
            set { conversationalDistance_ = value; }
        }

        /// <summary>
        /// サイズ等の初期化直前に判定
        /// </summary>
        public static void ErrorCheckOverAll(System.Collections.Generic.List<string> errorList, GameObject[] rootObjects)
        {
            // nameList records the first occurrence of each non-empty name across all roots, so
            // duplicates are found even when they sit under different roots.
            System.Collections.Generic.List<string> nameList = new System.Collections.Generic.List<string>();

            foreach (GameObject obj in rootObjects)
            {
                foreach (IW_WebVideoPlayer player in obj.GetComponentsInChildren<IW_WebVideoPlayer>(true))
                {
                    // Each player adds at most one message, and an empty name is reported before
                    // any duplicate check. For players named A, A and empty, the first A is only
                    // recorded, the second gives a duplicate error and the empty one a
                    // missing-name error; three players named A give two duplicate errors.
                    if (player.MonitorName == "")
                    {
                        // The message names the root object being scanned, not the player's own
                        // object.
                        errorList.Add("名前が入力されていないIW_WebVideoPlayerが存在します " + obj.name);
                    }
                    else if (nameList.Contains(player.MonitorName))
                    {
                        errorList.Add("IW_WebVideoPlayerの名前が被っています " + player.MonitorName + " " + obj.name);
                    }
                    else
                    {
                        nameList.Add(player.MonitorName);
                    }
                }
            }
        }

        public static System.Collections.Generic.List<string> CollectionMonitorName(GameObject[] rootObjects)
        {
            System.Collections.Generic.List<string> retValue = new System.Collections.Generic.List<string>();

            foreach (GameObject rootObject in rootObjects)
            {
                foreach (IW_WebVideoPlayer player in rootObject.GetComponentsInChildren<IW_WebVideoPlayer>(true))
                {
                    // No filtering happens beyond the play type, so empty and repeated names are
                    // returned as they are; an OnDemand monitor "A" and a LiveStreaming monitor
                    // "A" give A twice.
                    if (player.GetPlayType() != PlayType.LowLatency)
                    {
                        retValue.Add(player.MonitorName);
                    }
                }
            }

            return retValue;

        }

        /// <summary>
        /// Returns the complement of CollectionMonitorName over the same roots, so each player's
        /// name appears in exactly one of the two lists.
        /// </summary>
        public static System.Collections.Generic.List<string> CollectionLowLatencyMonitorName(GameObject[] rootObjects)
        {
            System.Collections.Generic.List<string> retValue = new System.Collections.Generic.List<string>();

            foreach (GameObject rootObject in rootObjects)
            {
                foreach (IW_WebVideoPlayer player in rootObject.GetComponentsInChildren<IW_WebVideoPlayer>(true))
                {
                    if (player.GetPlayType() == PlayType.LowLatency)
                    {
                        retValue.Add(player.MonitorName);
                    }
                }
            }

            return retValue;

        }
    }
}
