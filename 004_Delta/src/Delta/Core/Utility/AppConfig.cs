/*
 * Keeps the app's process-wide switches in static fields and the signed-in user's option values on
 * one lazily created instance, and moves those options between memory, saved storage and the
 * running subsystems. RestoreEnvSetting reads the options from per-user storage keyed by the
 * character UUID (the mic device and auto-login flag come from device-wide environment storage),
 * applies device and cloud-gaming overrides, and sets the target frame rate. Most Set methods
 * write one changed option back under the same key, flush storage and report whether anything
 * changed; a few also push the value to the movement or network managers. Reflect pushes the
 * loaded volumes, mic choice and camera speed into the audio and movement systems, so it belongs
 * after RestoreEnvSetting. LogOut and Clear call only environment-storage methods.
 */
using System;

using Delta.Avatar;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.Sound;
using Delta.SaveData;
using Delta.Ui.Common;
using cyvevik;

using UnityEngine;
using AudioType = Delta.Sound.AudioType;
using TMPro;

namespace Delta.Core.Utility
{
    /// <summary>
    /// The static members are shared by the whole process. The per-user properties live on the
    /// single Instance object and can be changed only by methods of this class, which write to
    /// storage as they change memory.
    /// </summary>
    public class AppConfig
    {
        private const int BEST_PERFORMANCE = 1024;
        private const int GOOD_LATENCY = 512;

        /// <summary>
        /// Puts the deep-link statics back to the values their field initializers give at startup,
        /// so a later link does not see values left by an earlier one, and then drops the link
        /// manager's stored parameters. While the link manager reports that redirect links are
        /// allowed, it returns at once and leaves the current link data and parameters in place.
        /// </summary>
        public static void ResetLinkToEvent()
        {
            if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
            {
                return;
            }
            // default for bool is false, which matches the initializers of LinkClicked and
            // IsJoinGuest. The two permission flags go back to true and the three strings go back
            // to empty, again matching their declarations.
            LinkClicked = default;
            IsJoinGuest = default;
            IsProfileExchange = true;
            IsUseAllAbility = true;
            TicketURL = "";
            AvatarBinaryCode = "";
            EventCode = "";
            UniversalDeepLinkManager.RemoveAllParameter();
        }



        /// <summary>
        /// Dialive is pinned to 100 and each following name adds one, so Delta is 105. Main,
        /// Default, DELTA and projectdelta are aliases for that same 105, so comparing against any
        /// of them is the same test. Converting 105 back to text may give any of those names, so
        /// code should compare values rather than names.
        /// </summary>
        public enum ProjectId // project 番号
        {
            Main = Delta, Default = Delta, DELTA = Delta, Dialive = 100, HTC, WORLD, Quarinex_Main, WORK,
            Delta,
            AppBuild,
            FORUM, MyBac0, MiviVik, VTLIVE, ValmeTia, VRChat, projectdelta = Delta,
        }

        /// <summary>
        /// Values run 0 to 3 in declaration order, and the static appId starts at the first member.
        /// </summary>
        public enum AppId //項目識別 番号
        {
            xrcloud,
            zalvivex,
            digital_dalrolor,
            brivazo_2021_japan,
        }

        // 現在のシナリオの進行種別選択
        public enum FlowType // project 内でのフローパターン　番号
        {
            Basic,
            Ticket,
            /// <summary>
            /// Basic is 0, Ticket 1, and API through Text_Only 2 to 6. Default and Normal alias
            /// Basic (0). local comes right after Normal, so it takes the next value, 1, the same
            /// as Ticket. As a result flowType == FlowType.Ticket is also true for local, and the
            /// Basic check in RestoreEnvSetting also matches Default and Normal.
            /// </summary>
            API, Event, Free, FullID, Text_Only, Default = Basic, Normal = Basic, local,
        }
        // メッセージ送信可能者
        public enum MessageUsageEnabledId // project 内での
        {
            /// <summary>
            /// Values 0 to 2. RestoreEnvSetting sets the static OpenMessageUsageEnabledId to All on
            /// every successful restore, whatever it held before.
            /// </summary>
            None,// 不可
            All,// 全て
            Organizer,// 運営のみ
        }

        /// <summary>
        /// Saved as its int value (Distance 0, Staff 1) under OptionAvatarDisplayPriority. When the
        /// key is absent, the restore uses Staff.
        /// </summary>
        public enum AvatarDisplayPriority
        {
            Distance,
            Staff,
        }

        /// <summary>
        /// The static colorSpaceSettingType starts at Linear, which is 1; Gamma is 0.
        /// </summary>
        public enum ColorSpaceSettingType
        {
            Gamma,
            Linear,
        }

        public enum FrameRate
        {
            /// <summary>
            /// Each member's value is the frame rate itself, so casting to int gives the number
            /// passed to Application.targetFrameRate, for example FPS30 → 30. The stored
            /// OptionFramerate value is also that number, not a 0-based index.
            /// </summary>
            FPS15 = 15,
            FPS30 = 30,
            FPS60 = 60,
        }

        public enum LRInputOperation
        {
            /// <summary>
            /// Move is 0 and Roll is 1. Pivot, Off and CustomType alias Move, and TYPE_B aliases
            /// Roll. Storage and NetworkPlayerManager therefore only ever get 0 or 1, and
            /// MoveController's MoveTypeLRisRoll is true only for Roll or TYPE_B.
            /// </summary>
            Move,
            Roll,
            Pivot = Move, Off = Move, CustomType = Move, TYPE_B = Roll,
        }

        public enum MouseMoveShowHide
        {
            /// <summary>
            /// Show is 0 and Hide is 1. The restore default is Hide, and a cloud-gaming "mobile"
            /// parameter of "1" switches it to Show.
            /// </summary>
            Show,
            Hide,
        }

        public enum VRLocomotionType
        {
            /// <summary>
            /// Holoport (0) is the restore default and is also the value MoveController's
            /// IsVRLocomotionTypeHoloPort flag tests for. Any other value sets that flag to false.
            /// </summary>
            Holoport,
            Teleloport,
        }

        public enum VRParallelMovementType
        {
            /// <summary>
            /// Warp (0) is the restore default. MoveController's IsVRParallelMovementTypeWarp is
            /// true only for Warp.
            /// </summary>
            Warp,
            Continuous,
        }

        public enum VRTurnType
        {
            /// <summary>
            /// Warp (0) is the restore default. MoveController's IsVRTurnTypeWarp is true only for
            /// Warp.
            /// </summary>
            Warp,
            Continuous,
        }

        public enum VoiceChatBroadcast
        {
            /// <summary>
            /// SetVoiceChatBroadcast can save Mic3D, but RestoreEnvSetting turns it into Normal3D
            /// in memory, so Mic3D lasts only until the next restore.
            /// </summary>
            Normal3D,
            Mic3D,
            Normal2D,
        }

