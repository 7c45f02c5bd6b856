/*
 * Keeps observers in a pooled list guarded by gate and notifies them outside the lock. OnNext
 * copies the list under the lock into a rented array and notifies from that copy, so subscribing
 * or unsubscribing during delivery does not disturb it. OnCompleted and OnError record their
 * terminal state under the lock, notify a copy of the list and then dispose it. Subscribe reads
 * the same state, so a subscriber arriving afterwards gets the terminal call at once instead of
 * being added. Observer exceptions are caught and logged only when Log is set.
 */
using System;
using System.Buffers;
using Collections.Pooled;
using JetBrains.Annotations;
using log4net;
using UniRx;

namespace syrorel.util.rx
{
    /// <summary>
    /// 通知的顺序与订阅顺序一致
    /// OnCompleted会清空所有订阅者，而且之后不接受新的订阅，订阅时会触发complete
    /// OnError会清空所有订阅者，而且之后不接受新的订阅，订阅时会触发error
    /// 订阅者有任何异常都会被捕获并打印
    /// 不会触发任何事件给老订阅者
    /// 线程安全
    /// </summary>
    public sealed class NoInterruptSubject<T> : ISubject<T>
    {
        /// <summary>
        /// ClearMode.Always makes the list clear its pooled storage when released, so returned
        /// arrays hold no observer references.
        /// </summary>
        private readonly PooledList<IObserver<T>> Observers = new PooledList<IObserver<T>>(ClearMode.Always);
        private readonly object gate = new object();





        [CanBeNull]
        public ILog Log;


        /// <summary>
        /// At most one of IsCompeted and Exception is ever set, since each terminal call checks
        /// both under gate before setting its own.
        /// </summary>
        private bool IsCompeted;
        private Exception Exception;
        public void OnCompleted()
        {
            // The unlocked check fails fast; the one under gate decides a race between two
            // terminal calls, so only one of them notifies.
            ThrowIfDead();
                
            //清空观察者
            lock (gate)
            {
                ThrowIfDead();
                
                IsCompeted = true;
            }

            // Once the flag is set, Subscribe no longer adds; a copy is looped, as an observer may
            // unsubscribe while being completed.
            if (Log == null)
                foreach (var observer in Observers.ToArray())
                {
                    observer.OnCompleted();
                }
            else
                foreach (var observer in Observers.ToArray())
                {
                    try
                    {
                        observer.OnCompleted();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            // After this, any OnNext or terminal call throws in ThrowIfDead before touching the
            // list.
            ReleaseMemory();
        }

        private void ThrowIfDead()
        {
            if (IsCompeted)
                throw new ObjectDisposedException("Subject is Competed");
            if (Exception != null)
                throw new ObjectDisposedException("Subject has Exception already.");
        }

        private void ReleaseMemory()
        {
            Observers.Dispose();
        }

        public void OnError(Exception error)
        {
            ThrowIfDead();

            //清空观察者
            lock (gate)
            {
                ThrowIfDead();

                Exception = error;
            }
            
            if (Log == null)
                foreach (var observer in Observers.ToArray())
                {
                    observer.OnError(error);
                }
            else
                foreach (var observer in Observers.ToArray())
                {
                    try
                    {
                        observer.OnError(error);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            
            ReleaseMemory();
        }

        public void OnNext(T value)
        {
            IObserver<T>[] observers;
            int count;
            //复制队列,否则线程不安全
            lock (gate)
            {
                ThrowIfDead();
                count = Observers.Count;
                // Rent can return an array longer than count, so only the first count slots are
                // used; with no observers it is a zero-length array.
                observers = ArrayPool<IObserver<T>>.Shared.Rent(count);
                Observers.Span.CopyTo(observers);
            }

            //传递通知

            try
            {
                // Without Log, the first observer that throws skips the rest and its exception
                // reaches the caller; with Log, it is logged and the others still get the value.
                if (Log == null)
                    for (int i = 0; i < count; i++)
                    {
                        observers[i].OnNext(value);
                        observers[i] = null;
                    }
                else
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            observers[i].OnNext(value);
                            observers[i] = null;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    }
            }
            finally
            {
                // Cleared on return so the pool keeps no observer references, even when delivery
                // stopped early.
                ArrayPool<IObserver<T>>.Shared.Return(observers, true);
            }
        }

        /// <summary>
        /// A late subscriber gets the stored terminal notification while gate is held, and an empty
        /// disposable since it was never added.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (gate)
            {
                if (IsCompeted)
                {
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                if (Exception != null)
                {
                    observer.OnError(Exception);
                    return Disposable.Empty;
                }


                Observers.Add(observer);
            }

            // The disposable holds subject and observer weakly, keeping neither alive, and does
            // nothing once either is collected. Removal takes gate, so an observer removed during
            // an OnNext still gets that value from the snapshot.
            var waekobserver = new WeakReference<IObserver<T>>(observer);
            var weakobservable = new WeakReference<NoInterruptSubject<T>>(this);
            return Disposable.Create(() =>
            {
                 

                if (weakobservable.TryGetTarget(out var observable)
                    && waekobserver.TryGetTarget(out var observer))
                {
                    lock (observable.gate)
                    {
                        observable.Observers.Remove(observer);
                    }
                }
            });
        }
    }
}
