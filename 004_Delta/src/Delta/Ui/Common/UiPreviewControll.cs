/*
 * Drives the avatar customization preview. It keeps three save slots of default-avatar part data
 * plus one default data set per gender, and builds the preview GameObject under previewParent. The
 * preview comes either from slot data through DefaultAvatarWrapper, or from an original avatar or
 * item bundle loaded asynchronously. Initialize seeds the slots from DefaultAvatarCache and
 * selects a slot through SetEditAvatarInfo; CreateAvatar or CreateObj then builds the preview. The
 * part setters change the wrapper, reload or redress, and write the new id into the selected
 * slot's data. Save posts the result and hands the preview object over to the local player. A
 * shared loadingCount ticket makes stale asynchronous loads drop their result.
 */
namespace Delta.Ui.Common
{
	using System.Collections;
	using UnityEngine;
	using Delta.Core.Utility;
	using Delta.Avatar;
	using Delta.Avatar.Default;
	using Delta.Device;
	using Delta.Network.Container;
	using Delta.Network.Master;
	using Delta.VtClient;
	using Delta.Network.RealTime;
	using Delta.Network.WebRequest;

	/// <summary> プレビュー全体制御 </summary>
	public class UiPreviewControll : MonoBehaviour
	{
		/// <summary> パーツが非アクティブなID </summary>
		public const int DEACTIVE_PARTS_ID = -1;

		/// <summary> アバターのセーブスロット数 </summary>
		public const int SAVE_DATA_SLOT_COUNT = 3;

		/// <summary> プレイヤーが表示できるレイヤ </summary>
		private const string PLAYER_LOCAL_LAYER = "Delta_PlayerLocal";

		/// <summary>
		/// Index into defaultSettings (two entries), derived with DefaultAvatar.GetGenderInnerIndex
		/// from the selected slot's gender; it also picks the gender for master-record lookups and
		/// for the motion type on reload.
		/// </summary>
		private int genderIndex;

		// セーブデータのスロット情報
		private DefaultAvatarContainer.SlotInfo[] slots = new DefaultAvatarContainer.SlotInfo[SAVE_DATA_SLOT_COUNT];

		// デフォルトアバターの性別で見たデフォルトデータ
		private Network.Container.DefaultAvatarContainer.Data[] defaultSettings = new Network.Container.DefaultAvatarContainer.Data[2];

		/// <summary> プレビューの親 </summary>
		public Transform previewParent;

		/// <summary> プレビュー用 </summary>
		public GameObject loadObj { get; set; }

		/// <summary> アバターラッパー </summary>
		public DefaultAvatarWrapper wrapper { get; private set; }

		/// <summary> プロパティアイテムリスト </summary>
		public DefaultAvatarContainer.List.PartsList propertyParts { get; private set; }

		/// <summary> オリジナルアバター情報 </summary>
		private Network.Container.AvatarInfo originalAvatarInfo = null;

		/// <summary> オリジナルアバター情報 </summary>
		public Network.Container.AvatarInfo OriginalAvatarInfo { get { return originalAvatarInfo; } }

		/// <summary> オリジナルアバター同時処理数 </summary>
		private int loadingCount = 0;

		// ================================================================================

		public int slotIndex { get; private set; } = 0;

		/// <summary> 変更を反映していないデータ </summary>
		public Network.Container.DefaultAvatarContainer.Data saveData
		{
			// Linear search for the slot whose slotNo equals slotIndex; slot numbers are 1-based
			// (Initialize assigns i + 1), so the initial slotIndex of 0 matches nothing.
			get
			{
				foreach (var slot in slots)
				{
					if (slot.slotNo == slotIndex)
					{
						return slot.defaultAvatar;
					}
				}
				// Reached when no slot carries slotIndex, e.g. before SetReferenceSlot has picked
				// slot 1 to 3; callers that read fields of saveData need a valid slot first.
				return null;
			}

			// Replaces the data object of the matching slot only; when no slot matches slotIndex
			// the assignment is dropped without notice.
			private set
			{
				foreach (var slot in slots)
				{
					if (slot.slotNo == slotIndex)
					{
						slot.defaultAvatar = value;
						break;
					}
				}
			}
		}

		/// <summary> オリジナルデフォルトデータ </summary>
		public Network.Container.DefaultAvatarContainer.Data defaultSetting
		{
			// Default part set for the current gender; the Resolution methods revert hidden or
			// incompatible parts to these ids, so it follows genderIndex whenever the slot
			// changes.
			get { return defaultSettings[genderIndex]; }
			private set { defaultSettings[genderIndex] = value; }
		}

		// ================================================================================

		/// <summary> プレビュー画面の初期化から利用するデフォルトアバター情報の取得 </summary>
		public bool Initialize()
		{
			// キャッシュからデフォルトアバターの情報を売ってくる
			Network.Container.DefaultAvatarContainer.Data male = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Male);
			// Both genders must be present in the cache; if either is missing the method returns
			// false before touching slots, so the slot array stays as it was.
			Network.Container.DefaultAvatarContainer.Data female = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Female);
			if (male is null || female is null)
			{
				return false;
			}
			// Stored at each gender's inner index so that defaultSetting can be read with
			// genderIndex alone.
			defaultSettings[DefaultAvatar.GetGenderInnerIndex(DefaultAvatar.Gender.Male)] = male;
			defaultSettings[DefaultAvatar.GetGenderInnerIndex(DefaultAvatar.Gender.Female)] = female;

