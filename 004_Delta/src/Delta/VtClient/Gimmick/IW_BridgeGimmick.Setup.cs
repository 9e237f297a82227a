/*
 * Gathers the gimmick components found under a loaded object tree into the lists and maps this
 * class keeps, and wires callbacks such as time, camera and operate functions into them. Once
 * those lists are filled, the rest of the code answers queries against them: sorted gimmick
 * lookups, camera switching, and per-hand selection bookkeeping around a hit test. It also applies
 * content overrides (PDF, thumbnail, movie, web view, browser, image, share camera) to every world
 * thumbnail whose GimmickName matches. OnSetupExec must run before those lookups and overrides,
 * since they only see what it registered. Static members expose the server-time state and the main
 * camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Delta.Ui;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.LightFilter;
using IwSdk.Component.Gimmick.AR;
using IwSdk.Component.Utility;
using IwSdk.Component.Mark;
using IwSdk.Component.Scene;
using IwSdk.Component.Area;
using IwSdk.Component.Update;
using IwSdk.Component.SceneCamera;
using Delta.Device;
using IwSdk.Component.Movable;
using IwSdk.Component.SaveData;
using Delta.Ui.GameMenu.ShareContent;
using Unmanaged.Thumbnail;
using IwSdk.Component.FreePresent;
using System;
using Delta.Network.WebRequest;
using Delta.Ui.World;
using IwSdk.Component.ImageLike;
using IwSdk.Component.LoginGift;
using IwSdk.Component.RideOn;
using Delta.Core.Utility;
using Unity.Storage.Utility;
using Delta.VtClient.Gimmick.AddOn.WebPage.WebPageDisplay;
using Delta.VtClient.Gimmick.AddOn.AssignToParameter;
using Delta.Audio;
using IwSdk;
using Delta.VtClient.Gimmick.AddOn;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// 【IW_BridgeGimmick】
    /// IWギミック掌握クラス
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        //==========================================================================================
        #region セット・ゲット
        //==========================================================================================
        /// <summary>
        /// 全ルートオブジェクト配列
        /// </summary>
        public UnityEngine.GameObject[] AllRootObject
        {
            // Stores the caller's array reference as is, so later changes to that array are seen
            // through the getter.
            set { allRootObject_ = value; }
            get { return allRootObject_; }
        }

        /// <summary>
        /// Camera一式が格納されたObjectのセット
        /// </summary>
        public UnityEngine.GameObject CameraBank
        {
            // Write-only; SwitchCamera reads it and looks for an IW_SceneCameraBank on this
            // object, and a null value means the main camera is always used.
            set { cameraBank_ = value; }
        }

        /// <summary>
        /// ブース機能
        /// </summary>
        public IwSdk.Component.Mark.IW_BoothTeleport BoothTeleport
        {
            // Stays null until OnSetupExec finds an IW_BoothTeleport; after that it keeps the
            // first one found.
            get { return boothTeleport_;}
        }

        /// <summary>
        /// 全タグ配列
        /// </summary>
        public IwSdk.Component.Mark.IW_GeneralTag[] AllTag
        {
            set { allTag_ = value; }
            get { return allTag_; }
        }

        /// <summary>
        /// 全コンテナ配列
        /// </summary>
        public IwSdk.Component.IW_ObjectContainer[] AllContainer
        {
            set { allContainer_ = value; }
            get { return allContainer_; }
        }

        /// <summary>
        /// 全ARObject配列
        /// </summary>
        public IwSdk.Component.Mark.IW_ARObject[] ARObject
        {
            set { arObject_ = value; }
            get { return arObject_; }
        }

        /// <summary>
        /// ワールド内の静的オブジェクトの参照を検索
        /// </summary>
        /// <returns>ワールド静的Objが返却される、見つからない場合Nullが返却</returns>
        public UnityEngine.GameObject FindStaticInWorld()
        {
            // Lazy lookup: while the field is null, every call scans all GameObjects that
            // Resources.FindObjectsOfTypeAll returns, inactive ones included, so a failed search
            // is repeated on the next call.
            if(staticInWorld_ == null) //初回のみ処理
            {
                foreach (GameObject gObj in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
                {
                    if (gObj != null && gObj.name == IwSdk.Common.Constant.IW_BinaryConstant.IW_WORLD_STATIC_OBJECT)
                    {
                        // The first object whose name equals the constant wins; any later objects
                        // with the same name are ignored.
                        staticInWorld_ = gObj;
                        break;
                    }
                }
            }

            return staticInWorld_;
        }
        
        /// <summary>
        /// ワールド内の静的オブジェクトを返却する
        /// </summary>
        /// <returns>ワールド静的Objが返却、未検出の場合null</returns>
        public UnityEngine.GameObject GetStaticInWorld()
        {
            // Does no search of its own: it returns null until a FindStaticInWorld call has found
            // the object.
            return staticInWorld_;
        }

        public List<IW_RideOnTarget> RideOnTargetList
        {
            set{ rideOnTargetList_ = value; }
            get{ return rideOnTargetList_; }
        }

        /// <summary>
        /// ロビー以外の岐阜追加などはサーバーから受け取ったTimeを直接使用する
        /// </summary>
        public static double ServerTimeToGimmick()
        {
            // Any step other than Normal yields 0, so time functions built on this (such as the
            // one given to IW_AnimatorSetWatch in OnSetupExec) read 0 until server time is
            // confirmed.
            if(IW_BridgeGimmick.ServerTimeStep != ServerTimerCheckStep.Normal) return 0;
            return IWTime.GetCurrentTimeIfReceiveTime();//現在時刻を返す
        }

        public static UnityEngine.GameObject HitObject
        {
            get { return hitObj_; }
        }

        /// <summary>
        /// サーバー時間設定状態 
        /// </summary>
        public static ServerTimerCheckStep ServerTimeStep
        {
            set{ serverTimeStep_ = value; }
            get{ return serverTimeStep_; }
        }

        /// <summary>
        /// ギミック用時間取得処理セット済みか
        /// </summary>
		public bool IsGimmickTimeSet
        {
            set{ isGimmickTimeSet = value; }
            get{ return isGimmickTimeSet; }
        }

        /// <summary>
        /// ルーム内での入室時Timeをセット
        /// </summary>
        public double ServerTimeInRoomInit
        {
            set{ serverTimeInRoomInit_ = value; }
            get{ return serverTimeInRoomInit_; }
        }

        
        /// <summary>
        /// ルーム内プレゼント用ギミックリストをセット
        /// </summary>
        public List<IW_Present> RoomPresentGimmick
        {
            set{ roomPresentGimmick_ = value; }
            get{ return roomPresentGimmick_; }
        }
        /// <summary>
        /// ルームプレゼントギミックの取得
        /// </summary>
        public IW_Present GetRoomPresentGimmick(long gmkId)
        {
            // List.Find returns the first match or null; null entries are skipped and
            // PresentGimmickId is cast to long before the compare. RoomPresentGimmick must be set
            // before this is called, because Find on a null list throws.
            return roomPresentGimmick_.Find(e => e != null && (long)e.PresentGimmickId == gmkId);
        }
        #endregion セット・ゲット

        /// <summary>
        /// アンビエント初期化
        /// </summary>
        private void ResetAmbient()
        {
            // Restores the values captured by InitAmbient; if InitAmbient never ran, it writes
            // whatever the two fields hold by default.
            RenderSettings.ambientMode = originAmbientMode;
            RenderSettings.ambientLight = originAmbientColor;
        }

        public void InitAmbient()
        {
            // Snapshot of the scene's current ambient settings, which ResetAmbient later restores;
            // call it before SetAmbient changes them.
            originAmbientMode = RenderSettings.ambientMode;
            originAmbientColor = RenderSettings.ambientLight;
        }

        public void SetAmbient(AmbientMode mode, Color color)
        {
            // RenderSettings is global, so this changes ambient lighting for the whole scene until
            // ResetAmbient or another SetAmbient call.
            RenderSettings.ambientMode = mode;
            RenderSettings.ambientLight = color;
        }

        public void SetupDynamicCreateObject()
        {
        }

        /// <summary>
        /// メインカメラの位置を返す
        /// </summary>
        public static bool GetMainCameraPosition(ref Vector3 position)
        {
            //カメラが存在する場合
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_ != null)
            {
                // The position is written only when the camera exists; on a false return the
                // caller's value is left unchanged.
                position = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.position;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that checks the node itself first and then each child
        /// subtree in index order, returning the first match. For example, if both a child at index
        /// 0 and a deeper grandchild at index 1 are named "X", the one under child 0 is returned.
        /// </summary>
        private Transform FindRecursive(Transform kore, string search)
        {
            //名前が一致したら返す
            if (kore.gameObject.name == search)
            {
                return kore;
            }

            //子供のなかにある場合も考慮して再起呼び出し
            for (int i = 0; i < kore.childCount; i++)
            {
                Transform st = FindRecursive(kore.GetChild(i), search);
                if (st != null)
                {
                    return st;
                }
            }

            return null;
        }

        /// <summary>
        /// セットアップ終了後に呼ばれる
        /// </summary>
        public void OnSetupExec(GameObject gameObj, GameObject[] clientAllObject)
        {
            IW_GimmickBase[] gimmicks;
            // Both variables refer to the same array; the first loop only attaches operate
            // functions, and the second registers the owning objects.
            IW_GimmickBase[] actions;

            //Gimmickのセットアップ
            gimmicks = gameObj.GetComponentsInChildren<IW_GimmickBase>(true);
            //アクションの実装があるかないか
            actions = gimmicks;
            foreach(IW_GimmickBase gimmick in actions)
            {
                // Timeline and post-process gimmicks are routed through the override actions on
                // instance, so their operation is handled here instead of by their default
                // behaviour.
                if(gimmick is IW_Timeline)
                {
                    ((IW_Timeline)gimmick).SetOperateFunction(instance.OverrideTimelineAction);
                }
                
                if(gimmick is IW_PostProcess)
                {
                    ((IW_PostProcess)gimmick).SetOperateFunction(instance.OverridePostProcessAction);
                }
            }

            foreach (IW_GimmickBase gimmick in gimmicks)
            {
                // gimmicks_ holds GameObjects, not components, so an object with several gimmick
                // components, or one passed to setup twice, is only listed once.
                if (!gimmicks_.Contains(gimmick.gameObject))
                {
                    gimmicks_.Add(gimmick.gameObject);
                }
            }

            // Passing true includes inactive children, so gimmicks that are hidden at setup time
            // are still registered.
            IW_UpdateBase[] pollingArray = gameObj.GetComponentsInChildren<IW_UpdateBase>(true);
            foreach (IW_UpdateBase polling in pollingArray)
            {
                if (!pollings_.Contains(polling))
                {
                    // Only fade-color pollings get the special execute function; the others keep
                    // the delegate they already had. InitializeFadeColor is still called for every
                    // new polling.
                    if (polling is IW_UpdateFadeColor) //フェード系の場合は別メソッド
                    {
                        polling.ExecutePolling = this.ExecutePollingFadeColor;
                    }

                    InitializeFadeColor(polling);
                    pollings_.Add(polling);
                }
            }

            {
                //ギミックUIの生成
                IW_BaseGimmickUI[] baseGimmickUI = gameObj.GetComponentsInChildren<IW_BaseGimmickUI>();
                // This search passes no includeInactive flag, so only UI on active objects gets a
                // world gimmick UI created.
                foreach (IW_BaseGimmickUI baseGimmickUIval in baseGimmickUI)
                {
                    if (null != baseGimmickUIval) //Null以外でのみ実行
                    {
                        IW_BridgeGimmickUI.CreateWorldGimmickUI(baseGimmickUIval.gameObject, baseGimmickUIval);
                    }
                }
            }

            // エリアセットアップ
            SetupArea(gameObj);

            {
                // One PairWebView is created per display mesh; displays that share a mesh share
                // the entry, and targets with no mesh are skipped.
                IW_WebPageDisplay[] webBrowserDisplay = gameObj.GetComponentsInChildren<IW_WebPageDisplay>(true);
                foreach (IW_WebPageDisplay display in webBrowserDisplay)
                {
                    foreach (IW_WebPageDisplay.WebPageDisplayTargetData data in display.GetDisplayTargetList())
                    {
                        if (data.displayMesh_ != null && !webViewDictionary_.ContainsKey(data.displayMesh_))
                        {
                            webViewDictionary_.Add(data.displayMesh_, new PairWebView());
                        }
                    }
                }
            }

            // Unlike gimmicks_ and pollings_, this list and the lists filled below have no
            // duplicate check, so running setup again on the same tree adds the same components
            // again.
            IW_Pickup[] pickupArray = gameObj.GetComponentsInChildren<IW_Pickup>(true);
            foreach (IW_Pickup pickup in pickupArray)
            {
                pickupList_.Add(pickup);
            }

            //Animator監視系の特別ギミック
            IW_AnimatorSetWatch[] animatorSetArray = gameObj.GetComponentsInChildren<IW_AnimatorSetWatch>(true);
            foreach (IW_AnimatorSetWatch animatorSet in animatorSetArray)
            {
                //サーバー時間参照関数を設定
                animatorSet.UnitTimeFunction = ServerTimeToGimmick;
            }

            //ブース機能系
            IwSdk.Component.Mark.IW_BoothTeleport[] searchedBooth = gameObj.GetComponentsInChildren<IwSdk.Component.Mark.IW_BoothTeleport>();
            // Only active booths are found here. More than one in this tree logs an error, and the
            // first one is still used unless a booth was already stored by an earlier setup.
            if (searchedBooth.Length > 1)
            {
                Debug.LogError("IW_BoothTeleportが複数あります");
            }

            if(searchedBooth.Length > 0)
            {
                // A booth from an earlier setup call takes priority; the new one is only reported
                // and never replaces it.
                if(boothTeleport_ != null)
                {
                    Debug.LogError("IW_BoothTeleportが複数あります");
                }
                else
                {
                    boothTeleport_ = searchedBooth[0];
                }
            }
            
            //PDF表示
            IW_PDFDisplay[] pdfDisplayArray = gameObj.GetComponentsInChildren<IW_PDFDisplay>(true);
            foreach (IW_PDFDisplay pdfDisplay in pdfDisplayArray)
            {
                pdfDisplayList_.Add(pdfDisplay);
            }

            //サムネイル
            IW_Thumbnail[] thumbnailArray = gameObj.GetComponentsInChildren<IW_Thumbnail>(true);
            foreach (IW_Thumbnail thumbnail in thumbnailArray)
            {
                // Each thumbnail is initialized and given the default operating distance before it
                // is listed.
                thumbnail.StoreInitialize();

				thumbnail.OperatingDistance = GetDefaultOperatingDistance;
                worldThumnails_.Add(thumbnail);

                //親のスケール情報を登録する
                thumbnailLossyScales_.Add(thumbnail, new());
                // The parent's world scale at setup time is stored; a thumbnail at the hierarchy
                // root records Vector3.one instead.
                if (thumbnail.transform.parent != null)
                {
                    thumbnailLossyScales_[thumbnail].initParentLossy_ = thumbnail.transform.parent.lossyScale;
                }
                else
                {
                    thumbnailLossyScales_[thumbnail].initParentLossy_ = Vector3.one;
                }
            }
			
            //Webモニター
            IW_WebVideoPlayer[] webVideoPlayerArray = gameObj.GetComponentsInChildren<IW_WebVideoPlayer>(true);
            foreach (IW_WebVideoPlayer player in webVideoPlayerArray)
            {
                webVideoPlayerList_.Add(player);
            }

            //SaveData
            IW_SaveData[] saveDataArray = gameObj.GetComponentsInChildren<IW_SaveData>(true);
            foreach (IW_SaveData saveData in saveDataArray)
            {
                // Save data is initialized before it is listed, so anything that walks
                // saveDataList_ later sees initialized entries.
                saveData.InitializeSaveData();
                saveDataList_.Add(saveData);
            }
            IW_SaveRanking[] saveRankingArray = gameObj.GetComponentsInChildren<IW_SaveRanking>(true);
            foreach (IW_SaveRanking saveRanking in saveRankingArray)
            {
                saveRankingList_.Add(saveRanking);
            }

            //Save系ランキングボード
            IW_RankingBoard[] saveRankingBoardArray = gameObj.GetComponentsInChildren<IW_RankingBoard>(true);
            foreach (IW_RankingBoard savedata in saveRankingBoardArray)
            {
                saveRankingBoardList_.Add(savedata);
            }
            
            //ポイントパネル
            IW_PointPanel[] pointPanelArray = gameObj.GetComponentsInChildren<IW_PointPanel>(true);
            foreach (IW_PointPanel pointPanel in pointPanelArray)
            {
                pointPalenList_.Add(pointPanel);
            }

            //ワールド切替系
            IW_GimmickAction_WorldChange[] worldChangeArray = gameObj.GetComponentsInChildren<IW_GimmickAction_WorldChange>(true);
            foreach (IW_GimmickAction_WorldChange changes in worldChangeArray)
            {
                worldChanges_.Add(changes);
            }

            //椅子系特殊対応
            var notGroundLayer = LayerMask.NameToLayer("Delta_NotGround");
            IW_Chair[] chairArray = gameObj.GetComponentsInChildren<IW_Chair>(true);
            foreach (IW_Chair chairs in chairArray)
            {
                chairs.gameObject.layer = notGroundLayer;
            }
            
            {
                //ビルボード双方向キャンセルギミック取得ギミック
                IW_TransformBillboard[] componentsArray = gameObj.GetComponentsInChildren<IW_TransformBillboard>(true);
                foreach (IW_TransformBillboard billboard in componentsArray)
                {
                    // Billboards read the camera through IW_Bridge.GetCurrentCamera at the time
                    // they use it, not a camera stored at setup.
                    billboard.getCameraFunction_ = IW_Bridge.GetCurrentCamera;
                }
            }

            {
                IW_AssignToParameter[] componentsArray = gameObj.GetComponentsInChildren<IW_AssignToParameter>(true);
                foreach (IW_AssignToParameter assignTo in componentsArray)
                {
                    // Only components flagged IsAutoAssign are applied at setup, resolved against
                    // the client's full object array passed in.
                    if(assignTo.IsAutoAssign)
                    {
                        ApplyAssignToParameter(assignTo, clientAllObject);
                    }
                }
            }
            
            {
                IW_ActivateObjectBundleList[] componentsArray = gameObj.GetComponentsInChildren<IW_ActivateObjectBundleList>(true);
                foreach (IW_ActivateObjectBundleList bundleList in componentsArray)
                {
                    // Every bundle list, inactive ones included, has its active state initialized
                    // here.
                    bundleList.InitializeActiveState();
                }
            }
        }		

        /// <summary>
        /// 認証で設定したView可能なチャットエリア
        /// </summary>
        public IW_AuthorityType[] GetChatAreaAuthority()
        {
            // One entry per area currently in chatAreaListEntering_, in list order; duplicate
            // authority types are kept, and no areas yields an empty array.
            List<IW_AuthorityType> list = new List<IW_AuthorityType>();
            foreach (IW_AuthorityChatArea area in chatAreaListEntering_)
            {
                list.Add(area.AuthorityType);
            }

            return list.ToArray();
        }

        /// <summary>
        /// 全ギミックを格納する
        /// </summary>
        public List<GameObject> GetAllGimmickList()
        {
            // Returns a copy, so callers can change the result without touching gimmicks_; entries
            // can still be null for destroyed objects.
            return new List<GameObject>(gimmicks_);
        }

        /// <summary>
        /// 全ギミックを格納する
        /// 指定ポジションから近い順に格納する
        /// 範囲を限定すると範囲内のみ格納する
        /// </summary>
        /// <param name="basePosition">指定ポジション</param>
        /// <param name="onlyInteractive">
        /// trueだとインタラクト可能なものだけを含める
        /// ギミックシステムが実装されていないものは除外される
        /// </param>
        /// <param name="descent">
        /// falseだと基準位置から近い順
        /// trueだと基準位置から遠い順
        /// </param>
        /// <param name="range">
        /// 0以下だと範囲をしぼらない
        /// 範囲内のギミックだけ
        /// </param>
        /// <param name="camera">
        /// nullだとカメラによる可視判定を行わない
        /// 有効なカメラがある場合、カメラに映ってるギミックだけ
        /// </param>
        public List<GameObject> GetAllGimmickSortedList(Vector3 basePosition, bool onlyInteractive, bool descent = false, float range = 0.0f, Camera camera = null)
        {
            // Distances are squared and compared with range squared. With range 3, a gimmick
            // exactly 3 away (squared 9) is dropped when sorting nearest first (9 <= 9) but kept
            // when sorting farthest first (9 < 9 is false).
            List<GameObject> ret = new List<GameObject>();

            if (gimmicks_.Count <= 0)
            {
                return ret;
            }

            List<forsort> list = new List<forsort>();
            Plane[] plane = null;
            if(camera != null)
            {
                // Frustum planes are only built when a camera is given; a null plane array skips
                // the visibility test below.
                plane = GeometryUtility.CalculateFrustumPlanes(camera);
            }
            for (int i = 0; i < gimmicks_.Count; i++)
            {
                if(gimmicks_[i] == null)
                {
                    continue;
                }
                // activeSelf is checked, not activeInHierarchy, so an object that is active itself
                // under an inactive parent still passes.
                if (!gimmicks_[i].activeSelf)
                {
                    continue;
                }
                float dis = Vector3.SqrMagnitude(basePosition - gimmicks_[i].transform.position);
                if (onlyInteractive)
                {
                    bool isInteractive = false;
                    // Only components on the gimmick object itself are checked, not its children;
                    // one component reporting interactable is enough.
                    IW_GimmickBase[] bases = gimmicks_[i].GetComponents<IW_GimmickBase>();

                    foreach (IW_GimmickBase baseval in bases)
                    {
                        if (baseval.IsOnInteractGimmick())
                        {
                            isInteractive = true;
                            break;
                        }
                    }
                    if (false == isInteractive)
                    {
                        continue;
                    }
                }
                // Filters run in order: interactivity, then camera visibility through
                // forsort.CameraCheck, then range.
                if (plane == null || forsort.CameraCheck(plane, gimmicks_[i]))
                {
                    if (0.0f < range)
                    {
                        if (descent)
                        {
                            if (range * range < dis)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (range * range <= dis)
                            {
                                continue;
                            }
                        }
                    }

                    list.Add(new(dis, gimmicks_[i]));
                }
            }

            // The order comes from forsort.Compare with the descent flag; List.Sort is not stable,
            // so gimmicks at equal distances may come back in any order.
            list.Sort((forsort a, forsort b) => { return forsort.Compare(a, b, descent); });
            for (int i = 0; i < list.Count; ++i)
            {
                ret.Add(list[i].gobj);
            }

            return ret;
        }

        /// <summary>
        /// 臨場カメラギミック用の地面位置ギミック実行
        /// 演出としては使用せずデータ提供を行う。
        /// </summary>
        /// <param name="rThis"></param>
        /// <param name="rActionArray"></param>
        private void OnPresenceCameraTrigger(IW_GimmickBase rThis, IW_GimmickActionCluster[] rActionArray)
        {
            // Only logs, and the ground position only when the gimmick has an IW_CameraParameter;
            // the action array is not used.
            Debug.Log("臨場カメラのやつ実行");
            if (rThis.GetComponent<IW_CameraParameter>() != null)
            {
                Debug.Log("地面位置   " + rThis.GetComponent<IW_CameraParameter>().GetGroundPosition().ToString());
            }
        }

        /// <summary>
        /// カメラのポストプロセス切り替え
        /// </summary>
        public static void PostProcessEnable(bool bEnable)
        {
            // Both branches read the DeviceTypeManager camera, so Camera_ is expected to be set
            // here; only a missing PostProcessLayer on it is tolerated.
            if (false == bEnable)
            {
                UnityEngine.Rendering.PostProcessing.PostProcessLayer postProcessLayer = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.gameObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
                if (postProcessLayer != null)
                {
                    postProcessLayer.enabled = false;
                }
            }
            else
            {
                UnityEngine.Rendering.PostProcessing.PostProcessLayer postProcessLayer = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.gameObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
                if (postProcessLayer != null)
                {
                    postProcessLayer.enabled = true;
                }
            }
        }

        /// <summary>
        /// ユーザーの認証エリアを設定する
        /// </summary>
        public void SetAuthorityArea(List<IW_EntryAuthorityArea> areas)
        {
            // The list reference is stored as given; passing null clears it and skips the check.
            userAuthorityAreaList_ = areas;

            //一度でもセットされたら開始する
            if (null != userAuthorityAreaList_)
            {
                // The check is started right away because users may already be inside an area when
                // the list arrives.
                WorldAuthorityAreaCheck(); //すでにイベント内にユーザーがいる場合はすぐに終わるのが保障できないので
            }
        }

        /// <summary>
        /// ワールド内に存在する権限エリアが新規ユーザーを検索するタイミングで呼ばれる
        /// </summary>
        public void WorldAuthorityAreaCheck()
        {
            // A null or empty list returns early; null entries inside the list are skipped one by
            // one.
            if (null == userAuthorityAreaList_ || userAuthorityAreaList_.Count < 1)
            {
                return; //ユーザー情報が未設定
            }

            for (int i = 0; i < userAuthorityAreaList_.Count; ++i)
            {
                IW_EntryAuthorityArea area = userAuthorityAreaList_[i];

                if(area == null)
                {
                    continue;
                }
                area.StartAuthorityCheck();
            }
        }
        
        /// <summary>
        /// ワールド内のマルチ視聴ギミック動作リスト設定
        /// </summary>
        /// <param name="videos"></param>
        public void SetWorldVideoGimmickList(List<IW_VideoController> videos, bool isReset = false)
        {
            // With isReset, every controller in the previous list is stopped before the list is
            // replaced, so userVideoPlayerList_ must not be null when isReset is true.
            if (true == isReset)
            {
                //予期せぬ再生が起きないよう初期化
                foreach (IW_VideoController controller in userVideoPlayerList_)
                {
                    controller.StopPlayAwake();
                }
            }

            userVideoPlayerList_ = videos;
        }

        /// <summary>
        /// カメラギミックが使用できる場合はカメラギミックのカメラを返却、使用できない場合は引数のカメラを返却する
        /// </summary>
        /// <param name="mainCamera">引数は通常のカメラが引き渡される事</param>
        /// <param name="allowGimmickCamera"></param>
        /// <returns></returns>
        public Camera SwitchCamera(Camera mainCamera, bool allowGimmickCamera)
        {
            // Falls back step by step: no bank object, no IW_SceneCameraBank component on it, or
            // no selected camera all return mainCamera unchanged.
            Camera result = mainCamera;
            if (null != cameraBank_)
            {
                //カメラバンクギミックの参照を取得して使用可能か確認する.
                if (cameraBank_.TryGetComponent(out IW_SceneCameraBank bankRef))
                {
                    Camera cameraGimmick = bankRef.GetSelectedCamera(allowGimmickCamera);
                    if(null != cameraGimmick)
                    {
                        result = cameraGimmick; //使用可能なカメラを検出した場合にのみ切り替える
                    }
                }
            }

            return result;//切り替えるバンクがないならMainCameraを返却する
        }

        /// <summary>
        /// ギミック選択状態取得前に実施
        /// </summary>
        /// <param name="handType">左右どちらか選択</param>
        public void PreGimmickHit(HandControllerBase.HandType handType)
        {
            // Only L and R are accepted; their int values index checkSelect_ and the other
            // per-hand arrays.
            if (handType != HandControllerBase.HandType.L && handType != HandControllerBase.HandType.R)
            {
                return;
            }

            // PostGimmickHit unselects the hand's current gimmick while this flag is still false,
            // so anything that marks the selection as checked must do so between these two calls.
            checkSelect_[(int)handType] = false;
        }

        /// <summary>
        /// ギミック選択状態取得後の破棄処理
        /// </summary>
        public void PostGimmickHit(HandControllerBase.HandType handType, bool useMouseParameter = false, Vector3 mousePos = default, bool mouseTrigger = false, bool mousePush = false)
        {
            // 規定外の値は処理しない
            if (handType != HandControllerBase.HandType.L && handType != HandControllerBase.HandType.R)
            {
                return;
            }
            int ind = (int)handType;

            // PushFocusOutが立っているので解除
            if (!mousePush)
            {
                // Releasing the push clears the focus-out state, so the next press can select
                // again.
                pushFocusOut_[ind] = false;
            }

            // マウス操作
            if (useMouseParameter && !pushFocusOut_[ind])//PushFocusOutが立っていたら動かない
            {
                // マウスがtrigger取っていたら先にpush取得することを考え処理
                if (mouseTrigger)
                {
                    // The trigger frame records where the press started; the following push frames
                    // measure the drag from this point.
                    pushPos_[ind] = mousePos;
                }
                // マウスがpush取っていたら、
                else if (mousePush)
                {
                    // その位置がtriggerの位置から一定距離以上離れていたらもう選択取得させないようにしておく
                    pushTime_[ind] += Time.deltaTime;
                    // Holding while dragging more than 20 units from the press point sets
                    // focus-out. For example, press at (100,100,0) and hold at (115,115,0): the
                    // distance is about 21.2, so selection is dropped.
                    if (Vector3.Distance(mousePos, pushPos_[ind]) > (20f))
                    {
                        pushFocusOut_[ind] = true;
                    }
                }
                // マウスが取ってなかったら
                else
                {
                    // With neither trigger nor push, the hold time is reset to zero.
                    pushTime_[ind] = 0;
                }
            }

            // The selection is released when no hit confirmed it this round or focus-out is set,
            // but only if the selected object is active; an inactive selection stays in
            // currentSelect_.
            if (!checkSelect_[ind] || pushFocusOut_[ind])
            {
                if (currentSelect_[ind] != null && currentSelect_[ind].activeSelf == true)
                {

                    Unselect(currentSelect_[ind]);
                    currentSelect_[ind] = null;

                }
            }
            // Cleared for the next round, so the selection has to be confirmed again after the
            // next PreGimmickHit.
            checkSelect_[ind] = false;
        }

        public void SetOverridePDFInfo(int contentNum, string gimmickName, string path, string filename, int thumbnail)
        {
            // The URL override goes to the bank slot for this content number and gimmick name; the
            // filename override goes only to the first PDF display with a matching name, and an
            // empty filename leaves it unchanged.
            int assign = GetBankAssign(contentNum, gimmickName);

            // pathが空文字になっていることはないと思うけど一応判定しとく
            if (!string.IsNullOrEmpty(path))
            {
                OverridePDFURL(assign, WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + path);
            }

            // サムネイル用のギミック
            foreach (var pdf in pdfDisplayList_)
            {
                if (pdf.GimmickName == gimmickName)
                {
                    if (string.IsNullOrEmpty(filename))
                    {
                        break;
                    }

                    pdf.SetOverrideName(filename, contentNum);

                    break;
                }
            }
        }
        /// <summary>
        /// サムネイル用URLの生成
        /// </summary>
        /// <param name="path">巻末にスラッシュ入れてない {集合団地ID}/{ファイルパス}/{ファイル名}</param>
        /// <returns>サムネイル用URL</returns>
        public static string GetThumbnailURL(string path)
        {
            // Built from the resource base, the thumbnail path, the fixed "1/" segment and the
            // given path. For example, path "a/b.png" gives base +
            // "gimmick_content/download/thumbnail/1/a/b.png".
            string baseURL = WebRequestManager.GetResourceURL() + "gimmick_content/download/thumbnail/";

            string contentSlash = "";
            // 運営コンテンツ固定
            contentSlash = 1.ToString() + "/";
            
            return baseURL + contentSlash + path;
        }

        /// <summary>
        /// PDFギミック用URL保存
        /// </summary>
        public void SetThumbnailDownloadURLByPdfGimmick(int contentNum, string gimmickName, string path, int thumbnail)
        {
            // pathが有効ではないならダウンロードしない
            if (string.IsNullOrEmpty(path))
            {
                // An empty path returns at once; otherwise only the first PDF display whose
                // GimmickName matches is handled, and the search stops if that display is not a
                // thumbnail.
                return;
            }

            // URLをファイル名で覚えてもらう
            string pdfUrl = GetThumbnailURL(path);

            // シーン内の中からPDFギミックでギミック名と同じやつがあるか探す
            foreach (var pdf in pdfDisplayList_)
            {
                if (pdf.GimmickName == gimmickName)
                {
                    if (!pdf.IsThumbnail)
                    {
                        break;
                    }

                    // 裏でダウンロードせず、特定のページ数を入れておくことで解決する
                    pdf.ThumbnailPage = thumbnail;

                    // オーバーライドサムネイルキャッシュマネージャーに登録
                    GetPDFThumbnailCacheManager().OverrideRegist(pdf, contentNum, thumbnail);

                    //ファイル情報を取得して追加
                    PDFOverrideURLtoFileName(pdfUrl, out string selectedFileName, out uint selectedCRC32);
                    pdf.ThumbnailFileName = selectedFileName;

                    AddPDFThumbnailDownloadURL(pdfUrl, selectedFileName, selectedCRC32);

                    break;
                }
            }
        }

        /// <summary>
        /// サムネイル用のURL保存
        /// </summary>
        public void SetThumbnailDownloadURLByThumbnailGimmick(int contentNum, string gimmickName, string path, int thumbnail)
        {
            // pathが有効ではないならダウンロードしない
            if (string.IsNullOrEmpty(path))
            {
                // Same early exit for an empty path; only the first matching thumbnail gimmick
                // gets the URL and file name, stored on it before the download is queued.
                return;
            }
            // URLをファイル名で覚えてもらう
            string url = GetThumbnailURL(path);

            // シーン内の中からサムネイルギミックでギミック名と同じやつがあるか探す
            foreach (var thumbnailGimmick in WorldThumbnails)
            {
                if (thumbnailGimmick.GimmickName == gimmickName)
                {
                    // 愚直にダウンロードさせる
                    string filename;
                    uint crc32;
                    PDFOverrideURLtoFileName(url, out filename, out crc32);
                    thumbnailGimmick.ThumbnailFileName = filename;
                    thumbnailGimmick.ThumbnailURL = url;

                    // ダウンロード
                    AddNewThumbnailDownloadURL(url, filename, crc32, false, null);
                    break;
                }
            }
        }

        /// <summary>
        /// ギミックデフォルト
        /// </summary>
        /// <param name="gimmickName"></param>
        public void ResetThumbnailAction(string gimmickName,bool isWorldMessage=false)
        {
            // Unlike the download methods above, this does not stop at the first match: every
            // thumbnail with the name is reset, and the video selector restart runs once per
            // match.
            foreach (var thumbnail in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (thumbnail.GimmickName == gimmickName)
                {
                    ChangeWildcardDefault(thumbnail);
                    ResetThumbnail(thumbnail);
                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
            }
        }

        /// <summary>
        /// サムネイルPdf化
        /// </summary>
        /// <param name="gimmickName"></param>
        /// <param name="pdfPath"></param>
		public void SetThumbnailPdfAction(string gimmickName, string pdfPath, bool isSave, bool isSync, bool isAvailableToAllUsers,bool isWorldMessage=false)
		{
            // The PDF URL is built once from the resource base and the
            // "gimmick_content/download/pdf/" segment, then used for every matching thumbnail.
            string url = WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + pdfPath;
			foreach (var thumbnail in worldThumnails_)
			{
				//このギミックネームと一致するやつ探す
				if (thumbnail.GimmickName == gimmickName)
				{
					ChangeWildcardToPDF(thumbnail, url, isSave, isSync, isAvailableToAllUsers);
					// After the content change, unmanaged thumbnails are passed to
					// ThumbnailUnManageOnOff with false, as in the other Set...Action methods.
					if (thumbnail.IsUnmanage)
					{
						thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
					}

                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
			}
		}

        /// <summary>
        /// サムネイル動画注意！
        /// </summary>
        /// <param name="gimmickName"></param>
        public void SetThumbnailMovieAction(GimmickSettingPopup.GimmickType gimmickType,string gimmickName, float playRange,bool isSync,bool isLoop,bool isAutoPlay = false,bool isWorldMessage=false)
        {
            //シーン上のサムネイル情報から対象となるギミック名を探します
            foreach (var thumbnail in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (thumbnail.GimmickName == gimmickName)
                {
					// This overload passes a single play range; the one below passes width and
					// depth instead, and both go through ChangeWildcardToADVPro.
					ChangeWildcardToADVPro(gimmickType, thumbnail, gimmickName, playRange, isSync, isLoop, isAutoPlay, isWorldMessage);
					if(thumbnail.IsUnmanage)
					{
						thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
					}

                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
            }
			
		}
		
		public void SetThumbnailMovieAction(GimmickSettingPopup.GimmickType gimmickType,string gimmickName, float width,float depth, bool isSync,bool isLoop, bool isAutoPlay = false,bool isWorldMessage=false)
        {
            //シーン上のサムネイル情報から対象となるギミック名を探します
	        foreach (var thumbnail in worldThumnails_)
	        {
		        //このギミックネームと一致するやつ探す
		        if (thumbnail.GimmickName == gimmickName)
		        {
			        ChangeWildcardToADVPro(gimmickType, thumbnail, gimmickName, width, depth, isSync, isLoop, isAutoPlay,isWorldMessage);
			        if (thumbnail.IsUnmanage)
			        {
				        thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
			        }

                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
	        }
        }
        
        public void SetThumbnailWebviewAction(string gimmickName, string openUrl,bool isWorldMessage=false)
        {
            foreach (var thumbnail in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (thumbnail.GimmickName == gimmickName)
                {
	                ChangeWildcardToWebView(thumbnail, openUrl);
	                if (thumbnail.IsUnmanage)
	                {
		                thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
	                }

                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
            }
        }
        
        public void SetThumbnailBrowserAction(string gimmickName, string openUrl,bool isWorldMessage=false)
        {
            foreach (var thumbnail in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (thumbnail.GimmickName == gimmickName)
                {
	                ChangeWildcardToBrowser(thumbnail, openUrl);

	                if (thumbnail.IsUnmanage)
	                {
		                thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
	                }

                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
            }
        }
        
        public void SetThumbnailImageAction(string gimmickName, string imagePath, bool isFullScreen,bool isWorldMessage=false)
        {
            // Image URLs use "gimmick_content/download/" plus the image path; without isFullScreen
            // the thumbnail goes back to its default instead of showing the image.
            string url = WebRequestManager.GetResourceURL() + "gimmick_content/download/" + imagePath;
            foreach (var thumbnail in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (thumbnail.GimmickName == gimmickName)
                {
                    if (isFullScreen)
                    {
                        ChangeWildcardToImage(thumbnail, url);
                    }
                    else
                    {
	                    ChangeWildcardDefault(thumbnail);
                    }
					if (thumbnail.IsUnmanage)
					{
						thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
					}
                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
            }
        }

        
        public void SetThumbnailShareCameraAction(string gimmickName, float range, int bitrate, bool isAvailableToAllUsers,bool isWorldMessage=false)
        {
            foreach (var thumbnail in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (thumbnail.GimmickName == gimmickName)
                {
                    // Range, bitrate and the all-users flag are passed straight to
                    // ChangeWildcardToShareCamera.
                    ChangeWildcardToShareCamera(thumbnail, range, bitrate, isAvailableToAllUsers);
		            if (thumbnail.IsUnmanage)
		            {
			            thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, false);
		            }
                    if (isWorldMessage)
                    {
                        ReStartVideoSelectorInitCoroutine();
                    }
                }
            }
        }


        private void ReStartVideoSelectorInitCoroutine()
        {
            // Without the IW_Bridge singleton nothing happens, not even stopping the web video
            // players.
            if (SingletonMonoBehaviour<IW_Bridge>.Instance == null)
            {
                return;
            }

            //貼付動画を停止
            foreach (var webplayer in webVideoPlayerList_)
            {
                // Every registered web video player is stopped before the selector coroutine is
                // restarted.
                StopPlayVideoSetup(webplayer);
            }

            IW_Bridge iw_bridge = SingletonMonoBehaviour<IW_Bridge>.Instance;
            //動画選択の初期化コルーチンが動いていれば再開する
            if (iw_bridge.videoSelectorInitCoroutine != null)
            {
                // The coroutine is restarted only if IW_Bridge still holds a handle to it; the new
                // handle replaces the old one on the bridge.
                iw_bridge.StopCoroutine(iw_bridge.videoSelectorInitCoroutine);
                iw_bridge.videoSelectorInitCoroutine = iw_bridge.StartCoroutine(VideoSelector.main(iw_bridge));
            }
        }

        /// <summary>
        /// Web動画モニタオンオフ切り替え処理
        /// </summary>
        /// <param name="monitorName">ギミック名</param>
        /// <param name="isDisp">true:表示、false：非表示</param>
        public void SwitchDispWebVideoScreen(string monitorName, bool isDisp)
        {
            // Walks world thumbnails, not webVideoPlayerList_, and acts only on those that also
            // carry an IW_WebVideoPlayer with a matching MonitorName; each such object is expected
            // to have a MeshRenderer.
            foreach (var obj in worldThumnails_)
            {
                //このギミックネームと一致するやつ探す
                if (obj != null && obj.TryGetComponent(out IW_WebVideoPlayer webvideo) && webvideo.MonitorName == monitorName)
                {
                    if (isDisp)
                    {
                        // Showing switches the unmanaged state on, hides the object's own renderer
                        // and activates the monitor mesh; hiding below reverses all three.
                        GetThumbnailOnOffManager().ThumbnailUnManageOnOff(webvideo.gameObject, true);
                        webvideo.GetComponent<MeshRenderer>().enabled = false;
                        webvideo.MonitorMesh.gameObject.SetActive(true);

                    }
                    else
                    {
                        GetThumbnailOnOffManager().ThumbnailUnManageOnOff(webvideo.gameObject, false);
                        webvideo.GetComponent<MeshRenderer>().enabled = true;
                        webvideo.MonitorMesh.gameObject.SetActive(false);
					}
                }
            }
        }

        private void CheckHolder(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
        {
            // Bundles the gimmick and its action clusters into a GimmickHolderCheck and passes it
            // to SendHolder along with the actions.
            var holder = new GimmickHolderCheck()
            {
                Gimmick = gimmick,
                Action = actions
            };
            SendHolder(holder, actions);
        }
    }
}
