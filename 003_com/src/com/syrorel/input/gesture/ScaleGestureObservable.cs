/*
 * Turns the two-finger distance stream from InputManager into ScaleGesture events. Unlike the
 * other recognizers, it does not poll input itself. The constructor calls onResume, which
 * subscribes to InputManager.onTwoFingerDeltaDistance, and onPause disposes that subscription. On
 * a Start tuple the shared ScaleGesture is announced on onGestureObservable. Each tuple that is
 * not Competed is forwarded as ScaleGestureData with both finger positions and the delta distance,
 * and a Competed tuple completes the gesture.
 */
using System;
using syrorel.util.rx;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using JetBrains.Annotations;
using log4net;

namespace com.syrorel.input.gesture
{
    public sealed class ScaleGestureObservable : IGestureObservable
    {
        private event Action onPause;
        private event Action onResume;
        
        private readonly ScaleGesture PerformingGesture = new ScaleGesture();

        [NotNull]
        private readonly IObservable<ScaleGesture> onGestureObservable = new NoInterruptSubject<ScaleGesture>()
        {
            Log = LogManager.GetLogger(nameof(ScaleGestureObservable))
        };

        public ScaleGestureObservable()
        {
            // Captured by both lambdas, so a pause disposes whatever subscription the latest
            // resume created.
            IDisposable unListener = null;
            onPause += () =>
                       {
                           unListener?.Dispose();
                           
                       };
            onResume += () =>
                        {
                            unListener = InputManager.onTwoFingerDeltaDistance.Subscribe((tuple) =>
                            {
                                // Completion is checked first and returns early, so no
                                // ScaleGestureData is sent for the final tuple.
                                if (tuple.state == InputManager.State.Competed)
                                {
                                    PerformingGesture.Subject.OnCompleted();
                                    return;
                                }

                                // The gesture is announced before the Start tuple's data, so a
                                // subscriber that attaches inside OnNext receives the first
                                // ScaleGestureData.
                                if (tuple.state == InputManager.State.Start)
                                {
                                    ((IObserver<ScaleGesture>)onGestureObservable).OnNext(PerformingGesture);
                                }
                                // Each tuple that is not Competed has touches[0] and touches[1]
                                // read from it.
                                var data = new ScaleGestureData(tuple.touches[0].position,
                                    tuple.touches[1].position,
                                    tuple.deltaDistance);
                                PerformingGesture.Subject.OnNext(data);
                            });
                            

                        };
            onResume();
        }
        
        public void OnPause()
        {
            onPause?.Invoke();
        }
        public void OnResume()
        {
            onResume?.Invoke();
        }
        
        /// <summary>
        /// Only removes the InputManager subscription; a later OnResume would subscribe again.
        /// </summary>
        public void Dispose()
        {
            onPause?.Invoke();
        }
        
        public IDisposable Subscribe(IObserver<IGesture> observer)
        {
            return onGestureObservable.Subscribe(observer);
        }

        
        private sealed class ScaleGesture : IGesture
        {
            public string GestureDataType { get; } = typeof(ScaleGestureData).FullName;

            public IDisposable Subscribe(IObserver<object> observer)
            {
                return Subject.Subscribe(observer);
            }

            public readonly NoInterruptUndeadSubject<object> Subject = new NoInterruptUndeadSubject<object>(){Log = LogManager.GetLogger(nameof(ScaleGesture))};
        }

        public readonly struct ScaleGestureData
        {
            public readonly Vector2 FingerPosA, FingerPosB;
            public readonly float DeltaDistance;

            public ScaleGestureData(Vector2 fingerPosA, Vector2 fingerPosB, float deltaDistance)
            {
                FingerPosA = fingerPosA;
                FingerPosB = fingerPosB;
                DeltaDistance = deltaDistance;
            }
        }
    }
}
