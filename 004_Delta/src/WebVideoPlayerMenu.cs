/*
 * Builds and drives the 2D control menu for a web video player that sits under a monitor object.
 * CreateWebPlayerMenu instantiates the prefab under the player, and Initialize must be called
 * next. Initialize stores the monitor name and flags, points each button's trigger and action at
 * the parent object, wires the UI callbacks and starts closed. SetVideoPlayer2DUI opens the menu
 * for users allowed to operate the player; for anyone else it closes the menu and tries
 * fullscreen. Every frame, Update closes the menu when it is out of range or in edit mode,
 * refreshes the buttons while open and leaves fullscreen once playback ends.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Ui.World;
using Delta.Core.Utility;
using RenderHeads.Media.AVProVideo;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Common.Constant;
using Delta.VtClient.Gimmick;
using Delta.Ui.Common;
using Delta.Avatar;
using Delta.Network.Container;

public class WebVideoPlayerMenu : MonoBehaviour
{
    public enum ButtonType
    {
        Play,
        Stop,
        Pause,
        Close,
        FullScreen
    }

    /// <summary>
    /// Entries are indexed by ButtonType. Each one needs an IW_Trigger and a child
    /// IW_GimmickAction_WebVideoPlayer for Initialize, and Play, Stop and Pause read an
    /// IW_GimmickBase from their entry.
    /// </summary>
    [SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(ButtonType))]
    private GameObject[] playerMenuButtons_ = default;

    /// <summary>
    /// Item0 : Play<br/>
    /// Item1 : Stop<br/>
    /// Item2 : Pause
    /// item3 : Close
    /// </summary>
    [SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(ButtonType))]
    private UiColliderCallbacker[] uis = default;
    // プレイヤーがビデオのプレイヤーを表示する時のUI
    [SerializeField] private GameObject VideoPlayerUI = default;
    /// <summary>
    /// The monitor name is the key into VideoSelector.PlayersEx used by FullScreen,
    /// CheckAvailableButtons and SetVideoPlayer2DUI.
    /// </summary>
    private string monitorName_ = "";
    public string monitorName { get { return monitorName_; } }

    // ビデオプレイヤーが同期を取っているかどうか
    private bool isVideoSync_ = false;
    public bool IsVideoSync { get { return isVideoSync_; } }

    /// <summary>
    /// For live videos CheckAvailableButtons never shows the pause button.
    /// </summary>
    private bool isMovieLive_ = false;

    // ボタンのチェックが必要かどうか
    private bool isButtonCheck = false;

    // 共有対象のオブジェクト
    private GameObject shareTargetObj = null;

    // 親のビデオパネル
    private IW_Thumbnail parentThumbnail_ = null;
    public IW_Thumbnail GetParentThumbnail { get { return parentThumbnail_; } }

    // 親のビデオプレイヤー
    private IW_WebVideoPlayer parentVideoPlayer_ = null;
    public IW_WebVideoPlayer GetParentVideoPlayer { get { return parentVideoPlayer_; } }

    /// <summary>
    /// インスタンス作成処理.
    /// </summary>
    /// <param name="parent">親オブジェクト</param>
    /// <returns>プレイヤーメニューのインスタンス.</returns>
    public static WebVideoPlayerMenu CreateWebPlayerMenu(Transform parent)
    {
        var go = (GameObject)Instantiate(Resources.Load("Prefab/ShareContent/WebVideoPlayerMenu"), parent.position, parent.rotation);
        go.transform.SetParent(parent);

        return go.GetComponent<WebVideoPlayerMenu>();
    }

    public void Initialize(string name, bool isSync, bool isMovieLive)
    {
        monitorName_ = name;
        isVideoSync_ = isSync;
        isMovieLive_ = isMovieLive;
        // The parent's IW_Thumbnail and IW_WebVideoPlayer are the arguments Update and
        // SetVideoPlayer2DUI pass to the distance check.
        parentThumbnail_ = transform.parent.GetComponent<IW_Thumbnail>();
        parentVideoPlayer_ = transform.parent.GetComponent<IW_WebVideoPlayer>();

        shareTargetObj = transform.parent.gameObject;
        foreach (var button in playerMenuButtons_)
        {
            var trigger = button.GetComponent<IW_Trigger>();

            // Synced players broadcast button actions to everyone; unsynced ones run them
            // privately.
            if(isVideoSync_)
            { trigger.SetCastType(IW_CastType.Broadcast); }
            else
            { trigger.SetCastType(IW_CastType.Private); }

            var action = button.GetComponentInChildren<IW_GimmickAction_WebVideoPlayer>();
            // Clearing the receivers first makes each action target only this player's object,
            // even if the prefab came with other receivers.
            action.GetReceiver().Clear();
            action.AddReceiver(shareTargetObj);
        }

        foreach (var ui in uis)
        {
            ui.ClearCallback();
        }

        // uis needs at least five entries in ButtonType order, with index 4 being FullScreen.
        uis[0].Callback = () => Play();
        uis[1].Callback = () => Stop();
        uis[2].Callback = () => Pause();
        uis[3].Callback = () => Close();
        uis[4].Callback = () => FullScreen();

        // Initialize ends with the menu closed and per-frame button checks off.
        Close();
    }

    private void Update()
    {
        // This runs every frame, so the menu closes as soon as the user is out of range or gimmick
        // edit mode is on.
        if (!IW_BridgeGimmick.instance.CheckVideoPalyer2DUIDisplayDistance(parentThumbnail_, parentVideoPlayer_)
            || SingletonMonoBehaviour<Delta.Ui.GameMenu.ShareContent.ShareContentManager>.Instance.isGimmickEditMode)
        {
            Close();
        }

        if (isButtonCheck)
        { CheckAvailableButtons(); }

        // The fullscreen check runs every frame, whether the menu is open or not.
        ExitFullScreen();
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// ビデオプレイヤーのUIをセットする
    /// プレイヤーのユーザ情報を見て
    /// </summary>
    public void SetVideoPlayer2DUI()
    {
        // 操作できる権限があるかどうか
        if (CheckOperationPermissionOfVideoPlayer())
        {
            // Out of range only shows a toast; the menu still opens, and Update closes it again on
            // the next frame while the user stays out of range.
            if (!IW_BridgeGimmick.instance.CheckVideoPalyer2DUIDisplayDistance(parentThumbnail_, parentVideoPlayer_))
            {
                SingletonMonoBehaviour<Delta.Ui.Common.ToastMessageManager>.Instance.Show($"動画再生範囲外です。\n操作するには動画パネルに近づいて、再度パネルをクリックして下さい。", 3);
            }

            Open();
            return;
        }

        // プレイヤー以外の人がUI表示を操作できるか（お客さんはスタッフでない限りできない）
        string characterUUID = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
        var staffGrade = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffGradeId(characterUUID);
        // Only staff grades get the no-permission toast, and only when the monitor has no media
        // player. Every user who reaches this point then has the menu closed and fullscreen
        // attempted.
        switch (staffGrade)
        {
            case StaffInfo.GradeId.Exhibitor:
            case StaffInfo.GradeId.Staff:
            case StaffInfo.GradeId.Owner:
            case StaffInfo.GradeId.Master:
                if (VideoSelector.PlayersEx[monitorName_].screen.Player == null)
                {
                    SingletonMonoBehaviour<ToastMessageManager>.Instance.Show("動画プレイヤーの操作権限がありません。\n操作をするには運営へ連絡し、エリア詳細ページの［プレイヤーメニュー操作権限］にメールアドレスを設定してください。", 7.0f);
                }
                break;
        }

        Close();
        FullScreen();
    }

    /// <summary>
    /// プレイヤーがメニューから再生ボタンを押した時
    /// </summary>
    private void Play()
    {
        // Stop and Pause follow the same pattern: they hand the matching button's gimmick to
        // IW_BridgeGimmick, which runs the action.
        IW_GimmickBase action = playerMenuButtons_[(int)ButtonType.Play].GetComponent<IW_GimmickBase>();
        IW_BridgeGimmick.instance.SetWebVideoPlayerAction(action);
    }

    /// <summary>
    /// プレイヤーがメニューから停止ボタンを押した時
    /// </summary>
    private void Stop()
    {
        IW_GimmickBase action = playerMenuButtons_[(int)ButtonType.Stop].GetComponent<IW_GimmickBase>();
        IW_BridgeGimmick.instance.SetWebVideoPlayerAction(action);
    }

    /// <summary>
    /// プレイヤーがメニューから一時停止ボタンを押した時
    /// </summary>
    private void Pause()
    {
        IW_GimmickBase action = playerMenuButtons_[(int)ButtonType.Pause].GetComponent<IW_GimmickBase>();
        IW_BridgeGimmick.instance.SetWebVideoPlayerAction(action);
    }

    /// <summary>
    /// プレイヤーがメニューから全画面表示にを押した時
    /// </summary>
    private void FullScreen()
    {
        UMP_EX ump = VideoSelector.PlayersEx[monitorName_];
        // Fullscreen starts only when a media player exists and is playing or paused; otherwise
        // the call does nothing.
        if (ump.screen.Player != null)
        {
            if (ump.screen.Player.Control.IsPlaying() || ump.screen.Player.Control.IsPaused())
            {
                VideoSelector.FullScreen(monitorName_, true, parentVideoPlayer_.DisableProgressBar);
            }
        }
        
    }

    private void ExitFullScreen()
    {
        if(VideoSelector.fullsizeScreen)
        {
            MediaPlayer mediaPlayer = VideoSelector.fullsizeScreen.GetComponentInChildren<DisplayUGUI>().Player;
            // Fullscreen ends when the display has no player or control, or when VideoSelector
            // reports that playback has finished.
            if(mediaPlayer != null && mediaPlayer.Control != null)
            {
                // 再生終了していたらExitFullscreenする
                if(VideoSelector.IsFinished(mediaPlayer))
                { VideoSelector.ExitFullScreen(); }
            }
            else
            { VideoSelector.ExitFullScreen(); }
        }
    }

    /// <summary>
    /// ボタンが使用可能かどうか
    /// </summary>
    private void CheckAvailableButtons()
    {
        UnityEngine.UI.Button playButton = uis[(int)ButtonType.Play].GetComponent<UnityEngine.UI.Button>();
        UnityEngine.UI.Button pauseButton = uis[(int)ButtonType.Pause].GetComponent<UnityEngine.UI.Button>();
        UnityEngine.UI.Button fullScreenButton = uis[(int)ButtonType.FullScreen].GetComponent<UnityEngine.UI.Button>();

        if (VideoSelector.PlayersEx.ContainsKey(monitorName_))
        {
            var player = VideoSelector.PlayersEx[monitorName_];
            // 停止中かどうか

            var isStop = player.screen.Player != null;

            var isPlaying  = player.screen.Player == null ? false : player.screen.Player.Control.IsPlaying();

            fullScreenButton.interactable = isStop;
            // Visibility changes only when the play button's state is out of step. A non-live
            // video that is playing hides play and shows pause; a live video that is playing hides
            // both.
            if (playButton.gameObject.activeSelf != !isPlaying)
            {
                playButton.gameObject.SetActive(!isPlaying);
                pauseButton.gameObject.SetActive(!isMovieLive_ && isPlaying);
            }
        }
    }

    /// <summary>
    /// Menuを開く
    /// </summary>
    private void Open()
    {
        // アクティブ状態かどうか
        if (!VideoPlayerUI.activeInHierarchy)
        {
            VideoPlayerUI.SetActive(true);

            // 決定されたら枠を回す
            Outline outline = shareTargetObj.GetComponent<Outline>() ?? shareTargetObj.AddComponent<Outline>();
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.OutlineColor = Color.red;
            outline.OutlineWidth = 5;
            outline.IsDestroy = false;
        }
        // Open always shows play and hides pause. Turning isButtonCheck on lets the next Update
        // correct this if the video is already playing.
        isButtonCheck = true;
        uis[(int)ButtonType.Play].gameObject.SetActive(true);
        uis[(int)ButtonType.Pause].gameObject.SetActive(false);
    }

    /// <summary>
    /// Menuを閉じる
    /// </summary>
    public void Close()
    {
        // アクティブ状態かどうか
        if (VideoPlayerUI.activeSelf)
        {
            // パネルを閉じる
            VideoPlayerUI.SetActive(false);
            // This removes the outline that Open put on the shared object.
            Destroy(shareTargetObj.GetComponent<Outline>());
        }
        isButtonCheck = false;
    }

    /// <summary>
    /// ビデオプレイヤーを操作できる権限があるかのチェック処理.
    /// </summary>
    /// <returns></returns>
    private bool CheckOperationPermissionOfVideoPlayer()
    {
        bool b;
        // Unsynced players can always be operated. Synced ones require RoomInfoManager to list the
        // user's character UUID as player-menu control staff.
        if (isVideoSync_)
        {
            string characterUUID = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsPlayerMenuControlStaff(characterUUID))
            {
                b = true;
            }
            else
            {
                b = false;
            }
        }
        else
        {
            b = true;
        }
        return b;
    }
}
