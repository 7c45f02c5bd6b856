// Stand-in for UniRx's MainThreadDispatcher: work for the main thread goes through the frame loop.
using System;
using UnityEngine;

namespace UniRx
{
    public static class MainThreadDispatcher
    {
        /// <summary>The calling thread becomes the frame loop's main thread.</summary>
        public static void Initialize() => FrameLoop.Bind();

        public static bool IsInMainThread => FrameLoop.IsMainThread;

        /// <summary>Runs the action at the next frame.</summary>
        public static void Post(Action<object> action, object state) => FrameLoop.Post(() => action(state));

        /// <summary>On the main thread runs the action at once; elsewhere it runs at the next frame.</summary>
        public static void Send(Action<object> action, object state)
        {
            if (FrameLoop.IsMainThread) action(state);
            else Post(action, state);
        }
    }
}
