/*
 * Drives the avatar preview in the default-avatar menu and applies the result as the player's own
 * avatar. Two kinds of avatar are handled: a default avatar assembled by DefaultAvatarWrapper from
 * part ids held in a save slot, and an original avatar loaded as an asset bundle through
 * IW_Bridge. Edits go into workSlots and are cloned into keepSlots before being sent to the
 * server, so the keep copy holds the last committed state. Initialize must run first to fill the
 * gender defaults and slots; SetReferenceSlot then chooses which slot saveData reads and writes.
 * originalAvatarInfo switches CreateAvatar and SaveAndApply between the original and default
 * paths.
 */
using System;
using System.Collections;
using UnityEngine;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Network.Master;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using IwSdk.Plugin.AvatarPlugin;
using DeviceType = Delta.Device.DeviceTypeManager.Device;

namespace Delta.Avatar.Default
{
	public class DefaultPreviewAvatarControl : MonoBehaviour
	{
		/// <summary>
		/// Part id written into a category to mark it as not worn; SaveAndApply also stores it as
		/// the login slot number to mean "no dedicated slot".
		/// </summary>
		public const int DEACTIVE_PARTS_ID = -1;
		/// <summary>
		/// Size of both slot arrays; SetReferenceSlot rejects any slot number above it, so with 1
		/// only slot 1 can be selected.
		/// </summary>
		public const int SAVE_DATA_SLOT_COUNT = 1;
		/// <summary>
		/// Layer applied recursively to every preview instance after each load or dress-up, because
		/// newly created renderers do not inherit it.
		/// </summary>
		private const string PLAYER_LOCAL_LAYER = "Delta_PlayerLocal";

		/// <summary>
		/// Preview GameObject; it is destroyed by DestroyAvatar and handed off by SaveAndApply,
		/// after which this reference is cleared.
		/// </summary>
		private GameObject avatar_;

		public GameObject avatar {
			get { return avatar_; }
			set { avatar_ = value; }
		}

		/// <summary>
		/// Builder component on the current default-avatar object; DestroyAvatar clears it, so part
		/// setters need CreateEmptyDefaultAvatar or an earlier load first.
		/// </summary>
		public DefaultAvatarWrapper wrapper { get; private set; }
		/// <summary>
		/// Cache key of the loaded original avatar; while non-empty it holds one IW_Bridge cache
		/// reference, released and emptied on destroy.
		/// </summary>
		public string avatarCode { get; set;} = "";
		/// <summary>
		/// Coordinate list from the server; Initialize fills in one slot per preset favorite when
		/// the server returns no slots.
		/// </summary>
		public DefaultAvatarContainer.List.PartsList propertyParts { get; private set; }
		/// <summary>
		/// One-based slot number matched against SlotInfo.slotNo; it stays 0 until SetReferenceSlot
		/// succeeds, and saveData is null while no slot matches.
		/// </summary>
		public int slotIndex { get; private set; }

		public AvatarInfo OriginalAvatarInfo {
			get { return originalAvatarInfo; }
		}

		/// <summary>
		/// Working copy of every slot; the part and color setters edit it through saveData.
		/// </summary>
		private DefaultAvatarContainer.SlotInfo[] workSlots = new DefaultAvatarContainer.SlotInfo[SAVE_DATA_SLOT_COUNT];
		/// <summary>
		/// Committed copy that Save and SaveAndApply send; CopyKeepSlotToWorkSlot restores edits
		/// from it.
		/// </summary>
		private DefaultAvatarContainer.SlotInfo[] keepSlots = new DefaultAvatarContainer.SlotInfo[SAVE_DATA_SLOT_COUNT];

		/// <summary>
		/// Returns the work slot data whose slotNo equals slotIndex, or null when none matches; the
		/// setter silently does nothing in that case.
		/// </summary>
		public DefaultAvatarContainer.Data saveData {
			get {
				foreach (DefaultAvatarContainer.SlotInfo slot in workSlots) {
					if (slot != null && slot.slotNo == slotIndex) {
						return slot.defaultAvatar;
					}
				}

				return null;
			}
			private set {
				foreach (DefaultAvatarContainer.SlotInfo slot in workSlots) {
					if (slot != null && slot.slotNo == slotIndex) {
						slot.defaultAvatar = value;
						break;
					}
				}
			}
		}

		public Transform previewParent;

		/// <summary>
		/// Per-gender default part sets, indexed by DefaultAvatar.GetGenderInnerIndex; used to
		/// replace parts that are missing or that clash.
		/// </summary>
		private DefaultAvatarContainer.Data[] defaultSettings = new DefaultAvatarContainer.Data[2];

		public DefaultAvatarContainer.Data defaultSetting {
			get { return defaultSettings[genderIndex]; }
			private set { defaultSettings[genderIndex] = value; }
		}

		/// <summary>
		/// Index into defaultSettings; it also selects the gender used for part lookups and base
		/// motion.
		/// </summary>
		private int genderIndex;

		/// <summary>
		/// Non-null while an original avatar is selected; CreateAvatar, ApplySaveData and
		/// SaveAndApply branch on it.
		/// </summary>
		private AvatarInfo originalAvatarInfo;

		/// <summary>
		/// Tests whether a worn part's view record allows the category of the part being put on.
		/// </summary>
		private delegate bool CheckCombination(AvatarViewPartsRecord viewPartsRecord);

