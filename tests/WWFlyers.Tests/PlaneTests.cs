// The player's plane in a single-player round driven by the FLYING keys; the chase camera; the left plane; a grenade's thrown soldier.
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.InputSystem;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class PlaneTests
    {
        /// Windowed, title → Single Player → TAKE OFF, as a player does.
        static Game Round()
        {
            var g = Windowed();
            Click("Single Player");
            Click("TAKE OFF");
            Game.Frames(3, 0.05f);
            Assert.NotNull(MM.PlayerPlane);
            return g;
        }

        /// <summary>
        /// Counts the live projectiles whose owner is this plane's Owner.
        /// </summary>
        static int Tracers(GameObject plane) => Object.FindObjectsOfType<Projectile>().Count(p => p.owner == plane.GetComponent<Owner>());

        /// <summary>
        /// Each row gives the key held, what is read, and the sign the change must have.
        /// </summary>
        [Theory]
        [InlineData(Key.S, "pitch", 1)]        // Climb
        [InlineData(Key.A, "heading", -1)]     // Turn left
        [InlineData(Key.E, "heading", 1)]      // Rudder right
        [InlineData(Key.F, "throttle", -1)]    // Throttle down
        public void HeldFlyingKeyMovesThePlaneItsWay(Key key, string what, int sign)
        {
            using (Round())
            {
                var t = MM.PlayerPlane.transform;
                var pc = t.GetComponent<PlaneController>();
                // Reads nose pitch as forward.y, heading in degrees, or the throttle value.
                System.Func<float> read = what == "pitch" ? () => t.forward.y : what == "heading" ? () => Heading(t) : () => pc.throttle;
                float alt = t.position.y, before = read();
                Person.Press(key);
                Game.Frames(20, 0.05f);
                // DeltaAngle wraps the change into -180..180, so a heading that crosses ±180 still
                // reads as a small turn; from 175 to -178 the raw -353 becomes 7. Heading needs
                // more than 3 degrees, and pitch or throttle more than 0.1.
                Assert.True(sign * Mathf.DeltaAngle(0f, read() - before) > (what == "heading" ? 3f : 0.1f), what + " " + before + " -> " + read());
                // A climb must also gain height, not only raise the nose.
                if (key == Key.S) Assert.True(t.position.y > alt);
            }
        }

        [Fact]
        public void LeftMouseButtonShootsTracersAndRightDropsABombFromTakeOff()
        {
            using (Round())
            {
                var plane = MM.PlayerPlane;
                var bay = plane.GetComponent<BombBay>();
                int bombs = bay.bombs;
                Assert.Equal(0, Tracers(plane));
                Person.PressMouse(0);
                // Ten frames with the left button down must show the guns firing and at least five
                // tracers out.
                Game.Frames(10, 0.05f);
                Assert.True(plane.GetComponent<PlaneGuns>().firing);
                Assert.True(Tracers(plane) >= 5);
                Person.ReleaseMouse(0);
                Person.PressMouse(1);
                Game.Frames(2, 0.05f);
                // One right click drops exactly one bomb from the bay.
                Assert.Equal(bombs - 1, bay.bombs);
                Assert.NotNull(bay.LastBomb);
                Assert.False(plane.GetComponent<PlaneGuns>().firing);
            }
        }

        [Fact]
        public void ChaseCameraFollowsBehindAndTheCameraKeyPutsItInTheCockpit()
        {
            using (Round())
            {
                var t = MM.PlayerPlane.transform;
                var cam = Camera.main.transform;
                var chase = cam.GetComponent<ChaseCamera>();
                // Forty frames, two seconds of game time, give the camera time to settle behind
                // the plane.
                Game.Frames(40, 0.05f);
                Assert.Same(t, chase.target);
                Assert.InRange(Vector3.Distance(cam.position, t.position), 8f, 30f);
                Assert.True(Vector3.Dot(cam.forward, t.position - cam.position) > 0f);   // looking at it from behind
                // Z moves the view into the cockpit, 0.5 to 2 units from the plane; C then takes
                // it back out.
                Person.Press(Key.Z);
                Game.Frames(2, 0.05f);
                Assert.True(chase.cockpit);
                Assert.InRange(Vector3.Distance(cam.position, t.position), 0.5f, 2f);
                Person.Release(Key.Z);
                Game.Frames(1, 0.05f);
                Person.Press(Key.C);
                Game.Frames(2, 0.05f);
                Assert.False(chase.cockpit);
            }
        }

        [Fact]
        public void BailingOutWithTheFireKeyHeldLeavesASilentPlaneThatNosesDown()
        {
            using (Round())
            {
                var plane = MM.PlayerPlane;
                // Space is held through the bail-out, so the test checks that the left plane stops
                // shooting anyway.
                Person.Press(Key.Space);
                Person.Press(Key.P);
                Assert.True(Game.Until(() => MM.OnFoot, 30, 0.05f));
                Person.Release(Key.P);
                Person.Release(Key.Space);
                Game.Frames(2, 0.05f);
                // Tracer count and nose pitch are taken once the pilot is out; over 20 more
                // frames, no new tracers may appear and the nose must drop.
                int shots = Tracers(plane);
                float pitch = plane.transform.forward.y;
                Game.Frames(20, 0.05f);
                Assert.False(plane.GetComponent<PlaneGuns>().firing);
                Assert.True(Tracers(plane) <= shots);
                Assert.True(plane.transform.forward.y < pitch);
                Assert.Null(plane.GetComponent<HumanPilot>());
            }
        }

        [Fact]
        public void GrenadeBlastThrowsASoldierAndLeavesNoCorpse()
        {
            using (Round())
            {
                // Any Central soldier will do; the grenade starts 2 units beside and 3 above him,
                // moving down at 4.
                var near = Damageable.All.First(d => d.kind == TargetKind.Soldier && d.team == Team.Central);
                var p = near.transform.position;
                Grenade.Launch(p + new Vector3(2f, 3f, 0f), Vector3.down * 4f, MM.PlayerPlane.GetComponent<Owner>(), false);
                // Up to 2 s of game time for the blast to kill him.
                Assert.True(Game.Until(() => near.Dead, 40, 0.05f));
                Assert.True(near.Thrown);
                Game.Frames(10, 0.05f);
                var body = GameObject.Find("Thrown Body");
                Assert.NotNull(body);
                Assert.True(body.transform.position.y > p.y + 1f);   // in the air, flung from the blast
                // A thrown soldier leaves the Thrown Body and no Corpse.
                Assert.Empty(Object.FindObjectsOfType<Corpse>());
            }
        }
    }
}
