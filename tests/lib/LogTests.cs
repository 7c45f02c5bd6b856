/*
 * Sets up log4net through Log4UnitySetup and checks where events land. They reach the engine's log
 * by level, a loopback UDP listener as XML, and a rolling file under the persistent data path.
 * Each test restores the handlers, paths and log4net configuration it changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.syrorel.log4unity;
using log4net;
using UnityEngine;
using Xunit;

namespace tests.lib {
	public class LogTests {
		/// <summary>
		/// Records each engine log call, and the lock keeps adds and searches on the list from
		/// interleaving.
		/// </summary>
		sealed class Capture : ILogHandler {
			public readonly System.Collections.Generic.List<(LogType, string)> Items = new System.Collections.Generic.List<(LogType, string)>();
			public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) {
				lock (Items) Items.Add((logType, string.Format(format, args)));
			}
			public void LogException(Exception exception, UnityEngine.Object context) { lock (Items) Items.Add((LogType.Exception, exception.Message)); }
			public LogType? Find(string text) { lock (Items) return Items.Where(i => i.Item2.Contains(text)).Select(i => (LogType?)i.Item1).FirstOrDefault(); }
		}

		/// <summary>
		/// DefaultHandle is set through reflection so the default handler can be pointed at the
		/// capture and later restored.
		/// </summary>
		static readonly System.Reflection.PropertyInfo Default = typeof(Log4UnitySetup).GetProperty(nameof(Log4UnitySetup.DefaultHandle));

		[Fact]
		public void EventsReachTheEngineLogByLevelAndTheUdpListenerAsXml() {
			var original = Debug.unityLogger.logHandler;
			var c = new Capture();
			// The listener binds the appender's port before Setup so no packet is missed. The
			// timeout makes a lost packet fail the test instead of hanging it.
			using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, XMLUdpAppender.Port));
			udp.Client.ReceiveTimeout = 5000;
			try {
				Log4UnitySetup.Setup("127.0.0.1");
				// the engine's log: Debug's handler, and the player's default handler that Setup keeps
				Debug.unityLogger.logHandler = c;
				Default.SetValue(null, c);
				var log = LogManager.GetLogger("tests");
				var id = Guid.NewGuid().ToString("N");
				log.Info("info-" + id);
				log.Warn("warn-" + id);
				log.Error("error-" + id);
				log.Fatal("fatal-" + id);
				Assert.Equal(LogType.Log, c.Find("info-" + id));
				Assert.Equal(LogType.Warning, c.Find("warn-" + id));
				Assert.Equal(LogType.Error, c.Find("error-" + id));
				// Fatal maps to Error in the engine log.
				Assert.Equal(LogType.Error, c.Find("fatal-" + id));
				IPEndPoint from = null;
				string xml;
				// Other events may arrive first, so packets are read until this test's info
				// message turns up.
				do xml = Encoding.UTF8.GetString(udp.Receive(ref from)); while (!xml.Contains("info-" + id));
				Assert.StartsWith("<", xml.TrimStart());
				Assert.Contains("INFO", xml);
			} finally {
				Debug.unityLogger.logHandler = original;
				if (Log4UnitySetup.DefaultHandle == c) Default.SetValue(null, original);
				LogManager.ResetConfiguration();
			}
		}

		[Fact]
		public void RollingFileAppenderWritesUnderPersistentDataPath() {
			var dir = Path.Combine(Path.GetTempPath(), "tests-lib-" + Guid.NewGuid().ToString("N"));
			var old = Application.persistentDataPath;
			Application.persistentDataPath = dir;
			try {
				Log4UnitySetup.Setup("127.0.0.1");
				Log4UnitySetup.AddRollingFileAppender();
				LogManager.GetLogger("tests").Info("to-file");
				// Shutdown flushes and closes the file so it can be read and then deleted.
				LogManager.Shutdown();
				var file = Directory.GetFiles(dir, "*EventsLog.log", SearchOption.AllDirectories).Single();
				// The line holds a number, a bracketed thread, the level and the logger, followed
				// by the message after a dash.
				Assert.Matches(@"^\d+ \[.+\] INFO tests .+ - to-file", File.ReadAllText(file));
			} finally {
				Application.persistentDataPath = old;
				LogManager.ResetConfiguration();
				Directory.Delete(dir, true);
			}
		}
	}
}
