// The start: the player boots the game and the start builds what the main scene held.
using System.Linq;
using UnityEngine;
using WWFlyers.Net;
using Xunit;

namespace WWFlyers.Tests
{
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
                Assert.Equal(NetMode.Offline, NetSession.I.Mode);
            }
        }

        [Fact]
        public void LobbyChoiceTravelsAsTheBytesTheLobbyListReads()
        {
            using (Game.Windowed())
            {
                Assert.True(NetSession.I.StartHost("Ace", Game.FreePort()));
                Game.Frames(2);
                Assert.True(UnityEngine.Headless.Person.Click("CENTRAL POWERS"));   // the lobby's pick page
                Assert.True(UnityEngine.Headless.Person.Click("INFANTRY"));
                Game.Frames(2);
                LobbyPlayer me = NetSession.I.GetLobbyPlayers().Single();
                Assert.Equal(new byte[] { 2, 2 }, new[] { me.team, me.role });   // Central and infantry on the wire
                Assert.Contains(Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), t => t.text.Contains(">Ace<") && t.text.Contains("infantry"));
                NetSession.I.Stop();
            }
        }
    }
}
