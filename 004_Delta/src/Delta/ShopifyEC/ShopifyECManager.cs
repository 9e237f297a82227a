/*
 * Keeps one request-state entry for each clicked shop gimmick object and turns a merchandise URL
 * into a URL that opens in a full-screen web view. CoolShopifyECGimmick finds or adds the object's
 * entry by reference and returns if a request for that object is pending. Otherwise it posts to
 * the "shop/url" endpoint, and the callback stores and opens the returned URL on an "OK" result or
 * shows a localized popup for any other non-empty result. While the player is in a room, Update
 * empties the list every 60 seconds, and WorldJoinSetUp empties it on joining a world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Network.Container;
using UnityEngine.Networking;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Ui.Common;

namespace Delta.ShopifyEC
{
	/// <summary>
	/// One entry exists per gimmick GameObject in the manager's list, matched by reference.
	/// </summary>
	[Serializable]
	public class ShopifyEcCoolGimmickElement
	{
		[Header("選択したShopifyECギミックオブジェクト")]
		public GameObject shopifyEcGimmickObj;

		[Header("URL取得APIの取得待ちフラグ")]
		public bool nowWaiting = false;

		[Header("生成されたURL ※空の場合はAPIで取る")]
		public string generatedURL = "";
	}

	public class ShopifyECManager : SingletonMonoBehaviour<ShopifyECManager>
	{
		/// <summary>
		/// The inspector value only governs the first countdown, because each expiry resets it to
		/// the 60-second constant.
		/// </summary>
		[Header("ShopifyECギミックリスト初期化間隔 ※暗号化URLに有効時間が存在する為")]
		[SerializeField] float gimmickListClearTime = GIMMICKLIST_CLEARTIME;//【時間による】ShopifyECギミックリスト初期化間隔 ※暗号化URLに有効時間が存在する為

		[Header("選択したShopifyECギミックのリスト ※設定不要")]
		[SerializeField] private List<ShopifyEcCoolGimmickElement> shopifyEcCoolGimmickList = new List<ShopifyEcCoolGimmickElement>();

		static readonly float GIMMICKLIST_CLEARTIME = 60.0f;

		private void Update()
		{
			if (!RoomInfoManager.Instance.IsEnteredRoom) return;  //部屋に入っていない場合有効にしない
			gimmickListClearTime -= Time.deltaTime;
			if (gimmickListClearTime <= 0)
			{
				// Clearing also discards pending flags, so a callback still in flight then writes
				// only to its detached entry.
				shopifyEcCoolGimmickList?.Clear();
				gimmickListClearTime = GIMMICKLIST_CLEARTIME;
			}
		}

		/// <summary>ワールド参加時初期化処理</summary>
		public void WorldJoinSetUp()
		{
			shopifyEcCoolGimmickList?.Clear();
		}

		public void CoolShopifyECGimmick(GameObject shopifyecObj, string merchandiseurl)
		{
			if (null == shopifyecObj || null == shopifyEcCoolGimmickList || string.IsNullOrEmpty(merchandiseurl))
			{
				return;
			}

			ShopifyEcCoolGimmickElement target = null;
			// Entries are matched by GameObject reference, and the first match wins.
			for (int i = 0; i < shopifyEcCoolGimmickList.Count; i++)
			{
				if (shopifyEcCoolGimmickList[i].shopifyEcGimmickObj == shopifyecObj)
				{
					target = shopifyEcCoolGimmickList[i];
					break;
				}
			}

			if (null == target)
			{
				target = new ShopifyEcCoolGimmickElement();
				target.shopifyEcGimmickObj = shopifyecObj;
				shopifyEcCoolGimmickList.Add(target);
			}

			// Limits each object to one request in flight, so activations during the wait are
			// dropped.
			if (target.nowWaiting)
			{
				return;
			}

			ShopifyECURLCreateAPICool(target, merchandiseurl);
		}

		private void ShopifyECURLCreateAPICool(ShopifyEcCoolGimmickElement segelement, string merchandiseurl)
		{
			if (null == segelement || string.IsNullOrEmpty(merchandiseurl))
			{
				return;
			}

			// Set before the request starts so that repeat calls are blocked until the callback
			// clears it.
			segelement.nowWaiting = true;
			BaseRequestData request = ShopifyEcInfoContainer.GetRequestData(merchandiseurl);
			SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.StartRequest("shop/url", Network.WebRequest.WebRequestManager.ReceiveType.Json, request, () =>
			{
				var response = ShopifyEcInfoContainer.GetResponse(Network.WebRequest.WebRequestManager.Instance.JsonText);
				// A null anywhere along the response chain yields an empty result.
				var result_ = response?.__bas?.result ?? "";

				if (!string.IsNullOrEmpty(result_) && result_ == "OK")
				{
					segelement.generatedURL = response.__dat.url;
					WebViweOpen(segelement.generatedURL);
				}
				else
				{
					// An empty result ends quietly with no popup.
					if (!string.IsNullOrEmpty(result_))
					{
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;
						popup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_shopifyecmanager1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_shopifyecmanager1_2"));
					}
				}
				// Reset in both branches so that the next activation can request again.
				segelement.nowWaiting = false;
			}, null);
		}

		private void WebViweOpen(string generatedurl)
		{
			if (string.IsNullOrEmpty(generatedurl))
			{
				return;
			}
			SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(generatedurl);
		}
	}
}
