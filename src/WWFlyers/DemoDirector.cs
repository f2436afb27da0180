/*
 * Scripts one unattended scene of the game for recording when the program is started with -demo.
 * Awake reads the demo options. Update waits three real seconds, then sets era and night, opens
 * the selection screen, starts the match and runs a warm-up at five times speed. After that it
 * counts scene time from t0, takes timed and flash-triggered screenshots, runs the routine for the
 * chosen scene, keeps the local soldier alive and steers its foot input through FootAuto. Once
 * scene time passes length, Finish restores the player's class, ends the WAV capture and quits.
 * State lives in fields that persist across frames, and step is the counter for both the pick and
 * the bail sequences.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>Launch demo. <c>-demo scene</c> drives one scene.</summary>
    public class DemoDirector : MonoBehaviour
    {
        /// <summary>
        /// True whenever ArgValue returns any value for -demo, even one that names no scene. It is
        /// read once, when the class is first used.
        /// </summary>
        public static readonly bool Active = NetSession.ArgValue("-demo") != null;
        public GameUI ui;
        string scene;
        Team team = Team.Allies;
        string outDir;
        int cls;
        /// <summary>
        /// In seconds. A standoff of -1 means PlaceSoldier uses its per-class distance. warm is
        /// game time, so at timeScale 5 the default 40 s passes in about 8 real seconds.
        /// </summary>
        float length = 30, warm = 40, standoff = -1;
        /// <summary>
        /// t0 stays -1 until warm-up ends, and every check on scene time depends on that. nextShot
        /// starts at 0, so the first timed screenshot is taken at scene time 0.
        /// </summary>
        float warmUntil, t0 = -1, shotEvery, nextShot;
        /// <summary>
        /// step is shared by Pick and Bail, which never run in the same scene. savedClass holds the
        /// class chosen before the demo so that Finish can restore it.
        /// </summary>
        int shotNo, flashFrames, step, savedClass;
        bool started, quitting;
        DemoWav wav;

        /// <summary>
        /// These scenes enter as a pilot and hand the plane to a bot during warm-up.
        /// </summary>
        bool Flying => scene == "bail" || scene == "air" || scene == "raid";

        /// <summary>Ask for a screenshot when a flash is seen well inside the frame.</summary>
        static int flashWanted, flashNo;
        /// <summary>
        /// flashWanted = 2 makes Update, in screenshot mode only, capture a frame on its second
        /// call after the flash. No more than 14 flash screenshots are taken.
        /// </summary>
        public static void FlashSeen(Vector3 at)
        {
            var cam = Camera.main;
            if (cam == null || flashNo >= 14)
                return;
            // Viewport x and y run 0 to 1 across the view, and z is the distance in front of the
            // camera. Only flashes 20 to 500 units away and inside the central 70 % of the view
            // count.
            var vp = cam.WorldToViewportPoint(at);
            if (vp.z > 20f && vp.z < 500f && vp.x > .15f && vp.x < .85f && vp.y > .15f && vp.y < .85f)
                flashWanted = 2;
        }

        void Awake()
        {
            // Tells the foot soldier to take its input from the FootAuto fields that DriveFoot
            // fills each frame.
            FootAuto.On = true;
            // Without a scene name the default is infantry, which matches no case in Update and so
            // only gets PlaceSoldier.
            scene = (NetSession.ArgValue("-demo") ?? "infantry").ToLowerInvariant();
            if ((NetSession.ArgValue("-demoteam") ?? "").ToLowerInvariant().StartsWith("c"))
                team = Team.Central;
            // The float is truncated and then clamped to a valid class index, so -democlass 2.7
            // gives 2 and a too-large value gives the last class.
            cls = Mathf.Clamp((int)Arg("-democlass", 0), 0, SoldierClasses.All.Length - 1);
            length = Arg("-demotime", 30);
            warm = Arg("-demowarm", 40);
            standoff = Arg("-demostandoff", -1);
            outDir = NetSession.ArgValue("-demoout") ?? Application.persistentDataPath;
            // Scenes overwrite SoldierClasses.Chosen, and Finish puts this value back.
            savedClass = (int)SoldierClasses.Chosen;
            shotEvery = Arg("-demoshots", 0);
            // Screenshot mode runs in a 1280×720 window. Otherwise the game fills the screen at
            // 1920×1080.
            if (shotEvery > 0)
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            else
                Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            // Keeps the demo running when the window loses focus.
            Application.runInBackground = true;
        }

        static float Arg(string key, float fallback)
        {
            // Parsed with the invariant culture, so "0.5" reads the same under any locale. A
            // missing or unreadable value gives the fallback.
            return float.TryParse(NetSession.ArgValue(key),
                                  NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        void Update()
        {
            // Unlocked every frame, so nothing in play can keep the cursor captured.
            Cursor.lockState = CursorLockMode.None;
            var mm = MatchManager.I;
            if (mm == null || ui == null)
                return;
            if (!started)
            {
                // The setup below runs once, after three real seconds.
                if (Time.realtimeSinceStartup < 3f)
                    return;
                started = true;
                // Any -demoera value that contains "2" selects WW2. Anything else, including no
                // value, selects WW1.
                MatchRules.SetEra(NetSession.ArgValue("-demoera") is string e && e.ToLowerInvariant().Contains("2")
                                  ? Era.WW2 : Era.WW1);
                if (NetSession.HasArg("-demonight"))
                    MatchRules.NightRaid = true;
                // The pick scene leaves role choice and the match start to Pick and skips the
                // warm-up.
                if (scene != "pick")
                {
                    SoldierClasses.Chosen = (SoldierClass)cls;
                    // Pilot role for the flying scenes and watch, soldier otherwise. Raid plays in
                    // Escort mode.
                    ui.DemoOpenSelect(Flying || scene == "watch" ? PlayerRole.Pilot : PlayerRole.Soldier, team,
                                       scene == "raid" ? GameMode.Escort : GameMode.Classic);
                    ui.DemoStart();
                    if (scene == "watch")
                        mm.SetLocalSpectate(true);
                    // Measured in game time, which runs five times faster during the warm-up.
                    warmUntil = Time.time + warm;
                    if (warm > 0)
                        Time.timeScale = 5f;
                }
            }
            // Runs until the warm-up is over, then once more to start scene time.
            if (t0 < 0)
            {
                // Let AI paths fill and aim settle before the scene time starts.
                if (scene != "pick" && Time.time < warmUntil)
                {
                    // Flying scenes take the plane from the player during the warm-up as well.
                    if (Flying)
                        BotFlies(mm);
                    return;
                }
                // Restores normal speed, fixes t0 and makes OnGUI show six white frames while the
                // WAV capture starts, so picture and sound share a starting mark.
                Time.timeScale = 1f;
                t0 = Time.time;
                flashFrames = 6;
                var cam = Camera.main;
                if (cam != null)
                {
                    // The recorder sits on the main camera and writes <scene>.wav into the output
                    // folder.
                    wav = cam.gameObject.AddComponent<DemoWav>();
                    wav.Begin(Path.Combine(outDir, scene + ".wav"));
                }
                Debug.Log("[demo] scene " + scene + " started, " + length + " s");
            }
            float t = Time.time - t0;
            // The pre-decrement turns a pending request from FlashSeen into a capture on its
            // second Update. Files are numbered _flash_00, _flash_01 and so on.
            if (shotEvery > 0 && flashWanted > 0 && --flashWanted == 0)
                ScreenCapture.CaptureScreenshot(Path.Combine(outDir, scene + "_flash_" + flashNo++.ToString("00") + ".png"));
            // Shots fall on the first frame at or after each multiple of shotEvery. With 2 that is
            // t 0, 2, 4, ….
            if (shotEvery > 0 && t >= nextShot)
            {
                nextShot = t + shotEvery;
                ScreenCapture.CaptureScreenshot(Path.Combine(outDir, scene + "_" + (shotNo++).ToString("00") + ".png"));
            }
            // quitting makes sure Finish runs once, even if further frames arrive before the
            // application exits.
            if (!quitting && t > length)
            {
                quitting = true;
                Finish();
                return;
            }
            switch (scene)
            {
                case "pick": Pick(t, mm); break;
                case "bail": Bail(mm); break;
                // The air scene keeps a bot on the plane, logs close passes and kills, and runs
                // the optional vertical test.
                case "air": BotFlies(mm); Air(mm); Vertical(mm, t); break;
                case "raid":
                    BotFlies(mm);
                    // With -demorestart, the raid returns to the menu once, after 6 s. didRestart
                    // is static, so it still holds for any new instance of this component in the
                    // same run.
                    if (!NetSession.HasArg("-demorestart") || didRestart || !(t > 6f))
                        break;
                    didRestart = true;
                    Time.timeScale = 1f;
                    // The return skips KeepAlive and DriveFoot on this frame.
                    mm.BackToMenu();
                    return;
                case "watch": Watch(); break;
                case "aimcam": PlaceSoldier(mm); AimCam(mm); break;
                default: PlaceSoldier(mm); break;
            }
            // Runs in every scene except after the raid restart. DriveFoot clears FootAuto first,
            // so scenes without a foot soldier send no input.
            KeepAlive(mm);
            DriveFoot(mm);
        }

        /// <summary>Put the soldier where the enemy line is.</summary>
        FootSoldier placedFor;
        /// <summary>
        /// Swaps the human pilot for a BotPilot at skill .95 and removes its PlaceInput. Once
        /// HumanPilot is gone, later calls return early until a new plane appears after a respawn.
        /// </summary>
        void BotFlies(MatchManager mm)
        {
            var me = mm.Local;
            if (me == null || me.plane == null)
                return;
            var human = me.plane.GetComponent<HumanPilot>();
            if (human == null)
                return;
            Object.Destroy(human);
            var pi = me.plane.GetComponent<PlaneInput>();
            if (pi != null)
                Object.Destroy(pi);
            me.plane.AddComponent<BotPilot>().skill = .95f;
        }

        /// <summary>
        /// Moves each new local soldier once, the first time it stands on the ground. A respawned
        /// soldier differs from placedFor, so it is placed again.
        /// </summary>
        void PlaceSoldier(MatchManager mm)
        {
            var fs = FootSoldier.Local;
            var cat = BattleCatalog.I;
            if (fs == null || fs == placedFor || cat == null || !fs.OnGround || mm.Local == null)
                return;
            // Support looks for a tank first and every other class for a soldier first. Each falls
            // back to the other kind.
            var target = Front(mm.Local.team, cls == (int)SoldierClass.Support) ?? Front(mm.Local.team, false) ?? Front(mm.Local.team, true);
            if (target == null)
                return;
            placedFor = fs;
            float mine = cat.TrenchZ(mm.Local.team);
            // +1 or -1 along z, pointing from our trench toward the enemy trench.
            float dir = Mathf.Sign(cat.TrenchZ(mm.Local.team == Team.Allies ? Team.Central : Team.Allies) - mine);
            // -demostandoff above 0 overrides. Otherwise sniper 230, Support 150, others 110.
            float standoff = this.standoff > 0 ? this.standoff : cls == (int)SoldierClass.Sniper ? 230 : cls == (int)SoldierClass.Support ? 150 : 110;
            var p = target.transform.position;
            // For example, a sniper with the target at z 500 and dir +1 ends up at z 270, 12 units
            // to the side, at terrain height.
            p.z -= dir * standoff;
            p.x += 12;
            p.y = BattleCatalog.TerrainHeight(p.x, p.z);
            fs.transform.position = p;
            Log("placed " + standoff + " from " + target.kind);
        }

        /// <summary>Stand the plane on its tail 250 m above the ground and report once a second
        /// where the nose and the top point.</summary>
        bool stood;
        float nextV, hitAt;
        /// <summary>
        /// Stands the plane up only once per run. After the plane is lost, nextV is set to 1e9 so
        /// the nextV &lt; 1e8 check never lets it happen again.
        /// </summary>
        void Vertical(MatchManager mm, float t)
        {
            if (!NetSession.HasArg("-demovertical"))
                return;
            var me = mm.Local;
            if (me == null || me.plane == null || me.dmg == null || me.dmg.Dead)
            {
                if (stood)
                {
                    Log("vertical: plane lost");
                    stood = false;
                    nextV = 1e9f;
                }
                return;
            }
            var tr = me.plane.transform;
            // Before t > 4, or while no plane exists, nothing happens, and nextV stays 0.
            if (!stood && t > 4f && nextV < 1e8f)
            {
                stood = true;
                nextV = t;
                tr.position = new Vector3(tr.position.x, BattleCatalog.TerrainHeight(tr.position.x, tr.position.z) + 250f,
                                          tr.position.z);
                // Nose points straight up and the plane's up points along world +x.
                tr.rotation = Quaternion.LookRotation(Vector3.up, Vector3.right);
            }
            if (stood && t >= nextV)
            {
                // One line per second reports nose and up direction, height above terrain, and the
                // controller and bot state.
                nextV = t + 1f;
                Log("vertical noseY " + tr.forward.y.ToString("F2") + " upY " + tr.up.y.ToString("F2") +
                    " alt " + (tr.position.y - BattleCatalog.TerrainHeight(tr.position.x, tr.position.z)).ToString("F0") +
                    " stick " + me.plane.GetComponent<PlaneController>().stick +
                    " simple " + me.plane.GetComponent<PlaneController>().simpleTurn +
                    " bot " + (me.plane.GetComponent<BotPilot>() != null ? me.plane.GetComponent<BotPilot>().dbg : "NONE"));
            }
        }

        /// <summary>Point the spectator camera at a bot-flown plane while it follows nothing.</summary>
        void Watch()
        {
            // Acts only while the spectator camera is enabled and following nothing. It takes the
            // first live bot-flown plane in Damageable.All.
            var sc = Camera.main != null ? Camera.main.GetComponent<SpectatorCam>() : null;
            if (sc == null || !sc.enabled || sc.Following != null)
                return;
            foreach (var d in Damageable.All)
                if (d != null && !d.Dead && d.kind == TargetKind.Plane && d.GetComponent<BotPilot>() != null)
                {
                    sc.Follow(d);
                    return;
                }
        }

        /// <summary>Film a soldier that is aiming, from its side at chest height, and every five
        /// seconds log how far the sniper bots stand from their nearest enemy.</summary>
        Camera sideCam;
        Damageable sideOn;
        float sideUntil, nextGap;
        void AimCam(MatchManager mm)
        {
            // Every 5 s, logs for all live bot snipers the count, average and smallest distance to
            // a nearby foe, and how many are under 100. It adds names only for those whose owner
            // record has an id above 0.
            if (Time.time >= nextGap)
            {
                nextGap = Time.time + 5f;
                int n = 0, under = 0;
                float sum = 0, min = 9999f;
                string log = "";
                foreach (var d in Damageable.All)
                {
                    if (d == null || d.Dead || d.kind != TargetKind.Soldier || d.GetComponent<SoldierBot>() == null)
                        continue;
                    var sk = d.GetComponent<SoldierKind>();
                    if (sk == null || sk.type != (int)SoldierClass.Sniper)
                        continue;
                    // Looks for the nearest soldier or tank within 4000 units that
                    // Damageable.Nearest returns for the sniper's team and position.
                    var foe = Damageable.Nearest(d.team, d.transform.position, 4000f,
                                                  Damageable.Mask(TargetKind.Soldier, TargetKind.Tank));
                    if (foe == null)
                        continue;
                    float g = Vector3.Distance(d.transform.position, foe.transform.position);
                    n++; sum += g;
                    if (g < min) min = g;
                    if (g < 100f) under++;
                    var owner = d.GetComponent<Owner>();
                    if (owner != null && owner.rec != null && owner.rec.id > 0)
                        log += "  " + owner.rec.name + " " + g.ToString("F0");
                }
                if (n > 0)
                    Log("snipers " + n + " gap avg " + (sum / n).ToString("F0") + " min " + min.ToString("F0") +
                        " under100 " + under + " |" + log);
            }
            // Created once and left disabled. Depth 50 makes it render after cameras with lower
            // depth, and its narrow 32° view frames a single soldier.
            if (sideCam == null)
            {
                var go = new GameObject("Demo Side Camera");
                sideCam = go.AddComponent<Camera>();
                sideCam.depth = 50f;
                sideCam.fieldOfView = 32f;
                sideCam.enabled = false;
            }
            // Chooses a new subject when the current one is gone or dead, or after 5 s. Only
            // soldiers that are almost fully aiming count.
            if (sideOn == null || sideOn.Dead || Time.time > sideUntil)
            {
                Damageable best = null;
                float bestD = float.MaxValue;
                var own = mm.Local != null && mm.Local.foot != null ? mm.Local.foot.transform.position : Vector3.zero;
                foreach (var d in Damageable.All)
                    if (d != null && !d.Dead && d.kind == TargetKind.Soldier && d != mm.Local?.dmg)
                    {
                        var anim = d.GetComponent<SoldierAnim>();
                        if (anim == null || anim.AimWeight < .9f)
                            continue;
                        var k = d.GetComponent<SoldierKind>();
                        // Prefer a nearby soldier, snipers first, and not the one already shown.
                        float score = Vector3.Distance(d.transform.position, own) - (k != null && k.type == (int)SoldierClass.Sniper ? 400f : 0f) +
                                       (d == sideOn ? 1000f : 0f);
                        if (score < bestD)
                        {
                            bestD = score;
                            best = d;
                        }
                    }
                if (best != null)
                {
                    sideOn = best;
                    sideUntil = Time.time + 5f;
                    var k = best.GetComponent<SoldierKind>();
                    Log("side camera on " + best.name + " type " + (k != null ? k.type : -9));
                }
            }
            // Shown only while the subject lives.
            sideCam.enabled = sideOn != null && !sideOn.Dead;
            if (!sideCam.enabled)
                return;
            var t = sideOn.transform;
            var baseP = t.position + Vector3.up * 3.3f;
            // Sits 10 units to the subject's right and 3.3 above it, looking level back at the
            // same height.
            sideCam.transform.position = baseP + t.right * 10f;
            sideCam.transform.rotation = Quaternion.LookRotation(baseP - sideCam.transform.position, Vector3.up);
        }

        /// <summary>Unless <c>-demomortal</c> is given, top up the local soldier's health when it runs low.</summary>
        void KeepAlive(MatchManager mm)
        {
            var me = mm.Local;
            // Only applies to the local player on foot.
            if (me == null || me.foot == null || me.dmg == null || me.dmg.Dead || NetSession.HasArg("-demomortal"))
                return;
            // Below 40 % of max health the soldier is set to 75 %.
            if (me.dmg.Health < me.dmg.maxHealth * .4f)
                me.dmg.SetHealthFraction(.75f);
        }

        void Pick(float t, MatchManager mm)
        {
            // A timed walk through the selection screen. The else-if chain advances at most one
            // step per frame, and the steps run at 1.2, 3.2, 6, 8.8, 11.6 and 13.4 s.
            if (step == 0 && t > 1.2f)
            {
                step = 1;
                SoldierClasses.Chosen = SoldierClass.Assault;
                // The pilot screen opens in Escort mode when -demoescort is given.
                ui.DemoOpenSelect(PlayerRole.Pilot, team, NetSession.HasArg("-demoescort") ? GameMode.Escort : GameMode.Classic);
            }
            else if (step == 1 && t > 3.2f)
            {
                step = 2;
                ui.DemoOpenSelect(PlayerRole.Soldier, team, GameMode.Classic);
                ui.DemoPickClass(0);
            }
            else if (step == 2 && t > 6f)
            {
                step = 3;
                ui.DemoPickClass(1);
            }
            else if (step == 3 && t > 8.8f)
            {
                step = 4;
                ui.DemoPickClass(2);
            }
            else if (step == 4 && t > 11.6f)
            {
                step = 5;
                // Ends on the class chosen with -democlass before starting.
                ui.DemoPickClass(cls);
            }
            else if (step == 5 && t > 13.4f)
            {
                step = 6;
                ui.DemoStart();
            }
        }

        /// <summary>
        /// Runs a scripted bail-out. Step 0 sets up the run-in, step 1 flies toward the target,
        /// steps 2 to 4 take flak hits, and step 5 means the pilot has bailed.
        /// </summary>
        void Bail(MatchManager mm)
        {
            var me = mm.Local;
            var cat = BattleCatalog.I;
            if (me == null || cat == null || mm.State != MatchState.Playing)
                return;
            if (me.foot != null)
            {
                // Once on foot, logs the landing a single time.
                if (!landed && FootSoldier.Local != null && FootSoldier.Local.OnGround)
                {
                    landed = true;
                    Log("landed");
                }
                return;
            }
            if (me.plane == null || me.dmg == null || me.dmg.Dead)
            {
                // Losing the plane before the bail resets the sequence, so the next plane flies
                // the run-in again.
                if (step < 5)
                    step = 0;
                return;
            }
            var p = me.plane.transform;
            if (step == 0)
            {
                // A tank is preferred as the point to fly over, with a soldier as the fallback.
                over = Front(me.team, true) ?? Front(me.team, false);
                if (over == null)
                    return;
                step = 1;
                dirZ = Mathf.Sign(cat.TrenchZ(me.team == Team.Allies ? Team.Central : Team.Allies) - cat.TrenchZ(me.team));
                // Take the plane out of the player's and the bot's hands.
                foreach (Component c in new Component[]
                         {
                             me.plane.GetComponent<HumanPilot>(),
                             me.plane.GetComponent<PlaneInput>(),
                             me.plane.GetComponent<BotPilot>()
                         })
                    if (c != null)
                        Object.Destroy(c);
                // Fly level 105 m above the ground, 430 m short of the target and heading for it.
                var o = over.transform.position;
                var start = new Vector3(o.x, 0, o.z - dirZ * 430f);
                start.y = BattleCatalog.TerrainHeight(start.x, start.z) + 105f;
                // For example, with target z 500 and dirZ +1, the plane starts at z 70, 105 above
                // terrain, facing +z.
                p.SetPositionAndRotation(start, Quaternion.LookRotation(new Vector3(0, 0, dirZ)));
                var pc = me.plane.GetComponent<PlaneController>();
                if (pc != null)
                {
                    pc.stick = Vector2.zero;
                    pc.yawInput = 0;
                    pc.throttleDelta = 0;
                    // Controls are centred at 60 % throttle so the plane flies level into the run.
                    pc.throttle = .6f;
                }
                if (me.guns != null)
                    me.guns.firing = false;
                // Full health, so the scripted hits below always land on the same amount.
                me.dmg.SetHealthFraction(1f);
                Log("run-in");
                return;
            }
            // The distance still to fly to the target along dirZ. It falls as the plane closes and
            // goes negative past it.
            float z = over != null ? (over.transform.position.z - p.position.z) * dirZ : 0;
            // Under 210 units to go, health is set to 60 % and the first flak hit lands. Further
            // hits follow at 1 s and 2 s, and the bail is tried from 2.9 s.
            if (step == 1 && z < 210f)
            {
                step = 2;
                hitAt = Time.time;
                me.dmg.SetHealthFraction(.6f);
                me.dmg.Hit(me.dmg.maxHealth * .12f, null, "FLAK");
                Log("hit");
            }
            else if (step == 2 && Time.time > hitAt + 1f)
            {
                step = 3;
                me.dmg.Hit(me.dmg.maxHealth * .2f, null, "FLAK");
            }
            else if (step == 3 && Time.time > hitAt + 2f)
            {
                step = 4;
                me.dmg.Hit(me.dmg.maxHealth * .13f, null, "FLAK");
            }
            else if (step == 4 && Time.time > hitAt + 2.9f)
            {
                // If BailOut fails, the call is tried again on every later frame.
                if (mm.BailOut(me))
                {
                    step = 5;
                    Log("bail");
                }
            }
        }
        Damageable over;
        bool landed;
        float dirZ = 1f;

        float passAt, passMin = 999f;
        int lastKills;

        /// <summary>
        /// Logs close passes: while another plane is within 70 units, the closest distance and the
        /// scene time of it are kept. When the nearest goes beyond 70 again, one line is logged.
        /// </summary>
        void Air(MatchManager mm)
        {
            var me = mm.Local;
            if (me == null || me.plane == null || me.dmg == null || me.dmg.Dead)
            {
                // Losing the plane drops any pass in progress without logging it.
                passMin = 999f;
                return;
            }
            float near = 999f;
            var all = Damageable.All;
            var p = me.plane.transform.position;
            for (int i = 0; i < all.Count; i++)
            {
                var d = all[i];
                if (d == null || d.Dead || d.kind != TargetKind.Plane || d == me.dmg)
                    continue;
                float dist = (d.transform.position - p).magnitude;
                if (dist < near)
                    near = dist;
            }
            if (near < 70f)
            {
                if (near < passMin)
                {
                    passMin = near;
                    passAt = Time.time - t0;
                }
            }
            else if (passMin < 70f)
            {
                Debug.Log("[demo] pass d=" + passMin.ToString("F0") + " t=" + passAt.ToString("F1"));
                passMin = 999f;
            }
            // Any change in the kill count logs an air kill. lastKills starts at 0.
            if (me.rec != null && me.rec.kills != lastKills)
            {
                lastKills = me.rec.kills;
                Log("airkill");
            }
        }

        Damageable tgt, lastTgt;
        float retargetAt, burstUntil, restUntil, grenadeAt, strafe, strafeUntil;
        Vector3 lastTp, tgtVel;
        static bool didRestart;
        bool wasScoped;
        float scopedSince = -1f;

        void DriveFoot(MatchManager mm)
        {
            // Cleared each frame so no input carries over. Every return below leaves only what was
            // set before it.
            FootAuto.fire = FootAuto.scope = FootAuto.sprint = FootAuto.grenade = false;
            FootAuto.look = FootAuto.move = Vector2.zero;
            var fs = FootSoldier.Local;
            var me = mm.Local;
            if (fs == null || me == null || me.dmg == null || me.dmg.Dead || mm.State != MatchState.Playing)
            {
                // With no live soldier in play, the target and scope timing are reset.
                tgt = null;
                wasScoped = false;
                scopedSince = -1f;
                return;
            }
            var eye = fs.EyePos;
            float u = fs.UnitsPerMetre;
            var st = fs.Stats;
            // Floored so the velocity estimate below never divides by zero.
            float dt = Mathf.Max(1e-4f, Time.deltaTime);
            bool scoped = st.scope;
            // Unscoped Support stats mark the heavy gunner.
            bool heavy = !scoped && st == SoldierClasses.Of(SoldierClass.Support);
            if (tgt != null && tgt.Dead)
            {
                Log("down " + tgt.kind);
                tgt = null;
            }
            if (tgt == null || Time.time > retargetAt)
            {
                // Scoped: soldiers only within 300, kept for 6 s. Heavy: tanks favoured within
                // 600, kept for 4 s. Others: soldiers favoured within 600, kept for 1.5 s. Ranges
                // are in world units.
                tgt = PickTarget(eye, me.team, scoped ? 300f : 600f, scoped ? 2 : heavy ? 1 : 0);
                retargetAt = Time.time + (scoped ? 6f : heavy ? 4f : 1.5f);
            }
            // With no target, face the enemy line.
            float enemyLineYaw = me.team == Team.Allies ? 0f : 180f;
            float aimYaw = enemyLineYaw, aimPitch = 0;
            float range = 9999f;
            bool armour = false, los = false;
            if (tgt != null)
            {
                armour = tgt.kind == TargetKind.Tank || tgt.kind == TargetKind.Gun;
                var tp = AimPoint(tgt);
                if (tgt == lastTgt)
                    tgtVel = Vector3.Lerp(tgtVel, (tp - lastTp) / dt, .15f);
                else
                    tgtVel = Vector3.zero;
                lastTgt = tgt;
                lastTp = tp;
                float d = (tp - eye).magnitude;
                // Leads by the bullet's time of flight, with speed floored at 50. For example, at
                // distance 200 and speed 800 that is 0.25 s, so a target moving 4 units/s is led
                // by 1 unit.
                var lead = (tp + tgtVel * (d / Mathf.Max(50f, st.bulletSpeed)) - eye);
                range = lead.magnitude;
                aimYaw = Mathf.Atan2(lead.x, lead.z) * Mathf.Rad2Deg;
                // Yaw 0 points along +z. A target above gives negative pitch here.
                aimPitch = -Mathf.Asin(Mathf.Clamp(lead.y / Mathf.Max(.01f, range), -1f, 1f)) * Mathf.Rad2Deg;
                // Line of sight: nothing but the target itself in the way.
                los = !Physics.Raycast(eye, (tp - eye) / Mathf.Max(.01f, d), out var hit, d - 1f,
                                       Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) ||
                      hit.collider.transform.IsChildOf(tgt.transform);
            }
            else
            {
                lastTgt = null;
            }
            // Off the ground, aim higher.
            if (!fs.OnGround)
                aimPitch = Mathf.Clamp(aimPitch + 12, 5, 55);
            float dyaw = Mathf.DeltaAngle(fs.Yaw, aimYaw), dpi = aimPitch - fs.Pitch;
            float err = Mathf.Sqrt(dyaw * dyaw + dpi * dpi);
            // The approximate miss at the target, in world units. For example, at range 100 an
            // error of 1° gives about 1.75.
            float spread = range * Mathf.Sin(Mathf.Min(err, 80) * Mathf.Deg2Rad);
            // Later range thresholds in this method are in metres.
            float rangeMetres = range / u;
            // In the air, the soldier aims 12° higher than usual, kept between 5° and 55°, and
            // fires only when within 10° of yaw.
            if (!fs.OnGround)
            {
                FootAuto.look = new Vector2(Mathf.Clamp(dyaw * 3.2f, -150, 150), -Mathf.Clamp(dpi * 3.2f, -80, 80));
                FootAuto.move = new Vector2(0, 1);
                FootAuto.fire = tgt != null && Mathf.Abs(dyaw) < 10 && Burst();
                return;
            }
            if (scoped)
            {
                // The scope comes up only on a visible target within 300 units and within 10°. The
                // shot waits until the scope has been up for over 0.6 s and the expected miss is
                // under .45.
                bool steady = tgt != null && los && range < 300f;
                bool now = steady && err < 10;
                FootAuto.scope = now;
                if (now && !wasScoped)
                    scopedSince = Time.time;
                if (!now)
                    scopedSince = -1;
                // Scale the look rate by the scope's magnification once it is up.
                float mag = wasScoped ? 1 / Mathf.Clamp(st.zoomFov / 72f, .08f, .5f) : 1;
                FootAuto.look = new Vector2(Mathf.Clamp(dyaw * 6, -120, 120), -Mathf.Clamp(dpi * 6, -70, 70)) * mag;
                FootAuto.fire = now && scopedSince > 0 && Time.time - scopedSince > .6f && spread < .45f;
                if (!steady)
                {
                    // Without a steady shot the soldier walks forward, and sprints when there is
                    // no target.
                    FootAuto.move = new Vector2(0, 1);
                    FootAuto.sprint = tgt == null;
                }
                wasScoped = now;
                return;
            }
            // Sways the aim by up to 2 either way, so it never sits perfectly still.
            float wob = Mathf.Sin(Time.time * 2.3f) * 2;
            FootAuto.look = new Vector2(Mathf.Clamp(dyaw * 4, -170, 170) + wob, -Mathf.Clamp(dpi * 4, -80, 80));
            // In metres. Heavy fires within 75 and closes to 26 on armour or 30 otherwise. Others
            // fire within 45 and close to 13.
            float fireRange = heavy ? 75f : 45f, closeRange = heavy ? (armour ? 26 : 30) : 13;
            // Fire when the miss at the target is small and it is in range; Support on armour
            // fires without bursts.
            bool onTarget = tgt != null && los && spread < (armour ? 3.5f : 1.6f) && rangeMetres < fireRange;
            // Heavy on armour needs no burst. Burst is only called otherwise, so its clock moves
            // only on those frames.
            FootAuto.fire = onTarget && (heavy && armour || Burst());
            // Change the sideways step every one to two seconds.
            if (Time.time > strafeUntil)
            {
                // 40 % of the time no sideways step, otherwise -.8 or .8 with even odds.
                strafe = Random.value < .4f ? 0 : Random.value < .5f ? -.8f : .8f;
                strafeUntil = Time.time + Random.Range(.9f, 2f);
            }
            if (tgt == null)
            {
                FootAuto.move = new Vector2(0, 1);
                FootAuto.sprint = true;
            }
            else if (rangeMetres > closeRange)
            {
                FootAuto.move = new Vector2(strafe * .35f, 1);
                // Beyond close range it advances with a little sideways step. Heavy stops
                // sprinting once within its fire range.
                FootAuto.sprint = !heavy || rangeMetres > fireRange;
            }
            else
            {
                // Inside close range it only steps sideways, and backs off under 60 % of it, which
                // is 7.8 m for the 13 m case.
                FootAuto.move = new Vector2(strafe, rangeMetres < closeRange * .6f ? -.4f : 0);
            }
            // When within a few degrees of the target and close, lob one.
            if (tgt != null && los && err < 4 && rangeMetres < 38 && rangeMetres > 9 && Time.time > grenadeAt)
            {
                FootAuto.grenade = true;
                grenadeAt = Time.time + (armour ? .5f : Random.Range(4f, 7f));
            }
        }

        /// <summary>Fire in bursts of 0.6 to 1.5 s with short rests between them.</summary>
        bool Burst()
        {
            // burstUntil = 0 means no burst has begun. A long gap between calls ends the burst on
            // the next call, and that call starts a rest.
            if (Time.time < restUntil)
                return false;
            if (burstUntil <= 0)
                burstUntil = Time.time + Random.Range(.6f, 1.5f);
            if (Time.time > burstUntil)
            {
                restUntil = Time.time + Random.Range(.25f, .6f);
                burstUntil = 0;
                return false;
            }
            return true;
        }

        static Vector3 AimPoint(Damageable d)
        {
            var c = d.GetComponent<Collider>();
            // Without a collider, the aim point is 2.5 units above the pivot.
            return c != null ? c.bounds.center : d.transform.position + Vector3.up * 2.5f;
        }

        static Damageable PickTarget(Vector3 eye, Team mine, float range, int mode)
        {
            Damageable best = null;
            float bs = float.MaxValue;
            var all = Damageable.All;
            for (int i = 0; i < all.Count; i++)
            {
                var d = all[i];
                // Only live enemies count, and anything with Team.None is left out.
                if (d == null || d.Dead || d.team == mine || d.team == Team.None)
                    continue;
                bool soldier = d.kind == TargetKind.Soldier;
                if (!soldier && d.kind != TargetKind.Tank && d.kind != TargetKind.Gun)
                    continue;
                if (mode == 2 && !soldier)
                    continue;
                var toD = AimPoint(d) - eye;
                var dist = toD.magnitude;
                if (dist > range)
                    continue;
                float s = dist;
                // Mode 0 adds 600 to tanks and guns, mode 1 takes 500 off tanks, and mode 2 keeps
                // soldiers only. For example, in mode 0 a soldier 300 away behind cover scores
                // 700, so a tank 50 away in the open, at 650, wins.
                if (mode == 0 && !soldier)
                    s += 600;
                if (mode == 1 && d.kind == TargetKind.Tank)
                    s -= 500;
                // A target behind something other than itself costs more.
                if (Physics.Raycast(eye, toD / dist, out var hit, dist - 1f,
                                    Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) &&
                    !hit.collider.transform.IsChildOf(d.transform))
                    s += 400;
                if (s < bs)
                {
                    bs = s;
                    best = d;
                }
            }
            return best;
        }

        /// <summary>The nearest enemy thing along our own line, so the soldier has something to face.</summary>
        static Damageable Front(Team mine, bool armour)
        {
            var cat = BattleCatalog.I;
            if (cat == null)
                return null;
            float mineZ = cat.TrenchZ(mine);
            // +1 or -1, pointing from our trench toward the enemy trench.
            float dir = Mathf.Sign(cat.TrenchZ(mine == Team.Allies ? Team.Central : Team.Allies) - mineZ);
            Damageable best = null;
            float bestD = float.MaxValue;
            var all = Damageable.All;
            for (int i = 0; i < all.Count; i++)
            {
                var d = all[i];
                if (d == null || d.Dead || d.team == mine || d.team == Team.None)
                    continue;
                bool ok = armour ? d.kind == TargetKind.Tank : d.kind == TargetKind.Soldier;
                // Kept away from the side edges: anything beyond 80 % of the field's half width is
                // skipped.
                if (!ok || Mathf.Abs(d.transform.position.x) > cat.fieldHalfWidth * .8f)
                    continue;
                // The distance past our own trench toward the enemy. For example, with our trench
                // at z -200 and the enemy's at 300, a soldier at z -150 gives 50 and is skipped.
                float z = (d.transform.position.z - mineZ) * dir;
                // Skip anything less than 60 m past our own trench.
                if (z < 60f)
                    continue;
                if (z < bestD)
                {
                    bestD = z;
                    best = d;
                }
            }
            return best;
        }

        void Log(string what)
        {
            // Times are scene times, so they are meaningful only once t0 has been set.
            Debug.Log("[demo] " + what + " t=" + (Time.time - t0).ToString("F1"));
        }

        void Finish()
        {
            // Puts back the class the player had before the demo changed it.
            SoldierClasses.Chosen = (SoldierClass)savedClass;
            if (wav != null)
                wav.End();
            Debug.Log("[demo] scene " + scene + " done");
            Application.Quit();
        }

        void OnApplicationQuit()
        {
            // This and OnDestroy end the capture when the application or the component goes away
            // without passing through Finish.
            if (wav != null)
                wav.End();
        }

        void OnDestroy()
        {
            if (wav != null)
                wav.End();
        }

        /// <summary>White for six frames at the start, so the first recorded frames are bright and
        /// give the capture something to synchronise on.</summary>
        void OnGUI()
        {
            // flashFrames is set to 6 when scene time starts.
            if (flashFrames <= 0)
                return;
            // OnGUI runs for several events per frame, so only Repaint counts down. The white
            // therefore lasts six drawn frames.
            if (Event.current.type == EventType.Repaint)
                flashFrames--;
            // A lower depth draws over other OnGUI layers.
            GUI.depth = -1000;
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        }
    }
}
