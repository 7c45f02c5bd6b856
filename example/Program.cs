// The Unity player's part: settings from the command line, the host's assets, the boot objects, and the frame loop fed
// with input commands read from stdin (see Usage).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using com.game;
using com.game.config;
using com.game.pixelmap;
using com.syrorel.Lua;
using com.ui.uiloader;
using UnityEngine;

namespace example
{
    public static class Program
    {
        const string Usage = @"usage: example [--server HOST:PORT] [--loghost HOST] [--lua FILE] [--i18n] [--verify-version]
stdin, one command a line: frames N | wait SECONDS | tap X Y | drag X1 Y1 X2 Y2 FRAMES | pinch X Y FROM TO FRAMES
  | mouse X Y | mousedrag BUTTON X1 Y1 X2 Y2 FRAMES | scroll DELTA | screenshot FILE.png | quit
(screen pixels, origin bottom left, screen 1280x720; BtnColorN at (80+80N, 40), BtnWndNotice (1220, 680),
BtnWndOption (1220, 620), BtnWndAbout (1220, 560), a window's BtnClose (930, 530); the map's middle at first (640, 360))";

        /// <summary>
        /// Returns 1 after printing the usage for any unknown argument, or for an option whose
        /// value is missing; returns 0 after quit or at the end of input.
        /// </summary>
        public static int Main(string[] args)
        {
            string lua = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server" when i + 1 < args.Length:
                        var hostPort = args[++i].Split(':');
                        AppConst.SocketAddress = hostPort[0];
                        // Without a colon the port keeps its configured value; a port that is not
                        // a number throws out of Main.
                        if (hostPort.Length > 1) AppConst.SocketPort = int.Parse(hostPort[1]);
                        break;
                    case "--loghost" when i + 1 < args.Length:
                        AppConst.LogAdress = args[++i];
                        break;
                    case "--lua" when i + 1 < args.Length:
                        lua = Path.GetFullPath(args[++i]);
                        break;
                    case "--i18n":
                        AppConst.EnableI18NAtFirst = true;
                        break;
                    case "--verify-version":
                        AppConst.EnableVersionVerification = true;
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 1;
                }
            }
            // These defaults apply only when the option is absent, and they replace whatever
            // AppConst held.
            if (!args.Contains("--server")) AppConst.SocketAddress = "127.0.0.1";
            if (!args.Contains("--loghost")) AppConst.LogAdress = "127.0.0.1";

            FrameLoop.Bind();
            Assets.Register();
            new GameObject("AppMain", typeof(AppMain));
            new GameObject("GameStart", typeof(GameStart));
            if (lua != null)
            {
                var console = new GameObject("DebugerConsole").AddComponent<DebugerConsolePlaneByLua>();
                console.LuaAssetPath = lua;
                console.DoLuaAssetOnWrited = true;
            }

