/*
 * Logs a local player in and then connects them to the game server. LoginAsync opens a temporary
 * connection to the login server, exchanges keys, checks the server version against the app
 * version, and sends an encrypted token and the password. From the reply it stores the user id and
 * creates LordClient for the returned address, without connecting it. ConnectAndVerificationAsync
 * must run after that: it connects LordClient and answers the server's auth challenge using the
 * Secret kept from login. Dispose cancels a shared token, which stops any running login and
 * disposes LordClient.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Cysharp.Threading.Tasks;
using DefaultNamespace;
using DefaultNamespace.model;
using Google.Protobuf;
using icom.src.clientnet.tcp;
using log4net;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;
using com.game.config;
using com.game.i18n;
using com.game.network;
using com.syrorel.util;
using DG.Tweening;
using Semver;
using UniRx;
using Unit = UniRx.Unit;
using Random = System.Random;


namespace com.game
{
    //本地玩家
    public class LocalPlayer : IDisposable
    {
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public string LoginSeverHost { get; set; }
        public int LoginSeverPort { get; set; }

        /// <summary>
        /// Set by LoginAsync: the user name encrypted with Secret, sent to the login server inside
        /// the accessToken request.
        /// </summary>
        public byte[] Token { get; private set; }


        public byte[] ServerKey { get; private set; }

        /// <summary>
        /// Shared key from the key exchange in LoginAsync; ConnectAndVerificationAsync later uses
        /// it to encrypt the server's auth challenge.
        /// </summary>
        public byte[] Secret { get; private set; }
        public int UserID { get; private set; }
        public int LastPlayMapID { get; set; }
        public bool IsTotalDisconnect { get; set; }
        public GameTcpClient LordClient { get; set; }
        private readonly ILog Log = LogManager.GetLogger(typeof(LocalPlayer));

        /// <summary>
        /// Read from AppConst on each access, so a change there affects the next login.
        /// </summary>
        private static bool EnableVersionVerification => AppConst.EnableVersionVerification;

        /// <summary>
        /// disposal the local player instance
        /// </summary>
        [HideInInspector]
        private readonly CancellationTokenSource DisposalCancellationTokenSource = new();

        /// <summary>
        /// Cancelling the disposal token, which Dispose does, runs this callback, so LordClient is
        /// disposed together with the player.
        /// </summary>
        public LocalPlayer()
        {
            //set closed hooker
            DisposalCancellationTokenSource.Token.Register(() => { LordClient?.Dispose(); });
        }

        public enum LoginProgress
        {
            ConnectingSever,
            VerifyingVersion,
            VerifyingServer,
            VerifyingUser
        }


        public async UniTask LoginAsync(IObserver<LoginProgress> progress = default,
            CancellationToken token = default, float timeoutSec = 30)
        {
            await UniTask.SwitchToMainThread();
            // Linking means either the caller's token or Dispose cancels the login; the finally
            // block disposes this linked source on every exit path.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, DisposalCancellationTokenSource.Token);
            try
            {
                token = linkedTokenSource.Token;
                // A null observer is replaced by an empty one, so the OnNext, OnError and
                // OnCompleted calls below need no null checks.
                progress ??= UniRx.InternalUtil.EmptyObserver<LoginProgress>.Instance;
                progress.OnNext(LoginProgress.ConnectingSever);
                Log.Debug("connecting");
                using var crypt = new Crypt();
                var clientKey = crypt.Randomkey();
                // When a forced key is configured, it must be exactly 8 characters long, and its
                // ASCII bytes replace the random key.
                if (AppConst.ForceClientKey != null)
                {
                    //Force random key
                    var forceRandomKey = AppConst.ForceClientKey;

                    if (forceRandomKey.Length != 8)
                        throw new Exception($"ForceRandomKey {forceRandomKey} is illegal.it is len must is 8");

                    clientKey = forceRandomKey.ToASCIIBytes();
                }

                // The login connection lives only for this method; the using statement disposes it
                // even when a step throws.
                using var client = new GameTcpClient(LoginSeverHost, LoginSeverPort, "login");
                var startTimestamp = Time.realtimeSinceStartup;
                await client.ConnectAsync(token, 3);
                // timeoutSec is an overall budget reduced by the time each step takes, e.g. 30s
                // minus 4s for connecting leaves 26s, then minus 3s for the handshake leaves 23s;
                // reaching zero or less aborts with TimeoutException.
                timeoutSec -= Time.realtimeSinceStartup - startTimestamp;
                if (timeoutSec <= 0)
                {
                    throw new TimeoutException($"login timeout in {timeoutSec}s");
                }

                // Sends the key-exchange value derived from clientKey together with the app
                // version.
                var handshakeRequest = new handshake()
                {
                    Clientkey = ByteString.CopyFrom(crypt.DHExchange(clientKey)),
                    Version = AppConst.Version
                };


                handshakeRet handshakeRsp;
                try
                {
                    // Each request is also capped by AppConst.HandshakeTimeout, independently of
                    // the overall budget; whichever fires first cancels it.
                    using var handshakeOut = new CancellationTokenSource(
                        TimeSpan.FromSeconds(AppConst.HandshakeTimeout));
                    using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, handshakeOut.Token);
                    startTimestamp = Time.realtimeSinceStartup;
                    handshakeRsp = await client.RequestAsync<handshake, handshakeRet>(handshakeRequest, linkedCts.Token,
                        10);
                    timeoutSec -= Time.realtimeSinceStartup - startTimestamp;
                    if (timeoutSec <= 0)
                    {
                        throw new TimeoutException($"login timeout in {timeoutSec}s");
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    Log.Error("handshakeRet失败！");
                    FlowText.Show(I18NExtensions.T("链接服务器失败！"));
                    throw;
                }

                ServerKey = handshakeRsp.Serverkey.ToByteArray();
                if (!string.IsNullOrEmpty(handshakeRsp.Notice))
                {
                    await UniTask.SwitchToMainThread();
                    GlobalData.Instance.LoginNotice = handshakeRsp.Notice;
                }

                progress.OnNext(LoginProgress.VerifyingVersion);
                // Fails with UnknownVersion if either version string is not valid semver, and with
                // VersonTooOld if the client is behind in major or minor version; patch
                // differences pass. For example, client 1.2.9 against server 1.3.0 fails, while
                // 1.3.0 against 1.3.5 passes. Each failure is sent to the observer and also
                // thrown.
                if (EnableVersionVerification)
                {
                    if (!SemVersion.TryParse(handshakeRsp.Version, out var serverVersion) ||
                        !SemVersion.TryParse(Application.version, out var curVersion))
                    {
                        await UniTask.SwitchToMainThread();
                        Log.Error("version fail.curver is " + Application.version + " but server is " +
                                  handshakeRsp.Version);
                        var exception = new VersionException()
                        {
                            ErrorType = VersionException.ErrorTypeEnum.UnknownVersion
                        };
                        progress.OnError(exception);
                        throw exception;
                    }

                    if (curVersion.Major < serverVersion.Major ||
                        (curVersion.Major == serverVersion.Major && curVersion.Minor < serverVersion.Minor))
                    {
                        Log.Error("version fail.curver is " + Application.version + " but server is " +
                                  handshakeRsp.Version);
                        var exception = new VersionException();
                        exception.ErrorType = VersionException.ErrorTypeEnum.VersonTooOld;
                        progress.OnError(exception);
                        throw exception;
                    }
                }

                // Both stages are reported back to back, before the token is computed and sent.
                progress.OnNext(LoginProgress.VerifyingServer);
                progress.OnNext(LoginProgress.VerifyingUser);
                Log.Debug("handshake ok.");
                byte[] secret;
                byte[] localToken;
                try
                {
                    // The shared secret comes from the server's key and the private clientKey; the
                    // token is the user name encrypted with it. Token and Secret are only assigned
                    // after both values are computed.
                    secret = crypt.DHSecret(handshakeRsp.Serverkey.ToByteArray(), clientKey);
                    localToken = crypt.Desencode(secret, UserName.ToASCIIBytes());
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    throw;
                }


                Token = localToken;
                Secret = secret;


                accessToken accessTokenRequest = new accessToken
                {
                    Token = ByteString.CopyFrom(Token),
                    Deviceid = "abc",
                    Platform_EnumFormat = Application.platform,
                    Channel_EnumFormat= accessToken.ChannelEnum.IosAppStore,
                    Pwd = Pwd,
                };
                accessTokenRet accessTokenRsp;

                try
                {
                    using var accessTokenOut =
                        new CancellationTokenSource(TimeSpan.FromSeconds(AppConst.HandshakeTimeout));
                    using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, accessTokenOut.Token);
                    startTimestamp = Time.realtimeSinceStartup;
                    accessTokenRsp = await client.RequestAsync<accessToken, accessTokenRet>(accessTokenRequest,
                        linkedCts.Token, 10);
                    timeoutSec -= Time.realtimeSinceStartup - startTimestamp;
                    if (timeoutSec <= 0)
                    {
                        throw new TimeoutException($"login timeout in {timeoutSec}s");
                    }
                }
                catch (Exception e)
                {
                    FlowText.Show(I18NExtensions.T("链接服务器失败！"));
                    Log.Error(e);
                    Log.Error("accessTokenRet失败");
                    throw;
                }

                try
                {
                    // The reply names the game server; LordClient is only created here, and
                    // ConnectAndVerificationAsync connects it. OnCompleted is reached only when
                    // every step succeeded.
                    UserID = accessTokenRsp.Uid;
                    LordClient = new GameTcpClient(accessTokenRsp.Ip, accessTokenRsp.Port, "lord");
                    client.Close();
                    client.Dispose();
                    Log.Debug("loginOver");
                    progress.OnCompleted();
                    Log.Debug("progress.OnCompleted()");
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    throw;
                }
            }
            finally
            {
                // 释放资源
                linkedTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Requires a completed LoginAsync for LordClient, Secret and UserID. The caller attributes
        /// appear only in the timeout log.
        /// </summary>
        public async UniTask ConnectAndVerificationAsync(CancellationToken token = default, float timeoutSec = 30,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (timeoutSec <= 0f) throw new ArgumentOutOfRangeException();

            // An existing connection is closed first, so this also serves as a reconnect.
            if (LordClient.IsConnected)
                LordClient.Close();

            var isResponsed = false;
            // Registers a handler for the server's auth request: it encrypts the challenge bytes
            // with Secret and replies with them and UserID. The registration is disposed when the
            // using block ends, whether by return or by exception.
            using (LordClient.Response<auth, authRet>(v =>
                   {
                       isResponsed = true;
                       byte[] response;
                       using (var crypt = new Crypt())
                       {
                           response = crypt.Desencode(Secret, v.Request.ToByteArray());
                       }

                       return (0, new authRet
                       {
                           Response = ByteString.CopyFrom(response), Uid = UserID
                       });
                   }, ex => { throw new Exception("auth fail.", ex); }))
            {
                Log.Debug("await client " + LordClient.TcpClientEx.NickName);
                await LordClient.ConnectAsync(token, 3);
                Log.Debug("await authRet " + LordClient.TcpClientEx.NickName);

                var loopStartTime = Time.realtimeSinceStartup;
                while (true)
                {
                    // Polls once per frame until the handler has run or timeoutSec has passed
                    // since the connection was made.
                    if (Time.realtimeSinceStartup - loopStartTime > timeoutSec)
                    {
                        Log.Error(
                            $@"timeout in {timeoutSec}s ({memberName} at {sourceFilePath}:{sourceLineNumber})");
                        throw new TimeoutException($"timeout in {timeoutSec}s");
                    }

                    if (isResponsed)
                    {
                        // After the auth reply, waits another 500ms of real time, cancelable by
                        // token, before reporting success.
                        await UniTask.Delay(500, DelayType.Realtime,
                            PlayerLoopTiming.Update, token);
                        return;
                    }

                    await UniTask.Yield();
                }
            }
        }

        /// <summary>
        /// Cancelling disposes LordClient through the constructor callback and stops a running
        /// LoginAsync. A second call sees the source already cancelled and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!DisposalCancellationTokenSource.IsCancellationRequested)
            {
                DisposalCancellationTokenSource.Cancel();
                DisposalCancellationTokenSource.Dispose();
            }
        }
    }
}
