/*
 * Profile-editing popup: Initialize places the avatar loading indicator over the render-texture
 * image, and Decision and Cancel both simply close the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Cysharp.Threading.Tasks;
using Delta.Ui.Common.Loading;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;



namespace Delta.Ui.GameMenu
{
	public class PopupEditProfile : PopupBase
	{
        [SerializeField] private RawImage avatarRenderTexture;

		public async void Initialize()
		{
			var testInfo = UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo;

			// Skipped when the render texture is not assigned, leaving the loading indicator where
			// it was.
			if (avatarRenderTexture != null)
			{
				LoadManager.SetAvatarLoadIconPos(avatarRenderTexture.transform.position);
			}
		}

		public void ChangeAvatar()
		{
        }

        public void Decision()
		{
            Close();
        }

		public void Cancel()
		{
			Close();
		}

		private void OnDisable()
		{


		}
	}
}
