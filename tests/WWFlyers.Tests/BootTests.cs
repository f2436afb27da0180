// The start: the player boots the game and the start builds what the main scene held.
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
                int frame = Time.frameCount;
                Game.Frames(10);
                Assert.Equal(frame + 10, Time.frameCount);
            }
        }
    }
}
