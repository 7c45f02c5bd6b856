/*
 * Runs one TCP connection on the thread pool and exposes it as two observable streams. Connect
 * configures a TcpClient, starts a non-blocking connect and hands off to ConnectingPolling, which
 * spins until the socket connects, the timeout passes or Dispose is called. Then Watch loops,
 * reading available bytes into onReadObservable and writing everything Send queued, echoing each
 * write on onSendObservable. State only moves forward, from Disconnect towards Dead. Each shutdown
 * path in either loop disposes the client and ends both streams: OnCompleted on a close request or
 * peer close, OnError on a timeout or I/O failure.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.syrorel.util;
using log4net;
using syrorel.util;
using syrorel.util.rx;
using syrorel.util.Runtime.rx;
using UniRx;
using UnityEngine;

namespace CalvaZo.syrorel.util.Runtime.toolkit
{
    public class Session : IDisposable
    {
        private TcpClient TcpClient;
        private ILog Log;
        /// <summary>
        /// Nothing sets State back to Disconnect, so Connect succeeds only once per Session and
        /// Dead is final.
        /// </summary>
        public enum StateEnum
        {
            Disconnect,
            Connecting,
            Connected,
            Dead,
        }

        public StateEnum State { get; private set; } = StateEnum.Disconnect;
        /// <summary>
        /// Typed as IObservable so outside code can only subscribe; Session casts it back to an
        /// observer to push each received chunk from the Watch loop.
        /// </summary>
        public readonly IObservable<ArraySegment<byte>> onReadObservable = new NoInterruptSubject<ArraySegment<byte>>();
        public readonly IObservable<ArraySegment<byte>> onSendObservable = new NoInterruptSubject<ArraySegment<byte>>();
        /// <summary>
        /// Cancelled by Dispose; ConnectingPolling and Watch each check it once per pass and then
        /// shut the connection down themselves.
        /// </summary>
        private readonly CancellationTokenSource CloseToken = new CancellationTokenSource();
        private readonly ConcurrentQueue<ArraySegment<byte>> SendingQueue = new ConcurrentQueue<ArraySegment<byte>>();

        /// <summary>
        /// Returns as soon as the connect has started; success, timeout and failure are reported
        /// only through State and the two streams. Throws unless State is still Disconnect.
        /// </summary>
        public void Connect(string address, int port, int connectTimeout = 3000, int readBuffSize = 8192, int sendBuffSize = 8192, int sendTimeout = 1000, int receiveTimeout = 1000,     bool isNoDelay = true, string nickName = null, ILog log = null)
        {
            if (State != StateEnum.Disconnect)
                throw new Exception("state not right.");
            if (nickName == null)
                nickName = $"[tcp][{address}:{port}]";
            Log = log ?? LogManager.GetLogger(nickName);
            Log.Debug("connecting");

            ((NoInterruptSubject<ArraySegment<byte>>) onReadObservable).Log = Log;
            ((NoInterruptSubject<ArraySegment<byte>>) onSendObservable).Log = Log;

            CloseToken.Token.Register(() => Log.Debug("request break connect")); //设断点用

            this.State = StateEnum.Connecting;
            TcpClient = new TcpClient();
            TcpClient.ReceiveBufferSize = readBuffSize;
            TcpClient.SendBufferSize = sendBuffSize;
            TcpClient.SendTimeout = sendTimeout;
            TcpClient.ReceiveTimeout = receiveTimeout;
            TcpClient.NoDelay = isNoDelay;
            // The returned IAsyncResult is dropped; ConnectingPolling detects success by polling
            // TcpClient.Connected.
            TcpClient.BeginConnect(address, port, null, null);
            Task.Run(() => ConnectingPolling(connectTimeout));
        }

        /// <summary>
        /// Checks Connected before the timeout, so a connect finishing just as time runs out still
        /// counts; with connectTimeout 3000, the session dies once more than 3 s have passed since
        /// the first pass.
        /// </summary>
        private async void ConnectingPolling(int timeout_millSec)
        {
            var startTime = DateTime.Now;
            var timespan = TimeSpan.FromMilliseconds(timeout_millSec);
            var readObservable = (IObserver<ArraySegment<byte>>)onReadObservable;
            var sendObservable = (IObserver<ArraySegment<byte>>)onSendObservable;
            while (true)
            {
                if (TcpClient.Connected)
                    break;
                if ((DateTime.Now - startTime) > timespan)
                {
                    this.State = StateEnum.Dead;
                    Log.Debug($"dead:connect time out in {timespan}");
                    TcpClient.Dispose();
                    var ex = new TimeoutException($"connect fail in {timespan}");
                    readObservable.OnError(ex);
                    sendObservable.OnError(ex);
                    return;
                }

                // A close request before the connect finishes ends both streams with OnCompleted,
                // not an error.
                if (CloseToken.IsCancellationRequested)
                {
                    this.State = StateEnum.Dead;
                    Log.Debug("dead:user request");
                    TcpClient.Dispose();
                    readObservable.OnCompleted();
                    sendObservable.OnCompleted();
                    return;
                }

                await Task.Yield();
            }

            this.State = StateEnum.Connected;
            Log.Debug("connected");
            Task.Run(Watch);
        }

        /// <summary>
        /// Each pass checks for a close request, reads at most one chunk, flushes the whole send
        /// queue, then yields; all reads and writes happen on this loop.
        /// </summary>
        private async void Watch()
        {
            var readObservable = (IObserver<ArraySegment<byte>>)onReadObservable;
            var sendObservable = (IObserver<ArraySegment<byte>>)onSendObservable;
            // Sized from readBuffSize (8192 by default), so one Read yields at most that many
            // bytes.
            byte[] buff = new byte[TcpClient.ReceiveBufferSize];

            try
            {
                while (true)
                {
                    if (CloseToken.IsCancellationRequested)
                    {
                        this.State = StateEnum.Dead;
                        Log.Debug("dead:user request");
                        TcpClient.Dispose();
                        readObservable.OnCompleted();
                        sendObservable.OnCompleted();
                        return;
                    }

                    var stream = TcpClient.GetStream();

                    int? count = null;
                    // Read only when data is waiting or the peer has closed, so the loop never blocks
                    // in Read and still drains the send queue and sees a close request.
                    if (TcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        count = stream.Read(buff, 0, buff.Length);
                    }

                    if (count != null)
                    {
                        // A zero-byte read means the peer closed the connection.
                        if (count == 0)
                        {
                            //读到终止符
                            this.State = StateEnum.Dead;
                            Log.Debug("dead:server break connecting");
                            TcpClient.Dispose();
                            readObservable.OnCompleted();
                            sendObservable.OnCompleted();
                            return;
                        }

                        // The segment points into buff, which the next Read overwrites, so
                        // subscribers that keep the bytes must copy them during OnNext.
                        var data = new ArraySegment<byte>(buff, 0, count.Value);
                        Log.Debug("[read]" + data.ToHexStringBaseOnElement());
                        readObservable.OnNext(data);
                    }

                    while (SendingQueue.TryDequeue(out var data))
                    {
                        // A failed write is logged and ends the session below.
                        try
                        {
                            stream.Write(data.Array, data.Offset, data.Count);
                            Log.Debug("[send]" + data.ToHexStringBaseOnElement());
                            sendObservable.OnNext(data);
                        }
                        catch (Exception exception)
                        {
                            Log.Warn(exception);
                            throw;
                        }
                    }

                    await Task.Yield();
                }
            }
            catch (Exception exception)
            {
                // Any other failure, such as the stream closing under GetStream, Read or Write, ends
                // the session with OnError on both streams.
                this.State = StateEnum.Dead;
                Log.Debug($"dead:{exception.GetType().Name}:{exception.Message}");
                TcpClient.Dispose();
                readObservable.OnError(exception);
                sendObservable.OnError(exception);
            }
        }


        /// <summary>
        /// Only signals CloseToken; whichever loop is running later disposes the socket and ends
        /// the streams. A repeat call returns at the cancellation check.
        /// </summary>
        public void Dispose()
        {
            if (CloseToken.IsCancellationRequested) return;
            CloseToken.Cancel();
            CloseToken.Dispose();
        }

        /// <summary>
        /// Queues the segment without copying it, so its bytes must stay unchanged until Watch
        /// writes them. Only a null or zero-length backing array is rejected; a Count of zero on a
        /// non-empty array is queued. Nothing queued once the session is Dead is written.
        /// </summary>
        public void Send( ArraySegment<byte> immutableBytes)
        {
            if (immutableBytes.Array==null || immutableBytes.Array.Length ==0)
                throw new ArgumentException(nameof(immutableBytes));
            SendingQueue.Enqueue(immutableBytes);
        }
    }
}
