using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.game.network;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using UnityEngine;
using Xunit;

namespace tests.game {
	/// <summary>A fresh host per test, PlayerPrefs in a temp folder; async work is driven on the frame loop from the test thread.</summary>
	public abstract class GameTest : IDisposable {
		protected readonly string Temp = Directory.CreateTempSubdirectory("game-tests").FullName;
		protected readonly CompositeDisposable Owned = new CompositeDisposable();

		protected GameTest() {
			Host.Reset();
			FrameLoop.Bind();
			Application.persistentDataPath = Temp;
		}

		public virtual void Dispose() {
			Owned.Dispose();
			Host.Reset();
			FrameLoop.RunFrame();
			try { Directory.Delete(Temp, true); } catch (IOException) { }
		}

		protected static T Run<T>(UniTask<T> task, float timeout = 10) {
			var a = task.GetAwaiter();
			Assert.True(FrameLoop.RunUntil(() => a.IsCompleted, timeout), "not done in time");
			return a.GetResult();
		}

		protected static void Run(UniTask task, float timeout = 10) {
			var a = task.GetAwaiter();
			Assert.True(FrameLoop.RunUntil(() => a.IsCompleted, timeout), "not done in time");
			a.GetResult();
		}

		/// <summary>A game client connected to a peer of the test's own.</summary>
		protected (GameTcpClient client, Peer peer) Connect() {
			var peer = new Peer();
			var client = new GameTcpClient("127.0.0.1", peer.Port, "test");
			Owned.Add(peer);
			Owned.Add(client);
			Run(client.ConnectAsync(default, 5));
			Assert.True(SpinWait.SpinUntil(() => peer.Accepted, 5000));
			return (client, peer);
		}
	}

	public sealed class CompositeDisposable : IDisposable {
		readonly ConcurrentStack<IDisposable> items = new ConcurrentStack<IDisposable>();
		public void Add(IDisposable d) => items.Push(d);
		public void Dispose() { while (items.TryPop(out var d)) d.Dispose(); }
	}

	/// <summary>The far end of a game connection on 127.0.0.1: reads frames, answers them through Reply, sends frames.</summary>
	public sealed class Peer : IDisposable {
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		volatile TcpClient client;
		public readonly BlockingCollection<NetByteRaw> Received = new BlockingCollection<NetByteRaw>();
		public volatile Func<NetByteRaw, ArraySegment<byte>?> Reply;
		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
		public bool Accepted => client != null;

		public Peer() {
			listener.Start();
			Task.Run(Serve);
		}

		void Serve() {
			try {
				client = listener.AcceptTcpClient();
				var stream = client.GetStream();
				var buf = new MemoryStream();
				var chunk = new byte[4096];
				int n;
				while ((n = stream.Read(chunk)) > 0) {
					buf.Write(chunk, 0, n);
					while (NetByteRaw.TryGetNetByteRaw(new ArraySegment<byte>(buf.GetBuffer(), 0, (int)buf.Length), out var raw, out var rest)) {
						raw = raw.Clone();
						var next = new MemoryStream();
						next.Write(rest);
						buf = next;
						var answer = Reply?.Invoke(raw);
						if (answer != null) stream.Write(answer.Value);
						Received.Add(raw);
					}
				}
			}
			catch (Exception) { }
		}

		public NetByteRaw Next() {
			Assert.True(Received.TryTake(out var raw, 5000), "peer got nothing");
			return raw;
		}

		public void Send(ArraySegment<byte> bytes) => client.GetStream().Write(bytes);

		public static ArraySegment<byte> Answer<T>(NetByteRaw request, T message, ushort error = 0, int sessionDelta = 0) where T : IMessage<T> =>
			new ProtocolContract<T>(NetByteRaw.ProtocolTypeEnum.Response, (ushort)(request.Session + sessionDelta), message, error, request.RawCRC16).ToNetBytes();

		public void Dispose() {
			listener.Stop();
			client?.Close();
		}
	}
}
