// The start: the player boots the game and the start builds what the main scene held; -demo records a scene to a WAV, -uipage/-uishot capture a menu page, both then quit.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using WWFlyers.Net;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, which these need because the engine
    /// state they check (Camera.main, the singletons, PlayerPrefs) is shared.
    /// </summary>
    [Collection("Engine")]
    public class BootTests
    {
        [Fact]
        public void StartBuildsTheSceneAndRunsFrames()
        {
            using (new Game("-batchmode"))
            {
                Camera cam = Camera.main;
                Assert.NotNull(cam);
                // The main camera has to carry all four camera behaviours at once.
                Assert.NotNull(cam.GetComponent<SpectatorCam>());
                Assert.NotNull(cam.GetComponent<GunnerCam>());
                Assert.NotNull(cam.GetComponent<VictoryCam>());
                Assert.NotNull(cam.GetComponent<ChaseCamera>());
                Assert.NotNull(RenderSettings.sun);
                Assert.NotNull(Terrain.activeTerrain);
                Assert.NotNull(GameObject.Find("Nature"));
                Assert.NotNull(GameObject.Find("Trenches"));
                Assert.NotNull(BattleCatalog.I);
                Assert.NotEmpty(PlaneCatalog.I.planes);
                Assert.NotNull(Object.FindFirstObjectByType<ArmySpawner>());
                Assert.NotNull(MatchManager.I);
                // A plain start must leave networking offline until a host or join is asked for.
                Assert.Equal(NetMode.Offline, NetSession.I.Mode);
            }
        }

        [Fact]
        public void LobbyChoiceTravelsAsTheBytesTheLobbyListReads()
        {
            using (Game.Windowed())
            {
                Assert.True(NetSession.I.StartHost("Ace", Game.FreePort()));
                // The frames let the host open the lobby's pick page before the clicks look for
                // its buttons.
                Game.Frames(2);
                Assert.True(UnityEngine.Headless.Person.Click("CENTRAL POWERS"));   // the lobby's pick page
                Assert.True(UnityEngine.Headless.Person.Click("INFANTRY"));
                Game.Frames(2);
                LobbyPlayer me = NetSession.I.GetLobbyPlayers().Single();
                Assert.Equal(new byte[] { 2, 2 }, new[] { me.team, me.role });   // Central and infantry on the wire
                // The lobby list has to show the name wrapped in rich-text tags (">Ace<") and the
                // role in lower case, built from the same two bytes.
                Assert.Contains(Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), t => t.text.Contains(">Ace<") && t.text.Contains("infantry"));
                // Hosting is stopped before the game is disposed.
                NetSession.I.Stop();
            }
        }

        [Fact]
        public void DemoSceneRecordsItsSoundToAWavAndQuits()
        {
            // the player in a process of its own, as a developer starts it: the game reads -demo once a run
            string data = Path.Combine(Path.GetTempPath(), "wwdemo-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                using var player = Game.Player(data, _ => { }, Game.Window.Concat(new[] { "-demo", "infantry", "-demotime", "1", "-demowarm", "0" }).ToArray());
                bool quit = player.WaitForExit(60000);   // 3 s wait, then 1 s recorded
                // Kill(true) ends the whole process tree, so a hung player is gone before the
                // assert fails.
                if (!quit) player.Kill(true);
                Assert.True(quit);
                byte[] wav = File.ReadAllBytes(Path.Combine(data, "infantry.wav"));
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
                // The first 44 bytes are the WAV header, so this asks for more than 48000 bytes of
                // samples; the message shows the real length on failure.
                Assert.True(wav.Length > 44 + 48000, wav.Length.ToString());
            }
            finally { try { Directory.Delete(data, true); } catch (IOException) { } }
        }

        [Fact]
        public void UiPageOpensAtStartAndItsShotIsWrittenBeforeQuitting()
        {
            string png = Path.Combine(Path.GetTempPath(), "wwshot-" + System.Guid.NewGuid().ToString("N") + ".png");
            try
            {
                using (new Game(Game.Window.Concat(new[] { "-uipage", "host", "-uishot", png }).ToArray()))
                {
                    Assert.True(Game.Shows("HOST A GAME"));
                    // With -uipage the host page opens straight away, so the title menu never
                    // appears.
                    Assert.False(Game.Shows("Single Player"));
                    Assert.True(Game.Until(() => Engine.QuitRequested, 100, 0.1f));   // 4 s, shot, 1.5 s
                    // These are the first four bytes of the PNG signature: the shot is on disk by
                    // the time the quit is requested.
                    Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png).Take(4));
                }
            }
            finally { File.Delete(png); }
        }
    }
}
