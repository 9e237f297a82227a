/*
 * Handles giving a tip item to another character. Open stores the target character. OnClickAction
 * opens the item selector, and OnSelectUseTip stores the chosen item and asks for confirmation. On
 * OK, RequestUseTip posts "tip/use". A success plays the tip effect locally, syncs it over the
 * real-time network and updates the target's cast value; known error codes show popups. The static
 * helpers find a character's position, Transform or avatar object, first by comparing with the
 * logged-in character and then by searching the other-avatar list.
 */
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.Network.RealTime;
using Delta.Network.Master;
using Delta.Device;
using Delta.Sound;
using System;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// TIP使用時の動きを制御する
    /// </summary>
    public class UseTipController : MonoBehaviour
    {
        #region def
        /// <summary>
        /// Server error codes for "tip/use". FailedUseTip sorts them into a back-to-title error
        /// group and a simple notice group.
        /// </summary>
        const int ERROR_NONE_TIP_ITEM = -28000;
        const int ERROR_NOT_TIP_ITEM = -28001;
        const int ERROR_SHORTAGE_POINT = -28002;
        const int ERROR_SHORTAGE_TIP_ITEM = -28003;
        const int ERROR_NOT_HOST_CHARACTER = -28005;
        const int ERROR_OVER_BUY = -28006;
        const int ERROR_ABSENCE_CHARACTER = -28007;
        const int ERROR_BAN_CHARACTER = -28008;
        const int ERROR_NOT_MATCH = -28009;
        const int ERROR_UNEXPECTED = -10000;
        const int ERROR_WRITE_DB = -13000;
        const int ERROR_NONE_TRADE_ITEM = -18200;
        const int ERROR_POINT_USE = -22102;
        const int ERROR_ABSENCE_ROOM = -25000;
        const int ERROR_NONE_CHARACTER = -30000;
        #endregion


        #region serializeField
        /// <summary>
        /// Each non-null entry is initialized once in Awake; null slots are skipped.
        /// </summary>
        [SerializeField] Common.UiColliderBase[] uis;
        #endregion

        #region private
        /// <summary>
        /// Both values are read when the server reply arrives, not when the request is sent.
        /// Changing them while a request is in flight changes which target and item the effect
        /// uses.
        /// </summary>
        string targetUuid;
        int tipId;
        #endregion
        #region Unity Event
        void Awake()
        {
            for (int i = 0, max = uis.Length; i < max; i++)
            {
                if (uis[i])
                {
                    uis[i].Initialize();
                }
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// TIP使用ボタンが押されたとき
        /// </summary>
        public void OnClickAction()
        {
            // The selector popup is expected to report back through OnSelectUseTip.
            var i = PopupManager.Instance.OpenPopup<PopupSelectTip>("gift_list");
            i.Initialize();
        }

        /// <summary>
        /// TIPを使うときの選択先が選ばれたとき
        /// </summary>
        /// <param name="id"></param>
        public void OnSelectUseTip(int id)
        {
            tipId = id;
            IWAudioManager.Instance.PlaySound("se_common_ok");

            var _popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button");
            // OK sends the request and closes every popup. Cancel uses a Param with only a label.
            _popup.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_1_1"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_1_2"),
                new Common2ButtonPopup.Param("text_system_common_button_ok", () =>
                {
                    RequestUseTip();
                    PopupManager.Instance.CloseAllPopup();
                }, true, ""),
                new Common2ButtonPopup.Param("text_system_common_button_cancel")
            );
        }
        #endregion

        #region Private
        /// <summary>
        /// TIPを使用するとき
        /// </summary>
        void RequestUseTip()
        {
            WebRequestManager.Instance.StartRequest(
                "tip/use",
                WebRequestManager.ReceiveType.Json,
                UseTipContainer.GetRequestData(
                    targetUuid,
                    UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid,
                    tipId
                ),
                CompleteUseTip,
                FailedUseTip
            );
        }

        /// <summary>
        /// TIPを使用して成功したとき
        /// </summary>
        void CompleteUseTip()
        {
            var _res = UseTipContainer.GetResponse();

            CreateTipEffect();

            // tipValue from the server response is applied to the target's cast entry after the
            // effect starts.
            CastManager.Instance.UpdateCast(targetUuid, _res.__dat.tipValue);
        }

        /// <summary>
        /// TIPを使用して失敗したとき
        /// </summary>
        void FailedUseTip(int errCode, ErrorContainer container)
        {
            switch (errCode)
            {
                // These codes show an API error popup set up with a back-to-title button and clear
                // the pending web requests.
                case ERROR_NONE_TIP_ITEM:
                case ERROR_NOT_TIP_ITEM:
                case ERROR_SHORTAGE_POINT:
                case ERROR_SHORTAGE_TIP_ITEM:
                case ERROR_POINT_USE:
                case ERROR_NOT_MATCH:
                case ERROR_NOT_HOST_CHARACTER:
                case ERROR_OVER_BUY:
                case ERROR_NONE_CHARACTER:
                case ERROR_BAN_CHARACTER:
                case ERROR_WRITE_DB:
                case ERROR_ABSENCE_ROOM:
                case ERROR_UNEXPECTED:
                    ErrorPopup.CreateTypeAPI(container.errMsg, container.errCode).BackToTitleButtonSetting();
                    WebRequestManager.Instance.ClearRequests();
                    break;

                // These two codes only show a localized notice with an OK button; requests are
                // still cleared.
                case ERROR_ABSENCE_CHARACTER:
                case ERROR_NONE_TRADE_ITEM:
                    {
                        PopupCommonOk _popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok");
                        _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_2_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_2_2"));
                        WebRequestManager.Instance.ClearRequests();
                        break;
                    }

                // Any unlisted code falls back to the request manager's default handling.
                default:
                    WebRequestManager.DefaultFailureHandling(errCode, container);
                    break;
            }
        }

        /// <summary>
        /// TIPアイテム使用時のエフェクトの生成
        /// </summary>
        void CreateTipEffect()
        {
            string sendCharacterUuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;

            // The item master's category is cast to an effect type; here it is only logged.
            TipEffectManager.TipEffectType effectType = (TipEffectManager.TipEffectType)Singleton<InventoryMasterManager>.Instance.GetItemMaster(this.tipId).category;
            Debug.LogFormat("[UseTipController] id:{0} type:{1}", this.tipId, effectType);

            //送る側
            Vector3 sendPos = Vector3.zero;
            // The return value is ignored. If the sender is not found, sendPos stays at
            // Vector3.zero.
            GetCharacterPosition(sendCharacterUuid, ref sendPos);

            //送られる側
            Vector3 targetPos = Vector3.zero;
            // Tries the loaded avatar first, then the synced position, so a target without a
            // spawned avatar can still receive the effect.
            var hasTarget = GetCharacterPosition(targetUuid, ref targetPos);
            if (!hasTarget)
            {
                hasTarget = GetTargetPositionBySyncAvatarT(targetUuid, ref targetPos);
            }

            //演出開始
            if (hasTarget)
            {
                // The local effect plays only when a target position was found.
                TipEffectManager.Instance.CreateTipEffect(tipId, sendCharacterUuid, targetUuid, sendPos, targetPos);
            }

            //リアルタイム通信でエフェクトを同期
            NetworkPlayerManager.Instance.SetStandardTipEffect(this.tipId, sendCharacterUuid, targetUuid, sendPos, targetPos);
        }
        #endregion

        /// <summary>
        /// TIPUseを開く
        /// </summary>
        /// <param name="targetUuid">送られる側のキャラクター</param>
        public void Open(string targetUuid)
        {
            this.gameObject.SetActive(true);
            this.targetUuid = targetUuid;
        }

        /// <summary>
        /// TIPUseを閉じる
        /// </summary>
        public void Close()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// キャラの位置を取得
        /// </summary>
        public static bool GetCharacterPosition(string characterUuid, ref Vector3 position)
        {
            if (string.IsNullOrEmpty(characterUuid))
            {
                Debug.LogError("[GetCharacterPosition] useCharacterUuid is Null");
                return false;
            }

            if (characterUuid.Equals(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid))
            {
                position = MoveManager.Instance.AvatarPosTransform.position;
                return true;
            }

            foreach (var user in OtherAvatarManager.Instance.OtherList.UserDic.Values)
            {
                if (characterUuid.Equals(user.SyncObj.CharacterID))
                {
                    if (user.SyncObj.avatarObj != null)
                    {
                        position = user.SyncObj.avatarObj.transform.position;
                        return true;
                    }

                    Debug.LogFormat("[GetCharacterPosition] !none character avatar! <{0}>", characterUuid);
                    return false;
                }
            }

            Debug.LogWarningFormat("[GetCharacterPosition] !none character! <{0}>", characterUuid);
            return false;
        }
        /// <summary>
        /// Reads the user's synced PositionByAvatarT, so it works without a spawned avatar object.
        /// </summary>
        static bool GetTargetPositionBySyncAvatarT(string characterUuid, ref Vector3 position)
        {
            foreach (var user in OtherAvatarManager.Instance.OtherList.UserDic.Values)
            {
                if (characterUuid.Equals(user.SyncObj.CharacterID))
                {
                    position = user.SyncObj.PositionByAvatarT;
                    return true;
                }
            }

            Debug.LogWarningFormat("[GetTargetPositionBySyncAvatarT] !none character! <{0}>", characterUuid);
            return false;
        }

        /// <summary>
        /// キャラの向きを取得
        /// </summary>
        public static Quaternion GetLookRotation(Vector3 startPos, Vector3 targetPos)
        {
            return Quaternion.LookRotation(targetPos - startPos);
        }

        /// <summary>
        /// Transform取得
        /// </summary>
        public static Transform GetCharacterTransform(string characterUuid)
        {
            if (string.IsNullOrEmpty(characterUuid))
            {
                Debug.LogError("[GetCharacterTransform] useCharacterUuid is Null");
                return null;
            }

            if (characterUuid.Equals(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid))
            {
                return MoveManager.Instance.AvatarPosTransform;
            }

            foreach (var user in OtherAvatarManager.Instance.OtherList.UserDic.Values)
            {
                if (characterUuid.Equals(user.SyncObj.CharacterID))
                {
                    return user.SyncObj.AvatarObjTransform;
                }
            }

            Debug.LogWarningFormat("[GetCharacterTransform] !none character! <{0}>", characterUuid);
            return null;
        }

        /// <summary>
        /// Returns the player's own AvatarPosObject or a matched user's avatarObj, which can itself
        /// be null.
        /// </summary>
        public static GameObject GetCharacterAvatar(string characterUuid)
        {
            if (string.IsNullOrEmpty(characterUuid))
            {
                Debug.LogError("[GetCharacterTransform] useCharacterUuid is Null");
                return null;
            }

            if (characterUuid.Equals(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid))
            {
                return MoveManager.Instance.AvatarPosObject;
            }

            foreach (var user in OtherAvatarManager.Instance.OtherList.UserDic.Values)
            {
                if (characterUuid.Equals(user.SyncObj.CharacterID))
                {
                    return user.SyncObj.avatarObj;
                }
            }

            Debug.LogWarningFormat("[GetCharacterTransform] !none character! <{0}>", characterUuid);
            return null;
        }

        // ----------------------------------------
        // for Debug
        // ----------------------------------------
        void DebugUseTip()
        {
            RequestUseTip();
            PopupManager.Instance.CloseAllPopup();
        }
    }
}
