using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.game;
using com.game.config;
using com.game.pixelmap;
using com.ui;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace tests.controls
{
    /// <summary>The example's "PixelMap" scene loaded after AppMain, a 100x60 map on its GameRoom, the camera over the
    /// map's middle; input given as the example's stdin commands; disposing ends the run.</summary>
    public sealed class Scene : IDisposable
    {
        static readonly MethodInfo Run = typeof(example.Program).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);
        public readonly Camera Camera;
        public readonly PixelMapRenderer Map;

        public Scene(float z = -80, Action before = null)
        {
            FrameLoop.Bind();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("controls").FullName;
            AppConst.LogAdress = "127.0.0.1";
            before?.Invoke();
            example.Assets.Register();
            new GameObject("AppMain", typeof(AppMain));
            var load = SceneManager.LoadSceneAsync("PixelMap", LoadSceneMode.Additive);
            FrameLoop.RunUntil(() => load.isDone, 5);
            var map = new PixelMap();
            map.DebugGenerateOnlyPixel(100, 60);
            Object.FindObjectOfType<GameRoom>().PixelMap = map;
            Camera = Camera.main;
            Map = Object.FindObjectOfType<PixelMapRenderer>();
            FrameLoop.RunFrames(2);
            Camera.transform.position = new Vector3(50, 30, z);
            FrameLoop.RunFrames(2);
        }

        public Vector3 At => Camera.transform.position;
        public T On<T>() where T : Component => Camera.GetComponent<T>();

        /// <summary>World size of a screen pixel on the map, the camera at distance d (field of view 60, 720 pixels high).</summary>
        public static float Pixel(float d) => (float)(2 * d * Math.Tan(Math.PI / 6) / 720);

        /// <summary>Each line as the example applies it, a frame per step.</summary>
        public static void Cmd(params string[] lines)
        {
            foreach (var line in lines)
            foreach (var _ in (IEnumerable<object>)Run.Invoke(null, new object[] { line.Split(' ') }))
                FrameLoop.RunFrame();
        }

        public void Dispose()
        {
            tests.flow.World.Reset();
            Directory.Delete(Application.persistentDataPath, true);
        }
    }
}
