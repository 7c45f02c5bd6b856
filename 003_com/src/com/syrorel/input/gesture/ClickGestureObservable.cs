/*
 * Detects a single-finger tap by polling Unity touch input every frame, through an EveryUpdate
 * subscription made in the constructor. A three-state machine waits for all fingers to lift, then
 * for exactly one touch, then for that touch to lift without drifting beyond OFFSET_TOLERANCE. A
 * second finger, too much drift or a pause resets it. On release it announces the shared
 * ClickGesture, sends one ClickGestureData with the touch-down position, and completes the
 * gesture. Dispose ends the polling.
 */
using System;
using syrorel.util.rx;
using UnityEngine;
using UnityEngine.EventSystems;
using JetBrains.Annotations;
using UniRx;
using log4net;

namespace com.syrorel.input.gesture
{
    public sealed class ClickGestureObservable : IGestureObservable
    {
        /// <summary>
        /// 0 waits for no touches, 1 waits for a single touch-down, and 2 follows that touch until
        /// it lifts.
        /// </summary>
        private int state = 0;
        private Vector2 TrackingPos;
        
        private bool IsWantedPause = false;
        
        /// <summary>
        /// Distance in screen pixels the finger may move from its touch-down point and still count
        /// as a click; the test is strictly greater than.
        /// </summary>
        private const float OFFSET_TOLERANCE = 30;
        private event Action onDisposingEvent;

        [NotNull] public readonly IObservable<IGesture> onGestureObservable = new NoInterruptSubject<IGesture>()
        {
            Log = LogManager.GetLogger(nameof(ClickGestureObservable))
        };


        /// <summary>
        /// One instance is reused for every click rather than a new one per click.
        /// </summary>
        private readonly ClickGesture PerformingGesture = new ClickGesture();

        public ClickGestureObservable()
        {
            var UnityUpdateDisposer = Observable.EveryUpdate().Subscribe(_ => OnUpdate());
            onDisposingEvent += UnityUpdateDisposer.Dispose;
        }
            
        public void Dispose()
        {
            onDisposingEvent?.Invoke();
        }

        public void OnUpdate()
        {
            switch (state)
            {
                case 0:
                    // Requiring zero touches first means a finger that is already down when the
                    // machine starts or resets cannot become a click.
                    if (Input.touchCount == 0 && !IsWantedPause)
                    {
                        state = 1;
                    }
                    break;
                case 1:
                    if (IsWantedPause)
                    {
                        state = 0;
                        break;
                    }
                    if (Input.touchCount == 1)
                    {
                        // Only the touch-down position is kept; the finger id is not tracked.
                        TrackingPos = Input.touches[0].position;
                        state = 2;
                    }
                    else if (Input.touchCount != 0)
                    {
                        state = 0;
                    }
                    break;
                case 2:
                    if (IsWantedPause)
                    {
                        state = 0;
                        break;
                    }
                    // The gesture is announced before its data, so a subscriber such as
                    // GestureManager can attach to it inside OnNext and still receive the
                    // ClickGestureData.
                    if (Input.touchCount == 0)
                    {
                        ((IObserver<IGesture>)onGestureObservable).OnNext(PerformingGesture);
                        PerformingGesture.Observer.OnNext(new ClickGestureData(TrackingPos));
                        PerformingGesture.Observer.OnCompleted();
                        state = 0;
                    }
                    else if (Input.touchCount == 1)
                    {
                        // For example, a touch-down at (100,100) with the finger now at (100,140)
                        // is 40 apart, which is above 30, so the click is abandoned.
                        if (Vector2.Distance(Input.touches[0].position, TrackingPos) > OFFSET_TOLERANCE)
                        {
                            state = 0;
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only sets a flag; the next update drops the machine back to 0, where it stays until
        /// OnResume.
        /// </summary>
        public void OnPause()
        {
            IsWantedPause = true;
        }

        public void OnResume()
        {
            IsWantedPause = false;
        }

        public IDisposable Subscribe(IObserver<IGesture> observer)
        {
            return onGestureObservable.Subscribe(observer);
        }

        private class ClickGesture : IGesture
        {
            public string GestureDataType { get; } = typeof(ClickGestureData).FullName;

            public IDisposable Subscribe(IObserver<object> observer)
            {
                return Observer.Subscribe(observer);
            }

            public readonly NoInterruptUndeadSubject<object> Observer = new NoInterruptUndeadSubject<object>()
            {
                Log = LogManager.GetLogger(nameof(ClickGesture))
            };
        }

        public readonly struct ClickGestureData
        {
            public readonly Vector2 position;

            public ClickGestureData(Vector2 position)
            {
                this.position = position;
            }
        }
    }
}
