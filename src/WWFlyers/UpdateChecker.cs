using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace WWFlyers
{
    /// On launch, asks the update server's manifest whether a newer build exists.
    /// Behind means a small popup: update now (silent install over this copy), manual update
    /// (close and open the download page), or later. A game that cannot verify still joins -
    /// the check only ever holds a join back, through InterceptJoin, when a newer build is known.
    /// `-updatetest <version>` pretends that version is out.
    public class UpdateChecker : MonoBehaviour
    {
        const string ManifestUrl = "https://veltelin.com/wwflyers/latest.json";
        const string PageUrl = "https://veltelin.com/wwflyers/";
        const string MacManifestUrl = "https://veltelin.com/wwflyers/latest-mac.json";
        const string MacTeamId = "YOURTEAMID";
        /// Debug helpers: the check logs and shows the dialog the same way in the editor.
        public static bool ForceInEditor;
        /// Exercise the real download and hash check - but never install or
        /// exit the running game.
        public static bool DryRun;
        static UpdateChecker instance;
        Manifest latest;
        bool checking, shownAtStartup, installing;
        float lastCheckAt = -999;
        GameObject dialog;
        TextMeshProUGUI body, status;
        Button updateBtn, manualBtn, laterBtn;
        TextMeshProUGUI laterLabel, updateLabel, manualLabel;
        Action onLater;
        RectTransform barBack, barFill;
        bool sideHeld;
        string busyWord = "";

        // JsonUtility needs the manifest's exact serialized shape.
        [Serializable] class Manifest
        {
            public string version;
            public string url;
            public string sha256;
            public string notes;
            public long size;
        }

        /// <summary>
        /// Runs once after the first scene loads. The instance guard turns any later call into a
        /// no-op, so only one checker ever exists.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (instance != null) return;
            // Editor play (unless ForceInEditor is set) and batch-mode runs never check at all.
            if ((Application.isEditor && !ForceInEditor) || Application.isBatchMode) return;
            var host = new GameObject("UpdateChecker");
            // DontDestroyOnLoad keeps the checker alive across scene loads, along with the dialog
            // parented under it, so InterceptJoin still finds it in the lobby.
            DontDestroyOnLoad(host);
            instance = host.AddComponent<UpdateChecker>();
            string testArg = Net.NetSession.ArgValue("-updatetest");
            // With -updatetest the fake manifest replaces the real launch check, so no request is
            // made.
            if (testArg != null) { StartForTest(testArg); return; } // editor exercise, any time
            instance.StartCoroutine(instance.CheckRoutine(true));
        }

        /// Editor testing (no play mode needed): check now, or pretend a newer build is out.
        public static void StartForTest(string fakeVersion = null)
        {
            ForceInEditor = true;
            // This host is not marked DontDestroyOnLoad, unlike the one Boot makes. When Boot has
            // already run, the existing instance is reused.
            if (instance == null) { var h = new GameObject("UpdateChecker"); instance = h.AddComponent<UpdateChecker>(); }
            if (fakeVersion != null)
            {
                // The fake manifest has no sha256 and no size, so an install from it skips the
                // hash check and shows no MB total.
                instance.latest = new Manifest { version = fakeVersion, url = ManifestUrl.Replace("latest.json", "WWFlyers-Setup.exe"),
                                                 notes = "Test notes." };
                instance.ShowDialog(null, "LATER");
            }
            else instance.StartCoroutine(instance.CheckRoutine(true));
        }

        /// True when the join is held back and the dialog is shown (JOIN ANYWAY runs
        /// the saved join). Never blocks before the check has actually finished.
        public static bool InterceptJoin(Action proceed)
        {
            // Without a checker (editor or batch mode), joins always go ahead.
            if (instance == null) return false;
            if (instance.IsBehind()) { instance.ShowDialog(proceed, "JOIN ANYWAY"); return true; }
            // latest stays null after a failed request, so the check is retried here without the
            // startup popup. CheckRoutine limits retries to one per 20 seconds.
            if (instance.latest == null && !instance.checking) // the launch check never finished
                instance.StartCoroutine(instance.CheckRoutine(false));
            return false;
        }

        static bool OnMac
        {
            get { return Application.platform == RuntimePlatform.OSXPlayer; }
        }

        /// True when the launch check has proven a newer build is out. Nothing blocks on it.
        public static bool UpdateAvailable { get { return instance != null && instance.IsBehind(); } }

        /// <summary>
        /// A missing field or an unparsable version on either side counts as not behind, so a bad
        /// manifest never holds a join back.
        /// </summary>
        bool IsBehind()
        {
            if (latest == null || string.IsNullOrEmpty(latest.version) || string.IsNullOrEmpty(latest.url)) return false;
            Version mine, theirs;
            // Version compares parts numerically, so 1.10.0 > 1.9.5. TryParse needs at least
            // major.minor, so "1" or "1.2-beta" fail and count as not behind.
            return Version.TryParse(latest.version, out theirs) && Version.TryParse(Application.version, out mine) && theirs > mine;
        }

        System.Collections.IEnumerator CheckRoutine(bool showAtStartup)
        {
            if (checking) yield break;
            // lastCheckAt starts at -999, so the first check is never throttled.
            if (Time.realtimeSinceStartup - lastCheckAt < 20f) yield break; // lobby checks are throttled
            checking = true; lastCheckAt = Time.realtimeSinceStartup;
            string manifestUrl = Net.NetSession.ArgValue("-updateurl") ?? (OnMac ? MacManifestUrl : ManifestUrl);
            // The tick count makes every URL unique, so no cache can return an old manifest.
            // -updateurl replaces the platform default.
            using (var req = UnityWebRequest.Get(manifestUrl + "?t=" + DateTime.UtcNow.Ticks))
            {
                req.timeout = 8;
                req.SetRequestHeader("Cache-Control", "no-cache");
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    // JsonUtility leaves fields missing from the JSON at their defaults. A parse
                    // error keeps the previous manifest.
                    try { latest = JsonUtility.FromJson<Manifest>(req.downloadHandler.text); }
                    catch (Exception e) { Debug.LogWarning("[Update] bad manifest: " + e.Message); }
                }
                else Debug.Log("[Update] check skipped: " + req.error);
            }
            checking = false;
            if (IsBehind())
            {
                Debug.Log("[Update] " + Application.version + " -> " + latest.version + " available");
                // The startup popup appears at most once per run. Later checks only refresh latest
                // for InterceptJoin and UpdateAvailable.
                if (showAtStartup && !shownAtStartup) { shownAtStartup = true; ShowDialog(null, "LATER"); }
            }
        }

        // ---------------- dialog ----------------
        void ShowDialog(Action later, string laterText)
        {
            // A running install keeps its busy dialog; redrawing it here would re-enable the
            // buttons mid-download.
            if (installing) return;
            // The saved action runs only when the third button is pressed. With null, that button
            // just closes the dialog.
            onLater = later;
            if (dialog == null) BuildDialog();
            laterLabel.text = laterText;
            string notes = string.IsNullOrEmpty(latest.notes) ? ""
                           : "\n<size=24><color=#C8A04A>" + latest.notes + "</color></size>";
            body.text = "<size=44><b>A NEWER VERSION IS OUT</b></size>\n\n" +
                        "you have  v" + Application.version + "\nlatest    v" + latest.version + notes + "\n\n" +
                        "<size=22>Servers run the latest build; an old one may not be able to join.\n" +
                        "MANUAL UPDATE closes the game and opens the download page.</size>";
            status.text = "";
            // Resets the colour, since Fail leaves the status red.
            status.color = new Color(0.65f, 0.9f, 0.65f);
            updateBtn.interactable = true; manualBtn.interactable = true; laterBtn.interactable = true;
            updateLabel.text = "UPDATE NOW";
            busyWord = "";
            barBack.gameObject.SetActive(false);
            SetBusyLook(false);
            dialog.SetActive(true);
            // Counting the side as already held means a stick pushed while the dialog opens must
            // return to centre before it moves the selection.
            sideHeld = true; // a held stick may not also float the new dialog's cursor
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(updateBtn.gameObject);
        }

        // Keeps the selection on one of the dialog's usable buttons and moves it left/right
        // with the stick, d-pad or arrow keys.
        void KeepCursorInDialog()
        {
            if (dialog == null || !dialog.activeSelf) return;
            var es = EventSystem.current;
            if (es == null) return;
            var all = new[] { updateBtn, manualBtn, laterBtn };
            int where = -1, first = -1;
            for (int i = 0; i < all.Length; i++)
            {
                // Disabled buttons are skipped both when finding the selection and when moving it.
                if (!all[i].interactable) continue;
                if (first < 0) first = i;
                if (es.currentSelectedGameObject == all[i].gameObject) where = i;
            }
            if (first < 0) return;
            // If the selection left the dialog, or nothing is selected, it snaps back to the first
            // usable button.
            if (where < 0) { es.SetSelectedGameObject(all[first].gameObject); where = first; }

            // Stick, d-pad and arrow keys are summed, so opposite inputs cancel. More than 0.5
            // either way counts as a push.
            float side = PadInput.Stick().x + PadInput.Dpad().x;
            var kb = Keyboard.current;
            if (kb != null) side += (kb.rightArrowKey.isPressed ? 1f : 0f) - (kb.leftArrowKey.isPressed ? 1f : 0f);
            bool now = Mathf.Abs(side) > 0.5f;
            // Only the change from centred to pushed moves the cursor: one step per push, with no
            // auto-repeat.
            if (now && !sideHeld)
            {
                int dir = side > 0 ? 1 : -1; // stick right = right-hand button
                // Stops at either end instead of wrapping, and jumps over disabled buttons in
                // between.
                for (int next = where + dir; next >= 0 && next < all.Length; next += dir)
                    if (all[next].interactable) { es.SetSelectedGameObject(all[next].gameObject); break; }
            }
            sideHeld = now;
        }

        void BuildDialog()
        {
            var canvas = WWTheme.MakeCanvas("UpdateDialog", 100);
            // Parented under the checker, so the dialog lives exactly as long as it does.
            canvas.transform.SetParent(transform, false);
            dialog = canvas.gameObject;

            WWTheme.Img(canvas.transform, "Dim", new Color(0f, 0f, 0f, 0.7f));
            var frame = WWTheme.Box(canvas.transform, "Frame", new Vector2(.5f, .5f), Vector2.zero, new Vector2(1000, 600));
            WWTheme.Backing(frame, WWTheme.Brass);
            var inner = WWTheme.Rect(frame, "Inner", Vector2.zero, Vector2.one, new Vector2(5, 5), new Vector2(-5, -5));
            WWTheme.Backing(inner, new Color(0.11f, 0.09f, 0.06f, 0.98f));

            body = WWTheme.Label(WWTheme.Rect(inner, "Body", new Vector2(0, .3f), Vector2.one,
                new Vector2(30, 0), new Vector2(-30, -26)), "", 30, WWTheme.Parchment);
            status = WWTheme.Label(WWTheme.Rect(inner, "Status", new Vector2(0, .265f), new Vector2(1, .32f),
                new Vector2(30, 0), new Vector2(-30, 0)), "", 24, new Color(0.65f, 0.9f, 0.65f));

            // Download progress: hidden until an install actually runs.
            barBack = WWTheme.Rect(inner, "BarBack", new Vector2(.06f, .225f), new Vector2(.94f, .252f), Vector2.zero, Vector2.zero);
            WWTheme.Backing(barBack, new Color(0, 0, 0, 0.55f));
            // anchorMax.x is the filled fraction, so the bar starts empty.
            barFill = WWTheme.Rect(barBack, "BarFill", Vector2.zero, new Vector2(0f, 1f), Vector2.zero, Vector2.zero);
            WWTheme.Backing(barFill, new Color(0.82f, 0.7f, 0.3f, 1f));
            barBack.gameObject.SetActive(false);

            // Three 300-wide buttons centred at -320, 0 and 320 leave a 20-unit gap between each.
            var bx = WWTheme.Box(inner, "UpdateNow", new Vector2(.5f, 0f), new Vector2(-320, 36), new Vector2(300, 76));
            updateBtn = WWTheme.MakeButton(bx, "UPDATE NOW", 32, () => BeginInstall(), new Color(0.82f, 0.7f, 0.3f));
            var mn = WWTheme.Box(inner, "Manual", new Vector2(.5f, 0f), new Vector2(0, 36), new Vector2(300, 76));
            manualBtn = WWTheme.MakeButton(mn, "MANUAL UPDATE", 30, () => ManualUpdate());
            manualLabel = manualBtn.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            updateLabel = updateBtn.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            var lt = WWTheme.Box(inner, "Later", new Vector2(.5f, 0f), new Vector2(320, 36), new Vector2(300, 76));
            // onLater is cleared before it runs, so a second press cannot run the saved join
            // twice, and a dialog reopened from the callback keeps its own action.
            laterBtn = WWTheme.MakeButton(lt, "LATER", 32, () => { dialog.SetActive(false); var next = onLater; onLater = null; if (next != null) next(); });
            laterLabel = laterBtn.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            // Built-in navigation is off so that it and KeepCursorInDialog never both move the
            // selection on one press.
            foreach (var b in new[] { updateBtn, manualBtn, laterBtn }) // the pad cursor is moved by KeepCursorInDialog only
            { var n = b.navigation; n.mode = UnityEngine.UI.Navigation.Mode.None; b.navigation = n; }
        }

        /// Close the game and send the player to the download page.
        void ManualUpdate()
        {
            if (installing) return;
            Application.OpenURL(PageUrl);
            // In the editor only the page opens; the game keeps running.
            if (!Application.isEditor) Application.Quit();
        }

        // ---------------- silent install ----------------
        void BeginInstall()
        {
            if (installing) return;
            // Windows: the download is an installer that runs silently and closes the game for it.
            // Mac: the disk image is swapped in place (StartMacSwap) once the game has quit,
            // then the game is reopened.
            if (OnMac && !DryRun)
            {
                // When the Mac copy cannot replace itself, only the download page opens. The game
                // and dialog stay as they were.
                string refusal = MacCannotSelfUpdate();
                if (refusal != null)
                {
                    Debug.Log("[Update] no self-update: " + refusal);
                    Application.OpenURL(PageUrl);
                    return;
                }
            }
            else if (Application.platform != RuntimePlatform.WindowsPlayer && !DryRun) // editor with a fake version
            {
                // Players on other platforms, and the editor with a fake version, only get the
                // download page.
                Application.OpenURL(PageUrl);
                return;
            }
            // From here on, installing is cleared only by Fail or the dry-run ending; otherwise
            // the game quits.
            installing = true;
            updateBtn.interactable = false; manualBtn.interactable = false; laterBtn.interactable = false;
            busyWord = "DOWNLOADING";
            updateLabel.text = busyWord;
            SetBusyLook(true);
            barBack.gameObject.SetActive(true);
            SetBar(0f);
            StartCoroutine(InstallRoutine());
        }

        // The button must show that a click did something: its colour dims, the other
        // captions fade, and the caption animates on top.
        void SetBusyLook(bool busy)
        {
            WWTheme.SetButtonColor(updateBtn, busy ? new Color(0.45f, 0.38f, 0.18f) : new Color(0.82f, 0.7f, 0.3f));
            updateLabel.alpha = busy ? 0.75f : 1f;
            laterLabel.alpha = manualLabel.alpha = busy ? 0.35f : 1f;
        }

        /// <summary>
        /// anchorMin is reset because SweepBar moves it. For example, f = 0.4 fills the left 40%.
        /// </summary>
        void SetBar(float f) { barFill.anchorMax = new Vector2(Mathf.Clamp01(f), 1f); barFill.anchorMin = Vector2.zero; }

        // A short segment sliding across the bar: movement where nothing else happens.
        void SweepBar()
        {
            // Unscaled time keeps it moving at timeScale 0. The 0.3-wide segment runs from 0–0.3
            // to 0.7–1.0 and back, each way taking about 1.1 s.
            float sweep = Mathf.PingPong(Time.unscaledTime * 0.9f, 1f);
            barFill.anchorMin = new Vector2(sweep * 0.7f, 0f);
            barFill.anchorMax = new Vector2(sweep * 0.7f + 0.3f, 1f);
        }

        // Keep the busy caption moving even while a step (hashing, a quiet launch) has no
        // progress to report: silence between words reads as frozen.
        void Update()
        {
            if (installing && busyWord.Length > 0 && updateLabel != null)
                updateLabel.text = busyWord + " " + "|/-\\"[(int)(Time.unscaledTime * 8f) % 4];
            KeepCursorInDialog();
        }

        System.Collections.IEnumerator InstallRoutine()
        {
            // The temp file name carries the version. A leftover file of that name is removed
            // first.
            string dest = Path.Combine(Path.GetTempPath(), OnMac
                ? "WWFlyers-Mac-" + latest.version + ".dmg"
                : "WWFlyers-Setup-" + latest.version + ".exe");
            try { if (File.Exists(dest)) File.Delete(dest); } catch { }
            using (var req = new UnityWebRequest(latest.url, "GET"))
            {
                // An aborted download deletes its partial file.
                req.downloadHandler = new DownloadHandlerFile(dest) { removeFileOnAbort = true };
                var op = req.SendWebRequest();
                while (!op.isDone)
                {
                    // 1048576 bytes make one MB. A size of 157286400 shows " / 150".
                    string total = latest.size > 0 ? " / " + (latest.size / 1048576f).ToString("0") : "";
                    SetBar(req.downloadProgress);
                    status.text = "Downloading...  " + (req.downloadProgress * 100f).ToString("0") + "%   (" +
                                  (req.downloadedBytes / 1048576f).ToString("0") + total + " MB)";
                    yield return null;
                }
                if (req.result != UnityWebRequest.Result.Success)
                { Fail("Download failed (" + req.error + "). Try again, or LATER."); yield break; }
            }
            // With no sha256 in the manifest, the file goes to install unverified.
            if (!string.IsNullOrEmpty(latest.sha256))
            {
                status.text = "Checking download...";
                busyWord = "CHECKING";
                // Hashing runs off the main thread so frames keep coming and the bar keeps
                // sweeping. The coroutine polls the task every frame.
                var hashing = Task.Run(() =>
                {
                    using (var sha = SHA256.Create())
                    using (var stream = File.OpenRead(dest))
                        return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                });
                while (!hashing.IsCompleted) { SweepBar(); yield return null; }
                // A faulted task, such as an unreadable file, counts as damaged. Result is read
                // only when the task did not fault, because || short-circuits.
                if (hashing.IsFaulted || hashing.Result != latest.sha256.Trim().ToLowerInvariant())
                { try { File.Delete(dest); } catch { } Fail("The download was damaged. Try again."); yield break; }
            }
            // A dry run ends with the verified file left in temp and the game still running.
            if (DryRun)
            {
                status.text = "Dry run OK: downloaded and verified (" + dest + ")";
                installing = false;
                manualBtn.interactable = true; laterBtn.interactable = true;
                updateLabel.text = "UPDATE NOW";
                busyWord = "";
                barBack.gameObject.SetActive(false);
                yield break;
            }
            status.text = "Installing - the game will restart by itself...";
            busyWord = "INSTALLING";
            // A moment to read the line, then the installer takes over.
            float until = Time.unscaledTime + 0.5f;
            while (Time.unscaledTime < until) { SweepBar(); yield return null; }
            try
            {
                if (OnMac)
                    StartMacSwap(dest);
                else
                {
                    var p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = dest;
                    // Silent install that closes the game for it.
                    p.StartInfo.Arguments = "/SILENT /CLOSEAPPLICATIONS /NORESTART /SUPPRESSMSGBOXES";
                    // The installer is started through the shell, as if opened by hand.
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
            }
            catch (Exception e) { Fail("Could not start the installer (" + e.Message + ")."); yield break; }
            // A half-second pause before quitting. The Mac script waits for this process to exit
            // before it touches the bundle.
            until = Time.unscaledTime + 0.5f;
            while (Time.unscaledTime < until) { SweepBar(); yield return null; }
            Application.Quit();
        }

        /// The running bundle (dataPath is <bundle>/Contents/Resources/Data). A trailing "/"
        /// is trimmed so the parent folder is taken.
        static string MacBundlePath()
        {
            // GetDirectoryName drops the last path component. Trimming first stops a trailing
            // slash from returning the same folder.
            return Path.GetDirectoryName(Application.dataPath.TrimEnd('/'));
        }

        /// Why this copy cannot swap itself, or null when it can: the bundle must sit in a real,
        /// writable folder (not the DMG, and not Gatekeeper's read-only copy under AppTranslocation).
        static string MacCannotSelfUpdate()
        {
            string app = MacBundlePath();
            if (string.IsNullOrEmpty(app) || !app.EndsWith(".app") || !Directory.Exists(app)) return "not running from an app bundle (" + app + ")";
            // Disk images mount under /Volumes.
            if (app.StartsWith("/Volumes/")) return "running straight from the disk image";
            if (app.Contains("/AppTranslocation/")) return "macOS is running a quarantined copy from a random folder (never moved by hand)";
            // Writing and deleting a probe file in the bundle's parent folder proves the swap can
            // rename the bundle there.
            try { string probe = Path.Combine(Path.GetDirectoryName(app), ".wwflyers-update-probe"); File.WriteAllText(probe, ""); File.Delete(probe); }
            catch (Exception e) { return "cannot write next to the app (" + e.Message + ")"; }
            return null;
        }

        /// <summary>
        /// Each embedded quote closes the string, adds an escaped quote, and reopens it. it's
        /// becomes 'it'\''s'.
        /// </summary>
        static string ShQuote(string s) { return "'" + s.Replace("'", "'\\''") + "'"; }

        /// Hand the swap to a small shell script that outlives this process: wait for the game to
        /// quit, mount the disk image, check the new app's signature, put the new copy in the old
        /// place, reopen. On failure the old app (or the download page) is opened instead.
        void StartMacSwap(string dmg)
        {
            string app = MacBundlePath();
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                      "Library/Logs/WWFlyers-update.log");
            string script = Path.Combine(Path.GetTempPath(), "wwflyers-update.sh");
            string sh =
                "#!/bin/bash\n" +
                "PID=" + System.Diagnostics.Process.GetCurrentProcess().Id + "\n" +
                "DMG=" + ShQuote(dmg) + "\n" +
                "APP=" + ShQuote(app) + "\n" +
                "exec >>" + ShQuote(log) + " 2>&1\n" +
                "echo \"== $(date): $DMG -> $APP\"\n" +
                "for i in $(seq 1 150); do kill -0 \"$PID\" 2>/dev/null || break; sleep 0.2; done\n" +
                "MNT=$(mktemp -d /tmp/wwflyers-update.XXXXXX)\n" +
                "NEW=\"$APP.update\"; OLD=\"$APP.previous\"\n" +
                "fail() { echo \"FAILED: $1\"; rm -rf \"$NEW\"; hdiutil detach \"$MNT\" -quiet 2>/dev/null; if [ -d \"$APP\" ]; then open \"$APP\"; else open " + ShQuote(PageUrl) + "; fi; exit 1; }\n" +
                "hdiutil attach \"$DMG\" -nobrowse -readonly -noautoopen -mountpoint \"$MNT\" || fail 'could not open the disk image'\n" +
                "SRC=$(ls -d \"$MNT\"/*.app 2>/dev/null | head -n 1)\n" +
                "[ -d \"$SRC\" ] || fail 'no app in the disk image'\n" +
                "codesign --verify --deep --strict \"$SRC\" || fail 'the new app is not properly signed'\n" +
                "codesign -dv \"$SRC\" 2>&1 | grep -q 'TeamIdentifier=" + MacTeamId + "' || fail 'the new app is not signed by veltelin'\n" +
                "rm -rf \"$NEW\" \"$OLD\"\n" +
                "ditto \"$SRC\" \"$NEW\" || fail 'could not copy the new app'\n" +
                "xattr -dr com.apple.quarantine \"$NEW\" 2>/dev/null\n" +
                "mv \"$APP\" \"$OLD\" || fail 'could not move the old app aside'\n" +
                "mv \"$NEW\" \"$APP\" || { mv \"$OLD\" \"$APP\"; fail 'could not put the new app in place'; }\n" +
                "rm -rf \"$OLD\"\n" +
                "hdiutil detach \"$MNT\" -quiet; rmdir \"$MNT\" 2>/dev/null\n" +
                "rm -f \"$DMG\"\n" +
                "echo done\n" +
                "open \"$APP\"\n";
            // The script name is fixed, so each update overwrites the previous script.
            File.WriteAllText(script, sh);
            var p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "/bin/bash";
            // nohup with a trailing & detaches the script so it outlives the game. The outer bash
            // returns at once.
            p.StartInfo.Arguments = "-c \"nohup /bin/bash " + ShQuote(script) + " >/dev/null 2>&1 &\"";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
        }

        void Fail(string message)
        {
            // Returns the dialog to idle with a red message so UPDATE NOW can be tried again.
            installing = false;
            status.text = message;
            status.color = new Color(1f, 0.45f, 0.35f);
            updateBtn.interactable = true; manualBtn.interactable = true; laterBtn.interactable = true;
            updateLabel.text = "UPDATE NOW";
            busyWord = "";
            barBack.gameObject.SetActive(false);
            SetBusyLook(false);
        }
    }
}
