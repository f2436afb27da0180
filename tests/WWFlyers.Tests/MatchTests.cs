// A whole round through the game's own menus and calls: take-off among bots, kills and scoring, the round's end, the next round, votes, bail-outs, the ground roles, team orders, spectating from the pause menu, choosing the war.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.InputSystem;
using WWFlyers.Net;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class MatchTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the settings as the
        /// previous test left them, and Dispose can restore them after the constructor sets
        /// TeamSize to 3.
        /// </summary>
        readonly int teamSize = NetSession.TeamSize, scoreLimit = NetSession.ScoreLimit;
        readonly float matchSeconds = NetSession.MatchSeconds;

        // Small sides keep the frames quick; the server settings go back after each test.
        public MatchTests() { NetSession.TeamSize = 3; }
        // The war is a static too: back to WWI, as a fresh start has it.
        public void Dispose()
        {
            // All three are restored even when a test changed only one, so a later test in the
            // collection never inherits a score limit of 1 or a two-second round.
            NetSession.TeamSize = teamSize; NetSession.ScoreLimit = scoreLimit; NetSession.MatchSeconds = matchSeconds;
            MatchRules.SetEra(Era.WW1);
        }

        /// Title → Single Player → (side, plane or role) → the start button, then a few frames of the round.
        static void TakeOff(string role = null, string start = "TAKE OFF", Team team = Team.Allies, int plane = 0)
        {
            Click("Single Player");
            // Each Click asserts that the label was hit and then steps one frame, so a missing
            // button fails here with the label as the message.
            if (role != null) Click(role);
            // Allies is the default side, so only another side is clicked; the button text is the
            // side's display name in upper case.
            if (team != Team.Allies) Click(TeamInfo.Name(team).ToUpper());
            // The index counts into the side's own plane list from ForTeam, not the whole catalog;
            // plane 0 is left as the page has it.
            if (plane != 0) Click(PlaneCatalog.I.ForTeam(team)[plane].name);
            Click(start);
            // Five frames of 0.05 s, a quarter second of game time, pass before the callers
            // assert.
            Game.Frames(5, 0.05f);
        }

        /// <summary>
        /// Height above ground is world y minus the terrain height at the same x and z; a plane at
        /// y 420 over terrain at 300 gives 120.
        /// </summary>
        static float Agl(GameObject go)
        {
            var p = go.transform.position;
            return p.y - BattleCatalog.TerrainHeight(p.x, p.z);
        }

        /// <summary>
        /// Takes the first bot that Bots finds for side t as a damage target, so tests treat it as
        /// any bot of that side.
        /// </summary>
        static Damageable Foe(Team t) => Bots(t)[0].GetComponent<Damageable>();

        // ---- into the round ----
        [Fact]
        public void SinglePlayerTakeOffFliesAPlaneAmongBotsOfBothSides()
        {
            using (Windowed())
            {
                // Picking Central's second plane exercises both the side button and the plane
                // button.
                TakeOff(team: Team.Central, plane: 1);
                Assert.Equal(MatchState.Playing, MM.State);
                Assert.NotNull(MM.PlayerPlane);
                Assert.Equal(Team.Central, MM.PlayerTeam);
                // planeDef holds an index into the whole catalog, so the side-local pick is mapped
                // through IndexOf before comparing.
                Assert.Equal(PlaneCatalog.I.IndexOf(PlaneCatalog.I.ForTeam(Team.Central)[1]), MM.PlayerRec.planeDef);
                // More than 100 units above the terrain: the round starts the player in the air.
                Assert.True(Agl(MM.PlayerPlane) > 100f);
                // With TeamSize 3, the player takes a Central seat, which leaves two Central bots
                // and three Allied ones.
                Assert.Equal(3, Bots(Team.Allies).Count);
                Assert.Equal(2, Bots(Team.Central).Count);
                Assert.False(Shows("Single Player"));
                bool fight = false;   // a bot's guns strike a plane
                // The amount is ignored; the flag is set once a plane takes a hit whose last
                // attacker carries a BotPilot, and |= keeps it set through later hits.
                Action<Damageable, float> hit = (d, _) => fight |= d.kind == TargetKind.Plane && d.LastAttacker != null && d.LastAttacker.GetComponent<BotPilot>() != null;
                Damageable.AnyDamage += hit;
                // 1200 frames of 0.05 s allow 60 s of game time; removing the handler in finally
                // keeps the static event from calling it in later tests if the wait fails.
                try { Assert.True(Game.Until(() => fight, 1200, 0.05f)); }
                finally { Damageable.AnyDamage -= hit; }
            }
        }

        /// <summary>
        /// Each row pairs a role button with the start button that role shows.
        /// </summary>
        [Theory]
        [InlineData("CANNON GUNNER", "MAN THE CANNON")]
        [InlineData("INFANTRY", "TO THE TRENCH")]
        public void GroundRolesPutThePlayerOnACannonOrOnFoot(string role, string start)
        {
            using (Windowed())
            {
                TakeOff(role, start);
                bool gunner = role == "CANNON GUNNER";
                Assert.Equal(MatchState.Playing, MM.State);
                Assert.Null(MM.PlayerPlane);
                Assert.Equal(gunner, MM.IsGunner);
                Assert.Equal(!gunner, MM.IsInfantry);
                // Less than 3 units above the terrain, so the cannon or the soldier stands on the
                // ground.
                Assert.True(Agl(gunner ? MM.Local.gun : MM.Local.foot) < 3f);
                Assert.Equal(2, Bots(Team.Allies).Count);   // the player holds a seat of his side
                Assert.Equal(3, Bots(Team.Central).Count);
            }
        }

        [Fact]
        public void EachRoundsOuterRoadsRunOnOppositeFlanks()
        {
            // Batch mode suffices: only the road generator is called, not the menus.
            using (new Game("-batchmode"))
                for (int seed = 1; seed <= 40; seed++)
                {
                    BattleRoad.Generate(seed);
                    // A negative product means roads 1 and 2 lie on opposite sides of x zero at
                    // parameter 0; the seed goes into the failure message.
                    Assert.True(BattleRoad.X(1, 0f) * BattleRoad.X(2, 0f) < 0f, "seed " + seed);
                }
        }

        // ---- kills ----
        [Fact]
        public void AKillScoresFeedsAndCountsAsALoss()
        {
            using (Windowed())
            {
                TakeOff();
                // The killer Owner passed to Hit is what credits the score and names the player in
                // the feed line.
                var me = MM.PlayerPlane.GetComponent<Owner>();
                var foe = Foe(Team.Central);
                var rec = foe.GetComponent<Owner>().rec;
                var feed = new List<string>();
                Action<string, Team> onFeed = (t, _) => feed.Add(t);
                BattleStats.Feed += onFeed;
                // A damage of 1e6 kills in one call; the Feed handler is attached only around it,
                // so only the lines from this kill are captured.
                foe.Hit(1e6f, me);
                BattleStats.Feed -= onFeed;
                Assert.True(MM.TeamScore(Team.Allies) > 0);
                // The side's score equals the player's own score, so this kill is all that
                // counted.
                Assert.Equal(MM.TeamScore(Team.Allies), MM.PlayerRec.score);
                Assert.Equal(0, MM.TeamScore(Team.Central));
                Assert.Equal((1, 1), (MM.PlayerRec.kills, rec.deaths));
                string line = me.playerName + " shot down " + foe.displayName;
                Assert.Equal(new[] { line }, feed);
                // Count(team, kind) tallies losses, so the downed Central plane counts under
                // Central and nothing under Allies.
                Assert.Equal(1, BattleStats.Count(Team.Central, TargetKind.Plane));
                Assert.Equal(0, BattleStats.Count(Team.Allies, TargetKind.Plane));
                Person.Press(Key.Tab);   // the scoreboard, held
                Game.Frames(1);
                Assert.True(Shows(line));
                // The name and score must sit between a tag's closing > and the next <, as the
                // score bar's markup has them.
                Assert.Contains(">" + TeamInfo.Name(Team.Allies).ToUpper() + " " + MM.TeamScore(Team.Allies) + "<", Text("ScoreBar"));
                // Two spaces after the name and three before YOUR SIDE, as the scoreboard row is
                // laid out.
                Assert.True(Shows(TeamInfo.Name(Team.Allies).ToUpper() + "  " + MM.TeamScore(Team.Allies) + "   YOUR SIDE"));
            }
        }

        // ---- the end of the round ----
        [Fact]
        public void ScoreLimitEndsTheRoundWithTheEndScreenAndBackToMenuReturnsToTheTitle()
        {
            // Set before the Game boots, so the round reads a limit of 1 and the first kill ends
            // it.
            NetSession.ScoreLimit = 1;
            using (Windowed())
            {
                TakeOff();
                Foe(Team.Central).Hit(1e6f, MM.PlayerPlane.GetComponent<Owner>());
                // Two frames give the match manager time to see the limit and switch state.
                Game.Frames(2, 0.05f);
                Assert.Equal(MatchState.Ended, MM.State);
                Assert.Equal(Team.Allies, MM.Winner);
                Assert.Contains("IN THE AIR  SINGLE PLAYER  WWI CLASSIC", MM.RecordLine);
                Assert.True(Shows("VICTORY"));
                Assert.True(Shows("IN THE AIR  SINGLE PLAYER  WWI CLASSIC"));
                Assert.Equal(-1f, MM.NextBattleIn);   // single player: no next round
                Click("BACK TO MENU");
                Assert.Equal(MatchState.Menu, MM.State);
                Assert.True(Shows("Single Player"));
                Assert.False(Shows("VICTORY"));
                Assert.Null(MM.PlayerPlane);
                // Going back to the menu removes every bot as well as the player's plane.
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<BotPilot>());
            }
        }

        [Fact]
        public void TimeUpEndsTheRoundWithTheLeaderWinning()
        {
            // A two-second round; 60 frames of 0.05 s give 3 s, enough for the clock to run out.
            NetSession.MatchSeconds = 2f;
            using (Windowed())
            {
                TakeOff();
                // A Central bot kills an Allied bot, so Central leads 1 to 0 without the player
                // scoring, and time-up must give Central the win.
                Foe(Team.Allies).Hit(1e6f, Bots(Team.Central)[0]);
                Assert.Equal(MatchState.Playing, MM.State);
                Assert.True(Game.Until(() => MM.State == MatchState.Ended, 60, 0.05f));
                Assert.Equal(Team.Central, MM.Winner);
                // The clock stops at exactly zero rather than going below it.
                Assert.Equal(0f, MM.TimeLeft);
                // One more frame lets the end screen draw before its label is looked for.
                Game.Frames(1);
                Assert.True(Shows("DEFEAT"));
            }
        }

        [Fact]
        public void HostedRoundStartsTheNextAfterTheCountdown()
        {
            NetSession.ScoreLimit = 1;
            using (Windowed())
            {
                // FreePort gives a loopback port that is free at that moment.
                Assert.True(NetSession.I.StartHost("Host", FreePort()));
                Game.Frames(2);
                // Hosting leaves the match in the lobby, not straight in a round.
                Assert.Equal(MatchState.Lobby, MM.State);
                Click("START MATCH");   // the lobby's pick page, opened by the game
                Assert.Equal(MatchState.Playing, MM.State);
                Foe(Team.Central).Hit(1e6f, MM.PlayerPlane.GetComponent<Owner>());
                Game.Frames(1);
                Assert.Equal(MatchState.Ended, MM.State);
                // Unlike single player, where NextBattleIn is -1, a hosted round counts down to
                // the next, here from more than 3 s.
                Assert.True(MM.NextBattleIn > 3f);
                // 400 frames of 0.1 s give up to 40 s of game time for the countdown to finish.
                Assert.True(Game.Until(() => MM.State != MatchState.Ended, 400, 0.1f));
                Assert.Equal(MatchState.Playing, MM.State);
                // The new round starts with both scores at zero, the player flying again and three
                // Central bots back.
                Assert.Equal((0, 0), (MM.TeamScore(Team.Allies), MM.TeamScore(Team.Central)));
                Assert.NotNull(MM.PlayerPlane);
                Assert.Equal(3, Bots(Team.Central).Count);
            }
        }

        // ---- bail-out and votes ----
        [Fact]
        public void BailOutIsRefusedBelowTheMinimumAltitudeAndHeldKeyBailsAbove()
        {
            using (Windowed())
            {
                TakeOff();
                var plane = MM.PlayerPlane;
                var p = plane.transform.position;
                // Puts the plane 5 units below the minimum bail altitude over the terrain at its
                // own x and z.
                plane.transform.position = new Vector3(p.x, BattleCatalog.TerrainHeight(p.x, p.z) + FootSoldier.MinBailAltitude - 5f, p.z);
                Assert.False(MM.BailOut(MM.Local));   // as the held key asks
                Assert.Same(plane, MM.PlayerPlane);
                // Back at its spawn position, where the held P key must succeed.
                plane.transform.position = p;
                Person.Press(Key.P);
                // Until stops as soon as OnFoot holds; 30 frames give 1.5 s of holding the key.
                Assert.True(Game.Until(() => MM.OnFoot, 30, 0.05f));
                Person.Release(Key.P);
                Assert.Null(MM.PlayerPlane);
                // The plane left behind stays in the world with an EmptyPlane component.
                Assert.NotNull(plane.GetComponent<EmptyPlane>());
                Assert.Equal(MatchState.Playing, MM.State);
            }
        }

        [Fact]
        public void ATiedVoteKeepsPlaying()
        {
            using (Windowed())
            {
                TakeOff();
                Person.Press(Key.V);   // call a vote; nobody answers: 0 yes, 0 no when time runs out
                Game.Frames(1);
                Person.Release(Key.V);
                Assert.True(MM.VoteActive);
                // One answer is expected, from the one human in this round.
                Assert.Equal(1, MM.VoteExpected);
                Game.Frames(1);
                Assert.True(Shows("SKIP TO THE NEXT ROUND?"));
                // Up to 40 s of game time for the vote to run out.
                Assert.True(Game.Until(() => !MM.VoteActive, 400, 0.1f));
                Assert.Equal((0, 0), (MM.VoteYes, MM.VoteNo));
                Assert.Equal(MatchState.Playing, MM.State);
                // Over 500 s still on the clock: the round was not skipped.
                Assert.True(MM.TimeLeft > 500f);
            }
        }

        // ---- team orders ----
        [Fact]
        public void TeamOrdersPanelOrdersTheSidesBotsAndTellsTheChat()
        {
            using (Windowed())
            {
                TakeOff();
                var heard = new List<string>();
                Action<ChatMsg> listen = m => heard.Add(m.text);
                NetSession.ChatReceived += listen;
                try
                {
                    // Tap takes two frames, one with the key down and one with it up.
                    Tap(Key.T);
                    // The panel lists each order after the digit that picks it, with three spaces
                    // between.
                    Assert.True(Shows("2   Attack the tanks"));
                    Tap(Key.Digit2);
                }
                finally { NetSession.ChatReceived -= listen; }
                Assert.Equal(BotOrder.Tanks, TeamOrders.Get(Team.Allies));   // as the side's bots read it
                // Only the player's side is ordered; the other side stays Free.
                Assert.Equal(BotOrder.Free, TeamOrders.Get(Team.Central));
                // The order is announced in the chat, and it is the only line heard.
                Assert.Equal(new[] { "All pilots: attack the enemy tanks!" }, heard);
            }
        }

        // ---- spectating ----
        [Fact]
        public void PauseMenuSpectateWatchesFollowsAPlaneAndEnterGameFliesAgain()
        {
            using (Windowed())
            {
                TakeOff();
                // Taken before spectating, so the same component can be checked once it follows a
                // plane.
                var cam = Camera.main.GetComponent<SpectatorCam>();
                Tap(Key.Escape);
                Click("SPECTATE");
                Assert.True(MM.IsSpectating);
                Assert.Null(MM.PlayerPlane);
                // F in spectating picks something to follow, and it must be a plane.
                Tap(Key.F);
                Assert.Equal(TargetKind.Plane, cam.Following.kind);
                Tap(Key.Escape);   // the first ESC lets go of the plane, the second opens the pause menu
                Tap(Key.Escape);
                Click("ENTER GAME");
                Game.Frames(2);
                Assert.False(MM.IsSpectating);
                Assert.NotNull(MM.PlayerPlane.GetComponent<HumanPilot>());
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);   // the mouse flies it
            }
        }

        // ---- the war ----
        [Fact]
        public void TheWarButtonSwapsThePlaneListAndTheRoundToTheOtherWar()
        {
            using (Windowed())
            {
                Click("Single Player");
                var cat = PlaneCatalog.I;
                // The first Allied WWI plane's name, to show it is gone after the switch.
                string ww1 = cat.ForTeam(Team.Allies)[0].name;
                // The button's label names the war it now shows; clicking it moves to the other
                // war.
                Click("WAR: WORLD WAR I");
                // The WW2 planes the Allies may pick, in catalog order: their side and not
                // disabled.
                var ww2 = cat.ww2Planes.Where(p => p.team == Team.Allies && !p.disabled).ToList();
                Assert.True(Shows(ww2[0].name));
                Assert.False(Shows(ww1));
                Click("TAKE OFF");
                Game.Frames(5, 0.05f);
                // The flown plane's catalog index from its PlaneTag must point into that WW2 list.
                Assert.Contains(cat.planes[MM.PlayerPlane.GetComponent<PlaneTag>().def], ww2);

                // a battle catalog's WWI tank pool, set as the scene sets it, outlives its start and the switch back
                var pool = new[] { new GameObject("Mark IV"), new GameObject("Whippet") };
                // The BattleCatalog is added while the object is inactive, so alliesTanks is set
                // before the component's start-up code runs on activation, as a scene load does.
                var lib = new GameObject("Catalogs");
                lib.SetActive(false);
                lib.AddComponent<BattleCatalog>().alliesTanks = pool;
                lib.SetActive(true);
                MatchRules.SetEra(Era.WW1);
                // Whatever AlliesTankFor(7) returns must be one of the two pool objects, so the
                // pool survived the start and the switch back to WWI.
                Assert.Contains(BattleCatalog.I.AlliesTankFor(7), pool);
            }
        }
    }
}
