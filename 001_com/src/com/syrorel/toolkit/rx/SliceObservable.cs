/*
 * Turns a source stream into a stream of slices. Each source value for which Start returns true
 * opens a new slice, and every current subscriber receives one inner observable for it.
 * Subscribing to that inner observable yields the starting value first and then the later source
 * values. The source is subscribed once, when the first observer arrives, and released when the
 * last one leaves. Completion or error is terminal: it is sent to every observer, the pooled
 * snapshot array is returned and the fields are cleared, and later subscribers get the terminal
 * signal at once.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using com.syrorel.util;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;

namespace com.syrorel.toolkit.rx
{
    public class SliceObservable<T> : IObservable<IObservable<T>>, IObserver<T>
    {
        [NotNull] private IObservable<T> Source;
        [NotNull] private Func<T, bool> Start;
        [NotNull] private List<IObserver<IObservable<T>>> Observers;
        /// <summary>
        /// Snapshot of Observers rented from ArrayPool, so that OnNext can call observers outside
        /// the lock; its Count tracks Observers.Capacity, not the number of observers.
        /// </summary>
        private ArraySegment<IObserver<IObservable<T>>> ObserversShadow;
        private bool IsCompeted;
        private Exception Exception;
        private IDisposable UnsubscribeSource;
        /// <summary>
        /// Guards Observers, the terminal flags, the source subscription and the snapshot array.
        /// </summary>
        private object asyncObj = new object();

        private List<RecyclableSubject<T>> SubjectsPoolWorking;

        /// <summary>
        /// Holds idle RecyclableSubject instances; slices dequeue one when subscribed and enqueue
        /// it again on dispose.
        /// </summary>
        private Queue<RecyclableSubject<T>> SubjectsPoolDead = new Queue<RecyclableSubject<T>>();

        public SliceObservable([NotNull] IObservable<T> source, [NotNull] Func<T, bool> start,
            int? observersCapacity = null, int? sujectPoolCapacity = null)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            Start = start ?? throw new ArgumentNullException(nameof(start));
            Observers =
                new List<IObserver<IObservable<T>>>(observersCapacity ?? 1);
            // The pool may hand back a longer array, so the segment is cut to exactly the
            // capacity.
            var observersShadowArray = ArrayPool<IObserver<IObservable<T>>>.Shared.Rent(Observers.Capacity);
            ObserversShadow = new ArraySegment<IObserver<IObservable<T>>>(observersShadowArray, 0, Observers.Capacity);
            SubjectsPoolWorking = new List<RecyclableSubject<T>>(
                sujectPoolCapacity ?? 1);
        }

        public IDisposable Subscribe([NotNull] IObserver<IObservable<T>> observer)
        {
            lock (asyncObj)
            {
                // A terminated instance replays its end state and never stores the new observer.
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

                Observers.Add(observer); //要最先添加,在source订阅前添加
                // All observers share one source subscription, created only when none is active;
                // it is created again after the last observer has left.
                if (UnsubscribeSource == null) UnsubscribeSource = Source.Subscribe(this);
            }

            // The returned disposable holds only weak references, so it keeps neither this
            // instance nor the observer alive; if either has been collected, disposing it does
            // nothing.
            var weak = new WeakReference<IObserver<IObservable<T>>>(observer);
            var weakThis = new WeakReference<SliceObservable<T>>(this);

            return Disposable.Create(() =>
            {
                if (weakThis.TryGetTarget(out var self) && weak.TryGetTarget(out var o))
                {
                    self.Unsubscribe(o);
                }
            });
        }

        public void Unsubscribe([NotNull] IObserver<IObservable<T>> observer)
        {
            lock (asyncObj)
            {
                // After completion or error, Dead has already cleared the state, so there is
                // nothing to remove.
                if (IsCompeted || Exception != null)
                {
                    return; //已经完成的死亡的事件不会在接受其它任意的事件
                }

                Observers.Remove(observer);
                // Dropping the last observer also drops the source subscription.
                if (Observers.IsEmpty())
                {
                    UnsubscribeSource?.Dispose();
                    UnsubscribeSource = null;
                }
            }
        }


        void IObserver<T>.OnCompleted()
        {
            lock (asyncObj)
            {
                // Only the first completion passes; the flag is set under the lock, but the
                // observers are notified outside it.
                if (IsCompeted) return;
                IsCompeted = true;
            }

            foreach (var observer in Observers)
            {
                observer.OnCompleted();
            }

            Dead();
        }

        void IObserver<T>.OnError(Exception error)
        {
            lock (asyncObj)
            {
                if (IsCompeted || Exception != null) return;
                Exception = error;
            }

            foreach (var observer in Observers)
            {
                observer.OnError(error);
            }

            Dead();
        }

        void IObserver<T>.OnNext(T value)
        {
            // Cheap unlocked early exit; the authoritative check is repeated inside the lock.
            if (IsCompeted || Exception != null) return;
            if (!Start(value)) return;

            int count;
            lock (asyncObj)
            {
                if (IsCompeted || Exception != null) return; //锁内检查状态是否已经死亡

                // Grows the snapshot when observers outnumber it. Example: capacity 1 and a second
                // observer makes the List capacity 2, so the array of 1 is returned and one of 2
                // is rented.
                if (ObserversShadow.Count < Observers.Count)
                {
                    ArrayPool<IObserver<IObservable<T>>>.Shared.Return(ObserversShadow.Array);
                    ObserversShadow = new ArraySegment<IObserver<IObservable<T>>>(
                        ArrayPool<IObserver<IObservable<T>>>.Shared.Rent(Observers.Capacity), 0,
                        Observers.Capacity);
                }

                // count fixes how many snapshot entries this call notifies, even if Observers
                // changes afterwards.
                count = Observers.Count;
                Observers.CopyTo(0, ObserversShadow.Array, ObserversShadow.Offset, count);
            }

            using var cancToken = new System.Threading.CancellationTokenSource();
            var token = cancToken.Token;

            for (var i = ObserversShadow.Offset; i < ObserversShadow.Offset + count; i++)
            {
                // Each inner observable is lazy: the body below runs only when someone subscribes
                // to that slice.
                ObserversShadow.Array[i].OnNext(Observable.Create<T>(observer =>
                {
                    //订阅创建的动作,会延迟到IObservable被实际订阅时才执行(其实是被广播)。

                    if (token.IsCancellationRequested) throw new Exception("out of data");
                    // Takes a pooled subject, creating one when the queue is empty.
                    if (SubjectsPoolDead.Count <= 0)
                    {
                        SubjectsPoolDead.Enqueue(new RecyclableSubject<T>());
                    }

                    var sub = SubjectsPoolDead.Dequeue();
                    var unsubRecyPool = Source.Subscribe(sub);

                    // The BehaviorSubject holds the value that opened the slice, so the slice's
                    // subscriber receives it first, then the source values that follow.
                    BehaviorSubject<T> subject = new BehaviorSubject<T>(value);
                    /*
                     使用一个专有的subject保证,创建新的子事件后,后续的source只广播至子事件,消除上级事件中的所有Invoke栈
                     保证,子事件中的自定义的否决,以及错误等状态 不影响 父事件.父事件的否决是父事件自定义的:在Start()中返回.
                 */
                    var unsubLastFindValue = Source.Subscribe(subject);

                    /* 
                     Create(subscribe),开启subscribe(value)(相当于实际订阅),返回一个unsubscribe(Action<T>)
                 unsubscribe一般返回Disposable.Create(token.Cancel) 发出取消信号的 Action<T>
                     将Action<T>封装为IDisposable.Create(Action<T>).
                     例:这个SliceObservable的末尾,发生 Disposable.Create(()=> self.Unsubscribe(o))
                     相当于两步封装.
                 */
                    var unsubSliceEvent = subject.Subscribe(observer);

                    // Teardown releases the slice subscriptions, resets the pooled subject and
                    // returns it to the queue; the BehaviorSubject is disposed only when nothing
                    // else still observes it.
                    return Disposable.Create(() =>
                    {
                        unsubSliceEvent.Dispose();
                        unsubLastFindValue.Dispose();
                        unsubRecyPool.Dispose();
                        sub.Reset();
                        SubjectsPoolDead.Enqueue(sub);
                        if (!subject.HasObservers)
                        {
                            subject.Dispose();
                        }
                    });
                }));
            }

            // The token is cancelled once the broadcast ends, so a slice subscribed after OnNext
            // has returned throws.
            cancToken.Cancel();
        }

        /// <summary>
        /// Releases everything after a terminal signal.
        /// </summary>
        private void Dead()
        {
            UnsubscribeSource?.Dispose();
            UnsubscribeSource = null;
            // The array is returned at most once, because default leaves Array null and later
            // calls skip this.
            if (ObserversShadow.Array != null)
            {
                ArrayPool<IObserver<IObservable<T>>>.Shared.Return(ObserversShadow.Array);
                ObserversShadow = default;
            }

            Source = null;
            Start = null;
            Observers = null;
        }
    }
}
