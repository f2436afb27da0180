// The menus driven like a person at the keyboard, mouse and pad, booted with a window (no -batchmode): title page, leaving a round and quitting, join form, key rebinding, chat, help card, window and quality, gamepad.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.InputSystem;
using WWFlyers.Net;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    /// <summary>
    /// Drives the game's menus with simulated keyboard, mouse and gamepad input on a windowed
    /// engine, then checks the text on screen and the state behind it. Each test holds its game in
    /// a using block. Being in the Engine collection, it never runs in parallel with other tests of
    /// that collection. The settings and chat tests undo their changes in finally blocks, so stored
    /// bindings and event handlers do not carry over into later tests.
    /// </summary>
    [Collection("Engine")]
    public class UiTests
    {
        // ---- title page ----
        [Fact]
        public void TitleButtonsOpenTheirPagesAndBackReturns()
        {
            using (Windowed())
            {
                // Each pair is a title button and a heading that only its page shows; for example,
                // Settings is proved open by RESET ALL CONTROLS. BACK must return to the title
                // before the next pair starts, so one broken BACK also fails the later pages.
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

        [Fact]
        public void LeaveGameReturnsToATitleThatAnswersAndQuitAsksFirstAndYesQuits()
        {
            using (Windowed())
            {
                Tap(Key.Escape);                         // the title's options, then closed again
                // BACK without LEAVE GAME tells the title's options apart from the round's pause
                // menu, which offers LEAVE GAME.
                Assert.True(Shows("BACK"));
                Assert.False(Shows("LEAVE GAME"));
                Tap(Key.Escape);
                Click("Single Player");
                Click("TAKE OFF");
                Game.Frames(3, 0.05f);
                Tap(Key.Escape);                         // the pause menu in the round
                Click("LEAVE GAME");
                Click("YES, LEAVE");
                // After leaving, the state must be back at Menu with the cursor unlocked; the
                // Single Player click that follows then proves the title still answers to the
                // mouse.
                Assert.Equal(MatchState.Menu, MM.State);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Click("Single Player");
                Assert.True(Shows("TAKE OFF"));
                Click("BACK");
                // Quit only asks: KEEP PLAYING must close the question with QuitRequested still
                // false, and only YES, QUIT sets it.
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
            // With no listener on the port the join must fail, so the test can check the failure
            // path: saved address, error text and Offline mode.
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
                // Waits for both an error and the join page, so a failed join must leave the form
                // on screen; the short sleep gives the connection attempt wall-clock time between
                // frames.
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
            // The finally runs Controls.ResetAll even when an assert fails, so the J binding is
            // not left behind for later tests.
            using (Windowed())
                try
                {
                    // A saved pad entry gives RESET ALL CONTROLS a pad binding to clear, which is
                    // checked at the end.
                    PlayerPrefs.SetString("ww_pad_Binoculars", "buttonSouth");   // a pad binding saved by an older version
                    Person.Click("Settings");
                    Game.Frames(1);
                    Assert.True(Person.Click("Q"));   // "Rudder left" on the FLYING tab
                    Game.Frames(1);
                    Assert.True(Shows("PRESS A KEY..."));
                    Game.Frames(10);
                    Person.Press(Key.J);
                    Game.Frames(1);
                    // The key is saved as kb: plus the lowercase key name, so J becomes kb:j.
                    Assert.Equal("kb:j", PlayerPrefs.GetString("ww_k_RudderLeft"));
                    Assert.True(Shows("J"));
                    Assert.True(Controls.Held(Act.RudderLeft));
                    // With J released and the old Q down, the action is not held: rebinding
                    // replaced Q rather than adding J beside it.
                    Person.Release(Key.J);
                    Person.Press(Key.Q);
                    Game.Frames(1);
                    Assert.False(Controls.Held(Act.RudderLeft));
                    Click("RESET ALL CONTROLS");
                    Assert.Equal("", Controls.SavedKey(Act.RudderLeft));
                    Assert.Equal("", Controls.SavedPad(Act.Binoculars));
                }
                finally { Controls.ResetAll(); }
        }

        // ---- chat ----
        [Fact]
        public void YOpensTheChatTabCompletesTheAtNameBeforeTheCaretAndEnterSendsIt()
        {
            var heard = new List<string>();
            Action<ChatMsg> listen = m => heard.Add(m.text);
            try
            {
                // Errors returns text that must not contain Exception, so a throw inside the chat
                // code fails the test even if a message gets through.
                string err = Errors(() =>
                {
                    using (Windowed())
                    {
                        Click("Single Player");
                        Click("TAKE OFF");
                        NetSession.ChatReceived += listen;
                        string name = MM.Records.First(r => !r.isHuman).name;
                        // The expected completion is the first record sharing the first three
                        // letters, not necessarily name: with records Baumer then Bauer (the AI),
                        // name is Bauer but pick is Baumer.
                        string pick = MM.Records.First(r => r.name.StartsWith(name.Substring(0, 3), StringComparison.OrdinalIgnoreCase)).name;
                        Tap(Key.Y);
                        Person.Type("@" + name.Substring(0, 3));
                        Game.Frames(1);
                        Tap(Key.Home);
                        Tap(Key.Tab);   // no @name before the caret: nothing to complete
                        // Back at the end, the caret follows the three letters, so this Tab
                        // completes them.
                        Tap(Key.End);
                        Tap(Key.Tab);
                        Tap(Key.Enter);
                        // The first message heard must be exactly @ plus the full name, which
                        // shows the first Tab changed nothing and Enter sent the completed text.
                        Assert.Equal("@" + pick, heard[0]);
                    }
                });
                Assert.DoesNotContain("Exception", err);
            }
            finally { NetSession.ChatReceived -= listen; }
        }

        // ---- help card ----
        [Fact]
        public void HOpensTheHelpCardArrowsTurnItsPagesAndEscClosesItWithoutPausing()
        {
            using (Windowed())
            {
                Click("Single Player");
                Click("TAKE OFF");
                Tap(Key.H);
                Assert.True(HelpCard.IsOpen);
                Assert.Contains("page 1 of 7", Text("HelpCard"));
                Tap(Key.RightArrow);
                Assert.Contains("page 2 of 7", Text("HelpCard"));
                // Escape must close only the card: the card is shut and the pause menu is not open
                // afterwards.
                Tap(Key.Escape);
                Assert.False(HelpCard.IsOpen);
                Assert.False(GameUI.PauseOpen);
            }
        }

        // ---- window and display ----
        [Fact]
        public void F11GoesWindowedAndTheQualityButtonStepsTheLevelBothRememberedAfterARestart()
        {
            using (var g = Windowed())
            {
                Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
                Person.Press(Key.F11);
                Game.Frames(1);
                Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                Assert.Equal(1, PlayerPrefs.GetInt("ww_windowed"));
                Click("Settings");
                // The click steps the level from the ULTRA label to 0, set live and saved under
                // ww_quality; after the restart the button shows VERY LOW for that level.
                Click("QUALITY: ULTRA");
                Assert.Equal(0, QualitySettings.GetQualityLevel());
                Assert.Equal(0, PlayerPrefs.GetInt("ww_quality"));

                Engine.Shutdown();                          // the game restarts on the same data folder
                // Booting with g.Data keeps the saved prefs, and two frames pass before windowed
                // mode and quality are checked.
                Engine.Boot(typeof(GameUI).Assembly, Window, g.Data);
                Game.Frames(2);
                Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                Click("Settings");
                Assert.True(Shows("QUALITY: VERY LOW"));
            }
        }

        // ---- gamepad ----
        [Fact]
        public void APluggedInPadIsNamedOnTheTitleAndItsLeftStickSteersThePlane()
        {
            using (Windowed())
            {
                Assert.StartsWith("No controller detected", Text("Pad"));
                var pad = Person.AddGamepad();
                Game.Frames(30);
                Assert.StartsWith("Controller: Gamepad", Text("Pad"));
                Click("Single Player");
                Click("TAKE OFF");
                Game.Frames(3, 0.05f);
                var t = MM.PlayerPlane.transform;
                float before = Heading(t);
                Person.Move(pad.leftStick, new Vector2(-1f, 0f));   // hard left
                Game.Frames(20, 0.05f);
                // DeltaAngle gives the signed shortest turn in degrees, so wrapping past 0 does
                // not matter: 2 before and 355 after gives -7, which passes as a left turn of more
                // than 3 degrees.
                Assert.True(Mathf.DeltaAngle(before, Heading(t)) < -3f, before + " -> " + Heading(t));
            }
        }
    }
}
