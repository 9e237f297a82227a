/*
 * Keeps the world's no-speaking areas in step with server-side enable flags and owns the edit menu
 * UI. WorldJoinSetUp caches every area found in the world and builds the menu. It then fetches the
 * gimmick list and feeds its area flags into ReceiveNotSpeakerAreaEdit, the same entry point used
 * for later edit messages. Disabling an area first raises it by notSpeakerAreaMoveY and queues it
 * in undoNotSpeakerAreas. A coroutine that resumes two frames later deactivates and lowers every
 * queued area, while re-enabling a queued area before then lowers it and drops it from the queue.
 * GetNotSpeakerAreaEditList turns menu rows into the change list to send.
 */
using UnityEngine;
using System.Collections;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Network.WebRequest;
using System.Collections.Generic;
using IwSdk.Constant;
using IwSdk.Component.Area;
using System;
using Delta.Avatar;
using Delta.VtClient;
using Delta.Core.Language;
using Delta.ColliderVisualize;

namespace Delta.EditMode
{
    public class EditModeManager : SingletonMonoBehaviour<EditModeManager>
    {
        [Header("発言禁止エリアのリスト")]
        [SerializeField] private List<IW_NotSpeakerArea> notSpeakerAreas = new List<IW_NotSpeakerArea>();

        [Header("編集モードUI管理クラス格納用")]
        [SerializeField] private EditMenuCanvas editUI;

        /// <summary>
        /// Handle of the pending NextFrameeNotSpeakerAreaCool run, or null when none is waiting;
        /// ReceiveNotSpeakerAreaEdit stops it before starting a new one.
        /// </summary>
        private Coroutine nextFrameCool;

        /// <summary>
        /// Areas raised out of place by a disable message and still waiting for the coroutine to
        /// deactivate them; an enable message for one of them pulls it back out.
        /// </summary>
        private List<IW_NotSpeakerArea> undoNotSpeakerAreas = new List<IW_NotSpeakerArea>();

        /// <summary>
        /// Vertical offset added when an area is disabled and subtracted when it is restored or
        /// deactivated, so the area goes back down by the same amount it was raised.
        /// </summary>
        private float notSpeakerAreaMoveY = 9999.9f;

        public EditMenuCanvas getEditUI { get { return editUI; } }

        /// <summary>
        /// Returns the cached list itself, so callers see and can change the same instance that
        /// ReceiveNotSpeakerAreaEdit searches.
        /// </summary>
        public List<IW_NotSpeakerArea> getNotSpeakerAreas { get { return notSpeakerAreas; } }

        protected override void Awake()
        {
            // Only the instance accepted by CheckInstance is kept across scene loads.
            if (CheckInstance())
            {
                DontDestroyOnLoad(this.gameObject);
            }
        }

        /// <summary>
        /// 入室初回時の編集機能初期化
        /// </summary>
        /// <param name="joinedRoom">入室に成功しているか</param>
        public void WorldJoinSetUp(bool joinedRoom)
        {
            // The cache refill and UI creation run only when joinedRoom is false; the gimmick
            // request below runs in both cases.
            if (!joinedRoom)
            {
                //入室初回時に発言禁止エリアキャッシュクリア
                IW_NotSpeakerArea[] nsa = IW_Bridge.Instance.BridgeGimmick.GetComponentsInWorld<IW_NotSpeakerArea>(true);
                // Clearing before refilling drops areas cached from an earlier world, so name
                // lookups only match objects found now.
                notSpeakerAreas.Clear();
                for (int n = 0; n < nsa.Length; n++)
                {
                    notSpeakerAreas.Add(nsa[n]);
                }

                //入室初回時に編集モードUI生成
                if (editUI == null)
                {
                    // The prefab is parented under this object, so together with DontDestroyOnLoad
                    // the menu survives scene loads and is only built while editUI is null.
                    GameObject obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/EditMenu/EditMenuCanvas"), transform);
                    if (obj != null)
                    {
                        editUI = obj.GetComponent<EditMenuCanvas>();
                    }
                }

                if (editUI != null)
                {
                    editUI.Initialize();
                }
            }

            //リクエスト情報生成
            var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo;
            // A missing manager or room info yields room ID 0; Convert.ToInt32 throws
            // OverflowException for an ID above int.MaxValue.
            ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance?.roomInfo?.roomId ?? 0;
            var requestdata = GimmickContentListContainer.GetRequestData(
                userInfo?.DeviceInfo?.password ?? ""
                , userInfo?.DeviceInfo?.location ?? ""
                , Convert.ToInt32(roomId));
            WebRequestManager.Instance.StartRequest(GimmickContentListContainer.URL, WebRequestManager.ReceiveType.Json, requestdata, () =>
            {
                GimmickContentListResponse response = GimmickContentListContainer.GetResponse(WebRequestManager.Instance.JsonText);
                // Any result other than "OK" only logs, and no area state changes.
                if(response.__bas.result == "OK") 
                {
                    var vchatareasvalue = (response?.__dat?.gimmickVoiceChatArea) ?? null;
                    if (vchatareasvalue != null)
                    {
                        //発言禁止エリア初回制御
                        NotSpeakerAreaRTResponse broadcast = new NotSpeakerAreaRTResponse();
                        broadcast.gimmickVoiceChatArea = vchatareasvalue;
                        // The list is wrapped as an edit message so the initial flags take the
                        // same enable/disable path as later edits.
                        ReceiveNotSpeakerAreaEdit(broadcast);
                    }
                }
                else
                {
                    Debug.Log("発言禁止エリア初回制御情報受信に失敗");
                }
            }, null);
        }

