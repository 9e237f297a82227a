/*
 * Shows who is connected to the private voice chat and lets the user leave it or open a member's
 * profile. CreateMenu rebuilds the whole grid each time: it clears the old list, and if the voice
 * chat manager reports Connected, it builds one node per engine member whose room user info can be
 * found. When not connected it shows an empty grid and the notice, and disables the leave button.
 * Callers can request a rebuild through UpdateList, which runs it after a short delay.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core;
using Delta.Core.Utility;
using NORMEREL.ReuseScroll;

using Delta.Network;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.Common;
using Newtonsoft.Json;

using Delta.Core.Language;
using Delta.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Network.RealTime;

namespace Delta.Ui.GameMenu
{
public class PrivateVoiceChatUserList : MenuBase
{
	[SerializeField]
	private Text roomName = null;

	[SerializeField]
	private Text roomJoinNumInfo = null;
	[SerializeField]
	private Button buttonLeave = null;

	[SerializeField]
	private Text notice = null;

	[SerializeField]
	private ProfileSmallGridScrollView gridScroll = null;

	private void Start() 
	{ 
		// The title comes from localized UI text once, at Start, and is not refreshed when the
		// menu is rebuilt.
		roomName.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_xxxx");
	}

	public override void Initialize(string option = null)
	{
		CreateMenu();
	}

	private void OnEnable()
	{
		// Initialize and OnEnable both rebuild the list, so opening the menu can build it twice;
		// CreateMenu clears the grid first, so no rows are duplicated.
		CreateMenu();
	}

	private void OnDisable()
	{
	}

	public override void Close()
	{
		ClearData();
	}

	public void UpdateList()
	{
		// Unity cannot start a coroutine on an inactive object, so a hidden menu skips the refresh
		// and relies on OnEnable to rebuild when shown again; the 0.5 second wait comes before the
		// rebuild.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DelayInvoke(() => { CreateMenu(); }, 0.5f));
		}
	}

	private void CreateHeader()
	{
		if (roomJoinNumInfo != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null)
		{
			roomJoinNumInfo.text = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomJoinNum.ToString()
				+ "／"
				+ SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomJoinMaxNum.ToString();
		}
	}

	private IEnumerator DelayInvoke(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);

		action.Invoke();
	}

	/// <summary>
	/// Each call starts from an empty node list, so the grid always shows the state at call time
	/// and rows never pile up.
	/// </summary>
	private void CreateMenu()
	{
		ClearData();

		List<ProfileSmallGridScrollData> nodeList = new List<ProfileSmallGridScrollData>();

		// PVCに繋がっていたらPVCのユーザーを繋がっていなかったら何も表示しない
		if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
		{
			notice.gameObject.SetActive(false);
			buttonLeave.interactable = true;

			cyvevik.MMVVEngine engine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(
			 MMVVServiceManager.ConnectionType.PrivateWorld);

			if (engine != null)
			{
				// A member is shown only if RoomInfoManager can map its appUserIntId to a
				// RoomUserinfo; members without one are left out of the grid and of the count.
				foreach (cyvevik.RoomMember member in engine.members)
				{
					RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(member.appUserIntId);
					if (roomUserinfo != null)
					{
						ProfileSmallGridScrollData nodeData = new ProfileSmallGridScrollData();
						nodeData.uiInfo = new NodeProfileSmall.ProfileInfo();
						nodeData.uiInfo.name = roomUserinfo.name;
						nodeData.uiInfo.uuId = roomUserinfo.characterUuid;
						nodeData.uiInfo.isOfficial = false;
						nodeData.uiInfo.isOnline = false;
						// Every row routes taps to OnSelect, which opens the profile for that
						// row's character uuid.
						nodeData.selectFunc = OnSelect;

						nodeList.Add(nodeData);
					}
				}
			}
		}
		else
		{
			buttonLeave.interactable = false;
			notice.gameObject.SetActive(true);
		}

		if (gridScroll != null)
		{
			gridScroll.Initialize(nodeList, 0, GridScrollView<ProfileSmallGridScrollCell,ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
		}

		// The header shows the number of rows actually built over a fixed maximum of 10, and is
		// written only when room info exists; with two listed members it reads "2／10".
		int roomJoinMaxNum = 10;

		if (roomJoinNumInfo != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null)
		{
			//EX.0369
			roomJoinNumInfo.text = String.Format("{0}／{1}",nodeList.Count, roomJoinMaxNum);
		}
	}
	
	private void ClearData()
	{
		if (gridScroll != null)
		{
			gridScroll.ClearListView();
		}
	}

	public void OnSelect(ProfileSmallGridScrollData data)
	{
		// A row without a character uuid has no profile to show, so the tap is ignored.
		if (string.IsNullOrEmpty(data.uiInfo.uuId))
		{
			return;
		}
		
		// プロフィール
		ProfilePopup p = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false) as ProfilePopup;
		p.Initialize(data.uiInfo.uuId, ProfilePopup.Mode.Normal);
	}

	public void OnClickLeave()
    {
		SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendLeave();
	}
}

}
