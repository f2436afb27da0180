// Bomber Escort chosen in the menus: the city and the bomber stream, a bomb on a building, the end with the mission bonus, ground units round the buildings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class EscortTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these copies are taken just before it runs
        /// and put back in Dispose.
        /// </summary>
        readonly GameMode mode = MatchRules.Mode;
        readonly bool night = MatchRules.NightRaid;
        readonly int slots = MatchRules.EscortSlots;

        // The menu choices are statics: they go back after each test.
        public void Dispose() { MatchRules.Mode = mode; MatchRules.NightRaid = night; MatchRules.EscortSlots = slots; }

        /// <summary>
        /// Strips rich-text tags, so "&lt;b&gt;POINTS&lt;/b&gt;  0" becomes "POINTS  0".
        /// </summary>
        static string Plain(string s) => Regex.Replace(s, "<[^>]*>", "");
        /// <summary>
        /// Sorting by index keeps bombers[0] the same bomber on every call.
        /// </summary>
        static BomberFlight[] Bombers() => UnityEngine.Object.FindObjectsOfType<BomberFlight>().OrderBy(b => b.index).ToArray();

        /// Title → Single Player → MODE: BOMBER ESCORT (→ NIGHT RAID: ON) → TAKE OFF; two pilots a side keep it quick.
        static void TakeOff(bool night = false)
        {
            Click("Single Player");
            // The button shows the current mode; one click moves it on to Bomber Escort, after
            // which the night button reads OFF.
            Click("MODE: CLASSIC BATTLE");
            if (night) Click("NIGHT RAID: OFF");
            // Set directly rather than through the menu; it must be set before TAKE OFF for the
            // match to use it.
            MatchRules.EscortSlots = 2;
            Click("TAKE OFF");
            Game.Frames(3, 0.05f);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EscortFromTheMenuBuildsTheCityAndFliesTheBomberStreamWithEscortsAndRaiders(bool night)
        {
            using (Windowed())
            {
                TakeOff(night);
                // The menu writes its choices to PlayerPrefs, so this checks the mode and night
                // values it stored.
                Assert.Equal((1, night ? 1 : 0), (PlayerPrefs.GetInt("ww_mode"), PlayerPrefs.GetInt("ww_night_raid")));
                Assert.Equal(MatchState.Playing, MM.State);
                Assert.Equal(Team.Allies, MM.PlayerTeam);
                Assert.Equal(night, Night.On);
                Assert.True(CityBuilder.Total > 1000);
                var info = EscortDirector.Info;
                var bombers = Bombers();
                Assert.True(info.bombersTotal > 0);
                Assert.Equal((bombers.Length, bombers.Length, CityBuilder.Total, 0), (info.bombersTotal, info.bombersAlive, info.buildingsTotal, info.buildingsDown));
                // The exact spacing is checked, so any change in the bar's layout breaks this
                // line.
                Assert.Equal("POINTS  0     BOMBERS  " + bombers.Length + "/" + bombers.Length + "     BUILDINGS  0/" + CityBuilder.Total, Plain(Text("ScoreBar")));
                float z = bombers.Average(b => b.transform.position.z);
                bool raid = false;   // a raider's guns strike a bomber
                // With |= the flag stays true after the first raider hit on a bomber; hits with no
                // attacker or from the Allies leave it as it is.
                Action<Damageable, float> hit = (d, _) => raid |= EscortDirector.IsBomberPlane(d) && d.LastAttacker != null && d.LastAttacker.team == Team.Central;
                Damageable.AnyDamage += hit;
                try { Assert.True(Game.Until(() => raid, 600, 0.1f)); }
                finally { Damageable.AnyDamage -= hit; }
                Assert.True(bombers.Average(b => b.transform.position.z) > z + 50f);
                // Every allied bot has to stay within 400 of a bomber.
                Assert.All(Bots(Team.Allies), o => Assert.True(EscortDirector.I.DistToBomber(o.transform.position) < 400f));
            }
        }

        [Fact]
        public void ABombOnAHouseBringsItDownAndTheHudCountsIt()
        {
            using (Windowed())
            {
                TakeOff();
                var plane = MM.PlayerPlane;
                float speed = plane.GetComponent<PlaneController>().speed, h = 15f;
                // A health cap of 120 or less picks a small building that one bomb is expected to
                // bring down.
                var house = CityBuilding.All.First(b => b.GetComponent<Damageable>().maxHealth <= 120f);   // a house or a cottage
                var roof = house.box.bounds.center + Vector3.up * house.box.bounds.extents.y;
                // The plane is put behind the roof by the distance it covers while a bomb falls h:
                // t = sqrt(2h/9.81), about 1.75 s for h = 15, so at speed 50 it starts about 87
                // behind, facing +z.
                plane.transform.SetPositionAndRotation(roof + new Vector3(0f, h, -speed * Mathf.Sqrt(2f * h / 9.81f)), Quaternion.identity);
                var bay = plane.GetComponent<BombBay>();
                Assert.True(bay.Drop());
                var bomb = bay.LastBomb;
                plane.transform.position += Vector3.up * 300f;   // the plane pulls up and away
                // After Destroy, Unity's == null is true, so this waits up to 60 steps for the
                // bomb to explode.
                Assert.True(Game.Until(() => bomb == null, 60, 0.05f));
                Assert.True(house.GetComponent<Damageable>().Dead);
                Assert.True(house.collapsed);
                int down = EscortDirector.Info.buildingsDown;
                // The HUD count has to match the number of dead buildings exactly, including any
                // other building the blast took down.
                Assert.Equal(CityBuilding.All.Count(b => b.GetComponent<Damageable>().Dead), down);
                Assert.True(down >= 1);
                // One frame lets the score bar redraw with the new count.
                Game.Frames(1);
                Assert.Contains("BUILDINGS  " + down + "/" + CityBuilder.Total, Plain(Text("ScoreBar")));
            }
        }

        [Fact]
        public void TheRoundEndsWhenTheLastBomberShortOfTheCityFallsAndTheSurvivorsBonusIsShared()
        {
            using (Windowed())
            {
                TakeOff();
                // Two buildings are knocked down for each ally, so the bonus splits evenly: with 2
                // allies, down is 4, 4 x 1 surviving bomber is 4, shared gives each 2.
                int allies = MM.Records.Count(r => r.team == Team.Allies), down = 2 * allies;
                foreach (var cb in CityBuilding.All.Take(down).ToList()) cb.GetComponent<Damageable>().Hit(1e6f, null);
                var bombers = Bombers();
                var through = bombers[0].transform;   // one bomber has made it through the city
                // z 1600 lies past the city's far edge (the walker's goal is z 1580), so this
                // bomber counts as through and stays alive.
                through.position = new Vector3(through.position.x, through.position.y, 1600f);
                var raider = Bots(Team.Central)[0];
                foreach (var b in bombers.Skip(1))
                {
                    // The round has to stay in play until the last bomber short of the city falls.
                    Assert.Equal(MatchState.Playing, MM.State);
                    b.GetComponent<Damageable>().Hit(1e6f, raider);
                    Game.Frames(2, 0.05f);
                }
                Assert.Equal(MatchState.Ended, MM.State);
                var info = EscortDirector.Info;
                Assert.Equal((1, down), (info.bombersAlive, info.buildingsDown));
                Assert.Equal(Team.Allies, MM.Winner);
                Assert.Equal(2, MM.PlayerRec.score);   // no kills of his own: his share of down x 1
                Assert.Equal(down, MM.TeamScore(Team.Allies));
                Game.Frames(1);
                var end = Person.Find("MISSION RESULTS");
                Assert.NotNull(end);
                Assert.Contains("Mission bonus  " + down + " buildings destroyed  x  1 bombers surviving  =  " + down, Plain(end.GetComponent<TMPro.TMP_Text>().text));
            }
        }

        [Fact]
        public void AWalkerSteeredByTheCityGridCrossesTheCityWithoutEnteringABuilding()
        {
            using (Windowed())
            {
                TakeOff();
                Vector3 p = new Vector3(0f, 0f, 560f), goal = new Vector3(0f, 0f, 1580f);   // straight north along x 0 runs into houses
                Assert.Contains(CityBuilding.All, b => Mathf.Abs(b.transform.position.x) < 3f);
                float speed = 4f, dt = 0.1f;
                int steps = 0;
                for (; steps < 4000 && Vector2.Distance(new Vector2(p.x, p.z), new Vector2(goal.x, goal.z)) > 3f; steps++)
                {   // as GroundUnit moves: the grid's heading when it has one, then pushed out of the walls
                    Vector3 dir = new Vector3(goal.x - p.x, 0f, goal.z - p.z).normalized;
                    // Steer may give no heading or a zero one; then the straight line to the goal
                    // is kept.
                    if (CityGrid.Steer(p, goal, out var g, false) && g != Vector3.zero) dir = g;
                    p += dir * speed * dt;
                    CityGrid.PushOut(ref p, 0.9f, dir, speed * dt);
                    p.y = BattleCatalog.TerrainHeight(p.x, p.z);
                    // DistanceTo is 0 only for a point inside a building's box, checked at the
                    // box's centre height, so the height of p cannot decide it.
                    var inside = CityBuilding.All.FirstOrDefault(b => b.DistanceTo(new Vector3(p.x, b.box.bounds.center.y, p.z)) == 0f);
                    Assert.True(inside == null, "step " + steps + " at " + p + " in " + inside?.name);
                }
                // 4000 steps of 0.4 allow 1600 of walking against a straight-line distance of
                // 1020, so hitting the cap means the walker stalled.
                Assert.True(steps < 4000, "stuck at " + p);
            }
        }
    }
}
