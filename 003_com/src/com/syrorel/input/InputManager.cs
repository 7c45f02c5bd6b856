/*
 * Turns Unity's polled touch and mouse input into UniRx streams that run a small Start,
 * Performance, Competed state machine once per frame, plus helpers that test whether a screen
 * point hits UI or a given collider. Each stream getter builds fresh closure state on every
 * access, so two reads give independent trackers, while two subscriptions to one returned
 * observable share and both advance the same state. The one-finger stream feeds the long-press and
 * tap streams, taps feed double-tap detection, and the two-finger stream feeds the pan and pinch
 * streams. Tap and double-tap share the squared distance limit and the one-second interval below.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using log4net;
using UnityEngine;
using UniRx;
using com.syrorel.util;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace com.syrorel.input
{
    public static class InputManager
    {
        /// <summary>
        /// Squared screen-space radius of 20 units within which two positions count as the same
        /// spot; comparing against sqrMagnitude avoids a square root, e.g. a move of (12,16) gives
        /// 144+256=400.
        /// </summary>
        public const float SQROFFSET_ALLOW = 20*20;
        /// <summary>
        /// Longest gap in seconds between two taps that onDoubleTouchUp still pairs.
        /// </summary>
        public const float REALTIMEINVER_ALLOW = 1;

        /// <summary>
        /// Same interval as a TimeSpan, built anew on each read.
        /// </summary>
        public static TimeSpan RealTimeInvertAllow => TimeSpan.FromSeconds(REALTIMEINVER_ALLOW);


        /// <summary>
        /// Gesture phase carried by the streams: Start on the first frame a gesture is seen,
        /// Performance while it continues, Competed on the frame it ends or while idle.
        /// </summary>
        public enum State
        {
            Competed,
            Start,
            Performance
        }

        /// <summary>
        /// Emits Start on the first frame with two or more touches, then Performance each frame
        /// while both tracked finger ids are present, then one Competed when fewer than two remain
        /// or a tracked finger is gone; idle frames set dropped and are filtered out. The Touch
        /// array is one shared instance updated in place, so subscribers must copy positions they
        /// keep.
        /// </summary>
        public static IObservable<(State state, Touch[] touch)> onTwoFingerTouch
        {
            get
            {
                var state = State.Competed;
                var touch = new Touch[2];
                var dropped = false;
                return Observable.EveryUpdate().Do(v =>
                {
                    switch (state)
                    {
                        case State.Start:
                        {
                            // Touches are not refreshed here, so the first Performance emission
                            // repeats the positions captured with Start.
                            state = State.Performance;
                            dropped = false;
                            break;
                        }
                        case State.Performance:
                        {
                            if (Input.touchCount < 2)
                            {
                                state = State.Competed;
                                dropped = false;

                                break;
                            }

                            // Each tracked finger is looked up by fingerId rather than by index;
                            // if one is missing the gesture ends and the remaining slots keep
                            // their older values.
                            var i = 0;
                            for (; i < touch.Length; i++)
                            {
                                var findIndex = Array.FindIndex(Input.touches, touch1 => touch1.fingerId == touch[i].fingerId);
                                if (findIndex < 0)
                                {
                                    state = State.Competed;
                                    dropped = false;
                                    break;
                                }

                                touch[i] = Input.touches[findIndex];
                            }

                            // Reached after a normal update and after a lost finger, so the
                            // Competed transition is emitted as well.
                            dropped = false;
                            break;
                        }
                        case State.Competed:
                        {
                            if (Input.touchCount < 2)
                            {
                                // Idle frame: the Where below suppresses this emission.
                                dropped = true;
                                break;
                            }

                            // Only the first two touches are tracked; further fingers are ignored
                            // for the rest of the gesture.
                            touch[0] = Input.touches[0];
                            touch[1] = Input.touches[1];
                            state = State.Start;
                            dropped = false;
                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }).Select(touches => (state, touch)).Where(touple => !dropped);
            }
        }

        /// <summary>
        /// Pan delta of the two-finger midpoint: Start only seeds lastMidPoint, each Performance
        /// frame emits current minus previous midpoint, and Competed is dropped. The first delta is
        /// zero because that frame repeats the Start positions; e.g. a midpoint moving from
        /// (100,100) to (110,95) emits (10,-5).
        /// </summary>
        public static IObservable<(Vector2 deltaOffset, Touch[] touch)> onTwoFingerDeltaOffset
        {
            get
            {
                var lastMidPoint = new Vector2();
                return onTwoFingerTouch.Do(tuple =>
                    {
                        if (tuple.state == State.Start) lastMidPoint = (tuple.touch[0].position + tuple.touch[1].position) / 2;
                    })
                    .Where(tuple => tuple.state == State.Performance)
                    .Select(tuple =>
                    {
                        var currentMidPoint = (tuple.touch[0].position + tuple.touch[1].position) / 2;
                        var deltaOffset = currentMidPoint - lastMidPoint;
                        lastMidPoint = currentMidPoint;
                        return (deltaOffset, tuple.touch);
                    });
            }
        }

        /// <summary>
        /// Pinch delta of the finger distance, emitted for every state: Start always gives 0
        /// because the Do seeds lastDistance before Select runs, and the final Competed is measured
        /// from whatever the shared array still holds; e.g. 200 then 230 emits +30.
        /// </summary>
        public static IObservable<(float deltaDistance, Touch[] touches, State state)> onTwoFingerDeltaDistance
        {
            get
            {
                float lastDistance = 0;
                return onTwoFingerTouch.Do(tuple =>
                    {
                        if (tuple.state == State.Start) lastDistance = Vector2.Distance(tuple.touch[0].position, tuple.touch[1].position);
                    })
                    .Select(tuple =>
                    {
                        var distance = Vector2.Distance(tuple.touch[0].position, tuple.touch[1].position);
                        var deltaDistance = distance - lastDistance;
                        lastDistance = distance;
                        return (deltaDistance, tuple.touch, tuple.state);
                    });
            }
        }

        /// <summary>
        /// Follows one finger: on the first frame with any touch it locks onto Input.touches[0] and
        /// emits Start, then Performance each frame until that fingerId is gone, then one Competed
        /// with a default Touch. The first Performance repeats the Start touch, and other fingers
        /// are ignored.
        /// </summary>
        public static IObservable<(State state, Touch touch)> onOneFingerTouch
        {
            get
            {
                var flowingTouch = new Touch();
                var lastState = State.Competed;

                return Observable.EveryUpdate().Select(_ =>
                {
                    switch (lastState)
                    {
                        case State.Start:
                        {
                            lastState = State.Performance;
                            return ((State state, Touch touch)?)(lastState, flowingTouch);
                        }
                        case State.Performance:
                        {
                            if (Input.touchCount == 0)
                            {
                                lastState = State.Competed;

                                return (lastState, default);
                            }

                            // Following by fingerId keeps the same finger even when an earlier
                            // finger lifts and the indices shift.
                            var findIndex =
                                Array.FindIndex(Input.touches, touch => touch.fingerId == flowingTouch.fingerId);
                            if (findIndex < 0)
                            {
                                lastState = State.Competed;
                                return (lastState, default);
                            }

                            flowingTouch = Input.touches[findIndex];
                            return (lastState, flowingTouch);
                        }
                        case State.Competed:
                        {
                            if (Input.touchCount > 0)
                            {
                                flowingTouch = Input.touches[0];
                                lastState = State.Start;
                                return (lastState, flowingTouch);
                            }

                            // This null is removed by the HasValue filter, so nothing is emitted
                            // while idle.
                            return default;
                        }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }).Where(v => v.HasValue).Select(v => v.Value);
            }
        }

        /// <summary>
        /// Long press that began with exactly one finger on screen: Start with 0, then Performance
        /// carrying the seconds since the previous emission, a per-frame step rather than total
        /// held time, then Competed with 0 when the finger lifts or a second finger lands. Total
        /// hold time is the sum of the values; e.g. emissions at Time.time 1.00, 1.02 and 1.05 give
        /// 0.02 and 0.03.
        /// </summary>
        public static IObservable<(State state, float duration)> onLongTouch
        {
            get
            {
                var lastState = State.Competed;
                var blockThisTouch = false;
                var lastTouchTime = 0f;
                var flowingPosition = new Vector2();

                

                return onOneFingerTouch.Select(tuple =>
                    {
                        switch (lastState)
                        {
                            case State.Competed:
                            {
                                // A press starting while another finger is down, or a source
                                // Performance seen while idle, yields null and never produces a
                                // long touch.
                                if (tuple.state == State.Start && Input.touchCount == 1)
                                {
                                    lastState = State.Start;
                                    blockThisTouch = false;
                                    lastTouchTime = Time.time;
                                    flowingPosition = tuple.touch.position;

                                    return ((State, float)?) (lastState, 0f);
                                }

                                return default;
                            }
                            case State.Start:
                            {
                                // The source always follows Start with Performance, so this step
                                // does not check tuple.state.
                                lastState = State.Performance;
                                var duration = Time.time - lastTouchTime;
                                lastTouchTime = Time.time;
                                return (lastState, duration);
                            }
                            case State.Performance:
                            {
                                if (blockThisTouch || tuple.state == State.Competed || Input.touchCount > 1)
                                {
                                    lastState = State.Competed;
                                    return (lastState, 0f);
                                }

                                var duration = Time.time - lastTouchTime;
                                lastTouchTime = Time.time;
                                return (lastState, duration);

                            }
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    })
                    
                    .Where(v => v.HasValue)
                    .Select(v => v.Value);
            }
        }

        /// <summary>
        /// Emits a tap: the tracked finger's last Touch when it lifts, unless it moved more than
        /// the squared radius from where the press began.
        /// </summary>
        public static IObservable<Touch> onTouchUp
        {
            get
            {
                var blockThisTouch = false;
                var startPosition = new Vector2();
                var touch = new (State, Touch)[2];

                // The checks below treat touch[1] as the newest (state, touch) pair and touch[0]
                // as the one before it; on Competed the newest pair holds a default Touch, so the
                // emitted touch comes from the older slot.
                return onOneFingerTouch
                    .Scan(touch.AsMemory())
                    .Do(tuples =>
                    {
                        var (state2, touch2) = touch[1];
                        var (state1, touch1) = touch[0];
                        switch (state2)
                        {
                            case State.Start:
                            {
                                // Each new press clears the block left by the previous one.
                                blockThisTouch = false;
                                break;
                            }
                            case State.Performance:
                            {
                                // The frame after Start repeats the Start touch, so this records
                                // the press position.
                                if (state1 == State.Start) startPosition = touch1.position;
                                // Once set the block holds for the rest of the press; e.g. from
                                // (100,100) a touch at (115,110) is 325 squared units away and
                                // still taps, at (115,115) it is 450 and blocks.
                                if (!blockThisTouch && ( touch2.position - startPosition).sqrMagnitude > SQROFFSET_ALLOW) blockThisTouch = true;
                                break;
                            }

                            case State.Competed:
                            {
                                break;
                            }
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    })
                    .Where(_ => !blockThisTouch && touch[1].Item1 == State.Competed)
                    .Select(_ => touch[0].Item2);
            }
        }

        /// <summary>
        /// Stamps each tap with wall-clock DateTime.Now and emits the newer tap when it follows the
        /// previous one by less than REALTIMEINVER_ALLOW seconds and lies inside the same squared
        /// radius; buff[1] is read as the newer tap.
        /// </summary>
        public static IObservable<Touch> onDoubleTouchUp
        {
            get
            {
                TimeSpan timeoutspan = TimeSpan.FromSeconds(REALTIMEINVER_ALLOW);

                (Touch touch, DateTime dateTime)[] buff = new (Touch touch, DateTime dateTime)[2];
                return onTouchUp.Select(v=>(v, DateTime.Now)).Scan(buff).Do(_ =>
                    {

                        // Logs the squared distance between the two latest taps on every tap.
                        Log.Debug((buff[1].touch.position - buff[0].touch.position).sqrMagnitude);

                    })
                    .Where(_ => buff[1].dateTime - buff[0].dateTime < timeoutspan && (buff[1].touch.position - buff[0].touch.position).sqrMagnitude < SQROFFSET_ALLOW)
                    .Select(_ => buff[1].touch);
            }
        }

        /// <summary>
        /// Emits once per frame on which the right mouse button, index 1, is released.
        /// </summary>
        public static IObservable<Unit> onMouseRightUp
        {
            get { return Observable.EveryUpdate().Where(_ => Input.GetMouseButtonUp(1)).AsUnitObservable(); }
        }

        /// <summary>
        /// Right-button phases: Start on the press frame, Performance on each following frame, and
        /// one Competed on the frame the button is seen up; idle frames are dropped.
        /// </summary>
        public static IObservable<State> onMouseRight
        {
            get
            {
                var state = State.Competed;
                var dropped = false;
                return Observable.EveryGameObjectUpdate().Do(_ =>
                {
                    switch (state)
                    {
                        case State.Competed:
                        {
                            if (Input.GetMouseButton(1))
                            {
                                state = State.Start;
                                dropped = false;
                            }
                            else
                            {
                                dropped = true;
                            }

                            break;
                        }
                        case State.Start:
                        {
                            // Moves on without reading the button, so even a one-frame click
                            // yields Start, Performance, then Competed on the next frame.
                            state = State.Performance;
                            dropped = false;
                            break;
                        }
                        case State.Performance:
                        {
                            if (!Input.GetMouseButton(1))
                            {
                                state = State.Competed;
                            }

                            dropped = false;
                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }).Where(v=>!dropped).Select(_ => state);
            }
        }

        /// <summary>
        /// Mouse movement since the previous frame in screen pixels; z is dropped by the Vector2
        /// cast.
        /// </summary>
        public static IObservable<Vector2> onMouseDeltaOffset
        {
            get
            {
                var lastPositon = Vector3.zero;
                return Observable.EveryGameObjectUpdate().DoOnSubscribe(() =>
                {
                    // Seeding at subscribe time makes the first delta relative to the mouse
                    // position then, not the origin; e.g. (300,200) then (310,195) emits (10,-5).
                    lastPositon = Input.mousePosition;
                }).Select(_ =>
                {
                    var v =  Input.mousePosition - lastPositon;
                    lastPositon = Input.mousePosition;
                    return (Vector2)v;
                });
            }
        }

        /// <summary>
        /// True when any raycaster of the current EventSystem reports a hit at the point,
        /// defaulting to the mouse position; needs an active EventSystem.
        /// </summary>
        public static bool IsPointerOverUIGameObject(Vector2? inputPos = null)
        {
            if (inputPos is null) inputPos = Input.mousePosition;

            var eventDataCurrentPosition = new PointerEventData(EventSystem.current);

            eventDataCurrentPosition.pressPosition = inputPos.Value;
            eventDataCurrentPosition.position = inputPos.Value;

            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }

        /// <summary>
        /// True only when the point is not over UI and the nearest collected physics hit along the
        /// camera ray, across all layers, is the given collider.
        /// </summary>
        public static bool IsPointInto(Collider collider, Vector2? screenPos = null, Camera camera = null,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Ignore,
            RaycastHit[] hitbuf = null)
        {
            //ui事件生效所有射线不生效
            if (IsPointerOverUIGameObject(screenPos)) return false;
            // The object cast tests only for a real null reference, so a destroyed camera is not
            // replaced by Camera.main; Unity's overloaded == below then rejects it, as it does a
            // missing main camera.
            if ((object)camera == null) camera = Camera.main;
            if (camera == null) 
                throw new ArgumentNullException(nameof(camera));
            var ray = camera.ScreenPointToRay(screenPos ?? Input.mousePosition);

            var rented = false;
            if (hitbuf == null)
            {
                // Rent may return a longer array than requested; a rented one goes back to the
                // pool before returning, while a caller's buffer is left holding the sorted hits.
                hitbuf = ArrayPool<RaycastHit>.Shared.Rent(1);
                rented = true;
            }

            // Only as many hits as fit in hitbuf are collected; sorting by distance puts the
            // closest of them at index 0.
            var hitCount = Physics.RaycastNonAlloc(ray, hitbuf, float.MaxValue, ~0, queryTriggerInteraction);
            Array.Sort(hitbuf, 0, hitCount, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));

            var isMe = hitCount > 0 && hitbuf[0].collider == collider;
            if (rented) ArrayPool<RaycastHit>.Shared.Return(hitbuf);

            return isMe;
        }

       /// <summary>
       /// Copies up to buff.Length current touches in index order and returns the count written;
       /// e.g. a span of 4 with 2 fingers down fills 2 and returns 2, and the default empty span
       /// returns 0.
       /// </summary>
       public static int GetTouches(Span<Touch> buff = default)
       {
           int buffSize = buff.Length;
           if(buffSize == 0) return 0;
           
           buffSize = Math.Min(buffSize, Input.touchCount);
           for (int i = 0; i < buffSize; i++)
           {
               buff[i] = Input.GetTouch(i);
           }

           return buffSize;
       }

       /// <summary>
       /// Strict test, so points exactly 20 units apart are not near.
       /// </summary>
       public static bool IsTouchNear(Vector2 pos1, Vector2 pos2)
       {
           return (pos2 - pos1).sqrMagnitude < SQROFFSET_ALLOW;
       }
       /// <summary>
       /// One shared stream; each subscriber receives Input.touchCount every frame.
       /// </summary>
       public static readonly IObservable<int> onRawTouch = Observable.EveryUpdate().Select(v => Input.touchCount);

        /// <summary>
        /// log4net logger used by onDoubleTouchUp.
        /// </summary>
        public static ILog Log = LogManager.GetLogger(nameof(InputManager));

    }
}
