/*
 * Profile menu that, in Initialize, asks the user info manager for profile data and appends a user
 * section and a room section to the profile label. The user section shows name, account token,
 * device and character UUIDs, profile text, and paid and free points. The room section shows the
 * joined room's name, ID, binary code, character UUID, and current and maximum member counts. The
 * scroll view then goes to the top, the collider area is sized to the label and initialized, and
 * the object is activated.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// マイプロフィールメニュー
	/// </summary>
	public class MenuMyProfile : MenuBase
	{
		/// <summary>プロフィール表示用テキスト</summary>
		[SerializeField]
		private Text myProfileText;
		/// <summary>スクロール範囲</summary>
		[SerializeField]
		private ScrollRect scrollRect;
		/// <summary>ui範囲</summary>
		[SerializeField]
		private UiColliderBase ui;

		private MyProfileData myProfileData;

		private string subTitle = "マイプロフィール";

		/// <summary>
		/// メニュー用初期化関数。インスタンス化直後に呼ばれる。
		/// </summary>
		public override void Initialize(string option = null)
		{

			SingletonMonoBehaviour<UserInfoManager>.Instance.GetMyProfileData();
			// The field is read straight after the request, so the text shows whatever
			// myProfileData holds at this moment.
			myProfileData = SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData;

			string userInfo = "";
			userInfo += "【ユーザー情報】--------------------------------------------------------------------------------------------------------";
			userInfo += ("\nユーザー名 : " + myProfileData.accountName);
			userInfo += "\n\nアカウントトークン : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accountToken;
			userInfo += ("\nデバイスUUID : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.uuid);
			userInfo += ("\nキャラクタUUID" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
			userInfo += ("\n【プロフィール】\n" + myProfileData.accountProfile);
            userInfo += "\n【所持ポイント】";
            userInfo += "\nAccount PayPoint : " + myProfileData.payPoint.ToString();
            userInfo += "\nAccount FreePoint : " + myProfileData.freePoint.ToString();
			userInfo += "\n----------------------------------------------------------------------------------------------------------------------------------";
			// Appends with +=, so earlier label text stays in front, and calling Initialize again
			// adds both sections a second time.
			myProfileText.text += userInfo;

            string worldInfo = "\n";
            worldInfo += "【ルーム情報】------------------------------------------------------------------------------------------------------------";
            worldInfo += ("\n部屋名 : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);
            worldInfo += ("\nTradeWorldId : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString());
            worldInfo += ("\nWorld binaryCode : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.binaryCode);
            worldInfo += ("\nWorld characterId" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.character.characterUuid);
            worldInfo += ("\n現在の参加人数 : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomJoinNum.ToString());
			worldInfo += ("\n最大参加人数 : " + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomJoinMaxNum.ToString());
			worldInfo += "\n------------------------------------------------------------------------------------------------------------------------";
			myProfileText.text += worldInfo;

			// A normalized vertical position of 1 is the top of the scroll range.
			scrollRect.verticalNormalizedPosition = 1;

			// The collider copies the label's sizeDelta as it is now, so it matches the text box
			// at this point.
			ui.GetComponent<RectTransform>().sizeDelta = myProfileText.GetComponent<RectTransform>().sizeDelta;
			ui.Initialize();

			gameObject.SetActive(true);
		}
	}
}
