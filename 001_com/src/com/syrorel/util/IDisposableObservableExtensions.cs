/*
 * Ties disposal of a source to an IDisposableObservable's onDisposingObservable, either on each
 * emitted value or only on completion, and returns the subscription so the link can be cut early.
 */
using System;
using UniRx;

namespace com.syrorel.util {
    public static class IDisposableObservableExtensions {
        public static IDisposable AddToBefore(this IDisposable source, IDisposableObservable disposableObservable) {
            // Only this variant rejects an already disposed target; AddToAfter subscribes without
            // checking.
            if (disposableObservable.IsDisposed) throw new ObjectDisposedException(nameof(disposableObservable));
            return disposableObservable.onDisposingObservable.Subscribe(_ => { source.Dispose(); });
        }

        public static IDisposable AddToAfter(this IDisposable source, IDisposableObservable disposableObservable) {
            return disposableObservable.onDisposingObservable.Subscribe(unit => { },
                () => { source.Dispose(); });
        }
    }
}
