/*
 * Same delivery scheme as NoInterruptSubject with no terminal state: OnNext, OnError and
 * OnCompleted each copy the observer list under gate into a rented array and notify from it
 * outside the lock. Observers stay subscribed after an error or completion, the subject keeps
 * accepting notifications, and a later Subscribe simply joins without any replay. Observers leave
 * through the disposable Subscribe returns, and the pooled list is freed only by Dispose.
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
    /// OnCompleted不会清空所有订阅者
    /// OnError不会清空所有订阅者
    /// 订阅者有任何异常都会被捕获并打印
    /// 不会触发任何事件给老订阅者
    /// 线程安全
    /// 只能手动释放资源
    /// </summary>
    [Obsolete]
    public class NoInterruptUnclearSubject<T> : ISubject<T>, IDisposable
    {
        private readonly PooledList<IObserver<T>> Observers = new PooledList<IObserver<T>>(ClearMode.Always);
        private readonly object gate = new object();





        [CanBeNull]
        public ILog Log;
        /// <summary>
        /// Completes every current observer but keeps them subscribed, so further OnNext calls and
        /// repeat completions still reach them.
        /// </summary>
        public void OnCompleted()
        {
            IObserver<T>[] observers;
            int count;
            lock (gate)
            {
                count = Observers.Count;
                // E.g. with 3 observers, Rent returns at least 3 slots and the loop stops at
                // count, not at the array length.
                observers = ArrayPool<IObserver<T>>.Shared.Rent(count);
                Observers.Span.CopyTo(observers);
            }

            try
            {
                // Without Log, the first observer that throws stops delivery to the rest and the
                // exception reaches the caller, though the finally still returns the array; with
                // Log, it is logged and delivery moves on.
                if (Log == null)
                    for (int i = 0; i < count; i++)
                    {
                        observers[i].OnCompleted();
                        observers[i] = null;
                    }
                else
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            observers[i].OnCompleted();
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
                ArrayPool<IObserver<T>>.Shared.Return(observers, true);
            }
        }

        /// <summary>
        /// The error is not stored, so observers that subscribe later never see it.
        /// </summary>
        public void OnError(Exception error)
        {
            IObserver<T>[] observers;
            int count;

            lock (gate)
            {
                count = Observers.Count;
                observers = ArrayPool<IObserver<T>>.Shared.Rent(count);
                Observers.Span.CopyTo(observers);
            }

            try
            {
                if (Log == null)
                    for (int i = 0; i < count; i++)
                    {
                        observers[i].OnError(error);
                        observers[i] = null;
                    }
                else
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            observers[i].OnError(error);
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
                ArrayPool<IObserver<T>>.Shared.Return(observers, true);
            }
        }

        public void OnNext(T value)
        {
            IObserver<T>[] observers;
            int count;
            //复制队列,否则线程不安全
            lock (gate)
            {
                count = Observers.Count;
                observers = ArrayPool<IObserver<T>>.Shared.Rent(count);
                Observers.Span.CopyTo(observers);
            }

            //传递通知
            try
            {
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
                ArrayPool<IObserver<T>>.Shared.Return(observers, true);
            }
 
        }

        /// <summary>
        /// Adds with no terminal check; subscribing the same observer twice delivers everything to
        /// it twice, and each disposable removes one entry.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (gate)
            {
                Observers.Add(observer);
            }

            var waekobserver = new WeakReference<IObserver<T>>(observer);
            var weakobservable = new WeakReference<NoInterruptUnclearSubject<T>>(this);
            // Holds both sides weakly, so the disposable keeps neither alive and does nothing once
            // either is collected.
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

        //不会自动回收,需要手动回收
        public void Dispose()
        {
            // Returns the list's pooled storage; this is the only place the class releases it.
            Observers.Dispose();
        }


     
    }
}