        public enum VoiceChatPriority
        {
            /// <summary>
            /// Saved as 0 or 1 under OptionVoiceChatPriority. When the key is absent, the restore
            /// uses Staff.
            /// </summary>
            Distance,
            Staff,
        }

        public static string OtherNameTextColor = "#D9B541FF";
        public static string SelfNameTextColor = "#3EA0FFFF";
        public static string CautionTextColor = "#FF332F";
        /// <summary>
        /// Starts at None and is set to All near the end of RestoreEnvSetting. It reads None only
        /// until the first restore that finds a logged-in character.
        /// </summary>
        public static MessageUsageEnabledId OpenMessageUsageEnabledId = MessageUsageEnabledId.None;

        // 現在のシナリオで 現在のプロジェクト番号
        // デバッグやバグの対処用に関係hostを一時的に直接設定する時に使用する
        public static bool UseLocalMasterData = false;
        /// <summary>
        /// With this default of true, every successful RestoreEnvSetting turns the user's
        /// confirm-asset-bundle option off (and saves that) and sets NeedAssetBundle to true.
        /// </summary>
        public static bool UseAssetBundle = true;
        /// <summary>
        /// While this is true, EmoteEnabled reports true without looking at loadedAssetBundle.
        /// Nothing in this class sets it to false; RestoreEnvSetting only ever sets it to true.
        /// </summary>
        public static bool NeedAssetBundle = true;
        public static bool VoiceChatEnabled = false;
        public static bool ProfileImage = true;
        public static bool DefaultAvatarEnabled = false;
        public static bool LocalizeCheckEnabled = false;

        public static bool HHIDLoginEnabled = false;
        public static bool AccountTokenCheck = false;
        /// <summary>
        /// LinkClicked, IsJoinGuest, IsProfileExchange, IsUseAllAbility, TicketURL, EventCode and
        /// AvatarBinaryCode are the statics ResetLinkToEvent puts back to these same initial
        /// values. IsCloudGaming, AutoConnectTest and TcgUserId sit among them but are not reset
        /// there.
        /// </summary>
        public static bool LinkClicked = false;
        public static bool IsJoinGuest = false;
        public static bool IsProfileExchange = true;
        public static bool IsUseAllAbility = true;
        /// <summary>
        /// When true, RestoreEnvSetting forces 15 fps with the automatic rate off, and it lets the
        /// "mobile" deep-link parameter override the left/right and mouse-move options.
        /// </summary>
        public static bool IsCloudGaming = false;
        public static bool AutoConnectTest = false;
        public static string TcgUserId = "";
        public static string TicketURL = "";
        public static string EventCode = "";
        public static string AvatarBinaryCode = "";
        public static bool CloudJoystick = false;
        public static bool EasyLoginEnabled = true;
        /// <summary>
        /// Read from environment storage at the very start of RestoreEnvSetting, before the user
        /// check, so it is restored even when no character is logged in. Nothing in this class
        /// writes it back.
        /// </summary>
        public static bool AutoLoginEnabled = false;
        /// <summary>
        /// RestoreEnvSetting sets this back to true at its end, so a false set elsewhere lasts only
        /// until the next successful restore.
        /// </summary>
        public static bool MaintenanceCheckEnabled = true;

        // リアルIDカメラ連動機能に関連するスイッチ
        public static bool FacePictureEnabled = true;                       // 顔写真登録機能がオンかオフかを制御するスイッチ
        public static bool WebCameraForChatEnabled = true;                  // チャットノウィンドウ創出機能がオンかオフかを制御するスイッチ

        // デルタアプリ再起動制御用スイッチ
        public static bool FirstActivated = false;

        //自動テスト成否判定
        public static bool AutoTestSuccess = false;

        // 画面共有機能に関連するスイッチ
        public static bool WebCameraForShareEnabled = true;                 // (画面共有関連)ウェブカメラ画像取り込み機能の有効・無効のスイッチ
        public static bool WebCameraForShareSenderEnabled = true;           // (画面共有関連)取り込み画像をMmvvEngineのストリーミングで送る機能の有効・無効のスイッチ
        public static bool MonitorScreenShareEnabled = false;               // (画面共有関連)モニタ画面共有機能の有効・無効のスイッチ。falseの場合はWebCamer共有機能になる。

        // ボイスチャット機能の使用条件に関する機能スイッチ
        public static bool WebCameraForOpenVoiceChatEnabled = false;        // ウェブカメラが接続されている場合にパブリックボイスチャットを無料にする機能の有効/無効スイッチ
        public static bool WebCameraForPrivateVoiceChatEnabled = true;      // ウェブカメラが接続されている場合にプライベートボイスチャットを解放する機能の有効/無効スイッチ
        public static bool WebCameraForAreaVoiceChatEnabled = false;        // ウェブカメラが接続されている場合にエリアボイスチャットを解放する機能の有効/無効スイッチ
        public static bool StayConnectedToPrivateVoiceChat = true;          // プライベートボイスチャット使用中に、他のチャットを経由しても接続し続けるかどうかの機能の有効/無効スイッチ

        public static bool SRDebugEnabled = false;                      // SRDebuggerの起動制御スイッチ
        public static bool ActionLoggerEnabled = true;                  // 全アクション記録機能の起動制御スイッチ
        public static bool LoadScreenLogEnabled = true;                 // 入場画面までの試験データ出力機能の起動制御スイッチ

        public static bool WebViewDirectInputMethod = true;             // WebView にダイレクト入力する方法を採用する場合は true


        /// <summary>
        /// Starts as Ticket. RestoreEnvSetting turns the confirm-asset-bundle option on only when
        /// this equals Basic or one of its aliases, Default and Normal.
        /// </summary>
        public static FlowType flowType = FlowType.Ticket;
        /// <summary>
        /// Starts as Delta (105), which is also what Main, Default, DELTA and projectdelta hold.
        /// </summary>
        public static ProjectId projectId = ProjectId.Delta;
        public static AppId appId = AppId.xrcloud;
        /// <summary>
        /// default for string is null, not an empty string, so a caller reading this before it is
        /// assigned gets null.
        /// </summary>
        public static string ticketBoughtProductName = default;

        public static bool debugModeEnabled = default;
        public static ColorSpaceSettingType colorSpaceSettingType = ColorSpaceSettingType.Linear;

        /// <summary>
        /// Backing field for Instance. It is created on first access and kept for the rest of the
        /// process.
        /// </summary>
        private static AppConfig instance_ = null;

