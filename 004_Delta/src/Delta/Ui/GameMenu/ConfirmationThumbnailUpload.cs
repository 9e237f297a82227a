/*
 * Shows a preview of a thumbnail image and, once the user confirms, uploads it for the logged-in
 * character. Initialize stores the bytes and an optional callback and builds a 512-by-512 preview
 * sprite; if the array is empty, it closes straight away instead. Decision sends the stored bytes
 * to "thumbnail/upload". An "OK" result opens a notice whose button runs SuccesClose, which drops
 * the character's cached thumbnail, runs the callback and closes. Any other result closes this
 * popup and shows an API error. Disabling the component clears the bytes, so Decision only has
 * data while the popup stays active.
 */
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Network.Thumbnail;

namespace Delta.Ui.GameMenu
{
	public class ConfirmationThumbnailUpload: PopupBase
	{
		[SerializeField]
		private Image thumbnailImage = null;

		private byte[] thumbnailData = null;

		private const float WH_SIZE = 512f;

		private Action closeAction = null;

		public void Initialize(byte[] bytes, Action action = null)
		{
			closeAction = action;

			//サムネイルデータが指定されていたら
			if (bytes.Length != 0)
			{
				//デフォルトのサムネイルのバイトデータが代入されないように判定を入れておく
				thumbnailData = bytes;

				//サムネイル送信前に表示させる用のテクスチャを作成
				Texture2D tex = new Texture2D(0, 0);
				// LoadImage replaces the 0×0 placeholder size with the decoded image's own width
				// and height, so the sprite rect below covers the whole picture.
				tex.LoadImage(bytes);

				//横幅と縦幅を512に変更してスプライトとして代入
				thumbnailImage.rectTransform.sizeDelta = new Vector2(WH_SIZE, WH_SIZE);
				// The source rect spans the full texture whatever its size, and the fixed 512
				// sizeDelta set just above scales it into a square frame.
				thumbnailImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
			}
			//デフォルトのサムネイルが指定されていたらポップアップは表示させない
			else
			{
				Close();
			}
		}

		public void Decision()
		{
			var req = ThumbnailUploadContainer.GetRequestData(4, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, thumbnailData);
			WebRequestManager.Instance.StartRequest("thumbnail/upload", WebRequestManager.ReceiveType.Json, req, async () =>
			{
				var res = ThumbnailUploadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
				if (res.__bas.result == "OK")
				{
					PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
					
					popup.Initialize(
						Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_confirmationthumbnailupload_1_1"),
						Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_confirmationthumbnailupload_1_2"),
						SuccesClose);
				}
				else
				{
					Close();
					ErrorPopup.CreateTypeAPI(res.__err.errMsg, res.__err.errCode);
					Debug.Log("Thumbnail Upload Response Err");
				}
			});
		}

		private void OnDisable()
		{
			thumbnailData = null;
		}

		//サムネイルの送信が成功した時に走る
		private void SuccesClose()
		{
			// This uses the same characterUuid that Decision uploaded for, so the cache entry
			// dropped is the one the new image replaces.
			ThumbnailManager.Instance.TryUnloadCache(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, false);
			closeAction?.Invoke();
			Close();
		}
	}
}
