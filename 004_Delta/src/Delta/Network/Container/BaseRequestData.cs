namespace Delta.Network.Container
{
    using ApplicationLanguageCore = Core.Language.ApplicationLanguage;
    /// <summary>
    /// POSTデータ用クラス
    /// </summary>
    public class BaseRequestData : UnityEngine.WWWForm
    {
        /// <summary>
        /// 共通で送信するデータセットを追加する
        /// </summary>
        public BaseRequestData()
        {
            //キャラID
            AddField("character_uuid", Avatar.UserInfoManager.Instance != null ? Avatar.UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid : string.Empty);
            //認証キー
            AddField("account_token", Avatar.UserInfoManager.Instance != null ? Avatar.UserInfoManager.Instance.UserInfo.LoginInfo.accountToken : string.Empty);
            //デバイスUUID
            AddField("device_uuid", Avatar.UserInfoManager.Instance != null ? Avatar.UserInfoManager.Instance.UserInfo.DeviceInfo.uuid : string.Empty);
            //デバイスの種類
            AddField("device_platform", (int)Device.DeviceTypeManager.getInstance.RequestDevice);
            //アプリバージョン
            AddField("app_version", UnityEngine.Application.version);
            //アプリID
            AddField("app_id", Core.Utility.AppConfig.appId.ToString());
            //アプリ言語
            AddField("language", ApplicationLanguageCore.Instance.Language);
            //VRモードか PC=false, VR=true　サーバー側でboolにすると0と1が返ってくるのでintで代入
            AddField("isVR", Core.Utility.SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.device == Device.DeviceTypeManager.Device.DESKTOP ? 0 : 1);
        }
        /// <summary>
        /// アバターバイナリー用の簡略版コンストラクタ
        /// </summary>
        /// <param name="charcter_uuid"></param>
        public BaseRequestData(string charcter_uuid)
        {
            //キャラID
            AddField("character_uuid", string.IsNullOrEmpty(charcter_uuid) ? string.Empty : charcter_uuid);
            //認証キー
            AddField("account_token", Avatar.UserInfoManager.Instance != null ? Avatar.UserInfoManager.Instance.UserInfo.LoginInfo.accountToken : string.Empty);
            //デバイスUUID
            AddField("device_uuid", Avatar.UserInfoManager.Instance != null ? Avatar.UserInfoManager.Instance.UserInfo.DeviceInfo.uuid : string.Empty);
            //デバイスの種類
            AddField("device_platform", (int)Device.DeviceTypeManager.getInstance.RequestDevice);
            //アプリバージョン
            AddField("app_version", UnityEngine.Application.version);
            //アプリID
            AddField("app_id", Core.Utility.AppConfig.appId.ToString());
            //アプリ言語
            AddField("language", ApplicationLanguageCore.Instance.Language);
            //VRモードか PC=false, VR=true サーバー側でboolにすると0と1が返ってくるのでintで代入
            AddField("isVR", Core.Utility.SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.device == Device.DeviceTypeManager.Device.DESKTOP ? 0 : 1);
        }
    }
}
