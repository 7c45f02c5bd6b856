/*
 * Broadcasts Rx notifications to a lock-guarded list of observers. Each call copies the list into
 * a pooled array under the lock and then notifies outside it, so observers may subscribe or
 * unsubscribe during delivery without changing the current pass. OnCompleted and OnError empty the
 * list, but the subject stays usable: later subscribers still get OnNext calls. When Log is set,
 * an observer's exception is logged and delivery continues to the rest. Without it, the first
 * exception stops the pass and propagates to the caller.
 */
using System;
using System.Buffers;
using Collections.Pooled;
using JetBrains.Annotations;
using log4net;
using UniRx;

namespace syrorel.util.rx
{
    public class NoInterruptUndeadSubject<T> : ISubject<T>
    {
        /// <summary>
        /// With ClearMode.Always, cleared pooled storage does not keep holding observer references.
        /// </summary>
        readonly PooledList<IObserver<T>> Observers = new PooledList<IObserver<T>>(ClearMode.Always);
        readonly         object                        gate      = new object();
        /// <summary>
        /// When non-null, every notification takes the per-observer catch-and-log path instead of
        /// letting exceptions escape.
        /// </summary>
        [CanBeNull] public ILog Log;

        public void OnCompleted()
        {
            IObserver<T>[] array;
            int            count;
            lock (gate)
            {
                count = Observers.Count;
                // Rent may return an array longer than count, so the loops stop at count rather
                // than array.Length. For example, three observers may get a larger array with
                // unused slots.
                array = ArrayPool<IObserver<T>>.Shared.Rent(count);
                Observers.Span.CopyTo(array);
                // The observers copied here are detached under the same lock before being
                // notified, so a terminal notification reaches each current subscription once.
                Observers.Clear();
            }

            if (Log == null)
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        array[i].OnCompleted();
                        // Nulling each slot drops the reference early. Return with clearing wipes
                        // any slots left when an exception ends the loop.
                        array[i] = null;
                    }
                }
                finally
                {
                    // Returning in finally keeps the rented array from leaking out of the pool
                    // when an observer throws.
                    ArrayPool<IObserver<T>>.Shared.Return(array, true);
                }
            else
                try
                {
                    for (var i = 0; i < count; i++)
                        try
                        {
                            array[i].OnCompleted();
                            array[i] = null;
                        }
                        catch (Exception ex)
                        {
                            // The failing observer's slot stays set but is wiped by Return, and
                            // the loop moves on to the next observer.
                            Log.Error(ex);
                        }
                }
                finally
                {
                    ArrayPool<IObserver<T>>.Shared.Return(array, true);
                }
        }

        public void OnError(Exception error)
        {
            IObserver<T>[] array;
            int            count;
            lock (gate)
            {
                count = Observers.Count;
                array = ArrayPool<IObserver<T>>.Shared.Rent(count);
                Observers.Span.CopyTo(array);
                Observers.Clear();
            }


            if (Log == null)
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        array[i].OnError(error);
                        array[i] = null;
                    }
                }
                finally
                {
                    ArrayPool<IObserver<T>>.Shared.Return(array, true);
                }
            else
                try
                {
                    for (var i = 0; i < count; i++)
                        try
                        {
                            array[i].OnError(error);
                            array[i] = null;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                }
                finally
                {
                    ArrayPool<IObserver<T>>.Shared.Return(array, true);
                }
        }

        public void OnNext(T value)
        {
            IObserver<T>[] array;
            int            count;
            lock (gate)
            {
                count = Observers.Count;
                array = ArrayPool<IObserver<T>>.Shared.Rent(count);
                // Unlike the terminal calls, OnNext copies without clearing, so observers stay
                // subscribed for later values.
                Observers.Span.CopyTo(array);
            }

            if (Log == null)
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        array[i].OnNext(value);
                        array[i] = null;
                    }
                }
                finally
                {
                    ArrayPool<IObserver<T>>.Shared.Return(array, true);
                }
            else
                try
                {
                    for (var i = 0; i < count; i++)
                        try
                        {
                            array[i].OnNext(value);
                            array[i] = null;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                }
                finally
                {
                    ArrayPool<IObserver<T>>.Shared.Return(array, true);
                }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (gate)
            {
                Observers.Add(observer);
            }

            // Only weak references are captured, so the handle by itself keeps neither the subject
            // nor the observer alive. If either has been collected, disposing does nothing.
            var waekobserver   = new WeakReference<IObserver<T>>(observer);
            var weakobservable = new WeakReference<NoInterruptUndeadSubject<T>>(this);
            return Disposable.Create(() =>
            {
                if (weakobservable.TryGetTarget(out var o) && waekobserver.TryGetTarget(out var obser))
                    lock (o.gate)
                    {
                        // Remove takes out a single matching entry, so an observer subscribed
                        // twice needs both handles disposed.
                        o.Observers.Remove(obser);
                    }
            });
        }
    }
}
