/*
 * Holds the per-user voice chat state that the user list and webcam code read: the user's display
 * info, mute and camera flags, connection types, room membership, and timers for the
 * receive-buffer and audio-energy checks. Its only behavior is deriving a numeric id from the
 * user's uuid.
 */
using Delta.Core.Utility;
using Delta.Core.Extensions;
using cyvevik;
using UnityEngine;
using Delta.Avatar;
using Delta.TVR;
using static Delta.Avatar.UserInfoManager;
using ImageDistribution;

namespace Delta.Ui.GameMenu.VoiceChat
{
    public class VoiceChatInfo
    {
        public UserBaseInfoDisplayController userBaseInfoDisplayController = new UserBaseInfoDisplayController();
        /// <summary>
        /// The id is the uuid string's hash cast to uint, or 0 when the controller or uuid is null.
        /// The list code uses it to collect and match users, so two infos with the same uuid yield
        /// the same id.
        /// </summary>
        public uint appUserIntId { get { return userBaseInfoDisplayController != null && userBaseInfoDisplayController.uuid != null ? ((uint)userBaseInfoDisplayController.uuid.GetHashCode()) : 0; } }
        public bool isDirty;
        public bool isSelfPlayer;                       //プレイヤーかどうか
        public bool isParallelStaff;                    //パラレル運営者かどうか
        public bool isExistChannelParticipant;          //ChannelParticipantが存在するかか
        public bool isExistRecvBuffer;                  //音声受信中かどうか
        public bool isMicMuted;                         //マイクミュートかどうか
        public bool isCamMuted;                         //カメラミュートかどうか
        public bool isCamFlipH;                         //水平カメラ反転
        public bool isCamFlipV;                         //垂直カメラ反転

        public int camResolutionWidth;
        public int camResolutionHeight;
        public UserInfoManager.VoiceChatMode voiceChatMode;    //チャットモード
        public MMVVServiceManager.ConnectionType primary_connectionType;      //ID存在時の接続先
        public MMVVServiceManager.ConnectionType secondary_connectionType;    //ID非存在時の接続先
        /// <summary>
        /// The user list filters users by this field, not by the primary or secondary connection
        /// type.
        /// </summary>
        public MMVVServiceManager.ConnectionType base_connectionType;         //上2つをまとめたもの
        public long recvBufferStartTime;                //受信バッファ存在開始時間

        public cyvevik.RoomMember roomMember;
        public bool isAddedWipeVoiceChatUser; //webcamにuuidをputしたかどうか

        //音量可視化
        public float audioEnergy;   //音量可視化用
        /// <summary>
        /// Intervals are in seconds; the matching timer fields start at zero.
        /// </summary>
        public const float ExistRecvBufferCheckTime = 1f;       //受信バッファ存在チェック間隔
        public float existRecvBufferCheckTimer = 0; //受信バッファ存在チェックタイマー
        public const float AudioEnergyCheckTime = 0.5f;         //画像表示アウトライン:受信音量チェック間隔
        public float audioEnergyCheckTimer = 0f;               //画像表示アウトライン:受信音量チェックタイマー
    }
}
