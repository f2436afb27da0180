// The network session across two processes of the player (unattended server as a child, client in-process).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using WWFlyers.Net;
using Xunit;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class NetSessionTests
    {
        // Steps frames at about real time (the other process runs at real time) until done() holds or the time is up.
        static bool Wait(Func<bool> done, int seconds = 60)
        {
            // Timed by the wall clock rather than by frame count, because the child server runs at
            // real time; each pass steps one frame and sleeps 20 ms.
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds) { Game.Frames(1); Thread.Sleep(20); }
            return done();
        }

        [Fact]
        public void ClientJoinsTheServerByAddressEntersTheBattleAndChats()
        {
            var log = new List<string>();
            // The log is filled from the child's output-reading thread, so both reads and writes
            // lock it.
            bool Logged(string line) { lock (log) return log.Contains(line); }
            string data = Path.Combine(Path.GetTempPath(), "wwserver-" + Guid.NewGuid().ToString("N"));
            // The server runs as a child process in batch mode without graphics, with its own data
            // folder kept apart from the client's.
            using var server = Game.Player(data, line => { lock (log) log.Add(line); }, "-batchmode", "-nographics", "-server");
            try
            {
                // Stops early if the server exits, so the next assert reports that instead of
                // waiting out 60 s.
                Assert.True(Wait(() => Logged("[server] listening on port " + NetSession.Port) || server.HasExited), "server did not start");
                Assert.False(server.HasExited);
                // The in-process client joins by address as Bob on the Central side.
                using (new Game("-batchmode", "-join", "127.0.0.1", "-name", "Bob", "-team", "central", "-autoenter"))
                {
                    var chat = new List<ChatMsg>();
                    Action<ChatMsg> heard = m => chat.Add(m);
                    NetSession.ChatReceived += heard;
                    try
                    {
                        var mm = MatchManager.I;
                        // Both ends must agree: the client reports Connected, and the server's log
                        // carries the join line.
                        Assert.True(Wait(() => NetSession.I.Connected && Logged("[chat] Bob joined the game.")));
                        Assert.Equal(NetMode.Client, NetSession.I.Mode);
                        Assert.True(NetSession.I.ServerIsDedicated);
                        // Bob is listed on Central and not as host, because the server holds that
                        // seat.
                        Assert.True(Wait(() => NetSession.I.GetLobbyPlayers().Any(p => p.name == "Bob" && (Team)p.team == Team.Central && !p.host), 10));

                        Assert.True(Wait(() => mm.State == MatchState.Playing && mm.Local.plane != null));   // the server spawned our plane
                        Assert.True(mm.Local.inBattle);
                        Assert.Equal(Team.Central, mm.Local.team);

                        NetSession.SendChatFromLocal("hello");
                        // The chat must reach both the server's log and the client's ChatReceived
                        // event.
                        Assert.True(Wait(() => Logged("[chat] Bob: hello") && chat.Any(m => m.from == "Bob" && m.text == "hello"), 10));

                        server.Kill();
                        // Killing the server must drop the client back to Offline, with an error
                        // text set and the Join object present.
                        Assert.True(Wait(() => NetSession.I.Mode == NetMode.Offline, 20));
                        Assert.NotEmpty(NetSession.I.LastError);
                        Assert.NotNull(GameObject.Find("Join"));
                    }
                    finally { NetSession.ChatReceived -= heard; }
                }
            }
            finally
            {
                // Kill(true) takes the whole process tree down if a failed assert left the server
                // running.
                if (!server.HasExited) server.Kill(true);
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
