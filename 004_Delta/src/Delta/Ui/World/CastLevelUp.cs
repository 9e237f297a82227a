/*
 * Plays a level-up effect and destroys its own GameObject once the Animator's layer 0 state has
 * played through once. Initialize stores the level and three callbacks and starts that wait.
 * SetTrigger, DestroyOmen and LeveUp forward to those callbacks, and each does nothing when its
 * callback is null.
 */
namespace Delta.Ui.World
{
	using System.Collections;

	using UnityEngine;

	public class CastLevelUp : MonoBehaviour
	{
		[SerializeField] private Animator animator;
		private int level;
		private System.Action setTriggerDlg;
		private System.Action destroyOmenDlg;
		private OnLevelUp levelUpDlg;

		void OnValidate()
		{
			if (animator == null) { animator = GetComponent<Animator>(); }
		}

		public void Initialize(int level, System.Action setTriggerDlg, System.Action destroyOmenDlg, OnLevelUp levelUpDlg)
		{
			this.level = level;
			this.setTriggerDlg = setTriggerDlg;
			this.destroyOmenDlg = destroyOmenDlg;
			this.levelUpDlg = levelUpDlg;
			StartCoroutine(WaitEndAnimation());
		}

		private void SetTrigger()
		{
			if (setTriggerDlg != null) { setTriggerDlg(); }
		}

		private void DestroyOmen()
		{
			if (destroyOmenDlg != null) { destroyOmenDlg(); }
		}

		private void LeveUp()
		{
			if (levelUpDlg != null) { levelUpDlg(level); }
		}

		private IEnumerator WaitEndAnimation()
		{
			bool loop = true;
			while (loop)
			{
				// normalizedTime reaches 1.0 at the end of the first play of the current state;
				// this is checked once per frame.
				if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0)
				{
					loop = false;
				}
				yield return null;
			}
			Destroy(gameObject);
		}

		public delegate void OnLevelUp(int level);
	}
}
