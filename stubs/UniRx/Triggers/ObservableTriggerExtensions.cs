// Stands in for UniRx's trigger extensions that the code calls (UpdateAsObservable).
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            // A null component gives a Subject that never emits or completes here; UniRx returns
            // Observable.Empty, which completes at once.
            if (component == null || component.gameObject == null) return new Subject<Unit>();
            var trigger = component.GetComponent<ObservableUpdateTrigger>();
            if (trigger == null) trigger = component.gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.UpdateAsObservable();
        }
    }
}
