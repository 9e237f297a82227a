/*
 * Synchronizes a networked entity's avatar model and shared content (profile trades, private-speak
 * state, shared PDFs, shared camera or screen) over the real-time channel. SetAvatarObj swaps in a
 * new avatar model and replays the transform, camera, emote and chair state this object already
 * holds onto it. Each RpcSend_ method packs a byte buffer at fixed offsets through MrsGen and
 * sends it by nearcast, by unicast to one character id, or by entity broadcast. The matching
 * RpcReceive_ method reads the same fields back in the same order and passes the values to a
 * manager singleton. Sender and reader must keep identical field order and widths, because the
 * readers advance the offset by hard-coded sizes.
 */
using System.Text;
using System;
using Delta.Core.Utility;
using Delta.Ui;
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Avatar.Emote;
using Delta.Network.Container;
using Delta.Network;
using Delta.VtClient.Gimmick;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Cysharp.Threading.Tasks;
using Paroxe.PdfRenderer;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using ImageDistribution;
using static ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo;
using UnityEngine.Rendering;
using UnityEngine.XR;

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// Replaces the rendered avatar model and rebuilds its state from values this object
        /// already holds, so a model swapped in mid-session picks up the current pose, emote and
        /// chair status. isInitializedAvatar stays false until the last line, and either early
        /// return below leaves it false.
        /// </summary>
        public void SetAvatarObj(GameObject obj)
        {
            isInitializedAvatar = false;
            // The previous model is destroyed before the reference is overwritten. isColliderSet
            // is cleared with it, so collider state tied to the old model counts as not yet set.
            if (avatarObj)
            {
                GameObject.Destroy(avatarObj);
                isColliderSet = false;
            }
            avatarObj = obj;
            // The height offset is zeroed before the placement below uses it, so the
            // attached-object placement starts from the raw aiming position.
            avatarObjHeightOffset = Vector3.zero;

            // Each new model gets its own AvatarParameter. It is initialized before the camera, IK
            // and animation members below are read from it.
            avatarParam = avatarObj.AddComponent<AvatarParameter>();
            avatarParam.Initialize();

            avatarParam.SetCameraMunObj();

            // Seeds the navigator's received position with this object's current position. It then
            // replays the last synced transform and camera pose, so the new model appears where
            // the old one was.
            avatarNavigator_.recvAvatarPos = transform.position;
            RpcRecv_TransformSync(avatarT.Pos, Quaternion.Euler(avatarT.Rot), avatarT.moveType, avatarHeight);
            RpcRecv_CameraSync(avatarObj, cameraPos, Quaternion.Euler(cameraEuler));

            // When attached, the model goes to the navigator's aiming position, lowered by the
            // avatar height plus the skin width. For example, an aiming y of 1.8 with height 1.6
            // and skin width 0.08 gives y 0.12. The two navigator flags are then set as if a
            // position had just been received.
            if (isAttachedObject) {
                Vector3 pos = avatarNavigator_.GetAimingPos();
                avatarObj.transform.position = new Vector3(pos.x, pos.y - (avatarHeight + avatarSkinWidth), pos.z) + avatarObjHeightOffset;
                avatarNavigator_.isRecvedAvatarPos = true;
                avatarNavigator_.isAvatarRotInterpolating = true;
            } 
            // Clears jump, movement direction and interpolation speed so motion left over from the
            // old model does not carry into the new one, then recomputes the foot position for it.
            avatarNavigator_.CheckReceiveAvatarPos();
            avatarParam.IKLookForward();
            avatarJumpProcess.StopJump();
            avatarNavigator_.recvAvatarPosDirection = Vector3.zero;
            avatarNavigator_.interpolateMoveSpeed = 0;
            UpdateFootPos();

            // Without an AnimationManager the method ends here. The animation, emote and chair
            // state below are not restored, and isInitializedAvatar stays false.
            if (avatarParam.AnimationManager == null)
            {
                return;
            }
            AnimationManager animMgr = avatarParam.AnimationManager;
            animMgr.Init();
            AnimationParameterManager animParamMgr = animMgr.AnimationParamMgr;
            if (animParamMgr == null)
            {
                return;
            }

            // Cached raised-hand and psyllium values are applied to the new animation manager. A
            // raised-hand emote also hides the player and stops the animation.
            animMgr.raisedHandsEnable = lastRaisedHandEmote;
            animMgr.psylliumColor = other_psylliumColor;
            if (lastRaisedHandEmote)
            {
                IsPlayerInvisible = true;
                avatarParam.AnimationManager.animStop = true;
            }
            // The chair request picks one of two states. Standing turns IK sync and gravity back
            // on, and either replays the last emote or rebuilds the animator parameters from the
            // navigator's run flag and move direction. Sitting replays the emote but keeps IK and
            // gravity off and forces the grounded and on-chair flags.
            if (!requestOnChair_)
            {
                avatarParam.IKSync = true;
                isGracityEnable = true;
                isOnChair = false;

                /* 座り時ではない場合 */
                var emoteMgr = avatarParam.EmoteManager;
                // Emote ids of zero or below mean no emote is replayed. The parameters are then
                // reset and rebuilt from navigator state instead.
                if (emoteMgr != null && 0 < last_emote_id)
                {
                    emoteMgr.PlayEmoteMotion(last_emote_id);
                }
                else
                {
                    /* Emote再生されていない場合 */
                    animParamMgr.ResetParameterValues();
                    animParamMgr.SetAnimationParameter(AnimationManager.AnimationParameterType.Run, avatarNavigator_.isRun);
                    animParamMgr.SetAnimationParameter(AnimationManager.AnimationParameterType.MoveDir, avatarNavigator_.moveDir);
                }
            }
            else
            {
                /* 座り時の場合 */
                var emoteMgr = avatarParam.EmoteManager;
                // On a chair the emote is replayed first and the IsOnChair parameter is still set
                // afterwards, so both are applied.
                if (emoteMgr != null && 0 < last_emote_id)
                {
                    emoteMgr.PlayEmoteMotion(last_emote_id);
                }
                IsPlayerInvisible = true;
                avatarParam.IKSync = false;
                isGracityEnable = false;
                isOnChair = true;
                requestUpdateNearbyChair = true;
                isGrounded = true;
                animParamMgr.SetAnimationParameter(AnimationManager.AnimationParameterType.IsOnChair, true);
            }
            // Only other players' entities get a CharacterController here, and only when none
            // exists yet. With height 1 and center y -0.5, the capsule runs from 1 unit below the
            // transform up to the transform itself, with radius 0.1.
            if (EntityType == ENTITY_TYPE.OtherPlayerCharacter) {
                avatarControl = gameObject.GetComponent<CharacterController>();
                if (avatarControl == null) {
                    avatarControl = gameObject.AddComponent<CharacterController>();
                    avatarControl.height = 1f;
                    avatarControl.center = new Vector3(0, -avatarControl.height / 2f, 0f);
                    avatarControl.radius = 0.1f;
                }
            }
            isInitializedAvatar = true;
        }

        /// <summary>
        /// Packs a profile-trade request and unicasts it to the character whose uuid is touuid. The
        /// layout is a 2-byte header at 0, touuid in 64 bytes at 2, the sender uuid in 64 bytes at
        /// 66, a 32-bit length at 130, and the name from 134. The length is the name's UTF-8 byte
        /// count plus VRM_FACERIG_MOUTH_LEN, and that whole span is reserved for the name. A 3-byte
        /// name, for example, takes 3 + VRM_FACERIG_MOUTH_LEN bytes.
        /// </summary>
        public void RpcSend_ProfileTradeApp(string touuid, string myuuid, string myname)
        {
            int txt_length = Encoding.UTF8.GetByteCount(myname) + VRM_FACERIG_MOUTH_LEN;

            // The total is 134 plus the padded name length. The trailing 2 in the sum is the
            // header at the front.
            byte[] _data = new byte[64 + 64 + 4 + txt_length + 2];
            uint i = 0;

            /* ヘッダー部 */
            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, touuid, 64);
            i += 64;

            MrsGen.set_str(_data, i, myuuid, 64);
            i += 64;

            MrsGen.set_i32(_data, i, txt_length);
            i += 4;

            MrsGen.set_str(_data, i, myname, (uint)txt_length);
            i += (uint)txt_length;

            /* 受領者へ送信 */
            var target_userinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(touuid);
            target_userinfo ??= null;
            if (target_userinfo == null)
            {
                /* ここに入る場合は、例外 */
                return;
            }
            OnUserUnicast((ulong)target_userinfo.characterId, (ushort)NearcastType.PROFILE_TRADE_APP_SEND, _data);
        }
        /// <summary>
        /// Reads the layout written by RpcSend_ProfileTradeApp in the same order. The 16-bit header
        /// is read and discarded.
        /// </summary>
        private void RpcReceive_ProfileTradeApp(byte[] _data, UInt32 _ofs)
        {
            // A missing manager, user info or login info gives a fallback value instead of null,
            // so the uuid comparison below still runs.
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            my_uuid ??= "";

            string touuid = "";
            string myuuid = "";
            string myname = "";

            MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            MrsGen.get_str(_data, _ofs, ref touuid, 64);
            _ofs += 64;

            MrsGen.get_str(_data, _ofs, ref myuuid, 64);
            _ofs += 64;

            UInt32 len = (uint)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;

            // The declared name length is checked against the bytes left after the offset. A
            // length larger than the remainder drops the whole message. Both sides are widened to
            // long so the subtraction cannot wrap as an unsigned value.
            if ((long)len > (long)_data.Length - _ofs)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref myname, len);

            // Even a unicast message passes through this check, so a message whose target uuid is
            // not the local login is ignored.
            if(my_uuid == touuid)
            {
                /* 送信受領者が自分だった場合、処理を行う */
                SingletonMonoBehaviour<NameCardTradeManager>.Instance.ReceiveProfileTradeApp(touuid, myuuid, myname);
            }
        }


        /// <summary>
        /// Sends the completion reply for a profile trade with the same byte layout as
        /// RpcSend_ProfileTradeApp. Only the message type differs, so the two layouts must change
        /// together.
        /// </summary>
        public void RpcSend_ProfileTradeAppComp(string touuid, string myuuid, string myname)
        {
            int txt_length = Encoding.UTF8.GetByteCount(myname) + VRM_FACERIG_MOUTH_LEN;

            byte[] _data = new byte[64 + 64 + 4 + txt_length + 2];
            uint i = 0;

            /* ヘッダー部 */
            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, touuid, 64);
            i += 64;

            MrsGen.set_str(_data, i, myuuid, 64);
            i += 64;

            MrsGen.set_i32(_data, i, txt_length);
            i += 4;

            MrsGen.set_str(_data, i, myname, (uint)txt_length);
            i += (uint)txt_length;

            /* 受領者へ送信 */
            var target_userinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(touuid);
            target_userinfo ??= null;
            if (target_userinfo == null)
            {
                /* ここに入る場合は、例外 */
                return;
            }
            OnUserUnicast((ulong)target_userinfo.characterId, (ushort)NearcastType.PROFILE_TRADE_APP_SEND_COMP, _data);
        }
        /// <summary>
        /// Mirror of RpcReceive_ProfileTradeApp for the completion message. After the same length
        /// and target checks, it forwards only the sender uuid and name, not touuid.
        /// </summary>
        private void RpcReceive_ProfileTradeAppComp(byte[] _data, UInt32 _ofs)
        {
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            my_uuid ??= "";

            string touuid = "";
            string myuuid = "";
            string myname = "";

            MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            MrsGen.get_str(_data, _ofs, ref touuid, 64);
            _ofs += 64;

            MrsGen.get_str(_data, _ofs, ref myuuid, 64);
            _ofs += 64;

            UInt32 len = (uint)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;

            if ((long)len > (long)_data.Length - _ofs)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref myname, len);

            if (my_uuid == touuid)
            {
                /* 送信受領者が自分だった場合、処理を行う */
                SingletonMonoBehaviour<NameCardTradeManager>.Instance.ReceiveProfileTradeAppComp(myuuid, myname);
            }
        }

        /// <summary>
        /// Nearcasts this character's private-speak state. The layout is a 2-byte header, the uuid
        /// in 64 bytes at 2, and the flag at 66 taking 2 bytes, for 68 bytes in total.
        /// </summary>
        public void RpcSend_PrivateSpeakAreaState(string myuuid, bool setflag)
        {
            byte[] _data = new byte[64 + 2 + 2];
            UInt32 i = 0;

            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, myuuid, 64);
            i += 64;

            MrsGen.set_bool(_data, i, setflag);
            i += 2;

            // The local flag is updated here as well as on receivers.
            privateSpeakFlag = setflag;

            OnNearcast(this, (ushort)NearcastType.PRIVATE_SPEAK_AREA_STATE, 0f, _data);
        }
        /// <summary>
        /// Applies the flag only when the uuid in the message equals this entity's CharacterID.
        /// Each MunObjSync instance therefore updates only its own state from the shared message.
        /// </summary>
        private void RpcReceive_PrivateSpeakAreaState(byte[] _data, UInt32 _ofs)
        {
            string statecharaid = "";
            bool setflag = false;

            MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            MrsGen.get_str(_data, _ofs, ref statecharaid, 64);
            _ofs += 64;

            setflag = MrsGen.get_bool(_data, _ofs);
            
            if(statecharaid == CharacterID)
            {
                privateSpeakFlag = setflag;
            }
        }
        /* 共有PDFの開始(ゲストと参加越しゲスト用) */
        public void RpcSend_StartSharePDFContents(string hostuuid, string gimmickName, int userId, int bankid, int pageid, float scaleValue, Vector3 imgPos, Vector2 pointerPos, bool isOnTheWayJoin = false)
        {
            // Unicasts the start of a PDF share to one user by character id. After the header,
            // host uuid and length-prefixed gimmick name come the bank id, page id, scale, image x
            // and y, and pointer x and y (4 bytes each), then a 2-byte join flag. Only the x and y
            // of imgPos are sent; its z is dropped.
            int txt_length = Encoding.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
            // The size is 2 for the header, plus 64 + 4 + the name, plus seven 4-byte fields, plus
            // 2 for the flag, matching the writes below.
            byte[] _data = new byte[64 + 4 + txt_length + 4 + 4 + 4 + 4 + 4 + 4 + 4 + 2 + 2];
            uint i = 0;

            /* ヘッダー部 */
            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, hostuuid, 64);
            i += 64;
            MrsGen.set_i32(_data, i, txt_length);
            i += 4;
            MrsGen.set_str(_data, i, gimmickName, (uint)txt_length);
            i += (uint)txt_length;

            MrsGen.set_i32(_data, i, bankid);
            i += 4;
            MrsGen.set_i32(_data, i, pageid);
            i += 4;
            MrsGen.set_f32(_data, i, scaleValue);
            i += 4;
            MrsGen.set_f32(_data, i, imgPos.x);
            i += 4;
            MrsGen.set_f32(_data, i, imgPos.y);
            i += 4;
            MrsGen.set_f32(_data, i, pointerPos.x);
            i += 4;
            MrsGen.set_f32(_data, i, pointerPos.y);
            i += 4;
            MrsGen.set_bool(_data, i, isOnTheWayJoin);
            i += 2;

            OnUserUnicast((ulong)userId, (ushort)NearcastType.SHAREPDFCONTENTS_START, _data);
        }
        /// <summary>
        /// Reads the RpcSend_StartSharePDFContents layout in order. The gimmick name length is
        /// checked against the remaining buffer, and a failing check drops the message before any
        /// manager is called.
        /// </summary>
        private void RpcReceive_StartSharePDFContents(byte[] _data, UInt32 _ofs)
        {
            string hostuuid = "";
            string gimmickName = "";
            int bankid = -1;
            int pageid = -1;
            float scaleValue = 0;
            float imgPosX = 0;
            float imgPosY = 0;
            float pointerPosX = 0;
            float pointerPosY = 0;
            bool isOnTheWayJoin = false;

            MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
            _ofs += 64;

            UInt32 txt_length = (uint)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            if ((long)txt_length > (long)_data.Length - _ofs)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref gimmickName, txt_length);
            _ofs += txt_length;

            bankid = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            pageid = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            scaleValue = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            imgPosX = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            imgPosY = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            pointerPosX = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            pointerPosY = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            isOnTheWayJoin = MrsGen.get_bool(_data, _ofs);
            _ofs += 2;

            /* 受領者が持ち合わしていない場合、 */
            var doc = SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.MakePdfDocument(bankid);
            if (doc == null)
            {
                StartCoroutine(
                    SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.WaitDownloadEnd(
                        () =>
                        {
                            var param = new ShareContentManager.ContentParam(
                            contentType: ShareContentManager.ContentType.Pdf,
                            uiType: PdfContentViewer.uiType.Sharing,
                            new PdfContentViewer.PdfParam(SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.PdfData.document, bankid, pageid),
                            new PdfContentViewer.ScreenParam(new Vector2(imgPosX, imgPosY), scaleValue),
                            new PdfContentViewer.RayPointerParam(new Vector2(pointerPosX, pointerPosY)));
                            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid, gimmickName, param, isOnTheWayJoin);
                        }
                    )
                );
                return;
            }

            // With a document at hand the share starts at once. Both paths pass the same content
            // type, UI mode, page, screen and pointer values.
            var _param = new ShareContentManager.ContentParam(
                       contentType: ShareContentManager.ContentType.Pdf,
                       uiType: PdfContentViewer.uiType.Sharing,
                       new PdfContentViewer.PdfParam(doc, bankid, pageid),
                       new PdfContentViewer.ScreenParam(new Vector2(imgPosX, imgPosY), scaleValue),
                       new PdfContentViewer.RayPointerParam(new Vector2(pointerPosX, pointerPosY)));
            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid, gimmickName, _param, isOnTheWayJoin);
        }

        /* 共有PDFの開始(参加前、参加済みユーザー用) */
        public void RpcSend_StartSharePDFContentsByBroadCast(string hostuuid, string gimmickName, int bankid, int pageid, float scaleValue, Vector3 imgPos, Vector2 pointerPos, bool isOnTheWayJoin = false)
        {
            // Broadcast form with the same fields as the unicast version but no 2-byte header. Its
            // reader therefore starts with the host uuid at _ofs, and the buffer size leaves out
            // that 2.
            int txt_length = Encoding.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
            byte[] _data = new byte[64 + 4 + txt_length + 4 + 4 + 4 + 4 + 4 + 4 + 4 + 2];
            uint i = 0;

            /* ヘッダー部 */
            MrsGen.set_str(_data, i, hostuuid, 64);
            i += 64;
            MrsGen.set_i32(_data, i, txt_length);
            i += 4;
            MrsGen.set_str(_data, i, gimmickName, (uint)txt_length);
            i += (uint)txt_length;

            MrsGen.set_i32(_data, i, bankid);
            i += 4;
            MrsGen.set_i32(_data, i, pageid);
            i += 4;
            MrsGen.set_f32(_data, i, scaleValue);
            i += 4;
            MrsGen.set_f32(_data, i, imgPos.x);
            i += 4;
            MrsGen.set_f32(_data, i, imgPos.y);
            i += 4;
            MrsGen.set_f32(_data, i, pointerPos.x);
            i += 4;
            MrsGen.set_f32(_data, i, pointerPos.y);
            i += 4;
            MrsGen.set_bool(_data, i, isOnTheWayJoin);
            i += 2;

            EntityBroadcast(NearcastType.SHAREPDFCONTENTS_START_BROADCAST, _data);
        }
        /// <summary>
        /// Same decoding and deferred-document handling as RpcReceive_StartSharePDFContents, minus
        /// the header read. Each reader must stay in step with its own sender, since the two
        /// layouts differ by that header.
        /// </summary>
        private void RpcReceive_StartSharePDFContentsByBroadCast(byte[] _data, UInt32 _ofs)
        {
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            string hostuuid = "";
            string gimmickName = "";
            int bankid = -1;
            int pageid = -1;
            float scaleValue = 0;
            float imgPosX = 0;
            float imgPosY = 0;
            float pointerPosX = 0;
            float pointerPosY = 0;
            bool isOnTheWayJoin = false;

            MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
            _ofs += 64;

            UInt32 txt_length = (uint)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            if ((long)txt_length > (long)_data.Length - _ofs)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref gimmickName, txt_length);
            _ofs += txt_length;

            bankid = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            pageid = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            scaleValue = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            imgPosX = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            imgPosY = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            pointerPosX = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            pointerPosY = MrsGen.get_f32(_data, _ofs);
            _ofs += 4;
            isOnTheWayJoin = MrsGen.get_bool(_data, _ofs);
            _ofs += 2;


            /* 受領者が持ち合わしていない場合、 */
            var doc = SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.MakePdfDocument(bankid);
            if (doc == null)
            {
                StartCoroutine(
                    SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.WaitDownloadEnd(
                        () =>
                        {
                            var param = new ShareContentManager.ContentParam(
                            contentType: ShareContentManager.ContentType.Pdf,
                            uiType: PdfContentViewer.uiType.Sharing,
                            new PdfContentViewer.PdfParam(SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.PdfData.document, bankid, pageid),
                            new PdfContentViewer.ScreenParam(new Vector2(imgPosX, imgPosY), scaleValue),
                            new PdfContentViewer.RayPointerParam(new Vector2(pointerPosX, pointerPosY)));
                            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid, gimmickName, param, isOnTheWayJoin);
                        }
                    )
                );
                return;
            }

            var _param = new ShareContentManager.ContentParam(
                       contentType: ShareContentManager.ContentType.Pdf,
                       uiType: PdfContentViewer.uiType.Sharing,
                       new PdfContentViewer.PdfParam(doc, bankid, pageid),
                       new PdfContentViewer.ScreenParam(new Vector2(imgPosX, imgPosY), scaleValue),
                       new PdfContentViewer.RayPointerParam(new Vector2(pointerPosX, pointerPosY)));
            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid, gimmickName, _param, isOnTheWayJoin);
        }
        /* 共有PDFの停止(ゲストと参加越しゲスト用) */
        public void RpcSend_StopSharePDFContents(string hostuuid, int userId)
        {
            // Unicast stop layout: a 2-byte header then the host uuid, 66 bytes in all.
            byte[] _data = new byte[64 + 2];
            uint i = 0;

            /* ヘッダー部 */
            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, hostuuid, 64);
            i += 64;

            OnUserUnicast((ulong)userId, (ushort)NearcastType.SHAREPDFCONTENTS_STOP, _data);
        }
        /// <summary>
        /// Passes the decoded host uuid straight to the share manager's stop handler.
        /// </summary>
        private void RpcReceive_StopSharePDFContents(byte[] _data, UInt32 _ofs)
        {
            string hostuuid = "";

            MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
            _ofs += 64;

            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStopSharePDFContent(hostuuid);
        }

        /* 共有PDFの停止(参加前、参加済みユーザー用) */
        public void RpcSend_StopSharePDFContentsByBroadcast(string hostuuid)
        {
            // The broadcast stop carries only the 64-byte host uuid, with no header.
            byte[] _data = new byte[64];
            uint i = 0;

            /* ヘッダー部 */
            MrsGen.set_str(_data, i, hostuuid, 64);
            i += 64;

            EntityBroadcast(NearcastType.SHAREPDFCONTENTS_STOP_BROADCAST, _data);
        }
        private void RpcReceive_StopSharePDFContentsByBroadcast(byte[] _data, UInt32 _ofs)
        {
            string hostuuid = "";

            // Reads the header-less layout, so the host uuid starts at the incoming offset.
            MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
            _ofs += 64;

            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStopSharePDFContent(hostuuid);
        }

        /// <summary>
        /// Announces that a shared camera or screen starts playing on a gimmick. The layout is the
        /// header, the executing user uuid, the sharing user uuid, the length-prefixed gimmick
        /// name, then width, height, flip and image source type as 4-byte integers.
        /// </summary>
        public void RpcSend_ShareCameraPlay(string execUserUuid, string shareUserUuid, string gimmickName, int cameraWidth, int cameraHeight, int cameraFlip)
        {
            int txt_length = Encoding.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
            byte[] _data = new byte[64 + 64 + 4 + txt_length + 4 + 4 + 4 + 4 + 2];
            uint i = 0;

            // Saved so that a later RpcSend_ShareCameraStop called with an empty sharer uuid can
            // fall back to it.
            lastShareUuid = shareUserUuid;

            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, execUserUuid, 64);
            i += 64;

            MrsGen.set_str(_data, i, shareUserUuid, 64);
            i += 64;

            MrsGen.set_i32(_data, i, txt_length);
            i += 4;

            MrsGen.set_str(_data, i, gimmickName, (uint)txt_length);
            i += (uint)txt_length;

            MrsGen.set_i32(_data, i, cameraWidth);
            i += 4;

            MrsGen.set_i32(_data, i, cameraHeight);
            i += 4;

            MrsGen.set_i32(_data, i, cameraFlip);
            i += 4;

            // The sender records the shared gimmick name too, the same value receivers store.
            SingletonMonoBehaviour<ShareContentManager>.Instance.curSharedCameraAndScreenGimmickName = gimmickName;

            // The source type comes from the gimmick's SendAndReceiveInfo. If the gimmick or its
            // info is not found, None is sent, and receivers then start neither kind of playback.
            ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType imageSourceType = ImageSourceType.None;
            GameObject tgtShareCameraGimmick = IW_BridgeGimmick.instance.GetTargetShareCameraGimmick(gimmickName);
            if( tgtShareCameraGimmick != null )
            {
                ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo gimmickInfo = SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.GetSendAndReceiveInfo( tgtShareCameraGimmick.gameObject );
                if( gimmickInfo != null )
                {
                    imageSourceType = gimmickInfo.imageSourceType;
                }
            }
            // Written last, after the manager update, so the reader takes it as the final field.
            MrsGen.set_i32(_data, i, (int)imageSourceType );
            i += 4;

            OnNearcast(this, (ushort)NearcastType.SHARECAMERA_PLAY, 0f, _data);
        }
        /// <summary>
        /// Decodes the play message. The source type is cast from a raw 32-bit value, so a number
        /// outside the enum falls through both branches below.
        /// </summary>
        private void RpcReceive_ShareCameraPlay(byte[] _data, UInt32 _ofs)
        {
            string execUserUuid = "";
            string shareUserUuid = "";
            string gimmickName = "";
            int cameraWidth = 0;
            int cameraHeight = 0;
            int cameraFlip = 0;
            ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType imageSourceType = ImageSourceType.None;

            MrsGen.get_u16(_data, _ofs);
            _ofs += 2;

            MrsGen.get_str(_data, _ofs, ref execUserUuid, 64);
            _ofs += 64;

            MrsGen.get_str(_data, _ofs, ref shareUserUuid, 64);
            _ofs += 64;

            UInt32 txt_length = (uint)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;
            if ((long)txt_length > (long)_data.Length - _ofs)
            {
                return;
            }
            MrsGen.get_str(_data, _ofs, ref gimmickName, txt_length);
            _ofs += txt_length;

            cameraWidth = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;

            cameraHeight = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;

            cameraFlip = MrsGen.get_i32(_data, _ofs);
            _ofs += 4;

            imageSourceType = (ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType)MrsGen.get_i32(_data, _ofs);
            _ofs += 4;

            // The gimmick name is stored before the filters below, so users who skip playback
            // still record which gimmick is shared.
            SingletonMonoBehaviour<ShareContentManager>.Instance.curSharedCameraAndScreenGimmickName = gimmickName;

            string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            myUuid ??= "";
            // Playback starts only for users other than the sender who are inside the gimmick's
            // play area. A flip value of exactly 1 means flipped; any other value, such as 0 or 2,
            // means not flipped.
            if( myUuid != execUserUuid && IW_BridgeGimmick.instance.IsEnterShareCameraPlayArea( gimmickName) )
            {
                GameObject tgtShareCameraGimmick = IW_BridgeGimmick.instance.GetTargetShareCameraGimmick( gimmickName );
                if( tgtShareCameraGimmick != null )
                {
                    // Web camera and monitor screen each start their own receiver; any other type
                    // does nothing.
                    if( imageSourceType == ImageSourceType.WebCameraForShare )
                    {
                        SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.PlayShareWebCamReceiver(shareUserUuid, tgtShareCameraGimmick,cameraWidth, cameraHeight,cameraFlip==1);
                    }
                    else if( imageSourceType == ImageSourceType.MonitorScreen )
                    {
                        SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.PlayShareMonitorScreenReceiver(shareUserUuid, tgtShareCameraGimmick,cameraWidth, cameraHeight, cameraFlip==1);
                    }
                }
            }
        }

        /// <summary>
        /// Stops a shared camera or screen. An empty sharer uuid is replaced with the one saved by
        /// the last RpcSend_ShareCameraPlay on this object.
        /// </summary>
        public void RpcSend_ShareCameraStop(string execUserUuid, string shareUserUuid, string gimmickName, int imageSourceType )
        {
            if( string.IsNullOrEmpty( shareUserUuid ) )
            {
                shareUserUuid = lastShareUuid;
            }


            int txt_length = Encoding.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
            // The layout is the header, two 64-byte uuids, the length-prefixed gimmick name, then
            // the source type in 4 bytes.
            byte[] _data = new byte[64 + 64 + 4 + txt_length + 4 + 2];
            uint i = 0;

            MrsGen.set_u16(_data, i, 0);
            i += 2;

            MrsGen.set_str(_data, i, execUserUuid, 64);
            i += 64;

            MrsGen.set_str(_data, i, shareUserUuid, 64);
            i += 64;

            MrsGen.set_i32(_data, i, txt_length);
            i += 4;

            MrsGen.set_str(_data, i, gimmickName, (uint)txt_length);
            i += (uint)txt_length;

            MrsGen.set_i32(_data, i, imageSourceType );
            i += 4;

            SingletonMonoBehaviour<ShareContentManager>.Instance.curSharedCameraAndScreenGimmickName = gimmickName;

            // The same buffer goes out under SHARECAMERA_STOP twice: once by nearcast and once by
            // the unicast below.
            OnNearcast(this, (ushort)NearcastType.SHARECAMERA_STOP, 0f, _data);

            // 停止コマンドは IsEnterShareCameraPlayArea の判定をせずにUnicast で送る。
            // サバ側のタイムラグで出られたのを検知できたくいないケースがあるので。
            if( ( execUserUuid != shareUserUuid ) && !string.IsNullOrEmpty( shareUserUuid ) )
            {
                var target_userinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(shareUserUuid);
                if( target_userinfo != null )
                {
                    OnUserUnicast( (ulong)target_userinfo.characterId, (ushort)NearcastType.SHARECAMERA_STOP, _data );
                }
            }
        }

    }
}
