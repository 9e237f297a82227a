namespace Delta.Ui.Common
{

public static class UIPrefabPath
{

	/// <summary>
	/// CameraUI
	/// </summary>
	public const string CameraUI = "Prefab/Menu/CameraUI";

	/// <summary>
	/// CommonMenu
	/// </summary>
	public const string CommonMenu = "Prefab/Menu/CommonMenu";

	/// <summary>
	/// DefaultAvatarView
	/// </summary>
	public const string DefaultAvatarView = "Prefab/Menu/DefaultAvatarView";

	/// <summary>
	/// HacosucoUI
	/// </summary>
	public const string HacosucoUI = "Prefab/Menu/HacosucoUI";

	/// <summary>
	/// MenuViewAvatar
	/// </summary>
	public const string MenuViewAvatar = "Prefab/Menu/MenuViewAvatar";

	/// <summary>
	/// PhotoPreview
	/// </summary>
	public const string PhotoPreview = "Prefab/Menu/PhotoPreview";

	/// <summary>
	/// PresenceSpot
	/// </summary>
	public const string PresenceSpot = "Prefab/Menu/PresenceSpot";

	/// <summary>
	/// HUD_AutoTranslation_Area
	/// </summary>
	public const string AutoTranslation_Area = "Prefab/Menu/AutoTranslation/HUD_AutoTranslation_Area";

	/// <summary>
	/// BoughtMenu
	/// </summary>
	public const string BoughtMenu = "Prefab/Menu/BuyContent/BoughtMenu";

	/// <summary>
	/// BoughtMenu_3D
	/// </summary>
	public const string BoughtMenu_3D = "Prefab/Menu/BuyContent/BoughtMenu_3D";

	/// <summary>
	/// BuyConfirmMenu
	/// </summary>
	public const string BuyConfirmMenu = "Prefab/Menu/BuyContent/BuyConfirmMenu";

	/// <summary>
	/// BuyConfirmMenu_3D
	/// </summary>
	public const string BuyConfirmMenu_3D = "Prefab/Menu/BuyContent/BuyConfirmMenu_3D";

	/// <summary>
	/// TrialOrBuyMenu
	/// </summary>
	public const string TrialOrBuyMenu = "Prefab/Menu/BuyContent/TrialOrBuyMenu";

	/// <summary>
	/// TrialOrBuyMenu_3D
	/// </summary>
	public const string TrialOrBuyMenu_3D = "Prefab/Menu/BuyContent/TrialOrBuyMenu_3D";

	/// <summary>
	/// CameraWindow
	/// </summary>
	public const string CameraWindow = "Prefab/Menu/Camera/CameraWindow";

	/// <summary>
	/// EmoteIcon
	/// </summary>
	public const string EmoteIcon = "Prefab/Menu/Emote/EmoteIcon";

	/// <summary>
	/// EmoteShortcut
	/// </summary>
	public const string EmoteShortcut = "Prefab/Menu/Emote/EmoteShortcut";

	/// <summary>
	/// EmoteWindow
	/// </summary>
	public const string EmoteWindow = "Prefab/Menu/Emote/EmoteWindow";

	/// <summary>
	/// FurnitureArrangementUI
	/// </summary>
	public const string FurnitureArrangementUI = "Prefab/Menu/Housing/FurnitureArrangementUI";

	/// <summary>
	/// HousingTopUI
	/// </summary>
	public const string HousingTopUI = "Prefab/Menu/Housing/HousingTopUI";

	/// <summary>
	/// HousingTopUIOthers
	/// </summary>
	public const string HousingTopUIOthers = "Prefab/Menu/Housing/HousingTopUIOthers";

	/// <summary>
	/// InteriorArrangementUI
	/// </summary>
	public const string InteriorArrangementUI = "Prefab/Menu/Housing/InteriorArrangementUI";

	/// <summary>
	/// InteriorChangeUI
	/// </summary>
	public const string InteriorChangeUI = "Prefab/Menu/Housing/InteriorChangeUI";

	/// <summary>
	/// LightingArrangementUI
	/// </summary>
	public const string LightingArrangementUI = "Prefab/Menu/Housing/LightingArrangementUI";

	/// <summary>
	/// MoveUI
	/// </summary>
	public const string MoveUI = "Prefab/Menu/Housing/MoveUI";

	/// <summary>
	/// MyRoomSettingPopup
	/// </summary>
	public const string MyRoomSettingPopup = "Prefab/Menu/Housing/MyRoomSettingPopup";

	/// <summary>
	/// RotationUI
	/// </summary>
	public const string RotationUI = "Prefab/Menu/Housing/RotationUI";

	/// <summary>
	/// AccountInfo
	/// </summary>
	public const string AccountInfo = "Prefab/Menu/MenuObj/AccountInfo";

	/// <summary>
	/// ARUI
	/// </summary>
	public const string ARUI = "Prefab/Menu/MenuObj/ARUI";

	/// <summary>
	/// btn_giffting
	/// </summary>
	public const string btn_giffting = "Prefab/Menu/MenuObj/btn_giffting";

	/// <summary>
	/// CategoryMenuLarge
	/// </summary>
	public const string CategoryMenuLarge = "Prefab/Menu/MenuObj/CategoryMenuLarge";

	/// <summary>
	/// CategoryMenuSmall
	/// </summary>
	public const string CategoryMenuSmall = "Prefab/Menu/MenuObj/CategoryMenuSmall";

	/// <summary>
	/// ClientMirror
	/// </summary>
	public const string ClientMirror = "Prefab/Menu/MenuObj/ClientMirror";

	/// <summary>
	/// DefaultAvatarUiHorizontalSelect
	/// </summary>
	public const string DefaultAvatarUiHorizontalSelect = "Prefab/Menu/MenuObj/DefaultAvatarUiHorizontalSelect";

	/// <summary>
	/// DefaultAvatarUiSelectColor
	/// </summary>
	public const string DefaultAvatarUiSelectColor = "Prefab/Menu/MenuObj/DefaultAvatarUiSelectColor";

	/// <summary>
	/// DefaultAvatarUiSelectItem
	/// </summary>
	public const string DefaultAvatarUiSelectItem = "Prefab/Menu/MenuObj/DefaultAvatarUiSelectItem";

	/// <summary>
	/// DefaultAvatarUiSlider
	/// </summary>
	public const string DefaultAvatarUiSlider = "Prefab/Menu/MenuObj/DefaultAvatarUiSlider";

	/// <summary>
	/// HostWindow
	/// </summary>
	public const string HostWindow = "Prefab/Menu/MenuObj/HostWindow";

	/// <summary>
	/// Shop
	/// </summary>
	public const string Shop = "Prefab/Menu/MenuObj/Shop";

	/// <summary>
	/// Worlds
	/// </summary>
	public const string Worlds = "Prefab/Menu/MenuObj/Worlds";

	/// <summary>
	/// NodeApproveReject
	/// </summary>
	public const string NodeApproveReject = "Prefab/Menu/Node/NodeApproveReject";

	/// <summary>
	/// NodeAvatar
	/// </summary>
	public const string NodeAvatar = "Prefab/Menu/Node/NodeAvatar";

	/// <summary>
	/// NodeCalendar
	/// </summary>
	public const string NodeCalendar = "Prefab/Menu/Node/NodeCalendar";

	/// <summary>
	/// NodeCallBackButton
	/// </summary>
	public const string NodeCallBackButton = "Prefab/Menu/Node/NodeCallBackButton";

	/// <summary>
	/// NodeCategory
	/// </summary>
	public const string NodeCategory = "Prefab/Menu/Node/NodeCategory";

	/// <summary>
	/// NodeCircleMemberSetting
	/// </summary>
	public const string NodeCircleMemberSetting = "Prefab/Menu/Node/NodeCircleMemberSetting";

	/// <summary>
	/// NodeCircleSmall
	/// </summary>
	public const string NodeCircleSmall = "Prefab/Menu/Node/NodeCircleSmall";

	/// <summary>
	/// NodeDefaultAvatarItem
	/// </summary>
	public const string NodeDefaultAvatarItem = "Prefab/Menu/Node/NodeDefaultAvatarItem";

	/// <summary>
	/// NodeDefaultAvatarSquare
	/// </summary>
	public const string NodeDefaultAvatarSquare = "Prefab/Menu/Node/NodeDefaultAvatarSquare";

	/// <summary>
	/// NodeDmLog
	/// </summary>
	public const string NodeDmLog = "Prefab/Menu/Node/NodeDmLog";

	/// <summary>
	/// NodeDmMessageL
	/// </summary>
	public const string NodeDmMessageL = "Prefab/Menu/Node/NodeDmMessageL";

	/// <summary>
	/// NodeDmMessageR
	/// </summary>
	public const string NodeDmMessageR = "Prefab/Menu/Node/NodeDmMessageR";

	/// <summary>
	/// NodeEmote
	/// </summary>
	public const string NodeEmote = "Prefab/Menu/Node/NodeEmote";

	/// <summary>
	/// NodeEmote_Test
	/// </summary>
	public const string NodeEmote_Test = "Prefab/Menu/Node/NodeEmote_Test";

	/// <summary>
	/// NodeFixedPhrase
	/// </summary>
	public const string NodeFixedPhrase = "Prefab/Menu/Node/NodeFixedPhrase";

	/// <summary>
	/// NodeHousingItem
	/// </summary>
	public const string NodeHousingItem = "Prefab/Menu/Node/NodeHousingItem";

	/// <summary>
	/// NodePoint
	/// </summary>
	public const string NodePoint = "Prefab/Menu/Node/NodePoint";

	/// <summary>
	/// NodePostNotice
	/// </summary>
	public const string NodePostNotice = "Prefab/Menu/Node/NodePostNotice";

	/// <summary>
	/// NodePostPresent
	/// </summary>
	public const string NodePostPresent = "Prefab/Menu/Node/NodePostPresent";

	/// <summary>
	/// NodeProfileSmall
	/// </summary>
	public const string NodeProfileSmall = "Prefab/Menu/Node/NodeProfileSmall";

	/// <summary>
	/// Nodeprofile_small
	/// </summary>
	public const string Nodeprofile_small = "Prefab/Menu/Node/Nodeprofile_small";

	/// <summary>
	/// NodeRequestOperator
	/// </summary>
	public const string NodeRequestOperator = "Prefab/Menu/Node/NodeRequestOperator";

	/// <summary>
	/// NodeRoom
	/// </summary>
	public const string NodeRoom = "Prefab/Menu/Node/NodeRoom";

	/// <summary>
	/// NodeSale_gift
	/// </summary>
	public const string NodeSale_gift = "Prefab/Menu/Node/NodeSale_gift";

	/// <summary>
	/// NodeSale_point
	/// </summary>
	public const string NodeSale_point = "Prefab/Menu/Node/NodeSale_point";

	/// <summary>
	/// NodeSelectCategory
	/// </summary>
	public const string NodeSelectCategory = "Prefab/Menu/Node/NodeSelectCategory";

	/// <summary>
	/// NodeSelectGuestUser
	/// </summary>
	public const string NodeSelectGuestUser = "Prefab/Menu/Node/NodeSelectGuestUser";

	/// <summary>
	/// NodeSelectMyWorld
	/// </summary>
	public const string NodeSelectMyWorld = "Prefab/Menu/Node/NodeSelectMyWorld";

	/// <summary>
	/// NodeShopItem
	/// </summary>
	public const string NodeShopItem = "Prefab/Menu/Node/NodeShopItem";

	/// <summary>
	/// NodeUseGift
	/// </summary>
	public const string NodeUseGift = "Prefab/Menu/Node/NodeUseGift";

	/// <summary>
	/// CircleTabMenuList
	/// </summary>
	public const string CircleTabMenuList = "Prefab/Menu/PileUp/CircleTabMenuList";

	/// <summary>
	/// LogLookArea
	/// </summary>
	public const string LogLookArea = "Prefab/Menu/PileUp/LogLookArea";

	/// <summary>
	/// LogMenu
	/// </summary>
	public const string LogMenu = "Prefab/Menu/PileUp/LogMenu";

	/// <summary>
	/// LogPopup
	/// </summary>
	public const string LogPopup = "Prefab/Menu/PileUp/LogPopup";

	/// <summary>
	/// LogSlotParts
	/// </summary>
	public const string LogSlotParts = "Prefab/Menu/PileUp/LogSlotParts";

	/// <summary>
	/// Option
	/// </summary>
	public const string Option = "Prefab/Menu/PileUp/Option";

	/// <summary>
	/// OptionCategory
	/// </summary>
	public const string OptionCategory = "Prefab/Menu/PileUp/OptionCategory";

	/// <summary>
	/// RoomUserList
	/// </summary>
	public const string RoomUserList = "Prefab/Menu/PileUp/RoomUserList";

	/// <summary>
	/// RTLogNode
	/// </summary>
	public const string RTLogNode = "Prefab/Menu/PileUp/RTLogNode";

	/// <summary>
	/// SideTabMenu
	/// </summary>
	public const string SideTabMenu = "Prefab/Menu/PileUp/SideTabMenu";

	/// <summary>
	/// SocialUserList
	/// </summary>
	public const string SocialUserList = "Prefab/Menu/PileUp/SocialUserList";

	/// <summary>
	/// AccountEntryPopup
	/// </summary>
	public const string AccountEntryPopup = "Prefab/Menu/PopUp/AccountEntryPopup";

	/// <summary>
	/// AccountLinkPopup
	/// </summary>
	public const string AccountLinkPopup = "Prefab/Menu/PopUp/AccountLinkPopup";

	/// <summary>
	/// AccountLoginPopup
	/// </summary>
	public const string AccountLoginPopup = "Prefab/Menu/PopUp/AccountLoginPopup";

	/// <summary>
	/// AccountDeletePopup
	/// </summary>
	public const string AccountDeletePopup = "Prefab/Menu/PopUp/AccountDeletePopup";

	/// <summary>
	/// AvatarListViewPopup
	/// </summary>
	public const string AvatarListViewPopup = "Prefab/Menu/PopUp/AvatarListViewPopup";

	/// <summary>
	/// BirthdayInputPopup
	/// </summary>
	public const string BirthdayInputPopup = "Prefab/Menu/PopUp/BirthdayInputPopup";

	/// <summary>
	/// CalendarPopup
	/// </summary>
	public const string CalendarPopup = "Prefab/Menu/PopUp/CalendarPopup";

	/// <summary>
	/// Change_Avatar
	/// </summary>
	public const string Change_Avatar = "Prefab/Menu/PopUp/Change_Avatar";

	/// <summary>
	/// CheckLobby
	/// </summary>
	public const string CheckLobby = "Prefab/Menu/PopUp/CheckLobby";

	/// <summary>
	/// CircleApprovalReject_list
	/// </summary>
	public const string CircleApprovalReject_list = "Prefab/Menu/PopUp/CircleApprovalReject_list";

	/// <summary>
	/// Circle_Details
	/// </summary>
	public const string Circle_Details = "Prefab/Menu/PopUp/Circle_Details";

	/// <summary>
	/// Circle_edit
	/// </summary>
	public const string Circle_edit = "Prefab/Menu/PopUp/Circle_edit";

	/// <summary>
	/// Circle_member_list
	/// </summary>
	public const string Circle_member_list = "Prefab/Menu/PopUp/Circle_member_list";

	/// <summary>
	/// Circle_Search
	/// </summary>
	public const string Circle_Search = "Prefab/Menu/PopUp/Circle_Search";

	/// <summary>
	/// CoinShop
	/// </summary>
	public const string CoinShop = "Prefab/Menu/PopUp/CoinShop";

	/// <summary>
	/// Common_input
	/// </summary>
	public const string Common_input = "Prefab/Menu/PopUp/Common_input";

	/// <summary>
	/// Common_setting
	/// </summary>
	public const string Common_setting = "Prefab/Menu/PopUp/Common_setting";

	/// <summary>
	/// Debug_EditProfile
	/// </summary>
	public const string Debug_EditProfile = "Prefab/Menu/PopUp/Debug_EditProfile";

	/// <summary>
	/// DefaultAvatarFavoriteEditPopup
	/// </summary>
	public const string DefaultAvatarFavoriteEditPopup = "Prefab/Menu/PopUp/DefaultAvatarFavoriteEditPopup";

	/// <summary>
	/// Detail_Avatar
	/// </summary>
	public const string Detail_Avatar = "Prefab/Menu/PopUp/Detail_Avatar";

	/// <summary>
	/// DmLoglist
	/// </summary>
	public const string DmLoglist = "Prefab/Menu/PopUp/DmLoglist";

	/// <summary>
	/// DmMessage
	/// </summary>
	public const string DmMessage = "Prefab/Menu/PopUp/DmMessage";

	/// <summary>
	/// DummyAccountUrlPopup
	/// </summary>
	public const string DummyAccountUrlPopup = "Prefab/Menu/PopUp/DummyAccountUrlPopup";

	/// <summary>
	/// EditProfile
	/// </summary>
	public const string EditProfile = "Prefab/Menu/PopUp/EditProfile";

	/// <summary>
	/// EditThumbnail
	/// </summary>
	public const string EditThumbnail = "Prefab/Menu/PopUp/EditThumbnail";

	/// <summary>
	/// ErrorPopup
	/// </summary>
	public const string ErrorPopup = "Prefab/Menu/PopUp/ErrorPopup";

	/// <summary>
	/// ErrorPopup3d
	/// </summary>
	public const string ErrorPopup3d = "Prefab/Menu/PopUp/ErrorPopup3d";

	/// <summary>
	/// gift_list
	/// </summary>
	public const string gift_list = "Prefab/Menu/PopUp/gift_list";

	/// <summary>
	/// gift_NoPoint
	/// </summary>
	public const string gift_NoPoint = "Prefab/Menu/PopUp/gift_NoPoint";

	/// <summary>
	/// InventoryDetail
	/// </summary>
	public const string InventoryDetail = "Prefab/Menu/PopUp/InventoryDetail";

	/// <summary>
	/// InventoryPresent
	/// </summary>
	public const string InventoryPresent = "Prefab/Menu/PopUp/InventoryPresent";

	/// <summary>
	/// InventoryPresentConfirmation
	/// </summary>
	public const string InventoryPresentConfirmation = "Prefab/Menu/PopUp/InventoryPresentConfirmation";

	/// <summary>
	/// InventorySell
	/// </summary>
	public const string InventorySell = "Prefab/Menu/PopUp/InventorySell";

	/// <summary>
	/// InventorySellConfirmation
	/// </summary>
	public const string InventorySellConfirmation = "Prefab/Menu/PopUp/InventorySellConfirmation";

	/// <summary>
	/// InventorySortPopup
	/// </summary>
	public const string InventorySortPopup = "Prefab/Menu/PopUp/InventorySortPopup";

	/// <summary>
	/// Menber_list
	/// </summary>
	public const string Menber_list = "Prefab/Menu/PopUp/Menber_list";

	/// <summary>
	/// NewAccountEntryPopup
	/// </summary>
	public const string NewAccountEntryPopup = "Prefab/Menu/PopUp/NewAccountEntryPopup";

	/// <summary>
	/// NewAccountEntryVerificationPopup
	/// </summary>
	public const string NewAccountEntryVerificationPopup = "Prefab/Menu/PopUp/NewAccountEntryVerificationPopup";

	/// <summary>
	/// NewAccountEntryMailCheckPopup
	/// </summary>
	public const string NewAccountEntryMailCheckPopup = "Prefab/Menu/PopUp/NewAccountEntryMailCheckPopup";

	/// <summary>
	/// LinkAccountEntryMailCheckPopup
	/// </summary>
	public const string LinkAccountEntryMailCheckPopup = "Prefab/Menu/PopUp/LinkAccountEntryMailCheckPopup";

	/// <summary>
	/// OtherProfileFuncPopup
	/// </summary>
	public const string OtherProfileFuncPopup = "Prefab/Menu/PopUp/OtherProfileFuncPopup";

	/// <summary>
	/// PC_SharePopup
	/// </summary>
	public const string PC_SharePopup = "Prefab/Menu/PopUp/PC_SharePopup";

	/// <summary>
	/// PhotoSave_Popup
	/// </summary>
	public const string PhotoSave_Popup = "Prefab/Menu/PopUp/PhotoSave_Popup";

	/// <summary>
	/// PopupManager
	/// </summary>
	public const string PopupManager = "Prefab/Menu/PopUp/PopupManager";

	/// <summary>
	/// Post
	/// </summary>
	public const string Post = "Prefab/Menu/PopUp/Post";

	/// <summary>
	/// PostFilter
	/// </summary>
	public const string PostFilter = "Prefab/Menu/PopUp/PostFilter";

	/// <summary>
	/// PostInvite
	/// </summary>
	public const string PostInvite = "Prefab/Menu/PopUp/PostInvite";

	/// <summary>
	/// ProfileCommentEditPopup
	/// </summary>
	public const string ProfileCommentEditPopup = "Prefab/Menu/PopUp/ProfileCommentEditPopup";

	/// <summary>
	/// ProfileNameEditPopup
	/// </summary>
	public const string ProfileNameEditPopup = "Prefab/Menu/PopUp/ProfileNameEditPopup";

	/// <summary>
	/// Profile_edit
	/// </summary>
	public const string Profile_edit = "Prefab/Menu/PopUp/Profile_edit";

	/// <summary>
	/// Profile_list
	/// </summary>
	public const string Profile_list = "Prefab/Menu/PopUp/Profile_list";

	/// <summary>
	/// Profile_user
	/// </summary>
	public const string Profile_user = "Prefab/Menu/PopUp/Profile_user";

	/// <summary>
	/// ResetPasswordPopup
	/// </summary>
	public const string ResetPasswordPopup = "Prefab/Menu/PopUp/ResetPasswordPopup";

	/// <summary>
	/// RoomCreateCheckDetail
	/// </summary>
	public const string RoomCreateCheckDetail = "Prefab/Menu/PopUp/RoomCreateCheckDetail";

	/// <summary>
	/// RoomCreatePopup
	/// </summary>
	public const string RoomCreatePopup = "Prefab/Menu/PopUp/RoomCreatePopup";

	/// <summary>
	/// SelectCategoryPopup
	/// </summary>
	public const string SelectCategoryPopup = "Prefab/Menu/PopUp/SelectCategoryPopup";

	/// <summary>
	/// SelectFixedPhrasePopup
	/// </summary>
	public const string SelectFixedPhrasePopup = "Prefab/Menu/PopUp/SelectFixedPhrasePopup";

	/// <summary>
	/// SelectGuestUserPopup
	/// </summary>
	public const string SelectGuestUserPopup = "Prefab/Menu/PopUp/SelectGuestUserPopup";

	/// <summary>
	/// SelectMyWorldPopup
	/// </summary>
	public const string SelectMyWorldPopup = "Prefab/Menu/PopUp/SelectMyWorldPopup";

	/// <summary>
	/// ShopCheck_coin
	/// </summary>
	public const string ShopCheck_coin = "Prefab/Menu/PopUp/ShopCheck_coin";

	/// <summary>
	/// ShopCheck_gift
	/// </summary>
	public const string ShopCheck_gift = "Prefab/Menu/PopUp/ShopCheck_gift";

	/// <summary>
	/// ShopComplete_coin
	/// </summary>
	public const string ShopComplete_coin = "Prefab/Menu/PopUp/ShopComplete_coin";

	/// <summary>
	/// ShopComplete_gift
	/// </summary>
	public const string ShopComplete_gift = "Prefab/Menu/PopUp/ShopComplete_gift";

	/// <summary>
	/// The sort popup prefab.
	/// </summary>
	public const string SortPopup = "Prefab/Menu/PopUp/SortPopup";

	/// <summary>
	/// The sort popup prefab on shop.
	/// </summary>
	public const string SortPopup_shop = "Prefab/Menu/PopUp/SortPopup_shop";

	/// <summary>
	/// ThumbnailConfirmation
	/// </summary>
	public const string ThumbnailConfirmation = "Prefab/Menu/PopUp/ThumbnailConfirmation";

	/// <summary>
	/// ThumbnailTargetImageObj
	/// </summary>
	public const string ThumbnailTargetImageObj = "Prefab/Menu/PopUp/ThumbnailTargetImageObj";

	/// <summary>
	/// UpdatePopup
	/// </summary>
	public const string UpdatePopup = "Prefab/Menu/PopUp/UpdatePopup";

	/// <summary>
	/// UpdatePopup3d
	/// </summary>
	public const string UpdatePopup3d = "Prefab/Menu/PopUp/UpdatePopup3d";

	/// <summary>
	/// UserPolicyPopup
	/// </summary>
	public const string UserPolicyPopup = "Prefab/Menu/PopUp/UserPolicyPopup";

	/// <summary>
	/// UseEmailPopup
	/// </summary>
	public const string UseEmaplPopup = "Prefab/Menu/PopUp/UseEmailPopup";

	/// <summary>
	/// EmailDetailPopup
	/// </summary>
	public const string UseEmaplDetailPopup = "Prefab/Menu/PopUp/EmailDetailPopup";

	/// <summary>
	/// AreaDetail
	/// </summary>
	public const string AreaDetail = "Prefab/Menu/PopUp/AreaDetail";

	/// <summary>
	/// WorldDetail
	/// </summary>
	public const string WorldDetail = "Prefab/Menu/PopUp/WorldDetail";

	/// <summary>
	/// InventoryItem
	/// </summary>
	public const string InventoryItem = "Prefab/Menu/ScrollCell/InventoryItem";

	/// <summary>
	/// DefaultAvatarMenuUI
	/// </summary>
	public const string DefaultAvatarMenuUI = "Prefab/Menu/_Main/DefaultAvatarMenuUI";

	/// <summary>
	/// DownloadPopUp
	/// </summary>
	public const string DownloadPopUp = "Prefab/Menu/_Main/DownloadPopUp";

	/// <summary>
	/// DummyPage
	/// </summary>
	public const string DummyPage = "Prefab/Menu/_Main/DummyPage";

	/// <summary>
	/// Loadscreen
	/// </summary>
	public const string Loadscreen = "Prefab/Menu/_Main/Loadscreen";

	/// <summary>
	/// MainMenu
	/// </summary>
	public const string MainMenu = "Prefab/Menu/_Main/MainMenu";

	/// <summary>
	/// MenuMyInfoPage
	/// </summary>
	public const string MenuMyInfoPage = "Prefab/Menu/_Main/MenuMyInfoPage";

	/// <summary>
	/// NewMyInventory
	/// </summary>
	public const string NewMyInventory = "Prefab/Menu/_Main/NewMyInventory";

	/// <summary>
	/// NewProfile
	/// </summary>
	public const string NewProfile = "Prefab/Menu/_Main/NewProfile";

	/// <summary>
	/// NewProgressBar
	/// </summary>
	public const string NewProgressBar = "Prefab/Menu/_Main/NewProgressBar";

	/// <summary>
	/// PopupCommon_NameTradeButton
	/// </summary>
	public const string PopupCommon_NameTradeButton = "Prefab/Menu/_Main/PopupCommon_NameTradeButton";

	/// <summary>
	/// PopupCommon_0Button
	/// </summary>
	public const string PopupCommon_0Button = "Prefab/Menu/_Main/PopupCommon_0Button";

	/// <summary>
	/// PopupCommon_2Button
	/// </summary>
	public const string PopupCommon_2Button = "Prefab/Menu/_Main/PopupCommon_2Button";

	/// <summary>
	/// PopupCommon_3Button
	/// </summary>
	public const string PopupCommon_3Button = "Prefab/Menu/_Main/PopupCommon_3Button";

	/// <summary>
	/// PopupCommon_3Button2
	/// </summary>
	public const string PopupCommon_3Button2 = "Prefab/Menu/_Main/PopupCommon_3Button2";

	/// <summary>
	/// PopupCommon_4Button
	/// </summary>
	public const string PopupCommon_4Button = "Prefab/Menu/_Main/PopupCommon_4Button";

	/// <summary>
	/// PopUpCommon_NoTitle_1Button
	/// </summary>
	public const string PopUpCommon_NoTitle_1Button = "Prefab/Menu/_Main/PopUpCommon_NoTitle_1Button";

	/// <summary>
	/// PopupCommon_ok
	/// </summary>
	public const string PopupCommon_ok = "Prefab/Menu/_Main/PopupCommon_ok";

	/// <summary>
	/// PopupCommon_PDF
	/// </summary>
	public const string PopupCommon_PDF = "Prefab/Menu/_Main/PopupCommon_PDF";

	/// <summary>
	/// PopupCommon_Progress
	/// </summary>
	public const string PopupCommon_Progress = "Prefab/Menu/_Main/PopupCommon_Progress";

	/// <summary>
	/// PopupCommon_Text
	/// </summary>
	public const string PopupCommon_Text = "Prefab/Menu/_Main/PopupCommon_Text";

	/// <summary>
	/// Popup_FullScreenTexture
	/// </summary>
	public const string PopupFullScreen_Texture = "Prefab/Menu/_Main/Popup_FullScreenTexture";

	/// <summary>
	/// PopupShareContents
	/// </summary>
	public const string PopupShareContens = "Prefab/ShareContent/ShareContentsPopup";

	/// <summary>
	/// GimmickSettingPopup
	/// </summary>
	public const string PopupGimmickSetting = "Prefab/ShareContent/GimmickSettingPopup";

	/// <summary>
	/// Popup_FullScreenMovie
	/// </summary>
	public const string PopupFullScreen_Movie = "Prefab/Menu/_Main/Popup_FullScreenMovie";

	/// <summary>
	/// ProfileContentPage
	/// </summary>
	public const string ProfileContentPage = "Prefab/Menu/_Main/ProfileContentPage";

	/// <summary>
	/// ProfilePage
	/// </summary>
	public const string ProfilePage = "Prefab/Menu/_Main/ProfilePage";

	/// <summary>
	/// RequestContentPage
	/// </summary>
	public const string RequestContentPage = "Prefab/Menu/_Main/RequestContentPage";

	/// <summary>
	/// CircleObj
	/// </summary>
	public const string CircleMicObj = "Prefab/CircleMic/CircleObj";

	/// <summary>
	/// Report
	/// </summary>
	public const string ReportTextEdit = "Prefab/Menu/PopUp/Report";

	/// <summary>
	/// TutrialPopup
	/// </summary>
	public const string TutrialPopUp = "Prefab/Menu/PopUp/TutrialPopup";

	/// <summary>
	/// QuestionPost
	/// </summary>
	public const string QuestionPost = "Prefab/Menu/PopUp/QuestionPost";

	/// <summary>
	/// DocumentFileList
	/// </summary>
	public const string DocumentFileList = "Prefab/Menu/_Main/DocumentFileList";

	/// <summary>
	/// DocumentNode
	/// </summary>
	public const string DocumentNode = "Prefab/Menu/_Main/DocumentNode";

	/// <summary>
	/// Popup_SquareProgress
	/// </summary>
	public const string SquareProgress = "Prefab/Menu/_Main/Popup_SquareProgress";

	/// <summary>
	/// Path to the CategoryIcon prefab; it is the only entry here kept under the MoveBooth folder.
	/// </summary>
	public const string CategoryIcon = "Prefab/Menu/MoveBooth/CategoryIcon";

	/// <summary>
	/// Prefab_SelectLoginModePopup
	/// </summary>
	public const string SelectLoginModePopup = "Prefab/Menu/Popup/SelectLoginModePopup";

	/// <summary>
	/// Prefab_ProfileEditRegistration
	/// </summary>
	public const string ProfileEditRegistration = "Prefab/Menu/PopUp/ProfileEditRegistration";

	/// <summary>
	/// TestStartPopup
	/// </summary>
	public const string TestStartPopup = "Prefab/Menu/PopUp/TestStartPopup";

	/// <summary>
	/// NetworkTestPopup
	/// </summary>
	public const string NetworkTestPopup = "Prefab/Menu/PopUp/NetworkTestPopup";

	/// <summary>
	/// InquiryTestPopup
	/// </summary>
	public const string InquiryTestPopup = "Prefab/Menu/PopUp/Inquiry_Test";

	/// <summary>
	/// InquiryFailedPopup
	/// </summary>
	public const string InquiryFailedPopup = "Prefab/Menu/PopUp/InquiryFailedPopup";

	/// <summary>
	/// AutoTestFailedPopup
	/// </summary>
	public const string AutoTestFailedPopup = "Prefab/Menu/PopUp/AutoTestFailedPopup";

	/// <summary>
	/// ContentLogText
	/// </summary>
	public const string ContentLogText = "Prefab/Menu/_Main/ContentLogText";

	/// <summary>
	/// SpeedTestLogText
	/// </summary>
	public const string SpeedTestLogText = "Prefab/Menu/_Main/SpeedTestLogText";

	/// <summary>
	/// TestLogText
	/// </summary>
	public const string ConnectTestLogText = "Prefab/Menu/_Main/TestLogText";

	/// <summary>
	/// DoubleLogButton
	/// </summary>
	public const string DoubleLogButton = "Prefab/Menu/_Main/DoubleLogButton";

	/// <summary>
	/// SingleLogButton
	/// </summary>
	public const string SingleLogButton = "Prefab/Menu/_Main/SingleLogButton";

	/// <summary>
	/// テキストログ付きのボタン
	/// </summary>
	public const string ButtonSideTextLog = "Prefab/Menu/_Main/ButtonSideTextLog";

	/// <summary>
	/// TestLogToggle
	/// </summary>
	public const string TestLogToggle = "Prefab/Menu/_Main/TestLogToggle";

	/// <summary>
	/// SetWorldPopup
	/// </summary>
	public const string PopupSetWorld = "Prefab/Menu/Popup/SetWorldPopup";

	/// <summary>
	/// EditMenuCanvas
	/// </summary>
	public const string EditMenuCanvas = "Prefab/Menu/EditMenu/EditMenuCanvas";

	/// <summary>
	/// NotSpeakerAreaElement
	/// </summary>
	public const string NotSpeakerAreaElement = "Prefab/Menu/EditMenu/NotSpeakerAreaElement";

	/// <summary>
	/// InputTicketCodePopup
	/// </summary>
	public const string InputTicketCodePopup = "Prefab/Menu/PopUp/InputTicketCodePopup";

	/// <summary>
	/// ZFBrowserWebViewObject
	/// </summary>
	public const string ZFBrowserWebViewObject = "Prefab/ZFBrowser/ZFBrowserWebViewObject";

	/// <summary>
	/// AreaListViewPopup
	/// </summary>
	public const string AreaListViewPopup = "Prefab/Menu/PopUp/AreaListViewPopup";

	/// <summary>
	/// Popup_Intercom
	/// </summary>
	public const string PopupIntercomButton = "Prefab/Menu/_Main/PopupIntercom";

	/// <summary>
	/// Popup_WaitStaff
	/// </summary>
	public const string PopupWaitStaff = "Prefab/Menu/_Main/PopupWaitStaff";

	/// <summary>
	/// SharePCの機能を、ポップアップから呼び出し可能にする
	/// </summary>
	public const string SetupShareCameraPopup = "Prefab/Menu/Popup/SetupShareCameraPopup";

	/// <summary>
	/// SetupShareScreenPopup
	/// </summary>
	public const string SetupShareScreenPopup = "Prefab/Menu/Popup/SetupShareScreenPopup";

	/// <summary>
	/// SelectShareContentPopup
	/// </summary>
	public const string SelectShareContentPopup = "Prefab/Menu/PopUp/SelectShareContentPopup";

	/// <summary>
	/// AgeLimitPopup
	/// </summary>
	public const string AgeLimitPopup = "Prefab/Menu/PopUp/AgeLimitPopup";
}
}
