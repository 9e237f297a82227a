/*
 * Makes an IEnumerator awaitable: GetAwaiter wraps it, and on await OnCompleted hands it to the
 * registered IW_CryptManager's CallCoroutine, whose callback resumes the awaiting code.
 * IsCompleted is never set, so every await takes this path; with no registered instance, an error
 * is logged and the await never resumes.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace IwSdk.Common.CryptSub
{
	public class CryptAwaitableEnumerator : INotifyCompletion
	{
		readonly System.Collections.IEnumerator target;
		public bool IsCompleted { get; private set; }

		public void GetResult() { }

		public CryptAwaitableEnumerator(System.Collections.IEnumerator coroutine)
		{
			target = coroutine;
		}

		public void OnCompleted(System.Action continuation)
		{
			var crypt = IW_CryptManager.RegistedInstance();
			if (crypt == null)
			{
				Debug.LogError("Uncall RegistedInstance");
				return;
			}


			crypt.CallCoroutine(target, () => { continuation.Invoke(); });
		}
	}

	public static class IEnumeratorExtension
	{
		public static CryptAwaitableEnumerator GetAwaiter(this System.Collections.IEnumerator coroutine)
		{
			return new CryptAwaitableEnumerator(coroutine);
		}
	}
}
