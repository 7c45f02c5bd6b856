/*
 * Lua integration tests that keep Unity side effects inside each test. Logs captures Debug output
 * in place of the previous handler. LuaFixture points persistentDataPath at a temporary folder,
 * binds FrameLoop to this thread and resets Host, then restores all of it in Dispose. The tests
 * install LuaManager, run Lua that reaches C# types, start tutorial components and check that the
 * console component re-runs its file when it is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.game.config;
using com.syrorel.Lua;
using com.ui.uiloader;
using Tutorial;
using UnityEngine;
using Xunit;

namespace tests.lua
{
    /// <summary>Keeps what Debug logs while it is installed; Dispose puts the previous handler back.</summary>
    public sealed class Logs : ILogHandler, IDisposable
    {
        /// <summary>
        /// The field initializer captures the handler in place before the constructor installs this
        /// one, so Dispose restores it.
        /// </summary>
        readonly ILogHandler previous = Debug.unityLogger.logHandler;
        public readonly List<string> Lines = new List<string>();
        public Logs() => Debug.unityLogger.logHandler = this;
        public bool Has(string text) { lock (Lines) return Lines.Exists(l => l.Contains(text)); }
        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            // Messages may come from other threads, so Lines is locked both here and in Has.
            lock (Lines) Lines.Add(logType + " " + string.Format(format, args));
        }
        public void LogException(Exception exception, UnityEngine.Object context)
        {
            lock (Lines) Lines.Add("Exception " + exception);
        }
        public void Dispose() => Debug.unityLogger.logHandler = previous;
    }

    /// <summary>A frame loop on this thread, player prefs (and optionally data) in a temp folder, all put back after.</summary>
    public class LuaFixture : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own empty folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "lua-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both paths are captured before any test changes them, so Dispose can put them back.
        /// </summary>
        readonly string dataPath = Application.dataPath, persistent = Application.persistentDataPath;
        protected readonly Logs Log = new Logs();

        protected LuaFixture()
        {
            Directory.CreateDirectory(Dir);
            Application.persistentDataPath = Dir;
            FrameLoop.Bind();
            // Host is reset on entry and on exit, so state left by another test can't leak in or
            // out.
            Host.Reset();
        }

        public void Dispose()
        {
            Host.Reset();
            Log.Dispose();
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistent;
            Directory.Delete(Dir, true);
        }
    }

    public class LuaTests : LuaFixture
    {
        [Fact]
        public void LuaManagerRunsTheInstallingScriptWhenThereIsOneAndTicks()
        {
            // Install still loads when no installing script exists. The instance is then disposed
            // and one frame is run before the second install.
            LuaManager.Install();
            Assert.True(LuaManager.Instance.IsLoaded);
            LuaManager.Instance.Dispose();
            FrameLoop.RunFrame();

            Application.dataPath = Dir;
            var lua = Path.Combine(Dir, "Resources", "Lua");
            Directory.CreateDirectory(lua);
            // With dataPath pointing at Dir, this file is the installing script. It prints a line
            // and sets the static BaseClass.BSF to 7 from Lua.
            File.WriteAllText(Path.Combine(lua, "OnLuaManagerInstalling.lua.txt"), "print('installing') CS.Tutorial.BaseClass.BSF = 7");
            LuaManager.Install();
            Assert.True(Log.Has("installing"));
            Assert.Equal(7, BaseClass.BSF);
            FrameLoop.RunFor(1.2f);
            // Ticking for 1.2 seconds must log no line that mentions LuaManager.
            Assert.False(Log.Has("LuaManager"));
            // BSF is static, so it is set back for the tests that run later.
            BaseClass.BSF = 1;
        }

        [Fact]
        public void ALineReachesCSharpAndChangesAGameSetting()
        {
            LuaManager.Install();
            AppConst.CameraBreath = true;
            StandardViewMonoBehaviour.DoCommand(@"local d = CS.Tutorial.DerivedClass()
d.DMF = 5 d.BMF = 3
d:GenericMethodOfString() d:BMFunc() CS.Tutorial.BaseClass.BSFunc()
sum = d:GetSomeData() + d:GetSomeBaseData()
CS.com.game.config.AppConst.CameraBreath = false");
            // DMF 5 plus BMF 3 gives sum 8. Lua returns numbers as double, hence 8d.
            Assert.Equal(8d, LuaManager.Instance.luaEnv.DoString("return sum")[0]);
            foreach (var line in new[] { "GenericMethod<System.String>, DMF = 5", "Derived Member Func, BMF = 3", "BSF = " + BaseClass.BSF, "GetSomeData ret = 5", "GetSomeBaseData ret = 3" })
                Assert.True(Log.Has(line), line);
            // The last Lua line turns the C# setting off directly.
            Assert.False(AppConst.CameraBreath);
        }

        [Theory]
        [InlineData(typeof(ByString), "hello world")]
        [InlineData(typeof(ByFile), "byfile.lua.txt loaded by require")]
        public void TutorialsRun(Type tutorial, string printed)
        {
            new GameObject("Tutorial", tutorial);
            // Adding the component starts it, and two frames give its script time to run and
            // print.
            FrameLoop.RunFrames(2);
            Assert.True(Log.Has(printed));
        }

        [Fact]
        public void ConsoleRunsItsFileWhenWrittenUntilSwitchedOff()
        {
            LuaManager.Install();
            var file = Path.Combine(Dir, "console.lua");
            var console = new GameObject("DebugerConsole").AddComponent<DebugerConsolePlaneByLua>();
            console.LuaAssetPath = file;
            console.DoLuaAssetOnWrited = true;
            FrameLoop.RunFrame();
            // With no file written yet, the first frame switches DoLuaAssetOnWrited off.
            Assert.False(console.DoLuaAssetOnWrited);

            File.WriteAllText(file, "print('v1')");
            console.DoLuaAssetOnWrited = true;
            Assert.True(FrameLoop.RunUntil(() => Log.Has("v1"), 5));
            File.WriteAllText(file, "print('v2')");
            // Once switched on again, each write to the file is run, first v1 and then v2.
            Assert.True(FrameLoop.RunUntil(() => Log.Has("v2"), 5));
            console.DoLuaAssetOnWrited = false;
            FrameLoop.RunFrame();
            File.WriteAllText(file, "print('v3')");
            FrameLoop.RunFor(1.5f);
            // Once switched off, a new write isn't run even after 1.5 seconds of frames.
            Assert.False(Log.Has("v3"));
        }
    }
}
