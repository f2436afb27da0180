// scratch acceptance probe (temporary)
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Headless;
using WWFlyers.Net;
using Xunit;
using Xunit.Abstractions;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class ScratchAccept
    {
        readonly ITestOutputHelper o;
        public ScratchAccept(ITestOutputHelper o) { this.o = o; }

        [Theory]
        [InlineData(null, "TAKE OFF")]
        [InlineData("CANNON GUNNER", "MAN THE CANNON")]
        [InlineData("INFANTRY", "TO THE TRENCH")]
        public void Round(string role, string start)
        {
            int lim = NetSession.ScoreLimit;
            try
            {
                using (new Game("-updateurl", "http://127.0.0.1:9/latest.json"))
                {
                    var mm = MatchManager.I;
                    Person.Click("Single Player"); Game.Frames(1);
                    if (role != null) { Assert.True(Person.Click(role)); Game.Frames(1); }
                    Assert.True(Person.Click(start)); Game.Frames(1);
                    int planeKills = 0, botKills = 0; string lastFeed = "";
                    Action<Damageable, Owner> k = (v, by) => { if (v.kind == TargetKind.Plane) { planeKills++; if (by != null && !by.isHuman) botKills++; } };
                    Damageable.AnyKilled += k;
                    BattleStats.Feed += (t, _) => lastFeed = t;
                    var sw = Stopwatch.StartNew();
                    string bar0 = GameObject.Find("ScoreBar").GetComponentInChildren<TMPro.TMP_Text>().text;
                    int frames = 0;
                    while (frames < 3000 && botKills < 2) { Engine.Step(0.05f); frames++; }
                    o.WriteLine($"{role}: {frames} frames ({frames * 0.05f} s game) in {sw.ElapsedMilliseconds} ms; planeKills {planeKills} botKills {botKills}; A {mm.TeamScore(Team.Allies)} C {mm.TeamScore(Team.Central)}; lost C planes {BattleStats.Count(Team.Central, TargetKind.Plane)} A {BattleStats.Count(Team.Allies, TargetKind.Plane)}; feed '{lastFeed}'");
                    o.WriteLine("bar: " + bar0 + " -> " + GameObject.Find("ScoreBar").GetComponentInChildren<TMPro.TMP_Text>().text);
                    o.WriteLine("feed found: " + (Person.Find(lastFeed) != null) + "; player body: plane " + (mm.PlayerPlane != null) + " gun " + (mm.Local.gun != null) + " foot " + (mm.Local.foot != null) + " alive " + (mm.Local.diedAt < 0));
                    Person.Press(UnityEngine.InputSystem.Key.Tab); Game.Frames(1);
                    var sb = GameObject.Find("Scoreboard");
                    o.WriteLine("scoreboard active: " + (sb != null && sb.activeInHierarchy));
                    Person.Release(UnityEngine.InputSystem.Key.Tab);
                    NetSession.ScoreLimit = Math.Max(mm.TeamScore(Team.Allies), mm.TeamScore(Team.Central)) + 1;
                    sw.Restart(); frames = 0;
                    while (frames < 6000 && mm.State == MatchState.Playing) { Engine.Step(0.05f); frames++; }
                    Game.Frames(1);
                    o.WriteLine($"end after {frames} frames {sw.ElapsedMilliseconds} ms: state {mm.State} winner {mm.Winner} record '{mm.RecordLine}' endshown {Person.Find("BACK TO MENU") != null}");
                    Assert.True(Person.Click("BACK TO MENU")); Game.Frames(1);
                    o.WriteLine($"after back: {mm.State} title {Person.Find("Single Player") != null}");
                    Damageable.AnyKilled -= k;
                }
            }
            finally { NetSession.ScoreLimit = lim; }
        }
    }
}
