/*
 * Subscribes by handing the observer to OnSubscribeAction together with an add callback. Under
 * asyncObj, the callback either ends the given observer at once, completed or with the stored
 * Exception and through the custom actions when they are set, or adds it to Observers and records
 * it weakly. The returned disposable removes each recorded observer that is still alive.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace com.syrorel.toolkit.rx {
    public partial class RecyclableDelegateSubject<T> {
        /// <summary>
        /// As RecyclableSubject.Subscribe, but the observer is handed to OnSubscribeAction, which subscribes it
        /// (or what it wraps it in) through the action it is given. Disposing removes what was subscribed so.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer) {
            var weak1 = new WeakReference<RecyclableDelegateSubject<T>>(this);
            // A disposable made before Version changes does nothing afterwards; the check is
            // repeated inside the lock.
            var version = this.Version;
            var added = new List<WeakReference<IObserver<T>>>(1);

            this.OnSubscribeAction(observer, o => {
                lock (this.asyncObj) {
                    if (this.IsCompeted) {
                        if (this.OnCompeteAction != null) this.OnCompeteAction(o);
                        else o.OnCompleted();
                        return;
                    }

                    if (this.Exception != null) {
                        if (this.OnErrorAction != null) this.OnErrorAction(this.Exception, o);
                        else o.OnError(this.Exception);
                        return;
                    }

                    this.Observers.Add(o);
                    // Weak, so the disposable keeps no observer alive; an observer already
                    // collected is simply not removed.
                    added.Add(new WeakReference<IObserver<T>>(o));
                }
            });

            return Disposable.Create(() => {
                if (!weak1.TryGetTarget(out var s) || s.Version != version) return;
                lock (s.asyncObj) {
                    if (s.Version != version) return;
                    foreach (var weak2 in added) {
                        if (weak2.TryGetTarget(out var o)) s.Observers.Remove(o);
                    }
                }
            });
        }
    }
}
