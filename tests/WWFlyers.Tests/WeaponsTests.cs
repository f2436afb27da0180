// Weapons and world through the game's own code: a tracer hits a built plane, a dropped bomb bursts at the ground, high scores persist, markers sit on the projection.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>
    /// Builds planes and a ground target in a batch-mode game and calls the weapon, score and
    /// marker code directly. It steps frames until a projectile object is gone, then checks its
    /// effect. Each test opens its own Game in a using block.
    /// </summary>
    [Collection("Engine")]
    public class WeaponsTests
    {
        static GameObject Plane(Team team, Vector3 pos, Quaternion rot) =>
            PlaneFactory.Build(PlaneCatalog.I.planes[0], team, "Target", false, pos, rot);

        [Fact]
        public void TracerFiredAtAPlaneHitsItsColliderAndLowersItsHealth()
        {
            using (new Game("-batchmode"))
            {
                var hp = Plane(Team.Central, new Vector3(0f, 300f, 0f), Quaternion.identity).GetComponent<Damageable>();
                float full = hp.Health;
                // The tracer starts 300 ahead on z at the plane's height and faces back along -z
                // onto it. A destroyed Unity object compares equal to null, which ends the wait,
                // and the 8 passed in is the exact health lost.
                var shot = Tracer.Fire(new Vector3(0f, 300f, 300f), Quaternion.LookRotation(Vector3.back), null, 420f, 8f, Vector3.zero);
                Assert.True(Game.Until(() => shot == null, 100));
                Assert.Equal(full - 8f, hp.Health);
            }
        }

        [Fact]
        public void DroppedBombFallsAndBurstsAtTheGround()
        {
            using (new Game("-batchmode"))
            {
                var bomber = Plane(Team.Allies, new Vector3(0f, 120f, 0f), Quaternion.identity);
                var bay = bomber.GetComponent<BombBay>();
                Vector3 from = bomber.transform.TransformPoint(bay.dropPoint);
                Vector3 v = bomber.GetComponent<PlaneController>().Velocity;
                // Predicts where the bomb lands from the fall time sqrt(2h/g) times the plane's
                // velocity, ignoring drag: about 120 m of height gives about 4.9 s, so at 50 m/s
                // the bomb lands about 247 m ahead; the tank sits 4 m beside that point.
                Vector3 under = from + v * Mathf.Sqrt(2f * from.y / -Physics.gravity.y);
                var tank = new GameObject("Tank");
                tank.transform.position = new Vector3(under.x + 4f, 0f, under.z);
                var hp = tank.AddComponent<Damageable>();
                hp.kind = TargetKind.Tank; hp.team = Team.Central; hp.maxHealth = 500f;
                Assert.True(bay.Drop());
                var bomb = bay.LastBomb;
                Vector3 last = bomb.transform.position;
                // The last position is kept each frame because the bomb object is gone once it
                // bursts; a final height of 0 to 3 shows it burst at the ground.
                Assert.True(Game.Until(() => { if (bomb != null) last = bomb.transform.position; return bomb == null; }, 500));
                Assert.InRange(last.y, 0f, 3f);
                // Health of 1 to 499 out of 500 means the tank was damaged but not destroyed.
                Assert.InRange(hp.Health, 1f, 499f);
            }
        }

        [Fact]
        public void RoundSubmitWritesHighScoresAndAFreshReadGivesThemBack()
        {
            using (var g = new Game("-batchmode"))
            {
                var cache = typeof(HighScores).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static);
                cache.SetValue(null, null);                         // as at a launch: nothing read yet
                string r = HighScores.SubmitRound(GameMode.Classic, Era.WW1, new[] { new PilotRecord { isHuman = true, name = "Ace", score = 750 } });
                Assert.Contains("NEW HIGH SCORE", r);
                string saved = File.ReadAllText(Path.Combine(g.Data, "high_scores.json"));
                Assert.Contains("\"Ace\"", saved);
                Assert.Contains("Classic|WW1|SinglePlayer|Air", saved);   // the enums' names are the saved key
                // Clearing the cache again makes the second submit read the file back; Rookie's 90
                // does not beat 750, so the reply names the stored score.
                cache.SetValue(null, null);
                r = HighScores.SubmitRound(GameMode.Classic, Era.WW1, new[] { new PilotRecord { isHuman = true, name = "Rookie", score = 90 } });
                Assert.StartsWith("HIGH SCORE  750 by Ace", r);
            }
        }

        [Fact]
        public void MarkerSitsWhereTheCameraProjectsThePlane()
        {
            using (new Game("-batchmode"))
            {
                MatchManager.I.StartMatch(Team.Allies, 0, PlayerRole.Pilot);
                Game.Frames(5);
                var cam = Camera.main.transform;
                var foe = Plane(Team.Central, cam.position + cam.forward * 200f + cam.up * 30f, cam.rotation);
                Game.Frames(1);
                Vector3 sp = Camera.main.WorldToScreenPoint(foe.transform.position + Vector3.up * 7f);
                var tags = Object.FindFirstObjectByType<WorldMarkers>().GetComponentsInChildren<RectTransform>()
                    .Where(t => t.name == "Tag");
                // The plane's tag must sit at the screen point 7 above the plane's origin, raised
                // 4 pixels, within 0.01.
                Assert.Contains(tags, t => Vector2.Distance(t.position, new Vector2(sp.x, sp.y + 4f)) < 0.01f);
            }
        }
    }
}
