/*
 * Runs a client-side queue for entering gated areas: each scene IW_WaitingLineSpindle becomes a
 * WaitingLineElement whose slots hold a reference number and the avatar in that slot, with
 * int.MaxValue marking an empty slot. Stepping into an entrance area requests a number,
 * ReceiveReferenceID seats the avatar, and the client in slot 0 acts as host, merging guests' join
 * and exit requests and broadcasting the whole queue as JSON that every client applies through
 * SortWaitingLine. Update drives the timing: every 5 seconds the host sweeps out slots whose
 * avatar has vanished and rebroadcasts, while guests re-run LocalHostCheck to see whether they now
 * lead. The host is then walked automatically to a target point, and leaving the queue area,
 * entering a voice chat end area or pausing the app ends the wait through WaitingLineEndHalfway
 * and WaitingLineReset. WorldJoinSetUp must run first, because it builds the slot lists and binds
 * the avatar transform that the rest of the code moves.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Model;
using Delta.Avatar;
using Delta.Device;
using Delta.Network.RealTime;
using IwSdk.Component.Area;
using IwSdk.Common.Constant;

namespace Delta.WaitingLine
{
    /// <summary>
    /// 待機列/入場規制機能における、マネージャークラス
    /// </summary>
    public class WaitingLineManager : SingletonMonoBehaviour<WaitingLineManager>
    {
        /// <summary>
        /// 何番目に並んでいるか
        /// </summary>
        [Header("このクライアントが並んだ際の順番"), SerializeField]
        private int _waitingNum = int.MaxValue;

        /// <summary>
        /// このクライアントの現待機列ID
        /// 参加していなければ0
        /// </summary>
        [Header("このクライアントの現待機列ID"), SerializeField]
        private uint _nawWaitingMyID;

        /// <summary>
        /// このクライアントの現整理番号
        /// 参加していなければ0
        /// </summary>
        [Header("このクライアントの現整理番号"), SerializeField]
        private ulong _naw_referenceID = 0;

        /// <summary>
        /// このクライアントのアバター位置
        /// </summary>
        [Header("このクライアントのアバター位置"), SerializeField]
        private Transform _AvatarPos;

        /// <summary>
        /// 待機列管理オブジェクトリスト
        /// </summary>
        [Header("待機列管理オブジェクトリスト"), SerializeField]
        private List<WaitingLineElement> _waitingLineList = new List<WaitingLineElement>();

        /// <summary>
        /// 何れかの待機列オブジェクトのホストフラグ
        /// </summary>
        [Header("何れかの待機列オブジェクトのホストフラグ"), SerializeField]
        private bool _waitingObjHostFlag = false;

        /// <summary>
        /// 自動移動完了フラグ
        /// </summary>
        [Header("自動移動完了フラグ"), SerializeField]
        private bool _autoMoveCompFlag = false;

        /// <summary>
        /// ホスト認定を何秒ごとに行うかタイマー
        /// </summary>
        [SerializeField]
        private float _hostUpdateTimer = 0.0f;

        /// <summary>
        /// Runs every frame in three stages: per-line checks for entering an entrance area or
        /// leaving the queue, a host or guest step every 5 seconds, and the host's walk to the
        /// target point. The stages share _nawWaitingMyID, _naw_referenceID and
        /// _waitingObjHostFlag. A client that has picked a line but has no number yet keeps
        /// _naw_referenceID at 0, and the leave checks skip it.
        /// </summary>
        private void Update()
        {
            //入場規制
            for (int i = 0; i < _waitingLineList.Count; i++)
            {
                WaitingLineElement pmedoObj = _waitingLineList[i];

                IW_AvatarDetectionArea entranceArea = pmedoObj?._waitLineManageObj?._entranceArea;
                // A detecting entrance area triggers a join attempt on every frame it reports the
                // avatar. A successful attempt deactivates the area, but a full line leaves it
                // active, so the attempt repeats each frame until a slot frees up.
                if (entranceArea != null && entranceArea._getdetectionFlag)
                {
                    EntranceJoinProcessing(pmedoObj, entranceArea);
                }

                IW_AvatarDetectionArea endArea = pmedoObj?._waitLineManageObj?._waitingLineArea;
                // Only this client's own line is checked, and only once it has a reference number.
                // A false detection flag on the queue area means the avatar has left the queue,
                // which ends the wait.
                if (endArea != null
                    && pmedoObj._waitingLineID == _nawWaitingMyID
                    && _naw_referenceID != 0
                    && !endArea._getdetectionFlag)
                {
                    WaitingLineEndHalfway(pmedoObj);
                }

                //待機列途中終了エリアチェック
                if (pmedoObj._waitLineManageObj._areaVoiceChatEndErea.Count > 0)
                {
                    for (int j = 0; j < pmedoObj._waitLineManageObj._areaVoiceChatEndErea.Count; j++)
                    {
                        IW_AvatarDetectionArea voiceChatArea = pmedoObj?._waitLineManageObj?._areaVoiceChatEndErea[j];
                        // End areas count only while active in the hierarchy. WaitingLineReset and
                        // AuthorityTypeCheck keep them inactive, and only the end of the auto-move
                        // activates them, so here they end the wait of a client that has already
                        // been walked to its target.
                        if (voiceChatArea
                            && voiceChatArea.gameObject.activeInHierarchy
                            && pmedoObj._waitingLineID == _nawWaitingMyID
                            && _naw_referenceID != 0
                            && voiceChatArea._getdetectionFlag)
                        {
                            WaitingLineEndHalfway(pmedoObj);
                            // Uses the entranceArea read at the top of this loop iteration, so
                            // this line's entrance area must be assigned; it is handed the
                            // avatar's collider after the wait has ended.
                            entranceArea.OnTriggerExit(_AvatarPos.GetComponent<Collider>());
                        }
                    }
                }
            }

            //ホスト移動
            _hostUpdateTimer += Time.deltaTime;
            // The timer adds up frame time, so the host or guest step runs about once every 5
            // seconds; resetting it to 0 rather than subtracting 5 drops any overshoot.
            if (_hostUpdateTimer >= 5.0f)
            {
                _hostUpdateTimer = 0.0f;

                //自分がホストなら
                if (_waitingObjHostFlag)
                {
                    WaitingLineElement waitingLine = GetWaitingLine(_nawWaitingMyID);

                    //クライアント落ちプレイヤーの処理
                    foreach (PlayerWaitPosElement WP in waitingLine._waitPlayerList)
                    {
                        // A slot with no avatar object but a real number (anything but the
                        // int.MaxValue marker) is treated as a player who dropped out. The holder
                        // of that number is told to leave without re-entering, and the slot is
                        // emptied locally.
                        if (WP._playerSyncObj == null && WP._referenceID != int.MaxValue)
                        {
                            // The first argument is this client's UUID. Because rearrange is
                            // false, the matching client's ReceiveWaitingLineGuestRemove respawns
                            // it instead of re-running the entrance join.
                            SendWaitingLineGuestRemove(UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", WP != null ? WP._referenceID : 0, waitingLine._waitingLineID, false);

                            WP._playerSyncObj = null;
                            WP._referenceID = int.MaxValue;
                        }
                    }

                    //この待機列オブジェクトの設定を全員に共有
                    string syncParam = SyncElementCreate(waitingLine);
                    // The host rebroadcasts every cycle even if nothing changed. SyncElementCreate
                    // also reorders the host's own slots before serializing.
                    SendSyncHostRPC(UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", waitingLine._waitingLineID, syncParam);
                }
                else if (_nawWaitingMyID != 0)
                {
                    // Guest path: a numbered client that is not host re-checks each cycle whether
                    // everyone ahead of it has vanished. If so, LocalHostCheck promotes it to slot
                    // 0.
                    WaitingLineElement pmedoObj = GetWaitingLine(_nawWaitingMyID);
                    LocalHostCheck(pmedoObj);
                }
            }

            //完了後の自動移動処理
            if (_waitingObjHostFlag && !_autoMoveCompFlag)
            {
                // From the moment this client becomes host until it comes within 1.1 units of the
                // target, each frame hides the exit collider and the queue area, turns on the area
                // voice chat object and forces the move animation.
                WaitingLineElement pmedoObj = GetWaitingLine(_nawWaitingMyID);
                pmedoObj._waitLineManageObj._exitColliderObj.SetActive(false);
                pmedoObj._waitLineManageObj._areaVoiceChatObj.SetActive(true);
                if (pmedoObj._waitLineManageObj._waitingLineArea)
                {
                    pmedoObj._waitLineManageObj._waitingLineArea.gameObject.SetActive(false);
                }

                MoveManager.Instance.moveAnimForced = true;

                Transform TGPos = pmedoObj?._waitLineManageObj?._autoMoveTGPos;
                // Without a target point, Update returns here on every frame while the host flag
                // holds, and the objects toggled above stay as set.
                if (TGPos == null)
                    return;

                // Both positions are flattened to y = 0, so the avatar turns only about the
                // vertical axis. For example, avatar (0, 1, 0) and target (3, 0, 4) give a look
                // direction of (3, 0, 4).
                Vector3 Apos = new Vector3(_AvatarPos.position.x, 0f, _AvatarPos.position.z);
                Vector3 TGpos = new Vector3(TGPos.position.x, 0f, TGPos.position.z);
                _AvatarPos.rotation = Quaternion.LookRotation(TGpos - Apos);
                // Moves 3 units per second along the new facing, about 0.05 units per frame at 60
                // frames per second. The stop test uses the unflattened positions, so a height gap
                // between avatar and target counts toward the 1.1 distance.
                _AvatarPos.position += _AvatarPos.forward * Time.deltaTime * 3.0f;
                if (Vector3.Distance(TGPos.position, _AvatarPos.position) < 1.1f)
                {
                    _autoMoveCompFlag = true;
                    // On arrival each voice chat end area is handed OnTriggerExit with the
                    // avatar's collider and then activated, so Update's end-area check starts
                    // applying to this client.
                    if (pmedoObj._waitLineManageObj._areaVoiceChatEndErea.Count > 0)
                    {
                        for (int j = 0; j < pmedoObj._waitLineManageObj._areaVoiceChatEndErea.Count; j++)
                        {
                            if (pmedoObj._waitLineManageObj._areaVoiceChatEndErea[j])
                            {
                                pmedoObj._waitLineManageObj._areaVoiceChatEndErea[j].OnTriggerExit(_AvatarPos.GetComponent<Collider>());
                                pmedoObj._waitLineManageObj._areaVoiceChatEndErea[j].gameObject.SetActive(true);
                            }
                        }

                    }
                    MoveManager.Instance.moveAnimForced = false;
                }
            }
        }

        /// <summary>
        /// ワールド終了時の待機列処理
        /// </summary>
        /// <param name="pauseStatus"></param>
        private void OnApplicationPause(bool pauseStatus)
        {
            // Unity calls this with true when the application pauses. A client in a line then
            // leaves it as if it had walked out, and MoveManager respawns it. With _nawWaitingMyID
            // at 0, the lookup finds a line only if some line's ID is 0; otherwise the method
            // returns.
            WaitingLineElement pmedoObj = GetWaitingLine(_nawWaitingMyID);

            //ワールド終了時
            if (pauseStatus)
            {
                if (pmedoObj == null)
                    return;

                WaitingLineEndHalfway(pmedoObj);
                MoveManager.Instance.ResSpwan();
            }
        }

        /// <summary>
        /// 任意のオブジェクトから全ての子オブジェクトをリストに追加する
        /// </summary>
        /// <param name="obj">検索対象のGameObject</param>
        /// <returns>取得した全ての子オブジェクト</returns>
        private List<GameObject> GetAll(GameObject obj)
        {
            // Collects every descendant of obj, depth-first in pre-order, leaving out obj itself.
            // Callers use it to switch all colliders under a waiting-line collider root.
            var allChildren = new List<GameObject>();
            GetChildren(obj, ref allChildren);
            return allChildren;
        }

        /// <summary>
        /// 子を取得
        /// </summary>
        /// <param name="obj">検索対象のGameObject</param>
        /// <param name="allChildren">子リスト</param>
        private void GetChildren(GameObject obj, ref List<GameObject> allChildren)
        {
            // GetComponentInChildren<Transform> returns obj's own Transform, since Unity checks
            // the object itself first. Iterating a Transform yields its direct children, and the
            // recursion descends into each one.
            Transform children = obj.GetComponentInChildren<Transform>();

            if (children.childCount == 0)
                return;

            foreach (Transform child in children)
            {
                allChildren.Add(child.gameObject);

                GetChildren(child.gameObject, ref allChildren);
            }
        }

        /// <summary>
        /// 待機列管理オブジェクトを取得
        /// </summary>
        /// <param name="waitobjid">取得したい待機列objのID</param>
        /// <returns>待機列管理オブジェクト</returns>
        private WaitingLineElement GetWaitingLine(uint waitobjid)
        {
            // A linear scan that keeps the last match, so if two lines share an ID the later one
            // in the list wins. Returns null when no line has the ID.
            WaitingLineElement ret = null;
            for (int i = 0; i < _waitingLineList.Count; i++)
            {
                if (_waitingLineList[i]._waitingLineID == waitobjid)
                {
                    ret = _waitingLineList[i];
                }
            }

            return ret;
        }

        /// <summary>
        /// 指定した待機列IDに該当待機列が満員かどうかチェック
        /// </summary>
        /// <param name="waitobjid">チェックする待機列の待機列ID</param>
        /// <returns>満員ならTrue</returns>
        private bool WaitingMaxCheck(uint waitobjid)
        {
            // A line counts as full unless some slot is empty, meaning it has no avatar and holds
            // the int.MaxValue marker. A missing line, or one with no slots, is reported as full,
            // so joins are refused. A slot with a number but no avatar, such as a dropped player
            // not yet swept, does not count as free.
            bool ret = true;
            List<PlayerWaitPosElement> waitPlayerList = GetWaitingLine(waitobjid)?._waitPlayerList;
            if (waitPlayerList == null) return true;

            foreach (PlayerWaitPosElement WP in waitPlayerList)
            {
                if (WP._playerSyncObj == null && WP._referenceID == int.MaxValue)
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// ワールド権限で各オブジェクトのON/OFF
        /// </summary>
        private void AuthorityTypeCheck()
        {
            // Owners and managers get every gate removed: entrance, queue area, exit collider, end
            // areas and all colliders under the waiting-line collider root go off, and the area
            // voice chat object goes on. All other authorities get the gates on and the voice chat
            // object off.
            IW_AuthorityType userRoomAuthority = UserInfoManager.getInstance.userRoomAuthority;

            //デバッグ用
            if (_authorityChangeDebugFlag)
            {
                // The debug flag replaces the room authority with _changeAuthority, so either
                // branch can be exercised.
                userRoomAuthority = _changeAuthority;
            }

            bool MoveManger = false;
            switch (userRoomAuthority)
            {
                case IW_AuthorityType.OWNER:
                case IW_AuthorityType.MANAGER:
                    MoveManger = true;
                    break;
                default:
                    break;
            }


            if (MoveManger)
            {
                for (int i = 0; i < _waitingLineList.Count; i++)
                {
                    //各種オブジェクトを非表示
                    if (_waitingLineList[i]._waitLineManageObj._entranceArea)
                    {
                        _waitingLineList[i]._waitLineManageObj._entranceArea.gameObject.SetActive(false);
                    }

                    if (_waitingLineList[i]._waitLineManageObj._waitingLineArea)
                    {
                        _waitingLineList[i]._waitLineManageObj._waitingLineArea.gameObject.SetActive(false);
                    }

                    if (_waitingLineList[i]._waitLineManageObj._exitColliderObj)
                    {
                        _waitingLineList[i]._waitLineManageObj._exitColliderObj.gameObject.SetActive(false);
                    }

                    // End areas are deactivated in both branches; only Update activates them,
                    // after the host's auto-move finishes.
                    if(_waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea.Count > 0)
                    {
                        for (int j = 0; j < _waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea.Count; j++)
                        {
                            if (_waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea[j])
                            {
                                _waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea[j].gameObject.SetActive(false);
                            }
                        }

                    }

                    if (_waitingLineList[i]._waitLineManageObj._waitingLineCollider)
                    {
                        // GetAll leaves out the root itself, so only colliders on its descendants
                        // are switched and any Collider on the root keeps its state.
                        List<GameObject> gameObjectList = GetAll(_waitingLineList[i]._waitLineManageObj._waitingLineCollider);

                        for (int j = 0; j < gameObjectList.Count; j++)
                        {
                            Collider collider = gameObjectList[j]?.GetComponent<Collider>();
                            if (collider)
                            {
                                collider.enabled = false;
                            }
                        }
                    }

                    //空間ボイスチャットオブジェクトをON
                    if (_waitingLineList[i]._waitLineManageObj._areaVoiceChatObj)
                    {
                        _waitingLineList[i]._waitLineManageObj._areaVoiceChatObj.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < _waitingLineList.Count; i++)
                {
                    //各種オブジェクトを表示
                    if (_waitingLineList[i]._waitLineManageObj._entranceArea)
                    {
                        _waitingLineList[i]._waitLineManageObj._entranceArea.gameObject.SetActive(true);
                    }

                    if (_waitingLineList[i]._waitLineManageObj._waitingLineArea)
                    {
                        _waitingLineList[i]._waitLineManageObj._waitingLineArea.gameObject.SetActive(true);
                    }

                    if (_waitingLineList[i]._waitLineManageObj._exitColliderObj)
                    {
                        _waitingLineList[i]._waitLineManageObj._exitColliderObj.gameObject.SetActive(true);
                    }

                    // End areas stay off for non-managers too, matching the layout
                    // WaitingLineReset restores.
                    if (_waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea.Count > 0)
                    {
                        for (int j = 0; j < _waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea.Count; j++)
                        {
                            if (_waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea[j])
                            {
                                _waitingLineList[i]._waitLineManageObj._areaVoiceChatEndErea[j].gameObject.SetActive(false);
                            }
                        }

                    }

                    if (_waitingLineList[i]._waitLineManageObj._waitingLineCollider)
                    {
                        List<GameObject> gameObjectList = GetAll(_waitingLineList[i]._waitLineManageObj._waitingLineCollider);

                        for (int j = 0; j < gameObjectList.Count; j++)
                        {
                            Collider collider = gameObjectList[j]?.GetComponent<Collider>();
                            if (collider)
                            {
                                collider.enabled = true;
                            }
                        }
                    }

                    //空間ボイスチャットオブジェクトをOFF
                    if (_waitingLineList[i]._waitLineManageObj._areaVoiceChatObj)
                    {
                        _waitingLineList[i]._waitLineManageObj._areaVoiceChatObj.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// 待機列をJSON文字列へ変換して返す
        /// </summary>
        /// <param name="waitobjelement">現在見ている待機列オブジェクト</param>
        /// <returns>JSON文字列</returns>
        private string SyncElementCreate(WaitingLineElement waitobjelement)
        {
            // Builds one entry per slot, sorts the entries by reference number, applies that order
            // to the local slots through SortWaitingLine, and returns the JSON. A null line yields
            // the initial empty result. Callers broadcast the result with SendSyncHostRPC.
            string ret = "";
            string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            SyncWaitLineList syncWaitLineList = new SyncWaitLineList();

            if (waitobjelement == null)
                return ret;

            for (int i = 0; i < waitobjelement._waitPlayerList.Count; i++)
            {
                SyncWaitLineElement listelement = new SyncWaitLineElement();
                listelement._playerUUID = waitobjelement._waitPlayerList[i]?._playerSyncObj?.CharacterID ?? "";
                // An occupied slot whose avatar has an empty CharacterID is written with this
                // client's own UUID.
                if (waitobjelement._waitPlayerList[i]._playerSyncObj != null && listelement._playerUUID == "")
                {
                    listelement._playerUUID = myuuuid;
                }
                // Numbers are copied as-is, so empty slots carry the int.MaxValue marker into the
                // JSON.
                listelement._referenceID = (ulong)(waitobjelement._waitPlayerList[i] != null ? waitobjelement._waitPlayerList[i]._referenceID : int.MaxValue);

                syncWaitLineList._syncWaitList.Add(listelement);
            }

            //配置場所に応じて入れ替えする
            syncWaitLineList._syncWaitList.Sort((a, b) => (int)(a._referenceID - b._referenceID));
            // Because SortWaitingLine rewrites the local slots from this list, building sync data
            // also reorders this client's own view of the queue.
            SortWaitingLine(waitobjelement, syncWaitLineList);

            ret = JsonUtility.ToJson(syncWaitLineList);

            return ret;
        }

        /// <summary>
        /// 待機列の参照順番に応じて、位置を再配置する
        /// </summary>
        /// <param name="waitobjelement">入れ替えしたい待機列</param>
        /// <param name="syncwaitlinelist">入れ替え情報</param>
        private void SortWaitingLine(WaitingLineElement waitobjelement, SyncWaitLineList syncwaitlinelist)
        {
            // Applies a sorted entry list to the slots by index. Slot i takes entry i's number and
            // the avatar whose CharacterID matches entry i's UUID, searched among other avatars
            // and then against this client's own UUID. The list must have at least as many entries
            // as the line has slots. An entry matching no avatar leaves its slot with no avatar.
            string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            if (waitobjelement == null || syncwaitlinelist == null)
                return;

            bool selfMoveFLag = false;
            for (int i = 0; i < waitobjelement._waitPlayerList.Count; i++)
            {
                //参照IDを更新
                waitobjelement._waitPlayerList[i]._referenceID = syncwaitlinelist._syncWaitList[i]._referenceID;

                //UUIDからオブジェクトを取得
                MunObjSync munObjSync = null;

                // Each child of OtherList is read as a MunObjSync, and the last child with a
                // matching CharacterID is used.
                Transform otherListTransform = OtherAvatarManager.Instance.OtherList.transform;
                if (otherListTransform != null)
                {
                    foreach (Transform child in otherListTransform)
                    {
                        MunObjSync datauuid = child.GetComponent<MunObjSync>();

                        if (datauuid.CharacterID == syncwaitlinelist._syncWaitList[i]._playerUUID)
                        {
                            munObjSync = datauuid;
                        }
                    }
                }

                if (myuuuid == syncwaitlinelist._syncWaitList[i]._playerUUID)
                {
                    munObjSync = NetworkPlayerManager.Instance.SelfAvatar;
                }

                waitobjelement._waitPlayerList[i]._playerSyncObj = munObjSync;

                //待機列の当たり判定を有効化/無効化
                BoxCollider pmedoCol = null;
                if (waitobjelement != null 
                    && waitobjelement._waitPlayerList[i] != null 
                    && waitobjelement._waitPlayerList[i]._playerWaitPos != null)
                {
                    pmedoCol = waitobjelement?._waitPlayerList[i]?._playerWaitPos?.gameObject?.GetComponent<BoxCollider>();
                }
                // A slot's BoxCollider is enabled when another player occupies it, and also for
                // the one slot right after this client's own, whatever that slot holds; every
                // other slot has it disabled. For example, slots [A, self, empty, B] give enabled,
                // disabled, enabled, enabled.
                bool colFlag = false;

                if (waitobjelement._waitPlayerList[i]._playerSyncObj != null
                    && munObjSync != NetworkPlayerManager.Instance.SelfAvatar)
                {
                    //他人の後ろにいる
                    colFlag = true;
                }

                if (colFlag || selfMoveFLag)
                {
                    if (pmedoCol != null)
                    {
                        pmedoCol.enabled = true;
                    }
                    else
                    {
                        // A wait position without a BoxCollider gets one added: 2 by 10 by 2,
                        // centred 5 units up so it spans 0 to 10 on the local y axis, and tagged
                        // CameraThrough.
                        pmedoCol = waitobjelement._waitPlayerList[i]._playerWaitPos.gameObject.AddComponent<BoxCollider>();
                        pmedoCol.gameObject.tag = "CameraThrough";
                        pmedoCol.center = new Vector3(0f, 5f, 0f);
                        pmedoCol.size = new Vector3(2f, 10f, 2f);
                    }


                    // Clearing the flag limits the extra collider to the single slot after this
                    // client's; the flag is set only after the own slot's collider has been
                    // decided.
                    selfMoveFLag = false;
                }
                else
                {
                    if (pmedoCol != null)
                    {
                        pmedoCol.enabled = false;
                    }
                }

                //自分よりも前にプレイヤーがいたら後ろに移動
                if (myuuuid == syncwaitlinelist._syncWaitList[i]._playerUUID)
                {
                    selfMoveFLag = true;
                }
            }
        }

        /// <summary>
        /// 待機ワールドから離脱した時/待機列設定をリセット
        /// </summary>
        private void WaitingLineReset(WaitingLineElement waitmanageobj)
        {
            // Clears all per-client queue state before the null check, so even a null line leaves
            // this client out of every queue with _waitingNum back at int.MaxValue. With a line,
            // it also frees the slot holding the own avatar and restores the gate objects to the
            // non-manager layout of AuthorityTypeCheck.
            IW_AvatarDetectionArea enterance = waitmanageobj?._waitLineManageObj?._entranceArea;
            _nawWaitingMyID = 0;
            _naw_referenceID = 0;
            _waitingNum = int.MaxValue;
            _waitingObjHostFlag = false;
            _autoMoveCompFlag = false;
            MoveManager.Instance.moveAnimForced = false;

            if (waitmanageobj == null)
                return;

            // Only the slot holding this client's own avatar is emptied; other slots are
            // untouched.
            foreach (PlayerWaitPosElement wait in waitmanageobj._waitPlayerList)
            {
                if (wait._playerSyncObj == NetworkPlayerManager.Instance.SelfAvatar)
                {
                    wait._referenceID = int.MaxValue;
                    wait._playerSyncObj = null;
                }
            }

            //各種カリング情報を初期化
            if (enterance != null)
            {
                enterance.gameObject.SetActive(true);
            }

            if (waitmanageobj._waitLineManageObj._waitingLineCollider)
            {
                List<GameObject> gameObjectList = GetAll(waitmanageobj._waitLineManageObj._waitingLineCollider);

                for (int j = 0; j < gameObjectList.Count; j++)
                {
                    Collider collider = gameObjectList[j]?.GetComponent<Collider>();
                    if (collider)
                    {
                        collider.enabled = true;
                    }
                }
            }

            if (waitmanageobj._waitLineManageObj._waitingLineArea)
            {
                waitmanageobj._waitLineManageObj._waitingLineArea.gameObject.SetActive(true);
            }

            if (waitmanageobj._waitLineManageObj._areaVoiceChatEndErea.Count > 0)
            {
                for (int j = 0; j < waitmanageobj._waitLineManageObj._areaVoiceChatEndErea.Count; j++)
                {
                    if (waitmanageobj._waitLineManageObj._areaVoiceChatEndErea[j])
                    {
                        waitmanageobj._waitLineManageObj._areaVoiceChatEndErea[j].gameObject.SetActive(false);
                    }
                }

            }

            if (waitmanageobj._waitLineManageObj._exitColliderObj)
            {
                waitmanageobj._waitLineManageObj._exitColliderObj.SetActive(true);
            }

            if (waitmanageobj._waitLineManageObj._areaVoiceChatObj)
            {
                waitmanageobj._waitLineManageObj._areaVoiceChatObj.SetActive(false);
            }
        }

        /// <summary>
        /// 自分が先頭にいるか/誰も先頭にいないか確認し、いるならホストに認定
        /// </summary>
        /// <param name="waitmanageobj"></param>
        private void LocalHostCheck(WaitingLineElement waitmanageobj)
        {
            // Decides whether this client leads its line. The scan looks only at slots whose
            // number is lower than this client's: one with no avatar sets hostCheck, and one with
            // an avatar clears it and stops the scan. For example, with own number 7 and slots [3
            // with no avatar, 7 (self), empty], slot 0 sets hostCheck, so this client moves to
            // slot 0.
            string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            if (waitmanageobj == null)
                return;

            bool hostCheck = false;
            //自分より参照順が早い人がいないかチェック
            for (int i = 0; i < waitmanageobj._waitPlayerList.Count; i++)
            {
                //自分だったら 自分より参照が早い人がいなかったってことなのでTrueに
                //自分じゃなかったら
                if (waitmanageobj._waitPlayerList[i]._referenceID != _naw_referenceID
                    && waitmanageobj._waitPlayerList[i]._referenceID < _naw_referenceID)
                {
                    if (waitmanageobj._waitPlayerList[i]._playerSyncObj == null)
                    {
                        //自分より参照が早い人がいなかったってことなのでTrueに
                        hostCheck = true;
                    }
                    else
                    {
                        //自分より早い人がいて、オブジェクトが存在してたらもう見ない
                        hostCheck = false;
                        break;
                    }
                }
            }

            //一致してたら自分は先頭なのでTrueに
            if (waitmanageobj._waitPlayerList[0]._referenceID == _naw_referenceID)
            {
                hostCheck = true;
            }

            //ホスト認定
            if (hostCheck)
            {
                // Promotion first removes this client's number from every slot. It then writes
                // that number and the own avatar into slot 0, overwriting what slot 0 held,
                // teleports the avatar there and broadcasts the new order.
                _waitingObjHostFlag = true;
                //配置の変更
                for (int i = 0; i < waitmanageobj._waitPlayerList.Count; i++)
                {
                    if (waitmanageobj._waitPlayerList[i]._referenceID == _naw_referenceID)
                    {
                        waitmanageobj._waitPlayerList[i]._referenceID = int.MaxValue;
                        waitmanageobj._waitPlayerList[i]._playerSyncObj = null;
                    }
                }

                waitmanageobj._waitPlayerList[0]._referenceID = _naw_referenceID;
                waitmanageobj._waitPlayerList[0]._playerSyncObj = NetworkPlayerManager.Instance.SelfAvatar;
                _AvatarPos.position = waitmanageobj._waitPlayerList[0]._playerWaitPos.position;
                _waitingNum = 0;

                //現世界にいるクライアントに共有
                string syncParam = SyncElementCreate(waitmanageobj);
                SendSyncHostRPC(myuuuid, waitmanageobj._waitingLineID, syncParam);
            }
        }

        /// <summary>
        /// 待機列途中終了エリア
        /// </summary>
        /// <param name="waitmanageobj">自分が見ている待機列オブジェクト</param>
        private void WaitingLineEndHalfway(WaitingLineElement waitmanageobj)
        {
            // A host frees its own slot and broadcasts the result itself. A guest instead asks the
            // client whose avatar sits in slot 0 to remove it. In both cases WaitingLineReset then
            // clears the local state, including _nawWaitingMyID.
            if (_waitingObjHostFlag)
            {
                string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

                foreach (PlayerWaitPosElement playerwait in waitmanageobj._waitPlayerList)
                {
                    if (playerwait._referenceID == _naw_referenceID)
                    {
                        playerwait._referenceID = int.MaxValue;
                        playerwait._playerSyncObj = null;
                    }
                }

                //現世界にいるクライアントに共有
                string syncParam = SyncElementCreate(waitmanageobj);
                SendSyncHostRPC(myuuuid, waitmanageobj._waitingLineID, syncParam);
            }
            else
            {
                SendWaitingLineExit(waitmanageobj?._waitPlayerList[0]?._playerSyncObj?.CharacterID ?? "", UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", (uint)(waitmanageobj != null ? waitmanageobj._waitingLineID : 0));
            }

            WaitingLineReset(waitmanageobj);

        }

        /// <summary>
        /// 入場時、列に入る前に各ギミック処理
        /// </summary>
        /// <param name="waitmanageobj">入場時のオブジェクト</param>
        /// <param name="entrance">入場オブジェクトの情報</param>
        private void EntranceJoinProcessing(WaitingLineElement waitmanageobj, IW_AvatarDetectionArea entrance)
        {
            // When the line has a free slot, records it as this client's line, calls
            // WaitingLineNum, and then notifies and deactivates the entrance area. A full line
            // leaves everything unchanged. ReceiveReferenceID finds the line through the
            // _nawWaitingMyID set here.
            if (waitmanageobj == null || entrance == null)
                return;

            //入場規制
            if (!WaitingMaxCheck(waitmanageobj._waitingLineID))
            {
                //入る待機オブジェクトのIDを入れる
                _nawWaitingMyID = waitmanageobj._waitingLineID;

                //入っていいならRPCを送る(支持は空文字)
                IWClient.Instance.WaitingLineNum();

                //空間ボイスデタッチ
                entrance.OnTriggerExit(_AvatarPos.GetComponent<Collider>());

                //演出の後に列判定を消してあげる
                entrance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// ワールド参加直後の初期化処理
        /// </summary>
        public void WorldJoinSetUp()
        {
            // Must run after joining a world and before the other methods. It rebuilds the line
            // list from every IW_WaitingLineSpindle in the scene, binds _AvatarPos to
            // MoveManager's avatar transform and applies the authority layout. A scene with no
            // spindle destroys this manager's GameObject.
            MoveManager.Instance.moveAnimForced = false;

            _waitingLineList.Clear();
            _waitingObjHostFlag = false;
            _autoMoveCompFlag = false;

            _AvatarPos = MoveManager.Instance.AvatarPosTransform;

            var pmedo = (IW_WaitingLineSpindle[])FindObjectsOfType(typeof(IW_WaitingLineSpindle));
            IW_WaitingLineSpindle[] waitspindle = pmedo ?? null;

            //空だったら辞める
            if (waitspindle == null || waitspindle.Length == 0)
            {
                Destroy(gameObject);
                return;
            }

            for (int i = 0; i < waitspindle.Length; i++)
            {
                // A line's ID is its spindle's _uniqueWaitingLineID plus the spindle's index in
                // the found array. For example, two spindles both set to 100 get IDs 100 and 101,
                // so IDs follow the order FindObjectsOfType returns.
                WaitingLineElement waitelement = new WaitingLineElement();

                //待機列IDは配置順に連番で
                waitelement._waitingLineID = waitspindle[i]._uniqueWaitingLineID + (uint)i;
                waitelement._waitLineManageObj = waitspindle[i];

                for (int j = 0; j < waitspindle[i]._playerWaitPosList.Count; j++)
                {
                    PlayerWaitPosElement playerwait = new PlayerWaitPosElement();
                    playerwait._playerWaitPos = waitspindle[i]._playerWaitPosList[j];

                    // Null wait positions are skipped, so slot indices count only assigned
                    // positions and can differ from the spindle's list indices.
                    if (playerwait._playerWaitPos != null)
                    {
                        waitelement._waitPlayerList.Add(playerwait);
                    }
                }

                _waitingLineList.Add(waitelement);
            }

            AuthorityTypeCheck();
        }

        /// <summary>
        /// When true, AuthorityTypeCheck uses _changeAuthority, MANAGER by default, instead of the
        /// user's room authority.
        /// </summary>
        private bool _authorityChangeDebugFlag;

        private IW_AuthorityType _changeAuthority = IW_AuthorityType.MANAGER;

        ///待機列機能におけるRPC関連

        /// <summary>
        /// 整理番号受取時の処理
        /// </summary>
        /// <param name="receivenum">受け取った値</param>
        public void ReceiveReferenceID(ulong receivenum)
        {
            // Seats this client once its reference number arrives. It returns unchanged when
            // _nawWaitingMyID names no line, when the own avatar already sits in a slot, or when
            // the line is full.
            string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            WaitingLineElement waitingLine = GetWaitingLine(_nawWaitingMyID);

            if (waitingLine == null)
                return;

            foreach (PlayerWaitPosElement player in waitingLine._waitPlayerList)
            {
                if (player._playerSyncObj == NetworkPlayerManager.Instance.SelfAvatar)
                {
                    return;
                }
            }

            if (WaitingMaxCheck(_nawWaitingMyID))
            {
                return;
            }

            // The number is stored first. The first slot holding a larger number, which includes
            // the int.MaxValue empty marker, is then taken. For example, slots [2, MaxValue,
            // MaxValue] and number 4 seat this client in slot 1 with _waitingNum 1.
            _naw_referenceID = receivenum;

            //これが終わるころにはホストも決まってるし参照の入れ替えも済んでる
            for (int i = 0; i < waitingLine._waitPlayerList.Count; i++)
            {
                if (waitingLine._waitPlayerList[i]._referenceID > _naw_referenceID)
                {
                    waitingLine._waitPlayerList[i]._referenceID = _naw_referenceID;
                    waitingLine._waitPlayerList[i]._playerSyncObj = NetworkPlayerManager.Instance.SelfAvatar;
                    // Teleports the avatar into the slot, then disables every collider under the
                    // waiting-line collider root for this client.
                    _AvatarPos.position = waitingLine._waitPlayerList[i]._playerWaitPos.position;
                    _waitingNum = i;

                    //待機列の当たり判定を無効化する
                    if (waitingLine._waitLineManageObj._waitingLineCollider)
                    {
                        List<GameObject> gameObjectList = GetAll(waitingLine._waitLineManageObj._waitingLineCollider);

                        for (int j = 0; j < gameObjectList.Count; j++)
                        {
                            Collider collider = gameObjectList[j]?.GetComponent<Collider>();
                            if (collider)
                            {
                                collider.enabled = false;
                            }
                        }
                    }

                    // Update treats a false detection flag on this queue area as leaving the line,
                    // so the area is handed the avatar's collider right after the teleport.
                    waitingLine._waitLineManageObj._waitingLineArea.OnTriggerEnter(_AvatarPos.GetComponent<Collider>());


                    // Slot 0 makes this client host at once, and it broadcasts the line. Any other
                    // slot sends the number to the client in slot 0, whose
                    // ReceiveJoinWaitingLineRPC places the guest and broadcasts.
                    if (i == 0)
                    {
                        _waitingObjHostFlag = true;

                        //ホストフラグをあげたついでに参照の位置を再設定したい
                        string syncParam = SyncElementCreate(waitingLine);
                        SendSyncHostRPC(myuuuid, waitingLine._waitingLineID, syncParam);
                    }
                    else
                    {

                        //該当の待機列ごとにRPCを送りたい
                        string hostUuid = waitingLine?._waitPlayerList[0]?._playerSyncObj?.CharacterID ?? "";

                        SendJoinWaitingLineRPC(hostUuid, myuuuid, waitingLine._waitingLineID, _naw_referenceID);

                        //ホスト側が更新する前提で、ここで変更点は送らない
                    }

                    break;
                }
            }

        }

        /// <summary>
        /// 参照、待機列の情報の同期
        /// </summary>
        /// <param name="hostuuid">更新したクライアントのUUID</param>
        /// <param name="waitobjid">自分が見ている待機列のID</param>
        /// <param name="syncparam">同期したいパラメータのJSON文字列</param>
        private void SendSyncHostRPC(string hostuuid, uint waitobjid, string syncparam)
        {
            // Sends through the own avatar's RPC sender, so
            // NetworkPlayerManager.Instance.SelfAvatar must be set.
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_SyncHost(hostuuid, waitobjid, syncparam);
        }

        /// <summary>
        /// 参照待機列の情報を更新
        /// </summary>
        /// <param name="waitobjid">自分が見ている待機列のID</param>
        /// <param name="syncparam">同期したいパラメータのJSON文字列</param>
        /// <param name="hostuuld">更新したクライアントのUUID</param>
        public void ReceiveSyncHostRPC(uint waitobjid, string syncparam, string hostuuld)
        {
            // Applies a queue broadcast. An unknown line, or JSON that yields null, is ignored.
            string myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            WaitingLineElement waitingLine = GetWaitingLine(waitobjid);
            SyncWaitLineList syncwaitlinelist = (JsonUtility.FromJson<SyncWaitLineList>(syncparam)) ?? null;
            if (waitingLine == null || syncwaitlinelist == null)
            {
                return;
            }

            //現ホストの入れ替わりが発生した場合
            MunObjSync hostObj = waitingLine?._waitPlayerList[0]?._playerSyncObj ?? null;
            if (hostObj != null && hostObj.EntityType == MunObjSync.ENTITY_TYPE.MyPlayerCharacter)
            {
                foreach (SyncWaitLineElement sync in syncwaitlinelist._syncWaitList)
                {
                    if (sync._playerUUID == hostuuld && sync._referenceID > _naw_referenceID)
                    {
                        SendWaitingLineGuestRemove(myuuid, sync._referenceID, waitobjid, true);

                        string syncParam = SyncElementCreate(waitingLine);
                        SendSyncHostRPC(myuuid, waitingLine._waitingLineID, syncParam);
                        return;
                    }
                }
            }

            //順番の入れ替え処理
            SortWaitingLine(waitingLine, syncwaitlinelist);

            // After reordering, if this client's number now sits in a different slot, the avatar
            // moves to that slot. LocalHostCheck then decides whether this client leads.
            for (int i = 0; i < waitingLine._waitPlayerList.Count; i++)
            {
                if (waitingLine._waitPlayerList[i]._referenceID == _naw_referenceID && _waitingNum != i)
                {
                    //順番が入れ替わったら位置も修正する
                    _AvatarPos.position = waitingLine._waitPlayerList[i]._playerWaitPos.position;
                    _waitingNum = i;
                }
            }

            LocalHostCheck(waitingLine);
        }

        /// <summary>
        /// 待機列にジョインした際にその待機列にいたら整理番号を送る
        /// </summary>
        /// <param name="hostuuid">情報受取先のUUID</param>
        /// <param name="guestuuid">自分のUUID</param>
        /// <param name="waitobjid">待機列ID</param>
        /// <param name="referenceid">整理番号</param>
        private void SendJoinWaitingLineRPC(string hostuuid, string guestuuid, uint waitobjid, ulong referenceid)
        {
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_JoinWaitingLine(hostuuid, guestuuid, waitobjid, referenceid);
        }

        /// <summary>
        /// 整理番号受取
        /// </summary>
        /// <param name="guestuuid">参加したクライアントのUUID</param>
        /// <param name="waitobjid">待機列ID</param>
        /// <param name="referenceid">整理番号</param>
        public void ReceiveJoinWaitingLineRPC(string guestuuid, uint waitobjid, ulong referenceid)
        {
            // Host-side handling of a guest's number. The guest must be found among other avatars
            // by UUID, and the line must exist and have a free slot; otherwise the request is
            // dropped with no broadcast.
            string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            WaitingLineElement waitingLine = GetWaitingLine(waitobjid);
            MunObjSync otherMunObjSync = null;

            Transform otherListTransform = OtherAvatarManager.Instance.OtherList.transform;
            if (otherListTransform != null)
            {
                foreach (Transform child in otherListTransform)
                {
                    MunObjSync datauuid = child.GetComponent<MunObjSync>();

                    if (datauuid.CharacterID == guestuuid)
                    {
                        otherMunObjSync = datauuid;
                    }
                }
            }

            if (waitingLine == null || otherMunObjSync == null)
            {
                return;
            }

            //満員だったら処理を終了
            if (WaitingMaxCheck(waitobjid)) return;

            // The guest takes the first empty slot whatever its position; SyncElementCreate then
            // reorders the slots by number before the broadcast.
            for (int i = 0; i < waitingLine._waitPlayerList.Count; i++)
            {
                //なんでもいいから空いてるところがあれば入れて参照も入れる
                if (waitingLine._waitPlayerList[i]._referenceID == int.MaxValue)
                {
                    waitingLine._waitPlayerList[i]._referenceID = referenceid;
                    waitingLine._waitPlayerList[i]._playerSyncObj = otherMunObjSync;
                    break;
                }
            }

            //最後に全員に新しい情報を送りたい
            string syncParam = SyncElementCreate(waitingLine);
            SendSyncHostRPC(myuuuid, waitingLine._waitingLineID, syncParam);
        }

        /// <summary>
        /// 待機列を退場
        /// </summary>
        /// <param name="guestuuid">退場させたいクライアントのUUID</param>
        /// <param name="waitobjid">元いた待機列ID</param>
        private void SendWaitingLineExit(string hostuuid, string guestuuid, uint waitobjid)
        {
            // hostuuid names the receiving client, which is the one in slot 0 when
            // WaitingLineEndHalfway calls this.
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_WaitingLineExit(hostuuid, guestuuid, waitobjid);
        }

        /// <summary>
        /// 待機列を退場
        /// </summary>
        /// <param name="guestuuid">退場するクライアントのUUID</param>
        /// <param name="waitobjid">退場した場所の待機列ID</param>
        public void ReceiveWaitingLineExit(string guestuuid, uint waitobjid)
        {
            // Empties every slot whose avatar's CharacterID matches the leaving guest, then
            // broadcasts the new order even when nothing matched.
            string myuuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            WaitingLineElement waitingLine = GetWaitingLine(waitobjid);
            if (waitingLine == null)
                return;

            //該当クライアントを全リストから削除
            for (int i = 0; i < waitingLine._waitPlayerList.Count; i++)
            {
                MunObjSync datauuid = waitingLine != null ? waitingLine._waitPlayerList[i]?._playerSyncObj : null;
                if (datauuid != null && datauuid.CharacterID == guestuuid)
                {
                    waitingLine._waitPlayerList[i]._referenceID = int.MaxValue;
                    waitingLine._waitPlayerList[i]._playerSyncObj = null;
                }
            }

            string syncParam = SyncElementCreate(waitingLine);
            SendSyncHostRPC(myuuuid, waitingLine._waitingLineID, syncParam);
        }

        /// <summary>
        /// クライアント落ち処理
        /// 参照番号、待機列IDをもとにリストから削除
        /// </summary>
        /// <param name="guestwaitingid">クライアント落ちしたプレイヤーの参照番号</param>
        /// <param name="waitobjid">待機列ID</param>
        /// <param name="rearrange">再入場させるのか否か</param>
        private void SendWaitingLineGuestRemove(string hostuuid, ulong guestwaitingid, uint waitobjid, bool rearrange)
        {
            // Both callers in this class pass this client's own UUID as hostuuid; guestwaitingid
            // is the number of the player to remove.
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_WaitingLineGuestRemove(hostuuid, guestwaitingid, waitobjid, rearrange);
        }

        /// <summary>
        /// 待機列の参照番号と送られてきた参照番号が同じだったら待機列のリストから参照番号を降格させたい
        /// </summary>
        /// <param name="guestwaitingid">参照番号</param>
        /// <param name="waitobjid">待機列ID</param>
        public void ReceiveWaitingLineGuestRemove(ulong guestwaitingid, uint waitobjid, bool rearrange)
        {
            // Only the client whose own reference number equals guestwaitingid acts.
            if (guestwaitingid != _naw_referenceID)
                return;

            WaitingLineElement waitingLine = GetWaitingLine(waitobjid);

            // Runs even when waitobjid names no line, so the local queue state is cleared anyway.
            WaitingLineReset(waitingLine);

            //再入場させる時
            if (rearrange)
            {
                // Re-entry goes through EntranceJoinProcessing. It returns at once when the line
                // or its entrance area is missing, and requests a new number only while a slot is
                // free.
                EntranceJoinProcessing(waitingLine, waitingLine?._waitLineManageObj?._entranceArea);
            }
            else
            {
                MoveManager.Instance.ResSpwan();
            }
        }
    }
}
