// Stand-in for UniRx's Observable: frame-loop sources written here, operators handed on to System.Reactive.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using RX = System.Reactive.Linq.Observable;

namespace UniRx
{
    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => RX.Create(subscribe);

        /// <summary>Frame counter (0, 1, ...) pushed each frame after the components' Update.</summary>
        public static IObservable<long> EveryUpdate() => EveryFrame(FrameLoop.AfterUpdate);
        public static IObservable<long> EveryGameObjectUpdate() => EveryFrame(FrameLoop.AfterUpdate);
        public static IObservable<long> EveryFixedUpdate() => EveryFrame(FrameLoop.FixedUpdate);
        public static IObservable<long> EveryEndOfFrame() => EveryFrame(FrameLoop.EndOfFrame);

        /// <summary>One Unit at the next frame's phase, then completion.</summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) =>
            RX.Select(RX.Take(EveryFrame(Phase(frameCountType)), 1), _ => Unit.Default);

        static FramePhase Phase(FrameCountType type) => type switch
        {
            FrameCountType.FixedUpdate => FrameLoop.FixedUpdate,
            FrameCountType.EndOfFrame => FrameLoop.EndOfFrame,
            _ => FrameLoop.AfterUpdate
        };

        static IObservable<long> EveryFrame(FramePhase phase) => RX.Create<long>(observer =>
        {
            long frame = 0;
            return phase.Add(() => observer.OnNext(frame++));
        });

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => RX.Select(source, selector);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => RX.Where(source, predicate);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => RX.Do(source, onNext);
        public static IObservable<T> Sample<T, TSample>(this IObservable<T> source, IObservable<TSample> sampler) => RX.Sample(source, sampler);
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception => RX.Catch(source, errorHandler);
        public static IObservable<T> Amb<T>(this IEnumerable<IObservable<T>> sources) => RX.Amb(sources);
        public static IObservable<T> First<T>(this IObservable<T> source) => RX.FirstAsync(source);
        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source) => RX.LastOrDefaultAsync(source);
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => RX.Select(source, _ => Unit.Default);

        public static IObservable<Notification<T>> Materialize<T>(this IObservable<T> source) =>
            RX.Select(RX.Materialize(source), n => new Notification<T>(n));
        public static IObservable<T> Dematerialize<T>(this IObservable<Notification<T>> source) =>
            RX.Dematerialize(RX.Select(source, n => n.Inner));

        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe) =>
            RX.Create<T>(observer => { onSubscribe(); return source.Subscribe(observer); });
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => RX.Do(source, _ => { }, onCompleted);
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) => RX.Do(source, _ => { }, onError);
        public static IObservable<T> DoOnTerminate<T>(this IObservable<T> source, Action onTerminate) =>
            RX.Do(source, _ => { }, _ => onTerminate(), onTerminate);

        /// <summary>Runs onCancel when the subscription is disposed before the source ended.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel) => RX.Create<T>(observer =>
        {
            var ended = false;
            var subscription = source.Subscribe(Observer.Create<T>(observer.OnNext,
                e => { ended = true; observer.OnError(e); },
                () => { ended = true; observer.OnCompleted(); }));
            return Disposable.Create(() =>
            {
                if (!ended) onCancel();
                subscription.Dispose();
            });
        });

        /// <summary>Subscribes again each time the source completes, unless that round brought no value.</summary>
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source) => RX.Defer(() => RX.Concat(Rounds(source)));

        static IEnumerable<IObservable<T>> Rounds<T>(IObservable<T> source)
        {
            var gotValue = true;
            while (gotValue)
            {
                gotValue = false;
                yield return RX.Do(source, _ => gotValue = true);
            }
        }

        /// <summary>
        /// UniRx returns the AsyncSubject itself from this call. Here it is wrapped, so the result
        /// can be awaited but offers none of the subject's other members.
        /// </summary>
        public static ObservableAwaiter<T> GetAwaiter<T>(this IObservable<T> source) => new ObservableAwaiter<T>(RX.GetAwaiter(source));
    }

    /// <summary>Awaits the last value of an observable (Rx's awaiter, kept out of the public surface).</summary>
    public sealed class ObservableAwaiter<T> : INotifyCompletion
    {
        readonly System.Reactive.Subjects.AsyncSubject<T> subject;
        internal ObservableAwaiter(System.Reactive.Subjects.AsyncSubject<T> subject) => this.subject = subject;
        public ObservableAwaiter<T> GetAwaiter() => this;
        public bool IsCompleted => subject.IsCompleted;
        public T GetResult() => subject.GetResult();
        public void OnCompleted(Action continuation) => subject.OnCompleted(continuation);
    }
}
