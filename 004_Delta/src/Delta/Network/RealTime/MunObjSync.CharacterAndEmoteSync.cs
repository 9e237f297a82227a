/*
 * Serializes and applies the network messages that keep a remote player's avatar in step: limb
 * poses and IK, which avatar to build, face icon version, emotes, animator parameters, particle
 * effects, tip effects, cast level-ups and character info. Each RpcSend_ method packs values into
 * a fixed-size byte buffer with MrsGen at hand-counted offsets and sends it by EntityNearcast or
 * EntityBroadcast. The matching RpcRecv_ method must read the same offsets in the same order.
 * Receivers that take a GameObject first call SetAvatarParam, which fills the shared avatarParam
 * field that the later steps read. Avatar creation is staged through avatarCode, avatarVersion,
 * defaultAvatarCreateInfo_ and the isReadyToCreateCharacter flag.
 */
using UnityEngine;
using Delta.VtClient;
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Avatar.Default;
using Delta.Device;
using Delta.Network.Container;
using Delta.Ui;
using Delta.Ui.World;
using Valve.VR.InteractionSystem;
using Delta.Avatar.Animation;
using System.Linq;
using Delta.Ui.GameMenu;
using IwSdk.Component.Gimmick.Avatar;

using Delta.Core.Utility;

namespace Delta.Network.RealTime
{
    /// <summary>
    ///  アバター同期
    /// </summary>
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// Applies the received hand and foot poses to the avatar. A position of exactly
        /// Vector3.zero means that limb is not tracked, so it is deactivated instead of placed at
        /// the origin. Nothing happens if SetAvatarParam finds no avatar parameters on gObj.
        /// </summary>
        public void RpcRecv_HandSync(GameObject gObj, Vector3 leftHandPos, Quaternion leftHandAngle, Vector3 rightHandPos, Quaternion rightHandAngle, Vector3 leftFootPos, Quaternion leftFootAngle, Vector3 rightFootPos, Quaternion rightFootAngle)
        {
            SetAvatarParam(gObj);
            if (avatarParam)
            {
                if (leftHandPos != Vector3.zero)
                {
                    avatarParam.SetLeftHand(leftHandPos, leftHandAngle);
                }
                else
                {
                    avatarParam.NonActiveLeftHand();
                }

                if (rightHandPos != Vector3.zero)
                {
                    avatarParam.SetRightHand(rightHandPos, rightHandAngle);
                }
                else
                {
                    avatarParam.NonActiveRightHand();
                }

                if (leftFootPos != Vector3.zero)
                {
                    avatarParam.SetLeftFoot(leftFootPos, leftFootAngle);
                }
                else
                {
                    avatarParam.NonActiveLeftFoot();
                }

                if (rightFootPos != Vector3.zero)
                {
                    avatarParam.SetRightFoot(rightFootPos, rightFootAngle);
                }
                else
                {
                    avatarParam.NonActiveRightFoot();
                }
            }
        }

        public void RpcRecv_IKSync(GameObject gObj, bool ikSync)
        {
            // avatarParam is refreshed from gObj on every call, so the IK flag goes to whichever
            // avatar is attached to that object now.
            SetAvatarParam(gObj);
            if (avatarParam)
            {
                avatarParam.IKSync = ikSync;
            }
        }

        /// <summary>
        /// 顔アイコン送信
        /// </summary> 
        public void RpcSend_FaceIconVersion(string faceIconVersion)
        {
            // A null version is sent as an empty string so set_str always has text to write into
            // the 16-byte field.
            if (faceIconVersion == null)
            {
                faceIconVersion = "";
            }
            uint ofs = 0;
            byte[] buf = new byte[16];
            MrsGen.set_str(buf, ofs, faceIconVersion, 16);
            EntityNearcast(NearcastType.FACE_ICON_VERSION, buf);
        }
        /// <summary>
        /// 顔アイコン受信
        /// </summary>
        public void RpcRecv_FaceIconVersion(byte[] _data)
        {
            // Reads the 16-byte string written by RpcSend_FaceIconVersion at offset 0.
            string faceIconVersion = "";
            uint ofs = 0;

            MrsGen.get_str(_data, ofs, ref faceIconVersion, 16);
            // The face picture is requested only when the version changes, so repeated messages
            // with the same version do not reload it.
            if (this.faceIconVersion_ != faceIconVersion)
            {
                this.faceIconVersion_ = faceIconVersion;
                FacePictureLoader.Instance.Request(CharacterID);
            }
        }

