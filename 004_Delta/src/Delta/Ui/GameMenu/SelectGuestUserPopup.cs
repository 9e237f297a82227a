/*
 * Lets the user pick guests from their friend list. Initialize requests "friend/list". With
 * friends, it builds one row per friend and fills gridScroll; with none, it shows a notice whose
 * button closes this popup. A row's onCreate styles it as chosen and records it in
 * selectedUserDict when its uuid is among the preselected users. OnSelect toggles rows without any
 * limit. The limit is applied only in Decision, which shows a notice and stays open when too many
 * are chosen, or else hands the selection to the callback and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Network.WebRequest;
using System.Linq;
using Delta.Ui.Common;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Core.Language;

namespace Delta.Ui.GameMenu
{
	public class SelectGuestUserPopup : PopupBase
	{

		[SerializeField]
		private SelectGuestUserGridScrollView gridScroll;

		/// <summary>
		/// Keyed by characterUuid. It is filled both by onCreate for preselected friends and by
		/// clicks in OnSelect.
		/// </summary>
		private Dictionary<string,CharacterData> selectedUserDict = new Dictionary<string,CharacterData>();

		private Action<List<CharacterData>> OnFinishSelect = null;

		//選択できるキャラクターの最大数
		public int max_select = 0;

		public void Initialize(List<CharacterData> selectedUsers, int maxSelectNum, Action<List<CharacterData>> onFinishSelect = null)
		{
			if (gridScroll != null)
			{
				WebRequestManager.Instance.StartRequest("friend/list", WebRequestManager.ReceiveType.Json, FriendListContainer.GetRequestData(), () =>
				{
					

					var list = new List<SelectGuestUserGridScrollData>();
					//ここでフレンドリストを取得しに行く
					var res = FriendListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					if (res.__bas.result == "OK")
					{
						//ここでフレンド数だけエラーを吐く
						if(res.__dat.characterList.Length == 0)
						{
							PopupCommonOk popup =  (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
							popup.Initialize(
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_selectguestuserpopup_1_1"),
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_selectguestuserpopup_1_2"),
								()=>
								{
									Close();
								});
							return;
						}
						else
						{
							foreach (var tmp in res.__dat.characterList)
							{
								//フレンドの数だけ生成しているよ
								var data = new SelectGuestUserGridScrollData();
								data.info = new CharacterData();
								data.info = tmp;
								data.selectFunc = new Action<SelectGuestUserGridScrollData, NodeSelectGuestUser>(OnSelect);
								data.onCreate = (node) =>
								{
									//予め渡されてきたキャラクターに被っているものはスタイルを変更しておく
									foreach (var item in selectedUsers)
									{
										// Matching is by uuid, so the preselected CharacterData
										// objects, not the response's, are what get stored.
										if (tmp.characterUuid == item.characterUuid)
										{
											node.ChangeStyle(true);
											selectedUserDict.Add(item.characterUuid, item);
										}
									}
								};
								//tmpにフレンドの情報を代入している
								list.Add(data);
							}

							gridScroll.Initialize(
								list,
								0,
								GridScrollView<SelectGuestUserGridScrollCell, SelectGuestUserGridScrollData>.SpecifiedPositionType.FIT
							);
						}
					}
					else
					{
						// A non-OK result is only logged. The popup stays open with no rows.
						Debug.Log("FriendList Response Err");
					}
				});
				// Both fields are set synchronously, before the response arrives. They are set
				// only when gridScroll exists, so otherwise max_select stays 0.
				max_select = maxSelectNum;
				OnFinishSelect = onFinishSelect;
			}
		}

		public void OnSelect(SelectGuestUserGridScrollData data, NodeSelectGuestUser node)
		{
			string id = data.info.characterUuid;
			var item = data.info;
			if (selectedUserDict.ContainsKey(id))
			{
				selectedUserDict.Remove(id);
				node.ChangeStyle(false);
			}
			else
			{
				node.ChangeStyle(true);
				selectedUserDict.Add(id, item);
			}
		}

		public void Decision()
		{
			//max_selectを超えていたらここで弾く
			if (max_select < selectedUserDict.Count)
			{
				PopupCommonOk popup =  (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
				popup.Initialize(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_selectguestuserpopup_2_1"),
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_selectguestuserpopup_2_2",max_select));
				return;
			}
			if (OnFinishSelect != null)
			{
				var list = new List<CharacterData>();
				foreach (var item in selectedUserDict)
				{
					list.Add(item.Value);
				}
				OnFinishSelect.Invoke(list);
			}
			Close();
		}
	}
}
