/*
 * Draws a chat panel in a screen-space overlay and runs an in-game compose line. Messages from the
 * network, and local calls to Append, have their angle brackets stripped and are colored by sender
 * kind and team. The newest few are kept as history. Each frame Update positions and fades the
 * panel, closes an open compose line when the match phase changes or the pilot enters battle, and
 * calls HandleTyping. HandleTyping opens composing on the chat action, edits the buffer from key
 * presses and from characters queued by the keyboard text callback, and sends on Enter. The static
 * Instance, IsComposing and EscapeConsumedFrame expose this state to other code.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// Always-on chat (bottom-left): each pilot sees their own history.
    /// Y types into it — @name targets a pilot, Tab completes, Up recalls.
    /// </summary>
    public class ChatBox : MonoBehaviour
    {
        /// <summary>
        /// MaxLines caps the drawn history, MaxMessageLength caps the compose buffer in Insert, and
        /// HistoryKeep caps the up-arrow recall list.
        /// </summary>
        const int MaxLines = 8, MaxMessageLength = 120, HistoryKeep = 20;
        /// <summary>
        /// All times are unscaled seconds. The panel stays fully visible for LingerSeconds after
        /// the last message, then fades over FadeSeconds. A held key repeats after RepeatDelay,
        /// then every RepeatRate.
        /// </summary>
        const float LingerSeconds = 12f, FadeSeconds = 3f, RepeatDelay = 0.35f, RepeatRate = 0.04f;
        const string BotNameHex = "FF5447", PersonNameHex = "6BF26F";
        public enum Kind { Player, Bot, System }

        CanvasGroup group;
        RectTransform panelRect;
        TMP_Text history, composeLine;
        /// <summary>
        /// Rich-text lines already formatted by Append, oldest first, joined with newlines into the
        /// history text.
        /// </summary>
        readonly List<string> lines = new List<string>();
        readonly List<string> sent = new List<string>();      // up-arrow recall
        /// <summary>
        /// Per key, the unscaled time at which Repeat next reports a held key as pressed.
        /// </summary>
        readonly Dictionary<Key, float> repeatAt = new Dictionary<Key, float>();
        string composing = "";
        int caret = 0;                                         // insertion point
        string completionToken;                                 // captured @token
        /// <summary>
        /// Index into the matches for the prefix captured in completionToken; each further Tab
        /// advances it.
        /// </summary>
        int completionIndex = 0;
        /// <summary>
        /// historyIndex is -1 while recall is not in use. historyDraft keeps the text being typed
        /// before the first Up, so Down past the newest entry restores it.
        /// </summary>
        int historyIndex = -1; string historyDraft = "";
        /// <summary>
        /// Starting far in the past makes the first frame's age exceed the linger and fade windows.
        /// </summary>
        float lastMessageTime = -999f, caretBlink;
        public static ChatBox Instance { get; private set; }
        public static bool IsComposing { get; private set; }
        /// <summary>
        /// Frame number on which Escape last closed the compose line, or -1 until that happens.
        /// </summary>
        public static int EscapeConsumedFrame { get; private set; } = -1;

        static TMP_FontAsset oldSchoolFont;                    // serif stand-in for Lubalin Graph
        /// <summary>
        /// Set on the first lookup, so the OS font search runs once per process even when no
        /// candidate loads.
        /// </summary>
        static bool triedFont;

        CanvasScaler chatScaler;
        /// <summary>
        /// lastState and lastInBattle hold the previous frame's values, so Update can detect a
        /// phase change or the moment the pilot enters battle.
        /// </summary>
        MatchState lastState;
        bool lastInBattle;

        // Bot names/speech follow their side: allies blue, central red.
        static string BotNameFor(Team t) => t == Team.Allies ? "5FA8FF" : BotNameHex;
        static readonly Color PlayerColor = new Color(0.847f, 0.871f, 0.914f);
        static readonly Color BotColor = new Color(1f, 0.62f, 0.18f);
        static readonly Color SystemColor = new Color(0.65f, 0.85f, 0.65f);
        static readonly Color MentionColor = new Color(1f, 0.86f, 0.35f);
        /// <summary>
        /// Body color for bot speech: Central and Allies get their own tints, and any other team
        /// falls back to BotColor.
        /// </summary>
        static Color BotTextFor(Team t)
        {
            switch (t) { case Team.Central: return new Color(1f, 0.6f, 0.52f); case Team.Allies: return new Color(0.62f, 0.78f, 1f); }
            return BotColor;
        }

        /// <summary>
        /// Builds a bare GameObject and adds this component, so Awake runs straight away and builds
        /// the canvas.
        /// </summary>
        public static ChatBox Create()
        {
            var go = new GameObject("ChatBox");
            return go.AddComponent<ChatBox>();
        }

        // ---------------- UI ----------------

        void Awake()
        {
            // Instance points at the most recently awakened chat box.
            Instance = this;
            IsComposing = false;

            var canvasGo = new GameObject("ChatCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30;
            var scaler = canvasGo.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Starting value only; Update overwrites matchWidthOrHeight every frame from the
            // window's aspect ratio.
            scaler.matchWidthOrHeight = 0.5f;
            chatScaler = scaler;
            group = canvasGo.GetComponent<CanvasGroup>();
            // Starts invisible and never blocks pointer input; Update drives only the alpha.
            group.alpha = 0f;
            group.blocksRaycasts = false;
            group.interactable = false;

            var panelGo = new GameObject("ChatPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            panelRect = panelGo.transform as RectTransform;
            panelRect.SetParent(canvasGo.transform, false);
            // Anchor and pivot sit at the bottom-left corner, so anchoredPosition is an offset
            // from that screen corner; Update moves its Y between 234 and 30.
            panelRect.anchorMin = panelRect.anchorMax = panelRect.pivot = new Vector2(0f, 0f);
            panelRect.anchoredPosition = new Vector2(30f, 234f);
            panelRect.sizeDelta = new Vector2(760f, 236f);       // ~8 lines + compose + header
            var panelImg = panelGo.GetComponent<Image>();
            panelImg.color = new Color(0f, 0f, 0f, 0.35f);
            panelImg.raycastTarget = false;
            var header = NewText(panelRect, "Header", new Vector2(12, 212), new Vector2(736, 20), 14);
            header.alignment = TextAlignmentOptions.TopLeft;
            header.richText = true;
            header.text = $"<color=#FFD37A><b>Y</b> to chat</color><color=#8A93A3>   ·   </color><color=#FFD37A><b>@name</b></color><color=#B8C0CC> to talk to someone</color><color=#A9B1BE>   ·   Tab completes the name</color>";
            history = NewText(panelRect, "History", new Vector2(12, 34), new Vector2(736, 176), 17);
            history.alignment = TextAlignmentOptions.BottomLeft;
            history.richText = true;
            composeLine = NewText(panelRect, "Compose", new Vector2(12, 6), new Vector2(736, 26), 17);
            composeLine.alignment = TextAlignmentOptions.BottomLeft;
            composeLine.color = new Color(1f, 1f, 1f, 0.95f);
            // The compose line is active only while composing.
            composeLine.gameObject.SetActive(false);
        }

        void OnEnable()
        {
            // Subscribes the keyboard present now; OnDeviceChange covers keyboards added later.
            if (Keyboard.current != null) Keyboard.current.onTextInput += OnText;
            NetSession.ChatReceived += OnChatMsg;
            InputSystem.onDeviceChange += OnDeviceChange;   // keyboard plugged/unplugged later
        }
        void OnDisable()
        {
            foreach (var d in InputSystem.devices) if (d is Keyboard k) k.onTextInput -= OnText;   // and any plugged in later
            NetSession.ChatReceived -= OnChatMsg;
            InputSystem.onDeviceChange -= OnDeviceChange;
            // Clearing IsComposing here means the flag never reports composing while the box is
            // disabled.
            IsComposing = false;
        }

        void OnDeviceChange(InputDevice d, InputDeviceChange c)
        {
            if (d is Keyboard && c == InputDeviceChange.Added)
                ((Keyboard)d).onTextInput += OnText;
        }

        /// <summary>
        /// Characters come from the OS text callback. They are queued only while composing, and
        /// HandleTyping drains the queue on the next Update.
        /// </summary>
        void OnText(char c) { if (IsComposing) typed.Enqueue(c); }
        readonly Queue<char> typed = new Queue<char>();

        /// <summary>
        /// Tries the listed OS fonts in order and caches the first one that yields a TextMeshPro
        /// asset. An exception for a font skips to the next name, and the result is null when none
        /// loads.
        /// </summary>
        static TMP_FontAsset OldSchoolFont()
        {
            if (triedFont) return oldSchoolFont;
            triedFont = true;
            string[] candidates = { "Times New Roman", "Georgia", "Palatino Linotype", "Book Antiqua", "Courier New" };
            foreach (var c in candidates)
            {
                try
                {
                    var font = Font.CreateDynamicFontFromOSFont(c, 36);
                    if (font == null) continue;
                    var asset = TMP_FontAsset.CreateFontAsset(font);
                    if (asset != null) { oldSchoolFont = asset; break; }
                }
                catch { }
            }
            return oldSchoolFont;
        }

        static TMP_Text NewText(RectTransform parent, string name, Vector2 pos, Vector2 size, float fontSize)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = go.transform as RectTransform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
            rt.anchoredPosition = pos; rt.sizeDelta = size;
            var txt = go.AddComponent<TextMeshProUGUI>();
            var oldSchool = OldSchoolFont();
            // With no font found, the component keeps TextMeshPro's default font.
            if (oldSchool != null) txt.font = oldSchool;        // serif "Lubalin Graph" stand-in
            txt.fontSize = fontSize;
            txt.raycastTarget = false;
            txt.text = "";
            txt.enableWordWrapping = true;
            return txt;
        }

        /// <summary>
        /// Maps the wire kind: 1 is a bot, and 2 or a message with no sender is system. Anything
        /// else is a player. The team byte is cast straight to Team.
        /// </summary>
        void OnChatMsg(ChatMsg m) =>
            Append(m.from, m.text, m.kind == 1 ? Kind.Bot : m.kind == 2 || string.IsNullOrEmpty(m.from) ? Kind.System : Kind.Player, (Team)m.team);

        /// <summary>
        /// Removes every &lt; and &gt; so names and text show literally instead of being read as
        /// rich-text tags.
        /// </summary>
        static string Plain(string s) => s.Replace("<", "").Replace(">", "");

        public void Append(string who, string what, Kind kind, Team team = Team.None)
        {
            // Blank or whitespace-only messages are dropped without touching history or the fade
            // timer.
            if (string.IsNullOrWhiteSpace(what)) return;
            what = Plain(what); who = Plain(who ?? "");
            string youName = MatchManager.I != null && MatchManager.I.Local != null ? MatchManager.I.Local.name : "";
            // A line counts as addressed to you only if all four hold: it is not a system line, a
            // local pilot name is known, you are not the sender, and Mentions finds your name.
            bool toYou = kind != Kind.System && youName.Length > 0 && who != youName && Mentions(what, youName);
            what = LightNames(what);
            Color bodyColor = kind == Kind.System ? SystemColor : kind == Kind.Bot ? BotTextFor(team) : toYou ? MentionColor : PlayerColor;
            string body = ColorUtility.ToHtmlStringRGB(bodyColor);
            string line = kind == Kind.System
                ? $"<color=#{body}>{what}</color>"
                : $"<color=#{(kind == Kind.Bot ? BotNameFor(team) : PersonNameHex)}>{who}:</color> <color=#{body}>{what}</color>";
            // Bot lines and mentions of you play the notify clip at the main camera, or at the
            // origin when there is no camera. Bots play at volume 0.8 and mentions at 0.6.
            if ((kind == Kind.Bot || toYou) && FxLibrary.I != null && FxLibrary.I.notify != null)
                AudioSource.PlayClipAtPoint(FxLibrary.I.notify, Camera.main != null ? Camera.main.transform.position : Vector3.zero,
                    kind == Kind.Bot ? 0.8f : 0.6f);
            lines.Add(line);
            while (lines.Count > MaxLines) lines.RemoveAt(0);
            history.text = string.Join("\n", lines);
            // Resetting this time restarts the linger-and-fade cycle in Update.
            lastMessageTime = Time.unscaledTime;
        }

        /// <summary>
        /// Case-insensitive. It matches when the full name appears, or when the name's last
        /// space-separated word has at least four letters and appears on its own. A two-letter last
        /// word never matches alone.
        /// </summary>
        static bool Mentions(string text, string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string t = text.ToLowerInvariant(), n = name.ToLowerInvariant();
            if (t.Contains(n)) return true;
            int sp = n.LastIndexOf(' ');                       // "Rank First Last" → "last"
            return sp >= 0 && n.Length - sp - 1 >= 4 && t.Contains(n.Substring(sp + 1));
        }

        // Any known pilot's name written into a message lights up in their
        // color (so "@name ..." — or a mention of them — self-identifies).
        string LightNames(string text)
        {
            var mm = MatchManager.I;
            if (mm == null) return text;
            foreach (var r in mm.Records)
            {
                // Names shorter than three characters are never colored.
                if (string.IsNullOrEmpty(r.name) || r.name.Length < 3) continue;
                int idx = text.IndexOf(r.name, System.StringComparison.OrdinalIgnoreCase);
                if (idx < 0) continue;
                // Only the first occurrence of each record's name is wrapped, and the matched text
                // keeps its original casing. Humans get the person color; bots get their team
                // color.
                string shown = text.Substring(idx, r.name.Length);
                text = text.Substring(0, idx) + $"<color=#{(r.isHuman ? PersonNameHex : BotNameFor(r.team))}>{shown}</color>" + text.Substring(idx + r.name.Length);
            }
            return text;
        }

        // ---------------- lifecycle ----------------

        bool CanChat()
        {
            var mm = MatchManager.I;
            // Chat never opens without a match manager or on a command-line server, nor while the
            // pause menu or a vote is up. Otherwise it opens only in the Playing, Ended and Lobby
            // states.
            if (mm == null || NetSession.CommandLineServer) return false;
            if (GameUI.PauseOpen || mm.VoteActive) return false;
            return mm.State == MatchState.Playing || mm.State == MatchState.Ended || mm.State == MatchState.Lobby;
        }

        void Update()
        {
            // Windows narrower than 16:9 scale by width, wider ones by height.
            if (chatScaler != null)
                chatScaler.matchWidthOrHeight = (Screen.width / (float)Mathf.Max(1, Screen.height)) < 1.7778f ? 0f : 1f;

            // Raised during a battle so it clears the ground-range alert.
            var mm = MatchManager.I;
            // Battle placement needs a local pilot in battle, the Playing state and no spectating;
            // any other case drops the panel to 30 from the bottom.
            bool chatInBattle = mm != null && mm.Local != null && mm.Local.inBattle && mm.State == MatchState.Playing && !mm.IsSpectating;
            panelRect.anchoredPosition = new Vector2(30f, chatInBattle ? 234f : 30f);
            // New phase: any open compose line is stale. State alone copes
            // with host-driven phase changes, not just local script steps.
            if (MatchManager.I != null)
            {
                // Any change from the previous frame's state closes an open compose line,
                // including a change pushed by the host.
                if (MatchManager.I.State != lastState && IsComposing) CloseCompose();
                lastState = MatchManager.I.State;
            }
            // Entering a battle ends a lobby/hangar compose session.
            bool inBattleNow = MatchManager.I != null && MatchManager.I.Local != null && MatchManager.I.Local.inBattle;
            // Only the transition into battle closes composing; staying in battle keeps a line
            // already open.
            if (inBattleNow && !lastInBattle && IsComposing) CloseCompose();
            lastInBattle = inBattleNow;
            HandleTyping();

            float age = Time.unscaledTime - lastMessageTime;
            // Full alpha while composing or within the linger window, then a linear fade. Example:
            // 13 seconds after the last message, 1 - (13 - 12) / 3 gives about 0.67; from 15
            // seconds on the alpha is 0.
            float target = IsComposing || age < LingerSeconds ? 1f : Mathf.Clamp01(1f - (age - LingerSeconds) / FadeSeconds);
            if (lines.Count == 0 && !IsComposing) target = 0f;
            // Hidden while you're off in the main menu — the server's chat
            // still lands in your history, it's just not drawn.
            if (mm != null && (mm.State == default(MatchState)
                               || GameUI.MenuUp && mm.State != MatchState.Lobby   // the lobby hangar keeps chat with a menu up
                               || GameUI.PauseOpen)) target = 0f;
            // The hidden states above override both the composing and fade results.
            group.alpha = target;
        }

        bool Pressed(Key k) { var kb = Keyboard.current; return kb != null && kb[k].wasPressedThisFrame; }
        bool Held(Key k) { var kb = Keyboard.current; return kb != null && kb[k].isPressed; }

        /// <summary>
        /// Fires once on the press, again after RepeatDelay while held, then every RepeatRate.
        /// Example: a press at 10.00 returns true and schedules 10.35; if still held, it fires at
        /// 10.35 and schedules 10.39.
        /// </summary>
        bool Repeat(Key k)
        {
            if (Pressed(k)) { repeatAt[k] = Time.unscaledTime + RepeatDelay; return true; }
            if (!Held(k)) return false;
            if (!repeatAt.TryGetValue(k, out float at) || Time.unscaledTime < at) return false;
            repeatAt[k] = Time.unscaledTime + RepeatRate;
            return true;
        }

        void HandleTyping()
        {
            var kb = Keyboard.current;
            if (kb == null) return;
            if (!IsComposing)
            {
                if (Controls.Pressed(Act.Chat) && CanChat())
                {
                    // Opening resets the buffer, caret and recall position and discards anything
                    // left in the text queue.
                    IsComposing = true; composing = ""; caret = 0; historyIndex = -1; typed.Clear();
                    composeLine.gameObject.SetActive(true);
                    if (MatchManager.I != null && MatchManager.I.PlayerControlled)
                        Cursor.lockState = CursorLockMode.Locked;
                }
                // While not composing, nothing else in the keyboard handler runs.
                return;
            }
            // Escape closes without sending and records the frame in EscapeConsumedFrame.
            if (Pressed(Key.Escape)) { EscapeConsumedFrame = Time.frameCount; CloseCompose(); return; }
            if (Pressed(Key.Enter) || Pressed(Key.NumpadEnter))
            {
                // The text is trimmed and captured before CloseCompose clears the buffer. An empty
                // result is neither sent nor stored.
                string final = composing.Trim();
                CloseCompose();
                if (final.Length > 0)
                {
                    Send(final);
                    // A line equal to the newest recall entry is not stored again. The list is
                    // then trimmed from the oldest end to HistoryKeep.
                    if (sent.Count == 0 || sent[sent.Count - 1] != final) sent.Add(final);
                    while (sent.Count > HistoryKeep) sent.RemoveAt(0);
                }
                return;
            }
            // Ctrl or Cmd turns arrows into word jumps, enables paste, and suppresses typed
            // characters below.
            bool modifier = Held(Key.LeftCtrl) || Held(Key.RightCtrl) || Held(Key.LeftCommand) || Held(Key.RightCommand); // Ctrl or Cmd
            if (Repeat(Key.LeftArrow)) { caret = modifier ? WordLeft(caret) : Mathf.Max(0, caret - 1); ResetCompletion(); }
            if (Repeat(Key.RightArrow)) { caret = modifier ? WordRight(caret) : Mathf.Min(composing.Length, caret + 1); ResetCompletion(); }
            if (Pressed(Key.Home)) { caret = 0; ResetCompletion(); }
            if (Pressed(Key.End)) { caret = composing.Length; ResetCompletion(); }
            // Forward delete removes the character at the caret and leaves the caret in place.
            if (Repeat(Key.Delete) && caret < composing.Length) { composing = composing.Remove(caret, 1); ResetCompletion(); }
            // Recall: Up/Down step through previously sent lines.
            if (Pressed(Key.UpArrow) && sent.Count > 0)
            {
                // Example with sent a, b, c: the first Up saves the draft and shows c, and further
                // Ups show b, then stop at a. Down from c passes the end, restores the draft and
                // sets the index back to -1.
                if (historyIndex < 0) { historyDraft = composing; historyIndex = sent.Count - 1; }
                else historyIndex = Mathf.Max(0, historyIndex - 1);
                composing = sent[historyIndex]; caret = composing.Length; ResetCompletion();
            }
            if (Pressed(Key.DownArrow) && historyIndex >= 0)
            {
                historyIndex++;
                composing = historyIndex >= sent.Count ? historyDraft : sent[historyIndex];
                if (historyIndex >= sent.Count) historyIndex = -1;
                caret = composing.Length; ResetCompletion();
            }
            // Paste: Ctrl+V / Cmd+V with the platform's clipboard
            if (modifier && Pressed(Key.V)) { Insert((GUIUtility.systemCopyBuffer ?? "").Replace("\r", " ").Replace("\n", " ")); typed.Clear(); }
            // Tab completes the @mention.
            if (Pressed(Key.Tab)) CompleteMention();
            // Backspace removes the character before the caret and moves the caret back one.
            if (Repeat(Key.Backspace) && caret > 0)
            {
                composing = composing.Remove(caret - 1, 1); caret--; ResetCompletion();
            }
            while (typed.Count > 0)
            {
                char c = typed.Dequeue(); // OS layout already shifted this for us
                // Control characters are discarded because Enter, Tab and Backspace are already
                // handled as key presses above.
                if (c == '\b' || c == '\t' || c == '\n' || c == '\r' || char.IsControl(c)) continue;
                if (modifier) continue;   // Ctrl/Cmd chords are shortcuts, not text input
                Insert(c.ToString());
            }
            caretBlink += Time.unscaledDeltaTime;
            string caretMark = (caretBlink % 1f) < 0.5f ? "|" : " ";
            // Clamping before slicing keeps both Substring calls within the buffer.
            caret = Mathf.Clamp(caret, 0, composing.Length);
            // The buffer is wrapped in noparse on both sides of the caret, so typed tags display
            // literally. The caret blinks every half second.
            composeLine.text = $"<color=#FFD37A>Say:</color> <noparse>{composing.Substring(0, caret)}</noparse>{caretMark}<noparse>{composing.Substring(caret)}</noparse>"
                             + $"<color=#6F7786><size=70%>   Tab @name · Up history · {(Controls.Mac ? "Cmd+V" : "Ctrl+V")} paste</size></color>";
        }

        void Insert(string text)
        {
            // Text beyond the length limit is cut. Example: with 115 characters already typed, a
            // 10-character paste inserts only its first 5.
            int room = MaxMessageLength - composing.Length;
            if (room <= 0 || string.IsNullOrEmpty(text)) return;
            if (text.Length > room) text = text.Substring(0, room);
            composing = composing.Insert(caret, text); caret += text.Length; ResetCompletion();
        }

        void CloseCompose()
        {
            // When PlayerControlled is set, closing also locks and hides the cursor.
            IsComposing = false;
            composeLine.gameObject.SetActive(false);
            composing = "";
            typed.Clear();
            var mm = MatchManager.I;
            if (mm != null && mm.PlayerControlled)
            {
                Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false;
            }
        }

        /// <summary>
        /// Sends through the network session only; nothing is appended to history here.
        /// </summary>
        void Send(string text) => NetSession.SendChatFromLocal(text);

        // Ctrl/Cmd+Arrow: skip spaces, then the word.
        int WordLeft(int from)
        {
            // Skips spaces, then the word before the caret. Example: in "go now" with the caret at
            // 6, WordLeft returns 3; from 3 it skips the space, then "go", and returns 0.
            int i = Mathf.Clamp(from, 0, composing.Length);
            while (i > 0 && composing[i - 1] == ' ') i--;
            while (i > 0 && composing[i - 1] != ' ') i--;
            return i;
        }
        int WordRight(int from)
        {
            // Moves to the end of the current word, then past the following spaces. It lands at
            // the start of the next word or at the end of the buffer.
            int i = Mathf.Clamp(from, 0, composing.Length);
            while (i < composing.Length && composing[i] != ' ') i++;
            while (i < composing.Length && composing[i] == ' ') i++;
            return i;
        }

        // ---------------- mention logic ----------------

        void ResetCompletion()
        {
            // Every caret move and edit calls this, so the next Tab captures a fresh prefix.
            completionToken = null; completionIndex = 0;
        }

        void CompleteMention()
        {
            // Searches back from just before the caret for the nearest @; if there is none, or it
            // is not before the caret, Tab does nothing.
            int at = composing.LastIndexOf('@', Mathf.Max(0, caret - 1));
            if (at < 0 || at >= caret) return;
            string token = composing.Substring(at + 1, caret - at - 1);
            // The first Tab captures the prefix typed after @. Later Tabs keep that prefix and
            // step the index, and the modulo cycles through the matches.
            if (completionToken == null) { completionToken = token; completionIndex = 0; }
            else completionIndex++;
            var candidates = new List<string>();
            var mm = MatchManager.I;
            if (mm != null)
                foreach (var record in mm.Records)
                    if (record.name.StartsWith(completionToken, System.StringComparison.OrdinalIgnoreCase))
                        candidates.Add(record.name);
            if (candidates.Count == 0) return;
            string pick = candidates[completionIndex % candidates.Count];
            // Replaces everything from the @ to the caret with the pick and a space, and puts the
            // caret after the space. Example: "hi @a" with the caret at 5 and a match Ace gives
            // "hi @Ace " with the caret at 8. The next Tab replaces "@Ace " with the next match.
            composing = composing.Substring(0, at) + "@" + pick + " " + composing.Substring(caret);
            caret = at + 1 + pick.Length + 1;
        }
    }
}
