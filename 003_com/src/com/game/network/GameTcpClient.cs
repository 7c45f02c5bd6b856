/*
 * Turns a raw TCP byte stream into framed NetByteRaw packets and matches outgoing requests to
 * their replies. Bytes read by TcpClientEx3 are buffered in a locked MemoryStream, and a per-frame
 * Unity update loop takes at most one complete frame from it and publishes it on
 * onReceiveRawObservable. Request, RequestAsync, ListenToRequest and Response all subscribe to
 * that stream and filter by session, CRC16 of the message type name and packet direction.
 * Cancelling DisposalTokenSource is the single shutdown path: it tears down every internal
 * subscription through onDisposingObservable and then completes the receive stream so pending
 * listeners hear about it.
 */
#region

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using com.syrorel.toolkit;
using com.syrorel.util;
using Cysharp.Threading.Tasks;
using DefaultNamespace;
using Google.Protobuf;
using JetBrains.Annotations;
using log4net;
using syrorel.util.rx;
using UniRx;
using UnityEngine;

#endregion

namespace com.game.network {
public sealed class GameTcpClient : IDisposableObservable {
	/// <summary>
	/// Once cancelled, it is the disposed flag; its registered callback runs the whole teardown
	/// sequence.
	/// </summary>
	private readonly CancellationTokenSource DisposalTokenSource = new();

	/// <summary>
	/// 对应接口请求Session，注意：Session=0：一般是给服务器发推送会使用0，所以要做+1处理，循环的范围为 1~32767
	/// </summary>
	public ushort Session { get; private set; } = 1;

	/// <summary>
	/// Guards the read-increment-wrap of Session so concurrent Request calls each get a distinct
	/// number.
	/// </summary>
	private readonly object sessionGate = new();

	[NotNull]
	public readonly TcpClientEx3 TcpClientEx;
	public string     NickName;

	/// <summary>
	/// Disposal state is the token's cancellation state, so there is no separate flag to keep in
	/// sync.
	/// </summary>
	public bool IsDisposed => DisposalTokenSource.IsCancellationRequested;

	/// <summary>
	/// Every subscriber here releases one internal resource (buffer, read subscription, update
	/// loops) when disposal starts.
	/// </summary>
	public IObservable<Unit> onDisposingObservable { get; } = new NoInterruptSubject<Unit>();

	/// <summary>
	/// 中途产生的错误、意外未接收的Raw可以在此首先探查查找处理
	/// </summary>
	public IObservable<NetByteRaw> onReceiveRawObservable { get; } = new NoInterruptSubject<NetByteRaw>();

	/// <summary>
	/// Not read or written anywhere in this class.
	/// </summary>
	private readonly ConcurrentQueue<NetByteRaw> Raws = new();

	/// <summary>
	/// Publishes a NetByteRaw copy of each packet just before its bytes go to the socket, for
	/// observation only.
	/// </summary>
	public IObservable<NetByteRaw> onSendProtocolObservable { get; } = new NoInterruptSubject<NetByteRaw>();


	private static readonly  log4net.ILog Log = LogManager.GetLogger(typeof(GameTcpClient));
	public                   bool         IsConnected => TcpClientEx.State == TcpClientEx3.StateEnum.Connected;

