/*
 * A clickable collider on another player that runs the action chosen by its serialized state. A
 * click sets IsClick and goes through the base class, which is expected to reach BtAction.
 * BtAction opens or closes that player's profile, opens the profile popup, or connects or
 * disconnects private voice chat through SimpleOtherPlayerController.
 */
using UnityEngine;

using Delta.Network;
using Delta.Ui.Common;
using Delta.Ui.World.Profile;
using NORMEREL.Server.UserData.GameScoreManager;
using Valve.Newtonsoft.Json.Linq;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{


public class UiColliderOtherPlayer : UiColliderButton 
{
	[SerializeField]
	private MunObjSync		mun = null;
    

    /// <summary>
    /// ConnectPVC and DisConnectPVC take the implicit values 5 and 6. Unity stores enum fields as
    /// these numbers, so inserting or reordering members changes what existing objects run.
    /// </summary>
    public enum State
    {
        None = 0,
        Open = 1,
        Close = 2,
        Profile = 3, //EX.0369
        UseGift = 4,//EX.0361
        ConnectPVC,
        DisConnectPVC,
    }
    [SerializeField]
    private State buttonState;
    public State ButtonState { get { return buttonState; } }

    [SerializeField]
    SimpleOtherPlayerController simpleOtherPlayerController;

    //---------------overrideMethod-------------
    public override void ButtonAction_on()
	{
    }
	public override void ButtonAction_stay()
	{
    }
	public override void ButtonAction_release()
	{
    }
	/// <summary>
	/// IsClick is set before the base call, so any logic inside it already sees the click.
	/// </summary>
	public override void ButtonAction_play(Transform t = null)
	{
        IsClick = true;
		base.ButtonAction_play(t);
	}

	protected override void BtAction () 
	{
        switch (buttonState)
        {
            case State.Open:
                // アクションプレイヤー
				MunObjSync munObjSync = mun.GetComponent<MunObjSync>();
                if (munObjSync)
                {
					MainMenu.Instance.PileUp.OpenPileSimpleOtherPlayerTargetObj(munObjSync);
				} 

                // The large profile opens only for objects that also carry an OtherPlayer
                // component, using the synced CharacterID.
                if (mun.GetComponent<OtherPlayer>())
                {
                    SingletonMonoBehaviour<OtherUserProfile>.Instance.OpenProfile(munObjSync.CharacterID);
                }
                break;
            case State.Close:
                SingletonMonoBehaviour<OtherUserProfile>.Instance.CloseProfile();
                break;
            case State.Profile:
                //EX.0369追加
                ProfilePopup p = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false) as ProfilePopup;
                // The uuid comes from simpleOtherPlayerController, not from mun, so this state
                // needs that reference assigned.
                p.Initialize(simpleOtherPlayerController.GetCharcterUUID(), ProfilePopup.Mode.Normal);                
                break;
            case State.ConnectPVC:
                // The null-conditional call makes these states do nothing when no controller is
                // assigned.
                simpleOtherPlayerController?.SetConnectPVC();
                var disableId = simpleOtherPlayerController?.GetRealTimeUserID();


                break;


            case State.DisConnectPVC:
                simpleOtherPlayerController?.SetDisConnectPVC();
                break;
            //EX.0361 使用ギフト情報
            case State.UseGift:

                break;

            case State.None:
            default:
                break;
        }
    }
}

}
