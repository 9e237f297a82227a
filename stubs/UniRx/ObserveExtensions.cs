// Stands in for UniRx's ObserveEveryValueChanged: polls a value once a frame and sends it when it changes.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static class ObserveExtensions
    {
        /// <summary>Sends the current value at once, then each changed value; completes when the source (a Unity object) is destroyed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector) where TSource : class
        {
            return new FrameObservable<TProperty>(observer =>
            {
                var last = propertySelector(source);
                observer.OnNext(last);
                return FrameDispatcher.Every(() =>
                {
                    if (source is UnityEngine.Object o && o == null)
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    var value = propertySelector(source);
                    if (!EqualityComparer<TProperty>.Default.Equals(value, last))
                    {
                        last = value;
                        observer.OnNext(value);
                    }
                    return true;
                });
            });
        }
    }
}
