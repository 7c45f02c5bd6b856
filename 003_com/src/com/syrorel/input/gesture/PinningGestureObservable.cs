/*
 * Recognizes a one-finger drag by polling touch input each frame through an EveryUpdate
 * subscription. When exactly one finger touches, the state machine records its id and touch-down
 * point. It starts the gesture once that finger moves beyond OFFSET_TOLERANCE, then emits a
 * PinningGestureData every frame. The gesture completes when the finger lifts, another finger
 * joins, or a pause arrives. A pause while a finger is held moves to state 3, which waits for the
 * tracked finger to go away before the machine restarts. Dispose ends the per-frame polling.
 */
using System;
using syrorel.util.rx;
using UnityEngine;
using UniRx;
using JetBrains.Annotations;
using log4net;

namespace com.syrorel.input.gesture
{
    /// <summary>
    /// One finger moved past OFFSET_TOLERANCE from where it touched down; the gesture follows it until it lifts.
    /// </summary>
    public sealed class PinningGestureObservable : IGestureObservable
    {
        /// <summary>
        /// Compared with Touch.fingerId in later frames, so a different finger that replaces this
        /// one is not taken as the same drag.
        /// </summary>
        private int TrackingFID;
        private Vector2 TrackingPosStart;
        /// <summary>
        /// Position sent in the previous frame's data, which gives each PinningGestureData a
        /// per-frame delta.
        /// </summary>
        private Vector2 TrackingPosLastFrame;
        /// <summary>
        /// 0 waiting for one finger
        /// 1 finger down, not yet past OFFSET_TOLERANCE
        /// 2 pinning
        /// 3 wait except
        /// </summary>
        private int State;
            
        /// <summary>
        /// Set by OnPause and OnResume; the state machine reacts to it on its next update.
        /// </summary>
        private bool IsWantedPause;

        /// <summary>
        /// For example, 31 pixels from touch-down starts the drag and 30 does not, since the test
        /// is strictly greater.
        /// </summary>
        public const float OFFSET_TOLERANCE = 30;

        private event Action onDisposingEvent;
        public void Dispose()
        {
            onDisposingEvent?.Invoke();
        }

        [NotNull]
        private readonly PinningGesture PerformingGesture = new PinningGesture();

        [NotNull]
        private readonly IObservable<PinningGesture> onGestureObservable = new NoInterruptSubject<PinningGesture>()
        {
            Log = LogManager.GetLogger(nameof(PinningGestureObservable))
        };


        public PinningGestureObservable()
        {
            var UnityUpdateDisposer = Observable.EveryUpdate().Subscribe(_ => OnUpdate());
            onDisposingEvent += UnityUpdateDisposer.Dispose;
        }

            
        public void OnUpdate()
        {
            switch (State)
            {
                case 0:
                    // While paused, the machine stays in 0 and ignores touches.
                    if (!IsWantedPause && Input.touchCount == 1)
                    {
                        TrackingFID = Input.touches[0].fingerId;
                        TrackingPosStart = Input.touches[0].position;
                        State = 1;
                    }
                    break;
                case 1:
                    //wait except for next update
                    if (IsWantedPause)
                    {
                        // A pause during touch-down goes to state 3, so the held finger cannot
                        // start tracking again after resume.
                        State = 3;
                        break;
                    }
                    bool HappenInput = false;
                    // No touches or several touches end tracking without ever starting a gesture.
                    if (Input.touchCount != 1)
                    {
                        HappenInput = false;
                    }
                    else
                    {
                        // With exactly one touch whose id differs from TrackingFID, HappenInput
                        // stays false and the machine resets to 0.
                        foreach (var fg in Input.touches)
                        {
                            if (fg.fingerId == TrackingFID)
                            {
                                HappenInput = true;
                                if (Vector2.Distance(fg.position, TrackingPosStart) > OFFSET_TOLERANCE)
                                {
                                    // On the first emitted frame, LastFramePosition equals
                                    // ThisFramePosition, so the first delta is zero.
                                    TrackingPosLastFrame = fg.position;
                                    var data = new PinningGestureData(this.TrackingPosStart, this.TrackingPosLastFrame, fg.position);
                                    ((IObserver<PinningGesture>)onGestureObservable).OnNext(PerformingGesture);
                                    // The gesture is announced before its first data, so a
                                    // subscriber that attaches inside OnNext, as GestureManager
                                    // does, receives this data.
                                    PerformingGesture.Subject.OnNext(data);
                                    State = 2;
                                }

                                break;
                            }
                        }
                    }
                    if (!HappenInput)
                    {
                        State = 0;
                    }
                    break;
                case 2:
                    //wait except for next update
                    if (IsWantedPause)
                    {
                        State = 3;
                        // A pause completes the gesture just as a finger lift does, so subscribers
                        // see the drag end.
                        PerformingGesture.Subject.OnCompleted();
                        break;
                    }
                    bool HappenInput2 = false;
                    if (Input.touchCount != 1)
                    {
                        HappenInput2 = false;
                    }
                    else
                    {
                        foreach (var fg in Input.touches)
                        {
                            if (fg.fingerId == TrackingFID)
                            {
                                // For example, start (0,0), last (40,0) and now (55,5) are all
                                // carried in the data; afterwards, last becomes (55,5).
                                var data = new PinningGestureData(TrackingPosStart, TrackingPosLastFrame, fg.position);
                                PerformingGesture.Subject.OnNext(data);
                                HappenInput2 = true;
                                TrackingPosLastFrame = fg.position;
                                break;
                            }
                        }
                    }

                    // A second finger or the tracked finger lifting completes the gesture and
                    // returns straight to 0 without passing through state 3.
                    if (!HappenInput2)
                    {
                        PerformingGesture.Subject.OnCompleted();
                        State = 0;
                    }
                    break;
                case 3:
                    //waitpause: wait until the tracked finger lifts, then state==0
                    var HappenInput3 = false;
                    if (Input.touchCount != 1)
                    {
                        HappenInput3 = false;
                    }
                    else
                    {
                        foreach (var fg in Input.touches)
                        {
                            if (fg.fingerId == TrackingFID)
                            {
                                HappenInput3 = true;
                            }
                        }
                    }

                    // State 3 exits only once the single tracked finger is gone; the pause flag is
                    // checked again in state 0.
                    if (!HappenInput3)
                    {
                        State = 0;
                    }
                    break;
                default:
                    break;
            }
        }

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


        /// <summary>
        /// One reusable gesture; GestureDataType names PinningGestureData as the payload its
        /// subject carries.
        /// </summary>
        private class PinningGesture : IGesture
        {
            public string GestureDataType { get; } = typeof(PinningGestureData).FullName;
            public IDisposable Subscribe(IObserver<object> observer)
            {
                return Subject.Subscribe(observer);
            }

            public NoInterruptUndeadSubject<object> Subject = new NoInterruptUndeadSubject<object>(){Log = LogManager.GetLogger(nameof(PinningGesture))};
        }

        public readonly struct PinningGestureData
        {
            public readonly Vector2 StartPosition;
            public readonly Vector2 LastFramePosition;
            public readonly Vector2 ThisFramePosition;
            
            public PinningGestureData(Vector2 startPosition, Vector2 lastFramePosition, Vector2 thisFramePosition)
            {
                StartPosition = startPosition;
                LastFramePosition = lastFramePosition;
                ThisFramePosition = thisFramePosition;
            }
        }
    }
}
