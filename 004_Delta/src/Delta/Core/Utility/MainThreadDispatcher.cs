/*
 * A persistent MonoBehaviour that runs coroutines for code that cannot start them itself and calls
 * a callback once each one has finished; AwaitableEnumerator relies on it to resume awaits.
 */
namespace Delta.Core.Utility
{
    using System.Collections;
    using System.Collections.Concurrent;
    using UniRx;
    using UnityEngine;

    public class MainThreadDispatcher : SingletonMonoBehaviour<MainThreadDispatcher>
    {
        /// <summary>
        /// Keeps the dispatcher alive across scene loads, but only once its Start has run.
        /// </summary>
        private void Start()
        {
            // Scene跨いでも削除させない
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// メインスレッドで実行させる処理をコルーチンで登録
        /// </summary>
        /// <param name="coroutine"></param>
        /// <param name="complete"></param>
        public void RegisterCoroutione(IEnumerator coroutine, System.Action complete)
        {
            // Each call starts an independent coroutine, so several registered coroutines can run
            // at once.
            StartCoroutine(WorkCoroutine(coroutine, complete));
        }

        private IEnumerator WorkCoroutine(IEnumerator target, System.Action complete)
        {
            // Yielding the target IEnumerator runs it as a nested coroutine, and complete is
            // called only after it has finished.
            yield return target;
            complete?.Invoke();
        }
    }
}