	public GameTcpClient(string host, int port, string nickName = default) {
		TcpClientEx = new TcpClientEx3(host, port, nickName);

		// Receive buffer shared by the socket read callback and the update loop; every access
		// locks on the stream itself.
		var mem = new MemoryStream();

		onDisposingObservable.Subscribe(_ => {
			lock (mem) {
				mem.Dispose();
			}
		});

		{
			// Appends every read chunk to the buffer; RepeatSafe resubscribes, so the read source
			// can end without stopping the appends.
			var handle = TcpClientEx.onReadObservable
			                        .RepeatSafe()
			                        .Subscribe(bytes => {
				                        if (DisposalTokenSource.IsCancellationRequested) return;
				                        if (bytes.Array == null)
					                        throw new ArgumentNullException(nameof(bytes));

				                        lock (mem) {
					                        mem.Write(bytes.Array, bytes.Offset, bytes.Count);
				                        }
			                        });

			onDisposingObservable.Subscribe(_ => { handle.Dispose(); });
		}

		{
			// Runs once per Unity frame and takes at most one complete frame per update from the
			// buffer; a partial frame stays buffered until more bytes arrive.
			var pop = Observable.EveryUpdate()
			                    .Subscribe(_ => {
				                    NetByteRaw copy;
				                    lock (mem) {
					                    if (mem.Length == 0) return;

					                    if (!NetByteRaw.TryGetNetByteRaw(mem.AsSegment(), out var raw,
						                        out var remaining)) {
						                    return;
					                    }

					                    // Clone copies the frame bytes into their own array before
					                    // the stream is rewound and rewritten, so the published
					                    // packet does not depend on the buffer afterwards.
					                    copy = raw.Clone();

					                    // Rewinds and writes the unconsumed tail back at position
					                    // 0, e.g. 20 buffered bytes holding a 16-byte frame leave
					                    // 4 bytes at the front.
					                    mem.Seek(0, SeekOrigin.Begin);
					                    if (remaining.Count != 0) {
						                    mem.Write(remaining.Array, remaining.Offset, remaining.Count);
					                    }
				                    }

				                    // IsValid only checks that the length prefix matches the byte
				                    // count.
				                    if (!copy.IsValid) {
					                    Log.Error("receive raw can't pass validation.");
					                    return;
				                    }

				                    Log.Debug("[public]" + copy.ToSimpleDebugString());
				                    ((IObserver<NetByteRaw>)onReceiveRawObservable).OnNext(copy);
			                    });

			onDisposingObservable.Subscribe(_ => { pop.Dispose(); });
		}

		// Teardown order: notify disposal subscribers (releasing buffer and loops), disconnect,
		// dispose the socket wrapper, then complete the receive stream, which fires the completion
		// handlers of any open Request or ListenToRequest subscriptions.
		DisposalTokenSource
		   .Token
		   .Register(() => {
			   Log.Debug($"Client {nickName} is going to Disposing.");

			   var ob = onDisposingObservable as IObserver<Unit>;
			   ob.OnNext(Unit.Default);
			   Close();

			   TcpClientEx.Dispose();
			   ((IObserver<NetByteRaw>)onReceiveRawObservable).OnCompleted();

			   ob.OnCompleted();
		   });

		// Logs only on change, comparing each frame with the state remembered from the previous
		// frame.
		bool lastConnectState = IsConnected;
		var watch = Observable.EveryUpdate()
		          .Where(_ => IsConnected != lastConnectState)
		          .Subscribe(_ => {
			          lastConnectState = IsConnected;
			          Log.Debug(
				          $"[connectstate]{TcpClientEx.HostOrAddress}:{TcpClientEx.Port},{(IsConnected ? "√" : "×")}");
		          });
		onDisposingObservable.Subscribe(_ => { watch.Dispose(); });
	}


	/// <summary>
	/// Idempotent: a second call finds the token already cancelled and does nothing.
	/// </summary>
	public void Dispose() {
		if (DisposalTokenSource.IsCancellationRequested) return;
		DisposalTokenSource.Cancel();
	}

	public void BeginConnect() {
		if (DisposalTokenSource.IsCancellationRequested) return;
		TcpClientEx.BeginConnect();
	}


	/// <summary>
	/// 指定超时时间，连接异常则抛出异常
	/// </summary>
	/// <param name="timeoutSec"></param>
	/// <exception cref="ArgumentException"></exception>
	/// <exception cref="LostConnectingException"></exception>
	/// <exception cref="TimeoutException"></exception>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public async UniTask ConnectAsync(CancellationToken token, float timeoutSec = 3) {
		// Polls the connection state once per frame until it settles; the timeout is measured in
		// real seconds, so it keeps running while the game is paused.
		if (timeoutSec <= 0) throw new ArgumentException(nameof(timeoutSec));
		BeginConnect();

		var startTime = Time.realtimeSinceStartup;
		while (true) {
			switch (TcpClientEx.State) {
				case TcpClientEx3.StateEnum.Connected:
					return;
				case TcpClientEx3.StateEnum.Error:
					throw new LostConnectingException();
				case TcpClientEx3.StateEnum.Connecting:
					if (Time.realtimeSinceStartup - startTime > timeoutSec)
						throw new TimeoutException($"connect fail in {timeoutSec}s");
					break;
				default:
					// Any state other than Connecting, Connected or Error ends the wait with this
					// exception.
					throw new ArgumentOutOfRangeException();
			}

			token.ThrowIfCancellationRequested();
			await UniTask.Yield();
		}
	}

	/// <summary>
	/// Disconnects the socket only; the client is not disposed and can be connected again.
	/// </summary>
	public void Close() {
		TcpClientEx.Disconnect();
	}

