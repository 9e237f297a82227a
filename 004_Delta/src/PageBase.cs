/*
 * Base class for pages that a PageGroup opens and closes. Enter runs Init only on its first call,
 * and CheckInit also caches the Animator there. Enter then calls BackFunction when parameters were
 * passed, then EnterAction, then fires OnOpen. Leave runs LeaveAction and then fires OnClose.
 * Subclasses override these virtual coroutines. PlayAnimation and CheckAnimationEnd keep
 * isAniamtionEnded up to date while trigger-driven animations play.
 */
using System.Collections;
using UnityEngine;

public abstract class PageBase : MonoBehaviour
{

	public const string OPEN_TRIGGER = "open";
	public const string CLOSE_TRIGGER = "close";
	public delegate void PageActionDelegate();

	private bool inited = false;
	public Animator animator { get; private set; }
	protected bool isAniamtionEnded { get; set; }

	public PageActionDelegate OnOpen;
	public PageActionDelegate OnClose;

	public virtual void OpenAnimation()
	{
		PlayAnimation(OPEN_TRIGGER);
	}

	public virtual void CloseAnimation()
	{
		PlayAnimation(CLOSE_TRIGGER);
	}
	/// <summary> ページが所属しているグループ化を取得 </summary>
	public PageGroup BelongGroup { get; set; }
	/// <summary> ページのキー名を取得 </summary>
	public string keyName { get; set; }

	/// <summary>
	/// 初期化関数
	/// </summary>
	/// <returns></returns>
	protected virtual IEnumerator Init()
	{
		yield return null;
	}

	/// <summary>
	/// 表示処理
	/// </summary>
	/// <returns></returns>
	protected virtual IEnumerator EnterAction()
	{
		yield return null;
	}
	/// <summary>
	/// 非表示処理
	/// </summary>
	/// <returns></returns>
	protected virtual IEnumerator LeaveAction()
	{
		yield return null;
	}

	/// <summary>
	/// 戻る時の処理
	/// </summary>
	/// <param name="param"></param>
	protected virtual void BackFunction(params object[] param)
	{
	}

	public IEnumerator Enter(params object[] param)
	{
		//初期化処理.
		yield return StartCoroutine(CheckInit());
		//戻る時の処理.
		if (param != null && param.Length > 0)
		{
			BackFunction(param);
		}
		//表示処理.
		yield return StartCoroutine(EnterAction());
		//開いた時に実行.
		OnOpen?.Invoke();
	}

	public IEnumerator Leave()
	{
		// A page that is already inactive ends here, so neither LeaveAction nor OnClose runs.
		if (!gameObject.activeSelf) yield break;
		//非表示処理.
		yield return StartCoroutine(LeaveAction());
		//閉じた時に実行.
		OnClose?.Invoke();
	}

	// 初期化処理処理.
	private IEnumerator CheckInit()
	{
		if (!inited)
		{
			GetAnimator();
			yield return StartCoroutine(Init());
			// The flag is set only after Init has finished.
			inited = true;
		}
	}

	// Aninmatorパラメータ クリアアニメーション中のフラグをオン
	public void GetAnimator()
	{
		isAniamtionEnded = false;
		if (!animator)
		{
			animator = GetComponent<Animator>();
		}
	}

	protected void PlayAnimation(string _trigger)
	{
		if (animator)
		{
			isAniamtionEnded = false;
			animator.SetTrigger(_trigger);
		}
		else
		{
			// Without an Animator nothing can play, so the flag reports the animation as finished
			// straight away.
			isAniamtionEnded = true;
		}
	}

	// アニメーションの終了確認
	protected IEnumerator CheckAnimationEnd()
	{
		if (!animator)
		{
			isAniamtionEnded = true;
			yield break;
		}
		while (true)
		{
			// Waits a frame before the first check, which gives a trigger that was just set a
			// frame to take effect.
			yield return null;
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			// A normalizedTime of 1 or more means the current state on layer 0 has played through
			// at least once.
			if (state.normalizedTime >= 1f) break;
		}
		isAniamtionEnded = true;
		// The popup animation flag is cleared only on the Animator path. The no-Animator early
		// exit leaves it unchanged.
		Delta.Ui.Common.PopupManager.Instance.PopupAnimation = false;
	}
}