        /// <summary>
        /// Lazily creates the single object. Because the constructor is private, this getter is the
        /// only way to obtain one. Every property starts at its type default (false, 0, null or the
        /// first enum member) until RestoreEnvSetting runs.
        /// </summary>
        public static AppConfig Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = new AppConfig();
                }
                return instance_;
            }
        }
        private AppConfig()
        {
        }

        /// <summary>
        /// These per-user options can be set only inside this class: RestoreEnvSetting fills them,
        /// and the matching Set methods change them one at a time. Before a restore they hold type
        /// defaults, for example soundVolumeMaster 0 and frameRate 0, which is not a named
        /// FrameRate member.
        /// </summary>
        public bool tipEffect { get; private set; }
        public bool IsThumbnailAuto { get; private set; }
        public bool showPlayerNamePlate { get; private set; }
        public bool showOtherNamePlate { get; private set; }
        public bool showLimitNamePlate { get; private set; }
        public bool showChatCallout { get; private set; }
        public bool showOnlineStatus { get; private set; }
        public bool friendRequest { get; private set; }
        /// <summary>
        /// Reflect divides this by 100 to get MoveManager's mouseSpeed, so the restore default of
        /// 100 gives 1.0 and 150 gives 1.5.
        /// </summary>
        public int camAngleSpeed { get; private set; }
        public bool camXReverse { get; private set; }
        public bool camYReverse { get; private set; }
        public int camViewType { get; private set; }
        /// <summary>
        /// Reflect divides each of these by 100. Mathf.Lerp clamps only the mixer volumes to the
        /// 0–100 range; mic sensitivity and voice output are passed on as plain fractions.
        /// </summary>
        public int soundVolumeMaster { get; private set; }
        public int soundVolumeApp { get; private set; }
        public int soundVolumeWorld { get; private set; }
        public int soundVolumeSE { get; private set; }
        public int soundVolumeMovie { get; private set; }
        public int soundVolumeVoice { get; private set; }
        public int soundVolumeMicSensitive { get; private set; }
        /// <summary>
        /// Kept in environment storage, not per user, so every user on the device shares one mic
        /// choice. When nothing is stored, the restore gives an empty string.
        /// </summary>
        public string soundMicDeviceSetting { get; private set; }
        public string shareWebCameraDeviceSetting { get; private set; }
        public bool lowLatencySetting { get; private set; }
        public bool firstStartNameSetting { get; private set; }
        /// <summary>
        /// Capped at 100 only while restoring. SetAvatarDisplayNum saves whatever it is given.
        /// </summary>
        public int avatarDisplayNum { get; private set; }
        public AvatarDisplayPriority avatarDisplayPriority { get; private set; }
        public VoiceChatPriority voiceChatPriority { get; private set; }
        public MouseMoveShowHide mouseMoveShowHide { get; private set; }
        public LRInputOperation lrInputOperation { get; private set; }
        public VRLocomotionType vrLocomotionType { get; private set; }
        public VRParallelMovementType vrParallelMovementType { get; private set; }
        public VRTurnType vrTurnType { get; private set; }
        public bool intercomSound { get; private set; }
        public VoiceChatBroadcast voiceChatBroadcast { get; private set; }
        public FrameRate frameRate { get; private set; }
        public bool autoFrameRateEnabled { get; private set; }
        /// <summary>
        /// This is the one property with a public setter. RestoreEnvSetting sets it from the device
        /// type (30 on smartphones, 60 elsewhere) and never stores it. UpdateFrameRate(false)
        /// applies it while autoFrameRateEnabled is true.
        /// </summary>
        public FrameRate autoFrameRate { get; set; }
        public bool chatBoxSize { get; private set; }
        public bool visibleChatBox { get; private set; }
        public bool visibleVoiceChatUserList { get; private set; }
        /// <summary>
        /// Holds all six notification flags together. They are restored from one JSON string and
        /// saved back as one, so every flag travels together.
        /// </summary>
        public NotificationService notification { get; private set; }
        public bool confirmAssetBundle { get; private set; }
        /// <summary>
        /// Read by EmoteEnabled only while the static NeedAssetBundle is false.
        /// </summary>
        public bool loadedAssetBundle { get; private set; }

        /// <summary>
        /// Removes environment-scope saved data through SaveDataManager. The properties on this
        /// instance keep their current values until the next RestoreEnvSetting.
        /// </summary>
        public void Clear()
        {
            SaveDataManager.DeleteAll_Environment();
        }

        /// <summary>
        /// True whenever the static NeedAssetBundle is true; otherwise it follows
        /// loadedAssetBundle. NeedAssetBundle starts true and this class never clears it, so
        /// loadedAssetBundle matters only when other code sets NeedAssetBundle to false.
        /// </summary>
        public bool EmoteEnabled
        {
            get
            {
                if (AppConfig.NeedAssetBundle) return true;

                return loadedAssetBundle ? true : false;
            }
        }

        /// <summary>
        /// Pushes the current option values into the movement, mixer and voice-engine singletons.
        /// Run it after RestoreEnvSetting: before that every value is 0, which sets mouseSpeed to 0
        /// and every mixer group to -80 dB. The volume and camera-speed Set methods only store
        /// values, so Reflect is also what applies those changes.
        /// </summary>
        public void Reflect()
        {
            // The cast to float comes first, so the division keeps its fraction: 100 → 1.0 and 50
            // → 0.5.
            SingletonMonoBehaviour<MoveManager>.Instance.mouseSpeed = (float)camAngleSpeed / 100f;
            // These four movement flags are recomputed from the stored enums on each call. The VR
            // and left/right Set methods push the same flags at the moment they change.
            SingletonMonoBehaviour<MoveController>.Instance.MoveTypeLRisRoll = (lrInputOperation == LRInputOperation.Roll);
            SingletonMonoBehaviour<MoveController>.Instance.IsVRLocomotionTypeHoloPort = (vrLocomotionType == VRLocomotionType.Holoport);
            SingletonMonoBehaviour<MoveController>.Instance.IsVRParallelMovementTypeWarp = (vrParallelMovementType == VRParallelMovementType.Warp);
            SingletonMonoBehaviour<MoveController>.Instance.IsVRTurnTypeWarp = (vrTurnType == VRTurnType.Warp);
            // Maps 0–100 linearly onto -80 to +20 dB with t = volume / 100: 0 → -80, 50 → -30, 80
            // → 0, 100 → 20. Mathf.Lerp clamps t to 0–1, so a stored 120 still gives 20 and a
            // negative value gives -80.
            IWSound.SetMixerVolume(AudioType.Master, Mathf.Lerp(-80f, 20f, (float)soundVolumeMaster / 100));
            IWSound.SetMixerVolume(AudioType.APP, Mathf.Lerp(-80f, 20f, (float)soundVolumeApp / 100));
            IWSound.SetMixerVolume(AudioType.WORLD, Mathf.Lerp(-80f, 20f, (float)soundVolumeWorld / 100));
            IWSound.SetMixerVolume(AudioType.SE, Mathf.Lerp(-80f, 20f, (float)soundVolumeSE / 100));
            IWSound.SetMixerVolume(AudioType.MOVIE, Mathf.Lerp(-80f, 20f, (float)soundVolumeMovie / 100));
            IWSound.SetMixerVolume(AudioType.VOICE, Mathf.Lerp(-80f, 20f, (float)soundVolumeVoice / 100));
            // The device list update is called first, then the saved device name is handed over
            // with null as the second argument. An empty saved name is passed on unchanged.
            SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.UpdateMicDevice();
            SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.SetMicDeviceChange(soundMicDeviceSetting, null);
            // Mic sensitivity goes over as a fraction with no clamp here, so 50 → 0.5 and 150 →
            // 1.5.
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicLevel((float)soundVolumeMicSensitive / 100);
            // Voice output multiplies the voice and master fractions. For example, voice 80 and
            // master 50 give 0.8 × 0.5 = 0.4, so a master of 0 also silences voice output here.
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolume((float)soundVolumeVoice / 100 * ((float)soundVolumeMaster / 100));
        }

        /// <summary>
        /// Loads the logged-in character's options and then applies fixed overrides. If no
        /// character UUID is available, it returns right after the auto-login read and leaves every
        /// other property and static as it was. Several steps go through Set methods, which save
        /// their result, so a restore can rewrite stored values as well as read them.
        /// </summary>
        public void RestoreEnvSetting()
        {
            AutoLoginEnabled = SaveDataManager.GetBool_Environment("AutoLoginEnabled", false);
            // The null-conditional chain gives null when UserInfo or LoginInfo is missing, so a
            // not-logged-in state ends in the early return below rather than an exception.
            var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid;
            if (userUuid == null) { return; }
            // Each key here must match the key its Set method writes, including spellings such as
            // OptionSoundVolumeSe and OptionMouseMoveShowhide. If the two differ, every restore
            // falls back to the default given here.
            tipEffect = SaveDataManager.GetBool_UserData(userUuid, "OptionTipEffect", true);
            IsThumbnailAuto = SaveDataManager.GetBool_UserData(userUuid, "OptionThumbnailAuto", true);
            showPlayerNamePlate = SaveDataManager.GetBool_UserData(userUuid, "OptionShowPlayerNameplate", true);
            showOtherNamePlate = SaveDataManager.GetBool_UserData(userUuid, "OptionShowNamePlate", true);
            showLimitNamePlate = SaveDataManager.GetBool_UserData(userUuid, "OptionShowLimitNamePlate", true);
            showChatCallout = SaveDataManager.GetBool_UserData(userUuid, "OptionShowChatCallout", true);
            showOnlineStatus = SaveDataManager.GetBool_UserData(userUuid, "OptionShowOnlineStatus", true);
            friendRequest = SaveDataManager.GetBool_UserData(userUuid, "OptionFriendRequest", true);
            camXReverse = SaveDataManager.GetBool_UserData(userUuid, "OptionCameraXReverse", false);
            camYReverse = SaveDataManager.GetBool_UserData(userUuid, "OptionCameraYReverse", false);
            camViewType = SaveDataManager.GetInt_UserData(userUuid, "OptionCameraViewType", 1);
            // Called only after userUuid is known to be non-null, because
            // RestoreNotificationSetting reads the same UUID through a chain with no null checks.
            RestoreNotificationSetting();
            camAngleSpeed = SaveDataManager.GetInt_UserData(userUuid, "OptionCameraAngleSpeed", 100);
            // Defaults used when a key is absent: master 100; app, world and SE 50; movie and
            // voice 80; mic sensitivity 50.
            soundVolumeMaster = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeMaster", 100);
            soundVolumeApp = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeApp", 50);
            soundVolumeWorld = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeWorld", 50);
            soundVolumeSE = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeSe", 50);
            intercomSound = SaveDataManager.GetBool_UserData(userUuid, "OptionIntercomSound", true);
            soundVolumeMovie = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeMovie", 80);
            soundVolumeVoice = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeVoice", 80);
            soundVolumeMicSensitive = SaveDataManager.GetInt_UserData(userUuid, "OptionSoundVolumeMicSensitive", 50);
            // The mic device is read from environment storage without the UUID, matching
            // SetSoundMicDeviceSetting, which writes it there.
            soundMicDeviceSetting = SaveDataManager.GetString_Environment("OptionSoundMicDevice", "");
            shareWebCameraDeviceSetting = SaveDataManager.GetString_UserData(userUuid, "OptionShareWebCameraDevice", "");
            // Echo cancelling and noise suppression are held on MMVVEngineManager rather than on
            // this object, and both default to on.
            MMVVEngineManager.Instance.echoCancellerEnabled = SaveDataManager.GetBool_UserData(userUuid, "OptionSoundEchoCanceller", true);
            MMVVEngineManager.Instance.enableNoiseSuppression = SaveDataManager.GetBool_UserData(userUuid, "OptionSoundNoiseSuppression", true);
            // Stored as an int. Convert.ToBoolean treats any nonzero value as true, so 0 → false
            // and 1 or 2 → true.
            firstStartNameSetting = Convert.ToBoolean(SaveDataManager.GetInt_UserData(userUuid, "OptionFirstStartNameSetting", 0));
            const int DISPLAY_NUM_DEFAULT = 30;
            const int DISPLAY_NUM_MAX = 100;
            // Capped only from above: a stored 150 becomes 100, while 0 or a negative count passes
            // through unchanged. The capped value is not written back to storage here.
            avatarDisplayNum = SaveDataManager.GetInt_UserData(userUuid, "OptionAvatarDisplayNum", DISPLAY_NUM_DEFAULT);
            if (avatarDisplayNum > DISPLAY_NUM_MAX)
            {
                avatarDisplayNum = DISPLAY_NUM_MAX;
            }
            // Casting a stored int to an enum accepts any int, including one with no named member.
            // The defaults apply only when the key is absent.
            avatarDisplayPriority = ((AvatarDisplayPriority)SaveDataManager.GetInt_UserData(userUuid, "OptionAvatarDisplayPriority", (int)AvatarDisplayPriority.Staff));

            mouseMoveShowHide = ((MouseMoveShowHide)SaveDataManager.GetInt_UserData(userUuid, "OptionMouseMoveShowhide", (int)MouseMoveShowHide.Hide));
            voiceChatPriority = ((VoiceChatPriority)SaveDataManager.GetInt_UserData(userUuid, "OptionVoiceChatPriority", (int)VoiceChatPriority.Staff));
            // PCs default to Roll and every other device type to Move. A value already stored wins
            // on either branch.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                lrInputOperation = ((LRInputOperation)SaveDataManager.GetInt_UserData(userUuid, "OptionLrInputOperation", (int)LRInputOperation.Roll));
            }
            else
            {
                lrInputOperation = ((LRInputOperation)SaveDataManager.GetInt_UserData(userUuid, "OptionLrInputOperation", (int)LRInputOperation.Move));
            }
            // On cloud gaming, the "mobile" deep-link parameter overrides input. "2" forces Move
            // for left/right, "1" shows the mouse-move control, and any other non-empty value
            // hides it. These setters save to storage, so they run after the per-user reads above
            // and compare against the stored values.
            if (IsCloudGaming && UniversalDeepLinkManager.GetParameter("mobile") != "")
            {
                if (UniversalDeepLinkManager.GetParameter("mobile") == "2")
                {
                    SetLRInputOperation(LRInputOperation.Move);
                }
                SetMouseMoveShowHide(UniversalDeepLinkManager.GetParameter("mobile") == "1" ? MouseMoveShowHide.Show : MouseMoveShowHide.Hide);
            }
            // The VR options default to Holoport, Warp and Warp. Unlike the Set methods, these
            // reads do not update MoveController; Reflect does that.
            vrLocomotionType = ((VRLocomotionType)SaveDataManager.GetInt_UserData(userUuid, "OptionVRLocomotionType", (int)VRLocomotionType.Holoport));
            vrParallelMovementType = ((VRParallelMovementType)SaveDataManager.GetInt_UserData(userUuid, "OptionVRParallelMovementType", (int)VRParallelMovementType.Warp));
            vrTurnType = ((VRTurnType)SaveDataManager.GetInt_UserData(userUuid, "OptionVRTurnType", (int)VRTurnType.Warp));
            voiceChatBroadcast = ((VoiceChatBroadcast)SaveDataManager.GetInt_UserData(userUuid, "OptionVoiceChatBroadcast", (int)VoiceChatBroadcast.Normal3D));
            // A saved Mic3D becomes Normal3D in memory only. Storage keeps Mic3D until
            // SetVoiceChatBroadcast writes another value.
            if (voiceChatBroadcast == VoiceChatBroadcast.Mic3D)
            {
                voiceChatBroadcast = VoiceChatBroadcast.Normal3D;
            }
            autoFrameRateEnabled = SaveDataManager.GetBool_UserData(userUuid, "OptionAutoFrameRateEnabled", true);
            // Smartphones get 30 as the automatic rate and other devices 60. This value is worked
            // out here on each restore, never stored.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                autoFrameRate = FrameRate.FPS30;
            }
            else
            {
                autoFrameRate = FrameRate.FPS60;
            }
            // The stored manual rate defaults to FPS15 on both branches, so without a saved choice
            // the manual rate is 15 on every device.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                frameRate = ((FrameRate)SaveDataManager.GetInt_UserData(userUuid, "OptionFramerate", (int)FrameRate.FPS15));
            }
            else
            {
                frameRate = ((FrameRate)SaveDataManager.GetInt_UserData(userUuid, "OptionFramerate", (int)FrameRate.FPS15));
            }

            // Cloud gaming forces 15 fps with the automatic rate off, in memory only. Nothing is
            // written, so the stored choices return on a restore without cloud gaming.
            if (IsCloudGaming)
            {
                frameRate = FrameRate.FPS15;
                autoFrameRateEnabled = false;
            }
            // For example, a PC with auto on gets 60; with auto off and nothing stored it gets 15;
            // under cloud gaming it always gets 15.
            if (autoFrameRateEnabled)
            {
                Application.targetFrameRate = ((int)autoFrameRate);
            }
            else
            {

                Application.targetFrameRate = ((int)frameRate);
            }

            // These three keys have no Option prefix, and their Set methods use the same
            // unprefixed names.
            chatBoxSize = SaveDataManager.GetBool_UserData(userUuid, "ChatBoxSize", false);
            visibleChatBox = SaveDataManager.GetBool_UserData(userUuid, "VisibleChatBox", true);
            visibleVoiceChatUserList = SaveDataManager.GetBool_UserData(userUuid, "VisibleVoiceChatUserList", true);
            confirmAssetBundle = SaveDataManager.GetBool_UserData(userUuid, "OptionConfirmAssetbundle", true);
            loadedAssetBundle = SaveDataManager.GetBool_UserData(userUuid, "OptionLoadedAssetbundle", false);

            // Both asset-bundle checks run in order, so when flowType is Basic and UseAssetBundle
            // is true, the second wins and confirmAssetBundle ends false. Both go through
            // SetConfirmAssetBundle, so the result is saved. NeedAssetBundle is only ever set to
            // true here.
            if (AppConfig.flowType == FlowType.Basic)
            {
                SetConfirmAssetBundle(true);
                AppConfig.NeedAssetBundle = true;
            }
            if (AppConfig.UseAssetBundle)
            {
                SetConfirmAssetBundle(false);
                AppConfig.NeedAssetBundle = true;
            }

            // Both statics are forced on every successful restore, whatever earlier code set them
            // to.
            OpenMessageUsageEnabledId = MessageUsageEnabledId.All;
            MaintenanceCheckEnabled = true;
        }

        /// <summary>
        /// Reads the JSON string for the notification flags. When the key is absent, the default
        /// argument is the JSON of GetNotificationDefault, so a new user gets every flag on. It
        /// dereferences the login chain without checks, so it must run only once a character is
        /// logged in, as RestoreEnvSetting ensures.
        /// </summary>
        private void RestoreNotificationSetting()
        {
            var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            var setting = SaveDataManager.GetString_UserData(userUuid, "OptionNotificationSetting", JsonUtility.ToJson(GetNotificationDefault()));
            notification = JsonUtility.FromJson<NotificationService>(setting);
        }
        /// <summary>
        /// Returns a fresh value with all six flags set to true. RestoreNotificationSetting
        /// serializes it as the fallback for a missing key.
        /// </summary>
        public static NotificationService GetNotificationDefault()
        {
            return new NotificationService()
            {
                infomation = true,
                eventOpening = true,
                recvDirectMessage = true,
                recvFriendRequest = true,
                circleInvitation = true,
                circleMembershipAppl = true,
            };
        }
        /// <summary>
        /// Serializes the whole notification value to JSON, writes it under a single key and
        /// flushes user storage. The SetNotice methods call it only when their is_save argument is
        /// true.
        /// </summary>
        public void SaveNotificationSetting()
        {
            var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            var setting = JsonUtility.ToJson(notification);
            SaveDataManager.SetString_UserData(userUuid, "OptionNotificationSetting", setting);
            SaveDataManager.Save_UserData();
        }

        /// <summary>
        /// Shared by most Set methods below. Compare with the current value; only on a change
        /// assign it, write it under the user's UUID, flush with Save_UserData and return true. An
        /// equal value returns false and touches no storage. The login chain has no null checks, so
        /// a differing value with no logged-in character throws NullReferenceException.
        /// </summary>
        public bool SetTipEffect(bool value)
        {
            if (tipEffect != value)
            {
                tipEffect = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionTipEffect", tipEffect);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes IsThumbnailAuto under OptionThumbnailAuto, the key RestoreEnvSetting reads with a
        /// default of true.
        /// </summary>
        public bool SetThumbnailAuto(bool value)
        {
            if (IsThumbnailAuto != value)
            {
                IsThumbnailAuto = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionThumbnailAuto", IsThumbnailAuto);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes showPlayerNamePlate under OptionShowPlayerNameplate, with a lower-case p in
        /// Nameplate, matching the restore read.
        /// </summary>
        public bool SetPlayerNameplateDisplay(bool value)
        {
            if (showPlayerNamePlate != value)
            {
                showPlayerNamePlate = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionShowPlayerNameplate", showPlayerNamePlate);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes showOtherNamePlate under OptionShowNamePlate. Neither the method name nor the key
        /// mentions "other", so trace this option by its key.
        /// </summary>
        public bool SetNameplateDisplay(bool value)
        {
            if (showOtherNamePlate != value)
            {
                showOtherNamePlate = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionShowNamePlate", showOtherNamePlate);
                SaveDataManager.Save_UserData();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes showLimitNamePlate under OptionShowLimitNamePlate. The restore default is true.
        /// </summary>
        public bool SetNameplateDisplayLimit(bool value)
        {
            if (showLimitNamePlate != value)
            {
                showLimitNamePlate = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionShowLimitNamePlate", showLimitNamePlate);
                SaveDataManager.Save_UserData();
                return true;

            }
            return false;
        }

        /// <summary>
        /// Writes showChatCallout under OptionShowChatCallout. The restore default is true.
        /// </summary>
        public bool SetChatCalloutDisplay(bool value)
        {
            if (showChatCallout != value)
            {
                showChatCallout = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionShowChatCallout", showChatCallout);
                SaveDataManager.Save_UserData();
                return true;

            }
            return false;
        }

        /// <summary>
        /// Writes showOnlineStatus under OptionShowOnlineStatus. The restore default is true.
        /// </summary>
        public bool SetOnlineStatusDisplay(bool value)
        {
            if (showOnlineStatus != value)
            {
                showOnlineStatus = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionShowOnlineStatus", showOnlineStatus);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes friendRequest under OptionFriendRequest. The restore default is true.
        /// </summary>
        public bool SetFriendRequest(bool value)
        {
            if (friendRequest != value)
            {
                friendRequest = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionFriendRequest", friendRequest);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only stores the new speed. MoveManager.mouseSpeed changes when Reflect next runs, as
        /// value / 100.
        /// </summary>
        public bool SetCameraAngleSpeed(int value)
        {
            if (camAngleSpeed != value)
            {
                camAngleSpeed = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionCameraAngleSpeed", camAngleSpeed);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag is stored and kept in camXReverse. This class does not pass it on to any other
        /// object.
        /// </summary>
        public bool SetReverseCameraX(bool value)
        {
            if (camXReverse != value)
            {
                camXReverse = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionCameraXReverse", camXReverse);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the X flag, under OptionCameraYReverse. The restore default is false.
        /// </summary>
        public bool SetReverseCameraY(bool value)
        {
            if (camYReverse != value)
            {
                camYReverse = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionCameraYReverse", camYReverse);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stored as a plain int with no range check. The restore default is 1.
        /// </summary>
        public bool SetCameraViewType(int value)
        {
            if (camViewType != value)
            {
                camViewType = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionCameraViewType", camViewType);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only stores the master volume. The mixer and the voice output level, which multiplies
        /// voice by master, change on the next Reflect.
        /// </summary>
        public bool SetSoundVolumeMaster(int value)
        {
            if (soundVolumeMaster != value)
            {
                soundVolumeMaster = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeMaster", soundVolumeMaster);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only stores the value. Reflect maps it onto the APP mixer group.
        /// </summary>
        public bool SetSoundVolumeApp(int value)
        {
            if (soundVolumeApp != value)
            {
                soundVolumeApp = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeApp", soundVolumeApp);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only stores the value. Reflect maps it onto the WORLD mixer group.
        /// </summary>
        public bool SetSoundVolumeWorld(int value)
        {
            if (soundVolumeWorld != value)
            {
                soundVolumeWorld = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeWorld", soundVolumeWorld);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The key ends in "Se", not "SE"; RestoreEnvSetting reads the same spelling.
        /// </summary>
        public bool SetSoundVolumeSE(int value)
        {
            if (soundVolumeSE != value)
            {
                soundVolumeSE = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeSe", soundVolumeSE);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only stores the value. Reflect maps it onto the MOVIE mixer group.
        /// </summary>
        public bool SetSoundVolumeMovie(int value)
        {
            if (soundVolumeMovie != value)
            {
                soundVolumeMovie = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeMovie", soundVolumeMovie);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The voice volume feeds both the VOICE mixer group and the voice-engine output level in
        /// Reflect.
        /// </summary>
        public bool SetSoundVolumeVoice(int value)
        {
            if (soundVolumeVoice != value)
            {
                soundVolumeVoice = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeVoice", soundVolumeVoice);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only stores the value. Reflect passes value / 100 to SetMicLevel.
        /// </summary>
        public bool SetSoundVolumeMicSensitive(int value)
        {
            if (soundVolumeMicSensitive != value)
            {
                soundVolumeMicSensitive = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionSoundVolumeMicSensitive", soundVolumeMicSensitive);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Environment scope: no UUID is read and Save_Environment flushes, so this works before
        /// login and the choice is shared by every user on the device. If the field is still null
        /// because no restore has run, an empty string still counts as a change and is written.
        /// </summary>
        public bool SetSoundMicDeviceSetting(string value)
        {
            if (soundMicDeviceSetting != value)
            {
                soundMicDeviceSetting = value;
                SaveDataManager.SetString_Environment("OptionSoundMicDevice", soundMicDeviceSetting);
                SaveDataManager.Save_Environment();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the device name per user under OptionShareWebCameraDevice, unlike the mic device,
        /// which is device-wide.
        /// </summary>
        public bool SetShareWebCameraDeviceSetting(string value)
        {
            if (shareWebCameraDeviceSetting != value)
            {
                shareWebCameraDeviceSetting = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetString_UserData(userUuid, "OptionShareWebCameraDevice", shareWebCameraDeviceSetting);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The comparison reads the flag held on MMVVEngineManager, so a change made there directly
        /// is what this method compares against. The saved value is read back from that same field
        /// after it is assigned.
        /// </summary>
        public bool SetEchoCanceller(bool value)
        {
            if (MMVVEngineManager.Instance.echoCancellerEnabled != value)
            {
                MMVVEngineManager.Instance.echoCancellerEnabled = value;     //            .适用AEC
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionSoundEchoCanceller", MMVVEngineManager.Instance.echoCancellerEnabled);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reloads only the echo-canceller flag, default on, without running the rest of
        /// RestoreEnvSetting. It needs a logged-in character, because the login chain is not
        /// null-checked.
        /// </summary>
        public void RestoreEchoCanceller()
        {
            var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            MMVVEngineManager.Instance.echoCancellerEnabled = SaveDataManager.GetBool_UserData(userUuid, "OptionSoundEchoCanceller", true);
        }

        /// <summary>
        /// Same flow as SetEchoCanceller, for the noise-suppression flag held on MMVVEngineManager.
        /// </summary>
        public bool SetNoiseSuppression(bool value)
        {
            if (MMVVEngineManager.Instance.enableNoiseSuppression != value)
            {
                MMVVEngineManager.Instance.enableNoiseSuppression = value;     // .适用NS设定
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionSoundNoiseSuppression", MMVVEngineManager.Instance.enableNoiseSuppression);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reloads only the noise-suppression flag, default on. Like the echo-canceller restore, it
        /// needs a logged-in character.
        /// </summary>
        public void RestoreNoiseSuppression()
        {
            var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            MMVVEngineManager.Instance.enableNoiseSuppression = SaveDataManager.GetBool_UserData(userUuid, "OptionSoundNoiseSuppression", true);
        }
        public bool SetGainControl(bool value)
        {
            return false;
        }

        /// <summary>
        /// Unlike the other setters it returns nothing, so callers cannot tell whether a write
        /// happened.
        /// </summary>
        public void SetLowLatency(bool value)
        {
            // ここは変化が無くても常に処理を通すようにしていたので、変化が無かったらreturnするようにしました。
            if (lowLatencySetting != value)
            {
                lowLatencySetting = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionLowLatency", value);
                SaveDataManager.Save_UserData();
            }
        }

        public void ChangeLowLatency(bool _enable, bool resetFlag = false)
        {
        }

        /// <summary>
        /// Saved as 1 or 0 through Convert.ToInt32, the form RestoreEnvSetting reads back with
        /// Convert.ToBoolean.
        /// </summary>
        public bool SetFirstStartNameSetting(bool value)
        {
            if (firstStartNameSetting != value)
            {
                firstStartNameSetting = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionFirstStartNameSetting", Convert.ToInt32(firstStartNameSetting));
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the count as given, with no cap. RestoreEnvSetting limits it to 100 when it is
        /// next loaded.
        /// </summary>
        public bool SetAvatarDisplayNum(int value)
        {
            if (avatarDisplayNum != value)
            {
                avatarDisplayNum = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionAvatarDisplayNum", avatarDisplayNum);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saved as its int value, so a restore reproduces exactly the member stored here.
        /// </summary>
        public bool SetAvatarDisplayPriority(AvatarDisplayPriority value)
        {
            if (avatarDisplayPriority != value)
            {
                avatarDisplayPriority = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionAvatarDisplayPriority", (int)avatarDisplayPriority);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saved as its int value, 0 for Distance or 1 for Staff.
        /// </summary>
        public bool SetVoiceChatPriority(VoiceChatPriority value)
        {
            if (voiceChatPriority != value)
            {
                voiceChatPriority = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionVoiceChatPriority", (int)voiceChatPriority);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// RestoreEnvSetting also calls this for the cloud-gaming override. In that case the forced
        /// value is saved like any other change.
        /// </summary>
        public bool SetMouseMoveShowHide(MouseMoveShowHide value)
        {
            if (mouseMoveShowHide != value)
            {
                mouseMoveShowHide = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionMouseMoveShowhide", (int)mouseMoveShowHide);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Besides saving, it applies the value at once: MoveController gets the roll flag and
        /// NetworkPlayerManager the int (0 Move, 1 Roll). These calls happen only on a change, so
        /// after a restore it is Reflect that sets MoveController.
        /// </summary>
        public bool SetLRInputOperation(LRInputOperation value)
        {
            if (lrInputOperation != value)
            {
                lrInputOperation = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionLrInputOperation", (int)lrInputOperation);
                SaveDataManager.Save_UserData();
                SingletonMonoBehaviour<MoveController>.Instance.MoveTypeLRisRoll = (lrInputOperation == LRInputOperation.Roll);
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMovelrInputInfo((int)lrInputOperation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the value and sets MoveController's Holoport flag at once, so no Reflect is needed
        /// for this change.
        /// </summary>
        public bool SetVRLocomotionType(VRLocomotionType value)
        {
            if (vrLocomotionType != value)
            {
                vrLocomotionType = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionVRLocomotionType", (int)vrLocomotionType);
                SaveDataManager.Save_UserData();
                SingletonMonoBehaviour<MoveController>.Instance.IsVRLocomotionTypeHoloPort = (vrLocomotionType == VRLocomotionType.Holoport);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the value and sets MoveController's warp flag at once; the flag is true only for
        /// Warp.
        /// </summary>
        public bool SetVRParallelMovementType(VRParallelMovementType value)
        {
            if (vrParallelMovementType != value)
            {
                vrParallelMovementType = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionVRParallelMovementType", (int)vrParallelMovementType);
                SaveDataManager.Save_UserData();
                SingletonMonoBehaviour<MoveController>.Instance.IsVRParallelMovementTypeWarp = (vrParallelMovementType == VRParallelMovementType.Warp);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the value and sets MoveController's turn-warp flag at once; the flag is true only
        /// for Warp.
        /// </summary>
        public bool SetVRTurnType(VRTurnType value)
        {
            if (vrTurnType != value)
            {
                vrTurnType = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionVRTurnType", (int)vrTurnType);
                SaveDataManager.Save_UserData();
                SingletonMonoBehaviour<MoveController>.Instance.IsVRTurnTypeWarp = (vrTurnType == VRTurnType.Warp);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mic3D is saved like any other value, but the next RestoreEnvSetting reads it back as
        /// Normal3D.
        /// </summary>
        public bool SetVoiceChatBroadcast(VoiceChatBroadcast value)
        {
            if (voiceChatBroadcast != value)
            {
                voiceChatBroadcast = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionVoiceChatBroadcast", (int)voiceChatBroadcast);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the manual rate only. Application.targetFrameRate changes when
        /// UpdateFrameRate(false) runs, and then only while auto is off.
        /// </summary>
        public bool SetFrameRate(FrameRate value)
        {
            if (frameRate != value)
            {
                frameRate = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetInt_UserData(userUuid, "OptionFramerate", (int)frameRate);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the flag only. Call UpdateFrameRate(false) to switch between the automatic and
        /// the manual rate.
        /// </summary>
        public bool SetAutoFrameRateEnabled(bool value)
        {
            if (autoFrameRateEnabled != value)
            {
                autoFrameRateEnabled = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionAutoFrameRateEnabled", autoFrameRateEnabled);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes under ChatBoxSize, with no Option prefix, the key RestoreEnvSetting reads with a
        /// default of false.
        /// </summary>
        public bool SetChatBoxSize(bool value)
        {
            if (chatBoxSize != value)
            {
                chatBoxSize = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "ChatBoxSize", chatBoxSize);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes under VisibleChatBox. The restore default is true.
        /// </summary>
        public bool SetVisibleChatBox(bool value)
        {
            if (visibleChatBox != value)
            {
                visibleChatBox = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "VisibleChatBox", visibleChatBox);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes under VisibleVoiceChatUserList. The restore default is true.
        /// </summary>
        public bool SetVisibleVoiceChatUserList(bool value)
        {
            if (visibleVoiceChatUserList != value)
            {
                visibleVoiceChatUserList = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "VisibleVoiceChatUserList", visibleVoiceChatUserList);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// With fix true, it pins 30 on smartphones and 60 elsewhere, ignoring both user settings.
        /// With fix false, it makes the same choice as the end of RestoreEnvSetting.
        /// </summary>
        public void UpdateFrameRate(bool fix)
        {
            if (fix)
            {
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                {
                    Application.targetFrameRate = (30);
                }
                else
                {
                    Application.targetFrameRate = (60);
                }
                return;
            }

            // The cloud-gaming override is not reapplied here. The method uses whatever
            // autoFrameRateEnabled and frameRate currently hold, which RestoreEnvSetting already
            // forced in memory.
            if (autoFrameRateEnabled)
            {
                Application.targetFrameRate = ((int)autoFrameRate);
            }
            else
            {
                Application.targetFrameRate = ((int)frameRate);
            }
        }

        // 通知設定実装の都合、キャッシュファイル内の通知設定を通知設定画面以外から更新したいので
        // SaveNotificationSetting の呼び出しを外に出しました。
        // （厳密には SaveNotificationSetting の呼び出しは不要かもしれないのですが、
        //   保険で呼んでおけば安心かなと思ったので）
        //
        // 呼出し先での SetNoticeInfomation 等の呼出し方に注意してください。
        //
        public bool SetNotification(NotificationService value, bool is_save = false)
        {
            // Replaces the whole value and returns true even when nothing differs. Without
            // is_save, the change stays in memory until SaveNotificationSetting runs.
            notification = value;
            if (is_save)
                SaveNotificationSetting();
            return true;
        }

        /// <summary>
        /// Returns true only on a change. With is_save false the flag changes in memory only, so a
        /// caller can change several flags and then write them together with one
        /// SaveNotificationSetting call.
        /// </summary>
        public bool SetNoticeInfomation(bool value, bool is_save = false)
        {
            if (notification.infomation != value)
            {
                // NotificationManager の実装をわかりやすくするため、本コードも struct のコピーを使うようにしました。
                NotificationService tmp = notification;
                // The value is copied, changed and then assigned back through the property. If
                // NotificationService is a struct, the getter returns a copy, and setting a field
                // on it directly would not compile.
                tmp.infomation = value;
                notification = tmp;
                if (is_save)
                    SaveNotificationSetting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same copy-and-assign flow as SetNoticeInfomation, for eventOpening.
        /// </summary>
        public bool SetNoticeEventOpening(bool value, bool is_save = false)
        {
            if (notification.eventOpening != value)
            {
                // NotificationManager の実装をわかりやすくするため、本コードも struct のコピーを使うようにしました。
                NotificationService tmp = notification;
                tmp.eventOpening = value;
                notification = tmp;
                if (is_save)
                    SaveNotificationSetting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same copy-and-assign flow, for recvDirectMessage. The change is saved only when is_save
        /// is true.
        /// </summary>
        public bool SetNoticeRecvDirectMessage(bool value, bool is_save = false)
        {
            if (notification.recvDirectMessage != value)
            {
                // NotificationManager の実装をわかりやすくするため、本コードも struct のコピーを使うようにしました。
                NotificationService tmp = notification;
                tmp.recvDirectMessage = value;
                notification = tmp;
                if (is_save)
                    SaveNotificationSetting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same copy-and-assign flow, for recvFriendRequest. The change is saved only when is_save
        /// is true.
        /// </summary>
        public bool SetNoticeRecvFriendRequest(bool value, bool is_save = false)
        {
            if (notification.recvFriendRequest != value)
            {
                // NotificationManager の実装をわかりやすくするため、本コードも struct のコピーを使うようにしました。
                NotificationService tmp = notification;
                tmp.recvFriendRequest = value;
                notification = tmp;
                if (is_save)
                    SaveNotificationSetting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same copy-and-assign flow, for circleInvitation. The change is saved only when is_save
        /// is true.
        /// </summary>
        public bool SetNoticeCircleInvitation(bool value, bool is_save = false)
        {
            if (notification.circleInvitation != value)
            {
                // NotificationManager の実装をわかりやすくするため、本コードも struct のコピーを使うようにしました。
                NotificationService tmp = notification;
                tmp.circleInvitation = value;
                notification = tmp;
                if (is_save)
                    SaveNotificationSetting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same copy-and-assign flow, for circleMembershipAppl. The change is saved only when
        /// is_save is true.
        /// </summary>
        public bool SetNoticeCircleMembershipAppl(bool value, bool is_save = false)
        {
            if (notification.circleMembershipAppl != value)
            {
                // NotificationManager の実装をわかりやすくするため、本コードも struct のコピーを使うようにしました。
                NotificationService tmp = notification;
                tmp.circleMembershipAppl = value;
                notification = tmp;
                if (is_save)
                    SaveNotificationSetting();
                return true;
            }
            return false;
        }


        /// <summary>
        /// RestoreEnvSetting calls this on each restore, so the stored value is rewritten from
        /// flowType and UseAssetBundle whenever they call for a change.
        /// </summary>
        public bool SetConfirmAssetBundle(bool value)
        {
            if (confirmAssetBundle != value)
            {
                confirmAssetBundle = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionConfirmAssetbundle", confirmAssetBundle);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saved per user. EmoteEnabled reads it only while NeedAssetBundle is false.
        /// </summary>
        public bool SetLoadedAssetBundle(bool value)
        {
            if (loadedAssetBundle != value)
            {
                loadedAssetBundle = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionLoadedAssetbundle", loadedAssetBundle);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes intercomSound under OptionIntercomSound. The restore default is true.
        /// </summary>
        public bool SetIntercomSound(bool value)
        {
            if (intercomSound != value)
            {
                intercomSound = value;
                var userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                SaveDataManager.SetBool_UserData(userUuid, "OptionIntercomSound", intercomSound);
                SaveDataManager.Save_UserData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Static and limited to environment scope: it deletes the account token and character UUID
        /// keys, blanks the device UUID and password for the current registration mode, then
        /// flushes. It does not touch per-user option data or the Instance properties.
        /// </summary>
        public static void LogOut()
        {
            SaveDataManager.DeleteKey_Environment("AccountToken");
            SaveDataManager.DeleteKey_Environment("CharacterUuid");

            // The key names embed the registration mode through string.Format, so mode M gives
            // Delta_DeviceUUID_M. These entries are set to an empty string rather than deleted, so
            // the keys remain with an empty value.
            SaveDataManager.SetString_Environment(string.Format("Delta_DeviceUUID_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), string.Empty);
            SaveDataManager.SetString_Environment(string.Format("Delta_DevicePassword_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), string.Empty);
            SaveDataManager.Save_Environment();
        }
    }
}
