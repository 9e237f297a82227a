/*
 * Debug menu component with public methods that move to the next scene, fill an input field with a
 * new GUID, or wipe stored device credentials. MoveLogin_NoSet calls Initialize on the current
 * user's device info before advancing. ClearDevice blanks the UUID and password entries for both
 * the Auto and Manual registration modes, then saves the environment data.
 */
using System;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.SaveData;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Avater.Debug
{
    public class UserInfoSeter : MenuSingleton<UserInfoSeter>
    {
        [SerializeField]
        private InputField uuidInput;

        // Start is called before the first frame update
        void Start()
        {
            if (!SingletonMonoBehaviour<UserInfoManager>.Instance) { return; }
        }

        public void MoveLogin_NoSet()
        {
            // Initialize runs before NextScene, so the next scene sees the device info in its
            // post-Initialize state.
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();

            SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
        }

        public void CreateInstantUuid()
        {
            if (!uuidInput) { return; }
            // The "N" format writes 32 hex digits with no hyphens or braces.
            uuidInput.text = Guid.NewGuid().ToString("N");
        }

        public void MoveLogin_SetUpUuidNotSave()
        {
            SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
        }

        public void MoveLogin_SetUpUuidSave()
        {
            SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
        }

        #region 機能

        /// <summary>
        /// 端末を解除する
        /// </summary>
        public void ClearDevice()
        {
            // Interpolating an enum writes its name, so this key reads Delta_DeviceUUID_Auto.
            // Blanking both the UUID and the password for both modes leaves no stored device for
            // either registration path.
            SaveDataManager.SetString_Environment($"Delta_DeviceUUID_{DeviceTypeManager.AccountRegistrationMode.Auto}"
                                                , string.Empty);

            SaveDataManager.SetString_Environment($"Delta_DevicePassword_{DeviceTypeManager.AccountRegistrationMode.Auto}"
                                                , string.Empty);

            SaveDataManager.SetString_Environment($"Delta_DeviceUUID_{DeviceTypeManager.AccountRegistrationMode.Manual}"
                                                , string.Empty);

            SaveDataManager.SetString_Environment($"Delta_DevicePassword_{DeviceTypeManager.AccountRegistrationMode.Manual}"
                                                , string.Empty);

            // Called once after all four writes, so the cleared entries are saved together.
            SaveDataManager.Save_Environment();
        }
        #endregion
    }
}
