/*
 * Emote menu whose Initialize starts a coroutine that waits for the emote master and requests the
 * user's emote list from the network once. It merges owned emotes with master data and seeds
 * bookmarks from the three saved shortcut IDs. It then fills the scroll view and closes itself.
 * Bookmark toggles from the scroll view edit mBookmarks, redraw the shortcut bar and mark the menu
 * as edited. Closing sends the shortcut update only when edited, waits for the close animation and
 * disables the footer emote button. Open resizes the panels whenever the camera mode changed since
 * the previous open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// エモートメニュー
	/// </summary>
	public class MenuEmote : MenuBase
	{
		/// <summary>閉じるボタン</summary>
		[SerializeField]
		private UiColliderCallbacker close;

		/// <summary>エモートを一覧は複数行複数列だよ</summary>
		[SerializeField]
		private EmoteScrollView mView = null;
		/// <summary>下のエモート一覧</summary>
		[SerializeField]
		private EmoteShortcutController mShortcutController = null;
		/// <summary>大判アニメーター</summary>
		[SerializeField]
		private Animator popupAnimator = null;

		/// <summary> カメラメニューサイズ: ノーマル / フォト </summary>
		[SerializeField]
		private Vector2 NormalSizeScale = Vector2.zero, NormalCellSizeScale = Vector2.zero, PhotoSizeScale = Vector2.zero, PhotoCellSizeScale = Vector2.zero;

		/// <summary>
		/// エモートデータ
		/// </summary>
		public List<EmoteData> emoteDatas
		{
			get
			{
				// Returns the live list; EmoteList swaps in a new instance each run, so a
				// reference taken earlier keeps the older contents.
				return emoteDatas_;
			}
		}

		private List<EmoteData> emoteDatas_ = new List<EmoteData>();

		/// <summary>編集中か</summary>
		private bool mIsEdit = false;

		/// <summary>エモート一覧を取得済みか</summary>
		private bool getEmoteListFlag_ = false;

		/// <summary>ブックマーク中のデータ</summary>
		List<EmoteData> mBookmarks = new List<EmoteData>();

		// カメラメニューの現在のモード (Normal or Photo)
		private CameraMode mode = CameraMode.None;

		/// <summary>
		/// メニュー用初期化関数。インスタンス化直後に呼ばれる。
		/// </summary>
		public override void Initialize(string option = null)
		{
			mIsEdit = false;
			getEmoteListFlag_ = false;
			close.Callback = () => {
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				Close();
			};
			// The coroutine always ends by closing the menu: at once when emotes are disabled,
			// otherwise after the list is built.
			StartCoroutine(GetEmoteData());
		}

		#region Open, Close

		/// <summary>
		/// メニュー遷移で表示された時に呼ばれる
		/// </summary>
		public override void Open()
		{
			base.Open();

			MainMenu.Instance.Bottom.OnClickDrawerOpen();

			// Sizes are reapplied only when the camera mode differs from the one used at the
			// previous open; mode starts as None, so the first Open applies them unless the
			// current mode is also None.
			if (mode != CameraModeManager.CurrentCameraMode)
			{
				mode = CameraModeManager.CurrentCameraMode;
				GameObject[] uis = GetMenuBaseObj();
				foreach (GameObject obj in uis)
				{
					RectTransform rect = obj.GetComponent<RectTransform>();
					if (rect)
					{
						if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
						{
							// Width comes from the x of the mode's scale vector and the bottom
							// offset from its y; the cell size is reset once for each panel that
							// has a RectTransform.
							rect.sizeDelta = new Vector2(PhotoSizeScale.x, rect.sizeDelta.y);
							rect.offsetMin = new Vector2(rect.offsetMin.x, PhotoSizeScale.y);
							mView.ReCellSizeSet(PhotoCellSizeScale);
						}
						else
						{
							rect.sizeDelta = new Vector2(NormalSizeScale.x, rect.sizeDelta.y);
							rect.offsetMin = new Vector2(rect.offsetMin.x, NormalSizeScale.y);
							mView.ReCellSizeSet(NormalCellSizeScale);
						}
					}
				}
			}

			// Runs on every Open, not only after a mode change.
			ScrollReset(mView.transform);

		}

		/// <summary>
		/// ウィンドウを閉じる
		/// </summary>
		public override void Close()
		{
			// A coroutine is used so the pending shortcut update and the close animation happen
			// before base.Close.
			StartCoroutine(CloseAsync());
		}

		private IEnumerator CloseAsync()
		{
			MainMenu.Instance.Bottom.OnClickDrawerClose();

			// Bookmark edits are sent only once, on close, and the flag is cleared so a repeated
			// close does not resend them.
			if (mIsEdit)
			{
				mShortcutController.DoUpdateAPI(); ;
				mIsEdit = false;
			}

			// ポップアウトアニメーション
			if (popupAnimator != null)
			{
				popupAnimator.Play("MenuWindow_PopUp_Close");
				// Yields at least one frame so the new state is active, then waits until
				// normalized time on layer 0 reaches 1.
				while (true)
				{
					yield return null;
					if (popupAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
					{
						break;
					}
				}
			}

			MainMenu.Instance.Bottom.SetButtonEnabled(HUDBottom.FooterType.Emote, false);
			base.Close();
		}
		#endregion

		#region イベントコールバック

		/// <summary>
		/// エモートデータを取得
		/// </summary>
		/// <returns></returns>
		private IEnumerator GetEmoteData() {

			// With emotes disabled in the config, the menu closes without loading anything.
			if (!AppConfig.Instance.EmoteEnabled) {
				this.Close();
				yield break;
			}

			//マスターは0番を取得
			while (!SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<EmoteMaster>().IsLoaded) {
				// Polls every frame until the emote master reports loaded.
				yield return null;
			}

			// The request is sent only when once is false; its callback builds the list directly.
			if (!Delta.Network.Container.EmoteList.once) {
				//element_idを取得
				Delta.Network.Container.EmoteList.Request((EmoteListResponse response)=> {
					EmoteList(response);
				});
			}
			// Waits until some response JSON is cached.
			while (Delta.Network.Container.EmoteList.jsonData == "") {
				yield return null;
			}

			// If the callback has not built the list yet, the cached JSON is parsed and built here
			// instead.
			if (!getEmoteListFlag_) {
				EmoteList(Delta.Network.Container.EmoteList.GetResponse(Delta.Network.Container.EmoteList.jsonData));
			}
		}


		/// <summary>
		/// エモートをブックマーク
		/// </summary>
		/// <param name="isBookmark">ブックマークしているか</param>
		/// <param name="emote">エモート</param>
		private bool OnBookmark(bool isBookmark, EmoteScrollData emote)
		{
			EmoteData addEmote = emote.mMaster;
			bool isChange = false;
			// Adding succeeds only if the emote is not bookmarked yet and fewer than ShortcutNum
			// are; e.g. with ShortcutNum 3 and three bookmarks a fourth add returns false.
			// Removing reports whether the emote was present.
			if (isBookmark)
			{
				// ブックマークするとき
				if(!IsMasterBookmark(addEmote) && mBookmarks.Count < mShortcutController.ShortcutNum)
				{
					mBookmarks.Add(addEmote);
					isChange = true;
				}
			}
			else
			{
				// はずすとき
				isChange = mBookmarks.Remove(addEmote);
			}

			if (isChange)
			{
				// The shortcut bar is redrawn from the whole list, and the edit flag makes Close
				// send the update.
				mShortcutController.SetAll(mBookmarks.ToArray());
				mIsEdit = true;
			}

			// The result tells the scroll view whether the toggle took effect.
			return isChange;
		}

		public void ShortcutUpdate() {
			mShortcutController.DoUpdateAPI();
		}

		private void OnIconClick(EmoteScrollData data)
		{
			mShortcutController.DoEmote(data.mMaster);
		}
		#endregion

		#region private関数
		/// <summary>
		/// ブックマーク済みか
		/// </summary>
		/// <param name="emote">エモート</param>
		/// <returns>済み：true, 未了：false</returns>
		private bool IsMasterBookmark(EmoteData emote)
		{
			return mBookmarks.Contains(emote);
		}

		/// <summary>
		/// 所持しているエモートとマスターのエモートをマージ
		/// </summary>
		private void EmoteList(EmoteListResponse response) {
			// Master emotes load only for the Delta project; otherwise the array stays empty, so
			// every Find below returns null and no bookmarks or entries are produced.
			EmoteData[] mEmotes = new EmoteData[0];
			if(AppConfig.projectId == AppConfig.ProjectId.Delta) {
				mEmotes = EmoteMasterData.Load(EmoteMasterData.DataType.Emote);
			}
			//マスターデータ
			List<EmoteUserInfo> myEmotes = new List<EmoteUserInfo>(response.__dat.userEmoteList);

			List<EmoteUserInfo> rejectlist = new List<EmoteUserInfo>();
			// Only entries for which DataCheck returns true go into rejectlist, which then
			// replaces myEmotes; for other projects it stays empty.
			for (int idx = 0; idx < myEmotes.Count; idx++)
			{
				if (AppConfig.projectId == AppConfig.ProjectId.Delta)
				{
					if (EmoteMasterData.DataCheck(myEmotes[idx].emoteId, EmoteMasterData.DataType.Emote))
					{
						rejectlist.Add(myEmotes[idx]);
					}
				}
			}
			myEmotes = rejectlist;

			// The saved shortcuts go to the user info manager before the shortcut bar is
			// initialized.
			SingletonMonoBehaviour<UserInfoManager>.Instance.SetMyEmoteData(response.__dat.shortcut);
			mShortcutController.Initialize();
			EmoteShortcutInfo shortcutInfo = response.__dat.shortcut;

			//登録済みデータ
			int[] shortcutTable = new int[] { shortcutInfo.shortcut1Id, shortcutInfo.shortcut2Id, shortcutInfo.shortcut3Id };

			// Saved slot IDs are matched to master emotes in slot order and an unmatched ID is
			// skipped, so later ones move up: IDs {5, 0, 8} with no emote 0 give bookmarks [5, 8].
			mBookmarks.Clear();
			for (int i = 0; i < shortcutTable.Length; i++)
			{
				int temp = i;
				EmoteData data = Array.Find(mEmotes, (EmoteData d) =>
				{ return shortcutTable[temp] == d.ID; });
				if (data != null)
				{
					mBookmarks.Add(data);
				}
			}

			List<EmoteScrollData> emoteScrollDatas = new List<EmoteScrollData>();
			emoteDatas_ = new List<EmoteData>();
			if(myEmotes != null)
			{
				foreach (EmoteUserInfo info in myEmotes)
				{
					EmoteData EmoteVer2 = Array.Find(mEmotes, (EmoteData d) =>
					{
						return d.ID == info.emoteId;
					});

					if(EmoteVer2 != null)
					{
						// isUsable is written onto the EmoteData object found in mEmotes.
						EmoteVer2.isUsable = info.isUsable;
						// These three bundle names are left out of the scroll view but still go
						// into emoteDatas_, so GetEmoteData still finds them.
						if (EmoteVer2.AssetBundleName != "emote_06" && EmoteVer2.AssetBundleName != "emote_07" && EmoteVer2.AssetBundleName != "emote_18") {
							emoteScrollDatas.Add(new EmoteScrollData(EmoteVer2, IsMasterBookmark(EmoteVer2)));
						}
						
						emoteDatas_.Add(EmoteVer2);
					}
				}
			}
			mView.Initialize(emoteScrollDatas);
			mView.OnBookmarkFunc = OnBookmark;
			mView.OnIconClickFunc = OnIconClick;
			// Set before closing so the pending check in GetEmoteData does not build the list a
			// second time.
			getEmoteListFlag_ = true;
			this.Close();
		}

		/// <summary>
		/// エモートデータを返します
		/// </summary>
		/// <returns></returns>
		public EmoteData GetEmoteData( string assetBundleName ) {
			// Returns the first emote with that bundle name, or null when none matches or the list
			// has not been built.
			EmoteData data = emoteDatas_.Find(x=> x.AssetBundleName == assetBundleName);
			return data;
		}

		#endregion
	}
}
