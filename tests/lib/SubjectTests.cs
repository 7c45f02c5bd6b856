/*
 * Runs the subject variants through shared scenarios. Make builds one by name, optionally with a
 * log4net logger, and Sub and Next drive it as an observable and an observer. Rec recorders turn
 * what each observer saw into strings, so each InlineData row reads as that variant's expected
 * behaviour. The scenarios cover late subscribers, subscription changes during delivery,
 * unsubscribing in a terminal handler and throwing observers with and without a log. Separate
 * facts cover Reset on the recyclable variants and the lifetime of CatchedMicroObservable.
 */
using System;
using com.syrorel.toolkit;
using com.syrorel.toolkit.rx;
using log4net;
using syrorel.util.rx;
using UniRx;
using Xunit;

#pragma warning disable CS0618
namespace tests.lib {
	public class SubjectTests {
		static object Make(string kind, ILog log = null) => kind switch {
			"NoInterrupt" => new NoInterruptSubject<int> { Log = log },
			"Undead" => new NoInterruptUndeadSubject<int> { Log = log },
			"Unclear" => new NoInterruptUnclearSubject<int> { Log = log },
			"NoState" => new NoStateSubject<int>(),
			"Recyclable" => new RecyclableSubject<int>(),
			"RecyclableDelegate" => new RecyclableDelegateSubject<int>(),
			"Catched" => new CatchedMicroObservable<int> { Log = log },
			_ => throw new ArgumentException(kind)
		};
		static IDisposable Sub(object s, IObserver<int> o) => ((IObservable<int>)s).Subscribe(o);
		static void Next(object s, int v) {
			// A CatchedMicroObservable is fed through its own OnNext; every other variant is used
			// as an IObserver<int>.
			if (s is CatchedMicroObservable<int> c) c.OnNext(v); else ((IObserver<int>)s).OnNext(v);
		}

		// a subscribes, 1, terminal, b subscribes late, 2, terminal again; N/T mark ObjectDisposedException
		[Theory]
		[InlineData("NoInterrupt", "1,T|T|NT")]
		[InlineData("Undead", "1,T|2,T|")]
		[InlineData("Unclear", "1,T,2,T|2,T|")]
		[InlineData("NoState", "1,T,2,T|2,T|")]
		[InlineData("Recyclable", "1,T|T|")]
		[InlineData("RecyclableDelegate", "1,T|T|")]
		public void TerminalEventsAndLateSubscribers(string kind, string expected) {
			// Each case runs once ending with completion and once ending with an error. The
			// replacements below map both to "T", so one expected string covers both runs.
			foreach (var error in new[] { false, true }) {
				var s = (IObserver<int>)Make(kind);
				var a = new Rec<int>();
				var b = new Rec<int>();
				void Terminal() { if (error) s.OnError(new Exception("bad")); else s.OnCompleted(); }
				Sub(s, a);
				s.OnNext(1);
				Terminal();
				Sub(s, b);
				var thrown = "";
				try { s.OnNext(2); } catch (ObjectDisposedException) { thrown += "N"; }
				try { Terminal(); } catch (ObjectDisposedException) { thrown += "T"; }
				// The expected string is a, b and thrown, separated by "|". For NoInterrupt,
				// "1,T|T|NT" means a saw 1 and the end, late b got only the end, and both later
				// calls threw ObjectDisposedException. For Undead, late b still gets 2 and the end
				// without throwing.
				Assert.Equal(expected, $"{a}|{b}|{thrown}".Replace("E:bad", "T").Replace("C", "T"));
			}
		}

		[Theory]
		[InlineData("NoInterrupt")]
		[InlineData("Undead")]
		[InlineData("Unclear")]
		[InlineData("NoState")]
		[InlineData("Recyclable")]
		[InlineData("RecyclableDelegate")]
		[InlineData("Catched")]
		public void SubscribingOrUnsubscribingDuringNotificationTakesEffectNextTime(string kind) {
			var s = Make(kind);
			Rec<int> a = new Rec<int>(), b = new Rec<int>(), c = new Rec<int>();
			IDisposable ub = null;
			// While value 1 is being delivered, a unsubscribes b and subscribes c. The result
			// "1,2|1|2" shows that b still got 1 and c first saw 2.
			a.OnNextHook = v => { if (v == 1) { ub.Dispose(); Sub(s, c); } };
			Sub(s, a);
			ub = Sub(s, b);
			Next(s, 1);
			Next(s, 2);
			Assert.Equal("1,2|1|2", $"{a}|{b}|{c}");
		}

		[Theory]
		[InlineData("NoInterrupt")]
		[InlineData("Undead")]
		[InlineData("Unclear")]
		[InlineData("NoState")]
		[InlineData("Recyclable")]
		[InlineData("RecyclableDelegate")]
		public void UnsubscribingInCompletionHandlerStillCompletesTheOthers(string kind) {
			foreach (var error in new[] { false, true }) {
				var s = (IObserver<int>)Make(kind);
				IDisposable ua = null;
				// a disposes its own subscription inside its terminal handler, and b must still
				// get the terminal event.
				var a = Observer.Create<int>(_ => { }, _ => ua.Dispose(), () => ua.Dispose());
				var b = new Rec<int>();
				ua = Sub(s, a);
				Sub(s, b);
				if (error) s.OnError(new Exception("x")); else s.OnCompleted();
				Assert.Equal(error ? "E:x" : "C", b.ToString());
			}
		}

