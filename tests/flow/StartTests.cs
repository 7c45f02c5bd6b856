/*
 * Start-up and login checks run against the in-process server. AppMain sets up logging, the
 * dispatcher, Lua and the UI canvas once and destroys extra copies. Login shares a secret and
 * brings back the notice, and the client rejects a server version that is too new. A failed login
 * shows a flow text. The lord connection is authenticated or closed. Player builds a client aimed
 * at the test server's login port without booting the app.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.game;
using com.game.config;
using com.game.i18n;
using com.syrorel.log4unity;
using com.syrorel.Lua;
using com.ui;
using DefaultNamespace;
using DefaultNamespace.model;
using log4net;
using log4net.Repository.Hierarchy;
using UniRx;
using UnityEngine;
using Xunit;

namespace tests.flow
{
    public class StartTests
    {
        [Fact]
        public void AppMainSetsUpLoggingDispatcherLuaAndCanvasOnce()
        {
            using var world = new World(boot: false);
            // Logging is reset first, so the appenders found below can only come from AppMain.
            LogManager.ResetConfiguration();
            new GameObject("AppMain", typeof(AppMain));
            var second = new GameObject("AppMain", typeof(AppMain));
            Assert.True(AppMain.IsInitCompeted);
            var appenders = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.ToArray();
            Assert.Contains(appenders, a => a is Unity3DAppender);
            Assert.Contains(appenders, a => a is XMLUdpAppender);
            Assert.True(MainThreadDispatcher.IsInMainThread);
            var (canvas, lua) = (UIManager.Instance.UICanvas, LuaManager.Instance);
            Assert.NotNull(lua.luaEnv);
            FrameLoop.RunFrames(2);
            // After two frames the extra AppMain is destroyed, and no AppMain remains in the
            // scene.
            Assert.True(second == null && UnityEngine.Object.FindObjectOfType<AppMain>() == null);
            lock (World.Logs) Assert.Contains(World.Logs, l => l.text.Contains("more than 1 AppMain"));
            new GameObject("AppMain", typeof(AppMain));
            Assert.Same(canvas, UIManager.Instance.UICanvas);
            // A third AppMain reuses the canvas and Lua manager built by the first one.
            Assert.Same(lua, LuaManager.Instance);
            Assert.True(canvas && lua);
        }

        [Fact]
        public void LogInSharesASecretWithTheServerAndGetsTheNotice()
        {
            using var world = new World();
            // A unique notice means a match can only come from this run's login.
            world.Server.Notice = "notice-" + Guid.NewGuid();
            var player = world.EnterRoom().CurrentPlayer;
            var user = world.Server.Users[AppConst.GetOrGenerateAccount()];
            // The client's user id and secret are the ones the server stored for its generated
            // account.
            Assert.Equal(user.Uid, player.UserID);
            Assert.Equal(user.Secret, player.Secret);
            Assert.Equal(world.Server.Notice, GlobalData.Instance.LoginNotice);
        }

        [Theory]
        [InlineData("2.0.0", true, true)]
        [InlineData("1.1.0", true, true)]
        [InlineData("1.0.7", true, false)]
        [InlineData("2.0.0", false, false)]
        public void LogInChecksTheServerVersion(string serverVersion, bool verify, bool refused)
        {
            using var world = new World(boot: false);
            world.Server.Version = serverVersion;
            AppConst.EnableVersionVerification = verify;
            using var player = Player(world, "v");
            var error = World.Run(() => player.LoginAsync());
            // With checking on, the client refuses servers 2.0.0 and 1.1.0 as too old for it and
            // accepts 1.0.7. With checking off, 2.0.0 is accepted too. A refusal also leaves
            // LordClient null.
            Assert.Equal(refused, error is VersionException { ErrorType: VersionException.ErrorTypeEnum.VersonTooOld });
            Assert.Equal(refused, player.LordClient == null);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFailedLogInShowsAFlowText(bool listening)
        {
            using var world = new World(boot: false);
            world.Server.Stop();
            // a login server that takes the connection and never answers the handshake
            var listener = new TcpListener(IPAddress.Loopback, world.Server.LoginPort);
            TcpClient held = null;
            if (listening)
            {
                listener.Start();
                listener.BeginAcceptTcpClient(r => held = listener.EndAcceptTcpClient(r), null);
                // A one-second handshake timeout makes the stalled handshake fail within the wait.
                AppConst.HandshakeTimeout = 1;
            }
            World.Boot();
            try
            {
                Assert.True(World.Until(() => World.FlowTexts().Any()));
                // Any flow text passes when nothing listens; only the stalled handshake must show
                // the connection failure text.
                if (listening) Assert.Contains("链接服务器失败！".T(), World.FlowTexts());
                Assert.Null(World.Room);
            }
            finally
            {
                // Stopping the listener and closing the accepted client frees the login port for
                // the next test.
                listener.Stop();
                held?.Close();
            }
        }

        [Fact]
        public void TheLordClientIsAuthenticated()
        {
            using var world = new World();
            var room = world.EnterRoom();
            Assert.True(room.CurrentPlayer.LordClient.IsConnected);
            // the lord server answers base data only to an authenticated client
            Assert.Equal(AppConst.GetOrGenerateAccount(), room.NickName);
        }

        [Fact]
        public void AWrongAnswerToTheAuthChallengeIsRefused()
        {
            using var world = new World(boot: false);
            using var player = Player(world, "a");
            Assert.Null(World.Run(() => player.LoginAsync()));
            // After login, the server's copy of the secret is replaced, so the client's answer to
            // the challenge no longer matches it.
            lock (world.Server.Gate) world.Server.Users["a"].Secret = new byte[8];
            // The connect call itself returns without an exception; the refusal shows only as the
            // connection being closed.
            Assert.Null(World.Run(() => player.ConnectAndVerificationAsync()));
            // the server closes a refused connection at once
            Assert.True(World.Until(() => !player.LordClient.IsConnected, 10));
        }

        /// <summary>
        /// The client connects to the in-process server's login port on loopback, with the given
        /// name and an empty password.
        /// </summary>
        internal static LocalPlayer Player(World world, string name) => new()
        {
            UserName = name, Pwd = "", LoginSeverHost = "127.0.0.1", LoginSeverPort = world.Server.LoginPort
        };
    }
}