        /// <summary>
        /// アバター作成リクエスト送信
        /// </summary>
        public void RpcSend_CharacterCreate(int version, string code, string downloadLicenseID = "", int personalityName = 0, string faceIconVersion = "")
        {
            // Buffer layout is 124 bytes: version i32 at 0, code in 50 bytes at 4,
            // downloadLicenseID in 50 bytes at 54, personalityName i32 at 104, faceIconVersion in
            // 16 bytes at 108. RpcRecv_CharacterCreate is given these same five values.
            if (faceIconVersion == null) faceIconVersion = "";
            if (UserInfoManager.Instance.UserInfo.InvisibleAvatar)
            {
                // An invisible-avatar user sends this fixed code in place of their own. The
                // receiver checks for the same literal and stores it in avatarCode.
                code = "avt_99999999-9999-9999-9999-999999999999";
            }
            uint ofs = 0;
            byte[] buf = new byte[4 + 50 + 50 + 4 + 16];
            MrsGen.set_i32(buf, ofs, version); ofs += 4;
            MrsGen.set_str(buf, ofs, code, 50); ofs += 50;
            MrsGen.set_str(buf, ofs, downloadLicenseID, 50); ofs += 50;
            MrsGen.set_i32(buf, ofs, personalityName); ofs += 4;
            MrsGen.set_str(buf, ofs, faceIconVersion, 16); ofs += 16;
            // Parallel-room staff broadcast to every entity; everyone else only reaches nearby
            // entities.
            if (IsParallelStaff())
            {
                EntityBroadcast(NearcastType.AVATAR_BINCODE, buf);
            }
            else
            {
                EntityNearcast(NearcastType.AVATAR_BINCODE, buf);
            }
            // The face icon version also goes out in its own message, so receivers that process
            // only FACE_ICON_VERSION still update the icon.
            RpcSend_FaceIconVersion(faceIconVersion);
        }

        /// <summary>
        /// Tells the rest of the class whether the avatar info has been settled and creation may go
        /// ahead. It is set false while a default avatar waits in defaultAvatarCreateInfo_ and true
        /// once the request is handled.
        /// </summary>
        public bool isReadyToCreateCharacter
        {
            get
            {
                return isReadyToCreateCharacter_;
            }
            set
            {
                isReadyToCreateCharacter_ = value;
            }
        }

        /// <summary>
        /// アバター作成リクエスト受信
        /// </summary>
        public void RpcRecv_CharacterCreate(int version, string code, string downloadLicenseID, int personalityName, string faceIconVersion)
        {
            // Assumes a custom avatar first; the default-avatar branch below sets the flag back to
            // true.
            if (otherPlayer != null)
            {
                otherPlayer.isDefaultAvatar = false;
            }
            // Matches the values RpcSend_DefaultAvatarChanged sends: version 0, empty code, the
            // character uuid as downloadLicenseID and personalityName -1. Example: (0, "", "abc",
            // -1, "v1") takes this branch. Creation is postponed by storing the values and
            // clearing the ready flag; UpdateDefaultAvatarCreateInfo builds the avatar later.
            if (AppConfig.DefaultAvatarEnabled && version == 0 && string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(downloadLicenseID) && personalityName == -1)
            {
                avatarCode = "";
                if (otherPlayer != null)
                {
                    otherPlayer.isDefaultAvatar = true;
                }
                isReadyToCreateCharacter = false;
                DefaultAvatarCreateInfo defaultAvatarCreateInfo = new DefaultAvatarCreateInfo();
                defaultAvatarCreateInfo.version = version;
                defaultAvatarCreateInfo.code = code;
                defaultAvatarCreateInfo.downloadLicenseID = downloadLicenseID;
                defaultAvatarCreateInfo.personalityName = personalityName;
                defaultAvatarCreateInfo.faceIconVersion = faceIconVersion;
                defaultAvatarCreateInfo_ = defaultAvatarCreateInfo;
                return;
            }
            // Keeps the invisible-avatar code so CharacterCreate sees a non-empty avatarCode.
            if (code == "avt_99999999-9999-9999-9999-999999999999")
            {
                avatarCode = code;
            }
            // A license ID starts creation right away with the current avatarCode and
            // avatarVersion.
            if (!string.IsNullOrEmpty(downloadLicenseID))
            {
                CharacterCreate();
            }
            else
            {
                // Without a license ID, only a changed version or code drops any pending default
                // avatar, stores the new pair and destroys the current avatar object. Equal values
                // leave the existing avatar alone.
                if (avatarVersion != version || avatarCode != code)
                {
                    defaultAvatarCreateInfo_ = null;
                    //アバター読み込み
                    avatarVersion = version;
                    avatarCode = code;
                    if (otherPlayer)
                    {
                        otherPlayer.DestroyMUNAvatarObject();
                    }
                }
            }
            isReadyToCreateCharacter = true;
        }

        /// <summary>
        /// デフォルトアバター作成情報更新
        /// </summary>
        private void UpdateDefaultAvatarCreateInfo()
        {
            // Runs only when a default avatar is pending and
            // UUIDReceivedDefaultAvatarLastUpdateTime_ is true. The flag and the pending info are
            // both cleared afterward, so each pending request is built at most once. The ready
            // flag is restored after the build.
            if (defaultAvatarCreateInfo_ != null && UUIDReceivedDefaultAvatarLastUpdateTime_)
            {
                DefaultAvatarCreateInfo d = defaultAvatarCreateInfo_;
                DefaultAvatarCreate(d.version, d.code, d.downloadLicenseID, d.personalityName, d.faceIconVersion);
                UUIDReceivedDefaultAvatarLastUpdateTime_ = false;
                defaultAvatarCreateInfo_ = null;
                isReadyToCreateCharacter = true;
            }
        }

