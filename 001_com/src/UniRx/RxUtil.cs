/*
 * Adapters that turn property-change events, cancellation tokens and per-frame polled values into
 * UniRx observables, plus factories for delegate-based observables and observers. The event and
 * token adapters reach their observer only through weak references, and
 * AsINotifyPropertyChangedPropertyWeakObservableSelectedName projects the event stream down to
 * property names. The WatchEveryUpdate overloads read a getter on every frame through
 * Observable.EveryUpdate and emit a value only when it differs from a baseline seeded at
 * subscription. AsMainThreadObserver wraps an observer so its callbacks go through
 * MainThreadDispatcher when raised off the main thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Collections.Pooled;
using JetBrains.Annotations;
using CalvaZo.syrorel.util.Runtime.task;
using syrorel.util;
using syrorel.util.Runtime.rx;

namespace UniRx
{
    public static class RxUtil
    {
        /// <summary>
        /// Each subscription adds its own PropertyChanged handler that reaches the observer only
        /// through a weak reference, so the subscription does not keep the observer alive; once the
        /// observer is collected, the next event removes the handler.
        /// </summary>
        public static IObservable<(object sender, PropertyChangedEventArgs)> AsINotifyPropertyChangedWeakObservable(this INotifyPropertyChanged obj)
        {
            return Observable.Create<(object sender, PropertyChangedEventArgs)>(observer =>
            {
                var weak = new WeakReference<IObserver<(object, PropertyChangedEventArgs)>>(observer);
                // Declared before assignment so the handler can refer to itself when
                // unsubscribing.
                PropertyChangedEventHandler callback = null;
                callback = (sender, e) =>
                {
                    if (weak.TryGetTarget(out var o))
                        o.OnNext((sender, e));
                    else
                        obj.PropertyChanged -= callback;
                };
                obj.PropertyChanged += callback;
                // Holding the source weakly too means the returned disposable keeps neither side
                // alive; if the source is already gone, there is nothing to detach.
                var weak2 = new WeakReference<INotifyPropertyChanged>(obj);
                return Disposable.Create(() =>
                {
                    if (weak2.TryGetTarget(out var o))
                        o.PropertyChanged -= callback;
                });
            });
        }
        
        public static IObservable<string> AsINotifyPropertyChangedPropertyWeakObservableSelectedName(this INotifyPropertyChanged obj)
        {
            return obj.AsINotifyPropertyChangedWeakObservable().Select(tuple => tuple.Item2.PropertyName);
        }
        
        /// <summary>
        /// Emits one Unit then completes when the token is cancelled, at once during Subscribe if
        /// it already is. Disposing the subscription removes the registration, and a token that
        /// never cancels never emits.
        /// </summary>
        public static IObservable<Unit> AsTokenWeakObservable(this CancellationToken token)
        {
            return Observable.Create<Unit>(observer =>
            {
                var weak = new WeakReference<IObserver<Unit>>(observer);
                return token.Register(() =>
                {
                    if (weak.TryGetTarget(out var o))
                    {
                        o.OnNext(Unit.Default);
                        o.OnCompleted();
                    }
                });
            });
        }
        /// <summary>
        /// lastValue is captured once per call, so every subscription to the returned observable
        /// shares it and each new subscription reseeds it. The value at subscription is not
        /// emitted; a later frame is emitted only when the comparer calls it different, and then it
        /// becomes the baseline.
        /// </summary>
        public static IObservable<VT> WatchEveryUpdate<VT>(Func<VT> valueGetter, Func<VT, VT, bool> equalsComparer)
        {
            var lastValue = default(VT);
            return Observable.EveryUpdate().Select(_ => valueGetter.Invoke()).DoOnSubscribe(()=>lastValue = valueGetter.Invoke()).Where(v =>
            {
                var isDirty = !equalsComparer(lastValue, v);
                if (isDirty)
                    lastValue = v;
                return isDirty;
            });
        }
        /// <summary>
        /// Example with tolerance 0.001: from baseline 1.0, a frame reading 1.0005 is dropped and
        /// the baseline stays 1.0, so a later 1.0011 is emitted and becomes the baseline; slow
        /// drift is reported once it adds up past the tolerance.
        /// </summary>
        public static IObservable<float> WatchEveryUpdate(Func<float> valueGetter, float tolerance = 0.001f)
        {
            var lastValue = 0f;
            return Observable.EveryUpdate().Select(_ => valueGetter.Invoke()).DoOnSubscribe(() => lastValue = valueGetter.Invoke()).Where(v =>
            {
                var isDirty = Math.Abs(lastValue - v) > tolerance;
                if (isDirty)
                    lastValue = v;
                return isDirty;
            });
        }
        /// <summary>
        /// The default is the float literal 0.001f widened to double, so it is slightly larger than
        /// 0.001.
        /// </summary>
        public static IObservable<double> WatchEveryUpdate(Func<double> valueGetter, double tolerance = 0.001f)
        {
            double lastValue = 0;
            return Observable.EveryUpdate().Select(_ => valueGetter.Invoke()).DoOnSubscribe(() => lastValue = valueGetter.Invoke()).Where(v =>
            {
                bool isDirty = Math.Abs(lastValue - v) > tolerance;
                if (isDirty)
                    lastValue = v;
                return isDirty;
            });
        }
        
        /// <summary>
        /// The int, string and bool overloads compare exactly, with no tolerance; for strings !=
        /// compares contents, so a new instance with the same text is no change.
        /// </summary>
        public static IObservable<int> WatchEveryUpdate(Func<int> valueGetter)
        {
            var lastValue = 0;
            return Observable.EveryUpdate().Select(_ => valueGetter.Invoke()).DoOnSubscribe(() => lastValue = valueGetter.Invoke()).Where(v =>
            {
                var isDirty = lastValue != valueGetter.Invoke();
                if (isDirty)
                    lastValue = v;
                return isDirty;
            });
        }

        public static IObservable<string> WatchEveryUpdate(Func<string> valueGetter)
        {
            string lastValue = null;
            return Observable.EveryUpdate().Select(_ => valueGetter.Invoke()).DoOnSubscribe(() => lastValue = valueGetter.Invoke()).Where(v =>
            {
                var isDirty = lastValue != valueGetter.Invoke();
                if (isDirty)
                    lastValue = v;
                return isDirty;
            });
        }

        public static IObservable<bool> WatchEveryUpdate(Func<bool> valueGetter)
        {
            var lastValue = false;
            return Observable.EveryUpdate().Select(_ => valueGetter.Invoke())
                .DoOnSubscribe(() => lastValue = valueGetter.Invoke()).Where(v =>
                {
                    var isDirty = lastValue != valueGetter.Invoke();
                    if (isDirty)
                        lastValue = v;
                    return isDirty;
                });
        }
        public static IObservable<T> CreatDelegateObservable<T>([NotNull] Func<IObserver<T>, IDisposable> func)
        {
            return new DelegateObservable<T>(func);
        }
        /// <summary>
        /// Any callback may be null, but DelegateObserver throws when all three are.
        /// </summary>
        public static IObserver<T> CreatDelegateObserver<T>([CanBeNull] Action<T> onNext, [CanBeNull] Action<Exception> onError, [CanBeNull] Action onCompete)
        {
            return new DelegateObserver<T>(onNext, onError, onCompete);
        }
        /// <summary>
        /// Forwards each notification directly when already on the main thread and otherwise hands
        /// it to MainThreadDispatcher.Send. The shared empty observer is returned unwrapped, since
        /// it ignores every notification.
        /// </summary>
        public static IObserver<T> AsMainThreadObserver<T>(this IObserver<T> observer, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "", [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            if (observer == InternalUtil.EmptyObserver<T>.Instance) return observer;

            return Observer.Create<T>(value =>
            {
                if (MainThreadDispatcher.IsInMainThread)
                {
                    observer.OnNext(value);
                }
                else
                {
                    MainThreadDispatcher.Send(_ => observer.OnNext(value), null);
                }
            }, 
            exception =>
            {
                if (MainThreadDispatcher.IsInMainThread)
                {
                    observer.OnError(exception);
                }
                else
                {
                    MainThreadDispatcher.Send(_ => observer.OnError(exception), null);
                }
            }, 
            () =>
            {
                if (MainThreadDispatcher.IsInMainThread)
                {
                    observer.OnCompleted();
                }
                else
                {
                    MainThreadDispatcher.Send(_ => observer.OnCompleted(), null);
                }
            });
        }
    }
}
