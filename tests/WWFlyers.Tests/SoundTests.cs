// Sound and effects through the game's own code: the settings page's sound controls and MUTE across a restart, BOSS in a round, a round's effects and a plane's carcass.
using System;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.InputSystem;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class SoundTests
    {
        /// <summary>
        /// The volume of the AudioSource on the first MusicManager found, where the music settings
        /// are checked.
        /// </summary>
        static float MusicVolume => UnityEngine.Object.FindFirstObjectByType<MusicManager>().GetComponent<AudioSource>().volume;

        [Fact]
        public void SoundMusicAndMuteSettingsApplyAndSurviveARestart()
        {
            // The game is kept as g so the restart below can reuse its data folder.
            using (var g = new Game(Window))
            {
                Click("Settings");
                Click("Sfx");                               // the middle of the SOUND slider
                // A precision of 2 allows for where the click lands; the sound setting drives the
                // listener's master volume.
                Assert.Equal(0.5f, GameAudio.Sfx, 2);
                Assert.Equal(GameAudio.Sfx, AudioListener.volume);
                Click("Music");                             // then dragged to the left
                // Pressed, moved 80 pixels left and released over three frames, making a drag.
                Person.PressMouse(0);
                Game.Frames(1);
                Person.MoveMouse(Mouse.current.position.ReadValue() - new Vector2(80f, 0f));
                Game.Frames(1);
                Person.ReleaseMouse(0);
                Game.Frames(1);
                float music = GameAudio.Music;
                // Between 0.05 and 0.45: below the middle, but not at zero.
                Assert.InRange(music, 0.05f, 0.45f);
                Assert.Equal(music, MusicVolume);
                Click("MUTE MUSIC");
                Assert.True(GameAudio.MusicMuted);
                Assert.Equal(0f, MusicVolume);
                Click("Mute");
                Assert.True(Person.Find("[X] MUTE") != null);
                Assert.Equal(0f, AudioListener.volume);

                Engine.Shutdown();                          // the game restarts on the same data folder
                Engine.Boot(typeof(GameUI).Assembly, Window, g.Data);
                Game.Frames(2);
                // Both mutes were kept in the data folder and are on again after the restart.
                Assert.Equal(0f, AudioListener.volume);
                Assert.Equal(0f, MusicVolume);
                Click("Mute");
                // Unmuting restores the 50% sound.
                Assert.Equal(0.5f, AudioListener.volume, 2);
                Click("Settings");
                Assert.NotNull(Person.Find("SOUND  50%"));
                Click("MUTE MUSIC");
                // Unmuting the music brings back the dragged volume.
                Assert.Equal(music, MusicVolume);
            }
        }

        [Fact]
        public void BossSilencesAndPausesASinglePlayerRoundUntilItIsLifted()
        {
            using (new Game(Window))
            {
                Click("Single Player");
                Click("TAKE OFF");
                var plane = MatchManager.I.PlayerPlane.transform;
                // Holding F12 for three frames brings up the cover screen.
                Person.Press(Key.F12);
                Game.Frames(3);
                // A time scale of 0 pauses the round, and the listener and music are silenced.
                Assert.Equal(0f, Time.timeScale);
                Assert.Equal(0f, AudioListener.volume);
                Assert.Equal(0f, MusicVolume);
                Assert.NotNull(Person.Find("Q3_Budget_Forecast.xlsx  -  Excel"));
                Vector3 at = plane.position;
                Game.Frames(10);
                // Ten frames later, the plane has not moved.
                Assert.Equal(at, plane.position);
                Person.Release(Key.F12);
                // Clicking Boss lifts it, bringing back time, sound and the music's set volume.
                Click("Boss");
                Assert.Equal(1f, Time.timeScale);
                Assert.Equal(1f, AudioListener.volume);
                Assert.Equal(GameAudio.Music, MusicVolume);
                Game.Frames(2);
                Assert.NotEqual(at, plane.position);
            }
        }

        /// A round of bots fighting, then the player's plane shot down: no effect call fails; with a window its
        /// death goes through FxLibrary.Explode to a carcass that falls with the plane's art and lands.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RoundEffectsRunCleanAndAShotDownPlaneFallsAsACarcass(bool window)
        {
            // Captures everything the game writes to the error stream during the round.
            string err = Errors(() =>
            {
                using (new Game(window ? Window : new[] { "-batchmode" }))
                {
                    // Starts the round directly rather than through the menus, so batch mode can
                    // run it too.
                    MatchManager.I.StartMatch(Team.Allies, 0, PlayerRole.Pilot);
                    // 300 frames of 0.05 s give 15 s of bots fighting.
                    Game.Frames(300, 0.05f);
                    var plane = MatchManager.I.PlayerPlane;
                    // If there is no player plane after that, up to 300 more frames are allowed
                    // for one to appear.
                    if (plane == null) Assert.True(Game.Until(() => (plane = MatchManager.I.PlayerPlane) != null, 300, 0.05f));
                    var art = plane.GetComponent<AirshipMarker>().art;
                    // A null attacker: the plane dies without a killer.
                    plane.GetComponent<Damageable>().Hit(1e6f, null);
                    Game.Frames(1, 0.05f);
                    var carcass = art != null ? art.parent : null;   // the art leaves the plane for the carcass
                    // Only with a window does the art move to a carcass; in batch mode there is
                    // none.
                    Assert.Equal(window, carcass != null);
                    if (window)
                    {
                        Assert.Equal("Airship Carcass", carcass.name);
                        Assert.NotNull(carcass.GetComponent<PlaneCarcass>());
                        float y = carcass.position.y;
                        Game.Frames(40, 0.05f);
                        // The carcass must fall more than 2 units in 40 frames.
                        Assert.True(carcass.position.y < y - 2f);
                        // It must then come within 5 units of the terrain under it, within 1000
                        // frames.
                        Assert.True(Game.Until(() => { var p = carcass.position; return p.y < BattleCatalog.TerrainHeight(p.x, p.z) + 5f; }, 1000, 0.05f));
                    }
                }
            });
            // Neither mode may write an exception or an error line during the round.
            Assert.DoesNotContain("Exception", err);
            Assert.DoesNotContain("Error:", err);
        }
    }
}
