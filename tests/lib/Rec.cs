/*
 * Test helpers used across the test files. Rec turns every notification an observer gets into a
 * string, so one joined string can be compared. Thrower throws from each of its three callbacks.
 * MemLog builds a separate log4net repository with an in-memory appender, so a test can count the
 * errors it caused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;

namespace tests.lib {
	/// <summary>Records what an observer is told, as "1", "C" and "E:message".</summary>
	public class Rec<T> : IObserver<T> {
		public readonly List<string> Items = new List<string>();
		public Action<T> OnNextHook;
		/// <summary>
		/// Entries are joined with commas, so one value followed by completion reads "1,C".
		/// </summary>
		public override string ToString() => string.Join(",", Items);
		/// <summary>
		/// The value is recorded before OnNextHook runs, so a hook that subscribes or unsubscribes
		/// during delivery still sees its own value logged.
		/// </summary>
		public void OnNext(T value) { Items.Add(Convert.ToString(value)); OnNextHook?.Invoke(value); }
		public void OnError(Exception error) => Items.Add("E:" + error.Message);
		public void OnCompleted() => Items.Add("C");
	}

	public class Thrower<T> : IObserver<T> {
		public void OnNext(T value) => throw new InvalidOperationException("boom");
		public void OnError(Exception error) => throw new InvalidOperationException("boom");
		public void OnCompleted() => throw new InvalidOperationException("boom");
	}

	/// <summary>A logger of its own repository whose events are kept in memory.</summary>
	public static class MemLog {
		static int n;
		public static (ILog log, MemoryAppender mem) Create() {
			// The counter and the Guid give each call a repository name of its own, so events from
			// one test never reach another test's appender.
			var repo = LogManager.CreateRepository("tests-" + ++n + "-" + Guid.NewGuid());
			var mem = new MemoryAppender();
			BasicConfigurator.Configure(repo, mem);
			return (LogManager.GetLogger(repo.Name, "test"), mem);
		}
		public static int Errors(this MemoryAppender mem) => mem.GetEvents().Count(e => e.Level == log4net.Core.Level.Error);
	}
}
