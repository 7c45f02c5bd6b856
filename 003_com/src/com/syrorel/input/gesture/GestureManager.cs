/*
 * Arbitrates among the scale, pinning and click recognizers so that one gesture is reported at a
 * time. InitObservers subscribes to Amb over the three sources and takes the first gesture any of
 * them announces. It republishes that gesture through onGesturePerform and, once the gesture
 * completes, waits a frame before subscribing again. Dispose cancels a token whose callback,
 * required to run on the main thread, disposes each recognizer and completes onGesturePerform.
 * Instance creates a shared manager on first use.
 */
using System;
using System.Linq;
using System.Threading;
using syrorel.util.rx;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using log4net;
using UniRx;

namespace com.syrorel.input.gesture
{
    public class GestureManager : IDisposable, IObservable<IGesture>
    {
        private static GestureManager _Instance;

        public static GestureManager Instance => _Instance ??= new GestureManager();


        private ILog Log => LogManager.GetLogger(nameof(GestureManager));

        [ItemNotNull , NotNull]
        private readonly IGestureObservable[] GestureObservables = new IGestureObservable[]
        {
            new ScaleGestureObservable(),
            new PinningGestureObservable(),
            new ClickGestureObservable(),
        };
            
        /// <summary>
        /// Receives the winning gesture of each round and is completed when the manager is
        /// disposed.
        /// </summary>
        public readonly IObservable<IGesture> onGesturePerform = new NoInterruptSubject<IGesture>()
        {
            Log = LogManager.GetLogger(nameof(GestureManager))
        };

            
        /// <summary>
        /// Cancelled by Dispose, which must be called on the main thread.
        /// </summary>
        private readonly CancellationTokenSource CTS4Disposal = new CancellationTokenSource();
            
        public GestureManager()
        {
            // The callback runs synchronously inside Cancel, so an exception thrown here surfaces
            // from the Cancel call in Dispose.
            CTS4Disposal.Token.Register(() =>
            {
                if (!MainThreadDispatcher.IsInMainThread)
                {
                    throw new ThreadStateException("dispose only support in main thread");
                }
                foreach (var gestureObservable in GestureObservables)
                {
                    gestureObservable.Dispose();
                }
                ((IObserver<IGesture>)onGesturePerform).OnCompleted();
            });
            InitObservers();
        }

            
        /// <summary>
        /// Loop form of the same selection: it races the recognizers, forwards the winner and
        /// awaits the gesture's last value before racing again. If First throws
        /// InvalidOperationException, the loop ends and the manager is disposed.
        /// </summary>
        private async UniTaskVoid UnityUpdate()
        {
            await UniTask.SwitchToMainThread();
            var onGesturePerformSubject = (IObserver<IGesture>)onGesturePerform;
            while (!CTS4Disposal.IsCancellationRequested)
            {
                var IsCompeted = false;
                IGesture gesture;
                try
                {
                    gesture = await GestureObservables.Cast<IObservable<IGesture>>().Amb().First().GetAwaiter();
                }
                catch (InvalidOperationException e)
                {
                    Log.Warn("all gesture observable was dead.");
                    Dispose();
                    break;
                }
                onGesturePerformSubject.OnNext(gesture);
                gesture.Subscribe(_ => {}, () => IsCompeted = true);
                await gesture.LastOrDefault().GetAwaiter();
            }
        }

        private void InitObservers()
        {
            Log.Debug("InitObservers");
            var onGesturePerformSubject = (IObserver<IGesture>)onGesturePerform;
            void stat()
            {
                Log.Debug("stat");
                selectGesture().Subscribe(onNextListener());
            }
            IObservable<IGesture> selectGesture()
            {
                // Amb forwards only the source that emits first and drops the others; First then
                // ends the subscription after that one gesture, so each round yields a single
                // gesture.
                return GestureObservables.Cast<IObservable<IGesture>>().Amb().First();
            }
            IObserver<IGesture> onNextListener()
            {
                return Observer.Create<IGesture>(gesture =>
                {
                    onGesturePerformSubject.OnNext(gesture);
                    // The end of the chosen gesture, not of the recognizer, starts the next round.
                    gesture.Subscribe(_ => { }, () => onGestureEnd(gesture));
                });
            }
            void onGestureEnd(IGesture gesture)
            {
                // The next round begins on the following frame rather than inside the completion
                // callback.
                Observable.NextFrame().Subscribe(_ => stat());
            }
            stat();
        }

        public void Dispose()
        {
            // Repeated calls return early, so the token is cancelled and disposed once.
            if (CTS4Disposal.IsCancellationRequested)
            {
                return;
            }
            CTS4Disposal.Cancel();
            CTS4Disposal.Dispose();
        }

        public IDisposable Subscribe(IObserver<IGesture> observer)
        {
            return onGesturePerform.Subscribe(observer);
        }
    }
}
