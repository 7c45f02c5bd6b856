/*
 * Tests Session and TcpClientEx3 against a loopback TcpListener on a port the OS chooses. Each
 * test accepts one connection and then stops listening. Ends subscribes to the read or send
 * observable, collecting bytes and recording how the stream ended. Because that work happens off
 * the test thread, every check polls with Wait.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalvaZo.syrorel.util.Runtime.toolkit;
using com.syrorel.toolkit;
using UniRx;
using Xunit;

namespace tests.lib {
	public class SessionTests {
		/// <summary>
		/// SpinUntil gives up after five seconds and returns false, so a stuck session fails the
		/// assertion instead of hanging the test.
		/// </summary>
		static bool Wait(Func<bool> condition) => SpinWait.SpinUntil(condition, 5000);

		static TcpListener Listen() {
			// Port 0 lets the OS choose a free port, and PortOf reads it back.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			return l;
		}
		static int PortOf(TcpListener l) => ((IPEndPoint)l.LocalEndpoint).Port;

		static byte[] ReadExactly(TcpClient peer, int n) {
			var buf = new byte[n];
			peer.ReceiveTimeout = 5000;
			// ReadExactly keeps reading until n bytes arrive, and the receive timeout limits how
			// long it blocks.
			peer.GetStream().ReadExactly(buf, 0, n);
			return buf;
		}

		class Ends {
			public readonly List<byte> Bytes = new List<byte>();
			public volatile string End = "";
			public Ends(IObservable<ArraySegment<byte>> o) =>
				o.Subscribe(s => { lock (Bytes) Bytes.AddRange(s); }, e => End = "E:" + e.GetType().Name, () => End = "C");
			public int Length { get { lock (Bytes) return Bytes.Count; } }
		}

		[Fact]
		public void SessionConnectsSendsAndReceives() {
			var l = Listen();
			var s = new Session();
			var read = new Ends(s.onReadObservable);
			var sent = new Ends(s.onSendObservable);
			s.Connect("127.0.0.1", PortOf(l));
			using var peer = l.AcceptTcpClient();
			l.Stop();
			Assert.True(Wait(() => s.State == Session.StateEnum.Connected));
			// Offset 1 and count 3 send only 1, 2 and 3, and the send observable reports those 3
			// bytes.
			s.Send(new ArraySegment<byte>(new byte[] { 0, 1, 2, 3 }, 1, 3));
			Assert.Equal(new byte[] { 1, 2, 3 }, ReadExactly(peer, 3));
			Assert.True(Wait(() => sent.Length == 3));
			peer.GetStream().Write(new byte[] { 9, 8 });
			Assert.True(Wait(() => read.Length == 2));
			Assert.Equal(new byte[] { 9, 8 }, read.Bytes);
		}

		[Fact]
		public void SessionEndsWhenThePeerCloses() {
			var l = Listen();
			var s = new Session();
			var read = new Ends(s.onReadObservable);
			s.Connect("127.0.0.1", PortOf(l));
			using var peer = l.AcceptTcpClient();
			l.Stop();
			Assert.True(Wait(() => s.State == Session.StateEnum.Connected));
			// Half-closing the peer's send side ends the session's reading. The session completes,
			// becomes Dead and closes its socket, so the peer's Receive returns 0.
			peer.Client.Shutdown(SocketShutdown.Send);
			Assert.True(Wait(() => read.End == "C"));
			Assert.Equal(Session.StateEnum.Dead, s.State);
			peer.ReceiveTimeout = 5000;
			Assert.Equal(0, peer.Client.Receive(new byte[1]));
		}

		[Fact]
		public void DisposeEndsTheSessionAndClosesTheSocket() {
			var l = Listen();
			var s = new Session();
			var read = new Ends(s.onReadObservable);
			s.Connect("127.0.0.1", PortOf(l), nickName: "t");
			using var peer = l.AcceptTcpClient();
			l.Stop();
			Assert.True(Wait(() => s.State == Session.StateEnum.Connected));
			// Dispose alone completes the read stream and closes the socket, which the peer sees
			// as a zero-byte read.
			s.Dispose();
			Assert.True(Wait(() => read.End == "C"));
			Assert.Equal(Session.StateEnum.Dead, s.State);
			peer.ReceiveTimeout = 5000;
			Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
		}

		[Fact]
		public void ConnectTimesOutWhenNobodyListens() {
			var l = Listen();
			var port = PortOf(l);
			l.Stop();
			var s = new Session();
			var read = new Ends(s.onReadObservable);
			var sent = new Ends(s.onSendObservable);
			// The port came from a listener that is already stopped, so nothing accepts there.
			// After the 200 ms timeout both observables fail with TimeoutException.
			s.Connect("127.0.0.1", port, connectTimeout: 200);
			Assert.True(Wait(() => read.End != "" && sent.End != ""));
			Assert.Equal("E:TimeoutException|E:TimeoutException", read.End + "|" + sent.End);
			Assert.Equal(Session.StateEnum.Dead, s.State);
			// Once Dead, the session refuses Connect, and an empty segment passed to Send throws
			// ArgumentException.
			Assert.Throws<Exception>(() => s.Connect("127.0.0.1", port));
			Assert.Throws<ArgumentException>(() => s.Send(new ArraySegment<byte>(new byte[0])));
		}

		[Fact]
		public void TcpClientEx3SendsAndReceivesOverItsSession() {
			var l = Listen();
			using var c = new TcpClientEx3("127.0.0.1", PortOf(l));
			var read = new Ends(c.onReadObservable);
			// Sending before BeginConnect throws.
			Assert.Throws<Exception>(() => c.Send(new ArraySegment<byte>(new byte[] { 1 })));
			c.BeginConnect();
			using var peer = l.AcceptTcpClient();
			l.Stop();
			Assert.True(Wait(() => c.State == TcpClientEx3.StateEnum.Connected));
			c.Send(new ArraySegment<byte>(new byte[] { 4, 5 }));
			Assert.Equal(new byte[] { 4, 5 }, ReadExactly(peer, 2));
			peer.GetStream().Write(new byte[] { 7 });
			Assert.True(Wait(() => read.Length == 1));
			c.Disconnect();
			// Disconnect sets the state at once, with no waiting.
			Assert.Equal(TcpClientEx3.StateEnum.Disconnect, c.State);
		}
	}
}
