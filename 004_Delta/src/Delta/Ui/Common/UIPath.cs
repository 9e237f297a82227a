/*
 * Central table of path strings for UI prefabs, popups and loading textures, grouped by screen.
 * All members are compile-time constants except LoginPath, TitleUiPath and UpdatePath, which are
 * computed. Those three read the DeviceTypeManager singleton on every access. They return the 2D
 * variant only when the device's integer value is at least that of QUEST and ui3D is false; a
 * lower device value, or ui3D set to true, yields the 3D variant. Because the choice is made on
 * each read, a caller that stores the returned string keeps the old choice after device or ui3D
 * changes.
 */
using Delta.Device;
using Delta.Core.Utility;
using UnityEngine;


namespace Delta.Ui.Common
{
	/// <summary>
	/// UIのパスクラス
	/// </summary>
	public class UIPath : MonoBehaviour
	{	
		/// <summary>
		/// Private, so it is reached only through UpdatePath, which returns it in the 2D case; the
		/// 3D alternative is the literal written inside that getter.
		/// </summary>
		private const string updatePath = "Prefab/Menu/PopUp/UpdatePopup";

		/// <summary>
		/// ログイン画面のパス
		/// </summary>
		public static string LoginPath { get { return ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceTypeManager.Device.QUEST
												&& SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D==false)? 
												"Prefab/Login/Login": 
												"Prefab/Login/Login 3d";} private set {} }
		/// <summary>
		/// タイトル画面のパス
		/// </summary>
		public static string TitleUiPath { get { return ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceTypeManager.Device.QUEST
												&& SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D==false)? 
												"Prefab/Title/Title 2d": 
												"Prefab/Title/Title 3d";} private set {} }

		/// <summary>
		/// アップデートポップアップのパス
		/// </summary>
		public static string UpdatePath { get { return ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceTypeManager.Device.QUEST
												&& SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D==false)? 
												updatePath: 
												"Prefab/Menu/PopUp/UpdatePopup3d";}}

				
		//メニューのパス
		public const string MainMenuPath = "Prefab/Menu/_Main/MainMenu";
		/// <summary>
		/// Menu frame prefabs under Prefab/Menu: the main-screen pieces sit in the _Main subfolder,
		/// the sub menu in _Sub, and CommonMenu directly in Menu.
		/// </summary>
		public const string SubMenuPath = "Prefab/Menu/_Sub/SubMenu";
		public const string CommonMenuPath = "Prefab/Menu/CommonMenu";
		public const string TabMenuPath = "Prefab/Menu/_Main/TabMenu";
		public const string ChatBoxPath = "Prefab/Menu/_Main/ChatBox";

		/// <summary>
		/// Default-avatar group: the menu prefab is in _Main, the four row widget prefabs are in
		/// MenuObj, and the favourite-edit popup is in PopUp.
		/// </summary>
		public const string DefaultAvatarMenu = "Prefab/Menu/_Main/DefaultAvatarMenuUI";
		public const string DefaultAvatarUiSlider		 = "Prefab/Menu/MenuObj/DefaultAvatarUiSlider";
		public const string DefaultAvatarUiSelectColor   = "Prefab/Menu/MenuObj/DefaultAvatarUiSelectColor";
		public const string DefaultAvatarUiHorizontalSelect  = "Prefab/Menu/MenuObj/DefaultAvatarUiHorizontalSelect";
		public const string DefaultAvatarUiSelectItem = "Prefab/Menu/MenuObj/DefaultAvatarUiSelectItem";
		public const string DefaultAvatarFavoriteEditPopup = "Prefab/Menu/PopUp/DefaultAvatarFavoriteEditPopup";

		/// <summary>
		/// Content panel prefabs, all in the MenuObj folder except InOptionPath, which lives in
		/// PileUp.
		/// </summary>
		public const string InTicketPath = "Prefab/Menu/MenuObj/Ticket";
		public const string InWorldPath = "Prefab/Menu/MenuObj/Worlds";
		public const string InSocialPath = "Prefab/Menu/MenuObj/Social";
		public const string InEmotePath = "Prefab/Menu/MenuObj/Emote";
		public const string InMyProfile = "Prefab/Menu/MenuObj/MyProfile";
		public const string InShop = "Prefab/Menu/MenuObj/Shop";
		public const string InInventory = "Prefab/Menu/MenuObj/Inventory";
		public const string InOptionPath = "Prefab/Menu/PileUp/Option";

		public const string EmoteAlphaPath = "Prefab/Menu/MenuObj/EmoteAlpha";

		// Detail
		public const string InWorldDetail = "Prefab/Menu/MenuObj/WorldDetail";
		/// <summary>
		/// Shares the asset name CheckLobby with the CheckLobby constant below but uses a different
		/// folder (MenuObj rather than PopUp), so the two are different paths.
		/// </summary>
		public const string InCheckLobby = "Prefab/Menu/MenuObj/CheckLobby";
		
		// Room作成
		public const string RoomCreatePopup = "Prefab/Menu/PopUp/RoomCreatePopup";
		/// <summary>
		/// Room-creation popups, all kept in the PopUp folder.
		/// </summary>
		public const string SelectFixedPhrasePopup = "Prefab/Menu/PopUp/SelectFixedPhrasePopup";
		public const string SelectMyWorldPopup = "Prefab/Menu/PopUp/SelectMyWorldPopup";
		public const string SelectGuestUserPopup = "Prefab/Menu/PopUp/SelectGuestUserPopup";
		public const string RoomCreateCheckDetail = "Prefab/Menu/PopUp/RoomCreateCheckDetail";
		public const string CalendarPopup = "Prefab/Menu/PopUp/CalendarPopup";
		/// <summary>
		/// The folder segment here is written Popup, not PopUp as in the other room-creation
		/// entries. Keep each spelling as written when moving or renaming folders.
		/// </summary>
		public const string SelectCategoryPopup = "Prefab/Menu/Popup/SelectCategoryPopup";

		// 再開確認
		public const string CheckLobby = "Prefab/Menu/PopUp/CheckLobby";

		//共通
		// 写真撮影ポップアップ
		public const string PhotoSavePopup = "Prefab/Menu/PopUp/PhotoSave_Popup";

		/// <summary> VRoid Studioアプリに共有の確認ポップアップ </summary>
		public const string PhotoShareVRoidPopup = "Prefab/Menu/PopUp/PhotoShareVRoid_Popup";

		//ローマ字対応のキーボード
		public const string VRKeybord = "JapaneseEnglishKeyboard";
		//クエストのアバター位置調整
		public const string AvatarPos = "Prefab/Device/Avatar/AvatarPos";

		//入力欄の共通ポップアップ
		public const string CommonInput = "Prefab/Menu/PopUp/Common_input";

		//設定の共通ポップアップ
		public const string CommonSetting = "Prefab/Menu/PopUp/Common_setting";

		//Webviewテスト用
		public const string webviewtest = "test_Webview";
		
		//エラー
		public const string ErrorPopup = "ErrorPopup";
		
		//詳細
		public const string WorldDetail = "WorldDetail";

		//検索フィルター
		public const string SearchEventPopup = "Prefab/Menu/PopUp/SortPopup";

		//Ticket
		public const string TicketFilterPopup = "Prefab/Menu/PopUp/TicketFilterPopup";
		/// <summary>
		/// Ticket filter and sort popups live side by side in PopUp.
		/// </summary>
		public const string TicketSortPopup = "Prefab/Menu/PopUp/TicketSortPopup";
		
		//Profile
		public const string ProfilePopup = "Prefab/Menu/PopUp/Profile_user";
		/// <summary>
		/// Unlike the full Prefab/... paths around them, ProfileEdit and ProfileSocialList hold
		/// bare asset names with no folder part.
		/// </summary>
		public const string ProfileEdit = "Debug_EditProfile";
		public const string ProfileSocialList = "Profile_list";
		public const string ProfileTextEdit = "Prefab/Menu/PopUp/Profile_edit";
		public const string ProfileChangeName = "Prefab/Menu/PopUp/ProfileNameEditPopup";
		public const string ProfileChangeComment = "Prefab/Menu/PopUp/ProfileCommentEditPopup";
		public const string OtherProfileFunc = "Prefab/Menu/PopUp/OtherProfileFuncPopup";
		
		//FirstStart
		public const string FirstStartNameSet = "Prefab/Menu/PopUp/NameChangePopup";

		//ProfileImageEdit
		public const string ProfileImageEdit = "Prefab/Menu/Popup/ProfileImagePopup";

		//ThumbnailEdit
		public const string ThumbnailEdit = "EditThumbnail";
		/// <summary>
		/// ThumbnailEdit and ThumbnailConfirmation are bare names, while ThumbnailTargetObj carries
		/// a full folder path. The two styles sit within one group.
		/// </summary>
		public const string ThumbnailConfirmation = "ThumbnailConfirmation";
		public const string ThumbnailTargetObj = "Prefab/Menu/PopUp/ThumbnailTargetImageObj";

		//Circle
		public const string CircleDetail = "Circle_Details";
		/// <summary>
		/// Written with the Popup folder spelling; the other Circle entries are bare names with no
		/// folder.
		/// </summary>
		public const string CircleEdit = "Prefab/Menu/Popup/Circle_edit";
		public const string CircleSearch = "Circle_Search";
		public const string CircleApprovalReject = "CircleApprovalReject_list";
		public const string CircleMemberList = "Circle_member_list";

		// Banner
		public const string BannerFolder = "banner/";
		/// <summary>
		/// Bare atlas names with no folder. BannerFolder above ends in a slash, so a file name can
		/// be appended to it directly.
		/// </summary>
		public const string AtlasIconTip = "atlas_icon_gift";
		public const string AtlasIconPoint = "atlas_icon_point";

		/// <summary>
		/// Tutorial prefabs are kept in their own Prefab/Tutorial folder, outside the Menu tree.
		/// </summary>
		public const string Tutorial = "Prefab/Tutorial/TestRoom";
		public const string BoxMan = "Prefab/Tutorial/NPC_talk";
		
		//商品購入
		public const string TrialOrBuyMenu3DPath = "Prefab/Menu/BuyContent/TrialOrBuyMenu_3D";
		/// <summary>
		/// Each purchase screen has a _3D variant and a flat variant. Unlike LoginPath, nothing in
		/// this class chooses between them, so callers must pick the matching constant themselves.
		/// </summary>
		public const string TrialOrBuyMenuPath = "Prefab/Menu/BuyContent/TrialOrBuyMenu";

		public const string BuyConfirmMenu3DPath = "Prefab/Menu/BuyContent/BuyConfirmMenu_3D";
		public const string BuyConfirmMenuPath = "Prefab/Menu/BuyContent/BuyConfirmMenu";

		public const string BoughtMenu3DPath = "Prefab/Menu/BuyContent/BoughtMenu_3D";
		public const string BoughtMenuPath = "Prefab/Menu/BuyContent/BoughtMenu";

		/// <summary>
		/// Loading-placeholder textures are kept under Texture/ rather than Prefab/.
		/// </summary>
		public const string ThumbnailLoadingDefault = "Texture/Loading_Thumbnail";
		public const string ThumbnailLoadingWorld = "Texture/Loading_Thumbnail_world";
		public const string TnumbnailLoadingUser = "Texture/Loading_Thumbnail_user";
		public const string ThumbnailLoadingPlain = "Texture/Loading_Thumbnail_Plain";

		//インベントリ詳細
		public const string InventoryDetail = "InventoryDetail";
		public const string InventorySort = "InventorySortPopup";

		//webview
		public const string defaultIndicateArea = "Prefab/WebView/IndicateAreaCanvas";
		/// <summary>
		/// WebView prefabs: two indicator-area canvases, a PC webview and its VR counterpart in the
		/// PcWebview subfolder, and an input prefab in _Main.
		/// </summary>
		public const string fullsizeIndicateArea = "Prefab/WebView/IndicateAreaCanvasFull";
		public const string pcWebview = "Prefab/WebView/PcWebview/PcWebview";
		public const string pcVRWebview = "Prefab/WebView/PcWebview/ViveWebview";
		public const string webviewInput = "Prefab/Menu/_Main/WebViewInput";

		//Loading
		public const string AvatarNowloading = "Prefab/Utility/Loading/AvatarNowloading";
		
		//Intercom
		public const string IntercomPopupList = "Prefab/Menu/CallIntercom/IntercomPopupList";
		/// <summary>
		/// Intercom prompts are in the CallIntercom folder. AreaMember and
		/// LoudspeakerMicrophoneAdded sit in _Main.
		/// </summary>
		public const string IntercomPopup = "Prefab/Menu/CallIntercom/IntercomPopup";
		public const string NoticePopup = "Prefab/Menu/CallIntercom/NoticePopup";
		public const string AreaMember = "Prefab/Menu/_Main/AreaMember";
		public const string LoudspeakerMicrophoneAdded = "Prefab/Menu/_Main/LoudspeakerMicrophoneAdded";


		// Booth
		public const string MoveBoothWindow = "Prefab/Menu/MoveBooth/MoveBoothWindow";

		// Ranking
		public const string RankingWindow = "Prefab/Menu/Ranking/RankingWindow";
		/// <summary>
		/// Ranking and point windows all share the Prefab/Menu/Ranking folder.
		/// </summary>
		public const string PointWindow = "Prefab/Menu/Ranking/PointWindow";
		public const string GimmickPointWindow = "Prefab/Menu/Ranking/GimmickPointWindow";
		public const string GimmickRuleWindow = "Prefab/Menu/Ranking/GimmickRuleWindow";
	}
}
