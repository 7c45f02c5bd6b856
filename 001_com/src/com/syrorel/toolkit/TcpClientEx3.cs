/*
 * Manages one TCP connection as a Session, creating a new Session on each BeginConnect and
 * disposing the old one. The client's own send and read subjects are subscribed to every new
 * session, so outside subscribers keep receiving data across reconnects. Send blocks the caller
 * until the session's send stream reports the same segment, the session stops being connected, or
 * the send timeout passes. A single lock guards all access to the session.
 */
using System;
using System.Threading;
using JetBrains.Annotations;
using log4net;
using CalvaZo.syrorel.util.Runtime.toolkit;
using syrorel.util.rx;
using UniRx;
using UnityEngine;

namespace com.syrorel.toolkit {
    public class TcpClientEx3 : IDisposable {
        /// <summary>
        /// 8192 bytes each, passed to Session.Connect as the read and send sizes.
        /// </summary>
        private const ushort MAX_READ = 1024 * 8;
        private const ushort MAX_SEND = 1024 * 8;

        /// <summary>
        /// Milliseconds, passed to Session.Connect and also used as the wait limit in Send.
        /// </summary>
        private const ushort SEND_TIME_OUT = 1000; // 1秒
        private const ushort RECEIVE_TIME_OUT = 1000;

        /// <summary>
        /// Milliseconds, passed to Session.Connect.
        /// </summary>
        private const int CONNECT_TIMEOUT = 5000;

        private const bool NO_DELAY = true;

        [NotNull] public readonly string NickName;
        public readonly string HostOrAddress;
        public readonly int Port;

        [CanBeNull] private Session Session;

        /// <summary>
        /// A missing session reads as Disconnect, and a Dead session is reported as Error.
        /// </summary>
        public StateEnum State {
            get {
                lock (this.gate) {
                    return this.Session?.State switch {
                        null => StateEnum.Disconnect,
                        Session.StateEnum.Disconnect => StateEnum.Disconnect,
                        Session.StateEnum.Connecting => StateEnum.Connecting,
                        Session.StateEnum.Connected => StateEnum.Connected,
                        Session.StateEnum.Dead => StateEnum.Error,
                        _ => throw new ArgumentOutOfRangeException(),
                    };
                }
            }
        }

        /// <summary>
        /// Created once per client and cast back to their subject type, both to set Log and to
        /// subscribe them as observers of each session.
        /// </summary>
        [HideInInspector] public readonly IObservable<ArraySegment<byte>> onSendObservable = new NoInterruptUndeadSubject<ArraySegment<byte>>();
        [HideInInspector] public readonly IObservable<ArraySegment<byte>> onReadObservable = new NoInterruptUndeadSubject<ArraySegment<byte>>();

        public TcpClientEx3(string hostOrAddress, int port, string nickName = null) {
            // Example: host h and port 80 with no nickname give "[tcp][h:80]". That name also
            // selects the logger.
            this.NickName = nickName ?? $"[tcp][{hostOrAddress}:{port}]";
            this.HostOrAddress = hostOrAddress;
            this.Port = port;
            ((NoInterruptUndeadSubject<ArraySegment<byte>>)this.onSendObservable).Log = LogManager.GetLogger(this.NickName);
            ((NoInterruptUndeadSubject<ArraySegment<byte>>)this.onReadObservable).Log = LogManager.GetLogger(this.NickName);
        }

        /// <summary>
        /// Does nothing unless disconnected or in error. Reading State takes the same lock again,
        /// which is allowed because Monitor locks are reentrant.
        /// </summary>
        public void BeginConnect() {
            lock (this.gate) {
                if (this.State != StateEnum.Disconnect && this.State != StateEnum.Error) return;

                this.Session?.Dispose();
                this.Session = new Session();

                this.Session.onReadObservable.Subscribe((IObserver<ArraySegment<byte>>)this.onReadObservable);

                this.Session.onSendObservable.Subscribe((IObserver<ArraySegment<byte>>)this.onSendObservable);

                this.Session.Connect(this.HostOrAddress, this.Port, CONNECT_TIMEOUT,
                    MAX_READ, MAX_SEND,
                    SEND_TIME_OUT, RECEIVE_TIME_OUT, NO_DELAY,
                    this.NickName);
            }
        }

        public void Disconnect() {
            lock (this.gate) {
                this.Session?.Dispose();
                this.Session = null;
            }
        }

        /// <summary>
        /// Throws unless the session is connected. Otherwise it subscribes a temporary observer,
        /// sends, and busy-waits while holding the lock. Other threads calling Disconnect or
        /// BeginConnect therefore wait until the send is confirmed or fails.
        /// </summary>
        public void Send(ArraySegment<byte> immutableBytes) {
            lock (this.gate) {
                if (this.Session != null && this.Session.State == Session.StateEnum.Connected) {
                    var hasSend = false;
                    using (this.Session.onSendObservable.Subscribe(v => {
                               // ArraySegment equality compares the array reference, offset and
                               // count, not the bytes. Only this exact segment counts as sent.
                               if (v == immutableBytes) {
                                   hasSend = true;
                               }
                           })) {
                        this.Session.Send(immutableBytes);

                        // The token source cancels itself after SEND_TIME_OUT ms, which ends the
                        // loop with a TimeoutException.
                        using (var cts = new CancellationTokenSource(SEND_TIME_OUT)) {
                            while (true) {
                                if (this.Session == null || this.Session.State != Session.StateEnum.Connected) {
                                    throw new Exception("missing connect before send");
                                }

                                if (cts.IsCancellationRequested) {
                                    throw new TimeoutException($"can't send in {SEND_TIME_OUT}ms");
                                }

                                if (hasSend) break;
                            }
                        }
                    }
                }
                else {
                    throw new Exception("may be not connected");
                }
            }
        }

        private readonly object gate = new object();

        public enum StateEnum {
            Disconnect,
            Connecting,
            Connected,
            Error,
        }

        public void Dispose() {
            Disconnect();
        }

        /// <summary>
        /// The finalizer disconnects just as Dispose does.
        /// </summary>
        ~TcpClientEx3() {
            Dispose();
        }
    }
}
