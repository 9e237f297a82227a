using Delta.Avatar.Emote;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// エモートショートカットボタンの実体
	/// </summary>
	public class EmoteShortcut : MonoBehaviour
	{
		/// <summary>
		/// コールバック定義
		/// </summary>
		/// <param name="data"></param>
		public delegate void OnClickEvent(EmoteData data);

		/// <summary>
		/// クリックイベント
		/// </summary>
		public OnClickEvent ClickEvent { get; set; }
		/// <summary>
		/// エモートデータ
		/// </summary>
		public EmoteData Data { get; private set; }

		/// <summary>
		/// ショートカットに登録されているか
		/// </summary>
		public bool IsEmpty { get { return Data == null; } }

		/// <summary>
		/// アイコン画像
		/// </summary>
		[SerializeField]
		private Image mImage;

		/// <summary>
		/// アイコンコライダー
		/// </summary>
		[SerializeField]
		private UiColliderCallbacker mCollider;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="data">エモートデータ</param>
		/// <param name="onClick">クリック時のイベント</param>
		public void Initialize(EmoteData data = null, OnClickEvent onClick = null)
		{
			ClickEvent = onClick;
			// The collider is set up again on every Initialize, and its action always routes
			// through OnClick so empty slots are filtered.
			mCollider.Initialize();
			mCollider.ButtonAction = OnClick;

			// Initialize with no arguments leaves an empty slot with its icon hidden.
			Set(data);
		}

		/// <summary>
		/// エモートデータをセットする
		/// </summary>
		/// <param name="data">エモートデータ</param>
		/// <param name="sprite">スプライト</param>
		public void Set(EmoteData data, Sprite sprite = null)
		{
			Data = data;
			if (Data != null) {
				mImage.enabled = true;
				if(sprite != null) {
					mImage.sprite = sprite;
				} else {
					// With no sprite given, the icon is loaded from Resources under "emote/" plus
					// the icon name.
					mImage.sprite = Resources.Load<Sprite>("emote/" + Data.IconName);
				}
			} else {
				// A null entry hides the image rather than clearing its sprite.
				mImage.enabled = false;
			}
		}

		/// <summary>
		/// クリックをやったとき
		/// </summary>
		/// <param name="ui"></param>
		public void OnClick(UiColliderBase ui)
		{
			// Clicks on an empty slot, or with no handler set, do nothing.
			if (!IsEmpty) {
				if(ClickEvent != null) {
					ClickEvent(Data);
				}
			}
		}
	}
}
