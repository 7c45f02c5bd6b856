using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using com.game;
using com.game.config;
using com.game.pixelmap;
using com.syrorel.log4unity;
using com.ui;
using Cysharp.Threading.Tasks;
using DefaultNamespace;
using DefaultNamespace.model;
using GameServer;
using UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace tests.flow
{
    /// <summary>A fresh world: the stand-in server on free ports, the settings pointed at it, prefs in a temp folder,
    /// the example's assets and boot objects (AppMain, GameStart); disposing resets what would leak into the next test.</summary>
    public sealed class World : IDisposable
    {
        public readonly StandInServer Server = new();
        public static readonly List<(LogType type, string text)> Logs = new();

        public World(bool boot = true)
        {
            FrameLoop.Bind();
            Reset();
            lock (Logs) Logs.Clear();
            Debug.unityLogger.logHandler = new Capture();
            // log4net writes to the engine's log through the player's default handler when one is kept
            typeof(Log4UnitySetup).GetProperty(nameof(Log4UnitySetup.DefaultHandle))!.SetValue(null, null);
            Application.persistentDataPath = Directory.CreateTempSubdirectory("flow").FullName;
            Server.Start();
            AppConst.SocketAddress = AppConst.LogAdress = "127.0.0.1";
            AppConst.SocketPort = Server.LoginPort;
            example.Assets.Register();
            if (boot) Boot();
        }

        public static void Boot()
        {
            new GameObject("AppMain", typeof(AppMain));
            new GameObject("GameStart", typeof(GameStart));
        }

        public static GameRoom Room => Object.FindObjectOfType<GameRoom>();

        /// <summary>Runs frames until the start has entered the room and shown WndMain; closes WndAbout shown over the map.</summary>
        public GameRoom EnterRoom()
        {
            Assert.True(Until(() => Shown("WndMain")), "room not entered");
            if (Shown("WndAbout")) Tap(example.Assets.CloseButton.x, example.Assets.CloseButton.y);
            Assert.False(Shown("WndAbout"));
            return Room;
        }

        /// <summary>The colour the room's map texture shows at a server cell index.</summary>
        public static Color32 Pixel(int index)
        {
            var (x, y) = MapSummary.GIndexToXY(index);
            var (u, v) = Room.PixelMap.XY2UV(x, y);
            return Object.FindObjectOfType<PixelMapRenderer>().Texture2DBuff.GetPixel(u, v);
        }

        /// <summary>The server cell index of the pixel under a screen point.</summary>
        public static int PixelAt(float x, float y)
        {
            Input.SetMouse(new Vector2(x, y));
            var p = Object.FindObjectOfType<PixelMapSelector>().GetPixelPointed().Value;
            return MapSummary.XYToGIndex(p.x, p.y);
        }

        /// <summary>The colour number the server holds for a cell of the room's map, -1 for none.</summary>
        public int Painted(int index)
        {
            lock (Server.Gate)
                return Server.Maps.Single(m => m.Id == Room.PixelMap.MapID).Cells.TryGetValue(index, out var c) ? c.Color : -1;
        }

        public static bool Until(Func<bool> condition, float timeout = 20) => FrameLoop.RunUntil(condition, timeout);

        /// <summary>Windows and flow texts on the UI canvas, shown now.</summary>
        public static IEnumerable<Transform> OnCanvas() => UIManager.Instance?.UICanvas is { } c
            ? Enumerable.Range(0, c.transform.childCount).Select(c.transform.GetChild).Where(t => t.gameObject.activeSelf)
            : Enumerable.Empty<Transform>();

        public static bool Shown(string window) => OnCanvas().Any(t => t.name.StartsWith(window));

        public static IEnumerable<string> FlowTexts() =>
            OnCanvas().Select(t => t.GetComponent<ComFlowText>()).Where(f => f != null).Select(f => f.RichMessage);

        /// <summary>One finger down and up at p (screen pixels), the mouse following it, as the example's tap;
        /// after the flow texts, which would take the tap, have gone.</summary>
        public static void Tap(float x, float y)
        {
            Assert.True(Until(() => !FlowTexts().Any()));
            var p = new Vector2(x, y);
            Input.SetMouse(p);
            Input.SetTouches(new Touch { fingerId = 0, position = p });
            FrameLoop.RunFrames(3);
            Input.SetTouches();
            FrameLoop.RunFrames(3);
        }

        /// <summary>Runs the frame loop until the game's task ends; its exception, or null.</summary>
        public static Exception Run(Func<UniTask> job, float timeout = 20)
        {
            var task = Await(job);
            Assert.True(Until(() => task.IsCompleted, timeout), "job did not end");
            return task.Exception?.InnerException;
        }

        static async Task Await(Func<UniTask> job) => await job();

        /// <summary>Ends the run as the player does: the game's objects go, its statics start again.</summary>
        public static void Reset()
        {
            Application.Quit();
            Host.Reset();
            typeof(UIManager).GetProperty(nameof(UIManager.Instance))!.SetValue(null, null);
            GlobalData.Instance.LoginNotice = null;
            Input.SetTouches();
            Input.SetMouse(Vector2.zero);
            FrameLoop.RunFrames(2);
        }

        public void Dispose()
        {
            Server.Stop();
            Reset();
            AppConst.SocketPort = 8101;
            AppConst.ForceUser = null;
            AppConst.EnableVersionVerification = false;
            AppConst.AutoPullMapInvertSecond = 10;
            AppConst.HandshakeTimeout = 10;
            Directory.Delete(Application.persistentDataPath, true);
        }

        sealed class Capture : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                lock (Logs) Logs.Add((logType, string.Format(format, args)));
            }

            public void LogException(Exception exception, Object context) => LogFormat(LogType.Exception, context, "{0}", exception);
        }
    }
}