		/// <summary>
		/// Returns false only when default avatars are enabled and either gender's default data is
		/// missing from the cache; all other paths return true. Both slot arrays start as the male
		/// default with slotNo = index + 1, so array position i and slot number i + 1 stay paired
		/// in both arrays. The list and load requests deliver their results through callbacks,
		/// which overwrite propertyParts, the slots and genderIndex whenever they run.
		/// </summary>
		public bool Initialize()
		{
			if (AppConfig.DefaultAvatarEnabled) {
				DefaultAvatarContainer.Data maleDefaultData = DefaultAvatarCache.instance.GetDefaultData(DefaultAvatar.Gender.Male);
				DefaultAvatarContainer.Data femaleDefaultData = DefaultAvatarCache.instance.GetDefaultData(DefaultAvatar.Gender.Female);

				if (maleDefaultData == null || femaleDefaultData == null) {
					return false;
				}

				defaultSettings[DefaultAvatar.GetGenderInnerIndex(DefaultAvatar.Gender.Male)] = maleDefaultData;
				defaultSettings[DefaultAvatar.GetGenderInnerIndex(DefaultAvatar.Gender.Female)] = femaleDefaultData;

				for (int index = 0; index < workSlots.Length; index++) {
					workSlots[index] = new DefaultAvatarContainer.SlotInfo() {
						slotNo = index + 1,
						defaultAvatar = DefaultAvatarCache.instance.GetDefaultData(DefaultAvatar.Gender.Male)
					};
				}

				for (int index = 0; index < keepSlots.Length; index++) {
					keepSlots[index] = new DefaultAvatarContainer.SlotInfo() {
						slotNo = index + 1,
						defaultAvatar = DefaultAvatarCache.instance.GetDefaultData(DefaultAvatar.Gender.Male)
					};
				}
			}
			// Chooses the slot or original avatar before any load data is applied, so the load
			// callback's saveData refers to the selected slot.
			SetProfileAvatarInfo();

			if (avatar != null) {
				DestroyPreviewAvatar();
			}

			//コーディネートJSON取得(保存データ作成前)
			if (AppConfig.DefaultAvatarEnabled) {
				// Example: with an empty server slot list and three preset favorites, three
				// SlotDetails are created with slotNo 1, 2, 3 and the favorites' names.
				DefaultAvatarContainer.List.Request((DefaultAvatarContainer.List.PartsList responseData) =>
				{
					propertyParts = responseData;
					if (propertyParts.slotList.Length == 0) {
						propertyParts.slotList = new DefaultAvatarContainer.SlotDetails[MenuSingleton<DefaultAvatarMenu>.Instance.presetMenu.favorites.Length];
						for (int index = 0; index < propertyParts.slotList.Length; index++) {
							DefaultAvatarContainer.SlotDetails slot = new DefaultAvatarContainer.SlotDetails();
							slot.slotName = MenuSingleton<DefaultAvatarMenu>.Instance.presetMenu.favorites[index].slotName;
							slot.slotNo = index + 1;
							propertyParts.slotList[index] = slot;
						}
					}
				}
				);

				//保存データ取得
				DefaultAvatarContainer.Load.Request((DefaultAvatarContainer.SlotInfo[] loadSlots) =>
				{
					// Slots whose parts are not all present in the cache are first reset to their
					// gender's default, then cloned into both arrays so that later edits never
					// change the loaded objects.
					if (loadSlots != null) {
						foreach (DefaultAvatarContainer.SlotInfo slot in loadSlots) {
							//パーツが無い場合
							if (!DefaultAvatarCache.instance.IsExistAvatarParts(slot)) {
								//性別初期値データに変更する
								slot.defaultAvatar = defaultSettings[slot.defaultAvatar.gender];
							}
						}

						foreach (DefaultAvatarContainer.SlotInfo slot in loadSlots) {
							// Only slot numbers already present in workSlots are accepted; any
							// other number is logged and dropped.
							DefaultAvatarContainer.SlotInfo workSlot = Array.Find(workSlots, (DefaultAvatarContainer.SlotInfo s) => { return s.slotNo == slot.slotNo; });
							if (workSlot != null) {
								workSlot.slotNo = slot.slotNo;
								workSlot.defaultAvatar = slot.defaultAvatar.Clone();
							} else {
								Debug.LogWarningFormat("not data :{0}", slot.slotNo);
							}
						}

						foreach (DefaultAvatarContainer.SlotInfo slot in loadSlots) {
							DefaultAvatarContainer.SlotInfo workSlot = Array.Find(keepSlots, (DefaultAvatarContainer.SlotInfo s) => { return s.slotNo == slot.slotNo; });
							if (workSlot != null) {
								workSlot.slotNo = slot.slotNo;
								workSlot.defaultAvatar = slot.defaultAvatar.Clone();
							} else {
								Debug.LogWarningFormat("not data :{0}", slot.slotNo);
							}
						}

						// Gender follows the loaded data of the selected slot, so later part
						// lookups and the defaults use the right set.
						if (saveData != null) {
							genderIndex = DefaultAvatar.GetGenderInnerIndex((DefaultAvatar.Gender)saveData.gender);
						}
					}
				});
			}

			//アバターの描画エリア設定
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceType.DESKTOP3
				|| SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D) {
				// Devices below DESKTOP3 and 3D UI use a thousandfold preview scale;
				// SetPreviewTransformToWorld repeats the same rule.
				previewParent.localScale = new Vector3(1000f, 1000f, 1000f);
			}

			return true;
		}

