/*
 * Builds the whole settings UI in code and handles key and controller rebinding. Create builds the
 * page once and leaves it hidden, and Open shows it and refreshes it. Each slider, tick-box and
 * cycle button writes straight to a static setting, then RefreshOptions reads every setting back
 * into the labels and controls. Clicking a binding button starts a capture state that Update polls
 * until a key, button or axis arrives, and StopListening clears that state. Trigger setup is a
 * separate two-step capture that Update also drives. Tips maps label text to help text, and
 * HoverTip components report pointer enter and exit to one lazily created TipDrawer, which draws
 * the box in OnGUI.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WWFlyers
{
    /// <summary>
    /// The settings page: sound and music volume, pad sensitivity, graphics options,
    /// the pilot name and every key/controller binding.
    /// </summary>
    public class SettingsPage : MonoBehaviour
    {
        /// <summary>
        /// Labels that RefreshOptions rewrites with the current percentage.
        /// </summary>
        TextMeshProUGUI sfxText;
        TextMeshProUGUI musicText;
        TextMeshProUGUI padText;
        Slider sfxSlider;
        Slider musicSlider;
        Slider padSlider;
        TextMeshProUGUI padSensText;
        /// <summary>
        /// trigFrame is the frame on which the current trigger step began, compared with
        /// PadInput.LastFrame so that only a press after that frame counts.
        /// </summary>
        int trigStep, trigFrame;          // 0 idle, 1 waiting right trigger, 2 waiting left
        /// <summary>
        /// Unscaled start time of the current trigger step, used for the 0.4 s grace period in
        /// TriggerSetupTick.
        /// </summary>
        float trigTime;
        /// <summary>
        /// The input name captured in step 1, kept until step 2 binds both triggers.
        /// </summary>
        string trigRight;
        Button trigBtn;
        GameObject muteTick;              // the "on" box behind the MUTE MUSIC button
        GameObject hitTick;               // the "on" box behind the HIT NUMBERS button
        Button qualBtn, resBtn, dispBtn;  // graphics quality / resolution / display cycle buttons
        /// <summary>
        /// Callback given to Open, run once by Close.
        /// </summary>
        Action onClose;
        /// <summary>
        /// Index into Controls.Groups of the visible tab; the first group shows until a tab is
        /// clicked.
        /// </summary>
        int tab;
        /// <summary>
        /// One Row per Controls.All entry, in that order; a row's list index is the value passed to
        /// StartListening.
        /// </summary>
        readonly List<Row> rows = new List<Row>();
        readonly Button[] tabBtn = new Button[Controls.Groups.Length];
        /// <summary>
        /// -1 while no binding is being captured, otherwise an index into rows.
        /// </summary>
        int listenRow = -1;
        /// <summary>
        /// listenPad picks a controller capture over a keyboard one; listenFrame and listenTime
        /// mark when capture began; padTextAt is the next unscaled time the controller status line
        /// is rebuilt.
        /// </summary>
        bool listenPad;
        int listenFrame;
        float listenTime, padTextAt;

        public GameObject Root => gameObject;
        /// <summary>
        /// Follows the object's own active flag, which Create leaves false until Open.
        /// </summary>
        public bool IsOpen => gameObject.activeSelf;

        /// <summary>
        /// The page exists from here on but stays hidden until Open is called.
        /// </summary>
        public static SettingsPage Create(Transform canvas)
        {
            var root = WWTheme.Img(canvas, "Settings", new Color(0.04f, 0.03f, 0.02f, 0.92f));
            var page = root.gameObject.AddComponent<SettingsPage>();
            page.Build(root.transform);
            // Deactivating runs OnDisable, which calls StopListening, so PadInput.Listening starts
            // false.
            root.gameObject.SetActive(false);
            return page;
        }

        /// <summary>
        /// Most widgets are anchored to the window's top centre (`up`), so each offset is measured
        /// from that point, with negative y going down the 1000 x 1030 window.
        /// </summary>
        void Build(Transform parent)
        {
            var w = WWTheme.Box(parent, "Window", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000, 1030));
            WWTheme.Backing(w, new Color(0.10f, 0.08f, 0.05f, 0.98f));
            var rim = w.gameObject.AddComponent<Outline>();
            rim.effectColor = WWTheme.Brass;
            rim.effectDistance = new Vector2(4, -4);
            var up = new Vector2(0.5f, 1f);
            WWTheme.Label(WWTheme.Box(w, "Title", up, new Vector2(-250, -10), new Vector2(420, 70)), "SETTINGS", 56, WWTheme.Parchment);

            // pilot name
            var nameLabel = WWTheme.Label(WWTheme.Box(w, "NameL", up, new Vector2(70, -22), new Vector2(180, 40)), "PILOT NAME", 22,
                WWTheme.Brass, TextAlignmentOptions.Right, FontStyles.Bold);
            Tips.Attach(nameLabel.gameObject, "PILOT NAME");
            // let the label itself catch the pointer, so hovering it shows the tip
            nameLabel.raycastTarget = true;
            // Starts from the saved "ww_name" pref, or "Pilot" when none is saved.
            nameField = WWTheme.MakeInput(WWTheme.Box(w, "Name", up, new Vector2(320, -16), new Vector2(300, 52)),
                "Pilot name", PlayerPrefs.GetString("ww_name", "Pilot"), 18);
            nameField.onEndEdit.AddListener(v =>
            {
                // Blank or whitespace input falls back to "Pilot". Otherwise the text is trimmed
                // and cut to 18 characters, so "  Ace  " is stored as "Ace" and a 25-character
                // name keeps only its first 18.
                string trimmed = string.IsNullOrWhiteSpace(v) ? "Pilot" : v.Trim();
                if (trimmed.Length > 18) trimmed = trimmed.Substring(0, 18);
                PlayerPrefs.SetString("ww_name", trimmed);
                PlayerPrefs.Save();
                // Writes the cleaned value back so the field shows what was stored.
                nameField.text = trimmed;
            });
            Tips.Attach(nameField.gameObject, "PILOT NAME");

            // sound + music sliders, side by side at the top
            sfxText = WWTheme.Label(WWTheme.Box(w, "SndL", up, new Vector2(-230, -84), new Vector2(400, 34)), "SOUND", 26);
            // The slider starts at the current volume. Each change writes GameAudio first, then
            // RefreshOptions updates the percentage label.
            sfxSlider = WWTheme.MakeSlider(w, "Sfx", up, new Vector2(-230, -120), new Vector2(400, 44), GameAudio.Sfx,
                v => { GameAudio.Sfx = v; RefreshOptions(); });
            musicText = WWTheme.Label(WWTheme.Box(w, "MusL", up, new Vector2(230, -84), new Vector2(400, 34)), "MUSIC", 26);
            musicSlider = WWTheme.MakeSlider(w, "Music", up, new Vector2(230, -120), new Vector2(400, 44), GameAudio.Music,
                v => { GameAudio.Music = v; RefreshOptions(); });
            // tick-boxes under them
            MakeCheck(w, new Vector2(-355, -170), 200, "MUTE MUSIC", () => { GameAudio.MusicMuted = !GameAudio.MusicMuted; RefreshOptions(); }, out muteTick);
            MakeCheck(w, new Vector2(-140, -170), 215, "HIT NUMBERS", () => { DamageNumbers.Show = !DamageNumbers.Show; RefreshOptions(); }, out hitTick);
            // pad sensitivity slider, with its percentage label beside it
            padSensText = WWTheme.Label(WWTheme.Box(w, "PadSensL", up, new Vector2(88, -170), new Vector2(250, 40)), "", 21);
            // The 0..1 slider maps linearly onto SensMin..SensMax, so 0.5 gives the midpoint. The
            // label shows Sensitivity × 100, so it reports the sensitivity, not the slider
            // position.
            padSlider = WWTheme.MakeSlider(w, "PadSens", up, new Vector2(355, -170), new Vector2(230, 40),
                Mathf.InverseLerp(PadInput.SensMin, PadInput.SensMax, PadInput.Sensitivity), v => { PadInput.Sensitivity = Mathf.Lerp(PadInput.SensMin, PadInput.SensMax, v); RefreshOptions(); });

            // graphics quality + resolution + display: three cycle buttons on one row
            qualBtn = WWTheme.MakeButton(WWTheme.Box(w, "Quality", up, new Vector2(-340, -212), new Vector2(270, 40)), "", 18, () => { DisplayMode.CycleQuality(); RefreshOptions(); });
            resBtn = WWTheme.MakeButton(WWTheme.Box(w, "Resolution", up, new Vector2(-10, -212), new Vector2(370, 40)), "", 18, () => { DisplayMode.CycleResolution(); RefreshOptions(); });
            dispBtn = WWTheme.MakeButton(WWTheme.Box(w, "Display", up, new Vector2(330, -212), new Vector2(290, 40)), "", 18, () => { DisplayMode.Toggle(); RefreshOptions(); });
            Tips.Attach(qualBtn.gameObject, "QUALITY");
            Tips.Attach(resBtn.gameObject, "RESOLUTION");
            Tips.Attach(dispBtn.gameObject, "DISPLAY");

            // Shared by two messages: the controller status line and, during trigger setup, the
            // step prompts written by Update.
            padText = WWTheme.Label(WWTheme.Box(w, "CtlInfo", up, new Vector2(-150, -262), new Vector2(660, 56)), "",
                20, WWTheme.ParchmentDark, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            trigBtn = WWTheme.MakeButton(WWTheme.Box(w, "TrigSetup", up, new Vector2(370, -268), new Vector2(240, 40)),
                "SET UP TRIGGERS", 18, StartTriggerSetup);
            Tips.Attach(trigBtn.gameObject, "SET UP TRIGGERS");

            // hover tips for the three sliders
            Tips.Attach(sfxSlider.gameObject, "SOUND");
            Tips.Attach(musicSlider.gameObject, "MUSIC");
            Tips.Attach(padSlider.gameObject, "CONTROLLER");

            // Tab buttons sit 165 units apart from x = -405. `idx` copies the loop variable so
            // each click handler keeps its own tab number rather than the loop's final value.
            for (int t = 0; t < Controls.Groups.Length; t++)
            {
                int idx = t;
                tabBtn[t] = WWTheme.MakeButton(WWTheme.Box(w, "Tab" + t, up, new Vector2(-405 + t * 165, -322), new Vector2(155, 44)),
                    Controls.Groups[t], 22, () => SetTab(idx));
            }
            // StopListening runs after the reset, so a pending capture cannot bind anything
            // afterwards. Refresh then shows the reset labels.
            var reset = WWTheme.MakeButton(WWTheme.Box(w, "Reset", up, new Vector2(345, -322), new Vector2(270, 44)),
                "RESET ALL CONTROLS", 20, () => { Controls.ResetAll(); StopListening(); Refresh(); });
            Tips.Attach(reset.gameObject, "RESET ALL CONTROLS");

            WWTheme.Label(WWTheme.Box(w, "HdrK", up, new Vector2(30, -370), new Vector2(280, 28)), "KEYBOARD / MOUSE", 19, WWTheme.Brass,
                TextAlignmentOptions.Center, FontStyles.Bold);
            WWTheme.Label(WWTheme.Box(w, "HdrP", up, new Vector2(330, -370), new Vector2(280, 28)), "CONTROLLER", 19, WWTheme.Brass,
                TextAlignmentOptions.Center, FontStyles.Bold);

            // Counts rows per group, so each tab stacks its own rows from y = -400. The third row
            // of a tab (slot 2) sits at -400 - 2×38 = -476. Every def's group must appear in
            // Controls.Groups, or IndexOf returns -1 and the indexing throws.
            int[] perTab = new int[Controls.Groups.Length];
            foreach (var d in Controls.All)
            {
                int gi = Array.IndexOf(Controls.Groups, d.group);
                int slot = perTab[gi]++;
                var row = new Row { def = d, tabIndex = gi };
                // Each row gets its own container stretched over the window, so Refresh can show
                // or hide the whole line through `go`.
                var rt = WWTheme.Rect(w, "Row", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
                row.go = rt.gameObject;
                float y = -400 - slot * 38;
                // the action name, then its keyboard and controller buttons
                WWTheme.Label(WWTheme.Box(rt, "L", up, new Vector2(-300, y), new Vector2(380, 35)), d.label, 21, WWTheme.Parchment,
                    TextAlignmentOptions.Left, FontStyles.Normal);
                // Taken before rows.Add, so it equals this row's index in rows.
                int ri = rows.Count;
                const float kbX = 30f, padX = 330f;   // left edges of the two buttons
                row.keyBtn = WWTheme.MakeButton(WWTheme.Box(rt, "K", up, new Vector2(kbX, y), new Vector2(280, 35)), "", 19, () => StartListening(ri, false));
                row.padBtn = WWTheme.MakeButton(WWTheme.Box(rt, "P", up, new Vector2(padX, y), new Vector2(280, 35)), "", 19, () => StartListening(ri, true));
                // The key button is still labelled by Refresh, but it cannot be clicked to start a
                // keyboard capture.
                if (d.noKey) row.keyBtn.interactable = false;
                rows.Add(row);
            }

            WWTheme.Label(WWTheme.Box(w, "Hint", up, new Vector2(0, -934), new Vector2(920, 30)),
                "Click a box, then press the key or button you want. Sticks, the mouse and the wheel always aim and zoom.", 18, WWTheme.ParchmentDark,
                TextAlignmentOptions.Center, FontStyles.Normal);

            WWTheme.MakeButton(WWTheme.Box(w, "Back", up, new Vector2(0, -968), new Vector2(360, 52)), "BACK", 30, Close, new Color(0.82f, 0.70f, 0.30f));
        }

        // Custom tick-box: an orange square inside a dark box, with a label beside it.
        // Clicking anywhere on the row runs `toggle`; `tickObj` is the square to show or hide.
        void MakeCheck(RectTransform parent, Vector2 pos, float width, string label, UnityAction toggle, out GameObject tickObj)
        {
            // The row's backing is almost transparent (alpha 0.01) but still serves as the
            // button's raycast target, so clicking anywhere on the row toggles.
            var row = WWTheme.Box(parent, "Check", new Vector2(0.5f, 1f), pos, new Vector2(width, 40));
            var hit = WWTheme.Backing(row, new Color(0, 0, 0, 0.01f));
            var btn = row.gameObject.AddComponent<Button>();
            btn.targetGraphic = hit;
            btn.transition = Selectable.Transition.None;
            var box = WWTheme.Box(row, "Box", new Vector2(0, 0.5f), new Vector2(6, 0), new Vector2(26, 26));
            // The box and tick graphics have raycastTarget off, so the row's backing receives the
            // clicks.
            WWTheme.Backing(box, new Color(0.15f, 0.15f, 0.17f, 0.95f)).raycastTarget = false;
            var shadow = box.gameObject.AddComponent<Outline>();
            shadow.effectColor = WWTheme.Brass;
            shadow.effectDistance = new Vector2(1.5f, -1.5f);
            var tick = WWTheme.Box(box, "Tick", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(16, 16));
            WWTheme.Backing(tick, new Color(0.85f, 0.42f, 0.12f)).raycastTarget = false;
            // Handed back so RefreshOptions can show or hide the square to match the setting.
            tickObj = tick.gameObject;
            WWTheme.Label(WWTheme.Rect(row, "Lbl", Vector2.zero, Vector2.one, new Vector2(42, 0), Vector2.zero), label, 22,
                new Color(0.85f, 0.88f, 0.94f), TextAlignmentOptions.Left, FontStyles.Normal);
            btn.onClick.AddListener(toggle);
            Tips.Attach(row.gameObject, label);
        }

        public void Open(Action closed)
        {
            // Replaces any earlier callback.
            onClose = closed;
            gameObject.SetActive(true);
            // Moves the page to the end of its parent's children, so it draws over its sibling UI.
            transform.SetAsLastSibling();
            // Reloads the saved name into the field.
            if (nameField != null) nameField.text = PlayerPrefs.GetString("ww_name", "Pilot");
            StopListening();
            Refresh();
            // Zero makes the next Update rebuild the controller status line at once.
            padTextAt = 0f;
        }

        public void Close()
        {
            StopListening();
            gameObject.SetActive(false);
            // The callback is cleared before it runs, so a second Close does not repeat it, and an
            // Open made inside the callback keeps its new one.
            Action a = onClose;
            onClose = null;
            a?.Invoke();
        }

        /// <summary>
        /// Cancels any capture however the page gets hidden, so PadInput.Listening is not left
        /// true.
        /// </summary>
        void OnDisable() { StopListening(); }

        void SetTab(int t)
        {
            tab = t;
            // A capture on the old tab is dropped, since its row is about to be hidden.
            StopListening();
            Refresh();
        }

        void StartListening(int row, bool pad)
        {
            listenRow = row;
            listenPad = pad;
            // The start frame and time let Update skip the click that began the capture: it waits
            // 0.15 s and accepts only pad presses from a later frame.
            listenFrame = Time.frameCount;
            listenTime = Time.unscaledTime;
            PadInput.Listening = true;
            // Axis capture starts only for controller rows; keyboard rows use Controls.CaptureKey.
            if (pad) PadInput.BeginAxisCapture();
            Refresh();
        }

        void StopListening()
        {
            listenRow = -1;
            PadInput.Listening = false;
            // Also ends trigger setup, so this cancels either capture mode. It does not redraw;
            // callers run Refresh when the labels must change.
            trigStep = 0;
        }

        void StartTriggerSetup()
        {
            // Clears any row capture first, so only one capture mode is active at a time.
            StopListening();
            trigStep = 1;
            trigFrame = Time.frameCount;
            trigTime = Time.unscaledTime;
            PadInput.Listening = true;
            PadInput.BeginAxisCapture();
        }

        /// <summary>
        /// Runs once per frame from Update while trigStep &gt; 0. Escape cancels. Nothing is read
        /// for 0.4 s after a step starts. An axis from PadInput.CaptureAxis is preferred, and a
        /// button pressed after the step began is used when no axis is captured.
        /// </summary>
        void TriggerSetupTick()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null && kb.escapeKey.wasPressedThisFrame) { StopListening(); return; }
            if (Time.unscaledTime - trigTime < 0.4f) return;
            string got = PadInput.CaptureAxis();
            if (got == null && PadInput.LastFrame > trigFrame) got = PadInput.LastName;
            if (got == null) return;
            // Step 1 stores the right-trigger input and restarts capture with a fresh frame and
            // time, so step 2 needs a new pull.
            if (trigStep == 1)
            {
                trigRight = got;
                trigStep = 2;
                trigFrame = Time.frameCount;
                trigTime = Time.unscaledTime;
                PadInput.BeginAxisCapture();
                return;
            }
            // Ignores the right trigger being reported again in step 2, so a still-held right
            // trigger is not taken as the left one.
            if (got == trigRight) return;
            // right trigger speeds up and zooms in, left trigger slows down and zooms out
            Controls.BindPad(Act.ThrottleUp, trigRight);
            Controls.BindPad(Act.ZoomIn, trigRight);
            Controls.BindPad(Act.BinoRaise, trigRight);
            Controls.BindPad(Act.ThrottleDown, got);
            Controls.BindPad(Act.ZoomOut, got);
            StopListening();
            Refresh();
        }

        /// <summary>
        /// Reads every setting back into the page. SetValueWithoutNotify moves the sliders without
        /// firing their callbacks, which would otherwise call RefreshOptions again.
        /// </summary>
        void RefreshOptions()
        {
            // A volume of 0.754 rounds to "SOUND  75%".
            sfxText.text = "SOUND  " + Mathf.RoundToInt(GameAudio.Sfx * 100) + "%";
            musicText.text = "MUSIC  " + Mathf.RoundToInt(GameAudio.Music * 100) + "%";
            sfxSlider.SetValueWithoutNotify(GameAudio.Sfx);
            musicSlider.SetValueWithoutNotify(GameAudio.Music);
            muteTick.SetActive(GameAudio.MusicMuted);
            hitTick.SetActive(DamageNumbers.Show);
            if (qualBtn != null)
            {
                WWTheme.SetText(qualBtn, DisplayMode.QualityLabel());
                WWTheme.SetText(resBtn, DisplayMode.ResolutionLabel());
                WWTheme.SetText(dispBtn, DisplayMode.Label());
            }
            if (padSensText != null)
            {
                padSensText.text = "CONTROLLER  " + Mathf.RoundToInt(PadInput.Sensitivity * 100) + "%";
                padSlider.SetValueWithoutNotify(Mathf.InverseLerp(PadInput.SensMin, PadInput.SensMax, PadInput.Sensitivity));
            }
        }
        /// <summary>
        /// Assigned in Build. Open reloads it from prefs, and the end-edit handler writes it back.
        /// </summary>
        TMPro.TMP_InputField nameField;

        /// <summary>
        /// Tab buttons of the current tab are highlighted, and only that tab's rows are active. The
        /// row being captured shows a press prompt in the highlight colour on its key or pad
        /// button.
        /// </summary>
        void Refresh()
        {
            RefreshOptions();
            for (int t = 0; t < tabBtn.Length; t++)
                WWTheme.SetButtonColor(tabBtn[t], t == tab ? new Color(0.96f, 0.80f, 0.28f) : WWTheme.ParchmentDark);
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                row.go.SetActive(row.tabIndex == tab);
                bool listenK = listenRow == i && !listenPad;
                bool listenP = listenRow == i && listenPad;
                WWTheme.SetText(row.keyBtn, listenK ? "PRESS A KEY..." : Controls.KeyLabel(row.def));
                WWTheme.SetText(row.padBtn, listenP ? "PRESS A BUTTON..." : Controls.PadLabel(row.def));
                WWTheme.SetButtonColor(row.keyBtn, listenK ? new Color(0.96f, 0.80f, 0.28f) : WWTheme.ParchmentDark);
                WWTheme.SetButtonColor(row.padBtn, listenP ? new Color(0.96f, 0.80f, 0.28f) : WWTheme.ParchmentDark);
            }
        }

        void Update()
        {
            // Trigger setup takes priority. The early return skips row capture and the status
            // line, so the prompt overwrites padText every frame.
            if (trigStep > 0)
            {
                TriggerSetupTick();
                padText.text = trigStep == 1
                    ? "<color=#F2C14E>Pull the RIGHT trigger now</color>  (Esc cancels)"
                    : "<color=#F2C14E>Now pull the LEFT trigger</color>  (Esc cancels)";
                return;
            }
            if (listenRow >= 0)
            {
                var kb = UnityEngine.InputSystem.Keyboard.current;
                var def = rows[listenRow].def;
                // Escape is checked before any capture, so it cancels instead of being bound as a
                // key.
                if (kb != null && kb.escapeKey.wasPressedThisFrame) { StopListening(); Refresh(); }
                else if (Time.unscaledTime - listenTime > 0.15f)
                {
                    if (listenPad)
                    {
                        // A captured axis wins. Otherwise a button pressed on a frame after
                        // capture began is bound by its LastName.
                        string s = PadInput.CaptureAxis();
                        if (s != null) { Controls.BindPad(def.id, s); StopListening(); Refresh(); }
                        else if (PadInput.LastFrame > listenFrame) { Controls.BindPad(def.id, PadInput.LastName); StopListening(); Refresh(); }
                    }
                    else
                    {
                        string k = Controls.CaptureKey();
                        if (k != null) { Controls.BindKey(def.id, k); StopListening(); Refresh(); }
                    }
                }
            }

            // Rebuilt at most every 0.4 s, listing the display names of every connected device
            // that is a Gamepad or a Joystick.
            if (Time.unscaledTime >= padTextAt)
            {
                padTextAt = Time.unscaledTime + 0.4f;
                var pads = new List<string>();
                foreach (var d in UnityEngine.InputSystem.InputSystem.devices)
                    if (d is UnityEngine.InputSystem.Gamepad || d is UnityEngine.InputSystem.Joystick)
                        pads.Add(d.displayName);
                // When PadInput.LastPressed is non-empty, the last button's name is appended,
                // which helps the player check which input a pad reports.
                padText.text = (pads.Count > 0 ? "Controller: " + string.Join(", ", pads) : "No controller detected - plug it in or pair it, then press a button.")
                    + (PadInput.LastPressed.Length > 0 ? "   (last button: " + PadInput.LastName + ")" : "");
            }
        }

        /// <summary>
        /// One binding line: its definition, its UI container, its two buttons and the tab it
        /// belongs to.
        /// </summary>
        class Row
        {
            public Controls.Def def;
            public GameObject go;
            public Button keyBtn;
            public Button padBtn;
            public int tabIndex;
        }
    }

    // Plain-English definitions for anything on the settings page that is not
    // self-explanatory, shown as a hover tip. Lookup is by the on-screen label
    // text, so the definitions sit in one place instead of being scattered
    // through the build code. Labels that don't match any entry simply show no tip.
    public static class Tips
    {
        /// <summary>
        /// Keys are exact label text, compared case-sensitively by the default comparer. Two pairs
        /// of labels share the same definition.
        /// </summary>
        static readonly Dictionary<string, string> byLabel = new Dictionary<string, string>
        {
            { "INVERT DIVE / CLIMB", "Off: push forward (W, mouse up, stick up) to dive, like a real flight stick. On: push forward to climb." },
            { "SHOW PLAYER NAMES", "Show pilots' names next to the markers over other aircraft. Off: just the diamond and the distance." },
            { "FRIENDLY FIRE", "On: your bullets, bombs and shells can hurt your own side, and theirs can hurt you. Single player and host only." },
            { "HIT-POINT NUMBERS", "Little numbers float up from whatever you hit, showing how much damage each hit did." },
            { "HIT NUMBERS", "Little numbers float up from whatever you hit, showing how much damage each hit did." },
            { "MUTE MUSIC", "Silence the music. Sound effects keep playing." },
            { "SOUND", "Volume of everything except the music: engines, guns, explosions, voices." },
            { "MUSIC", "Volume of the music." },
            { "CONTROLLER", "How quickly the controller stick steers the plane. Lower is gentler and smoother, higher is twitchier." },
            { "QUALITY", "How much detail is drawn (shadows, smoothing, textures), from Very Low to Ultra. Click to step through. Lower runs faster." },
            { "RESOLUTION", "The size the fullscreen picture is drawn at; it is stretched to fill the screen. AUTO suits most machines. Smaller runs faster and looks softer." },
            { "DISPLAY", "Fullscreen or a window (also F11 / Alt+Enter)." },
            { "SET UP TRIGGERS", "For pads whose triggers are not recognised: pull the right trigger, then the left, and they become speed up / slow down." },
            { "RESET ALL CONTROLS", "Put every key and controller button back to how the game came." },
            { "SOUND / CONTROLLER", "Sound and music volume, graphics quality and resolution, your pilot name, and every key and controller button." },
            { "SOUND / CONTROLLER SETTINGS", "Sound and music volume, graphics quality and resolution, your pilot name, and every key and controller button." },
            { "PILOT NAME", "The name you fly under. Used in single player and filled in for you when you host or join (you can change it there for one game)." },
        };

        // Definition for a label, or null if there isn't one.
        public static string For(string label)
        {
            // The label is trimmed before lookup, so " MUSIC " finds "MUSIC". A null or unknown
            // label gives null.
            if (label != null && byLabel.TryGetValue(label.Trim(), out string t)) return t;
            return null;
        }

        // Attach a tip to `go` found by its on-screen `label` (or, if `isText`,
        // use `labelOrText` itself as the tip, as `above` does, drawn above the cursor). Returns false when there is no text.
        public static bool Attach(GameObject go, string labelOrText, bool isText = false, bool above = false)
        {
            if (go == null) return false;
            // With isText or above, the argument is used as the tip text as it stands. Otherwise
            // it is looked up as a label.
            string text = isText || above ? labelOrText : For(labelOrText);
            if (string.IsNullOrEmpty(text)) return false;
            // An existing HoverTip is reused, so attaching twice overwrites the text rather than
            // adding a second tip.
            var tip = go.GetComponent<HoverTip>();
            if (tip == null) tip = go.AddComponent<HoverTip>();
            tip.text = text; tip.above = above;
            return true;
        }
    }

    /// <summary>
    /// A hover tip. Put it on any UI object and give `text` a value; the shared
    /// TipDrawer shows it while the pointer is over the object.
    /// </summary>
    public class HoverTip : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        public string text;
        public bool above;

        /// <summary>
        /// Entering makes this the current tip and restarts the delay; leaving clears it only if it
        /// is still current.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e) => TipDrawer.Show(this);
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e) => TipDrawer.Hide(this);
        /// <summary>
        /// Hides the tip when its object is deactivated under the pointer, for example when the
        /// settings page closes.
        /// </summary>
        void OnDisable() => TipDrawer.Hide(this);
    }

    /// <summary>Hover tips: a parchment box drawn next to the cursor after a short
    /// pause. Drawn in screen space, so it always sits on top, even over the UI.</summary>
    public class TipDrawer : MonoBehaviour
    {
        /// <summary>
        /// Created on the first Show and kept across scene loads. Only one drawer exists, so only
        /// one tip shows at a time.
        /// </summary>
        static TipDrawer inst;
        static HoverTip current;
        static float since;

        public static void Show(HoverTip t)
        {
            if (inst == null)
            {
                var go = new GameObject("Tips");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<TipDrawer>();
            }
            current = t;
            since = Time.unscaledTime;
        }

        public static void Hide(HoverTip t)
        {
            // Only the current tip can clear itself, so a late exit from an old object leaves a
            // newer tip in place.
            if (current == t) current = null;
        }

        GUIStyle style;

        void OnGUI()
        {
            // Nothing is drawn for a missing, disabled or empty current tip.
            if (current == null || !current.isActiveAndEnabled || string.IsNullOrEmpty(current.text)) return;
            if (Time.unscaledTime - since < 0.45f) return;   // a little pause before it appears
            if (!Cursor.visible) return;                     // no tip while the cursor is hidden
            // The style is built lazily here, because GUI.skin may only be read inside OnGUI.
            if (style == null)
            {
                style = new GUIStyle(GUI.skin.box)
                {
                    wordWrap = true,
                    alignment = TextAnchor.UpperLeft,
                    padding = new RectOffset(12, 12, 9, 9),
                };
                style.normal.background = Texture2D.whiteTexture;
                style.normal.textColor = new Color(0.12f, 0.09f, 0.05f);
            }
            // Font size is 1.8% of screen height, clamped to 13..26; at 1080 pixels high, 19.44
            // rounds to 19.
            style.fontSize = Mathf.RoundToInt(Mathf.Clamp(Screen.height * 0.018f, 13f, 26f));
            GUI.depth = -200;   // draw over everything
            // Width is the smaller of 30% of the screen and 24 font sizes. On 1920 x 1080 that is
            // min(576, 456) = 456, and the height then comes from wrapping the text to that width.
            float w = Mathf.Min(Screen.width * 0.30f, style.fontSize * 24f);
            float h = style.CalcHeight(new GUIContent(current.text), w);
            // Drop down just below and right of the cursor. If that would run off the
            // bottom of the screen, put it above the cursor instead.
            Vector2 m = Event.current != null ? Event.current.mousePosition : Vector2.zero;
            // Keeps the box's right edge at least 8 pixels inside the screen.
            float x = Mathf.Min(m.x + 18f, Screen.width - w - 8f);
            float y = m.y + 22f;
            // IMGUI y grows downward, so this checks the bottom edge. A tip marked `above`, or one
            // that would overflow the bottom, is placed 10 pixels above the cursor.
            if (current.above || y + h > Screen.height - 8f) y = m.y - h - 10f;
            // The previous colour is restored afterwards so other OnGUI drawing keeps its own
            // tint.
            var old = GUI.backgroundColor;
            GUI.backgroundColor = new Color(0.95f, 0.89f, 0.72f, 0.97f);   // warm parchment box
            GUI.Box(new Rect(x, y, w, h), current.text, style);
            GUI.backgroundColor = old;
        }
    }
}
