//! ギミックアクション
/*!
*! 実行するギミックアクションの種類
*! ギミックアクション命令を追加する際はここに記載してください
*!
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Values are explicit and must never be reused or renumbered. Add new actions before Max,
	/// which is always one past the last value.
	/// </summary>
	public enum IW_GimmickActionType
	{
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
		/// HideInInspector keeps these entries out of editor selection while their values stay
		/// reserved.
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
		/// <summary>
		/// Has no comment of its own; it is paired with ActionControl.
		/// </summary>
		CancelActionControl = 81,

		/*!
		* ClientScreenにUrlを表示する
		*/
		ClientScreen = 82,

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
	}
}
