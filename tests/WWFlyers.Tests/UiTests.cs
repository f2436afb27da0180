// The menus driven like a person at the keyboard and mouse, booted with a window (no -batchmode): title page, leaving a round and quitting, join form, key rebinding.
using System.Threading;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.InputSystem;
using WWFlyers.Net;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    [Collection("Engine")]
    public class UiTests
    {
        // A launch check that no one answers, so no update dialog can cover the menus.

        // ---- title page ----
        [Fact]
        public void TitleButtonsOpenTheirPagesAndBackReturns()
        {
            using (Windowed())
            {
                foreach (var (button, heading) in new[] { ("Host Game", "HOST A GAME"), ("Join Game", "JOIN A GAME"), ("Settings", "RESET ALL CONTROLS") })
                {
                    Assert.True(Person.Click(button), button);
                    Game.Frames(1);
                    Assert.True(Shows(heading), heading);
                    Assert.False(Shows("Single Player"));
                    Assert.True(Person.Click("BACK"));
                    Game.Frames(1);
                    Assert.False(Shows(heading), heading);
                    Assert.True(Shows("Single Player"));
                }
            }
        }

        /// Esc pressed and released, a frame each.
        static void Esc()
        {
            Person.Press(Key.Escape);
            Game.Frames(1);
            Person.Release(Key.Escape);
            Game.Frames(1);
        }

        [Fact]
        public void LeaveGameReturnsToATitleThatAnswersAndQuitAsksFirstAndYesQuits()
        {
            using (Windowed())
            {
                Esc();                                   // the title's options, then closed again
                Assert.True(Shows("BACK"));
                Assert.False(Shows("LEAVE GAME"));
                Esc();
                Click("Single Player");
                Click("TAKE OFF");
                Game.Frames(3, 0.05f);
                Esc();                                   // the pause menu in the round
                Click("LEAVE GAME");
                Click("YES, LEAVE");
                Assert.Equal(MatchState.Menu, MM.State);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Click("Single Player");
                Assert.True(Shows("TAKE OFF"));
                Click("BACK");
                Assert.True(Person.Click("Quit"));
                Game.Frames(1);
                Assert.True(Shows("QUIT TO DESKTOP?"));
                Assert.True(Person.Click("KEEP PLAYING"));
                Game.Frames(1);
                Assert.False(Shows("QUIT TO DESKTOP?"));
                Assert.False(Engine.QuitRequested);
                Person.Click("Quit");
                Game.Frames(1);
                Assert.True(Person.Click("YES, QUIT"));
                Assert.True(Engine.QuitRequested);
            }
        }

        // ---- join form ----
        [Fact]
        public void TypedNameAndAddressWithEnterTryTheJoin()
        {
            int port = FreePort();   // nothing listens there now
            using (Windowed())
            {
                Person.Click("Join Game");
                Game.Frames(1);
                Assert.True(Person.Click("Pilot name"));
                Person.Type("Ace");
                Game.Frames(1);
                Assert.True(Person.Click("game-server.example"));
                Person.Type("127.0.0.1:" + port);
                Game.Frames(1);
                Assert.True(Shows("Ace"));
                Person.Submit();
                Assert.True(Game.Until(() => { Thread.Sleep(2); return NetSession.I.LastError.Length > 0 && Shows("JOIN A GAME"); }, 2000));
                Assert.Equal("127.0.0.1:" + port, PlayerPrefs.GetString("ww_ip"));
                Assert.StartsWith("cannot connect to 127.0.0.1:" + port, NetSession.I.LastError);
                Assert.True(Shows(NetSession.I.LastError));
                Assert.Equal(NetMode.Offline, NetSession.I.Mode);
            }
        }

        // ---- settings ----
        [Fact]
        public void RebindingAKeyStoresItAndTheNewKeyDrivesTheAction()
        {
            using (Windowed())
                try
                {
                    Person.Click("Settings");
                    Game.Frames(1);
                    Assert.True(Person.Click("Q"));   // "Rudder left" on the FLYING tab
                    Game.Frames(1);
                    Assert.True(Shows("PRESS A KEY..."));
                    Game.Frames(10);
                    Person.Press(Key.J);
                    Game.Frames(1);
                    Assert.Equal("kb:j", PlayerPrefs.GetString("ww_k_RudderLeft"));
                    Assert.True(Shows("J"));
                    Assert.True(Controls.Held(Act.RudderLeft));
                    Person.Release(Key.J);
                    Person.Press(Key.Q);
                    Game.Frames(1);
                    Assert.False(Controls.Held(Act.RudderLeft));
                }
                finally { Controls.ResetAll(); }
        }
    }
}
