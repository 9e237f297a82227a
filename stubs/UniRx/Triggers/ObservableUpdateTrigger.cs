// Stands in for UniRx's ObservableUpdateTrigger: sends a Unit on each Update of its object.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableUpdateTrigger : MonoBehaviour
    {
        private readonly Subject<Unit> update = new Subject<Unit>();

        public IObservable<Unit> UpdateAsObservable()
        {
            return update;
        }

        private void Update()
        {
            update.OnNext(Unit.Default);
        }

        private void OnDestroy()
        {
            update.OnCompleted();
        }
    }
}