        /// <summary>
        /// デフォルトアバター作成リクエスト
        /// </summary>
        public void DefaultAvatarCreate(int version, string code, string downloadLicenseID, int personalityName, string faceIconVersion)
        {
            // The existing avatar object is destroyed first so the new default avatar does not sit
            // beside the old one.
            if (otherPlayer)
            {
                otherPlayer.DestroyMUNAvatarObject();
            }

            // Only downloadLicenseID, which holds the character uuid in the default-avatar
            // message, is passed to the bridge. The avatar code is empty and the version is -1.
            string code_ = downloadLicenseID;
            SingletonMonoBehaviour<IW_Bridge>.Instance.AddRequestCreateAvatar(
            this.EntityID,
            "",
            -1,
            IW_Bridge.CONFIG.RETURNOBJ,
            this.gameObject,
            null,
            code_,
            null,
            0);
        }

        /// <summary>
        /// キャラクターコリジョン作成
        /// </summary>
        private void UpdateAvatarControl()
        {
            // Does nothing if the object has no CharacterController. Height 1 with center y = -1/2
            // = -0.5 puts the capsule from y -1 to y 0 in local space, so it hangs entirely below
            // the object's pivot. The radius is 0.1.
            avatarControl = gameObject.GetComponent<CharacterController>();
            if (avatarControl != null)
            {
                avatarControl.height = 1;
                avatarControl.center = new Vector3(0f, -avatarControl.height / 2, 0f);
                avatarControl.radius = 0.1f;
            }
        }

