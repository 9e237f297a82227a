/*
 * Drives the in-world video monitors: a static registry maps monitor ids to player entries, which
 * main builds from the server's monitor list matched against the stage's web video players. main
 * runs as a coroutine on a host MonoBehaviour; after the search it polls for short clicks on
 * screens to open a full-screen canvas, and it watches for finished videos. Play, pause and stop
 * either act locally or send a request to the server, and server messages arriving through
 * ReceiveMessage run the matching Sync handler, while OnPlay is deferred until LateUpdate. When a
 * new screen needs a player and MAX_PLAYS players already exist, CreatePlayer frees the entry in
 * the last slot of the ten nearest to the avatar, if the new screen is closer. Volume is applied
 * to every player from the master and movie levels, muting all but the full-screen player while
 * one is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Core.GameTime;
using System.Linq;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu.ShareContent;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using Delta.Avatar;
using Coffee.UIExtensions;
using RenderHeads.Media.AVProVideo;

namespace Delta.Ui.World
{
    /// <summary>
    /// All members are static, so the registry, the full-screen state and the volumes are shared by
    /// every caller; main must run first to set daemon, fill PlayersEx and load tmpScreen.
    /// </summary>
    public class VideoSelector
    {
        /// <summary>
        /// Cap on live media players; CreatePlayer counts entries whose ump is set against it and
        /// keeps a nearest-first table of this size.
        /// </summary>
        public const int MAX_PLAYS = 10;

        /// <summary>
        /// Keyed by monitor id from the server list; main clears and refills it, and the end of
        /// main clears it again, which PlayDelay checks after a sync wait so that it does not start
        /// late.
        /// </summary>
        public static Dictionary<string,UMP_EX> PlayersEx = new Dictionary<string, UMP_EX>();
        public static GameObject vmp = null;
        public static GameObject videoChangeButtonPreab = null;
        public static GameObject videoChangeButton = null;
        /// <summary>
        /// Per-monitor loop flag, set by the video panel gimmick's setup. OnPlaySync reads it for
        /// panels only; PlayDelay applies it where set, so stage screens keep looping.
        /// </summary>
        private static Dictionary<string, bool> loopDic = new Dictionary<string, bool>();

        /// <summary>
        /// Full-screen canvas prefab, loaded by main only after the monitor search; FullScreen
        /// clones it, so full screen needs main to have reached that point.
        /// </summary>
        public static GameObject tmpScreen;

        /// <summary>
        /// Non-null exactly while a full-screen canvas is open; AdjustVolume, SetUMP and main's
        /// watch phase branch on it.
        /// </summary>
        public static GameObject fullsizeScreen = null;

        /// <summary>
        /// Monitor id currently shown full screen, kept so ExitFullScreen can call FullScreen with
        /// full false for the right entry; cleared on exit.
        /// </summary>
        private static string fullsizeScreenMonitor_ = null;

        /// <summary>
        /// Stores the loop flag for a monitor, replacing any earlier value for the same name.
        /// </summary>
        public static void SetVideoLoop(string monitorName,bool isLoop)
        {
            loopDic[monitorName] = isLoop;
        }


        /// <summary>
        /// Host whose coroutines run play requests; set by main, so OnPlayCore and OnPlayLocal need
        /// main to have started.
        /// </summary>
        public static MonoBehaviour daemon;

        /// <summary>
        /// Both volumes are fractions from 0 to 1; main seeds them from the app settings' 0 to 100
        /// values.
        /// </summary>
        private static float _masterVolume;
        private static float _movieVolume;

        /// <summary>
        /// Setting this stores the level, writes it back to the settings as a percent (0.75 becomes
        /// 75) unless the automatic sound controller reports an active movie, and reapplies volume
        /// to all players.
        /// </summary>
        public static float MovieVolume
        {
            get => _movieVolume;
            set
            {
                _movieVolume = value;

                //動画中は複数回呼ばれるためないでアプリ設定値を更新する
                if (!SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.IsActiveMovie())
                {
                    AppConfig.Instance.SetSoundVolumeMovie((int)(_movieVolume * 100));
                }

                AdjustVolume();
            }
        }

        /// <summary>
        /// 保管はしない一時ボリューム変更（ナビ用）
        /// </summary>
        /// <param name="volume"></param>
        public static void SetTmpMovieVolume(float volume)
        {
            // Only the backing field changes, so nothing is written to the settings and the value
            // stays until the movie level is set again.
            _movieVolume = volume;
            AdjustVolume();
        }

        /// <summary>
        /// The master level is applied to the players but is not written to the settings here.
        /// </summary>
        public static float MasterVolume
        {
            get => _masterVolume;
            set
            {
                _masterVolume = value;
                AdjustVolume();
            }
        }

        /// <summary>
        /// ユーザー音量,シーン音量調整を加えての調整
        /// </summary>
        public static void AdjustVolume()
        {
            // Without a full-screen canvas every player gets the same level: the movie level times
            // the master level, mapped through DB.
            if (fullsizeScreen == null)
            {
                float master = MasterVolume;
                float v = DB(_movieVolume * master);
                foreach (var p in PlayersEx)
                {
                    // Entries without a created player are skipped; CreatePlayer can leave ump
                    // unset when the player cap is reached.
                    if (p.Value.ump != null)
                    {
                        p.Value.ump.AudioVolume = v;
                    }
                }
            }
            else
            {
                foreach (var p in PlayersEx)
                {
                    if (p.Value.ump != null)
                    {
                        // While full screen is open, only the entry flagged FullScreen is heard;
                        // every other player is set to exactly 0 rather than DB(0), which is
                        // 0.0001.
                        p.Value.ump.AudioVolume = p.Value.FullScreen ? DB(_movieVolume * MasterVolume) : 0;
                    }
                }
            }

        }

        /// <summary>
        /// デシベルから倍率に変換
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float DB(float v)
        {
            // Maps a 0 to 1 level onto an 80 dB range: v = 1 gives g = 0 and gain 1, v = 0.5 gives
            // g = -40 and gain 0.01, v = 0 gives g = -80 and gain 0.0001, so the result never
            // reaches zero.
            var g = -80f * (1.0f - v);
            return Mathf.Pow(10, g / 20.0f);
        }

        public static UMP_EX GetUMP_EX(string name)
        {
            // An unknown monitor id returns null instead of throwing, which lets the Sync handlers
            // ignore messages for monitors that are not registered.
            if (!PlayersEx.ContainsKey(name))
            {
                return null;
            }

            return PlayersEx[name];
        }


       
        /// <summary>
        /// Returns the entry's media player, which can still be null if none has been created for
        /// it; only an unknown id is logged as an error.
        /// </summary>
        public static RenderHeads.Media.AVProVideo.MediaPlayer GetUMP(string name)
        {
            var EX=GetUMP_EX(name);
            if (EX == null)
            {
                UnityEngine.Debug.LogError("GetUMP:Missing monitor:" + name);
                return null;
            }
            return EX.ump;
        }

        /// <summary>
        /// サーバーリクエストに共通で付加するデータ
        /// </summary>
        /// <returns></returns>
        private static BaseRequestData GetRequestData()
        {
            // Every monitor request carries the joined room id and an event id; outside the ticket
            // flow the event id is sent as an empty string.
            var json = new BaseRequestData();
            var roomInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo;
            json.AddField("room_id", roomInfo.roomId.ToString());
            
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                json.AddField("event_id", eventTicketInfo.eventId.ToString());
            }
            else
            {
                json.AddField("event_id", "");
            }

            return json;
        }

        /// <summary>
        /// Coroutine that builds PlayersEx, then alternates click handling and full-screen watching
        /// until the last registered screen object is gone, and finally clears the registry and
        /// fades the movie sound. The host passed in becomes daemon for later play coroutines.
        /// </summary>
        public static IEnumerator main(MonoBehaviour _daemon)
        {
            bool searchEnd = false;
            GameObject sample = null;

            daemon = _daemon;

            // Starts from an empty registry so that entries from an earlier run are not reused.
            PlayersEx.Clear();

            // Setting the properties, not the fields, applies the loaded volumes to players and
            // writes the movie volume back as a percent.
            MasterVolume = AppConfig.Instance.soundVolumeMaster / 100.0f;
            MovieVolume = AppConfig.Instance.soundVolumeMovie / 100.0f;

            Debug.Log("GET MasterVolume:" + _masterVolume);
            Debug.Log("GET MovieVolume:" + _movieVolume);

            // A single black pixel with point filtering, given to every screen as its
            // DefaultTexture.
            var defaultTex = new Texture2D(1, 1);
            defaultTex.filterMode = FilterMode.Point;
            defaultTex.SetPixel(0, 0, Color.black);
            defaultTex.Apply();

            //ギミック配置の動画スクリーン存在確認
            var existsMovieScreen = false;

            // IW_Bridge.instance.PreGimmickMonitorMeshGlobalListに入っているオブジェクトになぜか参照が切れていることがある（ゲームオブジェクトは存在している）
            // IW_Bridge.instance.PreGimmickMonitorMeshGlobalListを参照した場合はIW_WebVideoPlayers GetComponent UnassignedReferenceExceptionが過去に発生し、不要に重い感じだったので、IW_BridgeGimmick.instance.WebVideoPlayerListを参照する対応にしました。
            if (IW_BridgeGimmick.instance.WebVideoPlayerList.Count == 0)
            {
                // An empty web video player list means no monitor can match, so the search is
                // reported as finished and main ends without building any entries.
                existsMovieScreen = false;
            }
            else {
                existsMovieScreen = true;
            }

            // 動画スクリーン存在確認
            if (!existsMovieScreen)
            {
                //ギミック配置の動画スクリーンが存在しない場合

                //動画探索終了通知
                SingletonMonoBehaviour<IW_Bridge>.Instance.isEndMonitorSearch = true;

                // The finished flag is set on this path too, and the extra yield defers the exit
                // by one frame.
                yield return null;
                yield break;
            }

            // Reused for each listed monitor and reset at the top of each pass, so a miss is not
            // mistaken for the previous match.
            IW_WebVideoPlayer webVideoPlayer = null;

            //モニタ名リスト取得
            var json = GetRequestData();

            // Lists the room's monitors; the success callback builds one entry for each listed
            // monitor that has a matching web video player, then sets searchEnd, which the wait
            // loop below needs before it can go on.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/list",
                WebRequestManager.ReceiveType.Json,
                json,
                () =>
                {
                    var vo = MvMonitorListContainer.GetResponse(
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    // A missing response body or list builds no entries but still ends the search.
                    if (vo?.__dat?.list != null)
                    {
                        foreach (var monitor in vo.__dat.list)
                        {
                            webVideoPlayer = null;

                            // Matching compares MonitorName with the server's monitorId; null list
                            // entries are skipped and the first match wins.
                            foreach (var webVideoPlayerTmp in IW_BridgeGimmick.instance.WebVideoPlayerList)
                            {
                                if(webVideoPlayerTmp != null)
                                {
                                    if (webVideoPlayerTmp.MonitorName == monitor.monitorId)
                                    {
                                        webVideoPlayer = webVideoPlayerTmp;
                                        break;
                                    }
                                }
                            }
                            
                            if (webVideoPlayer == null)//ステージ上に存在するモニタではない場合
                            {
                                Debug.Log("NOT FOUND:"+monitor.monitorId);
                                continue;
                            }

                            Debug.Log("FOUND:" + monitor.monitorId);

                            //識別のため
                            webVideoPlayer.name = monitor.monitorId;

                            Transform screen = null;

                            // Thumbnail-style players use their MonitorMesh as the screen; other
                            // players need a child named exactly Screen, and a player without one
                            // is skipped.
                            if (webVideoPlayer.GetComponent<IW_Thumbnail>() != null)
                            {
                                screen = webVideoPlayer.MonitorMesh.transform;
                            }
                            else { 

                                screen = webVideoPlayer.transform.Find("Screen");

                            }
                                

                            if (screen == null)
                            {
                                Debug.Log("SCREEN NOT FOUND");
                                continue;
                            }


                            // Holds the last registered screen; main's click and watch loops run
                            // only while it is not null, so with no registered screen they end at
                            // once.
                            sample = screen.gameObject;

                            // Chroma key players get the keying material tuned with their key
                            // color and near thresholds; all other players get the opaque video
                            // material.
                            if (webVideoPlayer.EnableChromaKey)
                            {
                                var chromekey = Resources.Load<Material>("Material/mat_chromakey");
                                chromekey.SetColor("_KeyColor", webVideoPlayer.ChromaKeyColor);
                                chromekey.SetFloat("_NearDown", webVideoPlayer.ChromaKeyColorNearDown);
                                chromekey.SetFloat("_NearTop", webVideoPlayer.ChromaKeyColorNearTop);

                                screen.GetComponent<MeshRenderer>().material = chromekey;
                            }
                            else
                            {
                                var chromekey = Resources.Load<Material>("Material/AVPro_Opaque");
                                screen.GetComponent<MeshRenderer>().material = chromekey;
                            }

                            UMP_EX umpex = new UMP_EX();
                            // A nonzero stream type counts as on-demand; Local starts true only
                            // for on-demand monitors whose server status is 0. Length starts at 0
                            // and the path is the Windows URL.
                            umpex.OnDemand = (monitor.streamType != 0);
                            umpex.RemotePause = false;
                            umpex.Local = (monitor.status == 0 && monitor.streamType != 0);
                            umpex.Length = 0;
                            umpex.MonitorName = monitor.monitorId;

                            umpex.Path = monitor.windowsUrl;

                            // Reuses an ApplyToMesh already on the screen or adds one, and gives
                            // it the black default texture either way.
                            if (screen.GetComponent<ApplyToMesh>() == null)
                            {
                                umpex.screen = screen.gameObject.AddComponent<ApplyToMesh>();
                                umpex.screen.DefaultTexture = defaultTex;
                            }
                            else
                            {
                                umpex.screen = screen.gameObject.GetComponent<ApplyToMesh>();
                                umpex.screen.DefaultTexture = defaultTex;
                            }

                            // A repeated id is only logged; the assignment at the end of this pass
                            // replaces the earlier entry.
                            if(PlayersEx.ContainsKey(monitor.monitorId))
                            {
                                Debug.LogError($"VideoSelector(): Duplicate monitor ID. monitorId={monitor.monitorId}");
                            }

                            //ピクセルゲッター準備
                            if (screen.GetComponent<VideoPixelGetter>() == null)
                            {
                                umpex.pixelGetter = screen.gameObject.AddComponent<VideoPixelGetter>();
                            }
                            else
                            {
                                umpex.pixelGetter = screen.gameObject.GetComponent<VideoPixelGetter>();
                            }

                            umpex.pixelGetter.umpex_ = umpex;
                            // Sampling is switched on only when the player carries
                            // IW_ValueGetterVideoSignalColor, copying its interval and feeding
                            // that component with gamma-to-linear conversion.
                            if (webVideoPlayer.TryGetComponent(out IW_ValueGetterVideoSignalColor com))
                            {
                                umpex.pixelGetter.Available = true;
                                umpex.pixelGetter.Interval = com.Interval;
                                umpex.pixelGetter.ValueGetter = com;
                                umpex.pixelGetter.UseGammaToLinear = true;
                            }

                            PlayersEx[monitor.monitorId] = umpex;

                        }
                    }

                    searchEnd = true;

                    //動画探索終了通知
                    SingletonMonoBehaviour<IW_Bridge>.Instance.isEndMonitorSearch = true;

                },
                ErrorHandling);

            // Polls once per frame until the list callback has run.
            while (!searchEnd)
            {
                yield return null;
            }

            // Loaded only after the search has finished, so that FullScreen can clone it.
            tmpScreen = Resources.Load<GameObject>("Video/VideoCanvas");

            // Each pass runs a click phase and then a full-screen watch phase; umpex records
            // whether the click phase picked a monitor, and a pass that picked none ends main.
            while (true)
            {
                UMP_EX umpex = null;//再生済みのチェック用

                // Click phase: it exits when the sample screen is destroyed, or through a break
                // after opening full screen for a non-network screen; every continue waits for the
                // next frame.
                while (sample != null)
                {
                    yield return null;

                    // A tap counts only if it starts outside the smartphone controller UI, is
                    // released within 0.3 seconds, and still lies outside that UI one frame after
                    // release.
                    if (Input.GetMouseButtonDown(0))
                    {
                        //UI操作中(iPhoneコントローラー)は無視
                        if (MoveControllerSmartphone.isGUIHit(Input.mousePosition))
                        {
                            continue;
                        }

                        //クリックを(Time.time)-start<0.3で判定
                        var start = Time.time;

                        // Waits frame by frame for the release; if 0.3 seconds pass without one,
                        // the check below drops the press.
                        while (Time.time - start < 0.3f)
                        {

                            yield return null;
                            if (Input.GetMouseButtonUp(0))
                            {
                                yield return null;//クリックイベントを処理するため
                                break;
                            }
                        }

                        //UI操作中(iPhoneコントローラー)1フレーム遅延値のチェック
                        if (Time.time - start >= 0.3f||MoveControllerSmartphone.isGUIHit(Input.mousePosition))
                        {
                            continue;
                        }


                        // Casts through every collider under the pointer from the device's camera,
                        // not only the first.
                        var rayHits = Physics.RaycastAll(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(Input.mousePosition));
                        if (rayHits.Length > 0)
                        {
                            //Rayが衝突したオブジェクトを近接順にソートする
                            System.Array.Sort(rayHits, (a, b) =>
                            {
                                // Sorts the hits nearest first so that the closest qualifying
                                // screen is chosen.
                                return a.distance > b.distance ? 1 : -1;
                            });

                            int i;
                            // Stops at the first screen hit. Operator precedence groups the test
                            // as (not in edit mode and a thumbnail collider with a child
                            // ApplyToMesh) or a collider named screen after lowercasing and
                            // trimming, so a plain Screen collider qualifies even in edit mode. If
                            // no hit qualifies, i ends at rayHits.Length.
                            for (i = 0; i < rayHits.Length; i++)
                            {
                                //動画スクリーンにHITしたら終了
                                if (!SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode//ギミック編集モードで無かったら
                                    && rayHits[i].collider.GetComponent<IW_Thumbnail>()
                                    && rayHits[i].collider.GetComponentInChildren<ApplyToMesh>()
                                    || rayHits[i].collider.name.ToLower().Trim() == "screen")
                                {
                                    break;
                                }
                            }

                            if (i < rayHits.Length)
                            {

                                bool IsNetworkObject = false;

                                Debug.Log("Ray HIT");
                                IW_WebVideoPlayer HitObj = null;
                                // A thumbnail collider counts as a network object and takes the
                                // player from the hit transform; any other screen looks under its
                                // parent for the player.
                                if (rayHits[i].collider.GetComponent<IW_Thumbnail>()
                                    && rayHits[i].collider.GetComponentInChildren<ApplyToMesh>())
                                {
                                    HitObj = rayHits[i].transform.GetComponent<IW_WebVideoPlayer>();
                                    IsNetworkObject = true;
                                }
                                else
                                {
                                    HitObj = rayHits[i].collider.transform.parent.GetComponentInChildren<IW_WebVideoPlayer>();
                                    IsNetworkObject = false;
                                }


                                if (HitObj != null)
                                {

                                    // For a monitor id missing from the registry, an error popup
                                    // is shown, and the coroutine waits until the popup's OK
                                    // callback sets close before resuming the click phase.
                                    if (!PlayersEx.ContainsKey(HitObj.MonitorName))
                                    {
                                        yield return new WaitForSeconds(0.5f);//困ったときの・・・
                                        var close = false;
                                        var p = PopupManager.Instance.OpenPopup(
                                            "Prefab/Menu/_Main/PopupCommon_ok", true);


                                        (p as PopupCommonOk).Initialize("エラー", "モニタ名「" + HitObj.MonitorName + "」は未定義です。",
                                            null,
                                            () =>
                                            {
                                                close = true;
                                            }
                                            );
                                        while (!close)
                                        {
                                            yield return null;
                                        }
                                        continue;
                                    }

                                    // Set before the checks below, so even a refused full screen
                                    // marks this pass as having picked a monitor.
                                    umpex = PlayersEx[HitObj.MonitorName];

                                    //全画面表示を拒否する場合
                                    if (HitObj == null || HitObj.DisableFullScreen)
                                    {
                                        continue;
                                    }

                                    //動画再生中にしか開かない
                                    if (umpex?.screen != null
                                        && (umpex.screen.Player == null || (!umpex.screen.Player.Control.IsPlaying() && !umpex.screen.Player.Control.IsPaused())))
                                    {
                                        continue;
                                    }

                                    //全画面表示
                                    if (!IsNetworkObject)
                                    {
                                        FullScreen(HitObj.MonitorName, true, HitObj.DisableProgressBar);

                                        //ギミック編集ビットルーム用処理
                                        var gimmickObj = IW_BridgeGimmick.instance.PreGimmickObj;

                                        // After opening, any web video or share camera menu on the
                                        // gimmick being edited is closed; without such a gimmick
                                        // the break still ends the click phase.
                                        if (!gimmickObj) break;

                                        //閉じる
                                        if (gimmickObj.GetComponentInChildren<WebVideoPlayerMenu>())
                                        {
                                            gimmickObj.GetComponentInChildren<WebVideoPlayerMenu>().Close();
                                        }
                                        else if (gimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>())
                                        {
                                            gimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>().Close();
                                        }
                                        break;
                                    }

                                }
                            }
                        }
                    }

                    // Each frame, thumbnail screens with a player are checked for a finished
                    // video; MediaPlayerFinished makes this fire once per playback, and OnPlaySync
                    // and OnPlayLocal clear it again.
                    foreach (var umpEx in PlayersEx)
                    {
                        if (umpEx.Value != null && umpEx.Value.screen.Player != null
                            && umpEx.Value.screen.transform.parent.GetComponent<IW_Thumbnail>() != null
                            )
                        {
                            if (IsFinished(umpEx.Value.screen.Player) && !umpEx.Value.MediaPlayerFinished)
                            {
                                umpEx.Value.MediaPlayerFinished = true;

                                // Looks up this entry's monitor id by value.
                                var v = PlayersEx.FirstOrDefault(c => c.Value == umpEx.Value);

                                var monitor = v.Key;

                                var userUID = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

                                // Staff, or an entry playing locally, stop the video through
                                // OnStop; any other user only hides the screen.
                                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsPlayerMenuControlStaff(userUID) || umpEx.Value.Local)
                                {
                                    OnStop(monitor, umpEx.Value.Local);
                                }
                                else
                                {
                                    IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);
                                }
                            }
                        }
                    }

                }


                // Watch phase, running while full screen is open. isPlaying latches once the
                // full-screen display has a player; after that, a finished video, or a lost player
                // or Control, closes full screen.
                var isPlaying = false;
                while (sample != null)
                {
                    yield return null;

                    //画面から抜けたら抜ける
                    if (fullsizeScreen == null) break;

                    // Exceptions are logged for each frame, so the watch keeps running.
                    try
                    {

                        if (fullsizeScreen != null)
                        {
                            var mediaPlayer = fullsizeScreen.GetComponentInChildren<RenderHeads.Media.AVProVideo.DisplayUGUI>().Player;

                            if (!isPlaying)
                            {
                                if (mediaPlayer != null)
                                {
                                    isPlaying = true;
                                }

                            }
                            else
                            {
                                if (mediaPlayer != null && mediaPlayer.Control != null)
                                {
                                    if (IsFinished(mediaPlayer))
                                    {
                                        ExitFullScreen();
                                    }
                                }
                                else
                                {
                                    ExitFullScreen();
                                }
                            }

                        };


                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                // If this pass picked no monitor, the sample screen is gone and main leaves the
                // outer loop; otherwise umpex is reset and another pass starts.
                if (umpex == null) break;
                umpex = null;
            }
            // Emptying the registry also makes any PlayDelay still waiting for a sync time give
            // up.
            PlayersEx.Clear();

            // Starts a fade of the movie sound type as main ends.
            SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.StartFade(true, true, false, WorldSoundVolumeAutomaticController.SoundType.MOVIE);

            // These checks only decide how the exit is logged; every path ends main here.
            if (SingletonMonoBehaviour<LoadManager>.HasInstance && SingletonMonoBehaviour<LoadManager>.Instance.loadState != LoadManager.LoadState.Ready)
            {
                Debug.Log("EXIT Video Selector");
                yield break;
            }

            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance &&
                SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                Debug.LogError("EXIT Video Selector");
                yield break;
            }

            Debug.Log("EXIT Video Selector");
        }

        /// <summary>
        /// Treats a video as finished only when it is paused with the current time at or past the
        /// duration: paused at 120 of 120 seconds counts as finished, paused at 60 does not, and a
        /// player still running at the end does not.
        /// </summary>
        public static bool IsFinished(RenderHeads.Media.AVProVideo.MediaPlayer _mediaPlayer)
        {
            var result = false;

            //終了判定
            //終了判定　現在時間が長さを超えているかを判定
            if (_mediaPlayer.Control.IsPaused()
                && _mediaPlayer.Control.GetCurrentTime() >= _mediaPlayer.Info.GetDuration())
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Opens or closes the full-screen canvas for a monitor. Opening needs no PDF link display,
        /// a non-photo camera mode, the entry inside its area, the monitor's screen showing this
        /// entry's player, and no canvas already open. Closing always tears the canvas down.
        /// </summary>
        public static void FullScreen(string monitor, bool full, bool progressBar = true)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            Debug.Log("SWITCH Fullscreen");
            UMP_EX umpex = PlayersEx[monitor];
            var ump = umpex.ump;

            //フルスクリーン
            if (full)
            {
                //ビデオからPDFへのリンクが使われていたら無視
                if (IW_BridgeGimmick.instance.
                    pdfFull_current.display != null)
                {
                    return;
                }

                if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
                {
                    return;
                }

                //エリア外なら無視
                if (umpex.Enter)
                {
                    // The screen must be showing this entry's own player; that player is then
                    // detached from the in-world screen so the canvas can show it instead.
                    if (ump == umpex.screen?.Player)
                    {
                        if (fullsizeScreen != null) return;

                        umpex.screen.Player = null;

                        fullsizeScreenMonitor_ = monitor;

                        // fullsizeScreen is set before SetUMP, so SetUMP routes the player to the
                        // canvas display.
                        fullsizeScreen = GameObject.Instantiate(tmpScreen);

                        SetUMP(umpex);

                        var mov = fullsizeScreen.GetComponentInChildren<VideoScreen>();

                        mov.monitor = monitor;
                        mov.local = umpex.Local;

                        mov.SetProgressBar(progressBar);

                        umpex.FullScreen = true;

                        // With FullScreen set, AdjustVolume mutes every other player.
                        AdjustVolume();

                        fullsizeScreen.GetComponent<RenderHeads.Media.AVProVideo.Demos.MediaPlayerUI>()
                            .SetDispTimeTextUI(mov.local);

                        //移動をロックする
                        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("VideoSelector");

                        //画面を重ねる
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.CameraMaskReserve(true, 1 << LayerMask.NameToLayer("UI"));

                        // Opening also switches the camera mask to the UI layer and forces the
                        // avatar count to 1; closing resets the mask and sets the count back to
                        // -1.
                        SingletonMonoBehaviour<OtherAvatarManager>.Instance.ForceAvatarValidNum = 1;

                    }
                }
                //抜けるときのコールバック設定
                HandControllerBase.AddExitProcess(ExitFullScreen);
            }
            //半面に戻す
            else
            {
                // Maps the movie level onto the mixer as movie times 100 minus 80, so 0.5 gives
                // -30 and 1 gives 20, and saves it as a percent, unless a movie is active.
                if (!SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.IsActiveMovie())
                {//現在のフルスクリーンを解除する前にボリュームを設定する
                    IWAudioManager.Instance.SetMixerVolume(global::Delta.Sound.AudioType.MOVIE, _movieVolume * 100 - 80);
                    AppConfig.Instance.SetSoundVolumeMovie((int)(_movieVolume * 100));
                    Debug.Log("UPDATE MovieVolume=" + _movieVolume);
                }

                SingletonMonoBehaviour<DeviceTypeManager>.Instance.CameraMaskReserve(false, 0);

                SingletonMonoBehaviour<OtherAvatarManager>.Instance.ForceAvatarValidNum = -1;

                // The canvas is destroyed and the field is cleared before SetUMP, so SetUMP takes
                // its else branch and puts the player back on the in-world screen.
                GameObject.Destroy(fullsizeScreen);
                fullsizeScreen = null;

                //移動をロック解除
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("VideoSelector");

                SetUMP(umpex);
                fullsizeScreenMonitor_ = null;

                umpex.FullScreen = false;
                AdjustVolume();
            }

            //47事件の対策
            AppConfig.Instance.UpdateFrameRate(false);
        }

        /// <summary>
        /// Closes full screen only when a canvas is open and its monitor id is known; otherwise it
        /// does nothing, so it can be called repeatedly.
        /// </summary>
        public static void ExitFullScreen()
        {
            if (fullsizeScreen != null && !string.IsNullOrEmpty(fullsizeScreenMonitor_))
            {
                FullScreen(fullsizeScreenMonitor_, false, true);
            }
        }

        /// <summary>
        /// PostMan用
        /// </summary>
        /// <param name="errCode"></param>
        /// <param name="container"></param>
        private static void ErrorHandling(int errCode, ErrorContainer container)
        {
            // Passes failures of the monitor list request to the web request manager's default
            // handling.
            WebRequestManager.DefaultFailureHandling(errCode, container);
        }

        /// <summary>
        /// Routes an entry's player to the full-screen display when a canvas is open, or to the
        /// entry's own screen otherwise. With check set, a canvas that is already showing a
        /// different player keeps it, and this player goes to its own screen.
        /// </summary>
        public static void SetUMP(UMP_EX umpex, bool check = true)
        {
            if (fullsizeScreen != null)
            {
                if (check)
                {
                    //フルスクリーンが他に使われていたら带排
                    var player =
                        fullsizeScreen.GetComponentInChildren<RenderHeads.Media.AVProVideo.DisplayUGUI>().Player;

                    if (player != null && umpex.ump != player)
                    {
                        umpex.screen.Player = umpex.ump;
                        return;
                    }
                }

                // The display and the media player UI both receive the player, so the picture and
                // the controls follow the same player.
                fullsizeScreen.GetComponentInChildren<RenderHeads.Media.AVProVideo.DisplayUGUI>().Player =
                    umpex.ump;
                fullsizeScreen.GetComponentInChildren<RenderHeads.Media.AVProVideo.Demos.MediaPlayerUI>()._mediaPlayer =
                    umpex.ump;
            }
            else
            {
                umpex.screen.Player = umpex.ump;
            }
        }
        
        /// <summary>
        /// Parsed with JsonUtility, so the field names must match the message keys; only the
        /// monitor name, stream type and Windows URL are used.
        /// </summary>
        private class ReloadInfo
        {
            public string monitor_name = string.Empty;
            public int stream_type;
            public string windows_url = string.Empty;
            public string mac_url = string.Empty;
            public string ios_url = string.Empty;
            public string android_url = string.Empty;
        }

        /// <summary>
        /// Applies a new source to a monitor: it closes full screen, releases the player, and
        /// stores the new on-demand flag, a zero length and the new path. Playback is not restarted
        /// here.
        /// </summary>
        public static void OnReloadLocal(string json)
        {
            var info = JsonUtility.FromJson<ReloadInfo>(json);
            var monitor = info.monitor_name;

            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            //フルスクリーン開放
            if (fullsizeScreen != null)
            {
                ExitFullScreen();
            }

            UMP_EX umpex = PlayersEx[monitor];
            umpex.removePlayer();
            umpex.OnDemand = info.stream_type != 0;
            umpex.Length = 0;
            umpex.Path = info.windows_url;
        }

        /// <summary>
        /// Low-latency reloads only log an error.
        /// </summary>
        public static void OnReloadLowLatency(string json)
        {
            Debug.LogError("NOT SUPPORT");
        }

        /// <summary>
        /// Pauses at the current time plus diff, clamped at zero: at 5 seconds with a diff of -8
        /// the position would be -3, so it becomes 0. Needs a known monitor inside its area, and
        /// the entry's local flag is updated before choosing a local pause or a server request.
        /// </summary>
        public static void OnPause(string monitor, bool isLocal, double diff = 0)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!umpex.Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }

            var position = umpex.ump.Control.GetCurrentTime() + diff;
            //マイナスだとループするのでストップと同じにする
            if (position < 0)
            {
                position = 0;
            }

            umpex.Local = isLocal;
            if (isLocal)
            {
                OnPauseLocal(monitor, position);
            }
            else
            {
                SendPause(monitor, position);

                Debug.Log("ポーズコマンドを送りました:time=" + position);
            }
        }

        /// <summary>
        /// Sends the pause time as text; the response is parsed, and no failure callback is given.
        /// </summary>
        public static void SendPause(string monitor, double position)
        {
            var json = GetRequestData();
            json.AddField("monitor_name", monitor);
            json.AddField("pause_time", position.ToString());
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/pause",
                WebRequestManager.ReceiveType.Json,
                json,
                () =>
                {
                    var vo = MvMonitorPauseContainer.GetResponse(
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                },
                null
            );
        }

        /// <summary>
        /// Asks the server for a monitor's status and, on success, passes the parsed response to
        /// action.
        /// </summary>
        public static void GetStatus(string monitor,System.Action<GetMvMonitorStatusResponse> action)
        {
            var json = GetRequestData();
            json.AddField("monitor_name", monitor);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/status",
                WebRequestManager.ReceiveType.Json,
                json,
                () =>
                {
                    var vo = MvMonitorStatusContainer.GetResponse(
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    action.Invoke(vo);
                },
                null
            );
        }

        /// <summary>
        /// Server push for a synced pause. An unknown monitor, or one without a player, is ignored.
        /// </summary>
        public static void OnPauseSync(string monitor)
        {
            Debug.Log("ポーズコマンドを受け取りました");
            UMP_EX umpex = GetUMP_EX(monitor);
            if (umpex == null || umpex.ump == null)
                return;
            umpex.ump.Control.Pause();
            // RemotePause marks the pause as requested from outside; the play handlers clear it.
            umpex.RemotePause = true;
            Debug.Log("ポーズしました");
        }

        /// <summary>
        /// Pauses only on-demand entries and stores time in LocalPosition, which OnPlayCore later
        /// passes to OnPlayLocal so playback resumes from there.
        /// </summary>
        public static void OnPauseLocal(string monitor, double time)
        {
            Debug.Log("ローカルポーズ");
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!umpex.OnDemand)
            {
                Debug.Log("オンデマンドでないので無視されました");
                return;
            }

            umpex.ump.Control.Pause();
            umpex.RemotePause = true;
            umpex.LocalPosition = time;

            Debug.Log("ポーズしました");
        }

        /// <summary>
        /// Runs a play request: unknown monitors are logged, and out-of-area ones are skipped
        /// unless force is set. Local playback resumes from LocalPosition; otherwise the request
        /// goes to the server through PlayCoroutine on daemon.
        /// </summary>
        public static void OnPlayCore(string monitor, bool isLocal, bool force = false, bool sync = false)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!force && !umpex.Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }
            umpex.Local = isLocal;
            if (isLocal)
            {
                OnPlayLocal(monitor, umpex.LocalPosition,force);
            }
            else
            {
                daemon.StopCoroutine(PlayCoroutine(monitor, sync));
                daemon.StartCoroutine(PlayCoroutine(monitor,sync));
            }
        }

        /// <summary>
        /// Snapshot of one OnPlay call, held until LateUpdate.
        /// </summary>
        public class RequestPlayInfo
        {
            public string monitor;
            public bool isLocal;
            public bool force;
            public bool sync;

            public RequestPlayInfo(string monitor, bool isLocal, bool force, bool sync)
            {
                this.monitor = monitor;
                this.isLocal = isLocal;
                this.force = force;
                this.sync = sync;
            }
        }

        /// <summary>
        /// Holds only the latest request, so a second OnPlay before LateUpdate replaces the first.
        /// </summary>
        private static RequestPlayInfo requestPlayInfo_ = null;


        /// <summary>
        /// Defers the play so that it runs in LateUpdate rather than at the call site.
        /// </summary>
        public static void OnPlay(string monitor, bool isLocal, bool force = false, bool sync = false)
        {
            requestPlayInfo_ = new RequestPlayInfo(monitor, isLocal, force, sync);
        }

        /// <summary>
        /// Stops this client's current player and asks the server to play; media is opened and
        /// started later by OnPlaySync when a status 1 message arrives. The body has no yield
        /// before its end, so it runs to completion as soon as it is started.
        /// </summary>
        private static IEnumerator PlayCoroutine(string monitor, bool sync)
        {
            UMP_EX umpex = PlayersEx[monitor];

            if (umpex.ump != null)
            {
                umpex.ump.Control.Stop();
            }

            var json = GetRequestData();
            json.AddField("monitor_name", monitor);
            json.AddField("reload", "0");
            json.AddField("length", 1);
            // With sync, the start time is the game clock plus SYNC_DELAY, so a clock of 1000
            // sends 1003; otherwise 0 is sent, which PlayDelay treats as start without waiting.
            json.AddField("sync_time", sync ? (SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime() + SYNC_DELAY) + "" : "0");

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/play",
                WebRequestManager.ReceiveType.Json,
                json,
                () =>
                {
                    var vo = MvMonitorPlayContainer.GetResponse(
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    // Shows the monitor's screen once the server accepts the request.
                    IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, true);
                },
                null
            );
            Debug.Log("PLAYコマンドを送りました");

            yield break;
        }

        /// <summary>
        /// Added to GetGameUnixTime for synced starts; PlayDelay waits out the difference as
        /// seconds.
        /// </summary>
        public const long SYNC_DELAY = 3;

        /// <summary>
        /// Handles a server play. Unknown monitors are ignored, and the entry is marked remote and
        /// unpaused even if it is out of area or has no URL; only after those checks does playback
        /// start. CreatePlayer may refuse when the player cap is full, which leaves the entry on
        /// hold.
        /// </summary>
        public static void OnPlaySync(string monitor, float position, long sync_time)
        {
            Debug.Log("PLAYコマンドを受け取りました");
            UMP_EX umpex = GetUMP_EX(monitor);
            if (umpex == null)
                return;

            umpex.RemotePause = false;
            umpex.Local = false;
            if (!umpex.Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }
            if (umpex.Path == "")
            {
                Debug.Log("URLが空");
                return;
            }

            if (!CreatePlayer(umpex, position, 0))
            {
                return;
            }

            var player = umpex.ump;
            if (umpex.screen != null)
            {
                player.OpenMedia(RenderHeads.Media.AVProVideo.MediaPathType.AbsolutePathOrURL, umpex.Path, false);
            }

            {
                umpex.screen.Player = player;
            }


            // Thumbnail screens take their loop flag from loopDic; all other screens loop.
            if(PlayersEx[monitor].screen.transform.parent.GetComponent<IW_Thumbnail>() != null)
            {
                PlayersEx[monitor].ump.Loop = loopDic[monitor];
            }
            else
            {
                player.Loop = true;
            }

            
            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, true);

            // The delayed start runs on the media player itself, so it stops if that player's
            // object is destroyed or disabled.
            player.StopCoroutine(PlayDelay(umpex, position, 0, sync_time));
            player.StartCoroutine(PlayDelay(umpex, position, 0, sync_time));//コピー生成された

            umpex.RemotePause = false;

            umpex.MediaPlayerFinished = false;

        }

        /// <summary>
        /// Starts local playback from position. Without force, a monitor with a screen must be
        /// on-demand and inside its area. A running player is stopped first and a new one is made
        /// if needed. Looping is turned off for thumbnail screens and on otherwise, and PlayDelay
        /// later applies loopDic where it is set.
        /// </summary>
        public static void OnPlayLocal(string monitor, double position = 0, bool force = false)
        {
            Debug.Log("ローカルPLAY開始");

            UMP_EX umpex = PlayersEx[monitor];
            umpex.Local = true;
            umpex.RemotePause = false;


            if (umpex.screen != null)
            {
                if (!force)
                {
                    if (!umpex.OnDemand || !umpex.Enter)
                    {
                        Debug.Log("オンデマンドでない、またはエリア外なので無視されました");
                        return;
                    }
                }

                if (umpex.ump)
                {
                    umpex.ump.Control.Stop();
                }

                if (!CreatePlayer(umpex, position, 0))
                {
                    return;
                }

                umpex.ump.Loop = true;
            }
            else
            {
                if (!force && !umpex.Enter)//強制ではない場合のみエリアによる再生制限
                {
                    Debug.Log("エリア外なので無視されました");
                    return;
                }
            }

            if (PlayersEx[monitor].screen.transform.parent.GetComponent<IW_Thumbnail>() != null)
            {
                PlayersEx[monitor].ump.Loop = false;
            }
            else
            {
                PlayersEx[monitor].ump.Loop = true;
            }

            // Schedules the start on daemon without a sync time; LocalPosition is cleared
            // afterwards because position has already been passed in.
            daemon.StopCoroutine(PlayDelay(umpex, position, 0, 0));
            daemon.StartCoroutine(PlayDelay(umpex, position, 0, 0));//コピー生成に備える

            umpex.RemotePause = false;
            umpex.LocalPosition = 0;

            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, true);

            umpex.MediaPlayerFinished = false;

        }
        /// <summary>
        /// プレーヤー作成作成できなかった場合はfalse
        /// </summary>
        /// <param name="umpex"></param>
        /// <returns></returns>
        public static bool CreatePlayer(UMP_EX umpex, double position, long diff)
        {
            //プレーヤーが枯渇している場合は解放して試作
            if (umpex.ump == null)
            {
                // Builds a nearest-first table of up to ten entries with players, measured from
                // the avatar; num counts every entry that has a player.
                var plays = new UMP_EX[MAX_PLAYS];
                var dists = new float[MAX_PLAYS];
                for (int i = 0; i < MAX_PLAYS; i++)
                {
                    dists[i] = float.MaxValue;
                }

                //距離を計算
                var pos = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position;

                int num = 0;
                //近いトップ10を探す
                foreach (var v in PlayersEx)
                {
                    if (v.Value.ump != null)
                    {
                        var pos2 = v.Value.screen.transform.position;
                        var dist = Vector3.Distance(pos, pos2);
                        // Insertion into the sorted table: with dists 3 and 7 and the rest empty,
                        // a distance of 5 stops at i = 1, shifts 7 one slot right and writes 5
                        // there, giving 3, 5, 7. Anything pushed past the last slot drops off.
                        for (int i = 0; i < MAX_PLAYS; i++)
                        {
                            if (dist < dists[i])
                            {
                                if (i < 9)
                                {
                                    System.Array.Copy(dists, i, dists, i + 1, MAX_PLAYS - i - 1);
                                    System.Array.Copy(plays, i, plays, i + 1, MAX_PLAYS - i - 1);
                                }
                                dists[i] = dist;
                                plays[i] = v.Value;
                                break;
                            }
                        }

                        num++;
                    }
                }

                // Below the cap, a player is simply created.
                if (num < MAX_PLAYS)
                {
                    umpex.createPlayer();
                }
                else
                {
                    // At the cap, the new screen must be closer than the last slot's entry; that
                    // entry then has its time saved, its player removed and is put on hold so the
                    // new entry can take a player. With distances 2 to 20, a new screen at 15
                    // frees the one at 20, and a new screen at 25 gets nothing.
                    var pos2 = umpex.screen.transform.position;
                    var dist = Vector3.Distance(pos, pos2);

                    //更新対象が遠かったら更新せず
                    if (dist < dists[MAX_PLAYS - 1])
                    {

                        // Finds the evicted entry by its screen's parent name; main renamed each
                        // matched web video player to its monitor id.
                        var far = PlayersEx[plays[MAX_PLAYS - 1].screen.transform.parent.name];
                        far.position = far.ump.Control.GetCurrentTime();
                        far.diff = 0;
                        far.removePlayer();
                        far.PlaybacHold = true;
                        far.HoleTime = Time.time;

                        umpex.createPlayer();
                    }

                }

                // If there is still no player, the entry is held with the requested position, diff
                // and hold time, and false is returned.
                if (umpex.ump == null)
                {
                    umpex.PlaybacHold = true;
                    umpex.position = position;
                    umpex.diff = diff;
                    umpex.HoleTime = Time.time;
                    Debug.Log("新しいプレーヤーは作られません");

                    return false;
                }
                else
                {
                    umpex.PlaybacHold = false;
                }


            }

            return true;
        }

        /// <summary>
        /// Opens the entry's media, seeks, optionally waits for a synced start time, then plays and
        /// attaches the player to the screen. An empty path or a refused player ends it early.
        /// </summary>
        public static IEnumerator PlayDelay(UMP_EX umpex, double position = 0, long diff = 0,long sync_time =0)
        {
            if (umpex.Path == "")
            {
                Debug.Log("URLが空");
                yield break;
            }

            if (!CreatePlayer(umpex,position,diff))
            {
                yield break;
            }


            var player = umpex.ump;

            player.OpenMedia(RenderHeads.Media.AVProVideo.MediaPathType.AbsolutePathOrURL, umpex.Path, false);

            SetUMP(umpex);

            umpex.screen.Player = null;//SetUMPの前にセットしても反映されない可能性があるので

            // With a positive diff, waits until the duration is known and wraps the start point:
            // position 100, diff 50 and a 120-second video start at 30. The duration is truncated
            // to whole seconds, and a lost player or an exception ends the coroutine.
            if (diff > 0)
            {
                while (true)
                {
                    try
                    {
                        if (player == null || player.Info == null)
                            yield break;

                        var length = (long)player.Info.GetDuration();

                        if (length > 0)
                        {
                            position = (position + diff) % length;
                            break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                        yield break;
                    }

                    yield return null;

                }
            }


            // On-demand media rewinds for a start at 0 and then seeks to position; live media
            // seeks to its live point instead.
            if (umpex.OnDemand && position == 0)
            {
                player.Control.Rewind();
            }

            if (umpex.OnDemand)
            {
                player.Control.Seek(position);

                Debug.Log("POSITION" + position);
            }
            else
            {
                player.SeekToLiveTime(0.0);
            }

            // A sync time in the future is waited out in seconds; if main has cleared the registry
            // or the entry has left its area in the meantime, playback is not started.
            if (sync_time != 0)
            {
                var wait = sync_time - SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
                if (wait > 0)
                {
                    Debug.Log("同期待ち:" + wait + "秒");
                    yield return new WaitForSeconds((float)wait);
                    if (PlayersEx.Count == 0 || !umpex.Enter)
                        yield break;
                }
            }

            // Once playback starts, pixel sampling is enabled where it was configured and the
            // movie sound fade begins.
            player.Play();
            umpex.screen.Player = player;

            if (umpex.pixelGetter)
            {
                umpex.pixelGetter.Exec = true;
            }

            SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.StartFade(false, true, false, WorldSoundVolumeAutomaticController.SoundType.MOVIE);

            Debug.Log("PLAYしました:start=" + position);
            // Applied last, so loopDic overrides the loop settings made by the callers.
            if (loopDic.TryGetValue(umpex.MonitorName, out var loop)) umpex.ump.Loop = loop;
        }

        /// <summary>
        /// Stops a known monitor that is inside its area: locally through OnStopLocal, or by asking
        /// the server, which on success hides the screen.
        /// </summary>
        public static void OnStop(string monitor, bool isLocal)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            if (!PlayersEx[monitor].Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }

            if (isLocal)
            {
                OnStopLocal(monitor);
                return;
            }

            var json = GetRequestData();
            json.AddField("monitor_name", monitor);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/stop",
                WebRequestManager.ReceiveType.Json,
                json,
                () =>
                {
                    var vo = MvMonitorStopContainer.GetResponse(
                        SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);
                },
                null
            );
            Debug.Log("STOPコマンドを送りました");
        }

        /// <summary>
        /// Server stop: detaches and releases the player when the monitor is known, and hides the
        /// screen for the id either way.
        /// </summary>
        public static void OnStopSync(string monitor)
        {
            Debug.Log("STOPコマンドを受け取りました");
            UMP_EX umpex = GetUMP_EX(monitor);
            if (umpex != null)
            {
                umpex.screen.Player = null;
                umpex.removePlayer();
            }

            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);

            Debug.Log("STOPしました");

        }

        /// <summary>
        /// Stops only on-demand entries and resets LocalPosition so that the next local play starts
        /// from the beginning.
        /// </summary>
        public static void OnStopLocal(string monitor)
        {
            Debug.Log("ローカルSTOP");

            UMP_EX umpex = PlayersEx[monitor];

            if (!umpex.OnDemand)
            {
                Debug.Log("無視されました");
                return;
            }
            umpex.LocalPosition = 0;

            umpex.screen.Player = null;
            umpex.removePlayer();

            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);

            Debug.Log("STOPしました");
        }

        /// <summary>
        /// JsonUtility target for server pushes; for play messages, pause_time carries the start
        /// position.
        /// </summary>
        private class RECV_DATA
        {
            public int event_id;
            public ulong room_id;
            public int status;

            public string monitor_name = string.Empty;

            public double start_time;
            public float pause_time;
            public float length;
            public long sync_time;
        }

        /// <summary>
        /// Drops messages meant for another event or room, then dispatches by status: 0 stops, 1
        /// plays from pause_time at sync_time, and 2 pauses; any other status is ignored.
        /// </summary>
        public static void ReceiveMessage(string json)
        {
            var data = JsonUtility.FromJson<RECV_DATA>(json);

            var roomInfo = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.JoinRoomInfo;
            var eventTicketInfo = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.eventTicketInfo;

            if (data.event_id != eventTicketInfo.eventId || data.room_id != roomInfo.roomId)
            {
                return;
            }

            switch (data.status)
            {
                case 0:
                    OnStopSync(data.monitor_name);
                    break;

                case 1:
                    OnPlaySync(data.monitor_name, data.pause_time, data.sync_time);
                    break;

                case 2:
                    OnPauseSync(data.monitor_name);
                    break;
            }
        }

        /// <summary>
        /// Releases every entry's player but keeps the entries in the registry.
        /// </summary>
        public static void Cleanup()
        {
            foreach (var umpEx in PlayersEx)
            {
                umpEx.Value.removePlayer();
            }
        }

        /// <summary>
        /// Runs the pending OnPlay request, if any, and clears it; nothing queued by OnPlay is
        /// played until this is called.
        /// </summary>
        public static void LateUpdate()
        {
            if (requestPlayInfo_ != null)
            {
                OnPlayCore(requestPlayInfo_.monitor, requestPlayInfo_.isLocal, requestPlayInfo_.force, requestPlayInfo_.sync);
                requestPlayInfo_ = null;
            }
        }

    }
}
