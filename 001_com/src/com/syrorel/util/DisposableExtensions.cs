/*
 * Subscribes a handler that disposes the given object when the eventer raises onDisposingTEvent,
 * and returns the object with an action that removes that handler again.
 */
using System;
using UniRx;

namespace com.syrorel.util {
    public static class DisposableExtensions {
        [Obsolete]
        public static (IDisposable, Action) DisposeOn<T>(this IDisposable disposable, IDisposaEventer<T> disposaEventer) {
            Action<T> onDispose = t => disposable.Dispose();
            disposaEventer.onDisposingTEvent -= onDispose;
            disposaEventer.onDisposingTEvent += onDispose;

            return (disposable, () => disposaEventer.onDisposingTEvent -= onDispose);
        }
    }
}
