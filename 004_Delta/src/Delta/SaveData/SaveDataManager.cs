/*
 * Stores app settings as string key-value pairs in two JSON files: one shared environment file,
 * and one file per user uuid. Both are written with encryption on. Initialize must run first to
 * build the directory paths under Application.persistentDataPath, which are separated by project
 * id and web request URL type. Each Get or Set call goes through a lazily loaded in-memory
 * dictionary (environmentData or userData) and edits only that, so nothing reaches disk until
 * Save_Environment or Save_UserData runs. The user cache holds one uuid at a time, and ints and
 * bools are kept as decimal text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Delta.Core.Utility;
using Delta.Utility;
using static Delta.Utility.JsonUtilityExtensions;
using UnityEngine;


namespace Delta.SaveData
{
    /// <summary> IWSDK側のセーブデータ管理クラス </summary>
    public static class SaveDataManager
    {
        /// <summary> DeltaLinkアカウントのログイン情報セーブキー（string） </summary>
        public const string DELTA_LINK_LOGIN_SAVE = "DeltaLinkLoginSave";
        /// <summary> DeltaLinkアカウントのアカウント名 </summary>
        public const string DELTA_ACCOUNT_NAME = "DeltaAccountName";
        /// <summary> DeltaAvatar表示メタ情報の表示設定 </summary>
        public const string DELTA_DEBUG_MODE_ENABLED = "DeltaDebugModeEnabled";
        /// <summary> DeltaLinkアカウントの登録モード </summary>
        public const string DELTA_ACCOUNT_REGISTRATION_MODE = "DeltaAccountRegistrationMode";
        /// <summary> アカウント自動ログインの有効化 </summary>
        public const string AUTO_LOGIN_ENABLED = "AutoLoginEnabled";
        /// <summary> アカウント名の入力を強制する </summary>
        public const string FORCE_INPUT_ACCOUNT_NAME = "ForceInputAccountName";
        /// <summary> アカウントトークン </summary>
        public const string ACCOUNT_TOKEN = "AccountToken";
        /// <summary> キャラクタUUID </summary>
        public const string CHARACTER_UUID = "CharacterUuid";
        /// <summary> ログイン状態を記録（email_keyでログインしたか否か） </summary>
        public const string USE_EMAIL_KEY = "UseEmailKey";
        /// <summary> 使用したマイクデバイス名の記録（ログアウトでも使用） </summary>
        public const string OPTION_SOUND_MIC_DEVICE = "OptionSoundMicDevice";
        /// <summary> 現在使用中のAvatarBinaryバージョン </summary>
        public const string DELTA_NOW_AVATAR_VERSION = "DeltaNowAvatarVersion";
        /// <summary> voice-chatで使用するマイクデバイス </summary>
        public const string DELTA_MIC = "DeltaMic";

        /// <summary> IWVR保存バージョン </summary>
        public const string VERSION = "Version";
        /// <summary>（旧）現在適用しているバイナリのコード </summary>
        public const string DELTA_NOW_AVATAR_BINARY_CODE = "DeltaNowAvatarBinaryCode";
        /// <summary> チュートリアル読了フラグ </summary>
        public const string DELTA_TUTORIAL_READING_CHECK = "DeltaTutrialReadingCheck";
        /// <summary> 初回起動チェック </summary>
        public const string IS_FIRST_START = "IsFirstStart";

        /// <summary> スクリーンショット/Ｇｉｆ保存時エフェクトのON/OFF </summary>
        public const string OPTION_TIP_EFFECT = "OptionTipEffect";
        /// <summary>（未使用）常時サムネイル撮影のON/OFF </summary>
        public const string OPTION_THUMBNAIL_AUTO = "OptionThumbnailAuto";
        /// <summary> 他人のネームタグの表示のON/OFF </summary>
        public const string OPTION_SHOW_PLAYER_NAMEPLATE = "OptionShowPlayerNameplate";
        /// <summary> 自拠点に表示するネームタグの表示のON/OFF </summary>
        public const string OPTION_SHOW_NAME_PLATE = "OptionShowNamePlate";
        /// <summary> 表示範囲制限の表示のON/OFF </summary>
        public const string OPTION_SHOW_LIMIT_NAME_PLATE = "OptionShowLimitNamePlate";
        /// <summary> チャットバブルの表示のON/OFF </summary>
        public const string OPTION_SHOW_CHAT_CALLOUT = "OptionShowChatCallout";
        /// <summary> プレイヤー操作状態（Active/Away/Busy）を表示する </summary>
        public const string OPTION_SHOW_ONLINE_STATUS = "OptionShowOnlineStatus";
        /// <summary> 送信者以外の友達リクエストを受け取るか否か </summary>
        public const string OPTION_FRIEND_REQUEST = "OptionFriendRequest";
        /// <summary> カメラ回転　X軸反転 </summary>
        public const string OPTION_CAMERA_X_REVERSE = "OptionCameraXReverse";
        /// <summary> カメラ回転　Y軸反転 </summary>
        public const string OPTION_CAMERA_Y_REVERSE = "OptionCameraYReverse";
        /// <summary> カメラ表示種類(プレイヤー目線/エーベルト目線/スマホ目線) </summary>
        public const string OPTION_CAMERA_VIEW_TYPE = "OptionCameraViewType";
        /// <summary> カメラ回転速度 </summary>
        public const string OPTION_CAMERA_ANGLE_SPEED = "OptionCameraAngleSpeed";
        /// <summary> マスターのサウンド値 </summary>
        public const string OPTION_SOUND_VOLUME_MASTER = "OptionSoundVolumeMaster";
        /// <summary> 音量 IWSDK音の値 </summary>
        public const string OPTION_SOUND_VOLUME_APP = "OptionSoundVolumeApp";

        /// <summary> 音量 拠点音の値 </summary>
        public const string OPTION_SOUND_VOLUME_WORLD = "OptionSoundVolumeWorld";
        /// <summary> 音量　SE(GetTicket,レベルアップ、マップワープ,セーフティ特別ダイアログ） 音の値 </summary>
        public const string OPTION_SOUND_VOLUME_SE = "OptionSoundVolumeSe";
        /// <summary> 点時イベント音の値 </summary>
        public const string OPTION_SOUND_VOLUME_MOVIE = "OptionSoundVolumeMovie";
        /// <summary> インカム音のストップ </summary>
        public const string OPTION_INTERCOM_SOUND = "OptionIntercomSound";
        /// <summary> 音量 ボイスチャット音の値 </summary>
        public const string OPTION_SOUND_VOLUME_VOICE = "OptionSoundVolumeVoice";
        /// <summary> 音量 マイク感度の値 </summary>
        public const string OPTION_SOUND_VOLUME_MIC_SENSITIVE = "OptionSoundVolumeMicSensitive";
        /// <summary> WEBカメラ共有すエリアで使用するカメラデバイスの名称(保存はWebCameraManagerで行われるため使用しない)</summary>
        public const string OPTION_SHARE_WEB_CAMERA_DEVICE = "OptionShareWebCameraDevice";
        /// <summary> マイク設定　エコーキャンセル </summary>
        public const string OPTION_SOUND_ECHO_CANCELLER = "OptionSoundEchoCanceller";
        /// <summary> マイク設定　デバイスからの特定のデータの読み込み遅延時間を短縮 </summary>
        public const string OPTION_LOW_LATENCY = "OptionLowLatency";
        /// <summary> マイク設定　ノイズ抑制 </summary>
        public const string OPTION_SOUND_NOISE_SUPPRESSION = "OptionSoundNoiseSuppression";
        /// <summary> マイク設定　自動ゲインコントロール </summary>
        public const string OPTION_SOUND_GAIN_CONTROL = "OptionSoundGainControl";
        /// <summary> 名前入力 </summary>
        public const string OPTION_FIRST_START_NAME_SETTING = "OptionFirstStartNameSetting";
        /// <summary> 適用する表示アバターの人数 </summary>
        public const string OPTION_AVATAR_DISPLAY_NUM = "OptionAvatarDisplayNum";
        /// <summary> 表示人数の優先度 </summary>
        public const string OPTION_AVATAR_DISPLAY_PRIORITY = "OptionAvatarDisplayPriority";
        /// <summary> ボイスチャットの再生優先設定 </summary>
        public const string OPTION_VOICE_CHAT_PRIORITY = "OptionVoiceChatPriority";
        /// <summary> マウスのPCのウィンドウ外の自動非表示設定 </summary>
        public const string OPTION_MOUSE_MOVE_SHOWHIDE = "OptionMouseMoveShowhide";
        /// <summary> 画面の左右の入力反転 </summary>
        public const string OPTION_LR_INPUT_OPERATION = "OptionLrInputOperation";
        /// <summary> ホームエリアでのボイスチャット送信のオンオフ </summary>
        public const string OPTION_VOICE_CHAT_BROADCAST = "OptionVoiceChatBroadcast";
        /// <summary> フレームレートの設定 </summary>
        public const string OPTION_FRAMERATE = "OptionFramerate";
        /// <summary> 表示パフォーマンスの設定 </summary>
        public const string OPTION_AUTO_FRAME_RATE_ENABLED = "OptionAutoFrameRateEnabled";
        /// <summary> 今後表示しない（確認） </summary>
        public const string OPTION_CONFIRM_ASSET_BUNDLE = "OptionConfirmAssetbundle";
        /// <summary> ロード待ち時間の誤差 </summary>
        public const string OPTION_LOADED_ASSET_BUNDLE = "OptionLoadedAssetbundle";
        /// <summary> おしらせの通知設定 </summary>
        public const string OPTION_NOTIFICATION_SETTING = "OptionNotificationSetting";
        /// <summary> VR移動タイプの設定 </summary>
        public const string OPTION_VR_LOCOMOTION_TYPE = "OptionVRLocomotionType";
        /// <summary> VRの平行移動位置補正設定 </summary>
        public const string OPTION_VR_PARALLEL_MOVEMENT_TYPE = "OptionVRParallelMovementType";
        /// <summary> VR回転タイプの設定 </summary>
        public const string OPTION_VR_TURN_TYPE = "OptionVRTurnType";
        /// <summary> 年齢制限の確認をしたかどうか </summary>
        public const string AGE_LIMIT_CHECK = "AgeLimitCheck";
        /// <summary> チャットボックスのサイズ </summary>
        public const string CHAT_BOX_SIZE = "ChatBoxSize";
        /// <summary> チャットボックスを表示するかどうか </summary>
        public const string VISIBLE_CHAT_BOX = "VisibleChatBox";
        /// <summary> ボイスチャットユーザーリストを表示するかどうか </summary>
        public const string VISIBLE_VOICE_CHAT_USER_LIST = "VisibleVoiceChatUserList";

        /// <summary> セーブデータを暗号化するか </summary>
        private const bool ENCRYPTION = true;

        /// <summary>
        /// 環境データの保存先ディレクトリパス
        /// </summary>
        public static string EnvironmentDataPath { get; private set; }

        /// <summary>
        /// ユーザデータの保存先ディレクトリパス
        /// </summary>
        public static string UserDataPath { get; private set; }

        /// <summary>
        /// Builds both directory paths and creates any folder that is missing. The paths are
        /// computed only here, so this must run before any load, save or delete in this class, and
        /// again if the URL type changes. A project id P with URL type T gives
        /// persistentDataPath/P/T/UserData and persistentDataPath/P/T/EnvironmentData.
        /// </summary>
        public static void Initialize()
        {
            UserDataPath = $"{Application.persistentDataPath}/{AppConfig.projectId}/" +
                $"{Network.WebRequest.WebRequestManager.URLtype}/UserData";

            // Directory.CreateDirectory also creates the intermediate project and URL-type
            // folders, so a fresh install needs no other setup.
            if (!Directory.Exists(UserDataPath))
            {
                Directory.CreateDirectory(UserDataPath);
            }

            EnvironmentDataPath = $"{Application.persistentDataPath}/{AppConfig.projectId}/" +
                $"{Network.WebRequest.WebRequestManager.URLtype}/EnvironmentData";

            if (!Directory.Exists(EnvironmentDataPath))
            {
                Directory.CreateDirectory(EnvironmentDataPath);
            }
        }

        /// <summary>
        /// 環境データのセーブファイルのパス
        /// </summary>
        private static string EnvironmentDataSavePath => EnvironmentDataPath + @"/EnvironmentData.json";

        /// <summary>
        /// 環境データをセーブファイルに書き込み
        /// </summary>
        private static void SaveEnvironmentDataToLocal(Serialization<string, string> value)
        {
            // Written with the ENCRYPTION flag, so LoadEnvironmentDataFromLocal must read the file
            // with the same flag to get the data back.
            SaveToJson(value, EnvironmentDataSavePath, ENCRYPTION);
        }

        /// <summary>
        /// Cached environment dictionary. Null means it is not loaded yet, and
        /// DeleteAll_Environment resets it to null to force a reload.
        /// </summary>
        private static Serialization<string, string> environmentData;

        /// <summary>
        /// 環境データをセーブファイルから読み取り
        /// </summary>
        private static Serialization<string, string> LoadEnvironmentDataFromLocal()
        {
            // After the first load every caller shares this one object, so edits made by the Set
            // methods are exactly what Save_Environment later writes.
            if (environmentData != null)
            {
                return environmentData;
            }

            // Loaded once per cache reset. The Get and Set methods index data.Target immediately,
            // so they depend on this returning an object with a usable Target even before any file
            // exists.
            environmentData = JsonUtilityExtensions.LoadFromJsonData<Serialization<string, string>>(EnvironmentDataSavePath, ENCRYPTION);
            return environmentData;
        }

        /// <summary>
        /// ユーザデータのセーブファイルのパス
        /// </summary>
        private static string UserDataSavePath(string uuid)
        {
            // Each user gets its own subfolder, for example uuid u1 maps to
            // UserData/u1/UserData.json, which DeleteAll_UserData(uuid) removes as a whole.
            return UserDataPath + $"/{uuid}/UserData.json";
        }

        /// <summary>
        /// ユーザデータをセーブファイルに書き込み
        /// </summary>
        private static void SaveUserDataToLocal(string uuid, Serialization<string, string> value)
        {
            // A null, empty or whitespace uuid writes nothing and logs nothing, unlike the public
            // UserData methods, which warn.
            if (String.IsNullOrWhiteSpace(uuid))
            {
                return;
            }

            SaveToJson(value, UserDataSavePath(uuid), ENCRYPTION);
        }

        /// <summary>
        /// The uuid whose data sits in userData; together the two fields form a one-entry cache.
        /// </summary>
        private static string currentUserDataUuid;
        private static Serialization<string, string> userData;

        /// <summary>
        /// ユーザデータをセーブファイルから読み取り
        /// </summary>
        private static Serialization<string, string> LoadUserDataFromLocal(string uuid)
        {
            // The cache is reused only for the same uuid with data loaded. A different uuid
            // replaces both fields, and any unsaved edits made for the previous uuid are lost.
            if (uuid == currentUserDataUuid && userData != null)
            {
                return userData;
            }

            currentUserDataUuid = uuid;
            userData = JsonUtilityExtensions.LoadFromJsonData<Serialization<string, string>>(UserDataSavePath(uuid), ENCRYPTION);
            return userData;
        }

        /// <summary>指定ディレクトリのファイルを削除</summary>
        private static void Delete(string targetPath)
        {
            // A directory that does not exist is not treated as an error; the call simply returns.
            if (!Directory.Exists(targetPath))
            {
                return;
            }

            foreach (string d in Directory.GetFiles(targetPath))
            {
                // Resetting attributes to Normal clears flags such as read-only that would make
                // File.Delete throw.
                File.SetAttributes(d, FileAttributes.Normal);
                File.Delete(d);
            }

            // Subfolders are emptied and removed depth-first, so by the time the final
            // non-recursive Directory.Delete runs, the folder is already empty.
            foreach (string d in Directory.GetDirectories(targetPath))
            {
                Delete(d);
            }

            Directory.Delete(targetPath, false);
        }

        #region 環境設置ごとのセーブデータ操作
        /// <summary>
        /// 整数を設定
        /// </summary>
        public static void SetInt_Environment(string key, int value)
        {
            // The value is stored as decimal text, so 42 becomes "42". The change lives only in
            // memory until Save_Environment.
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();

            if (data.Target.ContainsKey(key))
            {
                data.Target[key] = value.ToString();
            }
            else
            {
                data.Target.Add(key, value.ToString());
            }

            // data is already the cached object, so this keeps environmentData pointing at the
            // edited dictionary.
            environmentData = data;
        }

        /// <summary>
        /// 整数を取得
        /// </summary>
        public static int GetInt_Environment(string key, int defaultValue = 0)
        {
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();

            // A missing key returns defaultValue without adding it to the data.
            if (!data.Target.ContainsKey(key))
            {
                return defaultValue;
            }

            // int.Parse throws FormatException if the stored text is not an integer, for example a
            // key last written by SetString_Environment("x", "abc").
            return int.Parse(data.Target[key]);
        }

        /// <summary>
        /// 文字列を設定
        /// </summary>
        public static void SetString_Environment(string key, string value)
        {
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();

            if (data.Target.ContainsKey(key))
            {
                // No type is recorded with a value, so a later GetInt or GetBool on this key will
                // try to parse this text.
                data.Target[key] = value;
            }
            else
            {
                data.Target.Add(key, value);
            }

            environmentData = data;
        }

        /// <summary>
        /// 文字列を取得
        /// </summary>
        public static string GetString_Environment(string key, string defaultValue = "")
        {
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();

            if (!data.Target.ContainsKey(key))
            {
                return defaultValue;
            }

            return data.Target[key];
        }

        /// <summary>
        /// 真偽値を設定
        /// </summary>
        public static void SetBool_Environment(string key, bool value)
        {
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();
            // True is stored as "1" and false as "0", so GetInt_Environment on the same key
            // returns 1 or 0.
            int buf = value ? 1 : 0;

            if (data.Target.ContainsKey(key))
            {
                data.Target[key] = buf.ToString();
            }
            else
            {
                data.Target.Add(key, buf.ToString());
            }

            environmentData = data;
        }

        /// <summary>
        /// 真偽値を取得
        /// </summary>
        public static bool GetBool_Environment(string key, bool defaultValue = false)
        {
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();

            if (!data.Target.ContainsKey(key))
            {
                return defaultValue;
            }

            // Only text that parses to exactly 1 counts as true. "0" or "2" give false, and
            // non-numeric text such as "true" makes int.Parse throw.
            return int.Parse(data.Target[key]) == 1;
        }

        /// <summary>
        /// セーブキー指定でセーブデータを削除
        /// </summary>
        public static void DeleteKey_Environment(string key)
        {
            Serialization<string, string> data = LoadEnvironmentDataFromLocal();

            // Removing a key that is absent does nothing.
            if (!data.Target.ContainsKey(key))
            {
                return;
            }

            // Removal happens only in memory; the key stays in the file until Save_Environment
            // writes the cache.
            data.Target.Remove(key);

            environmentData = data;
        }

        /// <summary>
        /// 環境設定のセーブデータを全て削除
        /// </summary>
        public static void DeleteAll_Environment()
        {
            // Clearing the cache first makes the next access reload from disk instead of returning
            // the dictionary of deleted data.
            environmentData = null;
            // Removes the EnvironmentData folder itself, not only the files inside it.
            Delete(EnvironmentDataPath);
        }

        /// <summary>
        /// セーブデータ書き込み
        /// </summary>
        public static void Save_Environment()
        {
            // Loads first if nothing is cached, then writes the current dictionary. With no edits,
            // this rewrites the file with the same content it was read from.
            SaveEnvironmentDataToLocal(LoadEnvironmentDataFromLocal());
        }
        #endregion

        #region ユーザ固有セーブデータ操作
        /// <summary>
        /// 整数を設定
        /// </summary>
        public static void SetInt_UserData(string uuid, string key, int value)
        {
            // Every public UserData method rejects a blank uuid with a warning: setters do nothing
            // and getters return defaultValue.
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return;
            }

            // Passing a different uuid here swaps the one-entry cache. Interleaving Set calls for
            // two uuids without saving in between drops the earlier uuid's edits.
            Serialization<string, string> data = LoadUserDataFromLocal(uuid);

            if (data.Target.ContainsKey(key))
            {
                // Stored as decimal text, the same encoding as SetInt_Environment.
                data.Target[key] = value.ToString();
            }
            else
            {
                data.Target.Add(key, value.ToString());
            }

            userData = data;
        }

        /// <summary>
        /// 整数を取得
        /// </summary>
        public static int GetInt_UserData(string uuid, string key, int defaultValue = 0)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return defaultValue;
            }

            Serialization<string, string> data = LoadUserDataFromLocal(uuid);

            if (!data.Target.ContainsKey(key))
            {
                return defaultValue;
            }

            // Same parsing rule as GetInt_Environment, so non-integer text throws FormatException.
            return int.Parse(data.Target[key]);
        }

        /// <summary>
        /// 文字列を設定
        /// </summary>
        public static void SetString_UserData(string uuid, string key, string value)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return;
            }

            Serialization<string, string> data = LoadUserDataFromLocal(uuid);

            if (data.Target.ContainsKey(key))
            {
                data.Target[key] = value;
            }
            else
            {
                data.Target.Add(key, value);
            }

            userData = data;
        }

        /// <summary>
        /// 文字列を取得
        /// </summary>
        public static string GetString_UserData(string uuid, string key, string defaultValue = "")
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return defaultValue;
            }

            Serialization<string, string> data = LoadUserDataFromLocal(uuid);

            if (!data.Target.ContainsKey(key))
            {
                return defaultValue;
            }

            return data.Target[key];
        }

        /// <summary>
        /// 真偽値を設定
        /// </summary>
        public static void SetBool_UserData(string uuid, string key, bool value)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return;
            }

            Serialization<string, string> data = LoadUserDataFromLocal(uuid);
            // Uses the same "1"/"0" encoding as SetBool_Environment.
            int buf = value ? 1 : 0;

            if (data.Target.ContainsKey(key))
            {
                data.Target[key] = buf.ToString();
            }
            else
            {
                data.Target.Add(key, buf.ToString());
            }

            userData = data;
        }

        /// <summary>
        /// 真偽値を取得
        /// </summary>
        public static bool GetBool_UserData(string uuid, string key, bool defaultValue = false)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return defaultValue;
            }

            Serialization<string, string> data = LoadUserDataFromLocal(uuid);

            if (!data.Target.ContainsKey(key))
            {
                return defaultValue;
            }

            // Returns true only for text that parses to the integer 1; non-numeric text throws.
            return int.Parse(data.Target[key]) == 1;
        }

        /// <summary>
        /// セーブキー指定でセーブデータを削除
        /// </summary>
        public static void DeleteKey_UserData(string uuid, string key)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return;
            }

            Serialization<string, string> data = LoadUserDataFromLocal(uuid);

            if (!data.Target.ContainsKey(key))
            {
                return;
            }

            // Removed in memory only; the file keeps the key until Save_UserData.
            data.Target.Remove(key);

            userData = data;
        }

        /// <summary>
        /// ユーザ固有のセーブデータを全て削除
        /// </summary>
        public static void DeleteAll_UserData(string uuid)
        {
            if (String.IsNullOrWhiteSpace(uuid))
            {
                Debug.LogWarning("uuidが、nullもしくは空もしくは空白");
                return;
            }

            // The cache is dropped only if it belongs to this uuid, so another user's loaded data
            // stays cached.
            if (uuid == currentUserDataUuid)
            {
                currentUserDataUuid = null;
                userData = null;
            }

            // Removes this uuid's subfolder together with everything in it.
            Delete(UserDataPath + $"/{uuid}");
        }

        /// <summary>
        /// すべてのユーザー データを削除
        /// </summary>
        public static void DeleteAll_UserData()
        {
            // Both cache fields are cleared because the whole UserData folder, with every user's
            // files, is removed.
            currentUserDataUuid = null;
            userData = null;
            Delete(UserDataPath);
        }

        /// <summary>
        /// セーブデータ書き込み
        /// </summary>
        public static void Save_UserData()
        {
            // Writes whichever uuid was loaded last, not one the caller names. Set calls for a
            // uuid should be followed by Save_UserData before any other uuid is touched.
            Serialization<string, string> data = LoadUserDataFromLocal(currentUserDataUuid);

            // SaveUserDataToLocal skips the write when currentUserDataUuid is null or blank, as it
            // is right after DeleteAll_UserData().
            SaveUserDataToLocal(currentUserDataUuid, data);
        }

        #endregion
    }
}
