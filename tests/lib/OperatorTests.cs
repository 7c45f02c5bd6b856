/*
 * Tests the reactive extension operators built on UniRx. These cover slicing, state reporting,
 * windows, throttles tied to a tick, finally hooks, cancellation-token operators, resubscription,
 * weak observables and frame-loop watchers. Subjects drive each case by hand, and the Cold helper
 * exposes every resubscription as its own subject. FrameLoop advances frames and time for the
 * operators that depend on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using com.syrorel.util;
using UniRx;
using UniRx.InternalUtil;
using UnityEngine;
using Xunit;

#pragma warning disable CS0618
namespace tests.lib {
	public class OperatorTests {
		/// <summary>A cold source: each subscription gets a subject of its own, kept in the list.</summary>
		static IObservable<int> Cold(List<Subject<int>> subjects) =>
			Observable.Create<int>(o => { var s = new Subject<int>(); subjects.Add(s); return s.Subscribe(o); });

		/// <summary>
		/// Counts Dispose calls, so a test can tell a single disposal from a repeated one.
		/// </summary>
		sealed class Counter : IDisposable { public int N; public void Dispose() => N++; }

		[Fact]
		public void SliceStartsASliceAtEachStartValue() {
			var src = new Subject<int>();
			var slices = new List<Rec<int>>();
			// A start value goes into the open slice and also opens the next one. Here 1 comes
			// before any start and is lost, 20 goes into the first slice and opens a second, and
			// completing the source completes both.
			var slice = src.Slice(v => v % 10 == 0);
			slice.Subscribe(inner => { var r = new Rec<int>(); slices.Add(r); inner.Subscribe(r); });
			foreach (var v in new[] { 1, 10, 11, 20 }) src.OnNext(v);
			src.OnCompleted();
			Assert.Equal("10,11,20,C|20,C", string.Join("|", slices));
			var late = new Rec<IObservable<int>>();
			slice.Subscribe(late);
			// A subscriber that arrives after completion only gets the completion.
			Assert.Equal("C", late.ToString());
		}

		[Fact]
		public void SliceLetsGoOfTheSourceWhenAllUnsubscribe() {
			var src = new Subject<int>();
			var d = src.Slice(v => v == 1).Subscribe(inner => inner.Subscribe(_ => { }).Dispose());
			src.OnNext(1);
			d.Dispose();
			// Disposing the outer subscription also releases the source.
			Assert.False(src.HasObservers);
		}

		[Fact]
		public void AsStateObservableReportsStartPerformingAndCompeted() {
			var got = new List<string>();
			var subjects = new List<Subject<int>>();
			var d = Cold(subjects).AsStateObservable(isRepeatableSource: true).Subscribe(t => got.Add($"{t.state}:{t.value}:{t.exception?.Message}"));
			subjects[0].OnNext(1);
			subjects[0].OnNext(2);
			subjects[0].OnError(new Exception("x"));
			subjects[1].OnNext(3);
			subjects[1].OnCompleted();
			// Trace: the first value reports Start and later ones report Performing. An error
			// reports Competed with value 0 and the exception, then the repeatable source is
			// subscribed again, so 3 starts anew.
			Assert.Equal("Start:1:,Performing:2:,Competed:0:x,Start:3:,Competed:0:", string.Join(",", got));
			d.Dispose();
			// Disposal releases the third subscription, which was made after the second one
			// completed.
			Assert.False(subjects[2].HasObservers);

			var done = new Subject<int>();
			done.OnCompleted();
			Exception err = null;
			var thrown = Record.Exception(() => done.AsStateObservable(true).Subscribe(_ => { }, e => err = e));
			// A repeatable source that completes at once would resubscribe forever. The operator
			// reports the loop either by throwing or through OnError.
			Assert.Contains("Unstoppable loop", (thrown ?? err)?.Message);
		}

		[Fact]
		public void ScanEmitsSlidingWindows() {
			var src = new Subject<int>();
			var got = new List<string>();
			src.Scan(3).Subscribe(w => got.Add(string.Join(",", w)));
			var buf = new int[3];
			src.Scan(new Memory<int>(buf)).Subscribe(v => got.Add(v + ":" + string.Join(",", buf)));
			for (var i = 1; i <= 4; i++) src.OnNext(i);
			// Scan(3) emits once it holds three values and then slides by one. The Memory overload
			// fills the caller's buffer and emits the newest value.
			Assert.Equal(new[] { "1,2,3", "3:1,2,3", "2,3,4", "4:2,3,4" }, got);
			// A window of one is refused by both overloads.
			Assert.Throws<ArgumentOutOfRangeException>(() => src.Scan(1));
			Assert.Throws<ArgumentOutOfRangeException>(() => src.Scan(new Memory<int>(new int[1])));
		}

		[Fact]
		public void FirstOrEmptyTakesTheFirstMatchOrJustEnds() {
			var src = new Subject<int>();
			Rec<int> a = new Rec<int>(), b = new Rec<int>();
			src.FirstOrEmpty(v => v > 1).Subscribe(a);
			foreach (var v in new[] { 1, 2, 3 }) src.OnNext(v);
			var empty = new Subject<int>();
			empty.FirstOrEmpty().Subscribe(b);
			empty.OnCompleted();
			// The first match is sent, followed by completion. An empty source just completes, and
			// an error passes straight through.
			Assert.Equal("2,C|C", $"{a}|{b}");
			var failing = new Subject<int>();
			var c = new Rec<int>();
			failing.FirstOrEmpty().Subscribe(c);
			failing.OnError(new Exception("x"));
			Assert.Equal("E:x", c.ToString());
		}

		[Fact]
		public void BuffUntilCompeteEmitsAllValuesOnCompletionAndWrapsErrors() {
			var src = new Subject<int>();
			var got = new List<string>();
			src.BuffUntilCompete().Subscribe(l => got.Add(string.Join(",", l)), () => got.Add("C"));
			src.OnNext(1);
			src.OnNext(2);
			Assert.Empty(got);
			src.OnCompleted();
			Assert.Equal(new[] { "1,2", "C" }, got);

			var failing = new Subject<int>();
			Exception err = null;
			failing.BuffUntilCompete().Subscribe(_ => got.Add("value"), e => err = e);
			failing.OnNext(1);
			failing.OnError(new Exception("inner"));
			// The error is wrapped: the outer message names the calling method, and the inner
			// exception is the source's error. No list is emitted.
			Assert.Equal("inner", err.InnerException.Message);
			Assert.Contains(nameof(BuffUntilCompeteEmitsAllValuesOnCompletionAndWrapsErrors), err.Message);
			Assert.Equal(2, got.Count);
		}

		[Fact]
		public void TimeScanKeepsTheValuesOfTheLastPeriod() {
			FrameLoop.RunFrame();
			var src = new Subject<int>();
			var got = new List<string>();
			src.TimeScan(0.05f).Subscribe(q => got.Add(string.Join(",", q)));
			src.OnNext(1);
			src.OnNext(2);
			var t0 = Time.time;
			Assert.True(FrameLoop.RunUntil(() => Time.time > t0 + 0.06f, 5));
			src.OnNext(3);
			src.OnNext(4);
			// After 0.06 s, values 1 and 2 have fallen out of the 0.05 s period, so each emission
			// holds only the later values.
			Assert.Equal(new[] { "3", "3,4" }, got);
			Assert.Throws<ArgumentOutOfRangeException>(() => src.TimeScan(0));
		}

		[Fact]
		public void ThrottleWithTimeoutPassesValuesOnlySoonAfterATick() {
			FrameLoop.RunFrame();
			var src = new Subject<int>();
			var tick = new Subject<Unit>();
			var cts = new CancellationTokenSource();
			var r = new Rec<int>();
			src.ThrottleWithTimeout(tick, TimeSpan.FromSeconds(0.1), competeToken: cts.Token).Subscribe(r);
			src.OnNext(1);
			tick.OnNext(Unit.Default);
			src.OnNext(2);
			var t0 = Time.time;
			Assert.True(FrameLoop.RunUntil(() => Time.time > t0 + 0.15f, 5));
			src.OnNext(3);
			tick.OnNext(Unit.Default);
			src.OnNext(4);
			cts.Cancel();
			src.OnNext(5);
			// Trace: 1, which comes before any tick, and 3, which comes after the 0.15 s wait, are
			// dropped. 2 and 4, which come just after a tick, pass. Cancelling completes the
			// stream and releases the tick.
			Assert.Equal("2,4,C", r.ToString());
			Assert.False(tick.HasObservers);
		}

		[Fact]
		public void ThrottleWithFrameOutNeedsQuietFrames() {
			var src = new Subject<int>();
			var tick = new Subject<Unit>();
			var cts = new CancellationTokenSource();
			var r = new Rec<int>();
			src.ThrottleWithFrameOut(tick, 2, cancelToken: cts.Token).Subscribe(r);
			src.OnNext(1);
			FrameLoop.RunFrames(3);
			src.OnNext(2);
			src.OnNext(3);
			FrameLoop.RunFrames(3);
			tick.OnNext(Unit.Default);
			src.OnNext(4);
			FrameLoop.RunFrames(3);
			src.OnNext(5);
			cts.Cancel();
			// As traced here, a value passes only after two quiet frames since the subscription,
			// the last value or the last tick, so 1, 3 and 4 are dropped. Cancelling ends the
			// stream with an error rather than a completion.
			Assert.Equal("2,5,E:The operation was canceled.", r.ToString());
			Assert.False(tick.HasObservers);
		}

		[Fact]
		public void DoOnFinallyRunsOnceOnCompletionErrorOrDispose() {
			var ends = new Action<Subject<int>, IDisposable>[] { (s, d) => s.OnCompleted(), (s, d) => s.OnError(new Exception()), (s, d) => d.Dispose() };
			foreach (var end in ends) {
				var s = new Subject<int>();
				var n = 0;
				var d = s.DoOnFinally(() => n++).Subscribe(_ => { }, _ => { }, () => { });
				s.OnNext(1);
				Assert.Equal(0, n);
				end(s, d);
				d.Dispose();
				// The later Dispose, after the ending call, does not run the action again.
				Assert.Equal(1, n);
			}
			var runs = 0;
			var again = new Subject<int>().DoOnFinally(() => runs++);
			again.Subscribe(_ => { }).Dispose();
			again.Subscribe(_ => { }).Dispose();
			// Each subscription runs the action once.
			Assert.Equal(2, runs);
		}

		[Fact]
		public void TokenOperatorsActOnCancellation() {
			string Run(Func<IObservable<int>, CancellationToken, IObservable<int>> op, bool cancelled = false) {
				var s = new Subject<int>();
				var cts = new CancellationTokenSource();
				if (cancelled) cts.Cancel();
				var r = new Rec<int>();
				op(s, cts.Token).Subscribe(r);
				s.OnNext(1);
				cts.Cancel();
				s.OnNext(2);
				return r.ToString();
			}
			Assert.Equal("1,C", Run((s, t) => s.AddOnCompetedToken(t)));
			Assert.Equal("1,E:The operation was canceled.", Run((s, t) => s.AddOnErrorToken(t)));
			Assert.Equal("1", Run((s, t) => s.AddUnsubscribeToken(t)));
			// AddOnNextToken emits the factory's 9 on cancel and keeps forwarding values
			// afterwards.
			Assert.Equal("1,9,2", Run((s, t) => s.AddOnNextToken(t, () => 9)));
			// A token cancelled before subscribing completes the stream at once, so 1 never
			// arrives.
			Assert.Equal("C", Run((s, t) => s.AddOnCompetedToken(t), cancelled: true));
			var src = new Subject<int>();
			// The default token can never be cancelled, so the source itself is returned.
			Assert.Same(src, src.AddToken(default, (o, d) => { }));
		}

		[Fact]
		public void ResubscribeSubscribesAgainAfterCompletionOrError() {
			var subjects = new List<Subject<int>>();
			var r = new Rec<int>();
			Cold(subjects).Resubscribe().Subscribe(r);
			subjects[0].OnNext(1);
			subjects[0].OnCompleted();
			subjects[1].OnNext(2);
			subjects[1].OnError(new Exception("x"));
			subjects[2].OnNext(3);
			// Completions and errors are forwarded, and each one leads to a fresh subscription.
			Assert.Equal("1,C,2,E:x,3", r.ToString());
			Assert.False(subjects[0].HasObservers || subjects[1].HasObservers);
		}

		[Fact]
		public void ResubscribeSubscriptionCanBeDisposed() {
			var subjects = new List<Subject<int>>();
			var r = new Rec<int>();
			var d = Cold(subjects).Resubscribe().Subscribe(r);
			subjects[0].OnCompleted();
			d.Dispose();
			subjects[1].OnNext(1);
			// Disposing after the first completion releases the new subscription, so later values
			// are lost.
			Assert.Equal("C", r.ToString());
		}

		[Fact]
		public void SubscribeAsDelegateObserverNeedsAHandler() {
			var s = new Subject<int>();
			var log = "";
			s.SubscribeAsDelegateObserver(v => log += v, () => log += "C");
			s.OnNext(1);
			s.OnCompleted();
			Assert.Equal("1C", log);
			// Subscribing with no handler at all throws.
			Assert.Throws<Exception>(() => s.SubscribeAsDelegateObserver<int>());
		}

		[Fact]
		public void AddToDisposesOnCancelOnlyOnce() {
			var a = new Counter();
			var cts = new CancellationTokenSource();
			var d = a.AddTo(cts.Token);
			cts.Cancel();
			Assert.Equal(1, a.N);
			var b = new Counter();
			var cts2 = new CancellationTokenSource();
			b.AddTo(cts2).Dispose();
			cts2.Cancel();
			// Cancelling disposes a once. b ends up disposed exactly once, even though both its
			// handle's Dispose and the cancel come after AddTo.
			Assert.Equal(1, b.N);
		}

		class Notifier : INotifyPropertyChanged {
			public event PropertyChangedEventHandler PropertyChanged;
			public bool Watched => PropertyChanged != null;
			public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// NoInlining keeps the subscription in its own frame, so nothing on this test's stack
		/// holds it when the collector runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void SubscribeAndForget(Notifier n) => n.AsINotifyPropertyChangedWeakObservable().Subscribe(new Rec<(object, PropertyChangedEventArgs)>());

		[Fact]
		public void PropertyChangedObservableGivesNamesAndLetsGo() {
			var n = new Notifier();
			var names = new List<string>();
			var d = n.AsINotifyPropertyChangedPropertyWeakObservableSelectedName().Subscribe(names.Add);
			n.Raise("A");
			d.Dispose();
			n.Raise("B");
			Assert.Equal(new[] { "A" }, names);
			// Disposal removes the PropertyChanged handler.
			Assert.False(n.Watched);

			SubscribeAndForget(n);
			Assert.True(n.Watched);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			n.Raise("C");
			// Once the subscriber is collected, the next raise detaches the handler.
			Assert.False(n.Watched);
		}

		[Fact]
		public void TokenObservableFiresOnCancel() {
			string Run(bool dispose, bool early) {
				var cts = new CancellationTokenSource();
				if (early) cts.Cancel();
				var r = new Rec<Unit>();
				var d = cts.Token.AsTokenWeakObservable().Subscribe(r);
				if (dispose) d.Dispose();
				cts.Cancel();
				return r.ToString();
			}
			Assert.Equal("(),C", Run(false, false));
			Assert.Equal("(),C", Run(false, true));
			// A cancel sends one Unit and then completes, which happens at once when the token is
			// already cancelled. Nothing is sent after disposal.
			Assert.Equal("", Run(true, false));
		}

		[Fact]
		public void WatchEveryUpdateEmitsChangesOnTheFrameLoop() {
			float f = 1f;
			int i = 0;
			var got = new List<string>();
			var subs = new[] {
				RxUtil.WatchEveryUpdate(() => f, 0.001f).Subscribe(v => got.Add("f" + v)),
				RxUtil.WatchEveryUpdate(() => i).Subscribe(v => got.Add("i" + v)),
				RxUtil.WatchEveryUpdate(() => i * 10, (a, b) => a == b).Subscribe(v => got.Add("g" + v)),
			};
			FrameLoop.RunFrames(2);
			f = 1.0005f;
			FrameLoop.RunFrame();
			f = 1.002f;
			i = 3;
			FrameLoop.RunFrames(2);
			foreach (var s in subs) s.Dispose();
			i = 4;
			FrameLoop.RunFrame();
			// Trace: initial values are not emitted. The float's 0.0005 change is below its 0.001
			// threshold while the change to 1.002 is not, i and i*10 report 3 and 30, and after
			// disposal 4 is missed.
			Assert.Equal(new[] { "f1.002", "i3", "g30" }, got);
		}

		[Fact]
		public void MainThreadObserverDeliversOnTheFrameLoopThread() {
			// Binding makes this test thread the frame-loop thread.
			FrameLoop.Bind();
			Thread seen = null;
			var o = Observer.Create<int>(v => seen = Thread.CurrentThread).AsMainThreadObserver();
			Task.Run(() => o.OnNext(1)).Wait();
			// A value sent from a pool thread waits for a frame and is then delivered here.
			Assert.True(FrameLoop.RunUntil(() => seen != null, 5));
			Assert.Same(Thread.CurrentThread, seen);
			seen = null;
			o.OnNext(2);
			// On the loop thread, delivery is immediate, without running a frame.
			Assert.Same(Thread.CurrentThread, seen);
			// The empty observer is returned unwrapped.
			Assert.Same(EmptyObserver<int>.Instance, EmptyObserver<int>.Instance.AsMainThreadObserver());
		}
	}
}