		[Fact]
		public void NoStateSubjectTakesAValueSentFromAHandler() {
			var s = new NoStateSubject<int>();
			Rec<int> a = new Rec<int>(), c = new Rec<int>();
			// While value 1 is being delivered, a subscribes c and sends 2. a gets 1, 2 and 3, but
			// c sees only 3, so the nested 2 doesn't reach c.
			a.OnNextHook = v => { if (v == 1) { s.Subscribe(c); s.OnNext(2); } };
			s.Subscribe(a);
			s.OnNext(1);
			s.OnNext(3);
			Assert.Equal("1,2,3|3", $"{a}|{c}");
		}

		[Theory]
		[InlineData("NoInterrupt")]
		[InlineData("Undead")]
		[InlineData("Unclear")]
		[InlineData("Catched")]
		public void ThrowingObserverIsLoggedWithLogAndStopsDeliveryWithout(string kind) {
			var (log, mem) = MemLog.Create();
			var s = Make(kind, log);
			var rec = new Rec<int>();
			Sub(s, new Thrower<int>());
			Sub(s, rec);
			Next(s, 1);
			// With a log, each exception from Thrower is logged and delivery goes on. rec gets 1
			// and completion, and two errors are logged. Catched is tested with OnNext only, so it
			// logs one error.
			if (kind != "Catched") ((IObserver<int>)s).OnCompleted();
			Assert.Equal(kind == "Catched" ? "1" : "1,C", rec.ToString());
			Assert.Equal(kind == "Catched" ? 1 : 2, mem.Errors());

			s = Make(kind);
			rec = new Rec<int>();
			Sub(s, new Thrower<int>());
			Sub(s, rec);
			// Without a log, the exception from Thrower leaves Next, and rec, subscribed after it,
			// gets nothing.
			Assert.Throws<InvalidOperationException>(() => Next(s, 1));
			Assert.Equal("", rec.ToString());
		}

		[Fact]
		public void RecyclableSubjectResetCompletesOldSubscribersAndStartsOver() {
			var s = new RecyclableSubject<int>();
			var a = new Rec<int>();
			var resets = 0;
			s.onReseted += () => resets++;
			var oldSub = s.Subscribe(a);
			s.OnNext(1);
			// Reset completes the old subscriber. a then subscribes again, and disposing the old
			// subscription doesn't remove the new one, so 2 still arrives.
			s.Reset();
			s.Subscribe(a);
			oldSub.Dispose();
			s.OnNext(2);
			Assert.Equal("1,C,2", a.ToString());
			Assert.Equal(1, resets);
		}

		[Fact]
		public void RecyclableDelegateSubjectRunsItsActions() {
			var log = "";
			RecyclableDelegateSubject<int> reseted = null;
			// The actions replace normal delivery: each value is multiplied by 10, an error
			// becomes −1 and completion becomes −2. onSubscribeAction wraps subscribing and has to
			// call subscribe itself.
			var s = new RecyclableDelegateSubject<int>(
				onNextAction: (v, o) => o.OnNext(v * 10),
				onErrorAction: (e, o) => o.OnNext(-1),
				onCompeteAction: o => o.OnNext(-2),
				onSubscribeAction: (o, subscribe) => { log += "sub;"; subscribe(o); });
			s.onReseted += x => reseted = x;
			var a = new Rec<int>();
			var ua = s.Subscribe(a);
			s.OnNext(2);
			s.OnError(new Exception());
			Assert.Equal("20,-1", a.ToString());
			Assert.Equal("sub;", log);
			s.Reset();
			Assert.Same(s, reseted);
			var b = new Rec<int>();
			s.Subscribe(b);
			s.OnNext(3);
			s.OnCompleted();
			Assert.Equal("30,-2", b.ToString());
			// After Reset, a subscriber from before gets nothing more, and onReseted received the
			// subject itself.
			Assert.Equal("20,-1", a.ToString());
		}

		[Fact]
		public void CatchedMicroObservableCompletesItsSubscribersAndRefusesUseAfterDispose() {
			var s = new CatchedMicroObservable<int>();
			var a = new Rec<int>();
			var sub = s.Subscribe(a);
			s.OnNext(1);
			s.OnCompleted();
			var late = new Rec<int>();
			s.Subscribe(late);
			s.OnNext(5);
			// After OnCompleted, a late subscriber is still accepted and gets 5, while a was
			// completed and received nothing after that.
			Assert.Equal("1,C|5", $"{a}|{late}");
			s.Dispose();
			// After Dispose, OnNext and Subscribe throw ObjectDisposedException.
			Assert.Throws<ObjectDisposedException>(() => s.OnNext(1));
			Assert.Throws<ObjectDisposedException>(() => s.Subscribe(new Rec<int>()));
			sub.Dispose();
		}

		[Fact]
		public void CatchedMicroObservableCompletesSubscriberThatHasSeenNoValue() {
			var s = new CatchedMicroObservable<int>();
			var a = new Rec<int>();
			s.Subscribe(a);
			s.OnCompleted();
			// A subscriber that received no values is still completed.
			Assert.Equal("C", a.ToString());
		}
	}
}
