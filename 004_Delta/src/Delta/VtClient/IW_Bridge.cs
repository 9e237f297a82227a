using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.Mark;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using UnityEngine.UI;
using IwSdk.Common.Constant;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.Common.Loading;
using Delta.Device;
using Delta.Avatar;
using Delta.Ui.World;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Core.Utility;
using Delta.Sound;
using Delta.SaveData;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using static Delta.Network.WebRequest.AsyncBundleLoader.AvatarObjectCache;

namespace Delta.VtClient
{
	public class IW_Bridge : SingletonMonoBehaviour<IW_Bridge> {

		public delegate void WorldLoadFinish(bool success);
		public static WorldLoadFinish OnWorldLoadFinish;

		public enum CONFIG
		{
			PLAYER,
			MENU,
			RETURNOBJ,
		}

		private AnimatorOverrideController maleAnimController_;
		private AnimatorOverrideController femaleAnimController_;

		private System.Action<GameObject[]> onWorldLoad;

		public EventWebFilteringInfo eventWebFilteringInfo;

		public string Token {get; set;}
		public string CharacterUUID {get; set;}

		private string loadedName_ = "";

		private bool isInvisibleAvatarCheck;
		private struct ReturnObj
		{
			public GameObject obj;
			public int id;
		};
		private List<ReturnObj> objLis = new List<ReturnObj>();
		private int returnObjId_;
		private int ReturnObjIdTicketing()
		{
			returnObjId_++;
			return returnObjId_;
		}


		public IW_BridgeGimmick BridgeGimmick => bridgeGimmick;
		private IW_BridgeGimmick bridgeGimmick;

		private IW_SceneCameraBank worldCameraBank = null;

		public IW_SceneCameraBank SceneCameraBank => worldCameraBank;

		public Camera GetSelectedGimmickCamera()
		{
			return worldCameraBank?.GetSelectedCamera();
		}

		public static Camera GetCurrentCamera()
		{

			if (!HasInstance) {
				return null;
			}

			Camera currentCamera = getInstance.worldCameraBank?.GetSelectedCamera();
			if (currentCamera == null && SingletonMonoBehaviour<DeviceTypeManager>.HasInstance) {
				currentCamera = SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera;
			}

			return currentCamera;
		}

		public AsyncBundleLoader GetLoader()
		{
			return gameObject?.GetComponent<AsyncBundleLoader> ();
		}

		public bool WorldDownloadShowProgress { get; set; } = false;

		//---------------------------------------------
		public void Initialize()
		{
			returnObjId_ = 0;

			var loader = gameObject.GetComponent<AsyncBundleLoader>();
			if(loader == null)
			{
				loader = gameObject.AddComponent<AsyncBundleLoader>();
			}
			loader.Initialize();
			loader.GetComponent<AsyncBundleLoader>().WebURL = WebRequestManager.URL;

			Token = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accountToken;
			CharacterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			if(Token == null || Token == "" || CharacterUUID == null || CharacterUUID == "")
			{
				Debug.Log("-----------Unset Token !!------------");
			}

			loader.CharacterUUID = CharacterUUID;
			loader.AccountToken = Token;


			bridgeGimmick = this.gameObject.AddComponent<IW_BridgeGimmick>();


			if(AppConfig.projectId == AppConfig.ProjectId.DELTA)
			{
				maleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/MaleOverrideControllerInClient") as AnimatorOverrideController;
				femaleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/FemaleOverrideControllerInClient") as AnimatorOverrideController;
			}

			gameObject.name = "IW_Bridge";
		}

		private void Update()
		{
			var loader = gameObject.GetComponent<AsyncBundleLoader> ();
			if (loader == null) {
				return;
			}

			// 送られてきたものがあったら同期処理ができるようにする
			UpdateRequestCreateAvatar ();
		}

		//---------------------------------------------
		// ワールドをリクエスト
		public async Task RequestWorldAsync(string code, int binary_version = -1, System.Action<GameObject[]> callback = null)
		{
			if(code.Length < 1) return;
			if(loadedName_ != "")
			{
				await UnloadScene(loadedName_);
				loadedName_ = "";
			}
#if GIMMICK_DEBUG_LOG
			Debug.Log("load world");
#endif
			objLis.Clear();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();

			onWorldLoad = callback;

			var loader = gameObject.GetComponent<AsyncBundleLoader>();
			var subBinaryInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.subBinaryInfo;
			loader.SetFileCount(0, (subBinaryInfo != null ? subBinaryInfo.Length : 0) + 1);
			await loader.WaitAndLoadBundleTask(code, CategoryId.WORLD, WorldDownloadShowProgress, binary_version, WorldRequestDelegate_RemoveCamera, null, true, (isSuccess, asyncResult) =>
			{
				OnWorldLoadFinish?.Invoke(isSuccess);
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
			});
		}

		//---------------------------------------------
		// ワールドをリクエスト
		public void RequestLocalWorld(string bundlePath)
		{
			if(bundlePath.Length < 1) return;

			string file = System.IO.Path.GetFileName(bundlePath);
			string path = System.IO.Path.GetDirectoryName(bundlePath) + "/";

			var loader = gameObject.GetComponent<AsyncBundleLoader>();
			loader.StartLocalBundleLoad(file, path, CategoryId.WORLD, 0, WorldRequestDelegate_RemoveCamera, null);
		}

		/// <summary>
		/// 初期アバター(名なしアバター)かどうかを判定
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public bool IsCustomAvatar(string code , string downloadLicenseID)
		{
			if(AppConfig.DefaultAvatarEnabled && string.IsNullOrEmpty(code) && string.IsNullOrEmpty(downloadLicenseID)){
				return true;
			}else {
				return false;
			}

		}

		public bool IsOtherOriginalAvatar(string code)
		{
			if(string.IsNullOrEmpty(code))
			return false;

			if(!string.IsNullOrEmpty(code) && code.Contains("vrcapp"))
			return false;

			return true;
		}

		//---------------------------------------------
		// アバターをリクエスト
		public async Task RequestAvatarAsync(ulong entityId, string code, int binary_version = -1, CONFIG config = CONFIG.PLAYER, GameObject targetObj = null, System.Action<GameObject> callback = null , string character_uuid = null)
		{
		if(AppConfig.DefaultAvatarEnabled && string.IsNullOrEmpty(code))
		{
				RequestContext context = new RequestContext
				{
					requestId_ = -1,
					entityId_ = entityId
				};
#if GIMMICK_DEBUG_LOG
				Debug.Log("IW Bridge!!!! load Avatar" + config.ToString());
#endif
				if(string.IsNullOrEmpty(character_uuid)){
					character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
				}
				switch (config)
				{
					case CONFIG.PLAYER:
					DefaultAvatarDelegate( character_uuid, callback);//デフォルトアバター(なし名アバター)
					break;
					case CONFIG.MENU:
					if(callback == null){
						LoadManager.SetSelectAvatarLoad(true);
					}
					MenuDefaultAvatarDelegate(character_uuid, callback);//デフォルトアバター(なし名アバター)
					break;	
					case CONFIG.RETURNOBJ:
					if (!targetObj)
					{
						return;
					}
					ReturnObj obj;
					obj.obj = targetObj;
					obj.id = ReturnObjIdTicketing();
					this.objLis.Add(obj);
					var syncObject = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetSyncObject(entityId);
					if (syncObject != null)
					{
						syncObject.loadingAvatar = true;
						syncObject.QueueingAvatar = false;
					}
					if (isInvisibleAvatarCheck)
					{
						obj.obj.GetComponent<Delta.Network.RealTime.MunObjSync>().loadingAvatar = false;
						isInvisibleAvatarCheck = false;
					}
					ObjDefaultAvatarDelegate( character_uuid , obj.id);
					break;
					default:
					break;

				}
		}else{
				RequestContext context = new RequestContext
				{
					requestId_ = -1,
					entityId_ = entityId
				};
#if GIMMICK_DEBUG_LOG
				Debug.Log("IW Bridge!!!! load Avatar" + config.ToString());
#endif
				var loader = gameObject.GetComponent<AsyncBundleLoader>();
				switch (config)
				{
					case CONFIG.PLAYER:
						await loader.StartBundleLoadAsync(code, CategoryId.AVATAR, false, binary_version, AvatarDelegate, context);
						break;
					case CONFIG.MENU:
				if(callback == null){
					LoadManager.SetSelectAvatarLoad(true);
				}
						await loader.StartBundleLoadAsync(code, CategoryId.AVATAR, false, binary_version, MenuAvatarDelegate, context, callback);
						break;
					case CONFIG.RETURNOBJ:
						if (!targetObj)
						{
							return;
						}
						ReturnObj obj;
						obj.obj = targetObj;
						obj.id = ReturnObjIdTicketing();
						this.objLis.Add(obj);
						context.requestId_ = obj.id;
						var syncObject = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetSyncObject(entityId);
						if (syncObject != null)
						{
							syncObject.loadingAvatar = true;
							syncObject.QueueingAvatar = false;
						}
						if(code == "avt_99999999-9999-9999-9999-999999999999")
						{
							isInvisibleAvatarCheck = true;
							this.objLis.Remove(obj);
							if (syncObject != null)
							{
								syncObject.loadingAvatar = false;
							}
						}
						else
						{
							await loader.StartBundleLoadAsync(code, CategoryId.AVATAR, false, binary_version, ObjAvatarDelegate, context);
						}

						break;
					default:
						break;
				}

		}

		}