	/// <summary>
	/// 异步模式发送业务请求
	/// </summary>
	public async UniTask<reT> RequestAsync<T, reT>(
		T                protocolContract
	  , CancellationToken token = default
	  , float             timeoutSec = 10
	  , [CallerMemberName]
		string memberName = "",
		[CallerFilePath] string sourceFilePath = "",
		[CallerLineNumber]
		int sourceLineNumber = 0
	) where T : IMessage<T>
		where reT : class, IMessage<reT>, new() {
		// Wraps the callback form of Request: the callbacks fill the two locals and the loop polls
		// them each frame until a reply, an error, cancellation or timeout.
		if (DisposalTokenSource.IsCancellationRequested)
			throw new ObjectDisposedException(NickName);

		if (timeoutSec <= 0) throw new ArgumentException(nameof(timeoutSec));

		reT ret = null;
		Exception error = null;
		// Disposing on any exit unsubscribes the reply listener, so a late reply after a timeout
		// is ignored.
		using var _ = Request<T, reT>(protocolContract, (_ret) => { ret = _ret; },
			ex => error = ex, memberName, sourceFilePath, sourceLineNumber);

		var startTime = Time.realtimeSinceStartup;

		while (true) {
			token.ThrowIfCancellationRequested();
			if (Time.realtimeSinceStartup - startTime > timeoutSec) {
				Log.Error(
					$"time out in {timeoutSec}s in ({memberName} at {sourceFilePath}:{sourceLineNumber})");
				throw new TimeoutException($"timeout in {timeoutSec}s");
			}

			//ret在回调中设置
			if (error != null) throw error;
			if (ret != null) return ret;
			await UniTask.Yield();
		}
	}

	/// <summary>
	/// 监听对方发起的请求，一定回复，no callback and no timeout
	/// </summary>
	[NotNull]
	public IDisposable Response<T, reT>(
		[NotNull] Func<T, (ushort, reT ret)> onRequest
	  , [CanBeNull]   Action<Exception>      onError = null
	  , [CallerMemberName]
		string memberName = "",
		[CallerFilePath] string sourceFilePath = "",
		[CallerLineNumber]
		int sourceLineNumber = 0
	)
		where T : IMessage<T>, new()
		where reT : class, IMessage<reT> {
		// Serves incoming requests of type T: the handler's error code and body go back under the
		// caller's session and CRC16, which is what the caller's Request uses to match the reply.
		DisposalTokenSource.Token
		                   .ThrowIfCancellationRequested();

		return ListenToRequest<T>(request => {
			(ushort errorCode, reT ret) result;
			try {
				result = onRequest.Invoke(request.GoogleProtobuf);
			}
			catch (Exception e) {
				Log.Error(e);
				// A throwing handler still produces a reply, with error code 1 and no body, so the
				// caller is not left waiting.
				result = (1, null);
			}


			var response = new ProtocolContract<reT>(NetByteRaw.ProtocolTypeEnum.Response
				, request.Session
				, result.ret
				, result.errorCode
				, request.CRC16);
			SendProtocol(response);
		}, onError);
	}

	/// <summary>
	/// Cancelling here also runs the registered teardown callback if Dispose was never called.
	/// </summary>
	~GameTcpClient() {
		if (!DisposalTokenSource.IsCancellationRequested) {
			DisposalTokenSource.Cancel();
			DisposalTokenSource.Dispose();
		}
	}

	/// <summary>
	/// 只作为请求/参数发送使用,内部使用了支持 await 异步的风格
	/// </summary>
	/// <param name="protocolbuf"></param>
	/// <typeparam name="T"></typeparam>
	public void Request<T>(T protocolbuf)
		where T : IMessage<T> {
		// Fire-and-forget send with no reply listener; silently ignored after disposal.
		if (DisposalTokenSource.IsCancellationRequested) return;
		SendProtocol(new ProtocolContract<T>(protocolbuf));
	}

