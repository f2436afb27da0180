// Test helper: boots the game through the player's engine with its own data folder and steps frames with a fixed delta.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace WWFlyers.Tests
{
    /// Tests that boot the engine run one at a time.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection { }

    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Each Game gets a fresh folder under the temp path, so saved settings from one test never
        /// reach the next. Dispose deletes it.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "wwtest-" + Guid.NewGuid().ToString("N"));

        /// Windowed (the menus run), with a launch check no one answers so no update dialog covers them.
        public static readonly string[] Window = { "-updateurl", "http://127.0.0.1:9/latest.json" };
        public static Game Windowed() => new Game(Window);

        public Game(params string[] args)
        {
            Engine.Boot(typeof(GameUI).Assembly, args, Data);
            Frames(2);
        }

        public static void Frames(int n, float dt = 0.02f)
        {
            for (int i = 0; i < n; i++) Engine.Step(dt);
        }

        /// Steps frames until done() holds, at most max frames (sleeping sleepMs after each for background work); returns done().
        public static bool Until(Func<bool> done, int max = 3000, float dt = 0.02f, int sleepMs = 0)
        {
            // done() is checked before every step, so a condition that already holds costs no
            // frame. The return checks it once more after the last step.
            for (int i = 0; i < max && !done(); i++) { Engine.Step(dt); if (sleepMs > 0) Thread.Sleep(sleepMs); }
            return done();
        }

        /// Clicks like a person (the click must land), then a frame.
        public static void Click(string label)
        {
            // The label doubles as the failure message, so a missed click names its button.
            Assert.True(Person.Click(label), label);
            Frames(1);
        }

        /// A key pressed for one frame and let go, as a person taps it.
        public static void Tap(UnityEngine.InputSystem.Key key)
        {
            // Release waits a frame after Press, so the game sees the key down for exactly one
            // frame.
            Person.Press(key);
            Frames(1);
            Person.Release(key);
            Frames(1);
        }

        public static bool Shows(string label) => Person.Find(label) != null;
        public static string Text(string name) => GameObject.Find(name).GetComponentInChildren<TMPro.TMP_Text>().text;
        public static MatchManager MM => MatchManager.I;
        /// <summary>
        /// Degrees from +Z toward +X. Forward (1,0,0) gives 90, and (0,0,-1) gives 180.
        /// </summary>
        public static float Heading(Transform t) => Mathf.Atan2(t.forward.x, t.forward.z) * Mathf.Rad2Deg;
        public static List<Owner> Bots(Team t) => UnityEngine.Object.FindObjectsOfType<BotPilot>().Select(b => b.GetComponent<Owner>()).Where(o => o.team == t).ToList();

        /// The player program in a process of its own on its own data folder, each line it prints handed to line.
        public static Process Player(string data, Action<string> line, params string[] args)
        {
            // .NET requires UseShellExecute off to redirect standard output.
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WWFlyers.dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["WWFLYERS_DATA"] = data;
            var p = Process.Start(psi);
            // e.Data is null once the stream closes; that end marker is not handed to line.
            p.OutputDataReceived += (s, e) => { if (e.Data != null) line(e.Data); };
            // The handler is attached before reading begins, so no early line is dropped.
            p.BeginOutputReadLine();
            return p;
        }

        /// What run writes to the error stream (where the engine logs exceptions).
        public static string Errors(Action run)
        {
            var err = new StringWriter();
            var was = Console.Error;
            Console.SetError(err);
            try { run(); }
            finally { Console.SetError(was); }
            return err.ToString();
        }

        /// A loopback port nothing listens on now.
        public static ushort FreePort()
        {
            // Port 0 lets the system pick. Once stopped, the port is free again, so another
            // process could take it before the test binds it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            Engine.Shutdown();
            Person.Reset();
            // A folder that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
