/*
 * Broadcasts Rx notifications to observers on a single thread. Subscription changes made during a
 * notification go into pending add and remove lists, so the observer list is not modified while it
 * is iterated. Pending changes are applied before each top-level notification. Completion and
 * error leave observers subscribed, and Dispose releases the three pooled lists.
 */
using System;
using Collections.Pooled;
using UniRx;

namespace syrorel.util.rx
{
    [Obsolete("use NoInterruptUnclearSubject instead")]
    public class NoStateSubject<T> : ISubject<T>, IDisposable
    {
        /// <summary>
        /// Set while notifying. Adds and removes are then queued and only applied at the start of
        /// the next notification that is not nested in another. There is no locking, so this is
        /// single-threaded only.
        /// </summary>
        bool IsRunning = false;

        PooledList<IObserver<T>> Observers = new PooledList<IObserver<T>>();
        PooledList<IObserver<T>> Adding    = new PooledList<IObserver<T>>();
        PooledList<IObserver<T>> Removing  = new PooledList<IObserver<T>>();

        public void OnCompleted()
        {
            // Saving and restoring the flag stops a nested notification from ending the outer
            // pass's deferred mode. For example, an OnNext raised inside OnNext leaves IsRunning
            // true when it returns.
            var wasRunning = IsRunning;
            if (!wasRunning) ApplyAll();
            IsRunning = true;
            foreach (var observer in Observers) observer.OnCompleted();
            IsRunning = wasRunning;
        }

        public void OnError(Exception error)
        {
            var wasRunning = IsRunning;
            if (!wasRunning) ApplyAll();
            IsRunning = true;
            foreach (var observer in Observers) observer.OnError(error);
            IsRunning = wasRunning;
        }

        public void OnNext(T value)
        {
            var wasRunning = IsRunning;
            if (!wasRunning) ApplyAll();
            IsRunning = true;
            foreach (var observer in Observers) observer.OnNext(value);
            IsRunning = wasRunning;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            Add(observer);
            var waekobserver   = new WeakReference<IObserver<T>>(observer);
            var weakobservable = new WeakReference<NoStateSubject<T>>(this);
            return Disposable.Create(() =>
            {
                if (weakobservable.TryGetTarget(out var o) && waekobserver.TryGetTarget(out var obser))
                    o.Remove(obser);
            });
        }

        void ApplyAll()
        {
            // Removals are applied before additions. An add and remove that cancel out were
            // already dropped by Add or Remove.
            foreach (var item in Removing) Observers.Remove(item);
            Observers.AddRange(Adding);
            Removing.Clear();
            Adding.Clear();
        }


        void Add(IObserver<T> observer)
        {
            // Re-subscribing an observer whose removal is still pending just cancels that removal,
            // leaving it in Observers.
            if (Removing.Remove(observer)) return;
            if (IsRunning)
                Adding.Add(observer);
            else Observers.Add(observer);
        }

        void Remove(IObserver<T> observer)
        {
            // Unsubscribing an observer whose add is still pending cancels the add, so it never
            // reaches Observers.
            if (Adding.Remove(observer)) return;

            if (IsRunning)
                Removing.Add(observer);
            else
                Observers.Remove(observer);
        }

        public void Dispose()
        {
            // Each pooled list is disposed so its rented storage goes back to the pool.
            Observers?.Dispose();
            Adding?.Dispose();
            Removing?.Dispose();
        }
    }
}
