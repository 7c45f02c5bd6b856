/*
 * Tracks a two-finger pinch in a MonoBehaviour and pushes the result through a subject each frame.
 * Update moves Up to Down when at least two touches appear, to Draging on the next frame, and back
 * to Up when fewer than two remain, emitting on every transition and every dragging frame.
 * Distance is between Input.touches[0] and [1], Offset is that distance minus the one at Down, and
 * DeltaOffset is the change of Offset since the previous emission. Every emission passes the same
 * mutable args object, so subscribers must copy values they keep.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;
using UniRx;
using FloatAry = System.Collections.ObjectModel.ReadOnlyCollection<float>;
namespace com.syrorel.input
{
    [Obsolete]
    public sealed class TouchEventModel : MonoBehaviour
    {
        #region fields

        /// <summary>
        /// Read-only view handed to subscribers over the mutable args class.
        /// </summary>
        public interface ITouchEventArgs
        {
            public StateEnum State { get; }
            public Vector2[] LastTouches { get; }
            public Vector2[] Touches { get; }
            public float Distance { get; }
            public float Offset { get; }
            public float DeltaOffset { get; }
            public Vector2 MidPointDeltaDistance { get; }
        }



        private class TouchEventArgs : ITouchEventArgs
        {
            public StateEnum State { get; set; }
            public Vector2[] LastTouches { get; set; }
            public Vector2[] Touches { get; set; }
            public float Distance { get; set; }
            public float Offset { get; set; }
            public float DeltaOffset { get; set; }
            public Vector2 MidPointDeltaDistance { get; set; }
        }

        public enum StateEnum
        {
            Up, Down, Draging
        }

        /// <summary>
        /// Finger distance captured on the Down frame; Offset is measured from it.
        /// </summary>
        float StartDistance;
        //每帧事件
        TouchEventArgs EventArgs = new TouchEventArgs();
        StateEnum State = StateEnum.Up;
        /// <summary>
        /// Completed and disposed in OnDestroy.
        /// </summary>
        Subject<ITouchEventArgs> _OnTouchObservable = new Subject<ITouchEventArgs>();
        public IObservable<ITouchEventArgs> OnTouchObservable => _OnTouchObservable;
        


        //每帧两指中点位置变化
        Vector2 MidPointLastFrame = Vector2.zero;

        //追踪手指变更
        float[] TouchIDs; 

        #endregion fields
        // Update is called once per frame
        void Update()
        {
            int count = Input.touchCount;
            switch (State)
            {

                case StateEnum.Up:

                    // Idle: nothing is emitted until two fingers are down.
                    if (count >= 2)
                    {
                        State = StateEnum.Down;
                        EventArgs.State = State;
                        Touch[] touch = Input.touches;

                        // Only the first two touches are measured, by index; further fingers are
                        // ignored.
                        EventArgs.Distance = Vector2.Distance(touch[0].position, touch[1].position);
                        StartDistance = EventArgs.Distance;

                        EventArgs.Offset = 0;
                        EventArgs.DeltaOffset = 0;

                        _OnTouchObservable.OnNext(EventArgs);
                    }

                    break;
                case StateEnum.Down:
                    {

                        // Losing a finger emits Up once with every measurement zeroed.
                        if (count < 2)
                        {
                            State = StateEnum.Up;
                            EventArgs.State = State;

                            EventArgs.Distance = 0;
                            EventArgs.Offset = 0;
                            EventArgs.DeltaOffset = 0;
                            _OnTouchObservable.OnNext(EventArgs);
                            return;
                        }

                        // The first dragging frame reports DeltaOffset equal to Offset because
                        // Offset was 0 at Down; e.g. start 200 and now 230 gives 30 for both.
                        State = StateEnum.Draging;
                        EventArgs.State = State;
                        Touch[] touch = Input.touches;

                        EventArgs.Distance = Vector2.Distance(touch[0].position, touch[1].position);
                        EventArgs.Offset = EventArgs.Distance - StartDistance;
                        EventArgs.DeltaOffset = EventArgs.Offset;
                        _OnTouchObservable.OnNext(EventArgs);
                        break;
                    }
                case StateEnum.Draging:
                    {
                        if (count < 2)
                        {
                            State = StateEnum.Up;
                            EventArgs.State = State;
                            EventArgs.Distance = 0;
                            EventArgs.Offset = 0;
                            EventArgs.DeltaOffset = 0;
                            _OnTouchObservable.OnNext(EventArgs);
                            return;
                        }

                        EventArgs.State = State;
                        Touch[] touch = Input.touches;

                        EventArgs.Distance = Vector2.Distance(touch[0].position, touch[1].position);
                        {
                            // e.g. with Offset 30 from the previous frame and distance now 250
                            // against a start of 200, offset becomes 50 and DeltaOffset 20.
                            var offset = EventArgs.Distance - StartDistance;
                            EventArgs.DeltaOffset = offset - EventArgs.Offset;

                            EventArgs.Offset = offset;
                        }
                        _OnTouchObservable.OnNext(EventArgs);
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Signals completion to subscribers, then releases the subject.
        /// </summary>
        private void OnDestroy()
        {
            _OnTouchObservable.OnCompleted();
            _OnTouchObservable.Dispose();
            _OnTouchObservable = null;
        }
    }
}
