/*
 * Displays one emote in a reusable grid scroll cell: UpdateData fills the name, bookmark toggle
 * and icon from the bound EmoteScrollData, and Update re-checks every frame whether the icon
 * button and toggle can be used. Clicks and toggle changes are not handled here; they are passed
 * to the delegates on the data object, which EmoteScrollView sets. The icon sprite is filled in
 * later, from an asset bundle load callback.
 */
using UnityEngine;
using NORMEREL.ReuseScroll;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;
using Delta.Device;

namespace Delta.Ui
{
    public class EmoteScrollCell : GridScrollCell<EmoteScrollData>
	{
		[SerializeField] private Delta.Ui.Common.UiColliderCallbacker mCollider;
		[SerializeField] private Image mIcon;
		[SerializeField] private Toggle mBookmerk = null;
		[SerializeField] private TextUILocalizer mName = null;
		private Coroutine mDoCoroutine = null;
		/// <summary>
		/// Runs every frame because the seated state can change at any time. It returns early when
		/// the move manager, the collider or the data is missing.
		/// </summary>
		void Update()
		{
			if (MoveManager.Instance == null)
			{
				return;
			}

			if (mCollider == null)
			{
				return;
			}

			if (data == null)
			{
				return;
			}

			// While seated, an emote not flagged isOnChair is always disabled; otherwise the
			// button follows isUsable.
			if (MoveManager.Instance.OnChair && !data.mMaster.isOnChair)
			{
				mCollider.ColliderButton.interactable = false;
			}
			else
			{
				mCollider.ColliderButton.interactable = data.mMaster.isUsable;
			}

			// The button state above is already applied before this early return, so a cell
			// without a bookmark toggle still updates its button.
			if (mBookmerk == null)
			{
				return;
			}

			// Only the seated case disables the toggle; unlike the button, it ignores isUsable.
			if (MoveManager.Instance.OnChair && !data.mMaster.isOnChair)
			{
				mBookmerk.interactable = false;
			}
			else
			{
				mBookmerk.interactable = true;
			}
		}
		private string mLoadedResource = string.Empty;
		/// <summary>
		/// Cells are recycled, so every listener and visible value is rebuilt here for the newly
		/// bound data.
		/// </summary>
		public override void UpdateData(int _index, EmoteScrollData _data)
		{
			base.UpdateData(_index, _data);

			var master = mData.mMaster;
			
			// Set without notifying, before the listener is re-added, so showing the stored state
			// does not call OnBookmark.
			mBookmerk?.SetIsOnWithoutNotify(data.mIsBookmark);
			// Clearing first stops listeners from piling up each time the cell is reused.
			mBookmerk?.onValueChanged.RemoveAllListeners();
			mBookmerk?.onValueChanged.AddListener(OnBookmark);
			mCollider.Initialize();
			mCollider.ButtonAction = OnIconClick;
			mName.text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(data.mMaster.Name);
			// The bookmark toggle is only shown for usable emotes.
			mBookmerk?.gameObject.SetActive(data.mMaster.isUsable);
			if (mCollider.ColliderButton)
			{
				mCollider.ColliderButton.interactable = data.mMaster.isUsable;
			}

			if (mLoadedResource != master.IconName && !string.IsNullOrEmpty(master.IconName))
			{
				// For this one icon name the method returns without loading anything, so the
				// sprite already on the cell stays.
				if (master.IconName == "karisamune")
				{
					return;
				}

				var path = string.Format("emote/{0}", master.AssetBundleName);
				// The lambda reads data when the load completes, not when it starts. Every loaded
				// key containing IconName is assigned in turn, so the last match wins.
				SingletonMonoBehaviour<Core.Asset_Bundle.AssetBundleManager>.Instance.StartLoadAssetBundlePackage(path, objDic =>
				{
					foreach (var kvp in objDic)
					{
						if (kvp.Key.Contains(data.mMaster.IconName))
						{
							mIcon.sprite = (Sprite)kvp.Value;
						}
					}
				});
			}
		}
		/// <summary>
		/// お気に入りにされたとき
		/// </summary>
		public void OnBookmark(bool isOn)
		{
			// A missing handler leaves the toggle as clicked. If the handler returns false, the
			// toggle is set back to the opposite of isOn, without notifying.
			if (mData.BookmerkEvent != null && !mData.BookmerkEvent(mIndex, mData))
			{
				mBookmerk?.SetIsOnWithoutNotify(!isOn);
			}
		}

		public void OnIconClick(UiColliderBase _ui)
		{
			mData.ClickEvent?.Invoke(mIndex, mData);
		}
	}
}
