// Part of the UniRx stand-in: an observable made from a subscribe function, an observer made from delegates,
// and the hidden object whose Update drives the frame-based operators.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    internal sealed class FrameObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public FrameObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return subscribe(observer);
        }
    }

    internal sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) { onNext(value); }
        public void OnError(Exception error) { onError(error); }
        public void OnCompleted() { onCompleted(); }
    }

    internal sealed class FrameDispatcher : MonoBehaviour
    {
        private static FrameDispatcher instance;
        private readonly List<Func<bool>> actions = new List<Func<bool>>();

        /// <summary>Calls step once a frame, from the next frame on, until it returns false or the result is disposed.</summary>
        public static IDisposable Every(Func<bool> step)
        {
            if (instance == null)
            {
                var go = new GameObject("UniRx.FrameDispatcher");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FrameDispatcher>();
            }
            var list = instance.actions;
            list.Add(step);
            return new Subject<bool>.Subscription(() => list.Remove(step));
        }

        private void Update()
        {
            foreach (var step in actions.ToArray())
            {
                if (actions.Contains(step) && !step()) actions.Remove(step);
            }
        }
    }
}
