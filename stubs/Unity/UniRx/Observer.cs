// Stand-in for UniRx's Observer.Create, Subscribe overloads, Disposable and InternalUtil.EmptyObserver.
using System;
using System.Runtime.ExceptionServices;

namespace UniRx
{
    public static class Observer
    {
        /// <summary>A plain observer that calls the given actions on every notification; a missing onError rethrows.</summary>
        public static IObserver<T> Create<T>(Action<T> onNext) => new Delegating<T>(onNext, null, null);
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError) => new Delegating<T>(onNext, onError, null);
        public static IObserver<T> Create<T>(Action<T> onNext, Action onCompleted) => new Delegating<T>(onNext, null, onCompleted);
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) => new Delegating<T>(onNext, onError, onCompleted);

        /// <summary>
        /// These observers keep no stopped state, so the actions still run after OnError or
        /// OnCompleted. UniRx's own observers ignore every call after the first OnError or
        /// OnCompleted.
        /// </summary>
        sealed class Delegating<T> : IObserver<T>
        {
            readonly Action<T> onNext; readonly Action<Exception> onError; readonly Action onCompleted;

            public Delegating(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            {
                this.onNext = onNext; this.onError = onError; this.onCompleted = onCompleted;
            }

            public void OnNext(T value) => onNext?.Invoke(value);
            public void OnCompleted() => onCompleted?.Invoke();

            public void OnError(Exception error)
            {
                if (onError == null) ExceptionDispatchInfo.Capture(error).Throw();
                onError(error);
            }
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(Observer.Create<T>(null));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(Observer.Create(onNext));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => source.Subscribe(Observer.Create(onNext, onError));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) => source.Subscribe(Observer.Create(onNext, onCompleted));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) => source.Subscribe(Observer.Create(onNext, onError, onCompleted));
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;

        /// <summary>Runs the action on the first Dispose only.</summary>
        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }
}

namespace UniRx.InternalUtil
{
    public sealed class EmptyObserver<T> : IObserver<T>
    {
        public static readonly EmptyObserver<T> Instance = new EmptyObserver<T>();
        EmptyObserver() { }
        public void OnNext(T value) { }
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
