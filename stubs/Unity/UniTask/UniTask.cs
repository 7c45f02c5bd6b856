// Stand-in for Cysharp.Threading.Tasks (UniTask): tasks over the BCL's builders; frame waits run on the frame loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update }

    public enum DelayType { DeltaTime, Realtime }

    /// <summary>
    /// Because it wraps a Task, this can be awaited any number of times, whereas a real UniTask may
    /// be awaited only once. As in UniTask, default counts as already completed.
    /// </summary>
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;
        internal UniTask(Task task) => this.task = task;
        internal Task Task => task ?? Task.CompletedTask;
        public Awaiter GetAwaiter() => new Awaiter(Task);

        /// <summary>Runs the continuation where the task completes (frame waits complete on the main thread), capturing no context.</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task task;
            internal Awaiter(Task task) => this.task = task;
            public bool IsCompleted => task.IsCompleted;
            public void GetResult() => task.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) =>
                task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>Completes at once on the main thread, else on the main thread at the next frame.</summary>
        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default)
        {
            if (FrameLoop.IsMainThread) return default;
            var source = new TaskCompletionSource();
            FrameLoop.Post(() =>
            {
                if (cancellationToken.IsCancellationRequested) source.TrySetCanceled(cancellationToken);
                else source.TrySetResult();
            });
            return new UniTask(source.Task);
        }

        /// <summary>Resumes at the next run of the frame's Update phase.</summary>
        public static UniTask Yield(CancellationToken cancellationToken = default) => WaitFrames(() => true, PlayerLoopTiming.Update, cancellationToken);

        public static UniTask NextFrame()
        {
            var frame = Time.frameCount;
            return WaitFrames(() => Time.frameCount > frame, PlayerLoopTiming.Update, default);
        }

        /// <summary>
        /// ignoreTimeScale is ignored here and the wait always counts Time.time. UniTask counts
        /// unscaled time when ignoreTimeScale is true.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Delay(millisecondsDelay, DelayType.DeltaTime, delayTiming, cancellationToken);

        /// <summary>
        /// ignoreTimeScale is dropped here too. The span is also cut to whole milliseconds, so 1.9
        /// ms waits as 1 ms.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Delay((int)delayTimeSpan.TotalMilliseconds, DelayType.DeltaTime, delayTiming, cancellationToken);

        /// <summary>DeltaTime counts game time (Time.time); Realtime reads the wall clock.</summary>
        public static UniTask Delay(int millisecondsDelay, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            // UniTask throws ArgumentOutOfRangeException for a negative delay. Here -500 gives
            // -0.5 seconds, which the first check already meets, so the task completes at the next
            // Update phase.
            var seconds = millisecondsDelay / 1000.0;
            if (delayType == DelayType.Realtime)
            {
                var end = FrameLoop.RealTime + seconds;
                return WaitFrames(() => FrameLoop.RealTime >= end, delayTiming, cancellationToken);
            }
            var start = Time.time;
            return WaitFrames(() => Time.time - start >= seconds, delayTiming, cancellationToken);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => WaitFrames(predicate, timing, cancellationToken);

        /// <summary>Runs func on the thread pool; with configureAwait the caller resumes on the main thread.</summary>
        public static async UniTask<T> Run<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            var result = await System.Threading.Tasks.Task.Run(func, cancellationToken).ConfigureAwait(false);
            // This line is reached only when func returns. If func throws, the exception reaches
            // the caller off the main thread, whereas UniTask.Run switches back to the main thread
            // in a finally block either way.
            if (configureAwait) await SwitchToMainThread(cancellationToken);
            return result;
        }

        /// <summary>Runs func on the thread pool, completes when the task it returns completes and resumes on the main thread.</summary>
        public static async UniTask Run(Func<UniTask> func)
        {
            await System.Threading.Tasks.Task.Run(() => func().Task).ConfigureAwait(false);
            // As above, a fault in func or in the task it returns skips this switch, so the caller
            // resumes off the main thread, unlike UniTask.Run.
            await SwitchToMainThread();
        }

        /// <summary>Checks done once per frame in the timing's phase (on the main thread) until it holds or the token is cancelled.</summary>
        static UniTask WaitFrames(Func<bool> done, PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            var source = new TaskCompletionSource();
            var phase = FrameLoop.Update; // PlayerLoopTiming.Update, the only timing called
            Action check = null;
            check = () =>
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested) source.TrySetCanceled(cancellationToken);
                    else if (done()) source.TrySetResult();
                    else return;
                }
                catch (Exception e) { source.TrySetException(e); }
                phase.Remove(check);
            };
            phase.Add(check);
            return new UniTask(source.Task);
        }
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        internal UniTask(Task<T> task) => this.task = task;
        internal Task<T> Task => task ?? System.Threading.Tasks.Task.FromResult(default(T));
        public Awaiter GetAwaiter() => new Awaiter(Task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> task;
            internal Awaiter(Task<T> task) => this.task = task;
            public bool IsCompleted => task.IsCompleted;
            public T GetResult() => task.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) =>
                task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
    }

    /// <summary>Fire-and-forget result of an async method; a fault is logged.</summary>
    [AsyncMethodBuilder(typeof(UniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
    }

    public static class UniTaskExtensions
    {
        /// <summary>The task's result, then completion (or its error).</summary>
        public static IObservable<T> ToObservable<T>(this UniTask<T> task)
        {
            var subject = new System.Reactive.Subjects.AsyncSubject<T>();
            task.Task.ContinueWith(t =>
            {
                if (t.IsFaulted) subject.OnError(t.Exception.InnerException);
                else if (t.IsCanceled) subject.OnError(new OperationCanceledException());
                else
                {
                    subject.OnNext(t.Result);
                    subject.OnCompleted();
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return System.Reactive.Linq.Observable.AsObservable(subject);
        }

        public static IObservable<UniRx.Unit> ToObservable(this UniTask task) =>
            new UniTask<UniRx.Unit>(task.Task.ContinueWith(t => { t.GetAwaiter().GetResult(); return UniRx.Unit.Default; })).ToObservable();

        /// <summary>Disposes the disposable when the token is cancelled.</summary>
        public static T AddTo<T>(this T disposable, CancellationToken cancellationToken) where T : IDisposable
        {
            cancellationToken.Register(disposable.Dispose);
            return disposable;
        }
    }

    public struct UniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct UniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> inner;
        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult(T result) => inner.SetResult(result);
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct UniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static UniTaskVoidMethodBuilder Create() => new UniTaskVoidMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };

        public UniTaskVoid Task
        {
            get
            {
                inner.Task.ContinueWith(t => Debug.LogException(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
                return default;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