			// Seeds slots 1, 2 and 3 with the male default data from the cache, so every slot has
			// data before the server response arrives and before SetEditAvatarInfo reads
			// saveData.gender.
			for (int i = 0; i < slots.Length; ++i)
			{
				slots[i] = new DefaultAvatarContainer.SlotInfo()
				{
					slotNo = i + 1,
					defaultAvatar = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Male),
				};
			}

			// Must run after the slots are seeded, because SetReferenceSlot dereferences saveData
			// to compute genderIndex.
			SetEditAvatarInfo();

			// Drops any preview left from an earlier session; since loadObj becomes null, the
			// default path of CreateAvatar will build a fresh placeholder.
			if (loadObj != null)
			{
				DestroyPreviewAvatar();
			}

			// 初期情報を取得
			DefaultAvatarContainer.List.Request(responseData => 
			{
				// The part list arrives through this callback; the left/right ear and hand
				// accessory setters iterate its lists, so they rely on this response having been
				// stored.
				propertyParts = responseData;
			});

			// スロット情報とデフォルトアバター情報を同期
			DefaultAvatarContainer.Load.Request(loadSlots =>
			{
				// A null response leaves the seeded defaults and the current genderIndex
				// untouched.
				if (loadSlots != null)
				{
					foreach (var slot in loadSlots)
					{
						// Server slots are matched by slotNo; a slot number outside 1 to 3 has no
						// local entry and is only logged, not added.
						var found = System.Array.Find(slots, s => s.slotNo == slot.slotNo);
						if (found != null)
						{
							found.slotNo = slot.slotNo;
							found.defaultAvatar = slot.defaultAvatar;
						}
						else
						{
							Debug.LogErrorFormat("not data :{0}", slot.slotNo);
						}
					}
					// Recomputed because the synced data of the selected slot may carry a
					// different gender than the seeded male default.
					genderIndex = DefaultAvatar.GetGenderInnerIndex((DefaultAvatar.Gender)saveData.gender);
				}
			});
			// True only means the cached defaults were found; it says nothing about the outcome of
			// the two requests above.
			return true;
		}

		/// <summary> 独立したTransformへの配置 </summary>
		public void SetPreviewTransformToWorld()
		{
			// Detaches the preview root from this object and places it at the fixed world point
			// (1000, 1000, 1000) with identity rotation and unit scale, independent of this
			// object's transform.
			previewParent.SetParent(null);
			previewParent.position = Vector3.one * 1000f;
			previewParent.rotation = Quaternion.identity;
			previewParent.localScale = Vector3.one;
		}

		/// <summary> ローカル化への配置 </summary>
		public void SetPreviewTransformToLocal()
		{
			// SetParent with one argument keeps the world position, so the root stays where
			// SetPreviewTransformToWorld put it while becoming a child again.
			previewParent.SetParent(transform);
		}

		// ================================================================================

		/// <summary> プレビューアバターの生成 </summary>
		public IEnumerator CreateAvatar(System.Action onCreateComplete = null)
        {
			// An original avatar set by SetEditAvatarInfo or SetOriginalAvatar takes precedence
			// over slot data.
			if (originalAvatarInfo != null)
			{
				bool isComplete = false;
				// The incremented count is the ticket for this load; if another load starts before
				// the bundle callback runs, the ticket no longer matches and the older result is
				// discarded. Example: two quick calls take tickets 1 and 2; the first callback
				// sees 1 != 2 and returns without instantiating.
				++loadingCount;
				ApplyOriginalAvatar(originalAvatarInfo, loadingCount,
				()=> { isComplete = true; });
				// ApplyOriginalAvatar invokes the callback once its await finishes, whether or not
				// an object was created, so this loop ends after a failed load too.
				while (!isComplete)
				{
					yield return null;
				}

				onCreateComplete?.Invoke();
			}
			else
			{
				// Builds the empty placeholder only when the object or the wrapper is missing; an
				// existing default preview is reused and reloaded.
				if (loadObj == null || wrapper == null)
				{
					// プレビュー用データの仮配置
					CreateEmptyDefaultAvatar();
				}
				// Loads the selected slot's saveData into the wrapper and passes the completion
				// callback through.
				yield return ApplySaveData(onCreateComplete);
			}
		}

		/// <summary> プレビューオブジェクトの生成 </summary>
		public IEnumerator CreateObj(string binaryCode, int binaryVersion, System.Action onCreateComplete = null)
		{
			// Same ticket scheme as the original-avatar branch of CreateAvatar, for item bundles
			// loaded by SetPreviewObject.
			bool isComplete = false;
			++loadingCount;
			SetPreviewObject(binaryCode, binaryVersion, loadingCount,
				()=> { isComplete = true; });
			while (!isComplete)
			{
				yield return null;
			}

			onCreateComplete?.Invoke();
		}

		/// <summary> プレビュー用アバターの破棄 </summary>
		public void DestroyPreviewAvatar()
		{
			// Uses Unity's object truthiness, so an already destroyed object counts as absent;
			// unlike DestroyLoadObj, wrapper is left assigned here.
			if (loadObj)
			{
				Destroy(loadObj);
				loadObj = null;
			}
		}

		/// <summary> デフォルトデータを仮配置 </summary>
		void CreateEmptyDefaultAvatar()
		{
			// Clears the previous object and wrapper first so only one preview object exists under
			// this controller.
			DestroyLoadObj();
			loadObj = new GameObject();
			loadObj.name = "DefaultAvatar";
			// The wrapper lives on loadObj itself, which is why DestroyLoadObj clears both
			// together.
			wrapper = loadObj.GetComponent<DefaultAvatarWrapper>() ?? loadObj.AddComponent<DefaultAvatarWrapper>();
		}

		/// <summary> プレビュー用データにカメラフォーカスを設定 </summary>
		void SetCameraFocuses(GameObject loadObj)
		{
			// The local variable and parameter shadow the component's transform and the loadObj
			// property; every lookup below searches the passed object's hierarchy by transform
			// name.
			var transform = loadObj.transform;
			UiPreviewCamera previewCamera = UiPreviewMenu.Instance.PreviewCamera;
			Vector3 focusOffset;
			// All focus points use a zero offset; the camera targets the found transforms
			// directly.
			focusOffset = Vector3.zero;
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.FACE, transform.FindRecursive("eyewear_acs_position"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.BODY, transform.FindRecursive("Hips"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.UPPER_BODY, transform.FindRecursive("UpperChest"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.LOWER_BODY, transform.FindRecursive("LeftLowerLeg"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.FOOT, transform.FindRecursive("LeftFoot"), focusOffset);

			previewCamera.SetCameraFocus(UiPreviewCamera.Type.RIGHT_EAR, transform.FindRecursive("Rear_acs_position"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.LEFT_EAR, transform.FindRecursive("Lear_acs_position"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.NECK, transform.FindRecursive("Neck"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.BACK, transform.FindRecursive("backside_acs_position"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.RIGHT_HAND, transform.FindRecursive("Rhand_acs_position"), focusOffset);
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.LEFT_HAND, transform.FindRecursive("Lhand_acs_position"), focusOffset);
			// The OBJ focus uses the root of the passed object rather than a named child.
			previewCamera.SetCameraFocus(UiPreviewCamera.Type.OBJ, transform, focusOffset);
		}

		// ================================================================================

		/// <summary> プレビュー用データを破棄 </summary>
		void DestroyLoadObj()
		{
			// wrapper is a component of loadObj and dies with it, so it is nulled here to keep
			// CreateAvatar's placeholder check accurate.
			if (loadObj != null)
			{
				Destroy(loadObj);
				loadObj = null;
				wrapper = null;
			}
		}

		// ================================================================================

		/// <summary> 編集中アバター反映 </summary>
		public void SetEditAvatarInfo()
		{
			// Starts from the default-avatar state; an original avatar is restored below only when
			// the user has no saved slot.
			ResetOriginalAvatar();
			int slotNum = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum;
			// A positive slot number selects that slot. Zero or a negative value, such as the -1
			// that Save stores after saving an original avatar, falls back to slot 1 plus the
			// user's original avatar if present.
			if (0 < slotNum)
			{
				// セーブデータの参照設定
				SetReferenceSlot(slotNum);
			}
			else
			{
				// Slot 1 is selected even on the original-avatar path so that saveData and
				// genderIndex are valid if the user switches back to default parts.
				SetReferenceSlot(1);

				// オリジナルアバター情報反映
				Network.Container.AvatarInfo avatarInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo;
				if(avatarInfo != null) 
				{
					SetOriginalAvatar(avatarInfo);
				}
			}
		}

		/// <summary> 参照スロットの変更 </summary>
		public void SetReferenceSlot(int newSlotNum)
		{
			// Accepts only 1 to 3 (the literal matches SAVE_DATA_SLOT_COUNT); any other value
			// leaves slotIndex and genderIndex unchanged.
			if (3 >= newSlotNum && newSlotNum > 0)
			{
				slotIndex = newSlotNum;
				// The gender stored in the newly selected slot decides which default set and which
				// master records later lookups use.
				genderIndex = DefaultAvatar.GetGenderInnerIndex((DefaultAvatar.Gender)saveData.gender);
			}
		}

		// ================================================================================

		/// <summary> サーバーに保存 </summary>
		public void Save(System.Action onCompleteSave = null)
		{
			// Hands the preview object over to the player: resets its transform, registers it as
			// the local model and sets it up as the avatar.
			void Apply()
			{
				// Without the player's sync object the hand-over is skipped with a warning, and
				// loadObj stays the preview object.
				if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetMyMunObjSync() != null)
				{
					// プレビューオブジェクトをローカルオブジェクトへ変換
					loadObj.transform.position = Vector3.zero;
					loadObj.transform.rotation = Quaternion.identity;
					loadObj.transform.localScale = Vector3.one;
					SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(loadObj);
					SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(loadObj, "");
					// Clearing the reference keeps OnDisable and DestroyLoadObj from destroying
					// the object now used as the player's model; wrapper is not cleared.
					loadObj = null;
				}
				else
				{
					// セルフ同期オブジェクトの未作成中のアバター設定()
					Debug.LogWarning("Not found self-synchronization object. ");
				}
			}

			// アバター保存
			if (originalAvatarInfo != null)
			{
				//--オリジナルアバター保存

				// アバター情報更新
				DefaultAvatarContainer.LastAvatarUpdate.Request(originalAvatarInfo.binaryCode, -1, "", () =>
				{
					// On this path onCompleteSave runs before the user info below is updated,
					// whereas the default path calls it last.
					Apply();
					onCompleteSave?.Invoke();

					// ユーザーデータ更新
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = -1;
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(originalAvatarInfo);
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.ClearTryalAvatarInfo();
					//--オリジナルアバター保存

					// 自分のアバター情報を設定
					SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMyAvatarInfo(originalAvatarInfo);
				});

			}
			else
			{
				//--デフォルトアバター保存
				Network.Container.DefaultAvatarContainer.Save.Request(slots, UiPreviewMenu.Instance.PreviewControll?.propertyParts, () =>
				{
					// Saving default data discards any stored original avatar, so the next
					// SetEditAvatarInfo goes down the slot branch.
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(null);
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.ClearTryalAvatarInfo();

					// Stored so the next SetEditAvatarInfo reselects the slot that was just saved;
					// the cache entry for this character is replaced with that slot's data.
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = slotIndex;
					SingletonMonoBehaviour<DefaultAvatarCache>.Instance.SetDefaultAvatarDataCache(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, saveData);

					// アバター情報を更新
					DefaultAvatarContainer.LastAvatarUpdate.Request("", slotIndex, "", () =>
					{
						// The last-avatar update runs only after the slot save succeeds; the
						// player hand-over, the change notification and onCompleteSave follow in
						// that order.
						Apply();
						// 情報を明快化
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.NotifyMyDefaultAvatarChanged(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);

						onCompleteSave?.Invoke();
					});
				});
				//--デフォルトアバター保存
			}
		}

		// ================================================================================

		/// <summary> アバターの再ロード(デフォルトアバター用) </summary>
		public IEnumerator ReloadAvatar(System.Action onCompleteLoad = null)
		{
			// ロードオブジェクトの展開
			loadObj.transform.SetParent(null, false);
			// The object is moved to the world origin while the wrapper loads, then parented under
			// previewParent in the callback.
			loadObj.transform.position = Vector3.zero;
			loadObj.transform.rotation = Quaternion.identity;

			// Reloads from the selected slot's saveData, so the setters must have changed the
			// wrapper's file names before calling this; it does not clear the intermediate texture
			// or reset rotation as ApplySaveData does.
			yield return wrapper.LoadAvatar(saveData, loadObj, () =>
			{
				// モーション設定
				IW_Bridge.ReplaceBaseAnimation(loadObj.GetComponentInChildren<Animator>(),
											   (DefaultAvatar.GetGenderByIndex(genderIndex) == DefaultAvatar.Gender.Male) ?
											   IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Male : IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Female);

				// ロードオブジェクトの格納
				loadObj.transform.SetParent(previewParent, false);
				// Unparented placement was at the origin; setting position to
				// previewParent.position puts it on the preview root.
				loadObj.transform.position = previewParent.position;
				loadObj.transform.localScale = Vector3.one;

				// プレイヤーローカルのレイヤーに変更
				loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);

				// カメラフォーカスを各所に設定
				SetCameraFocuses(loadObj);

				onCompleteLoad?.Invoke();
			});
		}

		// ================================================================================

		/// <summary> セーブデータを反映 </summary>
		public IEnumerator ApplySaveData(System.Action onCompleteLoadAvatar = null, Network.Container.DefaultAvatarContainer.Data loadData = null)
		{
			// オリジナルアバター時にロードオブジェクトを破棄
			if (originalAvatarInfo != null)
			{
				// Replaces an original-avatar preview with an empty wrapper object and clears the
				// original info, so the rest of this method and later setters work on slot data.
				CreateEmptyDefaultAvatar();
				ResetOriginalAvatar();
			}

			// Without an explicit loadData, the selected slot's current data is reloaded.
			if (loadData is null)
			{
				loadData = saveData;
			}

			// ロードオブジェクトの展開
			loadObj.transform.SetParent(null, false);
			loadObj.transform.position = Vector3.zero;
			loadObj.transform.rotation = Quaternion.identity;

			yield return wrapper.LoadAvatar(loadData, loadObj, () =>
			{
				// Runs inside the load callback, after the wrapper has built the avatar.
				wrapper.ClearIntermediateTexture();

				// モーション設定
				IW_Bridge.ReplaceBaseAnimation(loadObj.GetComponentInChildren<Animator>(),
											   (DefaultAvatar.GetGenderByIndex(genderIndex) == DefaultAvatar.Gender.Male) ?
											   IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Male : IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Female);

				// ロードオブジェクトの格納
				loadObj.transform.SetParent(previewParent, false);
				loadObj.transform.position = previewParent.position;
				loadObj.transform.rotation = Quaternion.identity;
				loadObj.transform.localScale = Vector3.one;

				// プレイヤーローカルのレイヤーに変更
				loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);

				// カメラフォーカスを各所に設定
				SetCameraFocuses(loadObj);

				onCompleteLoadAvatar?.Invoke();
			});

			// Writes loadData into the selected slot once the LoadAvatar coroutine has returned,
			// so a caller-supplied data object replaces that slot's data.
			saveData = loadData;
			yield return null;
		}

		// ================================================================================

		/// <summary> オリジナルアバターの取得 </summary>
		public async void ApplyOriginalAvatar(Network.Container.AvatarInfo info, int count, System.Action onComplete = null)
		{
			// Marks the original avatar and removes the current preview before loading, so the
			// preview stays empty until the bundle arrives.
			SetOriginalAvatar(info);
			DestroyLoadObj();

			// async void: callers cannot await this, which is why CreateAvatar polls the flag set
			// by onComplete.
			await SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>().StartBundleLoadAsync
				(info.binaryCode, IwSdk.Common.Constant.CategoryId.Avatar, false, info.binaryVersion, (
				isSuccess, requestName, assetName,
				isInstantiated, femaleMotion, obj,
				context, resultInfo) =>
			{

				// A stale ticket or failed load returns without instantiating; loadObj stays null
				// and onComplete below still runs.
				if (count != loadingCount || !isSuccess)
				{
					return true;
				}
				// プレビューオブジェクトを生成
				loadObj = Instantiate(obj) as GameObject;

				// ロードオブジェクトの格納
				loadObj.transform.SetParent(previewParent, false);
				loadObj.transform.position = previewParent.position;
				loadObj.transform.localScale = Vector3.one;

				IW_Bridge.OriginalAvatarSetUp(femaleMotion, loadObj, true);

				// ボーンの検索
				var bone = loadObj.GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.Hips);
				if (bone != null)
				{
					// カメラフォーカス初期化
					UiPreviewCamera previewCamera = UiPreviewMenu.Instance.PreviewCamera;
					// Clears all focus types (MAX is passed to reset every entry), then sets only
					// BODY, because the named attachment transforms of the default avatar are not
					// searched here.
					previewCamera.ResetCameraFocus(UiPreviewCamera.Type.MAX);
					previewCamera.SetCameraFocus(UiPreviewCamera.Type.BODY, bone, Vector3.zero);
					previewCamera.SetCamera(UiPreviewCamera.Type.BODY);
				}

				// プレイヤーローカルのレイヤーに変更
				loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
				// Resets the ticket after a successful load; the next call starts again from 1.
				loadingCount = 0;

				return true;
			});

			onComplete?.Invoke();
		}

		// ================================================================================

		/// <summary> プレビューオブジェクトの取得 </summary>
		public async void SetPreviewObject(string binaryCode, int binaryVersion, int count, System.Action onComplete = null)
		{
			// Same flow as ApplyOriginalAvatar but for an item bundle, with the camera focused on
			// the object root; originalAvatarInfo is not changed.
			DestroyLoadObj();

			await SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>().StartBundleLoadAsync(
											binaryCode, IwSdk.Common.Constant.CategoryId.Item, false, binaryVersion,
											(isSuccess, requestName, assetName,
					isInstantiated, femaleMotion, obj,
					context, resultInfo) =>
					{
						if (count != loadingCount || !isSuccess)
						{
							return true;
						}
						// プレビューオブジェクトを生成
						loadObj = Instantiate(obj) as GameObject;
						// ロードオブジェクトの格納
						loadObj.transform.SetParent(previewParent, false);
						loadObj.transform.position = previewParent.position;
						loadObj.transform.localScale = Vector3.one;

						// カメラフォーカス初期化
						UiPreviewCamera previewCamera = UiPreviewMenu.Instance.PreviewCamera;
						previewCamera.ResetCameraFocus(UiPreviewCamera.Type.MAX);
						previewCamera.SetCameraFocus(UiPreviewCamera.Type.OBJ, loadObj.transform, Vector3.zero);
						previewCamera.SetCamera(UiPreviewCamera.Type.OBJ);

						// プレイヤーローカルのレイヤーに変更
						loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
						loadingCount = 0;

						return true;
					});

			onComplete?.Invoke();
		}

		// ================================================================================

		public IEnumerator SetEyebrow(int mstDataId)
		{
			// Sets the eyewear accessory and writes mstAvatarPartsAccessoryFaceId, the same as
			// SetFaceAccessory.
			wrapper.SetEyewearAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);
			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			// The id is recorded only after the redress has finished; the layer is reapplied first
			// because redressing can add renderers with a different layer.
			saveData.mstAvatarPartsAccessoryFaceId = mstDataId;
		}

		public IEnumerator SetPupil(int mstDataId)
		{
			wrapper.SetPupilFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);
			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsPupilId = mstDataId;
		}

		public IEnumerator SetHair(int mstDataId)
		{
			// The currently worn hair id is passed before it is overwritten, so SetUpParts can
			// undo what the old item hid. SetUpParts may also set other part ids in saveData to
			// defaults or DEACTIVE_PARTS_ID.
			SetUpParts(mstDataId, saveData.mstAvatarPartsHairId);

			wrapper.SetHairPartsFileNameByMasterDataId(mstDataId);
			// Body parts need a full reload rather than an accessory redress.
			yield return ReloadAvatar();
			saveData.mstAvatarPartsHairId = mstDataId;
		}

		public IEnumerator SetFace(int mstDataId)
		{
			// Same order as SetHair: resolve conflicts, set the file name, reload, then record the
			// id.
			SetUpParts(mstDataId, saveData.mstAvatarPartsFaceId);

			wrapper.SetFacePartsFileNameByMasterDataId(mstDataId);
			yield return ReloadAvatar();
			saveData.mstAvatarPartsFaceId = mstDataId;
		}

		public IEnumerator SetTops(int mstDataId)
		{
			// Same order as SetHair, applied to tops.
			SetUpParts(mstDataId, saveData.mstAvatarPartsTopsId);

			wrapper.SetTopsPartsFileNameByMasterDataId(mstDataId);
			yield return ReloadAvatar();
			saveData.mstAvatarPartsTopsId = mstDataId;
		}

		public IEnumerator SetBottoms(int mstDataId)
		{
			// Same order as SetHair, applied to bottoms.
			SetUpParts(mstDataId, saveData.mstAvatarPartsBottomsId);

			wrapper.SetBottomsPartsFileNameByMasterDataId(mstDataId);
			yield return ReloadAvatar();
			saveData.mstAvatarPartsBottomsId = mstDataId;
		}

		public IEnumerator SetShoes(int mstDataId)
		{
			// Same order as SetHair, applied to shoes.
			SetUpParts(mstDataId, saveData.mstAvatarPartsShoesId);

			wrapper.SetShoesPartsFileNameByMasterDataId(mstDataId);
			yield return ReloadAvatar();
			saveData.mstAvatarPartsShoesId = mstDataId;
		}

		public IEnumerator SetHeadAccessory(int mstDataId)
		{
			// Accessories only need a redress, not a full reload, and skip SetUpParts.
			wrapper.SetHeadAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryHeadId = mstDataId;
		}

		public IEnumerator SetFaceAccessory(int mstDataId)
		{
			wrapper.SetEyewearAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryFaceId = mstDataId;
		}

		public IEnumerator SetChestAccessory(int mstDataId)
		{
			wrapper.SetChestAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryChestId = mstDataId;
		}

		public IEnumerator SetBackAccessory(int mstDataId)
		{
			wrapper.SetBackAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryBackId = mstDataId;
		}

		public IEnumerator SetRightHandAccessory(int mstDataId)
		{
			foreach (var record in UiPreviewMenu.Instance.PreviewControll.propertyParts.accessoryArmList)
			{
				// When the chosen arm accessory has a partsNum above 2 and is already worn on the
				// left, the left id in saveData becomes DEACTIVE_PARTS_ID. Example: partsNum 3,
				// left id 500, picking 500 on the right sets the left to -1. The wrapper's
				// left-hand file name is not changed here.
				if (record.mstAvatarPartsId == mstDataId && 2 < record.partsNum && saveData.mstAvatarPartsAccessoryLeftArmId == mstDataId)
				{
					// 左右はされ同じアイテム配置は制御的に不可な為(アイテム設定の不都合と判断)
					saveData.mstAvatarPartsAccessoryLeftArmId = DEACTIVE_PARTS_ID;
				}
			}
			wrapper.SetRightHandAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryRightArmId = mstDataId;
		}

		public IEnumerator SetLeftHandAccessory(int mstDataId)
		{
			foreach (var record in UiPreviewMenu.Instance.PreviewControll.propertyParts.accessoryArmList)
			{
				// Mirror of the right-hand rule: the right id in saveData is cleared when the same
				// id with partsNum above 2 is picked for the left.
				if (record.mstAvatarPartsId == mstDataId && 2 < record.partsNum && saveData.mstAvatarPartsAccessoryRightArmId == mstDataId)
				{
					// 左右はされ同じアイテム配置は制御的に不可な為(アイテム設定の不都合と判断)
					saveData.mstAvatarPartsAccessoryRightArmId = DEACTIVE_PARTS_ID;
				}
			}
			wrapper.SetLeftHandAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryLeftArmId = mstDataId;
		}

		public IEnumerator SetRightEarAccessory(int mstDataId)
		{
			foreach (var record in UiPreviewMenu.Instance.PreviewControll.propertyParts.accessoryEarList)
			{
				// Same rule for ears, clearing the left ear id in saveData.
				if (record.mstAvatarPartsId == mstDataId && 2 < record.partsNum && saveData.mstAvatarPartsAccessoryLeftEarId == mstDataId)
				{
					// 左右はされ同じアイテム配置は制御的に不可な為(アイテム設定の不都合と判断)
					saveData.mstAvatarPartsAccessoryLeftEarId = DEACTIVE_PARTS_ID;
				}
			}
			wrapper.SetRightEarAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryRightEarId = mstDataId;
		}

		public IEnumerator SetLeftEarAccessory(int mstDataId)
		{
			foreach (var record in UiPreviewMenu.Instance.PreviewControll.propertyParts.accessoryEarList)
			{
				// Same rule for ears, clearing the right ear id in saveData.
				if (record.mstAvatarPartsId == mstDataId && 2 < record.partsNum && saveData.mstAvatarPartsAccessoryRightEarId == mstDataId)
				{
					// 左右はされ同じアイテム配置は制御的に不可な為(アイテム設定の不都合と判断)
					saveData.mstAvatarPartsAccessoryRightEarId = DEACTIVE_PARTS_ID;
				}
			}
			wrapper.SetLeftEarAccessoryFileNameByMasterDataId(mstDataId);
			yield return wrapper.DressUpByAccessories(true);

			// プレイヤーローカルのレイヤーに変更
			loadObj.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			saveData.mstAvatarPartsAccessoryLeftEarId = mstDataId;
		}

		// ================================================================================

		/// <summary> 各パーツセット前の準備 </summary>
		void SetUpParts(int setUpPartsId, int wearingPatrsId)
		{
			// 被り部分の解消
			ResolutionSamePartsChange(wearingPatrsId);
			// 不可パーツの解消
			ResolutionCombinationParts(setUpPartsId);
			// 強制パーツの解消
			DeactivePartsByViewMaster(setUpPartsId);
		}

		/// <summary> パーツの影響数による表示形状の例外の解消 </summary>
		public void ResolutionSamePartsChange(int wearingClothesMstDataId)
		{
			// Looks up the outgoing item for the current gender; an unknown id or one without a
			// view-parts record does nothing.
			AvatarPartsRecord partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   wearingClothesMstDataId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));
			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				// A false flag means the outgoing item had hidden that part, so the part is
				// restored to this gender's default in both the wrapper and saveData.
				if (!viewPartsMasterRecord.view_parts_hair)
				{
					// デフォルトに変更
					wrapper.SetHairPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsHairId);
					saveData.mstAvatarPartsHairId = defaultSetting.mstAvatarPartsHairId;
				}
				if (!viewPartsMasterRecord.view_parts_face)
				{
					// デフォルトに変更
					wrapper.SetFacePartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsFaceId);
					saveData.mstAvatarPartsFaceId = defaultSetting.mstAvatarPartsFaceId;
				}
				if (!viewPartsMasterRecord.view_parts_tops)
				{
					// デフォルトに変更
					wrapper.SetTopsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsTopsId);
					saveData.mstAvatarPartsTopsId = defaultSetting.mstAvatarPartsTopsId;
				}
				if (!viewPartsMasterRecord.view_parts_bottoms)
				{
					// デフォルトに変更
					wrapper.SetBottomsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsBottomsId);
					saveData.mstAvatarPartsBottomsId = defaultSetting.mstAvatarPartsBottomsId;
				}
				if (!viewPartsMasterRecord.view_parts_shoes)
				{
					// デフォルトに変更
					wrapper.SetShoesPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsShoesId);
					saveData.mstAvatarPartsShoesId = defaultSetting.mstAvatarPartsShoesId;
				}
			}
		}

		// ================================================================================

		/// <summary> 適用できないパーツの解消 </summary>
		public void ResolutionCombinationParts(int mstDataId)
		{
			// Looks up the incoming part for the current gender; the closure below reads its
			// category.
			AvatarPartsRecord partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   mstDataId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));

			// The closure captures this separate variable because partsMasterRecord is reassigned
			// below for each worn part; capturing that variable would read the later records
			// instead.
			var checkParts = partsMasterRecord;

			CheckCombination resolution = (viewPartsRecord) =>
			{
				// Maps the incoming part's category to the view flag to test: 1001002 hair,
				// 1001003 face, 1001004 tops, 1001005 bottoms, 1001006 socks, 1001007 shoes; any
				// other category yields true. Example: incoming tops in 1001004 while the worn
				// hair's record has view_parts_tops false, so the hair is reverted below.
				return (checkParts.mst_category_id != 1001002 ? 
						(checkParts.mst_category_id != 1001003 ? 
						(checkParts.mst_category_id != 1001004 ?
						(checkParts.mst_category_id != 1001005 ?
						(checkParts.mst_category_id != 1001006 ?
						(checkParts.mst_category_id != 1001007 ||
						viewPartsRecord.view_parts_shoes) : 
						viewPartsRecord.view_parts_socks) : 
						viewPartsRecord.view_parts_bottoms) : 
						viewPartsRecord.view_parts_tops) : 
						viewPartsRecord.view_parts_face) : 
						 viewPartsRecord.view_parts_hair);
			};

			// 髪の毛のチェック
			partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   saveData.mstAvatarPartsHairId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));

			// Each worn part with a view record is tested; parts without one (id 0 or less, or not
			// found) are kept.
			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				if (!resolution(viewPartsMasterRecord))
				{
					// デフォルトに変更
					wrapper.SetHairPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsHairId);
					saveData.mstAvatarPartsHairId = defaultSetting.mstAvatarPartsHairId;
				}
			}

			// 顔面のチェック
			partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   saveData.mstAvatarPartsFaceId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));

			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				if (!resolution(viewPartsMasterRecord))
				{
					// デフォルトに変更
					wrapper.SetFacePartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsFaceId);
					saveData.mstAvatarPartsFaceId = defaultSetting.mstAvatarPartsFaceId;
				}
			}

			// トップのチェック
			partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   saveData.mstAvatarPartsTopsId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));

			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				if (!resolution(viewPartsMasterRecord))
				{
					// デフォルトに変更
					wrapper.SetTopsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsTopsId);
					saveData.mstAvatarPartsTopsId = defaultSetting.mstAvatarPartsTopsId;
				}
			}

			// 下半身のチェック
			partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   saveData.mstAvatarPartsBottomsId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));

			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				if (!resolution(viewPartsMasterRecord))
				{
					// デフォルトに変更
					wrapper.SetBottomsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsBottomsId);
					saveData.mstAvatarPartsBottomsId = defaultSetting.mstAvatarPartsBottomsId;
				}
			}

			// 靴のチェック
			partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   saveData.mstAvatarPartsShoesId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));

			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				if (!resolution(viewPartsMasterRecord))
				{
					// デフォルトに変更
					wrapper.SetShoesPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsShoesId);
					saveData.mstAvatarPartsShoesId = defaultSetting.mstAvatarPartsShoesId;
				}
			}
		}
		/// <summary>
		/// Signature of the category check built in ResolutionCombinationParts.
		/// </summary>
		private delegate bool CheckCombination(AvatarViewPartsRecord viewPartsRecord);

		/// <summary> コーディネートセット </summary>
		public IEnumerator SetCoordinate(int mstDataId)
		{
			// コーディネートレコード取得
			AvatarCoordinateRecord coordinateRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetCoordinateRecordById(
													mstDataId,
													DefaultAvatar.GetGenderByIndex(genderIndex));
			// An unknown coordinate id does nothing and leaves the renderers as they are.
			if (coordinateRecord != null)
			{
				// パーツ仮配置状態(デフォルトアバターがはみ出さないため)
				wrapper.SetRendererEnabled(false);

				// Hair and face are kept; only clothing and accessory ids come from the coordinate
				// record, and SetUpParts is not run for them.
				wrapper.SetTopsPartsFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_tops_id);
				saveData.mstAvatarPartsTopsId = coordinateRecord.mst_avatar_parts_tops_id;

				wrapper.SetBottomsPartsFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_bottoms_id);
				saveData.mstAvatarPartsBottomsId = coordinateRecord.mst_avatar_parts_bottoms_id;


				wrapper.SetShoesPartsFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_shoes_id);
				saveData.mstAvatarPartsShoesId = coordinateRecord.mst_avatar_parts_shoes_id;


				wrapper.SetHeadAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_head_id);
				saveData.mstAvatarPartsAccessoryHeadId = coordinateRecord.mst_avatar_parts_accessory_head_id;

				wrapper.SetEyewearAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_face_id);
				saveData.mstAvatarPartsAccessoryFaceId = coordinateRecord.mst_avatar_parts_accessory_face_id;

				wrapper.SetChestAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_chest_id);
				saveData.mstAvatarPartsAccessoryChestId = coordinateRecord.mst_avatar_parts_accessory_chest_id;

				wrapper.SetBackAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_back_id);
				saveData.mstAvatarPartsAccessoryBackId = coordinateRecord.mst_avatar_parts_accessory_back_id;

				wrapper.SetLeftEarAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_left_ear_id);
				saveData.mstAvatarPartsAccessoryLeftEarId = coordinateRecord.mst_avatar_parts_accessory_left_ear_id;

				wrapper.SetRightEarAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_right_ear_id);
				saveData.mstAvatarPartsAccessoryRightEarId = coordinateRecord.mst_avatar_parts_accessory_right_ear_id;

				wrapper.SetLeftHandAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_left_arm_id);
				saveData.mstAvatarPartsAccessoryLeftArmId = coordinateRecord.mst_avatar_parts_accessory_left_arm_id;

				wrapper.SetRightHandAccessoryFileNameByMasterDataId(coordinateRecord.mst_avatar_parts_accessory_right_arm_id);
				saveData.mstAvatarPartsAccessoryRightArmId = coordinateRecord.mst_avatar_parts_accessory_right_arm_id;


				// NOTE: 同時でも問題なかったので一斉リロード
				yield return ReloadAvatar();

				// The coordinate id is recorded only after the reload finishes, and renderers are
				// shown again only then.
				saveData.mstAvatarCoordinateId = mstDataId;

				// パーツ表示
				wrapper.SetRendererEnabled(true);
			}
		}

		/// <summary> ビューマスターの設定で強制破棄パーツ </summary>
		public void DeactivePartsByViewMaster(int mstDataId)
		{
			// Uses the incoming part's view record; each part whose flag is false is set to
			// DEACTIVE_PARTS_ID (-1) in both the wrapper and saveData.
			AvatarPartsRecord partsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(
													   mstDataId,
													   DefaultAvatar.GetGenderByIndex(genderIndex));
			if (partsMasterRecord != null && 0 < partsMasterRecord.mst_avatar_view_parts_id)
			{
				AvatarViewPartsRecord viewPartsMasterRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(
																	partsMasterRecord.mst_avatar_view_parts_id);
				if (!viewPartsMasterRecord.view_parts_hair)
				{
					// 非表示に変更
					wrapper.SetHairPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsHairId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsMasterRecord.view_parts_face)
				{
					// 非表示に変更
					wrapper.SetFacePartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsFaceId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsMasterRecord.view_parts_tops)
				{
					// 非表示に変更
					wrapper.SetTopsPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsTopsId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsMasterRecord.view_parts_bottoms)
				{
					// 非表示に変更
					wrapper.SetBottomsPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsBottomsId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsMasterRecord.view_parts_shoes)
				{
					// 非表示に変更
					wrapper.SetShoesPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsShoesId = DEACTIVE_PARTS_ID;
				}
			}
		}

		// ================================================================================

		/// <summary> オリジナルアバター設定 </summary>
		public void SetOriginalAvatar(AvatarInfo info) { originalAvatarInfo = info; }

		/// <summary> オリジナルアバター情報リセット </summary>
		public void ResetOriginalAvatar() { originalAvatarInfo = null; }

		/// <summary>
		/// Destroys the preview object when this component is disabled; an object already handed to
		/// the player by Save is not affected because loadObj was cleared there.
		/// </summary>
		private void OnDisable()
		{
			DestroyLoadObj();
		}
	}
}
