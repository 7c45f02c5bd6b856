// Stand-in for UniRx's AddTo(Component) and UniRx.Triggers.UpdateAsObservable: hidden components on the GameObject
// push Update and dispose on OnDestroy.
using System;
using System.Collections.Generic;
using UnityEngine;
using RX = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class DisposableExtensions
    {
        /// <summary>Disposes the disposable when the component's GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = component.GetComponent<ObservableDestroyTrigger>() ?? component.gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }
    }

    sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly List<IDisposable> disposables = new List<IDisposable>();

        internal void Add(IDisposable disposable) => disposables.Add(disposable);

        void OnDestroy()
        {
            foreach (var d in disposables) d.Dispose();
            disposables.Clear();
        }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>A Unit each frame the component's GameObject updates; completes when it is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null) return RX.Empty<Unit>();
            var trigger = component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.update;
        }
    }

    sealed class ObservableUpdateTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> update = new Subject<Unit>();

        void Update() => update.OnNext(Unit.Default);

        void OnDestroy() => update.OnCompleted();
    }
}
