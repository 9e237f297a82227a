/*
 * Lets await run an IEnumerator through the registered ThreadFileLoaderManager's CallCoroutine,
 * resuming from its callback. IsCompleted stays false, so OnCompleted always runs, and with no
 * registered instance the await never resumes. Importing this namespace together with CryptSub
 * makes await on an IEnumerator ambiguous, since each defines GetAwaiter.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace IwSdk.Common.LoadSub
{
	public class LoadAwaitableEnumerator : INotifyCompletion
	{
		readonly System.Collections.IEnumerator target;
		public bool IsCompleted { get; private set; }

		public void GetResult() { }

		public LoadAwaitableEnumerator(System.Collections.IEnumerator coroutine)
		{
			target = coroutine;
		}

		public void OnCompleted(System.Action continuation)
		{
			var loader = ThreadFileLoaderManager.RegistedInstance();
			if (loader == null)
			{
				Debug.LogError("Uncall RegistedInstance");
				return;
			}


			loader.CallCoroutine(target, () => { continuation.Invoke(); });
		}
	}

	public static class IEnumeratorExtension
	{
		public static LoadAwaitableEnumerator GetAwaiter(this System.Collections.IEnumerator coroutine)
		{
			return new LoadAwaitableEnumerator(coroutine);
		}
	}
}
