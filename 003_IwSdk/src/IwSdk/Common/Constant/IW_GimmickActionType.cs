//! ギミックアクション
/*!
*! 実行するギミックアクションの種類
*! ギミックアクション命令を追加する際はここに記載してください
*!
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Every member up to CallDialogue has an explicit number, so inserting or reordering one does
	/// not renumber the others; Max takes the next value, 86. Many later names are aliases that
	/// share a number, so Enum.ToString on such a value may return any of its names, and a switch
	/// cannot list two aliases of one value as separate cases.
	/// </summary>
	public enum IW_GimmickActionType
	{
		/// <summary>
		/// None (0) is also what default(IW_GimmickActionType) gives, for example for an unset
		/// field.
		/// </summary>
		None = 0,    // アクションなし
		CreateObject = 1,    // アクション：オブジェクト生成
		DestroyObject = 2,    // アクション：オブジェクト削除
		SetColor = 3,    // アクション：色変更
		SetRotate = 4,    // アクション：角度変更
		SetPos = 5,    // アクション：座標変更
		SetSlide = 6,    // アクション：可動角度変更
		ChangeSound = 7,    // アクション：サウンド変更
		ChairSit = 8,    // アクション：着席
		WorldChange = 9,    // アクション：ワールド間移動
		VideoPlayer = 10,    // アクション：動画再生
		SetAnimatorSpeed = 11,    // アクション：アニメーターの再生速度変更
		SetAnimatorParameterInt = 12,    // アクション：アニメーターのint型パラメーター変更
		SetAnimatorParameterFloat = 13,    // アクション：アニメーターのfloat型パラメーター変更
		SetAnimatorParameterBool = 14,    // アクション：アニメーターのbool型パラメーター変更
		SetAnimatorParameterTrigger = 15,    // アクション：アニメーターのトリガー型パラメーター変更

		BuyContent = 16,    // アクション：Contentの購入処理
		TryOnAvatar = 17,    // アクション：アバターの試着

		Pickup = 18,    // アクション：ピックアップ
		AddPos = 19,    // アクション：座標変更(相対)
		AddRotation = 20,    // アクション：回転

		SetActive = 21,    // アクション：オブジェクトの表示
		TeleportPlayer = 22,    // アクション：プレイヤーの座標変更

		/// <summary>
		/// SyncHolderInfo, SyncTransform and SyncTransformVelocity, and later SetSound, OnTimer,
		/// RoomDoor and RoomPresent, carry Unity's HideInInspector attribute but remain ordinary
		/// values with their numbers.
		/// </summary>
		[UnityEngine.HideInInspector]
		SyncHolderInfo = 23,    // アクション：ギミック所有者取得
		[UnityEngine.HideInInspector]
		SyncTransform = 24,    // アクション：ギミック座標同期
		[UnityEngine.HideInInspector]
		SyncTransformVelocity = 25,    // アクション：ギミック座標同期(VELOCITY付き)

		SetVelocity = 26,    // アクション：Rigidbody.velocity変更
		SetForce = 27,    // アクション：addforce
		SetParticlePlay = 28,    // アクション：パーティクル再生
		SetComponentActive = 29,    // アクション：コンポーネントの有効化
		SetText = 30,    // アクション：テキスト変更
		SetLight = 31,    // アクション：ライトの有効化
		SetAngularVelocity = 32,    // アクション：velocity

		ProcedureCall = 33,    // アクション：プロシージャコール

		SetMaterial = 34,    // アクション：マテリアル適用
		Timeline = 35,    // アクション：タイムライン再生
		[UnityEngine.HideInInspector]
		SetSound = 36,    // アクション：サウンド播放

		PostProcess = 37,    // アクション：ポストプロセスオンオフ
		SwitchCamera = 38,    // アクション：WorldのCameraのオンオフ
		TargetTextureCameraActive = 39,    // アクション：TargetTextureのカメラの表示
		SelfieCamera = 40,    // アクション：セルフィー用の制御

		/// URL値の変更
		SetURL = 41,

		ChatPickupInfo = 42,    // アクション：チャットへのピックアップ情報飛ばし
		TouchPlayer = 43,    // アクション：プレイヤーへの制御

		/// <summary>
		/// OnTimer here is 44, while IW_GimmickTriggerType.OnTimer is 3; a cast between the two
		/// enums keeps the number, so a trigger value of 3 cast here becomes SetRotate.
		/// </summary>
		[UnityEngine.HideInInspector]
		OnTimer = 44,

		// ハウジング用ゴースト
		HousingGhost = 45,    // アクション：ハウジング用ゴースト
		HousingFoundation = 46,    // アクション：ハウジング用台座
		HousingGimmick = 47,    // アクション：ハウジング用どこでもギミック

		// Light
		AmbientLight = 48,    // アクション：周囲光制御
		DirectionalLight = 49,    // アクション：平行光制御

		LocalNotify = 50,    // アクション：ちょっとした通知を出す

		// スケジュール処理
		ScheduleOffset = 51,

		[UnityEngine.HideInInspector]
		RoomDoor = 52,

		[UnityEngine.HideInInspector]
		RoomPresent = 53,

		// ValueStore 値の取得
		ValueStore = 54,

		// FadeAccess
		FadeColor = 55,

		// ハウジング内見せるかどうか
		HousingInterior = 56,

		// 顧客情報
		PDFDisplay = 57,

		// SetTexture
		SetTexture = 58,

		//! INT型の値を保持します
		FlagStore = 59,

		// Web表示
		WebPageDisplay = 60,

		// ベッド
		LieBed = 61,

		// Buff値変更
		SetBuff = 62,

		// 指定したRendererの表示をするかどうか
		RendererVisibility = 63,

		// WEB動画
		WebVideoPlayer = 64,

		// 動画ライブ
		LiveVideoPlayer = 65,

		// ログ
		SendLogKey = 66,

		// イメージデータフル表示
		ImageFullScreenView = 67,
		// 顧客情報フル表示
		PDFFullScreenView = 68,

		// WEB動画フル表示
		VideoFullScreenView = 69,

		//! 汎用的に決済ギミック等で利用する
		/*!
		* ジェスチャーが購入とかにつかうアクション
		*/
		Payment = 70,

		/*!
		* ジェスチャーが軽量データ更新とかにつかうアクション
		*/
		SaveDataUpdate = 71,

		/*!
		* ジェスチャーが軽量データソートとかにつかうアクション
		*/
		SaveDataRanking = 72,

		/*!
		* ターゲットをアバターが撮影するアクション
		*/
		TargetAvatarCamera = 73,

		/*!
		* サーバーに問い合わせをするアクション
		*/
		InquiryServer = 74,

		/*!
		* 座標を安全に反映するアクション
		*/
		SetTransform = 75,
		/*!
		* 指定したAssetBundleのオブジェクトを最初から有効化するアクション
		*/
		ActivateObjectBundle = 76,

		/*!
		* プレイヤーのモーションを再生させるアクション
		*/
		PlayerAction = 77,

		/*!
		* パーティクルの操作を提供するアクション
		*/
		OperateParticle = 78,

		/*!
		* httpsの通信を利用するアクション
		*/
		WebRequest = 79,

		/*!
		* Gimmickの冷却期間等行動制御を行うギミック
		*/
		ActionControl = 80,
		CancelActionControl = 81,

		/*!
		* ClientScreenにUrlを表示する
		*/
		ClientScreen = 82,

		/// <summary>
		/// Max ends up as 86, one past CallDialogue, and every value from 1000 onward lies above
		/// it, so a range test from 0 to Max leaves those kinds out.
		/// </summary>
		TriggerInteract = 83,

		/*!
		* Transformが相対的にMove/Spin/Scaleする
		*/
		MoveTransform = 84,

		/*!
		* NPC会話機能
		*/
		CallDialogue = 85,

		// アクションタイプの最大値
		Max,

		// The same actions under the names the app uses; the app's own extra kinds follow from 1000.
		SET_COLOR_ACT = SetColor, Color = SetColor, SET_ROTATE_ACT = SetRotate, Rotation = SetRotate, SET_POS_ACT = SetPos, Position = SetPos,
		/// <summary>
		/// SET_SOUND_ACT, SOUND and SyncSound alias ChangeSound (7), not SetSound (36);
		/// SOUND_CONTENT and TimerEffectData further down alias SetSound.
		/// </summary>
		SET_SLIDE_ACT = SetSlide, Slide = SetSlide, SET_SOUND_ACT = ChangeSound, SOUND = ChangeSound, SyncSound = ChangeSound, CHAIR_ACT = ChairSit, ChangeSit = ChairSit,
		SET_WORLD_ACT = WorldChange, PICKUP_ACT = Pickup, TRYON_ACT = TryOnAvatar, CREATE_OBJECT_ACT = CreateObject, ObjectCreate = CreateObject,
		DESTROY_OBJECT_ACT = DestroyObject, OBJECT_DESTROY = DestroyObject, ADD_POS_ACT = AddPos, AddPosition = AddPos, ADD_ROTATION_ACT = AddRotation,
		/// <summary>
		/// VIDEO_CONTROL_ACT, VIDEOPLAYER and VideoPlayerControl are VideoPlayer (10), while the
		/// web player (64) is reached through SET_WEB_VIDEO_PLAYER and WEBVIDEO_PLAYER.
		/// </summary>
		TELEPORT_ACT = TeleportPlayer, SET_ACTIVE_ACT = SetActive, VIDEO_CONTROL_ACT = VideoPlayer, VIDEOPLAYER = VideoPlayer, VideoPlayerControl = VideoPlayer,
		SET_ANIMATOR_SPEED_SET_ACT = SetAnimatorSpeed, AnimatorSpeed = SetAnimatorSpeed, SET_ANIMATOR_PARAM_INT = SetAnimatorParameterInt, AnimatorParamInt = SetAnimatorParameterInt, SetAnimatorParamInt = SetAnimatorParameterInt,
		SET_ANIMATOR_PARAM_FLOAT = SetAnimatorParameterFloat, AnimatorParamFloat = SetAnimatorParameterFloat, SetAnimatorParamFloat = SetAnimatorParameterFloat,
		SET_ANIMATOR_PARAM_BOOL = SetAnimatorParameterBool, AnimatorParamBool = SetAnimatorParameterBool, SetAnimatorParamBool = SetAnimatorParameterBool,
		SET_ANIMATOR_PARAM_TRIGGER = SetAnimatorParameterTrigger, AnimatorParamTrigger = SetAnimatorParameterTrigger, SetAnimatorParamTrigger = SetAnimatorParameterTrigger,
		/// <summary>
		/// SetPositionRotation is SyncTransformVelocity (25), not SetTransform (75), and
		/// TransformByCenter is SyncTransform (24).
		/// </summary>
		SyncHolder = SyncHolderInfo, AttachHolder = SyncHolderInfo, TransformByCenter = SyncTransform, TransformAngleVelocity = SyncTransformVelocity, SetPositionRotation = SyncTransformVelocity,
		/// <summary>
		/// Add aliases SetVelocity (26), not AddPos (19) or AddRotation (20).
		/// </summary>
		SET_VELOCITY = SetVelocity, VelocityData = SetVelocity, Add = SetVelocity, SET_FORCE = SetForce, ForceData = SetForce, SET_PARTICLE_PLAY = SetParticlePlay,
		SET_COMPONENT_ACTIVE = SetComponentActive, ComponentActive = SetComponentActive, SET_TEXT = SetText, SET_LIGHT = SetLight, SET_ANGULARVELOCITY = SetAngularVelocity, AngularVelocityData = SetAngularVelocity,
		SET_PROCEDURE_CALL = ProcedureCall, SET_MATERIAL = SetMaterial, SetMat = SetMaterial, TIMELINE = Timeline, SOUND_CONTENT = SetSound, TimerEffectData = SetSound,
		/// <summary>
		/// TARGET_TEXTURE_CAMERA and its two other aliases are TargetTextureCameraActive (39),
		/// while TargetTextureCameraControl in the 1000 run is 1019, a separate value.
		/// </summary>
		POST_PROCESS = PostProcess, SWITCH_CAMERA = SwitchCamera, TARGET_TEXTURE_CAMERA = TargetTextureCameraActive, TARGETTEXTURECAMERAACTIVE = TargetTextureCameraActive, TargetTextureCamera = TargetTextureCameraActive,
		SELFIE_CAMERA = SelfieCamera, SetSelfieCamera = SelfieCamera, SelfieCameraControl = SelfieCamera, SET_URL = SetURL, WorldVideoURL = SetURL,
		SET_CHAT_PICKUP_INFO = ChatPickupInfo, PickupChatInfo = ChatPickupInfo, PickupRequest = ChatPickupInfo, SET_TOUCHPLAYER = TouchPlayer, TOUCHPLAYER = TouchPlayer,
		/// <summary>
		/// SET_TIMER, ONTIMER and Timer resolve to the HideInInspector-tagged OnTimer (44), so
		/// these names still reach that value.
		/// </summary>
		SET_TIMER = OnTimer, ONTIMER = OnTimer, Timer = OnTimer, SET_AMBIENTLIGHT = AmbientLight, SetAmbientLightAction = AmbientLight, SET_DIRECTIONALLIGHT = DirectionalLight, SetDirectionalLight = DirectionalLight,
		/// <summary>
		/// All four names on this line are LocalNotify (50), so once code holds the value it cannot
		/// tell which name was used.
		/// </summary>
		LOCAL_NOTIFY = LocalNotify, LOCAL_NOTIFY_MSG = LocalNotify, LOCAL_NOTIFY_PERMISSION = LocalNotify, GimmickAction_LocalNotify = LocalNotify,
		SCHEDULE_OFFSET_ACT = ScheduleOffset, SetScheduleOffset = ScheduleOffset, SET_ROOM_DOOR = RoomDoor, SET_ROOM_PRESENT = RoomPresent, ROOM_PRESENT = RoomPresent, PresentOpen = RoomPresent,
		/// <summary>
		/// PDF_DISPLAY and PdfDisplay are PDFDisplay (57), a separate value from PDFFullScreenView
		/// (68), whose alias is SET_PDF_FULLSCREEN.
		/// </summary>
		VALUE_STORAGE_ACT = ValueStore, VALUESTORE = ValueStore, FADE_COLOR_ACT = FadeColor, FadeColorAction = FadeColor, PDF_DISPLAY = PDFDisplay, PdfDisplay = PDFDisplay,
		SET_TEXTURE_ACT = SetTexture, SET_TEXTURE = SetTexture, TextureIndex = SetTexture, FLAG_STORAGE_ACT = FlagStore, WEB_PAGE_DISPLAY = WebPageDisplay, WEBPAGE_DISPLAY = WebPageDisplay, WebViewDisplay = WebPageDisplay,
		SET_RENDERER_VISIBILITY = RendererVisibility, RENDERER_VISIBILITY = RendererVisibility, SET_WEB_VIDEO_PLAYER = WebVideoPlayer, SET_LIVE_VIDEO_PLAYER = LiveVideoPlayer, SEND_LOG_KEY = SendLogKey,
		SET_IMAGE_FULLSCREEN = ImageFullScreenView, SET_PDF_FULLSCREEN = PDFFullScreenView, SET_PAYMENT_ACTION = Payment, SET_SAVE_DATA_UPDATE = SaveDataUpdate, SET_SAVE_DATA_RANKING = SaveDataRanking,
		/// <summary>
		/// OperateParticle has two spellings here, and both are 78.
		/// </summary>
		INQUIRY_SERVER_ACTION = InquiryServer, SET_ACTIVATE_OBJECT_BUNDLE = ActivateObjectBundle, SET_PLAYER = PlayerAction, OPERATE_PARTICLE = OperateParticle, OPARATE_PARTICLE = OperateParticle, WEB_REQUEST = WebRequest,
		/// <summary>
		/// SE_CONTROL_ACT starts at 1000 and each following name takes the next number, so SE_STOP
		/// is 1002 and SpatialTracking is 1020. Inserting a name into this run shifts every name
		/// after it.
		/// </summary>
		SE_CONTROL_ACT = 1000, SE_INTERRUPTION_ACT, SE_STOP, SE_PLATEAU, SE_SPECIAL_MIX, AUDIO_MIXER_SNAP_SHOT, AUDIO_MIXER_VALUE_RESET, Quest, AREnable, ARRequired, ScoreCount, ScoreReset,
		SessionScoreReset, StateStore, QRCodeRelay, RoundIndex, SmartphoneSaveIndex, TouchRequest, OperateDevice, TargetTextureCameraControl, SpatialTracking,
		/// <summary>
		/// These two aliases have explicit values, so they do not continue the 1000 run: Transform
		/// is MoveTransform (84) and WEBVIDEO_PLAYER is WebVideoPlayer (64).
		/// </summary>
		Transform = MoveTransform, WEBVIDEO_PLAYER = WebVideoPlayer,
	}
}