            var lines = new BlockingCollection<string>();
            // Stdin is read on a background thread so the frame loop never blocks waiting for a
            // line; CompleteAdding at the end of input lets the loop see IsCompleted and stop.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // The command being played, advanced once per frame; null while idle.
            IEnumerator<object> running = null;
            // showing keeps the last reported UI text, so only changes are printed.
            string command = null, showing = "";
            while (true)
            {
                if (running == null)
                {
                    // TryTake does not wait, so with no line ready a frame still runs.
                    if (lines.TryTake(out command))
                    {
                        var words = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        // A blank line is skipped without running a frame.
                        if (words.Length == 0) continue;
                        if (words[0] == "quit") break;
                        try
                        {
                            // Run is not an iterator itself, so it parses the words right here: a
                            // bad number, a missing word or an unknown command throws into the
                            // catch below, and mouse and scroll set their input at this point.
                            running = Run(words).GetEnumerator();
                        }
                        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                        {
                            Console.WriteLine($"> {command}: {e.Message}\n{Usage}");
                        }
                    }
                    else if (lines.IsCompleted) break;
                }
                // MoveNext does the command's work for this frame before RunFrame, so the input it
                // sets is in place when the frame runs; a frame still runs after the step that
                // ends it.
                if (running != null && !running.MoveNext())
                {
                    running = null;
                    Console.WriteLine($"> {command} done (frame {Time.frameCount}, {Time.time:0.00}s)");
                }
                FrameLoop.RunFrame();
                var now = Showing();
                if (now != showing) Console.WriteLine($"> UI shows: {showing = now}");
            }
            Application.Quit();
            Console.WriteLine("> quit");
            return 0;
        }

        /// <summary>What the UI canvas shows: the windows and the floating texts.</summary>
        static string Showing()
        {
            // Empty until UIManager.Init has made the canvas; inactive children are left out.
            var canvas = com.ui.UIManager.Instance?.UICanvas;
            if (canvas == null) return "";
            // each window by name (with its TxtContent), each floating text by its message
            var shown = Enumerable.Range(0, canvas.transform.childCount).Select(canvas.transform.GetChild)
                .Where(t => t.gameObject.activeSelf)
                .Select(t => t.GetComponent<UI.ComFlowText>() is { } flow ? $"\"{flow.RichMessage}\""
                    : t.name.Replace("(Clone)", "") + (t.GetComponent<StandardViewMonoBehaviour>()?.TxtContent?.text is { } text ? $" \"{text}\"" : ""))
                .ToArray();
            // Example: an active WndNotice showing Hi plus a floating text Ok give WndNotice "Hi",
            // "Ok", with the (Clone) suffix removed.
            return string.Join(", ", shown);
        }

        /// <summary>
        /// The invariant culture makes 0.5 parse the same under any locale; bad text throws
        /// FormatException, which Main reports.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static int N(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Reads the words at index at and at+1 as x and y.
        /// </summary>
        static Vector2 P(string[] w, int at) => new Vector2(F(w[at]), F(w[at + 1]));

        /// <summary>The command as a device applies it: each item is one frame.</summary>
        static IEnumerable<object> Run(string[] w)
        {
            switch (w[0])
            {
                case "frames":
                    return Frames(N(w[1]));
                case "wait":
                    return Wait(F(w[1]));
                case "tap":
                    // A tap takes 5 frames: three with the finger on the point, then two with no
                    // touches.
                    return Drag(P(w, 1), P(w, 1), 2);
                case "drag":
                    return Drag(P(w, 1), P(w, 3), N(w[5]));
                case "pinch":
                    return Pinch(P(w, 1), F(w[3]), F(w[4]), N(w[5]));
                case "mouse":
                    Input.SetMouse(P(w, 1));
                    return Frames(1);
                case "mousedrag":
                    return MouseDrag(N(w[1]), P(w, 2), P(w, 4), N(w[6]));
                case "scroll":
                    Input.SetScroll(F(w[1]));
                    return Frames(1);
                case "screenshot":
                    return Screenshot(w[1]);
                default:
                    throw new FormatException("unknown command");
            }
        }

        static IEnumerable<object> Frames(int n)
        {
            for (var i = 0; i < n; i++) yield return null;
        }

        static IEnumerable<object> Wait(float seconds)
        {
            // The wait ends at the first step where real time has reached the end; wait 0 ends at
            // its first step.
            var end = FrameLoop.RealTime + seconds;
            while (FrameLoop.RealTime < end) yield return null;
        }

        /// <summary>One finger down at from, moved to to over the frames, lifted.</summary>
        static IEnumerable<object> Drag(Vector2 from, Vector2 to, int frames) => Fingers(frames, t => new[] { from + (to - from) * t });

        /// <summary>Two fingers on a horizontal line around the centre, their distance going from one value to the other.</summary>
        static IEnumerable<object> Pinch(Vector2 centre, float from, float to, int frames) => Fingers(frames, t =>
        {
            // Example: from 100 to 300 over 2 frames puts the fingers 100, 200 and 300 apart, each
            // half that distance from the centre.
            var half = new Vector2((from + (to - from) * t) / 2, 0);
            return new[] { centre - half, centre + half };
        });

        /// <summary>The fingers where at(t) puts them, t going from 0 to 1 over the frames, then lifted; the mouse
        /// position follows the first.</summary>
        static IEnumerable<object> Fingers(int frames, Func<float, Vector2[]> at)
        {
            for (var i = 0; i <= frames; i++)
            {
                // There are frames+1 positions; Math.Max avoids dividing by zero when frames is 0,
                // giving t 0 only. Example: 4 frames give t = 0, 0.25, 0.5, 0.75, 1.
                var p = at((float)i / Math.Max(1, frames));
                Input.SetMouse(p[0]);
                // Finger ids follow the array order, so each finger keeps its id across frames.
                Input.SetTouches(p.Select((q, id) => new Touch { fingerId = id, position = q }).ToArray());
                yield return null;
            }
            // One frame with no touches, then one more before the command ends.
            Input.SetTouches();
            yield return null;
            yield return null;
        }

        static IEnumerable<object> MouseDrag(int button, Vector2 from, Vector2 to, int frames)
        {
            for (var i = 0; i <= frames; i++)
            {
                // The button is passed only while moving; the final SetMouse call gives none.
                Input.SetMouse(from + (to - from) * ((float)i / Math.Max(1, frames)), button);
                yield return null;
            }
            Input.SetMouse(to);
            yield return null;
        }

        /// <summary>Writes the map's texture as PNG and prints the camera's position.</summary>
        static IEnumerable<object> Screenshot(string file)
        {
            var renderer = UnityEngine.Object.FindObjectOfType<PixelMapRenderer>();
            // Before the map has a texture, only the camera line is printed.
            if (renderer == null || renderer.Texture2DBuff == null)
                Console.WriteLine("> screenshot: no map yet");
            else
            {
                File.WriteAllBytes(file, renderer.Texture2DBuff.EncodeToPNG());
                Console.WriteLine($"> screenshot {file}: map {renderer.Texture2DBuff.width}x{renderer.Texture2DBuff.height}");
            }
            var camera = Camera.main;
            Console.WriteLine(camera == null ? "> no camera" : $"> camera at {camera.transform.position}");
            // All the work is done in the first step, so the command ends in the same frame.
            yield break;
        }
    }
}