        /// <summary>
        /// 編集機能UIを開く処理
        /// </summary>
        public void SetEditMenu(bool activeflag)
        {
            // Does nothing until WorldJoinSetUp has created the menu.
            if (editUI != null)
            {
                editUI.SetEditMenuCanvas(activeflag);
            }
        }

        /// <summary>
        /// 他の発言禁止エリアのカラーリセット処理
        /// </summary>
        /// <param name="notremovearea">除外する発言禁止エリア</param>
        public void ResetColliderVisualizers(IW_NotSpeakerArea notremovearea = null)
        {
            // With the default null every cached area loses its visualizer; passing an area keeps
            // its highlight while the rest are cleared.
            for (int n = 0; n < notSpeakerAreas.Count; n++)
            {
                if (notSpeakerAreas[n] != notremovearea)
                {
                    ColliderVisualizer crv = notSpeakerAreas[n]?.GetComponent<ColliderVisualizer>() ?? null;
                    if (crv != null)
                    {
                        crv.DestroyColliderVisualizer();
                    }
                }
            }
        }

        /// <summary>
        /// 発言制御エリア編集情報の取得処理
        /// </summary>
        /// <param name="nsaelist">設置されている発言禁止エリアリスト</param>
        /// <returns></returns>
        public NotSpeakerAreaEditList GetNotSpeakerAreaEditList(List<NotSpeakerAreaElement> nsaelist)
        {
            NotSpeakerAreaEditList list = new NotSpeakerAreaEditList();
            if (nsaelist != null)
            {
                for (int n = 0; n < nsaelist.Count; n++)
                {
                    // Only rows whose check mark differs from the area's current active state
                    // become entries. For example, an active area whose box is unchecked yields
                    // is_enable 0; unchanged rows and a null list give an empty result.
                    if (nsaelist[n].getNotSpeakerAreaActive != nsaelist[n].getCheckMarkObjActive)
                    {
                        NotSpeakerAreaEditElement nsaeectstr = new NotSpeakerAreaEditElement();
                        nsaeectstr.gimmick_name = nsaelist[n].getNotSpeakerAreaName;
                        // Convert.ToInt32 maps true to 1 and false to 0.
                        nsaeectstr.is_enable = Convert.ToInt32(nsaelist[n].getCheckMarkObjActive);
                        list.list.Add(nsaeectstr);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 発言制御エリア編集情報の受信処理
        /// </summary>
        /// <param name="response">受信した発言制御エリア編集情報</param>
        public void ReceiveNotSpeakerAreaEdit(NotSpeakerAreaRTResponse response)
        {
            for (int n = 0; n < response.gimmickVoiceChatArea.Count; n++)
            {
                string gn = response?.gimmickVoiceChatArea[n]?.gimmickName ?? "";
                // A null entry or null isEnable gives false, and any nonzero isEnable gives true;
                // entries with an empty name are skipped.
                bool ie = Convert.ToBoolean(response?.gimmickVoiceChatArea[n]?.isEnable ?? 0);
                if (!string.IsNullOrEmpty(gn))
                {
                    for (int a = 0; a < getNotSpeakerAreas.Count; a++)
                    {
                        // Matching is by GameObject name, and the loop continues after a hit, so
                        // every cached area sharing that name is updated.
                        if (gn == getNotSpeakerAreas[a].name)
                        {
                            if (ie)
                            {
                                // An area still waiting in the queue is lowered back and removed
                                // here, so the coroutine will not deactivate it; break leaves the
                                // foreach right after Remove, before the enumerator advances over
                                // the changed list.
                                foreach (var item in undoNotSpeakerAreas)
                                {
                                    if (item == getNotSpeakerAreas[a])
                                    {
                                        Vector3 pos = item.transform.position;
                                        pos.y -= notSpeakerAreaMoveY;
                                        item.transform.position = pos;
                                        undoNotSpeakerAreas.Remove(item);
                                        break;
                                    }
                                }
                                // Only an inactive area is reactivated and re-armed for its toast;
                                // an area that was only queued is still active.
                                if (!getNotSpeakerAreas[a].gameObject.activeInHierarchy)
                                {
                                    getNotSpeakerAreas[a].gameObject.SetActive(true);
                                    var toastcheck = getNotSpeakerAreas[a]?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>() ?? null;
                                    if (toastcheck == null)
                                    {
                                        toastcheck = getNotSpeakerAreas[a].gameObject.AddComponent<NotSpeakerAreaToastCheck>();
                                    }
                                    if (toastcheck != null)
                                    {
                                        toastcheck.Initialize();
                                    }
                                }
                            }
                            else
                            {
                                // Disabling does not deactivate at once: the area is raised by
                                // notSpeakerAreaMoveY, queued, and its toast check armed, and
                                // deactivation waits for the coroutine.
                                Vector3 pos = getNotSpeakerAreas[a].transform.position;
                                pos.y += notSpeakerAreaMoveY;
                                getNotSpeakerAreas[a].transform.position = pos;
                                undoNotSpeakerAreas.Add(getNotSpeakerAreas[a]);
                                var toastcheck = getNotSpeakerAreas[a]?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>() ?? null;
                                if (toastcheck == null)
                                {
                                    toastcheck = getNotSpeakerAreas[a].gameObject.AddComponent<NotSpeakerAreaToastCheck>();
                                }
                                if (toastcheck != null)
                                {
                                    toastcheck.Initialize();
                                }
                            }
                        }
                    }
                }
            }

            //移動
            if (nextFrameCool != null)
            {
                // Stopping the earlier run leaves its queued areas in undoNotSpeakerAreas, so the
                // new run handles them together with any added now.
                StopCoroutine(nextFrameCool);
                nextFrameCool = null;
            }
            // The string overload finds the coroutine by method name, so renaming
            // NextFrameeNotSpeakerAreaCool means changing this string too.
            nextFrameCool = StartCoroutine("NextFrameeNotSpeakerAreaCool");
        }

        private IEnumerator NextFrameeNotSpeakerAreaCool()
        {
            //2フレーム待機
            for (int n = 0; n < 2; n++) 
            {
                // Each yield null resumes on the next frame, so queued areas stay raised but
                // active for two frames.
                yield return null;
            }

            for (int n = 0; n < undoNotSpeakerAreas.Count; n++) 
            {
                var toastcheck = undoNotSpeakerAreas[n]?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>() ?? null;
                if (toastcheck != null)
                {
                    toastcheck.CheckClose();
                }
                // Each queued area is disarmed, deactivated, then lowered by the offset it was
                // raised by, while inactive.
                undoNotSpeakerAreas[n].gameObject.SetActive(false);
                Vector3 pos = undoNotSpeakerAreas[n].transform.position;
                pos.y -= notSpeakerAreaMoveY;
                undoNotSpeakerAreas[n].transform.position = pos;
            }
            undoNotSpeakerAreas.Clear();
            // Clearing the handle records that no run is pending before the next
            // ReceiveNotSpeakerAreaEdit.
            if (nextFrameCool != null)
            {
                StopCoroutine(nextFrameCool);
                nextFrameCool = null;
            }
        }
    }
}
