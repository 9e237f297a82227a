/*
 * A collider button whose inspector-chosen State selects which method of the current room-creation
 * popup runs when it is pressed. BtAction fetches the popup from PopupManager and returns if there
 * is none. It then switches on the state and forwards to the popup method of the same name, so
 * adding an action means adding an enum member, a case and a matching popup method. None logs a
 * warning that includes the button's name, so an unconfigured button can be found.
 */
using UnityEngine;

using Delta.Ui.GameMenu;
using Delta.Ui.Common;

//--------------------------------------------------
// 入室前確認ポップアップボタンクラス
//--------------------------------------------------
public class UiColliderRoomCreatePopup : UiColliderButton
{
    /// <summary>
    /// Unity stores enum fields as their numbers, so inserting or reordering members changes the
    /// state already chosen on existing buttons.
    /// </summary>
    public enum State
    {
        None = 0,
        Close,                  // 閉じる
        Decision,               // ポップアップを消して、OKボタンのコールバック
        Cancel,                 // ポップアップを消して、キャンセルボタンのコールバック
        ShowDetail,             // 詳細表示
        SelectWorld,            // 選択
        AddGuest,               // ゲスト追加追加

        OpenFixedPhraseList,    // 定型文リストを開く
        EasyCreatePrivateRoom,  // 他人乱入不可を開く
        EasyCreatePublicRoom,
        NormalCreateRoom,
        SelectPublicStartTime,  // 公開時間を開く
        SelectTicketLotteryResultTime,  // チケット引換券抽選結果公開時間を開く
        SelectCategory,         // カテゴリを開く
        SwitchSettingUseTicket, // チケットか無料の有無を切り替える

        /// <summary>
        /// One value covers turning ticket-voucher use both on and off.
        /// </summary>
        SwitchSettingUseTicketLottery,  // チケット引換券を使用する場合のOFF, チケット引換券を使用する場合のON

        SelectAvatar,           // アバタータイプを開く

        /// <summary>
        /// MAX equals the number of states before it and has no case in BtAction.
        /// </summary>
        MAX
    }

    /// <summary>
    /// Defaults to None until set in the inspector.
    /// </summary>
    [SerializeField]
    private State buttonState;


    // ボタンのコールバック登録
    protected override void BtAction()
    {
        // This assumes the popup returned is a RoomCreatePopupBase. A null popup returns quietly,
        // but a popup of another type makes the explicit cast throw.
        RoomCreatePopupBase popup = (RoomCreatePopupBase)PopupManager.Instance.GetPopup();
        if (popup == null)
            return;

        switch (this.buttonState)
        {
            case State.None:
                {
                    // The button's name is included so the unconfigured object can be found in the
                    // scene.
                    Debug.LogWarning("Not Set Button State : " + this.name);
                    break;
                }
            case State.Close:
                {
                    popup.Close();
                    break;
                }
            case State.ShowDetail:
                {
                    popup.ShowDetail();
                    break;
                }
            case State.SelectWorld:
                {
                    popup.SelectWorld();
                    break;
                }
            case State.AddGuest:
                {
                    popup.AddGuest();
                    break;
                }
            case State.OpenFixedPhraseList:
                {
                    popup.OpenFixedPhraseList();
                    break;
                }
            case State.EasyCreatePrivateRoom:
                {
                    popup.EasyCreatePrivateRoom();
                    break;
                }
            case State.EasyCreatePublicRoom:
                {
                    popup.EasyCreatePublicRoom();
                    break;
                }
            case State.NormalCreateRoom:
                {
                    popup.NormalCreateRoom();
                    break;
                }
            case State.SelectPublicStartTime:
                {
                    popup.SelectPublicStartTime();
                    break;
                }
            case State.SelectTicketLotteryResultTime:
                {
                    popup.SelectTicketLotteryResultTime();
                    break;
                }

            case State.SelectCategory:
                {
                    popup.SelectCategory();
                    break;
                }
            case State.SwitchSettingUseTicket:
                {
                    popup.SwitchSettingUseTicket();
                    break;
                }
            case State.SwitchSettingUseTicketLottery:
                {
                    popup.SwitchSettingUseTicketLottery();
                    break;
                }
            case State.SelectAvatar:
                {
                    popup.SelectAvatar();
                    break;
                }
        }
    }
}
