// Stands in for UniRx's Subscribe overloads taking delegates.
using System;

namespace UniRx
{
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new Observer<T>(onNext, e => UnityEngine.Debug.LogException(e), () => { }));
        }
    }
}
