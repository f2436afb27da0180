/*
 * Maps each game action to keyboard/mouse specs and pad specs, and answers per-frame input queries
 * against them. The All table supplies the defaults. Saved reads a per-action override from
 * PlayerPrefs through a cache, running the one-time Migrate pass first. KeySpecs and PadSpecs then
 * replace the whole default list with that single override when one exists. Query, Analog,
 * TriggerAnalog and LookAxis walk those spec strings: "kb:" and "ms:" specs resolve through
 * KeyControl, "ax:" specs through AxisValue over gamepads and joysticks, and other pad specs
 * through PadInput.CtlAll. The label and capture helpers turn specs into menu text and read a
 * fresh press for BindKey.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace WWFlyers
{
    // Action bindings: default keyboard/mouse keys and pad controls per action, each of
    // which one saved binding (keyboard or pad) can override.
    public static class Controls
    {
        /// <summary>
        /// One action's table entry: its group, its menu label, its default keyboard specs and pad
        /// specs, and noKey, which makes KeyLabel show a fixed name instead of any keyboard spec.
        /// </summary>
        public class Def
        {
            public Act id;
            public string group;
            public string label;
            /// <summary>
            /// Keyboard specs such as "kb:s" or "ms:leftButton"; D turns a null list into an empty
            /// array, so this is never null for table entries.
            /// </summary>
            public string[] keys;
            /// <summary>
            /// Pad specs are either an "ax:{axis}:{+|-}:{deadzone}" axis direction or a control
            /// name that PadInput.CtlAll resolves; D also keeps this non-null.
            /// </summary>
            public string[] pad;
            public bool noKey;
            public bool noPad;
        }

        /// <summary>
        /// Every Def.group value in All is one of these four names.
        /// </summary>
        public static readonly string[] Groups = { "FLYING", "ON FOOT", "CANNON", "GENERAL" };

        /// <summary>
        /// Some keys appear under several actions in different groups (kb:w drives Dive,
        /// FootForward and GunUp). Nothing here separates them, so which action responds depends on
        /// which one a caller queries. S() and null both end up as an empty list after D.
        /// </summary>
        public static readonly Def[] All = new Def[]
        {
            D(Act.Climb,       "FLYING", "Climb",           S("kb:s","kb:downArrow"),             null),
            D(Act.Dive,        "FLYING", "Dive",            S("kb:w","kb:upArrow"),               null),
            D(Act.TurnLeft,    "FLYING", "Turn left",       S("kb:a","kb:leftArrow"),             null),
            D(Act.TurnRight,   "FLYING", "Turn right",      S("kb:d","kb:rightArrow"),            null),
            D(Act.RudderLeft,  "FLYING", "Rudder left",     S("kb:q"),                  S("leftShoulder")),
            D(Act.RudderRight, "FLYING", "Rudder right",    S("kb:e"),                  S("rightShoulder")),
            D(Act.ThrottleUp,  "FLYING", "Throttle up",     S("kb:leftShift","kb:r"),   S("rightTrigger","dpad/up")),
            D(Act.ThrottleDown,"FLYING", "Throttle down",   S("kb:leftCtrl","kb:f"),    S("leftTrigger","dpad/down")),
            D(Act.PlaneFire,   "FLYING", "Fire the guns",   S("ms:leftButton","kb:space"), S("buttonWest","trigger","button0")),
            D(Act.Bomb,        "FLYING", "Drop a bomb",     S("ms:rightButton","kb:b"), S("buttonSouth","button2")),
            D(Act.Camera,      "FLYING", "Change camera",   S("kb:z","kb:c"),           S("buttonNorth")),
            D(Act.BailOut,     "FLYING", "Bail out (hold)", S("kb:p"),            S("buttonEast","button4","leftStickButton","rightStickButton")),

            D(Act.FootForward, "ON FOOT", "Walk forward",   S("kb:w","kb:upArrow"),     null),
            D(Act.FootBack,    "ON FOOT", "Walk back",      S("kb:s","kb:downArrow"),   null),
            D(Act.FootLeft,    "ON FOOT", "Step left",      S("kb:a","kb:leftArrow"),   null),
            D(Act.FootRight,   "ON FOOT", "Step right",     S("kb:d","kb:rightArrow"),  null),
            D(Act.FootFire,    "ON FOOT", "Fire the machine gun", S("ms:leftButton"),  S("rightTrigger","buttonWest")),
            D(Act.FootGrenade, "ON FOOT", "Throw a grenade", S("ms:rightButton","kb:g"), S("leftTrigger","rightShoulder")),
            D(Act.FootJump,    "ON FOOT", "Jump",           S("kb:space"),            S("buttonSouth","button3")),
            D(Act.FootSprint,  "ON FOOT", "Sprint (hold)",  S("kb:leftShift"),         S("leftStickButton","leftShoulder")),
            D(Act.LookLeft,    "ON FOOT", "Look left (pad stick)",  null, S("ax:z:-:0"), noKey: true),
            D(Act.LookRight,   "ON FOOT", "Look right (pad stick)", null, S("ax:z:+:0"), noKey: true),
            D(Act.LookUp,      "ON FOOT", "Look up (pad stick)",    null, S("ax:rz:-:0"), noKey: true),
            D(Act.LookDown,    "ON FOOT", "Look down (pad stick)",  null, S("ax:rz:+:0"), noKey: true),
            D(Act.GunLeft,     "CANNON", "Aim left",        S("kb:a","kb:leftArrow"),   null),
            D(Act.GunRight,    "CANNON", "Aim right",       S("kb:d","kb:rightArrow"),   null),
            D(Act.GunUp,       "CANNON", "Aim up",          S("kb:w","kb:upArrow"),     null),
            D(Act.GunDown,     "CANNON", "Aim down",        S("kb:s","kb:downArrow"),   null),
            D(Act.CannonFire,  "CANNON", "Fire the cannon", S("ms:leftButton","kb:space"), S("buttonSouth","trigger")),
            D(Act.Binoculars,  "CANNON", "Raise / lower binoculars", S("kb:b"), S("buttonNorth","buttonWest","leftStickButton","button3","button19")),
            D(Act.BinoRaise,   "CANNON", "Raise binoculars (then zooms in)", S(), S("rightTrigger")),
            D(Act.Back,        "CANNON", "Back / leave binoculars", S("ms:rightButton","kb:c"), S("buttonEast","button4")),
            D(Act.ZoomIn,      "CANNON", "Zoom in",         S("kb:x"),                 S("leftTrigger","rightTrigger","rightShoulder")),
            D(Act.ZoomOut,     "CANNON", "Zoom out",        S("kb:z"),                  S("leftShoulder")),
            D(Act.TrimLonger,  "CANNON", "Binoculars: longer shot",  S("kb:e"),        S("dpad/right")),
            D(Act.TrimShorter, "CANNON", "Binoculars: shorter shot", S("kb:q"),        S("dpad/left")),
            D(Act.TrimReset,   "CANNON", "Binoculars: reset shot",   S("kb:r"),        S("rightStickButton")),
            D(Act.FineAim,     "CANNON", "Fine aim (hold)", S("kb:leftShift"),          null),

            D(Act.Confirm,    "GENERAL", "Select in menus", null,
                S("buttonEast","button2"), noKey: true),
            D(Act.Menu,       "GENERAL", "Open the menu", null,
                S("startButton","selectButton","button10","button9","button8","button12"), noKey: true),
            D(Act.Scoreboard, "GENERAL", "Scoreboard (hold)", S("kb:tab"), null),
            D(Act.Chat,       "GENERAL", "Chat",            S("kb:y"), null),
            D(Act.Help,       "GENERAL", "Help card",       S("kb:h"), null),
            D(Act.TeamOrder,  "GENERAL", "Team orders for the bots", S("kb:t"), null),
        };

        /// <summary>
        /// Swaps a null key or pad list for an empty array, so later loops and Length checks need
        /// no null test.
        /// </summary>
        static Def D(Act id, string group, string label, string[] keys, string[] pad,
            bool noKey = false)
        { return new Def { id = id, group = group, label = label,
            keys = keys ?? new string[0], pad = pad ?? new string[0], noKey = noKey }; }
        /// <summary>
        /// Turns the params list into the array that D stores; S() gives an empty array.
        /// </summary>
        static string[] S(params string[] s) { return s; }

        /// <summary>
        /// Declared after All because static field initialisers run in textual order; Build would
        /// find All null if this field moved above it.
        /// </summary>
        static readonly Dictionary<Act, Def> byId = Build();
        /// <summary>
        /// A later entry with the same id would replace an earlier one; each Act in All appears
        /// once.
        /// </summary>
        static Dictionary<Act, Def> Build()
        { var d = new Dictionary<Act, Def>(); foreach (var x in All) d[x.id] = x; return d; }
        /// <summary>
        /// Throws KeyNotFoundException for an Act that has no entry in All.
        /// </summary>
        public static Def Get(Act a) { return byId[a]; }

        // The query methods read bindings many times per frame, so the PlayerPrefs reads
        // are cached (rebindings update the cache; ResetAll clears it).
        static bool migrated;
        /// <summary>
        /// Keyed by PlayerPrefs key; an unset key is cached as an empty string, so misses aren't
        /// re-read either.
        /// </summary>
        static readonly Dictionary<string, string> cache = new Dictionary<string, string>();
        static string Saved(string key)
        {
            // Migration must run before the first value is cached, otherwise a stale pad binding
            // it deletes could already be sitting in the cache.
            Migrate();
            string v;
            if (!cache.TryGetValue(key, out v))
            {
                v = PlayerPrefs.GetString(key, "");
                cache[key] = v;
            }
            return v;
        }
        // Default-binding migrations, run once the first time any control reads the prefs:
        // saved pad bindings that older defaults made stale are dropped so the current defaults apply.
        static void Migrate()
        {
            if (migrated) return;
            // Set before the version check, so the pass runs at most once per process even when
            // the stored version is already current.
            migrated = true;
            // An install that never stored a version counts as version 1 and gets every step.
            int v = PlayerPrefs.GetInt("ww_ctl_ver", 1);
            if (v >= 6) return;
            // The steps are cumulative: a stored version of 3 skips this block but runs the v < 4
            // and v < 6 ones.
            if (v < 2)
            {
                Act[] stale = { Act.ThrottleUp, Act.ThrottleDown, Act.PlaneFire, Act.Bomb };
                foreach (var a in stale) PlayerPrefs.DeleteKey(KeyId(a, true));
            }
            if (v < 4)
            {
                Act[] stale = { Act.CannonFire, Act.ZoomIn, Act.ZoomOut, Act.BinoRaise };
                foreach (var a in stale) PlayerPrefs.DeleteKey(KeyId(a, true));
            }
            if (v < 6)
            {   // Fire the guns/Drop a bomb: only an old east/button1 saved binding is dropped - a
                // deliberate rebind to anything else is kept.
                Act[] firingFixed = { Act.PlaneFire, Act.Bomb };
                foreach (var a in firingFixed)
                {
                    var saved = PlayerPrefs.GetString(KeyId(a, true), "");
                    if (saved == "buttonEast" || saved == "button1") PlayerPrefs.DeleteKey(KeyId(a, true));
                }
            }
            // Stamping 6 and saving makes later launches stop at the v >= 6 check.
            PlayerPrefs.SetInt("ww_ctl_ver", 6);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// One PlayerPrefs key per action and device: the pad binding for Bomb lives under "ww_p_"
        /// followed by the action's ToString.
        /// </summary>
        static string KeyId(Act a, bool pad) { return (pad ? "ww_p_" : "ww_k_") + a; }

        public static string SavedKey(Act a) { return Saved(KeyId(a, false)); }
        /// <summary>
        /// Every pad-side read (PadSpecs, HasPad, PadLabel, LookAxis, AxisTaken) goes through here,
        /// so the older-key fallback applies to all of them.
        /// </summary>
        public static string SavedPad(Act a)
        {
            var v = Saved(KeyId(a, true));
            // honour a value saved under the older pad key so nobody loses it
            if (v.Length == 0 && (a == Act.Binoculars || a == Act.Back || a == Act.Confirm || a == Act.Menu))
                v = Saved("ww_pad_" + a);
            return v;
        }
        // keyboard binding, optionally device-qualified: "kb:{name}" or "ms:{button}"
        public static void BindKey(Act a, string spec)  { Set(KeyId(a, false), spec); }
        /// <summary>
        /// name is a pad spec in the form PadSpecs expects: a control name or an ax: spec.
        /// </summary>
        public static void BindPad(Act a, string name)  { Set(KeyId(a, true), name); }
        /// <summary>
        /// Writes through to PlayerPrefs and saves at once, then updates the cache so the next
        /// query sees the new binding without a re-read.
        /// </summary>
        static void Set(string key, string v)
        {
            PlayerPrefs.SetString(key, v); PlayerPrefs.Save(); cache[key] = v;
        }
        /// <summary>
        /// Deletes every saved override, so each action falls back to its table defaults; the
        /// migrated flag stays set, so Migrate doesn't run again.
        /// </summary>
        public static void ResetAll()
        {
            foreach (var d in All)
            {
                PlayerPrefs.DeleteKey(KeyId(d.id, false));
                PlayerPrefs.DeleteKey(KeyId(d.id, true));
                PlayerPrefs.DeleteKey("ww_pad_" + d.id);   // the older pad key SavedPad still honours
            }
            PlayerPrefs.Save();
            // Without this, cached overrides would keep answering queries after their keys are
            // gone.
            cache.Clear();
        }

        /// <summary>
        /// A saved override replaces the whole default list rather than adding to it: Climb rebound
        /// to kb:k answers only to K, no longer to S or the down arrow.
        /// </summary>
        static IEnumerable<string> KeySpecs(Def d)
        {
            var custom = Saved(KeyId(d.id, false));
            return custom.Length > 0 ? new[] { custom } : d.keys;
        }
        static IEnumerable<string> PadSpecs(Def d)
        {
            var custom = SavedPad(d.id);
            return custom.Length > 0 ? new[] { custom } : d.pad;
        }

        // ---- queries ----
        public static bool Pressed(Act a) { return Query(a, true); }
        /// <summary>
        /// Pressed is true only on the frame a binding goes down, Held on every frame it stays
        /// down; both try keyboard/mouse before pad.
        /// </summary>
        public static bool Held(Act a)    { return Query(a, false); }
        public static bool PressedPad(Act a) { return Query(a, true, true); }
        public static bool HeldPad(Act a)    { return Query(a, false, true); }
        // is this action bound to a pad/joystick control at all?
        public static bool HasPad(Act a)
        {
            // Only a saved pad override counts; an action with just default pad specs, such as
            // Bomb, still reports false.
            return SavedPad(a).Length > 0;
        }

        // a joystick is connected but no gamepad
        public static bool JoystickOnly
        {
            get { return Gamepad.current == null && Joystick.current != null; }
        }

        public static Vector2 PadLook()
        {
            // Both axes read zero during a rebind capture, as Analog and Query do.
            if (PadInput.Listening) return Vector2.zero;
            // Each component is one direction minus its opposite: the right stick fully right
            // gives LookRight 1 and LookLeft 0, so x = 1.
            return new Vector2(LookAxis(Act.LookRight) - LookAxis(Act.LookLeft),
                               LookAxis(Act.LookUp) - LookAxis(Act.LookDown));
        }

        // one look direction from its pad bindings, zero below a small floor
        static float LookAxis(Act a)
        {
            // Only a saved pad override counts as rebound; default specs can still be suppressed
            // by AxisTaken below.
            bool rebound = SavedPad(a).Length > 0;
            float best = 0f;
            foreach (var spec in PadSpecs(byId[a]))
            {
                if (spec.StartsWith("ax:"))
                {
                    // a default look axis that another action has claimed is skipped
                    if (!rebound && AxisTaken(spec.Split(':')[1])) continue;
                    float v;
                    if (AxisValue(spec, out v)) best = Mathf.Max(best, v);
                }
                else
                    foreach (var c in PadInput.CtlAll(spec)) best = Mathf.Max(best, c.ReadValue());
            }
            // Values under 0.15 become zero so a resting stick doesn't turn the view; 0.15 itself
            // passes through unchanged.
            return best < 0.15f ? 0f : best;
        }

        // does any saved non-look PAD binding read this axis?
        static bool IsLook(Act a)
        {
            return a == Act.LookLeft || a == Act.LookRight || a == Act.LookUp || a == Act.LookDown;
        }
        /// <summary>
        /// Scans the saved pad override of every non-look action in All, whatever its group, so a
        /// claim by any of them suppresses the default look axes.
        /// </summary>
        static bool AxisTaken(string axis)
        {
            foreach (var d in All)
                if (!IsLook(d.id) && SavedPad(d.id).StartsWith("ax:" + axis + ":")) return true;
            return false;
        }

        // Two actions as an analog steering value: -1..1, 0 at rest. Axis bindings read
        // analog; keys and buttons read 1 while held.
        public static float Axis(Act negative, Act positive)
        {
            // Example: a held key on the positive action gives 1 and a 0.3 axis on the negative
            // gives 0.3, so the result is 1 - 0.3 = 0.7; both fully held gives 0.
            return Mathf.Clamp(Analog(positive) - Analog(negative), -1f, 1f);
        }

        public static float Analog(Act a)
        {
            // mid-rebind: hold still zero, so the control you press in the menu can't
            // analog-commit as a bind (the same masking the digital Query path has)
            if (PadInput.Listening) return 0f;
            var d = byId[a];
            float v = 0f;
            foreach (var spec in PadSpecs(d))
            {
                float axv;
                // Only ax: specs contribute here; button specs are covered by the Held term on the
                // return line.
                if (spec.StartsWith("ax:") && AxisValue(spec, out axv)) v = Mathf.Max(v, axv);
            }
            return Mathf.Max(v, Held(a) ? 1f : 0f); // a bound BUTTON reads digital
        }

        // a trigger spec: an axis (ax:*) or a "*Trigger" button
        static bool IsTriggerSpec(string s)
        {
            // A plain button spec counts only when its name ends in "Trigger", e.g. rightTrigger;
            // the check is case-sensitive.
            return s.StartsWith("ax:") || s.EndsWith("Trigger");
        }
        // is this action bound to a trigger the analog way? Otherwise the caller falls back to Held().
        public static bool HasTrigger(Act a)
        {
            // Returns at the first matching spec: ZoomIn's defaults (leftTrigger, rightTrigger,
            // rightShoulder) qualify, ZoomOut's (leftShoulder) don't.
            foreach (var spec in PadSpecs(byId[a]))
                if (IsTriggerSpec(spec)) return true;
            return false;
        }

        // the press depth (0..1) of this action's trigger axis or "*Trigger" button bindings
        public static float TriggerAnalog(Act a)
        {
            if (PadInput.Listening) return 0f; // mid-rebind: don't let the source read as a bind
            // Keeps the deepest of all trigger bindings; other button specs are ignored, so a
            // shoulder-only binding reads 0.
            float v = 0f;
            foreach (var spec in PadSpecs(byId[a]))
            {
                if (spec.StartsWith("ax:"))
                {
                    float axv;
                    if (AxisValue(spec, out axv)) v = Mathf.Max(v, axv);
                }
                else if (spec.EndsWith("Trigger"))
                    foreach (var ac in PadInput.CtlAll(spec)) v = Mathf.Max(v, ac.ReadValue());
            }
            return v;
        }

        // Held() for the keyboard/mouse bindings only
        public static bool HeldKeyboard(Act a)
        {
            // Unlike Query, this doesn't check PadInput.Listening.
            foreach (var spec in KeySpecs(byId[a]))
            {
                var c = KeyControl(spec);
                if (c != null && c.isPressed) return true;
            }
            return false;
        }

        // a pad/stick AXIS direction as an analog 0..1 value: "ax:{axis}:{+|-}:{deadzone}"
        static bool AxisValue(string spec, out float value)
        {
            value = 0f;
            var parts = spec.Split(':');
            // Fewer than four colon fields, e.g. "ax:z", fail with value 0.
            if (parts.Length < 4) return false;
            // The deadzone is parsed with the invariant culture so "0.2" reads the same on every
            // locale; a non-numeric field throws FormatException.
            float dz = float.Parse(parts[3], CultureInfo.InvariantCulture);
            // Any direction field other than "-" counts as positive.
            float dir = parts[2] == "-" ? -1f : 1f;
            bool found = false;
            foreach (var dev in InputSystem.devices)
            {
                // Only gamepads and joysticks are searched; the axis is looked up by control path
                // on each one.
                if (!(dev is Gamepad) && !(dev is Joystick)) continue;
                var c = dev.TryGetChildControl<AxisControl>(parts[1]);
                if (c == null) continue;
                found = true;
                // Example with "ax:z:-:0": a z reading of -0.8 gives (-0.8 - 0) * -1 = 0.8, while
                // a reading of +0.5 gives -0.5, which is clamped to 0. With several devices the
                // largest value wins.
                value = Mathf.Max(value, Mathf.Clamp01((c.ReadValue() - dz) * dir));
            }
            // found is true when any device has the named axis, even if it reads zero.
            return found;
        }

        // ---- axis edges ----
        // per spec: the frame an axis went past half travel, so the press edge fires once
        static readonly Dictionary<string, int> axisHeldSince = new Dictionary<string, int>();
        /// <summary>
        /// Treats an axis direction as a button that is down at 0.5 or more. The first frame it is
        /// seen down is recorded. Held-style calls return true while it stays down, and press-style
        /// calls only on that recorded frame. Dropping below 0.5 removes the record, so the next
        /// crossing counts as a new press.
        /// </summary>
        static bool AxisQuery(string spec, bool pressedEdge)
        {
            float v;
            if (!AxisValue(spec, out v) || v < 0.5f)
            {
                axisHeldSince.Remove(spec);
                return false;
            }
            int since;
            // The record is per spec string, so actions with an identical spec share one entry; a
            // second query in the same frame still sees since equal to the current frame.
            if (!axisHeldSince.TryGetValue(spec, out since)) { since = Time.frameCount; axisHeldSince[spec] = since; }
            if (!pressedEdge) return true;
            return since == Time.frameCount;
        }

        // padOnly: skip the keyboard/mouse bindings
        static bool Query(Act a, bool pressed, bool padOnly = false)
        {
            // mid-rebind nothing reads as pressed, so the control being captured can't
            // also trigger its action
            if (PadInput.Listening) return false;
            var d = byId[a];
            // Keyboard and mouse specs are tried first, and the method returns on the first
            // control that matches.
            if (!padOnly)
                foreach (var spec in KeySpecs(d))
                {
                    var c = KeyControl(spec);
                    // Unknown key names, and mouse specs while the cursor is unlocked, yield null
                    // and are skipped.
                    if (c == null) continue;
                    if (pressed ? c.wasPressedThisFrame : c.isPressed) return true;
                }
            foreach (var spec in PadSpecs(d))
            {
                // Axis specs go through the edge tracker instead of PadInput.CtlAll.
                if (spec.StartsWith("ax:")) { if (AxisQuery(spec, pressed)) return true; continue; }
                foreach (var c in PadInput.CtlAll(spec))
                    if (pressed ? c.wasPressedThisFrame : c.isPressed) return true;
            }
            return false;
        }

        // "kb:{key}" (the current keyboard) or "ms:{button}" (only while the cursor is
        // locked - reading the mouse otherwise would steal free menu clicks)
        static ButtonControl KeyControl(string spec)
        {
            // Substring(3) strips the "kb:" or "ms:" prefix, leaving a control name such as
            // "leftShift".
            if (spec.StartsWith("kb:"))
            {
                var kb = Keyboard.current;
                return kb == null ? null : kb.TryGetChildControl<ButtonControl>(spec.Substring(3));
            }
            if (spec.StartsWith("ms:"))
            {
                var m = Mouse.current;
                return m == null || Cursor.lockState != CursorLockMode.Locked ? null
                    : m.TryGetChildControl<ButtonControl>(spec.Substring(3));
            }
            // Specs with any other prefix, such as pad specs, resolve to no control.
            return null;
        }

        // ---- display + capture ----
        public static bool Mac
        {
            get { return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor; }
        }
        public static string KeyNames(string s)
        {
            // On other platforms the text is returned unchanged.
            if (!Mac) return s;
            // The full F11 phrases are replaced before the single-word swaps; in the other order
            // "F11 or Alt+Enter" would become "F11 or Option+Return". Example: "Ctrl+Alt" becomes
            // "Control+Option".
            return s.Replace("F11 or Alt+Enter", "Option+Return")
                    .Replace("F11 / Alt+Enter", "Option+Return")
                    .Replace("Ctrl", "Control").Replace("Alt", "Option").Replace("Enter", "Return");
        }

        public static string KeyLabel(Def d)
        {
            // Actions marked noKey show a fixed name whatever is saved: Menu as ESC, Confirm as
            // ENTER, any other as "-".
            if (d.noKey) return d.id == Act.Menu ? "ESC" : d.id == Act.Confirm ? "ENTER" : "-";
            var custom = SavedKey(d.id);
            if (custom.Length > 0) return Pretty(custom);
            if (d.keys.Length == 0) return "-";
            // A default list shows its first key plus a count: Climb's two defaults read as the s
            // key's display name followed by " +1".
            return Pretty(d.keys[0]) + (d.keys.Length > 1 ? " +" + (d.keys.Length - 1) : "");
        }
        public static string PadLabel(Def d)
        {
            var custom = SavedPad(d.id);
            // An ax: override reads as its axis and direction: "ax:z:-:0" gives "AXIS Z -".
            if (custom.StartsWith("ax:"))
            {
                var p = custom.Split(':');
                return "AXIS " + p[1].ToUpper() + (p.Length > 2 ? " " + p[2] : "");
            }
            if (custom.Length == 0)
            {
                if (d.pad.Length == 0) return "-";
                // Throttle up's defaults, for example, give "RIGHTTRIGGER +1".
                return d.pad[0].ToUpper() + (d.pad.Length > 1 ? " +" + (d.pad.Length - 1) : "");
            }
            return custom.ToUpper();
        }

        static string Pretty(string spec)
        {
            // For mouse specs "Button" is stripped, so "ms:rightButton" gives "MOUSE RIGHT".
            string name = spec.Substring(3);
            if (spec.StartsWith("ms:")) return "MOUSE " + name.Replace("Button", "").ToUpper();
            var kb = Keyboard.current;
            // Keyboard names use the current keyboard's displayName; with no keyboard, or a name
            // it doesn't know, the raw name is shown.
            var kc = kb != null ? kb.TryGetChildControl<ButtonControl>(name) : null;
            return (kc != null ? kc.displayName : name).ToUpper();
        }

        // any key/button pressed THIS frame, qualified; null if nothing was.
        // kb: any keyboard key but Escape. ms: a mouse button.
        public static string CaptureKey()
        {
            // The keyboard is checked before the mouse, and the first key in allKeys order wins
            // when several go down in one frame.
            var kb = Keyboard.current;
            if (kb != null)
                foreach (var k in kb.allKeys)
                    if (k.wasPressedThisFrame && k.keyCode != Key.Escape)
                        return "kb:" + k.name;
            var m = Mouse.current;
            if (m != null)
            {
                // Mouse buttons are checked in a fixed order (left, right, middle, forward, back);
                // unlike KeyControl, capturing doesn't require a locked cursor.
                if (m.leftButton.wasPressedThisFrame) return "ms:leftButton";
                if (m.rightButton.wasPressedThisFrame) return "ms:rightButton";
                if (m.middleButton.wasPressedThisFrame) return "ms:middleButton";
                if (m.forwardButton.wasPressedThisFrame) return "ms:forwardButton";
                if (m.backButton.wasPressedThisFrame) return "ms:backButton";
            }
            return null;
        }
    }
}
