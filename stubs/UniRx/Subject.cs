// Stands in for UniRx's Subject<T>: passes each notification on to its current observers.
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// A subscriber that comes after the subject has stopped gets OnCompleted here, even when it
    /// stopped on an error; UniRx's Subject passes such a subscriber that error through OnError.
    /// </summary>
    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private bool stopped;

        public void OnNext(T value)
        {
            if (stopped) return;
            foreach (var o in observers.ToArray()) o.OnNext(value);
        }

        public void OnError(Exception error)
        {
            if (stopped) return;
            stopped = true;
            foreach (var o in observers.ToArray()) o.OnError(error);
            observers.Clear();
        }

        public void OnCompleted()
        {
            if (stopped) return;
            stopped = true;
            foreach (var o in observers.ToArray()) o.OnCompleted();
            observers.Clear();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped)
            {
                observer.OnCompleted();
                return new Subscription(null);
            }
            observers.Add(observer);
            return new Subscription(() => observers.Remove(observer));
        }

        internal sealed class Subscription : IDisposable
        {
            private Action dispose;

            public Subscription(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose()
            {
                dispose?.Invoke();
                dispose = null;
            }
        }
    }
}