		//---------------------------------------------
		// MRアバターをリクエスト
		public void MrRequestAvator(string code)
		{
			if (code.Length < 1) return;
			var loader = gameObject.GetComponent<AsyncBundleLoader>();
			RequestContext context = new RequestContext{
				requestId_ = -1
			};
#if GIMMICK_DEBUG_LOG
			Debug.Log("IW Bridge!!!! load Avatar");
#endif
		}

		//!　ワールドシーンのアンロード
		public void UnloadScene()
		{
			if(loadedName_ != "")
			{
				StartCoroutine(UnloadScene(loadedName_));
				loadedName_ = "";
			}

		}

		//---------------------------------------------
		private IEnumerator UnloadScene(string delScn)
		{
			yield return SceneManager.UnloadSceneAsync(delScn);
		}

		//! アセットバンドルを要求し、取得できたら実行する関数
		/**
		@param isSuccess			取得成功：true/取得失敗：false
		@param assetName			アセット名
		@param isInstantiated		インスタンス化フラグ
		@param obj					アバタープレハブ
		@return 成功：true/失敗：false
		*/
		private bool AvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo)
		{
			//アバターロードの成功
			if (isSuccess && (null != obj))
			{
				GameObject avatar = (isInstantiated ? obj : UnityEngine.Object.Instantiate(obj)) as GameObject;
				if (null != avatar)
				{
					OriginalAvatarSetUp(femaleMotion, avatar,false);
				}
				SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMyAvatarInfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo);
				string code = context != null ? context.modelBinaryID : "";
				SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(avatar);
				SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(avatar, code);


				if(context != null)
				{
					RequestContext requestContext = (RequestContext)context;
					IW_BridgeGimmick.instance.RecheckPickupOnLoadModel(requestContext.entityId_, avatar);
				}
				return true;
			}
			return false;
		}

		/// <summary> 今後アバターを作る際に(原作者指定)の、オリジナルセットアップを行う処理を記述 </summary>
		public static void OriginalAvatarSetUp(bool femaleMotion, GameObject avatar , bool isForMenu)
		{
			IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom.MakeAdjustNode(avatar);

			// -----------------------------------------------
			// 取得したアバターの向きを調整する
			IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom customAvatar = null;
			if ( ! isForMenu && avatar.TryGetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>(out customAvatar) && customAvatar.IsBillboard){
				avatar.AddComponent<AvatarModelBillboard>();
			}

			// -----------------------------------------------
			// アニメーションを変更
			IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter avatarParam = avatar.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
			if(AppConfig.projectId == AppConfig.ProjectId.DELTA)
			{
				ReplaceBaseAnimation(GetAvatarAnimator(avatar), avatarParam);
			}
		}

		// アバターが見つからない場合のデフォルトアバター
		private void DefaultAvatarDelegate(string character_uuid,System.Action<GameObject> callback){

			StartCoroutine(DefaultAvatarLoadCoroutine(null,(GameObject avatar) => {
				// -----------------------------------------------
				// 取得したアバターの向きを調整する
				// ! IK情報設定
				IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom.MakeAdjustNode(avatar, false);

				SingletonMonoBehaviour<NetworkPlayerManager>.Instance.NotifyMyDefaultAvatarChanged(character_uuid);

				SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(avatar);
				Delta.Core.Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(avatar,"");//初期アバターは、ライセンスコードがないからやらない
				// -----------------------------------------------

				callback?.Invoke(avatar);//若干気持ち悪い実装になってて申し訳ない、PCのメインアバターロードを呼び出すため


			},character_uuid));
		}

		private void MenuDefaultAvatarDelegate(string character_uuid, System.Action<GameObject> callback){

			StartCoroutine(DefaultAvatarLoadCoroutine(null,(GameObject avatar) => {
				LoadManager.SetSelectAvatarLoad(false);
			callback?.Invoke(avatar);

			},character_uuid));
		}

		// 他ユーザーの初期アバター
		private void ObjDefaultAvatarDelegate(string character_uuid, int id)
		{
			var removeObjList = new List<ReturnObj>();
			foreach (var obj in objLis)
			{
				if (obj.id == id)
				{
					if (obj.obj)
					{
						var networkObj = obj.obj.GetComponent<Delta.Network.RealTime.MunObjSync>();
						if (networkObj && networkObj.EntityType == Delta.Network.RealTime.MunObjSync.ENTITY_TYPE.OtherPlayerCharacter)
						{
							networkObj.loadingAvatar = false;
							networkObj.CharacterID = character_uuid;
							var otherPlayer = networkObj.gameObject.GetComponent<OtherPlayer>();
							if (!otherPlayer)
							{
								otherPlayer = networkObj.gameObject.AddComponent<OtherPlayer>();
							}
							GameObject avatar = new GameObject("DefaultAvatar");
							avatar.AddComponent<Delta.Avatar.Default.DefaultAvatar>();
							avatar.AddComponent<Delta.Avatar.Default.DefaultAvatarWrapper>();
							otherPlayer.AvatarObj = avatar;
							otherPlayer.IsOnceCreated = true;
							otherPlayer.isDefaultAvatar = true;
							otherPlayer.CreateAvatar(networkObj.transform, true);

							removeObjList.Add(obj);
							break;
						}
					}
					removeObjList.Add(obj);
				}
			}
			foreach (var removeObj in removeObjList)
			{
				objLis.Remove(removeObj);
			}
		}

		/** <summary>
		* デフォルトアバターの実体生成・テクスチャ置き換え
		* avatarObjを原点に、子オブジェクトとして「足+各パーツ」の単一インスタンスを生成
		* avatarObjが渡されなかった場合は、新規にインスタンス化したものを返却
		* </summary>
		*/ 
		public IEnumerator DefaultAvatarLoadCoroutine(UnityEngine.GameObject avatarObj, System.Action<UnityEngine.GameObject> callback , string target_character_uuid = null)
		{
			//! 生成先アバタープレビューオブジェクト設定
			//! 指定が無ければ空オブジェクトを新規インスタンス化
			GameObject avatar = avatarObj;
			if (avatar == null)
			{
				avatar = new GameObject("DefaultAvatar");
			}
			if(target_character_uuid == null){
				target_character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			}
			if (avatar.GetComponent<Delta.Avatar.Default.DefaultAvatar>() == null)
			{
				avatar.AddComponent<Delta.Avatar.Default.DefaultAvatar>();
			}
			var defaultAvatarWrapper = avatar.GetComponent<Delta.Avatar.Default.DefaultAvatarWrapper>() ?? avatar.AddComponent<Delta.Avatar.Default.DefaultAvatarWrapper>();

			//! デフォルトアバター衣装取得(情報継承が終わっていないためサーバー情報を返却)
			bool is_request_completed = false;
			DefaultAvatarContainer.Data defaultAvatarContainerData = null;
			DefaultAvatarContainer.Detail.Request(target_character_uuid, (responseData) =>
			{
				if (responseData != null)
				{
					foreach (DefaultAvatarContainer.Detail.DetailData obj in responseData)
					{
						if (obj == null) continue;
						if (obj.characterUuid == target_character_uuid)
						{
							defaultAvatarContainerData = obj.defaultAvatar;
						}
					}
				}
				else
				{
					Debug.Log("Not Found Default Avatar Save Data.");
				}

				is_request_completed = true;
			}, (code, error) => is_request_completed = true);


			while (!is_request_completed)
			{
				yield return null;
			}
			//! Without the server's data no outfit is loaded: the bare avatar is handed back, so the caller still finishes
			if (defaultAvatarContainerData != null)
			{
				//! 足パーツ
				yield return defaultAvatarWrapper.LoadAvatar(defaultAvatarContainerData, avatar, () =>
				{
					//テクスチャ個別メモリ利用領域削減の為、ロード処理終了後に独立したテクスチャを削除する
					defaultAvatarWrapper.ClearIntermediateTexture();

					// -----------------------------------------------
					// 取得したアバターの向きを調整する
					//! IK情報設定
					IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom.MakeAdjustNode(avatar);

					// -----------------------------------------------
					// 性別にあわせたアニメーションをつけかえる
					var animator = avatar.GetComponentInChildren<Animator>();
					var genderType = defaultAvatarWrapper.GetGender() == Delta.Avatar.Default.DefaultAvatar.Gender.Female ? IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.FEMALE : IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.MALE;
					ReplaceBaseAnimation(animator, genderType);
				});
				callback?.Invoke(avatar);//若干汚い実装になっていて申し訳ない、PCの場合はAvatar生成後、デフォルトアバターで再び処理を呼び出さないと正しくアバターが生成されない為
			}
			else
			{
				callback?.Invoke(avatar);
			}
		}

		//! 他プレイヤーアバタープレハブ
		//! RequestAvatarDelegateの派生関数
		private bool ObjAvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo)
		{
			if (isSuccess && (null != obj))
			{
				RequestContext requestContext = (RequestContext)context;
				int id = requestContext.requestId_;
				bool isNCobj = false;
				var removeObjList = new List<ReturnObj>();
				foreach (var returnObj in objLis)
				{
					if (returnObj.id == id)
					{
						if(returnObj.obj)
						{
							var networkObj = returnObj.obj.GetComponent<Delta.Network.RealTime.MunObjSync>();
							if(networkObj && networkObj.EntityType == Delta.Network.RealTime.MunObjSync.ENTITY_TYPE.OtherPlayerCharacter){
								networkObj.loadingAvatar = false;

								var otherPlayer = networkObj.gameObject.GetComponent<OtherPlayer>();
								if (!otherPlayer)
								{
									otherPlayer = networkObj.gameObject.AddComponent<OtherPlayer>();
								}
								otherPlayer.AvatarObj = obj as GameObject;
								otherPlayer.IsOnceCreated = true;

								string NCbinaryCode = requestContext.modelBinaryID;
								otherPlayer.AvatarObjCode = NCbinaryCode;
								otherPlayer.AvatarObjStack++;

								obj = null;
								otherPlayer.isDefaultAvatar = false;
								if (isInstantiated)
								{
									otherPlayer.AvatarObj.SetActive(false);
								}
								otherPlayer.CreateAvatar(networkObj.transform, true);

								removeObjList.Add(returnObj);
								isNCobj = true;
								IW_BridgeGimmick.instance.RecheckPickupOnLoadModel(requestContext.entityId_, otherPlayer.munObjavatarObj);
								break;
							}
						}

						removeObjList.Add(returnObj);
					}
				}
				foreach (var removeObj in removeObjList)
				{
					objLis.Remove(removeObj);
				}
				if (!isNCobj)
				{
					Debug.LogError("No registration in returnobj list. [assetName: " + assetName + "] " + requestContext.modelBinaryID);
					DecrementCachedAvatar(requestContext.modelBinaryID);
				}

			}
			else
			{
				int id = ((RequestContext)context).requestId_;
				var removeObjList = new List<ReturnObj>();
				foreach (var returnObj in objLis)
				{
					if (returnObj.id == id)
					{
						removeObjList.Add(returnObj);
						if(!returnObj.obj){
							break;
						}
						var networkObj = returnObj.obj.GetComponent<Delta.Network.RealTime.MunObjSync>();
						if(!networkObj || networkObj.EntityType != Delta.Network.RealTime.MunObjSync.ENTITY_TYPE.OtherPlayerCharacter){
							break;
						}
						networkObj.loadingAvatar = false;
						break;
					}
				}
				foreach (var removeObj in removeObjList)
				{
					objLis.Remove(removeObj);
				}
			}
			return isSuccess;
		}

		// VR版ワールドセレクトでのアバターロード処理
		private bool MenuAvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo)
		{
			bool resultFlag = false;
			if (isSuccess && (null != obj))
			{
				GameObject avatar = (isInstantiated ? obj : UnityEngine.Object.Instantiate(obj)) as GameObject;
				if (null != avatar)
				{
					IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter avatarParam = avatar.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
					ReplaceBaseAnimation(GetAvatarAnimator(avatar), avatarParam);
				}
				resultFlag = true;
			}
			Delta.Ui.Common.Loading.LoadManager.SetSelectAvatarLoad(false);
			return resultFlag;
		}

		//! 現在自分のアバタープレハブ
		//! RequestAvatarDelegateの派生関数
		private void MyAvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, Object obj, AsyncBundleCallbackContext context)
		{
			RequestContext requestContext = (RequestContext)context;
			if (isSuccess && (null != obj))
			{
				if(!isInstantiated)
				{
					Object.Instantiate(obj);
				}
			}
		}

		private void FinishedEvent()
		{
			ActionLogger.Message("FinishedEvent() : Start");
			LoadManager.Instance.fadeinFinishedEvent.RemoveListener(FinishedEvent);
			isFadeinFinishedEvent = true;

			// !チケット制の場合のみ
			if (AppConfig.flowType == AppConfig.FlowType.Ticket)
			{
				if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.periodSetting == 0)
				{
					// 終了日を取得
					var requestData = EventPublishDateContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId);
					SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("event/publish_date", WebRequestManager.ReceiveType.Json, (WWWForm)requestData, () =>
					{
						EventPublishDateResponse response = EventPublishDateContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
						if(response.__bas.result == "OK"){
							if(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null){
								SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.endDate = response.__dat.endDate;
							}
						}
					});
				}
			}

			// チュートリアル表示（3D環境以外）
			if( !AppConfig.IsCloudGaming && IWClient.Instance.inRoom && SingletonMonoBehaviour<IW_Bridge>.Instance.EndGimmickSetting && Delta.SaveData.SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck", "") == "" ){
				var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/TutrialPopup", false, false) as PopupTutrial;
				popup.Initialize(1, 13, 1, true);
			}

			ActionLogger.Message("FinishedEvent() : End");
		}

		private void FinishedEvent2(System.Action<bool> callback = null)
		{
			var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AgeLimitPopup" , true) as PopupAgeLimit;
			popup.Initialize(() => 	// 承諾時
			{
				callback?.Invoke(true);
				SaveDataManager.SetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "AgeLimitCheck", true);
				SaveDataManager.Save_UserData();
			},
			() =>	// 拒否時
			{
				callback?.Invoke(false);
				SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();//メニューに戻す

				AutoTransition autoTransition = gameObject.GetComponent<AutoTransition>();
				if(autoTransition == null){
					autoTransition = gameObject.AddComponent<AutoTransition>();
				}else{
					Destroy(this.gameObject.GetComponent<AutoTransition>());
					autoTransition = gameObject.AddComponent<AutoTransition>();
				}
				autoTransition.Setup(AutoTransition.TransitionType.AgeLimitCancel, null);
			});
		}

		private bool WorldRequestDelegate_RemoveCamera(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo)
		{
			ActionLogger.MessageFormat("AfterWorldSceneLoad : {0}", requestName);
			if(!isSuccess)
			{
				LoadErrorPopup("text_system_error_iwbridge_1");	//	ワールドのデータ取得に失敗しました
				return false;
			}

			LoadManager.Instance.fadeinFinishedEvent.AddListener(FinishedEvent);
			
			bool isTrueAgeLimit = IwSdk.Component.Gimmick.World.IW_World.GetWorld().GetAttributeFlag(IwSdk.Common.Constant.IW_WorldAttributeFlag.AGELIMIT);
			bool ageLimitCheck = SaveDataManager.GetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "AgeLimitCheck",false);
			// !年齢制限対応
			if (isTrueAgeLimit && !ageLimitCheck)
			{
				LoadManager.Instance.fadeinStartingEvent = (callback) =>FinishedEvent2(callback);
			}

			var roomInfoManager = SingletonMonoBehaviour<RoomInfoManager>.Instance;
			roomInfoManager.ageLimitRoomFlag = isTrueAgeLimit;

			ActionLogger.Message("AfterWorldSceneLoad : 1");

			if(!isSuccess)
			{
				LoadErrorPopup("text_system_error_iwbridge_1");	//	ワールドのデータ取得に失敗しました
				return false;
			}
			string sceneName = Path.GetFileNameWithoutExtension(assetName);
			GameObject[] rootObjects = null;
			worldCameraBank = null;
			ActionLogger.Message("AfterWorldSceneLoad : 2");

			try
			{
				ActionLogger.Message("AfterWorldSceneLoad : 2-1");
				for (var i = 0; i < SceneManager.sceneCount; ++i)
				{
					var scene = SceneManager.GetSceneAt(i);
					if (scene.name == sceneName)
					{
						SceneManager.SetActiveScene(scene);
						loadedName_ = sceneName;
						rootObjects = scene.GetRootGameObjects();
						bridgeGimmick.AllRootObject = rootObjects;

						GameObject cameraBankObj = new GameObject("IW_SceneCameraBank");
						worldCameraBank = cameraBankObj.AddComponent<IW_SceneCameraBank>();
						ActionLogger.Message("AfterWorldSceneLoad : 2-1-1");
						
						Network.RealTime.FrontierNetworkManager.Instance.Connection(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString(), 20);
						ActionLogger.Message("AfterWorldSceneLoad : 2-1-2");
						break;
					}
				}

				ActionLogger.Message("AfterWorldSceneLoad : 2-2");

				// （モニターのために）ユーザー権限チェック
				UserInfoManager.Instance.UserAuthorityUpdate();

				bridgeGimmick.RoomPresentGimmick = new List<IW_Present>();
				GameObject[] allObjects = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));

				if (rootObjects != null)
				{
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-1");
					List<Camera> cameraList = new List<Camera>();
					IW_BridgeGimmick.instance.worldBuildUnixTime_ = 0;
					var worldParam = FindObjectOfType<IW_WorldParameter>();
					if(IW_BridgeGimmick.instance != null)
					{
						IW_BridgeGimmick.instance.worldParamter_ = worldParam;
						PlatformId platForm = PlatformId.VIVEPORT;
					#if UNITY_ANDROID
					platForm = PlatformId.OCULUS;
					#else 
					platForm = PlatformId.VIVEPORT;
					#endif
						//世界UTC年月日更新（制作日取得時刻は日本時刻固定取得のため時刻は気にしない）
						string makeDate = worldParam.GetMakeDate(platForm);
						if (!string.IsNullOrEmpty(makeDate))
						{
							makeDate = makeDate.Substring(0, makeDate.LastIndexOf("- "));
							System.DateTime dt;
							if (System.DateTime.TryParse(makeDate, out dt))
							{
								IW_BridgeGimmick.instance.worldBuildUnixTime_ = Delta.Core.GameTime.GameTimeManager.GetUnixTimeByDataTime(dt);
							}
						}
					}


					ActionLogger.Message("AfterWorldSceneLoad : 2-2-2");
					IW_WorldBuffer.SearchWorldUploadData(SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID);

					var staticObj = IW_BridgeGimmick.instance.FindStaticInWorld();
					if (staticObj != null && staticObj.TryGetComponent<IW_PDFBank>(out var pdfBank))
					{
						IW_BridgeGimmick.instance.MakeBuildedPDFList(pdfBank);
					}
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-3");
					List<IW_GimmickBase> activeList = new List<IW_GimmickBase>();
					List<IW_GimmickBase> disableList = new List<IW_GimmickBase>();

					ClearPostProcessLayer(SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera);

					List<IW_EntryAuthorityArea> autorityList = new List<IW_EntryAuthorityArea>();
					List<IW_VideoController> movieCtrList = new List<IW_VideoController>();
					List<IwSdk.Component.RideOn.IW_RideOnTarget> rideOnTargetList = new List<IwSdk.Component.RideOn.IW_RideOnTarget>();
					List<IW_GimmickAction_AudioChange> audioChangeActionList = new List<IW_GimmickAction_AudioChange>();
					List<IW_GimmickAction_InquiryServer> InquiryServerActionList = new List<IW_GimmickAction_InquiryServer>();
					List<IW_GeneralTag> allTagList = new List<IW_GeneralTag>();
					List<IW_ObjectContainer> allContainerList = new List<IW_ObjectContainer>();
					List<IW_ARObject> ARObjectList = new List<IW_ARObject>();
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-4");
					foreach (var rootObject in rootObjects)
					{
						var cameras = rootObject.GetComponentsInChildren<Camera>(true);
						autorityList.AddRange(rootObject.transform.GetComponentsInChildren<IW_EntryAuthorityArea>());
						rideOnTargetList.AddRange(rootObject.transform.GetComponentsInChildren<IwSdk.Component.RideOn.IW_RideOnTarget>());
						foreach (var cam in cameras)
						{
							Debug.Log("カメラ検出 " + cam.name);
							if(cam.targetTexture == null)
							{
								cam.enabled = false;
								if(worldCameraBank != null)
								{
									worldCameraBank.AddCamera(cam);
								}
							}
						
							if(cam.depth >= -1)
							{
								cam.depth = -2;
							}

							if(rootObject.tag == "MainCamera")
							{
								CopyPostProcessLayer(SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera, cam, rootObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>());
							}
						}
						var listener = rootObject.GetComponentsInChildren<AudioListener>();
						foreach (var list in listener)
						{
							Debug.Log("オーディオリスナー検出 " + list.name);
							list.enabled = false;
						}

						bridgeGimmick.OnSetupExec(rootObject, allObjects);

						var canvasies = rootObject.GetComponentsInChildren<Canvas>();
						foreach (var canvas in canvasies)
						{
							if (canvas.renderMode == RenderMode.WorldSpace)
							{
								canvas.worldCamera = SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.TargetCamera;
							}
						}

						var graphics = rootObject.GetComponentsInChildren<Graphic>(true);
						foreach (var graph in graphics)
						{
							IW_RegistHUDChild registBottomChild;
							if (graph.gameObject.TryGetComponent<IW_RegistHUDChild>(out registBottomChild))
							{
								Delta.Ui.GameMenu.MainMenu.Instance.Bottom.AddWorldUIParent(graph.gameObject, registBottomChild.Tag);
							}
						}

						IWAudioManager.Instance.LoadAudioSourcesInHierarchy(rootObject, Delta.Sound.AudioType.WORLD);

						var videoPlayers = rootObject.GetComponentsInChildren<IW_VideoPlayer>();
						foreach (var videoPlayer in videoPlayers)
						{
							var controller = videoPlayer.GetComponent<IW_VideoController>();
							if (controller == null)
							{
								controller = videoPlayer.gameObject.AddComponent<IW_VideoController>();
							}
							//ビデオプレイヤーの有無に関わらず, videoClipがあれば表示する
							if (controller != null)
							{
								controller.SetVideoClip();
								movieCtrList.Add(controller);
							}
						}

						IW_GimmickAction_SetVelocity[] velocities = rootObject.GetComponentsInChildren<IW_GimmickAction_SetVelocity>();
						foreach (var velocity in velocities)
						{
							foreach (var velocityTriggerObj in velocity.GetReceiver())
							{
								if (velocityTriggerObj == null)
								{
									continue;
								}
								Transform[] avatarColliderParents = new Transform[]
								{
									velocityTriggerObj.transform.Find(IW_GimmickAction_SetVelocity.AVATAR_VELOCITY_COLLISION_EXIT),
									velocityTriggerObj.transform.Find(IW_GimmickAction_SetVelocity.AVATAR_VELOCITY_COLLISION_ENTER)
								};
								IW_GimmickAction_SetVelocity.CVelocityData velocityData = velocity.CreateVelocityData();
								for (int i = 0; i < avatarColliderParents.Length; i++)
								{
									if (avatarColliderParents[i] == null)
									{
										continue;
									}
									var collision = avatarColliderParents[i].gameObject.AddComponent<IW_VelocityAvatarCollision>();
									collision.OnExitcheck = (i == 0);
									collision.ExitCheck = velocityData;
									collision.SyncActionObject = avatarColliderParents[i].parent.GetComponent<IW_GimmickSynchronize>();
									collision.HolderSync = avatarColliderParents[i].parent.GetComponent<IW_HolderSynchronize>();
								}
							}
						}

						System.Array.ForEach(rootObject.GetComponentsInChildren<IW_GimmickSynchronize>(true), (s) => s.CheckInList());
						
						var gimmickBases = rootObject.GetComponentsInChildren<IW_GimmickBase>(true);
						foreach (var gim in gimmickBases)
						{
							if (gim.gameObject.activeSelf)
							{
								activeList.Add(gim);
							}
							else
							{
								disableList.Add(gim);
							}
						}

						var keyup = rootObject.GetComponentsInChildren<IW_GimmickTrigger_OnKeyUp>(true);
						foreach(var ku in keyup)
						{
							if(!bridgeGimmick.keyupDic_.ContainsKey(ku.key_))
							{
								bridgeGimmick.keyupDic_.Add(ku.key_, new List<IW_GimmickBase>());
							}
							bridgeGimmick.keyupDic_[ku.key_].Add(ku.GetBelongGimmick());
						}
						var keydown = rootObject.GetComponentsInChildren<IW_GimmickTrigger_OnKeyDown>(true);
						foreach (var kd in keydown)
						{
							if (!bridgeGimmick.keyDownDic_.ContainsKey(kd.key_))
							{
								bridgeGimmick.keyDownDic_.Add(kd.key_, new List<IW_GimmickBase>());
							}
							bridgeGimmick.keyDownDic_[kd.key_].Add(kd.GetBelongGimmick());
						}
						var schedulevals = rootObject.GetComponentsInChildren<IW_GimmickTrigger_OnSchedule>(true);
						foreach (var sche in schedulevals)
						{
							bridgeGimmick.scheduleTriggers_.Add(sche);
							sche.IsReady = true;
						}
						var values = rootObject.GetComponentsInChildren<IW_GimmickTrigger_OnValue>(true);
						foreach (var val in values)
						{
							bridgeGimmick.valueTriggers_.Add(val);
						}

						var streams = rootObject.GetComponentsInChildren<IW_StreamingOBS>();
						foreach (var stream in streams)
						{
							if (stream == null)
								continue;

							if (stream.gameObject.GetComponent<IW_VideoControllerUMP>() == null)
							{
								var controller = stream.gameObject.AddComponent<IW_VideoControllerUMP>();
								stream.ControllerOBS = controller.SetupOBStoControllerUMP(stream, stream.GetComponent<IW_BridgeGimmickUI>());//ライブ配信配信機能更新により配信ギミックにIW_BridgeGimmickUIを足さなければいけなくなった古いコンテンツに対応するための処理
							}
						}

						var timer = rootObject.GetComponentsInChildren<IW_GimmickTrigger_OnTimer>(true);
						foreach(var tm in timer)
						{
							if(tm.gameObject.activeInHierarchy == false)
							{
								var syncs = tm.GetComponentsInParent<IW_GimmickSynchronize>(true);
								foreach(var sync in syncs)
								{
									if(sync != null)
									{
										sync.SetupSynchronize();
									}
								}
								tm.SetHoldrUpdate();
							}
						}
						
						var automations = rootObject.GetComponentsInChildren<IW_GimmickTrigger_OnAuto>(true);
						bridgeGimmick.AddAutoTrigger(automations);

						var audioactions = rootObject.GetComponentsInChildren<IW_GimmickAction_AudioChange>(true);
						audioChangeActionList.AddRange(audioactions);

						var InquiryServeractions = rootObject.GetComponentsInChildren<IW_GimmickAction_InquiryServer>(true);
						InquiryServerActionList.AddRange(InquiryServeractions);

						var allTag = rootObject.GetComponentsInChildren<IW_GeneralTag>(true);
						allTagList.AddRange(allTag);

						var allContainer = rootObject.GetComponentsInChildren<IW_ObjectContainer>(true);
						allContainerList.AddRange(allContainer);

						var ARObject = rootObject.GetComponentsInChildren<IW_ARObject>(true);
						ARObjectList.AddRange(ARObject);

						var pdfDisplays = rootObject.GetComponentsInChildren<IW_PDFDisplay>(true);

						foreach(var pdf in pdfDisplays)
						{
							if(pdf != null)
							{
								pdf.StoreInitialize();
							}
						}

						var mirrors = rootObject.GetComponentsInChildren<IW_Mirror>(true);
						foreach(var mirror in mirrors)
						{
							if(mirror != null)
							{
								mirror.MainCameraGetter = PassMainCamera;
							}
						}
						
						bridgeGimmick.RoomPresentGimmick.AddRange(rootObject.GetComponentsInChildren<IW_Present>(true));

						var gimmicks = rootObject.GetComponentsInChildren<IW_GimmickActionCluster>(true);
						foreach(var gimmick in gimmicks)
						{
							if(gimmick.GetActionType() == IW_GimmickActionType.ChangeSit)
							{
								gimmick.NeedHolder = false;
								foreach(var receiver in gimmick.GetReceiver())
								{
									var chair = receiver?.GetComponent<IW_Chair>() as IW_Chair;
									if(chair != null)
									{
										SingletonMonoBehaviour<Delta.VtClient.Gimmick.Chair.LocalChairManager>.Instance.AddChairList(chair);
									}
								}
							}

						}
					}
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-5");
					bridgeGimmick.SetWorldVideoGimmickList(movieCtrList);
					bridgeGimmick.SetAuthorityArea(autorityList);
					bridgeGimmick.RideOnTargetList = rideOnTargetList;
					bridgeGimmick.AudioChangeActionList = audioChangeActionList;
					bridgeGimmick.InquiryServerActionList = InquiryServerActionList;
					
					bridgeGimmick.AllTag = allTagList.ToArray();
					bridgeGimmick.AllContainer = allContainerList.ToArray();
					bridgeGimmick.ARObject = ARObjectList.ToArray();
					StartCoroutine(CheckAddBoxCollider(rootObjects));
					for (int i = 0; i < bridgeGimmick.RoomPresentGimmick.Count; i++)
					{
						bridgeGimmick.RoomPresentGimmick[i].PresentGimmickId = (uint)(i + 1);
					}

					bridgeGimmick.CameraBank = worldCameraBank != null ? worldCameraBank.gameObject : null;
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-6");
					if (onWorldLoad != null)
					{
						onWorldLoad(rootObjects);
						onWorldLoad = null;
					}
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-7");
					//! ワールドシーン読み込み完了後の初期処理
					//! アクティブ状態のギミック初期化
					foreach (var gim in activeList)
					{
						gim.FirstCrawl();
						gim.CallOnEnable(gim, true);
					}
					ActionLogger.Message("AfterWorldSceneLoad : 2-2-8");
					//! 非アクティブ状態のギミック初期化
					foreach (var gim in disableList)
					{
						gim.FirstCrawl();
					}
				}

				ActionLogger.Message("AfterWorldSceneLoad : 2-3");
				bridgeGimmick.GetPDFThumbnailCacheManager().Initialize(bridgeGimmick.pdfDisplayList);
				bridgeGimmick.GetThumbnailOnOffManager().Initialize(bridgeGimmick.WorldThumbnails);
				bridgeGimmick.SetupDynamicCreateObject();
				LightProbes.TetrahedralizeAsync();
				bridgeGimmick.InitAmbient();
				bridgeGimmick.RegistBuiltInClockTime();
				if(IW_GimmickSynchronize.SyncList.Count == 0)//誰もギミック触っていないワールドでも最後アクセス時間を送るように
				{
					Ui.World.RoomManager.SendCheckTimer();
				}

			}
			catch (System.Exception ex)
			{
				Debug.LogError("Error : Worlddata interpretation " + ex.ToString());
				LoadErrorPopup("text_system_error_iwbridge_2");	//	ワールドのデータ取得に失敗しました
				return false;
			}
			
			ActionLogger.Message("AfterWorldSceneLoad : 3");

			StartCoroutine(FinishInitializeWorldScene());
			ActionLogger.Message("AfterWorldSceneLoad : 4");

			return true;
		}

		public bool WorldRequestDelegate_SubScene(bool isSuccess, string requestName, string assetName, bool isInstantiated ,bool femaleMotion,Object obj, AsyncBundleCallbackContext context)
		{
			if(!isSuccess)
			{
				LoadErrorPopup("text_system_error_iwbridge_1");	//	ワールドのデータ取得に失敗しました
				return false;
			}
			string sceneName = Path.GetFileNameWithoutExtension(assetName);
			GameObject[] rootObjects = null;
			try
			{
				for(var i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i)
				{
					var scene = SceneManager.GetSceneAt(i);
					if(scene.name == sceneName)
					{
						rootObjects = scene.GetRootGameObjects();
						break;
					}
				}
				if(rootObjects != null)
				{
					IW_WorldBuffer.SearchWorldUploadData(SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID);

					foreach (var rootObject in rootObjects)
					{
						var cameras = rootObject.GetComponentsInChildren<Camera>(true);

						foreach (var cam in cameras)
						{
							Debug.Log("カメラ検出 " + cam.name);
							cam.enabled = false;
							if(cam.depth >= -1)
							{
								cam.depth = -2;
							}

						}
						var listener = rootObject.GetComponentsInChildren<AudioListener>();
						foreach(var list in listener)
						{
							Debug.Log("オーディオリスナー検出 " + list.name);
							list.enabled = false;	
						}
						IWAudioManager.Instance.LoadAudioSourcesInHierarchy(rootObject, Delta.Sound.AudioType.WORLD, false);

					}

					StartCoroutine(CheckAddBoxCollider(rootObjects));

				}
			}
			catch(System.Exception ex)
			{
				Debug.LogError("Error : Worlddata interpretation " + ex.ToString() );
				LoadErrorPopup("text_system_error_iwbridge_2");
			

				return false;
			}

			return true;
		}
		 
		private void LoadErrorPopup(string localiz)
		{
			LoadManager.Instance.fadeinFinishedEvent.RemoveListener(FinishedEvent);

			Delta.Ui.Common.Loading.LoadManager.Instance.LoadEnd();

			ErrorPopup.CreateTypeLocaliz(localiz).BackToTitleButtonSetting();
			PopupManager.Instance.SetMaskAlpha(1f);
		}

		//ワールド読み込み後の準備完了フラグ立て
		private IEnumerator FinishInitializeWorldScene()
		{
			ActionLogger.Message("FinishInitializeWorldScene() : Start");
			SubScene.LiveManager liveManager = FindObjectOfType<SubScene.LiveManager>();

			UnityEngine.Debug.Log("FinishInitializeWorldScene() : Start");

			while(RoomInfoManager.Instance.roomInfo == null)
			{
				yield return null;
			}
			ActionLogger.Message("FinishInitializeWorldScene() : 1");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 1");


			//アバター生成
			yield return MainScene.Instance.StartCoroutine(MainScene.Instance.LoadAvatarCoroutine());
			ActionLogger.Message("FinishInitializeWorldScene() : 2");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 2");


			var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
			var roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
			var requestData = GimmickContentListContainer.GetRequestData(userInfo.DeviceInfo.password, userInfo.DeviceInfo.location, System.Convert.ToInt32(roomId));

			// ギミック情報の取得
			WebRequestManager.Instance.StartRequest(GimmickContentListContainer.URL, WebRequestManager.ReceiveType.Json, (WWWForm)requestData, () =>
			{
				EndReceivePDFInfo = true;

				GimmickContentListResponse response = GimmickContentListContainer.GetResponse(WebRequestManager.Instance.JsonText);
				if (response.__bas.result == "OK")
				{
					//PDF情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickPdf)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (GimmickPdfContentInfo contentInfo in gyroInfo.gimmickPdfContentList)
						{
							contentInfo.fileName = UnityWebRequest.UnEscapeURL(contentInfo.fileName);
							contentInfo.thumbnailFileName = UnityWebRequest.UnEscapeURL(contentInfo.thumbnailFileName);

							string downloadURL = contentInfo.fileName;
							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = contentInfo.thumbnailNumber;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							bool isPdfDownload = contentInfo.isPdfDownload;
							bool isPdfSync = contentInfo.isPdfSync;
							bool isPdfSyncAvailableToAllUsers = contentInfo.isPdfSyncAvailableToAllUsers;

							if (!string.IsNullOrEmpty(gimmickName))
							{
								IW_Bridge.Instance.bridgeGimmick.SetThumbnailPdfAction(gimmickName, downloadPath, isPdfDownload, isPdfSync, isPdfSyncAvailableToAllUsers, false);
							}
							if (!string.IsNullOrEmpty(downloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetOverridePDFInfo(contentNumber, gimmickName, downloadPath, downloadURL, thumbnailNumber);
							}
							//！サムネイル画像の取得
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByPdfGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}

					//MOnD情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickMovieOnDemand)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (var contentInfo in gyroInfo.gimmickMovieOnDemandContentList)
						{
							contentInfo.thumbnailFileName = UnityWebRequest.UnEscapeURL(contentInfo.thumbnailFileName);

							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = 0;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							var playMovieAreaType = contentInfo.playMovieAreaType;
							var playMovieRange = contentInfo.playMovieRange;
							var rectangleWidthPlayMovieRange = contentInfo.rectangleWidthPlayMovieRange;
							var rectangleDepthPlayMovieRange = contentInfo.rectangleDepthPlayMovieRange;
							bool isMovieSync = contentInfo.isMovieSync;
							bool isMovieLoop = contentInfo.isMovieLoop;
							bool isMovieAutoPlay = contentInfo.isMovieAutoPlay;

							if (!string.IsNullOrEmpty(gimmickName))
							{
								switch ((GimmickSettingPopup.PlayMovieAreaType)playMovieAreaType)
								{
									case GimmickSettingPopup.PlayMovieAreaType.Circle:
										IW_Bridge.Instance.bridgeGimmick.SetThumbnailMovieAction(GimmickSettingPopup.GimmickType.MovieOnDemand, gimmickName, playMovieRange, isMovieSync, isMovieLoop, isMovieAutoPlay, false);
										break;
									case GimmickSettingPopup.PlayMovieAreaType.Rectangle:
										IW_Bridge.Instance.bridgeGimmick.SetThumbnailMovieAction(GimmickSettingPopup.GimmickType.MovieOnDemand, gimmickName, rectangleWidthPlayMovieRange, rectangleDepthPlayMovieRange, isMovieSync, isMovieLoop, isMovieAutoPlay, false);
										break;
									default:
										break;
								}
							}
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}

					//MnL情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickMovieLive)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (var contentInfo in gyroInfo.gimmickMovieLiveContentList)
						{
							contentInfo.thumbnailFileName = UnityWebRequest.UnEscapeURL(contentInfo.thumbnailFileName);

							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = 0;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							var playMovieAreaType = contentInfo.playMovieAreaType;
							var playMovieRange = contentInfo.playMovieRange;
							var rectangleWidthPlayMovieRange = contentInfo.rectangleWidthPlayMovieRange;
							var rectangleDepthPlayMovieRange = contentInfo.rectangleDepthPlayMovieRange;

							if (!string.IsNullOrEmpty(gimmickName))
							{
								switch ((GimmickSettingPopup.PlayMovieAreaType)playMovieAreaType)
								{
									case GimmickSettingPopup.PlayMovieAreaType.Circle:
										IW_Bridge.Instance.bridgeGimmick.SetThumbnailMovieAction(GimmickSettingPopup.GimmickType.MovieLive, gimmickName, playMovieRange, true, false, false, false);//ライブ配信は、MovieOnDemandギミック同様音声外漏れ防止のため同期機能を常時ONに
										break;
									case GimmickSettingPopup.PlayMovieAreaType.Rectangle:
										IW_Bridge.Instance.bridgeGimmick.SetThumbnailMovieAction(GimmickSettingPopup.GimmickType.MovieLive, gimmickName, rectangleWidthPlayMovieRange, rectangleDepthPlayMovieRange, true, false, false, false);//ライブ配信は、MovieOnDemandギミック同様音声外漏れ防止のため同期機能を常時ONに
										break;
									default:
										break;
								}
							}
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}

					//Bro情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickWebview)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (GimmickWebviewContentInfo contentInfo in gyroInfo.gimmickWebviewContentList)
						{
							contentInfo.thumbnailFileName = UnityWebRequest.UnEscapeURL(contentInfo.thumbnailFileName);

							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = 0;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							if (!string.IsNullOrEmpty(gimmickName))
							{
								IW_Bridge.Instance.bridgeGimmick.SetThumbnailWebviewAction(gimmickName, downloadPath, false);
							}
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}

					//Btb情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickBrowser)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (GimmickBrowserContentInfo contentInfo in gyroInfo.gimmickBrowserContentList)
						{
							contentInfo.thumbnailFileName = UnityWebRequest.UnEscapeURL(contentInfo.thumbnailFileName);

							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = 0;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							if (!string.IsNullOrEmpty(gimmickName))
							{
								IW_Bridge.Instance.bridgeGimmick.SetThumbnailBrowserAction(gimmickName, downloadPath, false);
							}
							//！サムネイル画像の取得
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}

					//Stl情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickImage)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (GimmickImageContentInfo contentInfo in gyroInfo.gimmickImageContentList)
						{
							contentInfo.fileName = UnityWebRequest.UnEscapeURL(contentInfo.fileName);
							contentInfo.thumbnailFileName = UnityWebRequest.UnEscapeURL(contentInfo.thumbnailFileName);

							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = 0;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							bool isImageFullScreen = contentInfo.isImageFullScreen;

							if (!string.IsNullOrEmpty(gimmickName))
							{
								IW_Bridge.Instance.bridgeGimmick.SetThumbnailImageAction(gimmickName, downloadPath, isImageFullScreen, false);
							}
							//！サムネイル画像の取得
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}

					//ShC情報の取得
					foreach (GimmickContentListInfo gyroInfo in response.__dat.gimmickShareCamera)
					{
						string gimmickName = gyroInfo.gimmickName;
						foreach (GimmickShareCameraContentInfo contentInfo in gyroInfo.gimmickShareCameraContentList)
						{
							string downloadPath = contentInfo.path;
							int contentNumber = contentInfo.contentNumber;
							int thumbnailNumber = 0;
							string thumbnailDownloadURL = contentInfo.thumbnailPath;
							float playShareCameraRange = contentInfo.playShareCameraRange;
							bool isShareCameraAvailableToAllUsers = contentInfo.isShareCameraAvailableToAllUsers;
							int shareCameraBitrate = contentInfo.shareCameraBitrate;

							if (!string.IsNullOrEmpty(gimmickName))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailShareCameraAction(gimmickName, playShareCameraRange, shareCameraBitrate, isShareCameraAvailableToAllUsers, false);
							}

							//！サムネイル画像の取得
							if (!string.IsNullOrEmpty(thumbnailDownloadURL))
							{
								IW_Bridge.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickName, thumbnailDownloadURL, thumbnailNumber);
							}
						}
					}
					SingletonMonoBehaviour<ShareContentManager>.Instance.gimmickContentListResponseCache = response;
					EndGimmickSetting = true;
					videoSelectorInitCoroutine = StartCoroutine(VideoSelector.main(this));
				}
			}, null);
			ActionLogger.Message("FinishInitializeWorldScene() : 3");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 3");

			Ui.GameMenu.MainMenu.Instance.purchaseHistory.Initialize();

			ActionLogger.Message("FinishInitializeWorldScene() : 4");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 4");
			//イベント対象状況を取得
			var requestDatares = EventWebFilteringContainer.GetRequestData(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid, SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.eventId);

			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/event/gimmick_detail", WebRequestManager.ReceiveType.Json, (WWWForm)requestDatares, () =>
			{
				eventWebFilteringInfo = EventWebFilteringContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
			});

			ActionLogger.Message("FinishInitializeWorldScene() : 5");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 5");

			//！データポイントパネルの初期化
			bridgeGimmick.InitialSaveDataPointPanel();

			//！セーブデータの取得
			bridgeGimmick.RequestSaveDataAllGet();

			//！ランキングデータの取得
			bridgeGimmick.RequestRankingDataAllGet();

			ActionLogger.Message("FinishInitializeWorldScene() : 6");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 6");
			//! 送信先エリア設定士終えるまで待機
			while (!isEndMonitorSearch)
			{
				yield return null;
			}
			ActionLogger.Message("FinishInitializeWorldScene() : 7");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 7");

			while (!SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar)
			{
				yield return null;
			}
			ActionLogger.Message("FinishInitializeWorldScene() : 8");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 8");
			// 位置調整挿入(プレイヤーの生成が完了するまで待機)
			while (SingletonMonoBehaviour<MoveManager>.Instance.Avatar == null)
			{
				yield return null;
			}
			ActionLogger.Message("FinishInitializeWorldScene() : 9");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 9");	


			yield return new WaitForSeconds(1f);
			//！キャラクターを接地
			SingletonMonoBehaviour<MoveManager>.Instance.GroundAvatar(0.3f, true);
			//! 位置補正終了

			if(SingletonMonoBehaviour<Ui.Common.ClickBlocker>.HasInstance)
				SingletonMonoBehaviour<Ui.Common.ClickBlocker>.Instance.Close(Ui.Common.ClickBlocker.LayerId.Back);

			// IK準備完了
			IKController.updateFootPosEnabled = true;

			isEndFinishInitializeWorldScene = true;

			ActionLogger.Message("FinishInitializeWorldScene() : 10");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 10");
			//ワールドシーンの読み込みが全部終了したので、ローディング画面OFF

			if(liveManager == null || !liveManager.IsLoading)
			{
				LoadManager.Instance.LoadEnd();
			}

			ActionLogger.Message("FinishInitializeWorldScene() : 11");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : 11");

			IW_BridgeGimmick.instance.SetWorldChangesGimmick();

			ActionLogger.Message("FinishInitializeWorldScene() : End");
			UnityEngine.Debug.Log("FinishInitializeWorldScene() : End");
		}

		private Camera PassMainCamera()
		{
			var mainCam = SingletonMonoBehaviour<DeviceTypeManager>.Instance;
			if(mainCam != null)
			return mainCam.TargetCamera;
			else
			return null;
		}


		private static void CopyPostProcessLayer(Camera toCamera, Camera fromCamera, UnityEngine.Rendering.PostProcessing.PostProcessLayer fromLayer)
		{
			if (toCamera == null || fromCamera == null || fromLayer == null)
				return;

			var hasToLayer = toCamera.gameObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
			if (hasToLayer == null)
				return;

			if(fromLayer.volumeTrigger != null)
			{
				if(fromLayer.volumeTrigger == fromCamera.gameObject.transform)
				{
					hasToLayer.volumeTrigger = toCamera.gameObject.transform;
				}
				else
				{
					hasToLayer.volumeTrigger = fromLayer.volumeTrigger;
				}
			}
			hasToLayer.volumeLayer = LayerMask.GetMask("Delta_PostProcessing");
			hasToLayer.antialiasingMode = fromLayer.antialiasingMode;
            hasToLayer.fastApproximateAntialiasing.fastMode = fromLayer.fastApproximateAntialiasing.fastMode;
            hasToLayer.fastApproximateAntialiasing.keepAlpha = fromLayer.fastApproximateAntialiasing.keepAlpha;
            hasToLayer.subpixelMorphologicalAntialiasing.quality = fromLayer.subpixelMorphologicalAntialiasing.quality;
            hasToLayer.temporalAntialiasing.jitterSpread = fromLayer.temporalAntialiasing.jitterSpread;
            hasToLayer.temporalAntialiasing.stationaryBlending = fromLayer.temporalAntialiasing.stationaryBlending;
            hasToLayer.temporalAntialiasing.motionBlending = fromLayer.temporalAntialiasing.motionBlending;
            hasToLayer.temporalAntialiasing.sharpness = fromLayer.temporalAntialiasing.sharpness;
		}

		public static void ClearPostProcessLayer(Camera toCamera)
		{
			if (toCamera == null)
				return;

			var hasToLayer = toCamera.gameObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
			if (hasToLayer == null)
				return;

			hasToLayer.volumeLayer = LayerMask.GetMask("Delta_PostProcessing");
			hasToLayer.antialiasingMode = UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.None;
		}

		public static void ReplaceBaseAnimation(Animator animator, IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType gender)
		{
			var clientAnimController = (gender == IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.FEMALE)
															? getInstance.femaleAnimController_ : getInstance.maleAnimController_;
			ReplaceBaseAnimation(animator, clientAnimController, null);
		}

		public static void ReplaceBaseAnimation(Animator animator, IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter avatarParam)
		{
			var gender = (avatarParam == null) ? IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.MALE : avatarParam.MotionGender;
			var clientAnimController = (gender == IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.FEMALE)
																	? getInstance.femaleAnimController_ : getInstance.maleAnimController_;
			ReplaceBaseAnimation(animator, clientAnimController, avatarParam);
		}

		public static Animator GetAvatarAnimator(GameObject avatar)
		{
			return avatar == null ? null : avatar.GetComponentInChildren<Animator>();
		}

		private static void ReplaceBaseAnimation(Animator animator, AnimatorOverrideController clientAnimator, IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter avatarParam)
		{
			if (animator == null || clientAnimator == null)
				return;

			//ロボット上、ルートモーションを使用すると教室床に対してキャラクターの足がめり込んでしまうため、
			//クライアント側でルートモーションを外す
			animator.applyRootMotion = false;

			AnimatorOverrideController controller = null;
			if(animator.runtimeAnimatorController == null)
			{
				animator.runtimeAnimatorController = UnityEngine.Object.Instantiate(clientAnimator);
			}
			else if(animator.runtimeAnimatorController.GetType() == typeof(AnimatorOverrideController))
			{
				if(animator.runtimeAnimatorController.name != "NoOverrideController"){
					controller = (AnimatorOverrideController)animator.runtimeAnimatorController;
					//制作者指定のアニメーションの状態保持のためOverrideControllerを退避しておく
					if(avatarParam != null)
					{
						avatarParam.OldAnimator = controller;
					}
					AnimatorOverrideController newController = UnityEngine.Object.Instantiate(clientAnimator);
					List<KeyValuePair<AnimationClip, AnimationClip>> tempAnimsOld = new List<KeyValuePair<AnimationClip, AnimationClip>>();
					controller.GetOverrides(tempAnimsOld);

					List<KeyValuePair<AnimationClip, AnimationClip>> tempAnims = new List<KeyValuePair<AnimationClip, AnimationClip>>();
					List<KeyValuePair<AnimationClip, AnimationClip>> tempAnimsNew = new List<KeyValuePair<AnimationClip, AnimationClip>>();
					clientAnimator.GetOverrides(tempAnimsNew);

					foreach (var newAnim in tempAnimsNew)
					{
						var target = newAnim.Key;
						bool check = false;
						foreach (var oldAnim in tempAnimsOld)
						{
							if (oldAnim.Value != null && oldAnim.Key.name == target.name)
							{
								var pair = new KeyValuePair<AnimationClip, AnimationClip>(target, oldAnim.Value);
								tempAnims.Add(pair);
								check = true;
								break;
							}
						}
						if (!check)
						{
							var pair = new KeyValuePair<AnimationClip, AnimationClip>(target, null);
							tempAnims.Add(pair);
						}
					}

					newController.ApplyOverrides(tempAnims);
					animator.runtimeAnimatorController = newController;
				}


			}
		}

		public IEnumerator CheckAddBoxCollider(GameObject[] roots)
		{
			yield return null;
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Pc)
			{
				yield break;
			}
			if (roots != null)
			{
				Debug.Log("CheckAddBoxCollider()");
				int ignoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
				foreach (var obj in roots)
				{
					if (obj == null)
					{
						continue;
					}
					var btns = obj.GetComponentsInChildren<IW_Trigger>();
					foreach (var btn in btns)
					{
						if (btn.transform.gameObject.layer != ignoreRaycast || btn.gameObject.GetComponent<Button>() == null || btn.gameObject.GetComponent<BoxCollider>() != null)
						{
							continue;
						}
						var rectTrans = btn.gameObject.GetComponent<RectTransform>();
						if (rectTrans == null)
						{
							continue;
						}
						string name = "";
						Transform cur = btn.transform;
						do
						{
							if (string.IsNullOrEmpty(name))
							{
								name = string.Format("{0}", cur.gameObject.name);
							}
							else
							{
								name = string.Format("{0}/{1}", cur.gameObject.name, name);
							}
							cur = cur.transform.parent;
						} while (cur != null);
						Debug.Log(string.Format("ObjectName={0}", name));
						BoxCollider collider = btn.transform.gameObject.AddComponent<BoxCollider>();
						collider.isTrigger = true;
						collider.size = new Vector3(rectTrans.sizeDelta.x, rectTrans.sizeDelta.y, 1.0f);
						btn.transform.gameObject.layer = LayerMask.NameToLayer("Default");
					}
				}
			}
		}

		//-------------------------------
		// !　以下、Develop系の処理
		//-------------------------------
		public int dummyModelNum {get;set;} = 10;
		public float dummyModelRange {get;set;} = 5;
		public bool EndReceivePDFInfo {get;set;} = false;
		public bool EndGimmickSetting {get;set;} = false;

		public bool isEndMonitorSearch { get; set; } = false;
		public bool isEndFirstTimeThumbnailOnOffCheck { get; set; } = false;

		public Coroutine videoSelectorInitCoroutine { get; set; } = null;

		public bool isEndFinishInitializeWorldScene { get; set; } = false;
		public bool isFadeinFinishedEvent { get; set; } = false;

		private GameObject dummyModel_;

		public void DevelopCreateDummyModel(int modelNum, Vector3 center, float randRange)
		{
		}

		public Delta.SROptions.RandomLoadAvatarModel GetDevelopRandomModelMaker()
		{
			return null;
		}

		public void ClearDevelopRandomModelMaker()
		{
		}

		private class RequestCreateAvatarInfo
		{
			public ulong entityId;
			public string code;
			public int binary_version = -1;
			public CONFIG config;
			public UnityEngine.GameObject targetObj;
			public System.Action<UnityEngine.GameObject> callback;
			public string character_uuid;
			public string downloadLicenseID;
			public int personalityName;

			public RequestCreateAvatarInfo(ulong entityId, string code, int binary_version, CONFIG config, GameObject targetObj,
				System.Action<UnityEngine.GameObject> callback, string character_uuid, string downloadLicenseID, int personalityName)
			{
				this.entityId = entityId;
				this.code = code;
				this.binary_version = binary_version;
				this.config = config;
				this.targetObj = targetObj;
				this.callback = callback;
				this.character_uuid = character_uuid;
				this.downloadLicenseID = downloadLicenseID;
				this.personalityName = personalityName;
			}
		}

		private List<RequestCreateAvatarInfo> requestCreateAvatarInfos_ = new List<RequestCreateAvatarInfo>();
		private List<RequestCreateAvatarInfo> requestCreateAvatarInfos { get { return requestCreateAvatarInfos_; } }

		public void AddRequestCreateAvatar(ulong entityId, string code, int binary_version = -1, CONFIG config = CONFIG.PLAYER, GameObject targetObj = null,
			System.Action<UnityEngine.GameObject> callback = null, string character_uuid = null, string downloadLicenseID = null, int personalityName = 0)
		{
			var result = requestCreateAvatarInfos.Find((a) => { return a.entityId == entityId && a.code == code; });
			if (result == null)
			{
				result = new RequestCreateAvatarInfo(entityId, code, binary_version, config, targetObj, callback, character_uuid, downloadLicenseID, personalityName);
				requestCreateAvatarInfos.Add(result);
				var sync = SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.GetSyncObject(result.entityId);
				if (sync != null)
				{
					sync.QueueingAvatar = true;
				}
			}
		}

		public void RemoveRequestCreateAvatar(ulong entityId)
		{
			for (int i = requestCreateAvatarInfos.Count - 1; i >= 0; i--)
			{
				var info = requestCreateAvatarInfos[i];
				if (info.entityId == entityId)
				{
					var sync = SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.GetSyncObject(info.entityId);
					if (sync != null)
					{
						sync.QueueingAvatar = false;
					}
					requestCreateAvatarInfos.RemoveAt(i);
				}
			}
		}

		private async void UpdateRequestCreateAvatar()
		{
			if (requestCreateAvatarInfos.Count > 0)
			{
				AsyncBundleLoader loader = GetLoader();
				if (loader != null && loader.waitAsyncListCount == 0 && objLis.Count == 0)
				{
					RequestCreateAvatarInfo info = requestCreateAvatarInfos[0];
					requestCreateAvatarInfos.RemoveAt(0);
					if (IsOtherOriginalAvatar(info.code))
					{
						ReturnObj obj;
						obj.obj = info.targetObj;
						obj.id = ReturnObjIdTicketing();
						objLis.Add(obj);
						RequestContext context = new RequestContext();
						context.requestId_ = obj.id;
						context.entityId_ = info.entityId;
						var syncObject = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetSyncObject(info.entityId);
						if (syncObject != null)
						{
							syncObject.loadingAvatar = true;
							syncObject.QueueingAvatar = false;
						}
						await LoadOrCacheAvatar(info.entityId, info.code, info.binary_version,
							new AsyncBundleLoader.AsyncDelegate(ObjAvatarDelegate), context);
					}
					else
					{
						await RequestAvatarAsync(info.entityId, info.code, info.binary_version, info.config, info.targetObj, info.callback, info.character_uuid);
					}
				}
			}
		}

		public async Task CreateMyOriginalAvatar(ulong entityId, string code, int binary_version = -1)
		{
			if (IsOtherOriginalAvatar(code) )
			{
				await LoadOrCacheAvatar(entityId, code, binary_version, new AsyncBundleLoader.AsyncDelegate(AvatarDelegate),loadInvisible:true);
			}
			else
			{
				await RequestAvatarAsync(IWClient.Instance.PlayerEntityID, code, binary_version);
			}
		}

		public GameObject GetAndIncrementCachedPrefab(string code, ulong entityId)
		{
			var result = GetLoader().AvatarChache.IncrementCache(code, entityId);
			if (result != null)
			{
				return result.avatarModel_ as GameObject;
			}
			return null;
		}

		public async Task LoadOrCacheAvatar(ulong entityId, string code, int binary_version = -1, AsyncBundleLoader.AsyncDelegate delg = null, RequestContext context = null,bool loadInvisible = false)
		{
			try
			{
				if (context == null)
				{
					context = new RequestContext();
					context.requestId_ = -1;
					context.entityId_ = entityId;
				}
				context.modelBinaryID = code;
				var result = GetLoader().AvatarChache.IncrementCache(code, entityId);
				if (result != null)
				{
					delg(true, code, result.modelName_, false, false, result.avatarModel_, context, null);
				}
				else
				{
					await GetLoader().WaitAndLoadBundleTask(code, CategoryId.AVATAR, false, binary_version, delg, context, false, (isSuccess, asyncResult) =>
					{
						if (!isSuccess)
						{
							AddBlackList(asyncResult, code, binary_version);
						}
					});
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError(e?.ToString() ?? "");
			}
		}


		private void AddBlackList(AsyncBundleLoader.AsyncResult result, string binaryId, int version)
		{
			if (result == null || GetLoader() == null)
			{
				return;
			}
			switch (result.failState_)
			{
				case AsyncBundleLoader.LoadState.Download:
					if (result.httpCode_ != 0)
					{
						bool is404 = false;
						if (!string.IsNullOrEmpty(result.httpErrorJson_))
						{
							var res = JsonUtility.FromJson<Delta.Network.WebRequest.BinaryResponse>(result.httpErrorJson_);
							var error = res.__err;
							if(error.errCode == -16000)
							{
								is404 = true;
							}
						}
						if (is404)
						{
							GetLoader().BlackList.AddBlackList(binaryId, version, AsyncBundleLoader.AsyncBundleBlackList.Reason.HTTP_404);
						}
					}
					break;
				case AsyncBundleLoader.LoadState.CryptRequest:
					GetLoader().BlackList.AddBlackList(binaryId, version, AsyncBundleLoader.AsyncBundleBlackList.Reason.DecryptKey);
					break;
				case AsyncBundleLoader.LoadState.Decode:
					GetLoader().BlackList.AddBlackList(binaryId, version, AsyncBundleLoader.AsyncBundleBlackList.Reason.Decrypt);
					break;
				case AsyncBundleLoader.LoadState.FileSave:
					break;
			}
		}

		public void obsolete_RequestOtherAvatarOrCache(ulong entityId, string code, int binary_version = -1, GameObject targetObj = null,
				System.Action<UnityEngine.GameObject> callback = null, string character_uuid = null, string downloadLicenseID = null, int personalityName = 0)
		{
			RequestContext context = new RequestContext();
			context.requestId_ = -1;
			context.entityId_ = entityId;
			context.modelBinaryID = code;
			Debug.LogError("キャッシュまたはキュー積み");
			var result = GetLoader().AvatarChache.IncrementCache(code, entityId);
			if (result != null)
			{
				ReturnObj obj;
				obj.obj = targetObj;
				obj.id = ReturnObjIdTicketing();
				this.objLis.Add(obj);
				context.requestId_ = obj.id;
				ObjAvatarDelegate(true, code, result.modelName_, false, false, result.avatarModel_, context, null);
				RemoveRequestCreateAvatar(entityId);
			}
			else
			{
				AddRequestCreateAvatar(entityId, code, binary_version, CONFIG.RETURNOBJ, targetObj, callback, character_uuid, downloadLicenseID, personalityName);
			}
		}

		public void IncrementCachedAvatar(string code, ulong entityId)
		{
			GetLoader()?.AvatarChache?.IncrementCache(code, entityId);
		}

		public void DecrementCachedAvatar(string code)
		{
			GetLoader()?.AvatarChache?.DecrementCache(code);
		}

		public void ClearCachedAvatar(string exclude)
		{
			GetLoader()?.AvatarChache?.ClearCacheCounter(exclude);
		}

		public void ClearBlackList()
		{
			GetLoader()?.BlackList.ClearList();
		}
	};
}