	/// <summary>
	/// 回调中的异常立即抛出，
	/// <para> 该方法不会阻塞主线程，请当心生命周期后期被 Dispose 的问题！！ </para>
	/// </summary>
	/// <param name="protocolContract">发送的内容，注意T类型和回复的类型的关系(reT类型名式样上为 T名称 + "Ret")</param>
	/// <param name="onReturn">回复回调</param>
	/// <param name="onError">错误回调</param>
	/// <typeparam name="T">不需要回复的类型</typeparam>
	/// <typeparam name="reT">回复的类型</typeparam>
	public IDisposable Request<T, reT>(
		T protocolContract
	  , [NotNull] Action<reT> onReturn
	  , [NotNull] Action<Exception> onError
	  , [CallerMemberName]
		string memberName = "",
		[CallerFilePath] string sourceFilePath = "",
		[CallerLineNumber]
		int sourceLineNumber = 0
	) where T : IMessage<T>
		where reT : IMessage<reT>, new() {
		// Subscribes before sending so that a fast reply cannot arrive before the listener exists.
		DisposalTokenSource.Token
		                   .ThrowIfCancellationRequested();

		// The check only warns; matching uses T's CRC16, not reT's name.
		if (typeof(reT).Name != typeof(T).Name + "Ret")
			Log.Warn($"base on contract,{nameof(reT)} should be " + typeof(T).Name + "Ret"
			       + ",check out it is right.");

		ushort curSession;
		// Session starts at 1, so the first request uses 2; after 32767 the increment gives 32768,
		// which wraps to 1. Session 0 is never used for requests.
		lock (sessionGate) {
			Session++;
			if (Session > short.MaxValue)
				Session = 1;
			curSession = Session;
		}

		var crc = NetByteRaw.CRC16(typeof(T));
		IDisposable handle = null;
		// The reply must carry this call's session, the CRC16 of T's name (Response echoes the
		// request CRC) and the response flag.
		handle = onReceiveRawObservable.Subscribe(raw => {
			if (raw.Session != curSession || raw.RawCRC16 != crc
			 || raw.ProtocolType != NetByteRaw.ProtocolTypeEnum.Response)
				return;

			// Non-zero error code: onError gets an exception whose message is the code, and the
			// listener unsubscribes.
			if (raw.ErrorCode != 0) {
				try {
					throw new Exception($"{raw.ErrorCode}");
				}
				catch (Exception ex) {
					onError(ex);
				}

				// handle is assigned only after Subscribe returns, hence the null-conditional.
				handle?.Dispose();
				return;
			}

			var ret = raw.ToProtocolContract<reT>();

			try {
				// Exceptions from onReturn are logged here and not passed to onError.
				onReturn(ret.GoogleProtobuf);
			}
			catch (Exception ex) {
				Log.Error(ex);
			}

			handle?.Dispose();
		}, ex => {
			if (onError != null) {
				onError(ex);
				return;
			}

			throw ex;
		}, () => {
			try {
				throw new Exception("ReceiveRaw was competed.No more data will catch.");
			}
			catch (Exception ex) {
				if (onError != null) {
					onError(ex);
					return;
				}

				throw;
			}
		});
		SendProtocol(new ProtocolContract<T>(NetByteRaw.ProtocolTypeEnum.Request, curSession, protocolContract,
			default, crc));

		return handle;
	}

	/// <summary>
	/// Publishes the NetByteRaw form to observers first, then sends the serialized bytes; the log
	/// line records the caller location passed in.
	/// </summary>
	void SendProtocol<T1>(
		ProtocolContract<T1> protocol
	  , [CallerMemberName]
		string memberName = "",
		[CallerFilePath] string sourceFilePath = "",
		[CallerLineNumber]
		int sourceLineNumber = 0
	) where T1 : IMessage<T1> {
		/* currently,we will output somethings that is for user's observe,if it to be complex should update to a core log method */
		Log.Debug(
			"[send]" +
			protocol.ToSimpleDebugString() +
			"\n" +
			$"({memberName} at {sourceFilePath}:{sourceLineNumber})\n" +
			$"pbBytes={protocol.GoogleProtobuf?.ToByteArray().ToHexStringBaseOnElement()}"
		);

		((IObserver<NetByteRaw>)onSendProtocolObservable).OnNext(protocol.ToNetBytesRaw());
		TcpClientEx.Send(protocol.ToNetBytes());
	}

	#region request&response

	/// <summary>
	/// 监听但不对包本身进行任何回应（不发送任何包）
	/// </summary>
	[NotNull]
	public IDisposable ListenToRequest<T>(
		[NotNull] Action<ProtocolContract<T>> onRequest
	  , [CanBeNull] Action<Exception> onError = null
	) where T : IMessage<T>, new() {
		// Delivers every incoming request of type T that expects a reply (non-zero session),
		// without sending anything back.
		DisposalTokenSource.Token
		                   .ThrowIfCancellationRequested();

		// Packets are matched only by the CRC16 of the simple type name, so message types with
		// equal names in different namespaces share a listener.
		var crc = NetByteRaw.CRC16(typeof(T));
		return onReceiveRawObservable.Subscribe((raw) => {
			if (raw.NeedToRespon && raw.RawCRC16 == crc) {
				var protocol = raw.ToProtocolContract<T>();
				try {
					onRequest(protocol);
				}
				catch (Exception ex) {
					Log.Error(ex);
				}
			}
		}, (ex) => {
			if (onError != null) {
				onError(ex);
				return;
			}

			throw ex;
		}, () => {
			try {
				throw new Exception($"{NickName} onReceiveRawObservable is competed.");
			}
			catch (Exception ex) {
				if (onError != null) {
					onError(ex);
					return;
				}

				throw ex;
			}
		});
	}

	#endregion
}
}
