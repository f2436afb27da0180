// Tests for the update check against the stand-in update server (-updateurl): dialog at launch and before a join, download + SHA-256 check, refusal, same version.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static WWFlyers.Tests.Game;

namespace WWFlyers.Tests
{
    /// <summary>
    /// Checks the update dialog against a local update server. Each test writes an installer of
    /// random bytes into its own temp folder, starts the server announcing a chosen version, and
    /// boots the game pointed at its manifest through -updateurl. It then steps the engine until
    /// the dialog reacts. xUnit makes a new instance for each test, so every test gets its own
    /// folder and server; the constructor turns DryRun on and Dispose turns it off again and
    /// removes everything.
    /// </summary>
    [Collection("Engine")]
    public class UpdateCheckTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("wwflyers-update-").FullName;
        string installer, dest;
        UpdateServer server;

        // The installer path is not runnable here (LinuxPlayer): DryRun downloads and verifies but never installs or exits.
        public UpdateCheckTests() { UpdateChecker.DryRun = true; }

        /// <summary>
        /// Undoes the constructor and Launch: dest is null when Launch never ran, and the recursive
        /// delete removes the installer and the game's data folder.
        /// </summary>
        public void Dispose()
        {
            Engine.Shutdown();
            UpdateChecker.DryRun = false;
            server?.Dispose();
            if (dest != null) File.Delete(dest);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The 300,000 random bytes differ on every run, so only a byte-for-byte copy of this
        /// installer matches it; dest carries the version, and each test announces a different one.
        /// </summary>
        void Launch(string version)
        {
            installer = Path.Combine(dir, "WWFlyers-Setup.exe");
            File.WriteAllBytes(installer, RandomNumberGenerator.GetBytes(300_000));
            dest = Path.Combine(Path.GetTempPath(), "WWFlyers-Setup-" + version + ".exe");
            server = UpdateServer.Start(0, version, installer);
            Engine.Boot(typeof(GameUI).Assembly, new[] { "-updateurl", server.ManifestUrl }, Path.Combine(dir, "data"));
        }

        // Frames while the HTTP requests run on their background tasks; bounded (about 10 s at most).
        static bool StepUntil(Func<bool> done) => Game.Until(done, 1000, sleepMs: 10);

        /// <summary>
        /// GetComponentsInChildren leaves out inactive objects by default, so only text that is
        /// showing joins the result.
        /// </summary>
        static string DialogText() => string.Join("\n", GameObject.Find("UpdateChecker").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));

        [Fact]
        public void NewerVersionShowsTheDialogAtLaunchAndBeforeAJoin()
        {
            Launch("9.1.0");
            Assert.True(StepUntil(() => Shows("UPDATE NOW")));
            Assert.True(Shows("A NEWER VERSION IS OUT") && Shows("latest    v9.1.0") && Shows("MANUAL UPDATE"));
            Assert.True(Person.Click("LATER"));
            Engine.Step(0.02f);
            Assert.False(Shows("UPDATE NOW"));

            Assert.True(Person.Click("Join Game"));
            Engine.Step(0.02f);
            // CONNECT brings the dialog back before the join, this time with JOIN ANYWAY, even
            // though LATER closed it at launch.
            Assert.True(Person.Click("CONNECT"));
            Engine.Step(0.02f);
            Assert.True(Shows("UPDATE NOW") && Shows("JOIN ANYWAY"));
            Assert.True(Person.Click("JOIN ANYWAY"));
            Engine.Step(0.02f);
            Assert.False(Shows("UPDATE NOW"));
        }

        [Fact]
        public void UpdateNowDownloadsTheInstallerAndItsHashChecks()
        {
            Launch("9.2.0");
            Assert.True(StepUntil(() => Shows("UPDATE NOW")));
            Person.Click("UPDATE NOW"); // (returns false: the click itself disables the button)
            Assert.True(Shows("DOWNLOADING") && GameObject.Find("BarBack").activeInHierarchy);
            Assert.True(StepUntil(() => DialogText().Contains("Dry run OK: downloaded and verified")));
            // The file at dest must match the served installer byte for byte.
            Assert.Equal(File.ReadAllBytes(installer), File.ReadAllBytes(dest));
        }

        [Fact]
        public void ADownloadWhoseHashDoesNotMatchIsRefusedAndDeleted()
        {
            Launch("9.3.0");
            File.WriteAllBytes(installer, RandomNumberGenerator.GetBytes(300_000)); // changed after the server hashed it
            Assert.True(StepUntil(() => Shows("UPDATE NOW")));
            Person.Click("UPDATE NOW"); // (returns false: the click itself disables the button)
            Assert.True(StepUntil(() => DialogText().Contains("The download was damaged")));
            Engine.Step(0.02f);
            Assert.All(GameObject.Find("UpdateChecker").GetComponentsInChildren<UnityEngine.UI.Button>(), b => Assert.True(b.interactable && b.GetComponent<UnityEngine.UI.Image>().color.a > 0.9f, b.name));   // usable, and they look it
            // The refused file is gone from dest, and no success line was shown.
            Assert.False(File.Exists(dest));
            Assert.DoesNotContain("Dry run OK", DialogText());
        }

        [Fact]
        public void TheSameVersionShowsNothing()
        {
            Launch(Application.version);
            var instance = typeof(UpdateChecker).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            var latest = typeof(UpdateChecker).GetField("latest", BindingFlags.NonPublic | BindingFlags.Instance);
            // Reading the private latest field through reflection shows the manifest arrived. The
            // ten steps after it give the dialog time to appear, so its absence is not just a
            // request still running.
            Assert.True(StepUntil(() => latest.GetValue(instance.GetValue(null)) != null)); // the manifest was read
            for (int i = 0; i < 10; i++) Engine.Step(0.02f);
            Assert.False(UpdateChecker.UpdateAvailable);
            Assert.False(Shows("UPDATE NOW") || Shows("A NEWER VERSION IS OUT"));
        }
    }
}
