/*
 * Keeps the local player's avatar state: the scene object, its parameters, the customization
 * component and the original code. It also stores the current avatar code and version per
 * character. Reads and writes go through SaveDataManager under the logged-in characterUuid, so
 * UserInfoManager must hold login information before they are used.
 */
using UnityEngine;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.SaveData;
using IwSdk.Component.Gimmick.Avatar;

namespace Delta.Avatar
{
    /// <summary>
    /// アバター情報管理クラス
    /// </summary>
    /// <remarks>
    /// アバターGameObject情報やアバター情報コードクラス情報、プレイヤー固有の各種情報などを保持する
    ///</remarks>
    public class AvatarInfomation
    {
        /// <summary>
        /// アバター情報
        /// </summary>
        public AvatarInfo AreaAvatarInfo;

        /// <summary>
        /// 自分のアバター情報を取得、設定
        /// </summary>
        public GameObject Avatar
        {
            get;
            set;
        }


        /// <summary>
        /// アバターの各種パラメータを取得、設定
        /// </summary>
        public AvatarParameter AvatarParameter
        {
            get;
            set;
        }

        /// <summary>
        /// 元々のアバターコードを取得, 設定
        /// </summary>
        public string OriginalAvatarCode
        {
            get;
            set;
        } = "";

        /// <summary>
        /// アバターカスタマイズコンポーネント
        /// </summary>
        public IW_AvatarCustom AvatarCustom
        {
            get;
            set;
        }

        /// <summary>
        /// セーブデータで管理しているアバターQRコード取得
        /// </summary>
        public string NowAvatarBinaryCode
        {
            get
            {
                // Gives an empty string when nothing has been saved for this character.
                return SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaNowAvatarBinaryCode", "");
            }
        }

        /// <summary>
        /// セーブデータで管理しているアバターバージョン取得
        /// </summary>
        public int NowAvatarVersion
        {
            get
            {
                // Gives -1 when no version has been saved.
                return SaveDataManager.GetInt_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaNowAvatarVersion", -1);
            }
        }

        /// <summary>
        /// セーブデータでアバター情報を設定
        /// </summary>
        /// <param name="code">QRコード</param>
        /// <param name="version">アバターバージョン</param>
        public void SetNowAvatarBinaryCode(string code, int version)
        {
            SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaNowAvatarBinaryCode", code);
            SaveDataManager.SetInt_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaNowAvatarVersion", version);
            // Both values are written under the same keys the properties read, then saved to
            // storage in one call.
            SaveDataManager.Save_UserData();
        }

        /// <summary>
        /// 非VRの時指摘Handを検出する
        /// </summary>
        public void SetnonVRLHand()
        {
            //モバイルクライアント専用処理
            if (Delta.Device.DeviceTypeManager.Instance.device < Delta.Device.DeviceTypeManager.Device.OculusQuest)
            {
                // Relies on the device enum order: any value declared before OculusQuest returns
                // here with no change.
                return;
            }
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarCustom())
            {
                // Marks the user as picked only when UserInfoManager reports avatar customization.
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.IsPicked = true;
            }
        }
    }
}
