/*
 * Manages the effects attached behind one character's avatar: a level effect, up to three omen
 * effects shown as a progress value rises, and a one-off level-up effect. All effects are parented
 * to a pivot built lazily from the avatar, and every public call except Destroy returns early
 * until that pivot exists. LeveUp hands three callbacks to the spawned CastLevelUp so its
 * animation can fire the level effect's trigger, drop omens that no longer apply and swap in the
 * new level effect. afterLevelupPer carries the progress value from InitializeEffect or LeveUp to
 * the omen clean-up.
 */
namespace Delta.Ui.World
{
	using UnityEngine;

	using Delta.Ui.GameMenu;

	public class CastEffect
	{
		private const string LEVEL_UP_TRIGGER = "change";
		private const float OMEN_STEP_1_BORDER = 0.7f;
		private const float OMEN_STEP_2_BORDER = 0.8f;
		private const float OMEN_STEP_3_BORDER = 0.9f;

		private string targetUuid;
		private int assetKey;
		private float afterLevelupPer;

		private Transform pivotTransform;

		private GameObject levelEffectObj;
		private GameObject[] omenEffectObj;
		private GameObject levelUpEffectObj;

		private Animator levelEffectAnimator;

		/// <summary>
		/// Must be called first: the UUID locates the avatar and the key selects assets from
		/// CastManager.
		/// </summary>
		public void Initialize(string characterUuid, int assetKey)
		{
			targetUuid = characterUuid;
			this.assetKey = assetKey;
		}

		public void InitializeEffect(int level, float per)
		{
			if (!CheckPivot()) { return; }
			afterLevelupPer = per;
			TryUpdateOmen(per);

			// Level 1 gets no level effect. Higher levels get one after the omens are placed, so
			// UpdateLevelEffect can prune the omens against per.
			if (1 < level) { UpdateLevelEffect(level); }
		}

		public void Destroy()
		{
			if (levelEffectObj != null) { Object.Destroy(levelEffectObj); }

			// Omen steps run from 1 to 3, and DestroyOmenEffect ignores empty slots.
			for (int i = 1; i <= 3; i++)
			{
				DestroyOmenEffect(i);
			}
		}

		public void TryUpdateOmen(float per)
		{
			if (!CheckPivot()) { return; }
			// Thresholds are cumulative: per 0.85 shows steps 1 and 2, per 0.95 shows all three,
			// and per 0.5 shows none. A lower value never removes an omen here.
			if (per >= OMEN_STEP_1_BORDER) { UpdateOmenEffect(1); }
			if (per >= OMEN_STEP_2_BORDER) { UpdateOmenEffect(2); }
			if (per >= OMEN_STEP_3_BORDER) { UpdateOmenEffect(3); }
		}

		private void UpdateOmenEffect(int step)
		{
			// Slots are indexed step - 1, and a step is not spawned again while its slot is
			// filled.
			if (omenEffectObj == null) { omenEffectObj = new GameObject[3]; }
			if (omenEffectObj[step - 1] != null) { return; }

			var asset = CastManager.Instance.GetOmenAsset(assetKey, step);
			if (asset == null)
			{
				Debug.LogErrorFormat("[UpdateOmenEffect] none asset  key:{0} step:{1}", assetKey, step);
				return;
			}

			// ROT180はランチャー到着は必ず正面 必ず正面だからAvatarの向きに関わらずに正面
			omenEffectObj[step - 1] = Object.Instantiate((Object)asset, pivotTransform) as GameObject;
			omenEffectObj[step - 1].transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
		}

		public void LeveUp(int level, float per)
		{
			if (!CheckPivot()) { return; }
			var asset = CastManager.Instance.GetLeveUpAsset(assetKey);
			if (asset == null)
			{
				Debug.LogErrorFormat("[LeveUp] none asset  key:{0}", assetKey);
				return;
			}
			afterLevelupPer = per;
			// ROT180はランチャー到着は必ず正面 必ず正面だからAvatarの向きに関わらずに正面
			levelUpEffectObj = Object.Instantiate((Object)asset, pivotTransform) as GameObject;
			levelUpEffectObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
			// CastLevelUp receives the level and the three callbacks, and it destroys its own
			// object when its animation ends.
			levelUpEffectObj.GetComponent<CastLevelUp>().Initialize(level, SetLevelUpTrigger, DestroyUnnecessaryOmen, UpdateLevelEffect);
		}

		private void SetLevelUpTrigger()
		{
			if (levelEffectAnimator != null) { levelEffectAnimator.SetTrigger(LEVEL_UP_TRIGGER); }
		}

		private void DestroyUnnecessaryOmen()
		{
			// Keeps only the omen steps still reached by afterLevelupPer: with 0.75, steps 3 and 2
			// are destroyed and step 1 stays.
			if (afterLevelupPer < OMEN_STEP_3_BORDER) { DestroyOmenEffect(3); }
			if (afterLevelupPer < OMEN_STEP_2_BORDER) { DestroyOmenEffect(2); }
			if (afterLevelupPer < OMEN_STEP_1_BORDER) { DestroyOmenEffect(1); }
		}

		private void DestroyOmenEffect(int step)
		{
			int idx = step - 1;
			if (omenEffectObj == null || omenEffectObj[idx] == null) { return; }

			Object.Destroy(omenEffectObj[idx]);
			omenEffectObj[idx] = null;
		}

		private void UpdateLevelEffect(int level)
		{
			DestroyUnnecessaryOmen();
			// Reset to 0 after pruning, so a later DestroyUnnecessaryOmen removes every omen.
			afterLevelupPer = 0;
			if (levelEffectObj != null) { Object.Destroy(levelEffectObj); }

			var asset = CastManager.Instance.GetLevelAsset(assetKey, level);
			if (asset == null)
			{
				Debug.LogErrorFormat("[UpdateLevelEffect] none asset  key:{0} level:{1}", assetKey, level);
				return;
			}
			// ROT180はランチャー到着は必ず正面 必ず正面だからAvatarの向きに関わらずに正面
			levelEffectObj = Object.Instantiate((Object)asset, pivotTransform) as GameObject;
			levelEffectObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));

			// Kept so SetLevelUpTrigger can fire "change" on the current level effect.
			levelEffectAnimator = levelEffectObj.GetComponent<Animator>();
		}

		private bool CheckPivot()
		{
			// Retried on each call until the avatar is found; the pivot stays null when the avatar
			// is not humanoid.
			if (pivotTransform == null)
			{
				var avatar = UseTipController.GetCharacterAvatar(targetUuid);
				if (avatar != null)
				{
					Debug.LogWarning("[CheckPivot] NoneAcatarCustom");
					pivotTransform = CreateBackTransform(avatar);
				}
			}
			return pivotTransform != null;
		}

		private Transform CreateBackTransform(GameObject avatar)
		{
			bool isHumanoid = true;
			var animators = avatar.GetComponentsInChildren<Animator>();
			if (animators == null) { isHumanoid = false; }
			foreach (var animator in animators)
			{
				if (animator.isHuman == false) { isHumanoid = false; }
			}

			// The back transform is built only when every Animator under the avatar reports
			// isHuman.
			if (isHumanoid) { return IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom.CreateBackTransform(avatar); }

			Debug.LogErrorFormat("[GetUpperChest] Not Humanoid");
			return null;
		}
	}
}
