// Stand-in for the Unity player's frame loop: the host (example, tests) drives it. Not Unity's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The player's main loop. The thread that runs frames is the main thread; it gets a
    /// SynchronizationContext whose posted work runs on the next frame. Phases run in Unity's order.
    /// </summary>
    public static class FrameLoop
    {
        public static Thread MainThread { get; private set; }
        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        /// <summary>Phases of one frame, in order. Each handler's exception is logged and the loop goes on.</summary>
        public static readonly FramePhase FixedUpdate = new FramePhase(), Update = new FramePhase(),
            AfterUpdate = new FramePhase(), LateUpdate = new FramePhase(), EndOfFrame = new FramePhase(),
            AfterFrame = new FramePhase();

        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameStart = -1;

        public static double RealTime => clock.Elapsed.TotalSeconds;

        /// <summary>Runs the action on the main thread at the next frame.</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Makes the calling thread the main thread and installs the frame loop's SynchronizationContext.</summary>
        public static void Bind()
        {
            if (MainThread == Thread.CurrentThread && SynchronizationContext.Current is FrameLoopSynchronizationContext) return;
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new FrameLoopSynchronizationContext());
        }

        /// <summary>Runs one frame, paced to Application.targetFrameRate when it is above 0.</summary>
        public static void RunFrame()
        {
            Bind();
            var rate = Application.targetFrameRate;
            if (rate > 0 && lastFrameStart >= 0)
            {
                var wait = lastFrameStart + 1.0 / rate - RealTime;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            var now = RealTime;
            Time.Advance(lastFrameStart < 0 ? 0 : (float)(now - lastFrameStart), (float)now);
            lastFrameStart = now;
            var count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out var action); i++) Invoke(action);
            FixedUpdate.Run();
            Update.Run();
            AfterUpdate.Run();
            LateUpdate.Run();
            EndOfFrame.Run();
            AfterFrame.Run();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        /// <summary>Runs frames until the condition holds (true) or the timeout passes (false).</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10)
        {
            var end = RealTime + timeoutSeconds;
            while (!condition())
            {
                if (RealTime > end) return false;
                RunFrame();
            }
            return true;
        }

        public static void RunFor(float seconds)
        {
            var end = RealTime + seconds;
            while (RealTime < end) RunFrame();
        }

        internal static void Invoke(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>One phase of the frame: handlers added or removed during a run take effect at the next run.</summary>
    public sealed class FramePhase
    {
        readonly List<Action> handlers = new List<Action>();
        readonly object gate = new object();

        public IDisposable Add(Action handler)
        {
            lock (gate) handlers.Add(handler);
            return new Remover(this, handler);
        }

        public void Remove(Action handler)
        {
            lock (gate) handlers.Remove(handler);
        }

        internal void Run()
        {
            Action[] snapshot;
            lock (gate) snapshot = handlers.ToArray();
            foreach (var h in snapshot) FrameLoop.Invoke(h);
        }

        sealed class Remover : IDisposable
        {
            FramePhase phase; readonly Action handler;
            public Remover(FramePhase phase, Action handler) { this.phase = phase; this.handler = handler; }
            public void Dispose() { phase?.Remove(handler); phase = null; }
        }
    }

    /// <summary>Posted work runs on the next frame; Send on the main thread runs at once, elsewhere waits for the frame.</summary>
    public sealed class FrameLoopSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => FrameLoop.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (FrameLoop.IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            FrameLoop.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
