/*
 * Makes a coroutine IEnumerator awaitable. GetAwaiter wraps it, and when it is awaited OnCompleted
 * starts it on MainThreadDispatcher; the continuation runs once the coroutine finishes.
 */
namespace Delta.Core.Utility
{
    using System.Collections;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public static class IEnumeratorExtension
    {
        /// <summary>
        /// Extension method that lets C# await an IEnumerator directly.
        /// </summary>
        public static AwaitableEnumerator GetAwaiter(this IEnumerator coroutine)
        {
            return new AwaitableEnumerator(coroutine);
        }
    }

    public class AwaitableEnumerator : INotifyCompletion
    {
        private IEnumerator targetCoroutine;

        /// <summary>
        /// False until the coroutine ends, so every await registers a continuation through
        /// OnCompleted.
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Returns true once the coroutine has finished.
        /// </summary>
        public bool GetResult() => this.IsCompleted;

        public AwaitableEnumerator(IEnumerator coroutine)
        {
            this.targetCoroutine = coroutine;
        }

        /// <summary>
        /// The coroutine does not start until it is awaited. It runs on the dispatcher's
        /// MonoBehaviour, which must exist, and IsCompleted is set before the continuation is
        /// invoked.
        /// </summary>
        public void OnCompleted(System.Action complete)
        {
            // コルーチンが終了する時に再開される処理を登録する
            MainThreadDispatcher.Instance.RegisterCoroutione(
                this.targetCoroutine,
                () =>
                {
                    IsCompleted = true;
                    complete?.Invoke();
                });
        }
    }
}
