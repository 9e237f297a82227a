// Stands in for UniRx's Observable operators that the code calls (TimerFrame, Where).
using System;

namespace UniRx
{
    public static class Observable
    {
        /// <summary>Sends 0 once, dueTimeFrameCount frames from now, then completes.</summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount)
        {
            return new FrameObservable<long>(observer =>
            {
                int frames = 0;
                return FrameDispatcher.Every(() =>
                {
                    if (++frames < dueTimeFrameCount) return true;
                    observer.OnNext(0);
                    observer.OnCompleted();
                    return false;
                });
            });
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return new FrameObservable<T>(observer => source.Subscribe(new Observer<T>(
                x => { if (predicate(x)) observer.OnNext(x); }, observer.OnError, observer.OnCompleted)));
        }
    }
}
