/*
 * Implements IObserver from up to three optional callbacks, invoking each one when present and
 * ignoring a notification whose callback is null.
 */
using System;
using JetBrains.Annotations;

namespace syrorel.util.Runtime.rx
{
    public class DelegateObserver<T> : IObserver<T>
    {
        [CanBeNull] Action<T>         onNext;
        [CanBeNull] Action<Exception> onError;
        [CanBeNull] Action            onCompeted;

        public DelegateObserver([CanBeNull]Action<T> onNext = null,
                                [CanBeNull]Action<Exception> onError =null,
                                [CanBeNull]Action onCompeted = null)
        {
            // At least one callback must be given; an observer with none would ignore every
            // notification, so construction fails instead.
            if (onNext == null && onError == null && onCompeted == null)
            {
                throw new Exception("using Observer.Empty instead.");
            }

            this.onNext = onNext;
            this.onError = onError;
            this.onCompeted = onCompeted;
        }

        public void OnCompleted()
        {
            onCompeted?.Invoke();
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