		/// <summary>
		/// Detaches the preview root and parks it at (1000, 1000, 1000) with identity rotation,
		/// keeping the device-dependent scale.
		/// </summary>
		public void SetPreviewTransformToWorld()
		{
			previewParent.SetParent(null);
			previewParent.position = Vector3.one * 1000f;
			previewParent.rotation = Quaternion.identity;
			previewParent.localScale = Vector3.one;

			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceType.DESKTOP3
				|| SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D) {
				previewParent.localScale = new Vector3(1000f, 1000f, 1000f);
			}
		}

		public void SetPreviewTransformToLocal()
		{
			// Puts the preview root back under this component; its world pose is kept, since
			// SetParent defaults to worldPositionStays.
			previewParent.SetParent(transform);
		}

		/// <summary>
		/// With an original avatar it waits frame by frame until ApplyOriginalAvatar reports
		/// completion, then calls onCreateComplete itself. Otherwise it makes an empty base object
		/// if needed and lets ApplySaveData build the default avatar, passing the callback on to
		/// it.
		/// </summary>
		public IEnumerator CreateAvatar(Action onCreateComplete = null, DefaultAvatarContainer.Data loadData = null)
		{
			//オリジナルアバター読込
			if (originalAvatarInfo != null) {
				bool isComplete = false;
				ApplyOriginalAvatar(ApplyAvatarTarget.Preview, originalAvatarInfo, () =>
				{
					isComplete = true;
				});
				while (!isComplete) {
					yield return null;
				}
				if (onCreateComplete != null) {
					onCreateComplete();
				}
				yield break;
			}

			//ベースモデルを作成
			if (avatar == null) {
				CreateEmptyDefaultAvatar();
			}

			//デフォルトアバター読込
			yield return ApplySaveData(onCreateComplete, loadData);
			yield break;
		}

		/// <summary>
		/// Like DestroyAvatar, but keeps the wrapper reference.
		/// </summary>
		public void DestroyPreviewAvatar()
		{
			if(avatar) {
				Destroy(avatar);
				avatar = null;
			}

			// Releases the cache reference held for the original avatar; the code is cleared after
			// it so a second call does not release it again.
			if (!string.IsNullOrEmpty(avatarCode)) {
				IW_Bridge.instance.DecrementCachedAvatar(avatarCode);
			}
			avatarCode = "";
		}

		/// <summary>
		/// Replaces any current avatar with a bare object carrying a wrapper, which ApplySaveData
		/// then fills from slot data.
		/// </summary>
		private void CreateEmptyDefaultAvatar()
		{
			DestroyAvatar();
			avatar = new GameObject("DefaultAvatar");
			avatarCode = "";
			wrapper = avatar.GetComponent<DefaultAvatarWrapper>() ?? avatar.AddComponent<DefaultAvatarWrapper>();
		}

		/// <summary>
		/// Binds each menu camera type to a bone or attachment point of the default avatar, looked
		/// up by name; it runs after every load because the hierarchy is rebuilt.
		/// </summary>
		private void SetCameraFocuses(GameObject avatar)
		{
			Transform root = avatar.transform;
			DefaultAvatarCustomizeUICameraControl cameraControl = MenuSingleton<DefaultAvatarMenu>.Instance.cameraSetting;
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.FACE, root.FindRecursive("eyewear_acs_position"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.BODY, root.FindRecursive("Hips"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.UPPER_BODY, root.FindRecursive("UpperChest"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.LOWER_BODY, root.FindRecursive("LeftLowerLeg"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.FOOT, root.FindRecursive("LeftFoot"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.RIGHT_EAR, root.FindRecursive("Rear_acs_position"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.LEFT_EAR, root.FindRecursive("Lear_acs_position"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.NECK, root.FindRecursive("Neck"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.BACK, root.FindRecursive("backside_acs_position"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.RIGHT_HAND, root.FindRecursive("Rhand_acs_position"));
			cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.LEFT_HAND, root.FindRecursive("Lhand_acs_position"));
		}

		private void DestroyAvatar()
		{
			if (avatar != null) {
				Destroy(avatar);
				avatar = null;
				wrapper = null;
			}

			if (!string.IsNullOrEmpty(avatarCode)) {
				IW_Bridge.instance.DecrementCachedAvatar(avatarCode);
			}
			avatarCode = "";
		}

		/// <summary>
		/// Selection order: a positive login slot number wins; then slot 1 for the project-id check
		/// when default avatars are enabled and no room is entered; then the profile's original
		/// avatar if one exists; otherwise slot 1.
		/// </summary>
		public void SetProfileAvatarInfo()
		{
			// オリジナルアバターのセットを解除
			ResetOriginalAvatar();

			int useSlotNo = UserInfoManager.instance.UserInfo.LoginInfo.saveDataSlotNum;
			if(0 < useSlotNo) {
				//専用のスロットを利用
				SetReferenceSlot(useSlotNo);
				return;
			}

			if(AppConfig.projectId == AppConfig.ProjectId.Quarinex_Main 
				&& AppConfig.DefaultAvatarEnabled
				&& !RoomInfoManager.instance.IsEnteredRoom) {
				//ルーム入室中はデフォルトアバター更新しない
				SetReferenceSlot(1);
				return;
			}

			//専用スロット使用無し
			AvatarInfo avatarInfo = UserInfoManager.instance.UserInfo.DefaultInfo.OriginalAvatarInfo;
			if (avatarInfo != null) {
				SetOriginalAvatar(avatarInfo);
			}
			else {
				SetReferenceSlot(1);
			}
		}

		/// <summary>
		/// Unlike SetProfileAvatarInfo, it never selects an original avatar: it uses the login slot
		/// when positive and slot 1 otherwise.
		/// </summary>
		public void SetEditAvatarInfo()
		{
			// オリジナルアバターのセットを解除
			ResetOriginalAvatar();

			//どんな場合でもスロット取得
			int useSlotNo = UserInfoManager.instance.UserInfo.LoginInfo.saveDataSlotNum;
			if (0 < useSlotNo) {
				SetReferenceSlot(useSlotNo);
				return;
			}
			SetReferenceSlot(1);
		}

		/// <summary>
		/// Example: SetReferenceSlot(2) with a slot count of 1 returns early, leaving slotIndex and
		/// genderIndex as they were.
		/// </summary>
		public void SetReferenceSlot(int newSlotNum)
		{
			if (newSlotNum > SAVE_DATA_SLOT_COUNT || newSlotNum <= 0) {
				return;
			}
			slotIndex = newSlotNum;
			if (saveData != null) {
				genderIndex = DefaultAvatar.GetGenderInnerIndex((DefaultAvatar.Gender)saveData.gender);
			}
		}

		/// <summary>
		/// Commits the current work slot into keepSlots and sends every keep slot; onCompleteSave
		/// runs only on the success path, since no failure handler is passed.
		/// </summary>
		public void Save(Action onCompleteSave = null)
		{
			CopyWorkSlotToKeepSlot(slotIndex);

			DefaultAvatarContainer.Save.Request(keepSlots,
				MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting?.propertyParts,
			  () =>
			  {
				  if (onCompleteSave != null) {
					  onCompleteSave();
				  }
			  },
			  null);
		}


		/// <summary>
		/// Preview updates only the menu model; Operation and PreviewAndOperation also apply the
		/// result as the player's avatar.
		/// </summary>
		public enum ApplyAvatarTarget
		{
			Preview,
			Operation,
			PreviewAndOperation,
		}

		/// <summary>
		/// For bundle types, the rest of the work runs in onLoaded once IW_Bridge delivers the
		/// asset. For DefaultAvatarCustom, it drops the original selection, forces slot 1, rebuilds
		/// the default avatar, and for operation targets clears the stored original avatar and
		/// notifies the server with slot 1. Other types return without calling onComplete.
		/// </summary>
		public async void ApplyOriginalAvatar(ApplyAvatarTarget target, AvatarInfo info, Action onComplete = null)
		{
			Delta.Ui.GameMenu.PopupAvatarListView.AvatarType avatarType = (Delta.Ui.GameMenu.PopupAvatarListView.AvatarType)Enum.ToObject(typeof(Delta.Ui.GameMenu.PopupAvatarListView.AvatarType), info.avatarType);

			AsyncBundleLoader.AsyncDelegate onLoaded = (bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo) =>
			{
				MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);

				// The previous preview is destroyed only once the new asset has arrived, so the
				// old model stays visible while loading.
				DestroyAvatar();
				avatar = InstantiateOriginalAvatar(femaleMotion, obj, true);
				avatarCode = context.modelBinaryID;
				// Renderers are disabled when the load succeeds with this fixed model code, so the
				// model exists but does not show.
				if (isSuccess && avatar != null && avatarCode == "avt_99999999-9999-9999-9999-999999999999") {
					SkinnedMeshRenderer[] renderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
					if (renderers != null) {
						foreach (SkinnedMeshRenderer skinnedMeshRenderer in renderers) {
							skinnedMeshRenderer.enabled = false;
						}
					}
				}
				if (target == ApplyAvatarTarget.Preview) {
					if (onComplete != null) {
						onComplete();
					}
				} else if (target == ApplyAvatarTarget.Operation || target == ApplyAvatarTarget.PreviewAndOperation) {
					// A second, non-menu instance goes to the player while the first stays in the
					// preview; it stays inactive until SaveAndApply shows it.
					GameObject operationAvatar = InstantiateOriginalAvatar(femaleMotion, obj, false);
					if (operationAvatar != null) {
						operationAvatar.SetActive(false);
					}
					// Moves the player's cache reference from the previous original avatar code to
					// the new one.
					IW_Bridge.instance.DecrementCachedAvatar(UserInfoManager.instance.AvatarInfo.OriginalAvatarCode);
					IW_Bridge.instance.IncrementCachedAvatar(avatarCode, IWClient.Instance.PlayerEntityID);
					SaveAndApply(avatarType, operationAvatar, () =>
					{
						if (onComplete != null) {
							onComplete();
						}
					});
				}
				return true;
			};

			// Set before loading, so SaveAndApply inside onLoaded sees an original avatar and
			// takes the original-avatar path.
			SetOriginalAvatar(info);
			MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(true);

			switch (avatarType) {
				case Delta.Ui.GameMenu.PopupAvatarListView.AvatarType.Preset:
				case Delta.Ui.GameMenu.PopupAvatarListView.AvatarType.Area:
				case Delta.Ui.GameMenu.PopupAvatarListView.AvatarType.InvisibleAvatar:
					await IW_Bridge.instance.LoadOrCacheAvatar(0UL, info.binaryCode, info.binaryVersion, onLoaded, null, true);
					return;
				case Delta.Ui.GameMenu.PopupAvatarListView.AvatarType.DefaultAvatarCustom:
					DestroyAvatar();
					ResetOriginalAvatar();
					// Forces slot 1 in the login info so the next SetProfileAvatarInfo picks the
					// default avatar instead of an original one.
					UserInfoManager.instance.UserInfo.LoginInfo.saveDataSlotNum = 1;
					SetReferenceSlot(1);
					await CreateAvatar(null, null);
					break;
				default:
					return;
			}

			if (target == ApplyAvatarTarget.Preview) {
				if (onComplete != null) {
					onComplete();
				}
			} else if (target == ApplyAvatarTarget.Operation || target == ApplyAvatarTarget.PreviewAndOperation) {
				IW_Bridge.instance.DecrementCachedAvatar(UserInfoManager.instance.AvatarInfo.OriginalAvatarCode);
				UserInfoManager.instance.UserInfo.SetOriginalAvatarInfo(null);
				// Empty code with slot 1 records the default avatar as the last one used; the
				// avatar request with an empty code then runs before the loading state is cleared.
				DefaultAvatarContainer.LastAvatarUpdate.Request("", 1, "", async () =>
				{
					await IW_Bridge.instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, "");
					MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);

					if (onComplete != null) {
						onComplete();
					}
				}, null);
			}
		}

		/// <summary>
		/// Returns null when there is no preview root or no asset. The menu copy is placed under
		/// previewParent; the other copy stays at the scene root. Both copies reset the camera
		/// focuses to the hips when a humanoid Hips bone is found.
		/// </summary>
		private GameObject InstantiateOriginalAvatar(bool femaleMotion, UnityEngine.Object obj, bool isForMenu)
		{
			if (previewParent == null) {
				return null;
			}

			if (obj == null) {
				return null;
			}

			GameObject instantiatedObject = Instantiate(obj) as GameObject;
			if (isForMenu) {
				instantiatedObject.transform.SetParent(previewParent, false);
				instantiatedObject.transform.position = previewParent.position;
			}
			instantiatedObject.transform.localScale = Vector3.one;

			IW_Bridge.OriginalAvatarSetUp(femaleMotion, instantiatedObject, isForMenu);

			Animator animator = instantiatedObject.GetComponentInChildren<Animator>();
			if (animator != null) {
				Transform bone = animator.GetBoneTransform(HumanBodyBones.Hips);
				if (bone != null) {
					DefaultAvatarCustomizeUICameraControl cameraControl = MenuSingleton<DefaultAvatarMenu>.Instance.cameraSetting;
					cameraControl.ResetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.MAX);
					cameraControl.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.BODY, bone);
					cameraControl.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.BODY);
				}
			}

			instantiatedObject.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			return instantiatedObject;
		}

		/// <summary>
		/// Changes gender and rebuilds from that gender's cached default data; ApplySaveData also
		/// stores that data into the current work slot.
		/// </summary>
		public void SetGender(DefaultAvatar.Gender gender)
		{
			genderIndex = DefaultAvatar.GetGenderInnerIndex(gender);
			StartCoroutine(ApplySaveData(null, DefaultAvatarCache.instance.GetDefaultData(gender)));
		}

		/// <summary>
		/// Applied to the wrapper directly with no reload, unlike the part setters below.
		/// </summary>
		public void SetBodyPreset(int mstDataId)
		{
			wrapper.ApplyBodyPreset(mstDataId);
			saveData.mstAvatarPresetBodyId = mstDataId;
		}

		/// <summary>
		/// Part setters change the wrapper's file name, record the id in saveData, and then rebuild
		/// the whole model through ReloadAvatar.
		/// </summary>
		public IEnumerator SetHair(int mstDataId)
		{
			SetUpParts(mstDataId, saveData.mstAvatarPartsHairId);
			wrapper.SetHairPartsFileNameByMasterDataId(mstDataId);
			saveData.mstAvatarPartsHairId = mstDataId;

			yield return (ReloadAvatar());
		}

		public IEnumerator SetFace(int mstDataId)
		{
			SetUpParts(mstDataId, saveData.mstAvatarPartsFaceId);
			wrapper.SetFacePartsFileNameByMasterDataId(mstDataId);
			saveData.mstAvatarPartsFaceId = mstDataId;
			yield return (ReloadAvatar());
		}

		/// <summary>
		/// Eyebrow, pupil and face accessory only re-dress with accessories instead of a full
		/// reload; the layer is applied again afterward for the new renderers.
		/// </summary>
		public IEnumerator SetEyebrow(int mstDataId)
		{
			wrapper.SetEyebrowFileNameByMasterDataId(mstDataId);

			saveData.mstAvatarPartsEyebrowId = mstDataId;

			yield return (wrapper.DressUpByAccessories(true));
			avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
		}

		public IEnumerator SetPupil(int mstDataId)
		{
			wrapper.SetPupilFileNameByMasterDataId(mstDataId);
			saveData.mstAvatarPartsPupilId = mstDataId;
			yield return (wrapper.DressUpByAccessories(true));
			avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
		}

		public IEnumerator SetTops(int mstDataId)
		{
			SetUpParts(mstDataId, saveData.mstAvatarPartsTopsId);
			wrapper.SetTopsPartsFileNameByMasterDataId(mstDataId);
			saveData.mstAvatarPartsTopsId = mstDataId;
			yield return (ReloadAvatar());
		}

		public IEnumerator SetBottoms(int mstDataId)
		{
			SetUpParts(mstDataId, saveData.mstAvatarPartsBottomsId);
			wrapper.SetBottomsPartsFileNameByMasterDataId(mstDataId);
			saveData.mstAvatarPartsBottomsId = mstDataId;
			yield return (ReloadAvatar());
		}

		public IEnumerator SetShoes(int mstDataId)
		{
			SetUpParts(mstDataId, saveData.mstAvatarPartsShoesId);
			wrapper.SetShoesPartsFileNameByMasterDataId(mstDataId);
			saveData.mstAvatarPartsShoesId = mstDataId;
			yield return (ReloadAvatar());
		}

		public IEnumerator SetFaceAccessory(int mstDataId)
		{
			wrapper.SetEyewearAccessoryFileNameByMasterDataId(mstDataId);

			saveData.mstAvatarPartsAccessoryFaceId = mstDataId;

			yield return wrapper.DressUpByAccessories(true);
			avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
			// The accessory is re-colored with the saved palette, because the freshly dressed
			// accessory does not carry it.
			SetAccessoryFaceColor(saveData.mstAvatarPartsAccessoryFaceColorPaletteId);
		}

		/// <summary>
		/// Color setters start ApplyColor without waiting for it and record the palette id at once.
		/// </summary>
		public void SetHairColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.Hair, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Hair));
			saveData.mstAvatarPartsHairColorPaletteId = mstDataId;
		}

		public void SetEyebrowColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.Eyebrow, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Eyebrow));
			saveData.mstAvatarPartsEyebrowColorPaletteId = mstDataId;
		}

		public void SetPupilColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.Pupil, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Pupil));
			saveData.mstAvatarPartsPupilColorPaletteId = mstDataId;
		}

		public void SetTopsColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.Tops, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Tops));
			saveData.mstAvatarPartsTopsColorPaletteId = mstDataId;
		}

		public void SetBottomsColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.Bottoms, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Bottoms));
			saveData.mstAvatarPartsBottomsColorPaletteId = mstDataId;
		}

		public void SetShoesColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.Shoes, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Shoes));
			saveData.mstAvatarPartsShoesColorPaletteId = mstDataId;
		}

		public void SetAccessoryFaceColor(int mstDataId)
		{
			wrapper.SetColorByMasterDataId(TextureCreator.Type.AccessoryFace, mstDataId);
			StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.AccessoryFace));
			saveData.mstAvatarPartsAccessoryFaceColorPaletteId = mstDataId;
		}

		private void SetUpParts(int setUpPartsId, int wearingPatrsId)
		{

		}

		/// <summary>
		/// For the part with id wearingClothesMstDataId, each of hair, face, tops, bottoms and
		/// shoes whose view flag is false is reset to the gender default. Nothing changes when the
		/// part has no view record (id 0 or less). Example: a part whose view record has
		/// view_parts_tops false puts the default tops back in both the wrapper and saveData.
		/// </summary>
		public void ResolutionSamePartsChange(int wearingClothesMstDataId)
		{
			AvatarPartsRecord partsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(wearingClothesMstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if(partsData != null && partsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(partsData.mst_avatar_view_parts_id);
				if (!viewPartsData.view_parts_hair) {
					wrapper.SetHairPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsHairId);
					saveData.mstAvatarPartsHairId = defaultSetting.mstAvatarPartsHairId;
				}
				if (!viewPartsData.view_parts_face) {
					wrapper.SetFacePartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsFaceId);
					saveData.mstAvatarPartsFaceId = defaultSetting.mstAvatarPartsFaceId;
				}
				if (!viewPartsData.view_parts_tops) {
					wrapper.SetTopsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsTopsId);
					saveData.mstAvatarPartsTopsId = defaultSetting.mstAvatarPartsTopsId;
				}
				if (!viewPartsData.view_parts_bottoms) {
					wrapper.SetBottomsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsBottomsId);
					saveData.mstAvatarPartsBottomsId = defaultSetting.mstAvatarPartsBottomsId;
				}
				if (!viewPartsData.view_parts_shoes) {
					wrapper.SetShoesPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsShoesId);
					saveData.mstAvatarPartsShoesId = defaultSetting.mstAvatarPartsShoesId;
				}
			}
		}

		/// <summary>
		/// The reverse check: the new part's category selects one flag, and each worn part whose
		/// view record has that flag false is reset to the default. Example: a new part in category
		/// 1001004 checks view_parts_tops of each worn part's view record, so a worn hair whose
		/// record disallows tops is replaced by the default hair. Categories outside the switch
		/// count as compatible.
		/// </summary>
		public void ResolutionCombinationParts(int mstDataId)
		{
			AvatarPartsRecord checkParts = DefaultAvatarCache.instance.GetPartsRecordByPartsId(mstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));
			AvatarPartsRecord checkPartsData;
			CheckCombination isCombinationSame = (AvatarViewPartsRecord viewPartRecord) => {
				switch (checkParts.mst_category_id)
				{
					case 1001002:
						return viewPartRecord.view_parts_hair;
					case 1001003:
						return viewPartRecord.view_parts_face;
					case 1001004:
						return viewPartRecord.view_parts_tops;
					case 1001005:
						return viewPartRecord.view_parts_bottoms;
					case 1001006:
						return viewPartRecord.view_parts_socks;
					case 1001007:
						return viewPartRecord.view_parts_shoes;
					default:
						break;
				}
				return true;
			};

			checkPartsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsHairId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (checkPartsData != null && checkPartsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(checkPartsData.mst_avatar_view_parts_id);
				if (!isCombinationSame(viewPartsData)) {
					wrapper.SetHairPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsHairId);
					saveData.mstAvatarPartsHairId = defaultSetting.mstAvatarPartsHairId;
				}
			}
			checkPartsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsFaceId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (checkPartsData != null && checkPartsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(checkPartsData.mst_avatar_view_parts_id);
				if (!isCombinationSame(viewPartsData)) {
					wrapper.SetFacePartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsFaceId);
					saveData.mstAvatarPartsFaceId = defaultSetting.mstAvatarPartsFaceId;
				}
			}
			checkPartsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsTopsId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (checkPartsData != null && checkPartsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(checkPartsData.mst_avatar_view_parts_id);
				if (!isCombinationSame(viewPartsData)) {
					wrapper.SetTopsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsTopsId);
					saveData.mstAvatarPartsTopsId = defaultSetting.mstAvatarPartsTopsId;
				}
			}
			checkPartsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsBottomsId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (checkPartsData != null && checkPartsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(checkPartsData.mst_avatar_view_parts_id);
				if (!isCombinationSame(viewPartsData)) {
					wrapper.SetBottomsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsBottomsId);
					saveData.mstAvatarPartsBottomsId = defaultSetting.mstAvatarPartsBottomsId;
				}
			}
			checkPartsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsShoesId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (checkPartsData != null && checkPartsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(checkPartsData.mst_avatar_view_parts_id);
				if (!isCombinationSame(viewPartsData)) {
					wrapper.SetShoesPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsShoesId);
					saveData.mstAvatarPartsShoesId = defaultSetting.mstAvatarPartsShoesId;
				}
			}
		}

		/// <summary>
		/// Unknown coordinate ids change nothing. Renderers stay hidden while the three parts are
		/// swapped and reloaded, and the coordinate id is recorded only after the reload.
		/// </summary>
		public IEnumerator SetCoordinate(int mstDataId)
		{
			AvatarCoordinateRecord record = DefaultAvatarCache.instance.GetCoordinateRecordById(mstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (record != null) {
				wrapper.SetRendererEnabled(false);
				wrapper.SetTopsPartsFileNameByMasterDataId(record.mst_avatar_parts_tops_id);
				saveData.mstAvatarPartsTopsId = record.mst_avatar_parts_tops_id;
				wrapper.SetBottomsPartsFileNameByMasterDataId(record.mst_avatar_parts_bottoms_id);
				saveData.mstAvatarPartsBottomsId = record.mst_avatar_parts_bottoms_id;
				wrapper.SetShoesPartsFileNameByMasterDataId(record.mst_avatar_parts_shoes_id);
				saveData.mstAvatarPartsShoesId = record.mst_avatar_parts_shoes_id;
				yield return (ReloadAvatar());
				saveData.mstAvatarCoordinateId = mstDataId;
				wrapper.SetRendererEnabled(true);
			}
		}

		/// <summary>
		/// Same view-flag test as ResolutionSamePartsChange, but the disallowed categories are set
		/// to DEACTIVE_PARTS_ID, so they are not worn at all.
		/// </summary>
		public void DeactivePartsByViewMaster(int mstDataId)
		{
			AvatarPartsRecord partsData = DefaultAvatarCache.instance.GetPartsRecordByPartsId(mstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));
			if (partsData != null && partsData.mst_avatar_view_parts_id > 0) {
				AvatarViewPartsRecord viewPartsData = DefaultAvatarCache.instance.GetViewPartsRecordById(partsData.mst_avatar_view_parts_id);
				if (!viewPartsData.view_parts_hair) {
					wrapper.SetHairPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsHairId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsData.view_parts_face) {
					wrapper.SetFacePartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsFaceId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsData.view_parts_tops) {
					wrapper.SetTopsPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsTopsId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsData.view_parts_bottoms) {
					wrapper.SetBottomsPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsBottomsId = DEACTIVE_PARTS_ID;
				}
				if (!viewPartsData.view_parts_shoes) {
					wrapper.SetShoesPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
					saveData.mstAvatarPartsShoesId = DEACTIVE_PARTS_ID;
				}
			}
		}

		/// <summary>
		/// With an original avatar, it records the bundle code on the server and marks the login
		/// slot as DEACTIVE_PARTS_ID. Otherwise it saves the keep slots, updates local user info
		/// and caches, records the slot as the last avatar and notifies the network. The model is
		/// handed to the player only after the server replies. A failed slot save still calls
		/// onCompleteSave, so callers are not left waiting.
		/// </summary>
		public void SaveAndApply(Delta.Ui.GameMenu.PopupAvatarListView.AvatarType avatarType, GameObject targetAvatar = null, Action onCompleteSave = null)
		{
			Action apply = () => {
				if (NetworkPlayerManager.instance.GetMyMunObjSync() != null) {
					GameObject sendAvatar;
					// An explicit target comes from ApplyOriginalAvatar's second instance;
					// otherwise the preview model itself becomes the player model.
					if(targetAvatar) {
						sendAvatar = targetAvatar;
					} else {
						sendAvatar = avatar;
						//プレビューマネージャーが保持するアバターがシステム側と混在するため、
						//参照を直接削除する
						avatar = null;
					}
					if (sendAvatar != null) {
						sendAvatar.SetActive(true);
						// The transform is reset because a preview model still carries the preview
						// root's position and scale.
						sendAvatar.transform.position = Vector3.zero;
						sendAvatar.transform.rotation = Quaternion.identity;
						sendAvatar.transform.localScale = Vector3.one;
						MoveManager.instance.SetLocalModel(sendAvatar);
						UserInfoManager.instance.SetupAvatar(sendAvatar, avatarCode);
						// デフォルトアバター編集して適用した時、おもちゃを手に持ったままアバターが変わる問題対策
						IW_BridgeGimmick.instance.RecheckPickupOnLoadModel(IWClient.Instance.PlayerEntityID, MoveManager.instance.Avatar);

						//メモリサイズを取得できるように。
						if (wrapper != null) {
							wrapper.ClearIntermediateTexture();
							Debug.Log("メモリサイズ " + wrapper.GetModelMemorySize().ToString());
						}
					}
				} else {
					Debug.LogWarning("Not found self-synchronization object. ");
				}
			};

			if (originalAvatarInfo != null) {
				// onCompleteSave runs here before the user info is switched to the original
				// avatar.
				Action postApply = () => {
					if (onCompleteSave != null) {
						onCompleteSave();
					}
					UserInfoManager.instance.UserInfo.LoginInfo.saveDataSlotNum = DEACTIVE_PARTS_ID;
					UserInfoManager.instance.UserInfo.SetOriginalAvatarInfo(originalAvatarInfo);
					UserInfoManager.instance.UserInfo.ClearTryalAvatarInfo();
					NetworkPlayerManager.instance.SetMyAvatarInfo(originalAvatarInfo);
				};
				DefaultAvatarContainer.LastAvatarUpdate.Request(
					originalAvatarInfo.binaryCode,
					DEACTIVE_PARTS_ID,
					"",
					() => {
						apply();
						postApply();
					},
					WebRequestManager.DefaultFailureHandling);
			}else {
				CopyWorkSlotToKeepSlot(slotIndex);
				DefaultAvatarContainer.Save.Request(keepSlots,
					MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting?.propertyParts,
					() => {
						UserInfoManager.instance.UserInfo.SetOriginalAvatarInfo(null);
						UserInfoManager.instance.UserInfo.ClearTryalAvatarInfo();
						// The login slot is set to the saved slot, so SetProfileAvatarInfo later
						// selects this slot over any original avatar.
						UserInfoManager.instance.UserInfo.LoginInfo.saveDataSlotNum = this.slotIndex;			
						DefaultAvatarCache.instance.SaveMyCusutomAvatarLastUpdateTime(GameTimeManager.instance.GetGameUnixTime());
						DefaultAvatarCache.instance.SetDefaultAvatarDataCache(UserInfoManager.instance.UserInfo.LoginInfo.characterUuid, saveData);
						DefaultAvatarContainer.LastAvatarUpdate.Request(
							"",
							slotIndex,
							"",
							() => {
								apply();
								NetworkPlayerManager.instance.NotifyMyDefaultAvatarChanged(UserInfoManager.instance.UserInfo.LoginInfo.characterUuid);
								if (onCompleteSave != null) {
									onCompleteSave();
								}
							});
					},
					(int errorCode, ErrorContainer container) => {
						if (onCompleteSave != null) {
							onCompleteSave();
						}
					});
			}
		}

		//プレビューワーク時に使用する
		public IEnumerator ReloadAvatar(Action onCompleteLoad = null)
		{
			MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(true);

			avatar.transform.SetParent(null, false);//一旦原点に戻さないと、地面が見つからずに飛ぶ
			avatar.transform.position = Vector3.zero;
			avatar.transform.rotation = Quaternion.identity;

			yield return wrapper.LoadAvatar(saveData, avatar, () =>
			{
				IW_Bridge.ReplaceBaseAnimation(avatar.GetComponentInChildren<Animator>(),
					DefaultAvatar.GetGenderByIndex(genderIndex) == DefaultAvatar.Gender.Male
					? IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Male
					: IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Female);

				avatar.transform.SetParent(previewParent, false);
				avatar.transform.position = previewParent.position;
				avatar.transform.localScale = Vector3.one;

				avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
				//カメラフォーカス再設定
				SetCameraFocuses(avatar);

				// Re-shows renderers that SetCoordinate hid before the reload.
				wrapper.SetRendererEnabled(true);

				if (onCompleteLoad != null) {
					onCompleteLoad();
				}
                MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);
			});
		}

		//通常ロード時に使用する
		public IEnumerator ApplySaveData(Action onCompleteLoadAvatar = null, DefaultAvatarContainer.Data loadData = null)
		{
			//オリジナルだった場合は、それリセット
			if(originalAvatarInfo != null) {
				CreateEmptyDefaultAvatar();
				ResetOriginalAvatar();
			}

			if (loadData == null) {
				if (saveData == null) {
					Debug.LogError("ApplySaveData():saveData == null");
				}
				loadData = saveData;
			}
			saveData = loadData;

			MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(true);

			avatar.transform.SetParent(null, false);//一旦原点に戻さないと、地面が見つからずに飛ぶ
			avatar.transform.position = Vector3.zero;
			avatar.transform.rotation = Quaternion.identity;

			yield return wrapper.LoadAvatar(loadData, avatar, () =>
			{
				IW_Bridge.ReplaceBaseAnimation(avatar.GetComponentInChildren<Animator>(),
					DefaultAvatar.GetGenderByIndex(genderIndex) == DefaultAvatar.Gender.Male
					? IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Male
					: IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Female);

				avatar.transform.SetParent(previewParent, false);
				avatar.transform.position = previewParent.position;
				avatar.transform.localScale = Vector3.one;

				avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
				//カメラフォーカス再設定
				SetCameraFocuses(avatar);

				if (onCompleteLoadAvatar != null) {
					onCompleteLoadAvatar();
				}
				MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);
			});
			yield return null;
		}

		/// <summary>
		/// Refreshes only workSlots from the server; keepSlots stays unchanged, so the committed
		/// copy can differ from the refreshed working data.
		/// </summary>
		public IEnumerator RefleshSaveData()
		{
			yield return DefaultAvatarContainer.Load.RequestEnumerator((DefaultAvatarContainer.SlotInfo[] loadSlots) =>
			{
				if (loadSlots != null) {
					foreach (DefaultAvatarContainer.SlotInfo slot in loadSlots) {
						DefaultAvatarContainer.SlotInfo workSlot = Array.Find(workSlots, (DefaultAvatarContainer.SlotInfo s) => { return s.slotNo == slot.slotNo; });
						if (workSlot != null) {
							workSlot.slotNo = slot.slotNo;
							workSlot.defaultAvatar = slot.defaultAvatar;//ここはクローンを使用しない
						} else {
							Debug.LogWarningFormat("not data :{0}", slot.slotNo);
						}
					}
				}
			});
		}

		public void SetOriginalAvatar(AvatarInfo info)
		{
			originalAvatarInfo = info;			
		}

		public void ResetOriginalAvatar()
		{
			originalAvatarInfo = null;
		}

		/// <summary>
		/// Finds the array position whose work slot number equals slotIndex and clones its data
		/// into the keep slot at the same position; this depends on Initialize pairing positions
		/// with slot numbers.
		/// </summary>
		public void CopyWorkSlotToKeepSlot(int index)
		{
			for (int i = 0; i < workSlots.Length; ++i) {
				if (workSlots[i].slotNo == slotIndex) {
					keepSlots[i].defaultAvatar = workSlots[i].defaultAvatar.Clone();
					return;
				}
			}
		}

		/// <summary>
		/// Reverse of CopyWorkSlotToKeepSlot: restores the selected slot's edits from the committed
		/// copy.
		/// </summary>
		public void CopyKeepSlotToWorkSlot(int index)
		{
			for (int i = 0; i < workSlots.Length; ++i) {
				if (keepSlots[i].slotNo == slotIndex) {
					workSlots[i].defaultAvatar = keepSlots[i].defaultAvatar.Clone();
					return;
				}
			}
		}

		/// <summary>
		/// Discards edits in every slot by cloning each keep slot over the work slot at the same
		/// position.
		/// </summary>
		public void CopyAllKeepSlotToWorkSlot()
		{
			for (int i = 0; i < workSlots.Length; ++i) {
				workSlots[i].defaultAvatar = keepSlots[i].defaultAvatar.Clone();
			}
		}

		/// <summary>
		/// Releases the cached-avatar reference only when an IW_Bridge instance exists, so teardown
		/// does not touch a bridge that is gone.
		/// </summary>
		private void OnDestroy()
		{
			if (SingletonMonoBehaviour<IW_Bridge>.HasInstance && !string.IsNullOrEmpty(avatarCode)) {
				SingletonMonoBehaviour<IW_Bridge>.Instance.DecrementCachedAvatar(avatarCode);
			}
			avatarCode = "";
		}
	}
}
