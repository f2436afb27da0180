/*
 * Creates one persistent object after the first scene loads, with a small widget holding a MUTE
 * and a BOSS button. It also builds a full-screen fake spreadsheet that starts hidden. MUTE flips
 * GameAudio.MuteAll. BOSS, from its button or F12, shows the cover, sets GameAudio.BossQuiet and
 * pauses time only without an online session. It then minimizes the window two frames later.
 * Switching BOSS off restores the time scale saved when it went on, and other code can read
 * BossActive to see whether the cover is up.
 */
using System;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// Two toggles available before any menu:
    /// MUTE silences the game's sound, and BOSS puts a spreadsheet on top,
    /// pauses the game when offline and minimizes the window.
    /// </summary>
    public class QuickToggles : MonoBehaviour
    {
        /// <summary>
        /// False when no instance exists, as in batch mode, where Boot creates none.
        /// </summary>
        public static bool BossActive => inst != null && inst.boss;
        private static QuickToggles inst;
        private TextMeshProUGUI muteText, bossText;
        private GameObject bossPanel;
        private CanvasGroup widget;
        private bool boss;

        /// <summary>
        /// Win32 window calls, used only to minimize the game window.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // The inst check keeps a second copy from being made, and batch mode gets no widget at
            // all.
            if (inst != null || Application.isBatchMode) return;
            var go = new GameObject("QuickToggles");
            // Kept across scene loads so the widget and the cover stay available in every menu and
            // battle.
            DontDestroyOnLoad(go);
            inst = go.AddComponent<QuickToggles>();
        }

        void Start()
        {
            BuildBoss();
            BuildWidget();
            GameAudio.Apply();
            Refresh();
        }

        void BuildWidget()
        {
            // Sort order 200 is above the cover's 190, so the widget stays visible and clickable
            // over the spreadsheet.
            var c = WWTheme.MakeCanvas("QuickToggles", 200);
            c.transform.SetParent(transform, false);
            var box = WWTheme.Box(c.transform, "Box", new Vector2(1, 1), new Vector2(-12, -10), new Vector2(272, 40));
            // A CanvasGroup lets Refresh fade the whole widget with one alpha.
            widget = box.gameObject.AddComponent<CanvasGroup>();
            WWTheme.Backing(box, new Color(0.05f, 0.04f, 0.03f, 0.55f));

            var mb = WWTheme.MakeButton(WWTheme.Box(box, "Mute",
                new Vector2(0, 0.5f), new Vector2(8, 0), new Vector2(124, 34)),
                "", 20, ToggleMute,
                new Color(0, 0, 0, 0));
            // The buttons are made with empty captions; Refresh fills these labels, found through
            // the child named Text.
            muteText = mb.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            var bb = WWTheme.MakeButton(WWTheme.Box(box, "Boss",
                new Vector2(1, 0.5f), new Vector2(-8, 0), new Vector2(124, 34)),
                "", 20, () => SetBoss(!boss), new Color(0, 0, 0, 0));
            bossText = bb.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            foreach (var t in new[] { muteText, bossText })
            {
                t.color = new Color(0.9f, 0.82f, 0.55f); t.fontStyle = FontStyles.Bold;
            }
        }

        void Refresh()
        {
            // Reads like "[X] MUTE" when muted and "[  ] MUTE" when not.
            if (muteText != null) muteText.text = (GameAudio.MuteAll ? "[X]" : "[  ]") + " MUTE";
            if (bossText != null) bossText.text = (boss ? "[X]" : "[  ]") + " BOSS";
            // With the cover up the widget fades back.
            if (widget != null) widget.alpha = boss ? 0.35f : 1f;
        }

        private void ToggleMute()
        {
            GameAudio.MuteAll = !GameAudio.MuteAll;
            Refresh();
        }

        /// <summary>Also bound to F12.</summary>
        private void SetBoss(bool on)
        {
            // Repeated requests for the current state are ignored, so savedScale is never
            // overwritten with the paused 0.
            if (on == boss) return;
            boss = on;
            bossPanel.SetActive(on);
            // Offline is a free pause. Online won't stop — a host can't pause a room.
            if (on) { savedScale = Time.timeScale; Time.timeScale = IsOffline() ? 0f : savedScale; }
            else Time.timeScale = savedScale;
            // A separate flag from MuteAll, so the MUTE label and the player's own choice stay as
            // they were.
            GameAudio.BossQuiet = on;
            Refresh();
            if (on) StartCoroutine(MinimizeSoon());
        }

        private System.Collections.IEnumerator MinimizeSoon()
        {
            // Two frames so the cover is drawn before the window is minimized.
            yield return null; yield return null;
            // If BOSS was switched off within those two frames, the window is left alone; yield
            // null counts frames, so this still runs at timeScale 0.
            if (boss) MinimizeWindow();
        }

        private static void MinimizeWindow() => ShowWindow(GetActiveWindow(), 6);

        private static bool IsOffline()
        {
            var s = Net.NetSession.I;
            // A missing session counts as offline, so the pause also works before any networking
            // exists.
            return s == null || s.Mode == Net.NetMode.Offline;
        }

        void Update()
        {
            var kb = Keyboard.current;
            // Keyboard.current is null when no keyboard is present.
            if (kb != null && kb.f12Key.wasPressedThisFrame) SetBoss(!boss);
        }

        private void BuildBoss()
        {
            // Sort order 190 puts the cover under the widget but over lower canvases; the paper
            // image's raycastTarget catches clicks meant for UI beneath it.
            var c = WWTheme.MakeCanvas("BossScreen", 190);
            c.transform.SetParent(transform, false);
            bossPanel = c.gameObject;
            WWTheme.Img(c.transform, "Paper", new Color(0.97f, 0.97f, 0.97f, 1)).raycastTarget = true;
            // The ribbon bar.
            var title = WWTheme.Box(c.transform, "Title", new Vector2(0.5f, 1),
                                    new Vector2(0, -22), new Vector2(1920, 44));
            WWTheme.Backing(title, new Color(0.12f, 0.43f, 0.24f, 1));
            var t = WWTheme.Label(title, "Q3_Budget_Forecast.xlsx  -  Excel", 22,
                                  Color.white, TextAlignmentOptions.Left);
            t.margin = new Vector4(20, 0, 0, 0);
            var ribbon = WWTheme.Box(c.transform, "Ribbon", new Vector2(0.5f, 1),
                                     new Vector2(0, -78), new Vector2(1920, 68));
            WWTheme.Backing(ribbon, new Color(0.93f, 0.94f, 0.93f, 1));
            var rb = WWTheme.Label(ribbon,
                "File    Home    Insert    Page Layout    Formulas    Data    Review    View",
                22, new Color(0.2f, 0.2f, 0.2f), TextAlignmentOptions.Left);
            rb.margin = new Vector4(24, 0, 0, 0);
            // The grid.
            var sb = new System.Text.StringBuilder();
            // The header row of column letters; each pos tag sets a column's left edge as a
            // percent of the line width, 11 percent apart from 17.
            sb.Append("<color=#1D6F3F><b><pos=6%>A<pos=17%>B<pos=28%>C<pos=39%>D" +
                "<pos=50%>E<pos=61%>F<pos=72%>G<pos=83%>H</b></color>\n");
            string[] rows = { "Salaries", "Travel", "Software", "Marketing", "Facilities",
                              "Training", "Equipment", "Consulting", "Utilities", "Insurance",
                              "Legal", "Contingency" };
            // A fixed seed gives the same figures each time the cover is built.
            var rng = new System.Random(11);
            for (int r = 0; r < rows.Length; r++)
            {
                // Row numbers start at 2, under the header, so r = 0 gives "2 Salaries".
                sb.Append($"<color=#555555>{r + 2}</color><pos=6%>{rows[r]}");
                for (int i = 0; i < 7; i++)
                    sb.Append($"<pos={17 + i * 11}%>{rng.Next(1200, 98000) / 10f:N1}");
                sb.Append("\n");
            }
            sb.Append("\n<b><pos=6%>TOTAL</b>");
            // Totals are drawn at random from 9000.0 to 47999.9, not summed from the rows above.
            for (int i = 0; i < 7; i++) sb.Append($"<b><pos={17 + i * 11}%>{rng.Next(90000, 480000) / 10f:N1}</b>");
            var grid = WWTheme.Label(WWTheme.Rect(c.transform, "Grid",
                             new Vector2(0, 0), new Vector2(1, 1),
                             new Vector2(30, 40), new Vector2(-30, -130)),
                sb.ToString(), 26, new Color(0.1f, 0.1f, 0.1f), TextAlignmentOptions.TopLeft);
            grid.richText = true;
            grid.lineSpacing = 30;
            // No wrapping keeps each row on one line, so the pos columns line up.
            grid.enableWordWrapping = false;
            // Sheet tabs along the bottom.
            var tabs = WWTheme.Box(c.transform, "Tabs", new Vector2(0.5f, 0),
                                   new Vector2(0, 20), new Vector2(1920, 40));
            WWTheme.Backing(tabs, new Color(0.9f, 0.91f, 0.9f, 1));
            var tabText = WWTheme.Label(tabs, "Sheet1     Sheet2     Summary     Notes",
                                        20, new Color(0.25f, 0.25f, 0.25f), TextAlignmentOptions.Left);
            tabText.margin = new Vector4(24, 0, 0, 0);
            bossPanel.SetActive(false);   // starts hidden
        }

        /// <summary>
        /// Starts at 1 and holds the time scale from just before the cover went up.
        /// </summary>
        private float savedScale = 1;
    }
}