        /// <summary>
        /// 服リクエスト
        /// </summary>
        public async void CharacterCreate()
        {
            // Three cases. With an avatarCode, the avatar is built from code and version, and this
            // character's cached default-avatar update time is reset to 0. With no code but a
            // CharacterID, the ID is passed to the bridge in its place. With neither, under the
            // Ticket flow or after a link click, defaultAvatarCreateRequest_ is only flagged.
            if (!string.IsNullOrEmpty(avatarCode))
            {
                SingletonMonoBehaviour<DefaultAvatarCache>.Instance.SetDefaultAvatarLastUpdateTimeCache(CharacterID, 0);
                SingletonMonoBehaviour<IW_Bridge>.Instance.AddRequestCreateAvatar(
                    this.EntityID,
                    avatarCode,
                    avatarVersion,
                    IW_Bridge.CONFIG.RETURNOBJ,
                    this.gameObject);
                // The collision capsule is resized right after each creation request is queued.
                UpdateAvatarControl();
            }
            else if (CharacterID != null)
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.AddRequestCreateAvatar(
                    this.EntityID,
                    avatarCode,
                    avatarVersion,
                    IW_Bridge.CONFIG.RETURNOBJ,
                    this.gameObject,
                    null,
                    CharacterID);
                UpdateAvatarControl();
            }
            else if(AppConfig.flowType==AppConfig.FlowType.Ticket|| AppConfig.LinkClicked)
            {
                defaultAvatarCreateRequest_ = true;
            }
        }

        /// <summary>
        /// 自分の服が変更された時の通知
        /// </summary>
        public void RpcSend_DefaultAvatarChanged(string character_uuid)
        {
            // With default avatars enabled, the last-update time is sent first and then a
            // character-create message with the default-avatar marker values (0, "", uuid, -1).
            // Otherwise a single 64-byte uuid message goes out.
            if (AppConfig.DefaultAvatarEnabled)
            {
                RpcSend_DefaultAvatarLastUpdateTime(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, DefaultAvatarCache.Instance.LoadMyCusutomAvatarLastUpdateTime());
                RpcSend_CharacterCreate(0, "", character_uuid, -1, UserInfoManager.Instance.myProfileData.faceIconVersion);
            }
            else
            {
                byte[] buf = new byte[64];
                MrsGen.set_str(buf, 0, character_uuid, (uint)buf.Length);
                EntityNearcast(NearcastType.DEFAULT_AVATAR_CHANGED, buf);
            }
        }

        /// <summary>
        /// 相手の服が変更されたときの処理
        /// </summary>
        public void RpcRecv_DefaultAvatarChanged(string character_uuid)
        {
            // Fetches the avatar details for the uuid, then acts only on the entries whose
            // characterUuid matches it. A null response does nothing.
            DefaultAvatarContainer.Detail.Request(character_uuid, async (DefaultAvatarContainer.Detail.DetailData[] responseData) =>
            {
                if (responseData != null)
                {
                    foreach (DefaultAvatarContainer.Detail.DetailData data in responseData)
                    {
                        if (data.characterUuid == character_uuid)
                        {
                            DefaultAvatarWrapper defaultAvatarWrapper = gameObject.GetComponentInChildren<DefaultAvatarWrapper>();
                            // With no DefaultAvatarWrapper under this object yet, a new avatar is
                            // requested and awaited from the bridge.
                            if (defaultAvatarWrapper == null)
                            {
                                //アバター生成
                                await SingletonMonoBehaviour<IW_Bridge>.Instance.RequestAvatarAsync(
                                    IWClient.Instance.PlayerEntityID,
                                    "",
                                    -1,
                                    IW_Bridge.CONFIG.RETURNOBJ,
                                    this.gameObject,
                                    null,
                                    character_uuid);
                            }
                            else
                            {
                                // The wrapper is moved to the scene root at the origin with no
                                // rotation while the new look loads. The parent is saved first so
                                // the completion callback can put it back.
                                Transform defaultAvatarWrapperTarnsform = defaultAvatarWrapper.transform.parent;
                                defaultAvatarWrapper.transform.SetParent(null, false);
                                defaultAvatarWrapper.transform.position = Vector3.zero;
                                defaultAvatarWrapper.transform.rotation = Quaternion.identity;

                                StartCoroutine(defaultAvatarWrapper.LoadAvatar(data.defaultAvatar, defaultAvatarWrapper.gameObject,
                                    () =>
                                    {
                                        defaultAvatarWrapper.ClearIntermediateTexture();
                                        defaultAvatarWrapper.transform.SetParent(defaultAvatarWrapperTarnsform, false);
                                        // After reattaching, the wrapper sits avatarHeight below
                                        // the parent's pivot. Its base animation is then replaced
                                        // to match the gender of the loaded avatar.
                                        defaultAvatarWrapper.transform.localPosition = -Vector3.up * avatarHeight;

                                        IW_Bridge.ReplaceBaseAnimation(defaultAvatarWrapper.GetComponentInChildren<Animator>(), defaultAvatarWrapper.GetGender() == DefaultAvatar.Gender.Male ? IW_AvatarParameter.MotionGenderType.Male : IW_AvatarParameter.MotionGenderType.Female);
                                    }));
                            }
                        }
                    }
                }
            }, null);
        }

        /// <summary>
        /// エモート同期送信
        /// </summary>
        public void RpcSend_EmoteMotion(int emoteID = -1)
        {
            // Repeating the last sent emote is suppressed, but -1 is always sent so a stop request
            // is never dropped.
            if (last_emote_id == emoteID && emoteID != -1)
            {
                return;
            }

            uint ofs = 0;
            // 9-byte layout: emote id i32 at 0, psyllium colour i32 at 4 (0 when the avatar chain
            // is missing), raised-hands bool at 8. RpcRecv_EmoteMotion reads the fields in this
            // order.
            byte[] buf = new byte[4 + 4 + 1];
            MrsGen.set_i32(buf, ofs, emoteID); ofs += 4;
            if (UserInfoManager.Instance?.AvatarInfo?.AvatarParameter?.AnimationManager?.psylliumColor != null)
            {
                MrsGen.set_i32(buf, ofs, UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.psylliumColor); ofs += 4;
            }
            else
            {
                MrsGen.set_i32(buf, ofs, 0); ofs += 4;
            }

            MrsGen.set_bool(buf, ofs, AnimationEventManager.Instance.isPlayRaisedHands); ofs += 1;

            EntityNearcast(NearcastType.FULL_SYNC_SIZE, buf);

            // Recorded only after a successful send, so the duplicate check compares against what
            // peers last received.
            last_emote_id = emoteID;
        }

        /// <summary>
        /// モーションパラメータ送信
        /// </summary>
        public void RpcSend_MotionParams(AnimationParameter[] parameters, object[] values)
        {
            // Mismatched arrays are ignored because each value is read by the same index as its
            // parameter.
            if (parameters.Length != values.Length)
            {
                return;
            }

            // Two 8-byte slots: the parameter index i32 at i*8 and its value at i*8+4. Example: a
            // synced Float with index 3 and value 0.5, then a synced Bool with index 7 and value
            // true, give index 3 at byte 0, 0.5f at 4, index 7 at 8 and true at 12. Parameters
            // after the second, and unsynced ones, leave their slot zero.
            byte[] data = new byte[16];
            int len = parameters.Length < 2 ? parameters.Length : 2;
            for (int i = 0; i < len; i++)
            {
                if (parameters[i].Sync)
                {
                    MrsGen.set_i32(data, (uint)(i * 8), (int)(parameters[i].Index));
                    switch (parameters[i].ParamType)
                    {
                        case AnimationParameter.Type.Float:
                            MrsGen.set_f32(data, (uint)(i * 8 + 4), (float)values[i]);
                            break;
                        case AnimationParameter.Type.Bool:
                            MrsGen.set_bool(data, (uint)(i * 8 + 4), (bool)values[i]);
                            break;
                        case AnimationParameter.Type.Int:
                            MrsGen.set_i32(data, (uint)(i * 8 + 4), (int)values[i]);
                            break;
                        default: continue;
                    }
                }
            }

            // The buffer is sent only if it differs byte for byte from the last one sent, so
            // unchanged parameters cost no traffic.
            if (m_MotionParamData != null && m_MotionParamData.SequenceEqual(data))
            {
                return;
            }

            Debug.Log("RpcSend_MotionParams,");

            EntityNearcast(NearcastType.MOTION_PARAMS, data);
            m_MotionParamData = data;
        }

        /// <summary>
        /// モーションパラメータ受信
        /// </summary>
        public void RpcRecv_MotionParam(GameObject gObj, byte[] _data)
        {
            // アバター解析
            SetAvatarParam(gObj);

            // Null when no avatar parameters or no animation parameter manager are found on gObj.
            AnimationParameterManager paramManager = avatarParam?.AnimationManager?.AnimationParamMgr;
            // アバターが他プレイヤーのオフジェクトに紐づいているか
            if (paramManager == null)
            {
                // Without a parameter manager, only the chair parameter is applied, as a sit
                // request. Messages shorter than 16 bytes are dropped because both slots are read.
                if (_data.Length < 16) return;

                // Float と Bool 1つずつ、椅子アニメだけ判定
                for (uint ofs = 0; ofs < 16; ofs += 8)
                {
                    int paramIndex = MrsGen.get_i32(_data, ofs);
                    if (IsIgnoreSyncAnimationParameter(paramIndex)) continue;

                    if (paramIndex == isOnChairParamIndex)
                        SetRequestSitChair(MrsGen.get_bool(_data, ofs + 4));
                }
                return;
            }
            //-----------------------------------------------------------------------------------------------
            // Float と Bool 1つずつ
            int len = 2;
            uint index = 0;
            for (int i = 0; i < len; i++, index += 8)
            {
                int paramIndex = MrsGen.get_i32(_data, index);
                // Fall and jump values from the network are skipped.
                if (IsIgnoreSyncAnimationParameter(paramIndex)) continue;

                AnimationParameter paramObj = paramManager.GetParameterObject(paramIndex);
                // An index the local manager does not know ends processing of the whole message,
                // including any slot after it.
                if (paramObj == null)
                {
                    return;
                }

                object value = null;

                // The value is decoded by the local parameter's type, so sender and receiver must
                // agree on the type for each index.
                switch (paramObj.ParamType)
                {
                    case AnimationParameter.Type.Float:
                        value = MrsGen.get_f32(_data, index + 4);
                        break;
                    case AnimationParameter.Type.Int:
                        value = MrsGen.get_i32(_data, index + 4);
                        break;
                    case AnimationParameter.Type.Bool:
                        value = MrsGen.get_bool(_data, index + 4);
                        break;
                }

                // The move direction is also copied to the navigator as an int, then set on the
                // animator like any other parameter. The value is unboxed directly as int, so this
                // index is expected to decode to an Int.
                if (paramIndex == moveDirParamIndex)
                {
                    avatarNavigator_.moveDir = (int) value;
                }
                else if (paramObj.Index == isOnChairParamIndex)
                {
                    // The chair flag becomes a sit request and is not written to the animator
                    // here.
                    SetRequestSitChair((bool)value);
                    continue;
                }

                paramManager.SetAnimationParameter(paramObj, value);
            }
        }
        /// <summary>
        /// True for the fall and jump parameter indices, which both send and receive paths skip.
        /// </summary>
        private bool IsIgnoreSyncAnimationParameter(int paramIndex)
        {
            if (paramIndex == fallParamIndex) return true;
            if (paramIndex == jumpParamIndex) return true;

            return false;
        }

        /// <summary>
        /// エモートモーション同期受信
        /// </summary>
        public void RpcRecv_EmoteMotion(GameObject gObj, byte[] _data, uint ofs)
        {
            // Reads the layout from RpcSend_EmoteMotion starting at ofs. The colour is read in
            // both branches so the offset always advances by 4 before the bool.
            int emoteID = MrsGen.get_i32(_data, ofs); ofs += 4;
            SetAvatarParam(gObj);
            AnimationManager animationManager = avatarParam?.AnimationManager ?? null;
            if (animationManager != null)
            {
                animationManager.psylliumColor = MrsGen.get_i32(_data, ofs);
                other_psylliumColor = animationManager.psylliumColor;
                ofs += 4;
            }
            else
            {
                other_psylliumColor = MrsGen.get_i32(_data, ofs);
                ofs += 4;
            }

            lastRaisedHandEmote = MrsGen.get_bool(_data, ofs); ofs += 1;
            // Zero or negative ids end any emote: the raised-hands state is cleared, the animation
            // is unfrozen and EmoteSpeed returns to 1.
            if (emoteID <= 0)
            {
                lastRaisedHandEmote = false;
                if (animationManager != null)
                {
                    animationManager.animStop = false;
                    animationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1);
                }
            }
            // Plays only when the id differs from the last one applied, so repeated messages do
            // not restart the motion.
            if (last_emote_id != emoteID)
            {
                PlayEmote(emoteID);
            }
        }

        /// <summary>
        /// モーションをプレイする
        /// </summary>
        void PlayEmote(int state, int emoteID)
        {
            // Records both the animator state hash and the emote id, then plays only when the
            // avatar has an emote manager and its object is active.
            last_anim_hash = state;
            last_emote_id = emoteID;

            if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
            {
                avatarParam.EmoteManager.PlayEmoteMotion(emoteID);
            }
        }

        void PlayEmote(int emoteID)
        {
            // Runs before last_emote_id is overwritten, because the check looks at the previous
            // emote.
            VoiceEmoteEndCheck(emoteID);
            last_emote_id = emoteID;

            // A stop (-1) returns another player's avatar to idle unless it is seated. Every
            // negative id then leaves without playing anything.
            if (emoteID == -1)
            {
                if (isOnChair) return;

                if (avatarParam != null && avatarParam.AnimationManager != null && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                {
                    avatarParam?.AnimationManager.PlayIdelAnimation();
                }
            }

            if (emoteID < 0)
            {
                return;
            }
            // Remains 0 unless the current event area is parallel and MoveManager has room-allow
            // data.
            int parallelRoomNum = 0;
            if (RoomInfoManager.Instance._nowEventAreaInfo != null && RoomInfoManager.Instance._nowEventAreaInfo.isParallel)
            {
                if (SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData != null)
                {
                    parallelRoomNum = SingletonMonoBehaviour<MoveManager>.Instance?.roomAllowData?.parallelRoomNum ?? 0;
                }
            }

            // In a parallel room, staff avatars do not play voice emotes.
            if (parallelRoomNum > 0 && IsParallelStaff() && VoiceEmoteCheck(last_emote_id))
            {
                return;
            }

            if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
            {
                // A raised-hands emote freezes the animation through animStop; any other emote
                // plays at normal EmoteSpeed 1.
                avatarParam.AnimationManager.raisedHandsEnable = lastRaisedHandEmote;
                if (lastRaisedHandEmote)
                {
                    avatarParam.AnimationManager.animStop = true;
                }
                else
                {
                    avatarParam.AnimationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1);
                }
                avatarParam.EmoteManager.PlayEmoteMotion(emoteID);
            }
        }

        private void VoiceEmoteEndCheck(int emoteID)
        {

            // Returns the avatar to idle only when every condition holds: the new id is zero or
            // negative, the avatar is not jumping, moving or seated, and the previous emote was a
            // voice emote.
            if (emoteID > 0)
            {
                return;
            }
            if (avatarJumpProcess.IsJumping)
            {
                return;
            }
            if (avatarNavigator_.moveDir != 0)
            {
                return;
            }
            if (isOnChair)
            {
                return;
            }

            if (VoiceEmoteCheck(last_emote_id) && avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
            {
                avatarParam?.AnimationManager.PlayIdelAnimation();
            }
        }
        public static bool VoiceEmoteCheck(int emoteID)
        {
            // Voice emotes are checked against the master data only in the WORLD project; every
            // other project reports false.
            bool ret = false;
            if (AppConfig.projectId ==AppConfig.ProjectId.WORLD)
            {
                ret = EmoteMasterData.DataCheck(emoteID, EmoteMasterData.DataType.Voice);
            }
            return ret;
        }

        /// <summary>
        /// 他エフェクト消去リクエスト発行
        /// </summary>
        public void DestroyOtherEffect()
        {
            // Clears effects only when the avatar has an emote manager and its object is active.
            if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
            {
                avatarParam?.EmoteManager.particleManager.ResetOtherEffect();
            }
        }

        /// <summary>
        /// パーティクル同期送信
        /// </summary>
        public void RpcSend_EmoteAction(int effect_id, float dead_time, Transform effect, int anim_state_hash = 0)
        {
            // Negative effect ids and a missing transform send nothing.
            if (effect_id < 0 || effect == null)
                return;

            uint ofs = 0;
            // Uses the first 36 of 64 bytes: effect id, dead time, rotation x/y/z/w and local
            // scale x/y/z, 4 bytes each. Position is not sent; the receiver uses its own transform
            // position.
            byte[] buf = new byte[64];

            MrsGen.set_i32(buf, ofs, effect_id); ofs += 4;
            MrsGen.set_f32(buf, ofs, dead_time); ofs += 4;

            MrsGen.set_f32(buf, ofs, effect.rotation.x); ofs += 4;
            MrsGen.set_f32(buf, ofs, effect.rotation.y); ofs += 4;
            MrsGen.set_f32(buf, ofs, effect.rotation.z); ofs += 4;
            MrsGen.set_f32(buf, ofs, effect.rotation.w); ofs += 4;
            MrsGen.set_f32(buf, ofs, effect.localScale.x); ofs += 4;
            MrsGen.set_f32(buf, ofs, effect.localScale.y); ofs += 4;
            MrsGen.set_f32(buf, ofs, effect.localScale.z); ofs += 4;


            EntityNearcast(NearcastType.EMOTE_ACTION, buf);
        }

        /// <summary>
        /// パーティクル同期受信
        /// </summary>
        public void RpcRecv_EmoteAction(byte[] _data, uint ofs)
        {
            // Reads the nine 4-byte fields in the order RpcSend_EmoteAction writes them.
            int effectID = MrsGen.get_i32(_data, ofs); ofs += 4;
            float dead_time = MrsGen.get_f32(_data, ofs); ofs += 4;
            float rot_x = MrsGen.get_f32(_data, ofs); ofs += 4;
            float rot_y = MrsGen.get_f32(_data, ofs); ofs += 4;
            float rot_z = MrsGen.get_f32(_data, ofs); ofs += 4;
            float rot_w = MrsGen.get_f32(_data, ofs); ofs += 4;
            float s_x = MrsGen.get_f32(_data, ofs); ofs += 4;
            float s_y = MrsGen.get_f32(_data, ofs); ofs += 4;
            float s_z = MrsGen.get_f32(_data, ofs); ofs += 4;

            Vector3 scale = new Vector3(s_x, s_y, s_z);

            int parallelRoomNum = 0;
            if (RoomInfoManager.Instance._nowEventAreaInfo != null && RoomInfoManager.Instance._nowEventAreaInfo.isParallel)
            {
                if (SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData != null)
                {
                    parallelRoomNum = SingletonMonoBehaviour<MoveManager>.Instance?.roomAllowData?.parallelRoomNum ?? 0;
                }
            }

            // Staff in a parallel room skip effects whose id is a voice emote, matching the rule
            // in PlayEmote.
            if (parallelRoomNum > 0 && IsParallelStaff() && VoiceEmoteCheck(effectID))
            {
                return;
            }

            // Nothing is spawned for an avatar whose isOrihime flag is set.
            if (avatarParam != null && avatarParam.AnimationManager.isOrihime)
            {
                return;
            }

            if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
            {
                // The particle appears at this object's current position with the received
                // rotation, scale and lifetime.
                avatarParam.EmoteManager.particleManager.PlayParticle(effectID, this.transform.position, new Quaternion(rot_x, rot_y, rot_z, rot_w), scale, dead_time);
            }
        }

        /// <summary>
        /// ティップエフェクト送信
        /// </summary>
        public void RpcSend_TipEffect(int item_id, string use_character_id, string target_character_id, Vector3 use_character_pos, Vector3 target_character_pos)
        {
            // Needs a non-negative item id and both character ids. Layout: item id i32, two
            // 64-byte id strings, then the user and target positions as six floats.
            if (item_id < 0 ||
                string.IsNullOrEmpty(use_character_id) ||
                string.IsNullOrEmpty(target_character_id))
                return;

            uint ofs = 0;
            byte[] buf = new byte[TIP_EFFECT_LEN];

            MrsGen.set_i32(buf, ofs, item_id); ofs += 4;
            MrsGen.set_str(buf, ofs, use_character_id, 64); ofs += 64;
            MrsGen.set_str(buf, ofs, target_character_id, 64); ofs += 64;
            MrsGen.set_f32(buf, ofs, use_character_pos.x); ofs += 4;
            MrsGen.set_f32(buf, ofs, use_character_pos.y); ofs += 4;
            MrsGen.set_f32(buf, ofs, use_character_pos.z); ofs += 4;
            MrsGen.set_f32(buf, ofs, target_character_pos.x); ofs += 4;
            MrsGen.set_f32(buf, ofs, target_character_pos.y); ofs += 4;
            MrsGen.set_f32(buf, ofs, target_character_pos.z); ofs += 4;

            // Broadcast rather than nearcast, so the message is not limited to nearby entities.
            EntityBroadcast(NearcastType.TIP_EFFECT, buf);
        }

        /// <summary>
        /// ティップエフェクト生成
        /// </summary>
        public void RpcRecv_TipEffect(byte[] _data, uint ofs)
        {
            int item_id = 0;
            string use_character_id = null;
            string target_character_id = null;
            Vector3 use_character_pos = new Vector3();
            Vector3 target_character_pos = new Vector3();

            // Decoding lives in the static RpcGet_TipEffect so the same layout can be read outside
            // this receiver.
            RpcGet_TipEffect(_data, ofs, ref item_id, ref use_character_id, ref target_character_id, ref use_character_pos, ref target_character_pos);

            TipEffectManager.Instance.CreateTipEffect(item_id, use_character_id, target_character_id, use_character_pos, target_character_pos);
            // Cast points are added only for tips sent by another user.
            if (use_character_id != UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid)
            {
                CastManager.Instance.AddCastPoint(target_character_id, item_id);
            }
            // The raw message bytes go into the room log along with the sender's uuid and the
            // TIP_EFFECT id.
            RTLogData data = new RTLogData(
                        0,/*checkSum*/
                        this.EntityID, /*EntityID*/
                        (int)this.EntityType, /*EntityType*/
                        this.UserID/*Int64*/, /*DeviceID*/
                        use_character_id,/*unit_uuid*/
                        "", /*UserNickname*/
                        (ushort)NearcastType.TIP_EFFECT, /*rpcId*/
                        _data,/*Data*/
                        ""/*message_key*/, ""/*message*/, 0/*message_key_i*/,
                        RTLogCommandId.None,
                        false,
                        UiRTLogNode.SystemLogtype.None
                        );

            RTLogManager.Instance.Add(RTLogType.Room, data);
        }

        /// <summary>
        /// ティップエフェクト受信
        /// </summary>
        public static void RpcGet_TipEffect(byte[] data, uint ofs, ref int item_id, ref string use_character_id, ref string target_character_id, ref Vector3 use_character_pos, ref Vector3 target_character_pos)
        {
            // Reads item id, two 64-byte strings and two positions, advancing ofs past each field;
            // the six floats are assembled into the two vectors at the end.
            item_id = MrsGen.get_i32(data, ofs); ofs += 4;
            MrsGen.get_str(data, ofs, ref use_character_id, 64); ofs += 64;
            MrsGen.get_str(data, ofs, ref target_character_id, 64); ofs += 64;
            float ix = MrsGen.get_f32(data, ofs); ofs += 4;
            float iy = MrsGen.get_f32(data, ofs); ofs += 4;
            float iz = MrsGen.get_f32(data, ofs); ofs += 4;
            float tx = MrsGen.get_f32(data, ofs); ofs += 4;
            float ty = MrsGen.get_f32(data, ofs); ofs += 4;
            float tz = MrsGen.get_f32(data, ofs); ofs += 4;
            use_character_pos = new Vector3(ix, iy, iz);
            target_character_pos = new Vector3(tx, ty, tz);
        }

        /// <summary>
        /// キャストレシーブ
        /// </summary>
        public void RpcRecv_CastLevelUp(byte[] data, uint ofs)
        {
            // The style id is read separately at ofs + 72, after the 64-byte uuid and the two
            // 4-byte integers.
            string character_uuid = string.Empty;
            int total_point = 0;
            int level = 0;
            RpcGet_CastLevelUp(data, ofs, ref character_uuid, ref total_point, ref level);

            string styleid = string.Empty;
            MrsGen.get_str(data, ofs + 64 + 4 + 4, ref styleid, 64);
            bool ret = CastManager.Instance.UpdateCast(styleid, total_point, level);
            // A room log entry carrying the cast style name is added only when UpdateCast returns
            // true.
            if (ret)
            {
                string castname = CastManager.Instance.GetCastStyleName(styleid);
                RTLogData rtLogData = new RTLogData(
                    0, /*checkSum*/
                    EntityID, /*EntityID*/
                    (int)EntityType, /*EntityType*/
                    UserID, /*Int64*/
                    character_uuid, /*unit_uuid*/
                    "", /*UserNickname*/
                    (ushort)NearcastType.CAST_LEVEL_UP, /*rpcId*/
                    data, /*Data*/
                    "", /*message_key*/
                    "", /*message*/
                    0, /*message_key_i*/
                    RTLogCommandId.None,
                    false,
                    UiRTLogNode.SystemLogtype.None
                );

                rtLogData.s_value = castname;
                RTLogManager.Instance.Add(RTLogType.Room, rtLogData);
            }
        }

        public static void RpcGet_CastLevelUp(byte[] data, uint ofs,
            ref string character_uuid, ref int total_point, ref int level)
        {
            // Layout: 64-byte character uuid, total points i32, level i32.
            MrsGen.get_str(data, ofs, ref character_uuid, 64); ofs += 64;
            total_point = MrsGen.get_i32(data, ofs); ofs += 4;
            level = MrsGen.get_i32(data, ofs);
        }

        /// <summary>
        /// キャラクター情報送信
        /// </summary>
        public void RpcSend_CharacterInfo(string character_uuid, string character_name, string character_comment, int character_id)
        {
            // Three 64-byte strings (uuid, name, comment) followed by the character id written as
            // an i64 at offset 192.
            uint ofs = 0;
            byte[] buf = new byte[INFO_LEN];

            MrsGen.set_str(buf, ofs, character_uuid, 64); ofs += 64;
            MrsGen.set_str(buf, ofs, character_name, 64); ofs += 64;
            MrsGen.set_str(buf, ofs, character_comment, 64); ofs += 64;
            MrsGen.set_i64(buf, ofs, character_id); ofs += 64;

            EntityNearcast(NearcastType.CHARACTER_INFO, buf);
        }
    }
}
