using System;

namespace syrorel.util.Runtime.rx
{
    /// <summary>
    /// A null callback makes that notification a no-op. Nothing here stops calls after OnCompleted
    /// or OnError, or repeated terminal calls.
    /// </summary>
    public sealed class DelegateObserver<T> : IObserver<T>
    {
        readonly Action<T>? onNext;
        readonly Action<Exception>? onError;
        readonly Action? onCompete;

        public DelegateObserver(Action<T>? onNext, Action<Exception>? onError, Action? onCompete)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompete = onCompete;
        }
        public void OnCompleted()
        {
            onCompete?.Invoke();
        }

        public void OnError(Exception error)
        {
            onError?.Invoke(error);
        }

        public void OnNext(T value)
        {
            onNext?.Invoke(value);
        }
    }
}
