using System.Collections.Generic;
using System.Linq;
using System.Text;
using FishNet.Connection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Events;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Toggle = UnityEngine.UI.Toggle;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// All the UI in code: main menu, host/join with IP, plane selection, HUD, scoreboard, end screen, pause.
    /// Hidden on an unattended command-line server.
    /// </summary>
    public class GameUI : MonoBehaviour
    {
        Canvas canvas;
        GameObject titleRoot, hostRoot, joinRoot, selectRoot, hudRoot, scoreRoot, endRoot, connectingRoot, pauseRoot;
        TextMeshProUGUI scoreBar, flightText, feedText, centreText, scoreText, endText, descText, hintText, playersText, joinError, connectingText, specText, followText, selHeader;
        RectTransform specBack, followBack;
        RectTransform crosshair, flightPanel, lobbyExtras;
        bool crossRed;
        Team selTeam = Team.Allies;
        Damageable healDmg; float healSeen; float healUntil = -1f; PlayerRole selRole;
        float fxDeath = -1f;
        RectTransform optionsPanel;
        GameObject ffSelCheck, spModeRows;
        Button spModeBtn, spFillBtn, spSlotsBtn, spNightBtn, nightHostBtn, eraTitleBtn, eraHostBtn, eraSelBtn, centralBtn, alliesBtn, modeHostBtn, fillHostBtn, slotsHostBtn;
        GameObject eraSelObj;
        TextMeshProUGUI subLabel;
        Button startBtn, specBtn, backBtn, ffSelBtn, ffHostBtn, pauseSpecBtn, pauseLeaveBtn, invSelBtn, dispPauseBtn;
        Button[] modeBtn = new Button[4];
        readonly List<UnityEngine.UI.Image> crossImgs = new List<UnityEngine.UI.Image>();
        SettingsPage settings;
        GameObject orderRoot;
        TextMeshProUGUI orderText;
        bool orderOpen;
        GameObject quitRoot;

        const string FlyHintText = "Mouse / WASD fly  -  Left Shift faster, Left Ctrl slower  -  LMB guns  -  RMB bomb  -  hold P bail out  -  Z camera  -  Tab scores  -  Y chat  -  H help  -  T team orders  -  Esc menu";
        static string FlyHint => Controls.KeyNames(FlyHintText);

        public static bool PauseOpen { get; private set; }
        public static bool UiBlocking => ChatOpen || PauseOpen;
        public static bool PointerOverUI => EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        struct FeedLine
        {
            public string text;
            public Team team;
            public float t;
        }
        readonly List<FeedLine> feed = new List<FeedLine>();
        string savedName = "Pilot";
        bool pickOpen;
        bool menuPause;

        void CloseOrders() { orderOpen = false; orderRoot.SetActive(false); }
        void IssueOrder(BotOrder o) { NetSession.SendOrder(o); CloseOrders(); }

        void HandleOrders(MatchManager mm)
        {
            var you = mm.Local;
            bool canOrder = you != null && (you.role == PlayerRole.Gunner ? you.gun != null : (you.dmg != null && !you.dmg.Dead));
            bool covered = !(you != null && you.inBattle && canOrder) || mm.State != MatchState.Playing || selectRoot.activeSelf || PauseOpen
                           || ChatBox.IsComposing || settings.IsOpen;
            if (covered) { if (orderOpen) CloseOrders(); return; }
            var kb = Keyboard.current;
            if (!orderOpen)
            {
                if (!Controls.Pressed(Act.TeamOrder)) return;
                orderOpen = true;
                orderRoot.SetActive(true);
                orderText.text = "<b>TEAM ORDERS</b>\n1   Attack the planes\n2   Attack the tanks\n3   Attack the cannons\n4   Defend me!\n5   Attack the troops\n6   Attack the transports\n"
                    + (MatchRules.Mode == GameMode.Escort ? "7   Defend the bombers (default)\n" : "")
                    + "0   Hunt freely\n<size=60%>d-pad: up / right / down / left = 1 - 4     T or Esc: close</size>";
                return;
            }
            if ((kb != null && kb.escapeKey.wasPressedThisFrame) || Controls.Pressed(Act.Back) || Controls.Pressed(Act.TeamOrder))
            {
                escapeConsumedFrame = Time.frameCount; CloseOrders(); return;
            }
            var dpadUp = PadInput.Ctl("dpad/up");
            if (kb != null)
            {
                if (kb.digit1Key.wasPressedThisFrame || kb.numpad1Key.wasPressedThisFrame) IssueOrder(BotOrder.Planes);
                else if (kb.digit2Key.wasPressedThisFrame || kb.numpad2Key.wasPressedThisFrame) IssueOrder(BotOrder.Tanks);
                else if (kb.digit3Key.wasPressedThisFrame || kb.numpad3Key.wasPressedThisFrame) IssueOrder(BotOrder.Cannons);
                else if (kb.digit4Key.wasPressedThisFrame || kb.numpad4Key.wasPressedThisFrame) IssueOrder(BotOrder.Defend);
                else if (kb.digit5Key.wasPressedThisFrame || kb.numpad5Key.wasPressedThisFrame) IssueOrder(BotOrder.Troops);
                else if (kb.digit6Key.wasPressedThisFrame || kb.numpad6Key.wasPressedThisFrame) IssueOrder(BotOrder.Transports);
                else if ((kb.digit7Key.wasPressedThisFrame || kb.numpad7Key.wasPressedThisFrame) && MatchRules.Mode == GameMode.Escort) IssueOrder(BotOrder.DefendBombers);
                else if (kb.digit0Key.wasPressedThisFrame || kb.numpad0Key.wasPressedThisFrame) IssueOrder(BotOrder.Free);
            }
            if (dpadUp != null && orderOpen)
            {
                if (PadInput.Ctl("dpad/up").wasPressedThisFrame) IssueOrder(BotOrder.Planes);
                else if (PadInput.Ctl("dpad/right").wasPressedThisFrame) IssueOrder(BotOrder.Tanks);
                else if (PadInput.Ctl("dpad/down").wasPressedThisFrame) IssueOrder(BotOrder.Cannons);
                else if (PadInput.Ctl("dpad/left").wasPressedThisFrame) IssueOrder(BotOrder.Defend);
            }
        }

        RectTransform planeListRoot;
        TextMeshProUGUI[] statLabel = new TMPro.TextMeshProUGUI[4];
        RectTransform[] statFill = new RectTransform[4];
        TextMeshProUGUI[] statValue = new TMPro.TextMeshProUGUI[4];
        TextMeshProUGUI pickBanner;
        RectTransform pickBannerBox;
        readonly List<Button> planeButtons = new List<Button>();
        int selPlane; bool selSpectate;
        bool selRandom, selTouched;    // random = no pick has been made this round; picks reset every round
        bool wasSpectating, carrySpectate;
        bool waitingIn;
        PlanePreview preview;
        RawImage previewImg;
        TextMeshProUGUI planeTitle, planeBlurb;
        TMP_InputField hostName, joinName, joinIp;

        bool autoEnter, autoBail; float autoBailT; Team autoTeam = Team.Allies;
        float connectStart = -99f;  // when this client last opened a connection (for the stuck-connect timeout)
        float padTextAt = -99f;
        TextMeshProUGUI controllerText;
        string popLabel = ""; int popPts, popCount; float popAt = -99f;
        TextMeshProUGUI popupText;
        Button enterGameBtn, quitPauseBtn;
        TextMeshProUGUI pauseHint; RectTransform pauseWindow;
        GameObject ffCheckObj;
        PlayerRole builtListFor = (PlayerRole)(-1);
        readonly List<System.Action> pauseChecks = new List<System.Action>();
        TextMeshProUGUI sbTitle, sbFoot, quitTitle;
        Button quitYes, quitNo;
        bool leaving, quitSideHeld;
        GameObject quitCameFrom;

        void Start()
        {
            savedName = PlayerPrefs.GetString("ww_name", "Pilot");
            DisplayMode.Apply();
            GameAudio.Apply();
            if (FindObjectOfType<MusicManager>() == null) new GameObject("Music").AddComponent<MusicManager>();
            PauseOpen = false; Time.timeScale = 1f;
            MatchRules.LoadPreferences();
            canvas = WWTheme.MakeCanvas("GameUI", 10);
            ChatBox.Create();
            BuildTitle();
            BuildHost(); BuildJoin(); BuildSelect(); BuildHud(); BuildScoreboard(); BuildEnd(); BuildConnecting(); BuildPause();
            settings = SettingsPage.Create(canvas.transform);
            BuildOrders(); BuildVote(); BuildQuitConfirm();
            controllerText = WWTheme.Label(WWTheme.Box(canvas.transform, "Pad", Vector2.zero, new Vector2(20, 8), new Vector2(1000, 30)),
                                           "", 20, WWTheme.ParchmentDark, TextAlignmentOptions.Left);
            BattleStats.Feed += OnFeed;
            BattleStats.LocalScored += OnLocalScored;
            NetSession.LobbyChanged += OnLobbyChanged;
            MatchRules.EraChanged += OnEraChanged;
            NetSession.ClientConnectionLost += OnConnectionLost;

            HideAll();
            if (NetSession.CommandLineServer) { canvas.enabled = false; return; }   // unattended server: no UI
            titleRoot.SetActive(true);
            var page = NetSession.ArgValue("-uipage");
            if (page == "host") { titleRoot.SetActive(false); hostRoot.SetActive(true); }
            else if (page == "join") { titleRoot.SetActive(false); joinRoot.SetActive(true); }
            else if (page == "select") { titleRoot.SetActive(false); OpenSelect(false); }
            else if (page == "settings") settings.Open(null);
            var shot = NetSession.ArgValue("-uishot");
            if (shot != null) StartCoroutine(UiShot(shot));
            if (DemoDirector.Active) gameObject.AddComponent<DemoDirector>().ui = this;
            string autoJoin = NetSession.ArgValue("-join");
            if (autoJoin != null)
            {
                joinName.text = NetSession.ArgValue("-name") ?? savedName;
                joinIp.text = autoJoin;
                autoEnter = NetSession.HasArg("-autoenter");
                autoBail = FootSoldier.AutoPlay;
                string tm = (NetSession.ArgValue("-team") ?? "").ToLower();
                if (tm.StartsWith("c") || tm.StartsWith("ax")) autoTeam = Team.Central;
                titleRoot.SetActive(false);
                OnJoinGo();
            }
        }

        void OnDestroy()
        {
            BattleStats.Feed -= OnFeed;
            BattleStats.LocalScored -= OnLocalScored;
            NetSession.LobbyChanged -= OnLobbyChanged;
            MatchRules.EraChanged -= OnEraChanged;
            NetSession.ClientConnectionLost -= OnConnectionLost;
        }
        void OnFeed(string msg, Team t) { feed.Add(new FeedLine { text = msg, team = t, t = Time.time }); if (feed.Count > 6) feed.RemoveAt(0); }
        void OnLocalScored(string label, int pts) { if (label == popLabel && Time.time - popAt < 1.4f) { popPts += pts; popCount++; } else { popLabel = label; popPts = pts; popCount = 1; } popAt = Time.time; }
        void OnLobbyChanged() { RefreshPlayers(); }

        // ================= menus =================
        void CycleEra()
        {
            MatchRules.SetEra(MatchRules.CurrentEra == Era.WW2 ? Era.WW1 : Era.WW2);
            MatchRules.SavePreferences();
            if (MatchManager.I != null) MatchManager.I.RefreshBackdrop();
            if (NetSession.I != null) NetSession.I.PushLobby();
        }
        void OnEraChanged()
        {
            RefreshEraTexts();
            // the plane list is per-team; rebuild it when the era changes underneath it
            if (selectRoot != null && selectRoot.activeSelf && PlaneCatalog.I != null)
            {
                selPlane = 0;
                RebuildPlanes();
            }
        }
        void RefreshEraTexts()
        {
            string line = "WAR: " + MatchRules.EraName(MatchRules.CurrentEra) + "   (click to change)";
            if (eraTitleBtn != null) WWTheme.SetText(eraTitleBtn, line);
            if (eraHostBtn != null) WWTheme.SetText(eraHostBtn, "WAR: " + MatchRules.EraName(MatchRules.CurrentEra));
            if (centralBtn != null) WWTheme.SetText(centralBtn, TeamInfo.Name(Team.Central).ToUpper());
            if (eraSelBtn != null) WWTheme.SetText(eraSelBtn, "WAR: " + MatchRules.EraName(MatchRules.CurrentEra));
            if (subLabel != null) subLabel.text = "ARCADE AIR COMBAT OF WORLD WAR I AND II";
        }
        // ---- bomber escort specific options ----
        void CycleMode()
        {
            MatchRules.Mode = MatchRules.Mode == GameMode.Classic ? GameMode.Escort : GameMode.Classic;
            MatchRules.SavePreferences();
            RefreshModeTexts();
            if (selectRoot != null && selectRoot.activeSelf) RefreshRole();
        }
        void ToggleNight()
        {
            MatchRules.NightRaid = !MatchRules.NightRaid;
            MatchRules.SavePreferences();
            RefreshModeTexts();
        }
        void ToggleFill()
        {
            MatchRules.EscortFill = !MatchRules.EscortFill;
            MatchRules.SavePreferences();
            RefreshModeTexts();
        }
        void CycleSlots()
        {
            MatchRules.EscortSlots = MatchRules.EscortSlots >= MatchRules.EscortMaxSlots ? 2 : MatchRules.EscortSlots + 1;
            MatchRules.SavePreferences();
            RefreshModeTexts();
        }
        void RefreshModeTexts()
        {
            bool escort = MatchRules.Mode == GameMode.Escort;
            if (spModeBtn != null) WWTheme.SetText(spModeBtn, "MODE: " + MatchRules.ModeName(MatchRules.Mode));
            if (spFillBtn != null)
            {
                spFillBtn.transform.parent.gameObject.SetActive(escort);
                WWTheme.SetText(spFillBtn, "FILL WITH BOTS: " + (MatchRules.EscortFill ? "ON" : "OFF"));
            }
            if (spSlotsBtn != null)
            {
                spSlotsBtn.transform.parent.gameObject.SetActive(escort && MatchRules.EscortFill);
                WWTheme.SetText(spSlotsBtn, "ESCORT PILOTS: " + MatchRules.EscortSlots);
            }
            if (modeHostBtn != null) WWTheme.SetText(modeHostBtn, "MODE: " + MatchRules.ModeName(MatchRules.Mode));
            string night = "NIGHT RAID: " + (MatchRules.NightRaid ? "ON" : "OFF");
            if (spNightBtn != null) { spNightBtn.transform.parent.gameObject.SetActive(escort); WWTheme.SetText(spNightBtn, night); }
            if (nightHostBtn != null) { nightHostBtn.transform.parent.gameObject.SetActive(escort); WWTheme.SetText(nightHostBtn, night); }
            string fill = "FILL WITH BOTS: " + (MatchRules.EscortFill ? "ON" : "OFF");
            if (fillHostBtn != null) { fillHostBtn.transform.parent.gameObject.SetActive(escort); WWTheme.SetText(fillHostBtn, fill); }
            if (slotsHostBtn != null)
            {
                slotsHostBtn.transform.parent.gameObject.SetActive(escort && MatchRules.EscortFill);
                WWTheme.SetText(slotsHostBtn, "ESCORT PILOTS: " + MatchRules.EscortSlots);
            }
        }
        void OnConnectionLost(string reason) { joinError.text = reason; HideAll(); joinRoot.SetActive(true); }

        void HideAll()
        {
            foreach (var r in new[] { titleRoot, hostRoot, joinRoot, selectRoot, hudRoot, scoreRoot, endRoot, connectingRoot, pauseRoot, settings.Root, orderRoot }) r.SetActive(false);
        }

        void BuildTitle()
        {
            titleRoot = WWTheme.Img(canvas.transform, "Title", new Color(0.05f, 0.04f, 0.03f, 0.45f)).gameObject;
            WWTheme.Label(WWTheme.Box(titleRoot.transform, "Name", new Vector2(0.5f, 1), new Vector2(0, -110), new Vector2(1500, 170)),
                          "WW FLYERS", 140, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
            var sub = WWTheme.Box(titleRoot.transform, "Sub", new Vector2(0.5f, 1), new Vector2(0, -285), new Vector2(1500, 60));
            subLabel = WWTheme.Label(sub, "ARCADE AIR COMBAT OF THE GREAT WAR", 38, WWTheme.Brass, TextAlignmentOptions.Center);

            string[] names = { "Single Player", "Host Game", "Join Game", "Settings", "Quit" };
            for (int i = 0; i < names.Length; i++)
            {
                int idx = i;
                var r = WWTheme.Box(titleRoot.transform, "B" + i, new Vector2(0.5f, 0.5f), new Vector2(0, 40 - i * 95), new Vector2(460, 76));
                WWTheme.MakeButton(r, names[i], 36, () => OnTitle(idx));
            }
            WWTheme.Label(WWTheme.Box(titleRoot.transform, "Ver", new Vector2(0, 0), new Vector2(20, 14), new Vector2(700, 30)),
                          BuildInfo.Text() + "   -   Windows / macOS", 22, WWTheme.ParchmentDark, TextAlignmentOptions.Left);
        }

        void OnTitle(int i)
        {
            if (i == 0) { MatchRules.Mode = PlayerPrefs.GetInt("ww_mode", 0) == 1 ? GameMode.Escort : GameMode.Classic; titleRoot.SetActive(false); OpenSelect(false); }
            else if (i == 1) { MatchRules.Mode = PlayerPrefs.GetInt("ww_mode", 0) == 1 ? GameMode.Escort : GameMode.Classic; RefreshModeTexts(); titleRoot.SetActive(false); hostName.text = PlayerPrefs.GetString("ww_name", "Pilot"); hostRoot.SetActive(true); }
            else if (i == 2) { titleRoot.SetActive(false); joinError.text = ""; joinName.text = PlayerPrefs.GetString("ww_name", "Pilot"); joinRoot.SetActive(true); }
            else if (i == 3) { titleRoot.SetActive(false); settings.Open(() => titleRoot.SetActive(true)); }
            else AskQuit();
        }

        // ---- host ----
        void BuildHost()
        {
            hostRoot = WWTheme.Img(canvas.transform, "Host", new Color(0.05f, 0.04f, 0.03f, 0.60f)).gameObject;
            Heading(hostRoot.transform, "HOST A GAME");

            Caption(hostRoot.transform, "Your name", 170);
            hostName = Field(hostRoot.transform, "Pilot name", savedName, 170);

            WWTheme.Label(WWTheme.Box(hostRoot.transform, "Note", new Vector2(0.5f, 0.5f), new Vector2(0, 80), new Vector2(940, 48)),
                          "Friends join with your IP address on UDP port 7778. Bots fill the empty seats.",
                          24, WWTheme.ParchmentDark);
            var half = new Vector2(0.5f, 0.5f);
            ffHostBtn = WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "FF", half, new Vector2(0, -10), new Vector2(900, 68)), "", 30, ToggleFriendlyFire);
            RefreshFFTexts();
            eraHostBtn = WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Era", half, new Vector2(0, -102), new Vector2(900, 68)), "", 30, CycleEra);
            RefreshEraTexts();
            modeHostBtn = WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Mode", half, new Vector2(0, -194), new Vector2(900, 68)), "", 30, CycleMode);
            fillHostBtn = WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Fill", half, new Vector2(-236, -286), new Vector2(428, 68)), "", 30, ToggleFill);
            slotsHostBtn = WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Slots", half, new Vector2(236, -286), new Vector2(428, 68)), "", 30, CycleSlots);
            nightHostBtn = WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Night", half, new Vector2(0, -372), new Vector2(900, 60)), "", 30, ToggleNight);
            Tips.Attach(nightHostBtn.gameObject, "Bomber Escort: fly the raid at night - a dark sky, searchlights hunting the bombers and flak climbing as tracer.", above: true);
            RefreshModeTexts();

            WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Back", half, new Vector2(-236, -468), new Vector2(428, 84)),
                               "BACK", 36, () => { hostRoot.SetActive(false); titleRoot.SetActive(true); });
            WWTheme.MakeButton(WWTheme.Box(hostRoot.transform, "Go", half, new Vector2(236, -468), new Vector2(428, 84)),
                               "OPEN LOBBY", 36, OnHostGo, new Color(0.82f, 0.70f, 0.30f));
        }

        void BuildJoin()
        {
            joinRoot = WWTheme.Img(canvas.transform, "Join", new Color(0.05f, 0.04f, 0.03f, 0.60f)).gameObject;
            Heading(joinRoot.transform, "JOIN A GAME");
            Caption(joinRoot.transform, "Your name", 130);
            joinName = Field(joinRoot.transform, "Pilot name", savedName, 130);
            Caption(joinRoot.transform, "Server address", -10);
            joinIp = Field(joinRoot.transform, "game-server.example  or  host:port", PlayerPrefs.GetString("ww_ip", "game-server.example"), -10);

            var errRow = WWTheme.Box(joinRoot.transform, "Err", new Vector2(0.5f, 0.5f), new Vector2(0, -110), new Vector2(1100, 56));
            joinError = WWTheme.Label(errRow, "", 30, new Color(0.95f, 0.50f, 0.40f));

            WWTheme.MakeButton(WWTheme.Box(joinRoot.transform, "Back", new Vector2(0.5f, 0.5f), new Vector2(-210, -220), new Vector2(380, 84)),
                               "BACK", 38, () => { joinRoot.SetActive(false); titleRoot.SetActive(true); });
            WWTheme.MakeButton(WWTheme.Box(joinRoot.transform, "Go", new Vector2(0.5f, 0.5f), new Vector2(210, -220), new Vector2(380, 84)),
                               "CONNECT", 38, OnJoinGo, new Color(0.82f, 0.70f, 0.30f));

            joinIp.onSubmit.AddListener(s => { if (joinRoot.activeInHierarchy) OnJoinGo(); });
            joinName.onSubmit.AddListener(s => { if (joinRoot.activeInHierarchy) OnJoinGo(); });
        }

        void BuildConnecting()
        {
            connectingRoot = WWTheme.Img(canvas.transform, "Connecting", new Color(0.05f, 0.04f, 0.03f, 0.70f)).gameObject;
            var r = WWTheme.Box(connectingRoot.transform, "T", new Vector2(0.5f, 0.5f), new Vector2(0, 20), new Vector2(1200, 120));
            connectingText = WWTheme.Label(r, "Connecting...", 54, WWTheme.Parchment);
            // a way back out of a connection that is not being answered
            WWTheme.MakeButton(WWTheme.Box(connectingRoot.transform, "Cancel", new Vector2(0.5f, 0.5f), new Vector2(0, -130), new Vector2(380, 80)),
                               "CANCEL", 36, () => { NetSession.I.Stop(); MatchManager.I.BackToMenu(); });
        }

        void Heading(Transform p, string text)
        {
            WWTheme.Label(WWTheme.Box(p, "H", new Vector2(0.5f, 1), new Vector2(0, -100), new Vector2(1400, 120)),
                          text, 80, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
        }

        void Caption(Transform p, string text, float y)
        {
            WWTheme.Label(WWTheme.Box(p, "Cap", new Vector2(0.5f, 0.5f), new Vector2(0, y + 56), new Vector2(700, 40)),
                          text, 28, WWTheme.Brass, TextAlignmentOptions.Left);
        }

        TMP_InputField Field(Transform p, string placeholder, string initial, float y)
        {
            var r = WWTheme.Box(p, "F", new Vector2(0.5f, 0.5f), new Vector2(0, y), new Vector2(700, 66));
            return WWTheme.MakeInput(r, placeholder, initial);
        }

        void OnHostGo()
        {
            string n = CleanName(hostName.text);
            if (!NetSession.I.StartHost(n, NetSession.Port))
            {
                hostRoot.SetActive(false);
                joinError.text = NetSession.I.LastError;
                joinRoot.SetActive(true);
                return;
            }
            hostRoot.SetActive(false);
            OpenSelect(true);
        }

        void OnJoinGo()
        {
            if (UpdateChecker.InterceptJoin(() => DoJoin())) return;
            DoJoin();
        }

        void DoJoin()
        {
            string n = CleanName(joinName.text);
            string addr = joinIp.text.Trim();
            if (addr.Length == 0) addr = "127.0.0.1";
            PlayerPrefs.SetString("ww_ip", addr);
            ushort port = NetSession.Port;
            int colon;
            if ((colon = addr.LastIndexOf(':')) > 0 && ushort.TryParse(addr.Substring(colon + 1), out var p))
            {
                port = p; addr = addr.Substring(0, colon);
            }
            joinError.text = "";
            if (!NetSession.I.StartClient(addr, n, port)) { joinError.text = NetSession.I.LastError; return; }
            joinRoot.SetActive(false);
            connectingRoot.SetActive(true);
            connectStart = Time.time;
            connectingText.text = "Connecting to " + addr + "...";
        }

        static string CleanName(string s)
        {
            s = string.IsNullOrWhiteSpace(s) ? "Pilot" : s.Trim();
            return s.Length > 18 ? s.Substring(0, 18) : s;
        }

        // ---- plane select ----
        void BuildSelect()
        {
            selectRoot = WWTheme.Img(canvas.transform, "Select", new Color(0.05f, 0.04f, 0.03f, 0.55f)).gameObject;
            var heading = WWTheme.Box(selectRoot.transform, "H", new Vector2(0.5f, 1), new Vector2(0, -50), new Vector2(1200, 90));
            selHeader = WWTheme.Label(heading, "CHOOSE YOUR SIDE AND AIRCRAFT", 52, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);

            // team buttons
            var top = new Vector2(0, 1);
            var alliesRow = WWTheme.Box(selectRoot.transform, "Allies", top, new Vector2(444, -170), new Vector2(508, 84));
            alliesBtn = WWTheme.MakeButton(alliesRow, "ALLIES", 40, () => PickTeam(Team.Allies), new Color(0.55f, 0.68f, 0.95f));
            var centralRow = WWTheme.Box(selectRoot.transform, "Central", top, new Vector2(976, -170), new Vector2(508, 84));
            centralBtn = WWTheme.MakeButton(centralRow, "CENTRAL POWERS", 32, () => PickTeam(Team.Central), new Color(0.93f, 0.55f, 0.50f));

            // role column on the left: one button per role the player can take
            WWTheme.Label(WWTheme.Box(selectRoot.transform, "ModeLbl", top, new Vector2(40, -120), new Vector2(380, 40)),
                          "CHOOSE HOW YOU FIGHT", 24, WWTheme.Brass, TextAlignmentOptions.Left, FontStyles.Bold);
            // three rows: pilot, gunner, infantry
            modeBtn[0] = WWTheme.MakeButton(WWTheme.Box(selectRoot.transform, "ModePilot", top, new Vector2(40, -170), new Vector2(380, 130)),
                                            "", 34, () => { selRole = PlayerRole.Pilot; selSpectate = false; RefreshRole(); PushChoice(); });
            modeBtn[1] = WWTheme.MakeButton(WWTheme.Box(selectRoot.transform, "ModeGun", top, new Vector2(40, -312), new Vector2(380, 130)),
                                            "", 34, () => { selRole = PlayerRole.Gunner; selSpectate = false; RefreshRole(); PushChoice(); });
            modeBtn[3] = WWTheme.MakeButton(WWTheme.Box(selectRoot.transform, "ModeFoot", top, new Vector2(40, -454), new Vector2(380, 130)),
                                            "", 34, () => { selRole = PlayerRole.Soldier; selSpectate = false; RefreshRole(); PushChoice(); });

            // plane picker for this team
            planeListRoot = WWTheme.Box(selectRoot.transform, "Planes", top, new Vector2(444, -300), new Vector2(460, 480));

            // description
            var desc = WWTheme.Box(selectRoot.transform, "Desc", top, new Vector2(924, -300), new Vector2(560, 590));
            WWTheme.Backing(desc, WWTheme.Panel);
            preview = new GameObject("PlanePreview").AddComponent<PlanePreview>();
            var previewRow = WWTheme.Box(desc, "Preview", new Vector2(0.5f, 1), new Vector2(0, -10), new Vector2(540, 225));
            previewImg = previewRow.gameObject.AddComponent<RawImage>();
            previewImg.texture = preview.Texture;
            previewImg.raycastTarget = false;
            planeTitle = WWTheme.Label(WWTheme.Box(desc, "Title", new Vector2(0.5f, 1), new Vector2(0, -240), new Vector2(520, 52)),
                                       "", 40, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
            planeBlurb = WWTheme.Label(WWTheme.Box(desc, "Blurb", new Vector2(0.5f, 1), new Vector2(0, -296), new Vector2(520, 72)),
                                       "", 26, WWTheme.Parchment, TextAlignmentOptions.TopLeft);
            // long descriptions and names shrink to fit their boxes
            planeBlurb.enableAutoSizing = true; planeBlurb.fontSizeMin = 15; planeBlurb.fontSizeMax = 26;
            planeTitle.enableWordWrapping = false;
            planeTitle.enableAutoSizing = true; planeTitle.fontSizeMin = 22; planeTitle.fontSizeMax = 40;

            // stat bars
            string[] statNames = { "Top speed", "Agility", "Armour", "Bombs" };
            for (int i = 0; i < 4; i++)
            {
                float y = -388 - i * 46;
                statLabel[i] = WWTheme.Label(WWTheme.Box(desc, "SL" + i, new Vector2(0f, 1), new Vector2(24, y), new Vector2(180, 36)),
                                             statNames[i], 28, WWTheme.Parchment, TextAlignmentOptions.Left);
                var track = WWTheme.Box(desc, "SB" + i, new Vector2(0f, 1), new Vector2(210, y - 8), new Vector2(240, 20));
                WWTheme.Backing(track, new Color(0.30f, 0.25f, 0.16f, 1));
                var fill = WWTheme.Img(track, "Fill", WWTheme.Brass);
                statFill[i] = fill.rectTransform;
                statValue[i] = WWTheme.Label(WWTheme.Box(desc, "SV" + i, new Vector2(0f, 1), new Vector2(458, y), new Vector2(96, 36)),
                                             "", 22, WWTheme.Brass, TextAlignmentOptions.Left);
            }
            descText = planeBlurb;

            // bottom row
            var startRow = WWTheme.Box(selectRoot.transform, "Start", new Vector2(0.5f, 0), new Vector2(210, 90), new Vector2(400, 90));
            startBtn = WWTheme.MakeButton(startRow, "TAKE OFF", 40, OnStart, new Color(0.82f, 0.70f, 0.30f));
            var backRow = WWTheme.Box(selectRoot.transform, "Back", new Vector2(0.5f, 0), new Vector2(-210, 90), new Vector2(400, 90));
            backBtn = WWTheme.MakeButton(backRow, "BACK", 40, OnSelectBack);

            // lobby players (over the options panel on the right)
            lobbyExtras = WWTheme.Rect(selectRoot.transform, "Lobby", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            var playersRow = WWTheme.Box(lobbyExtras, "Players", new Vector2(1, 1), new Vector2(-54, -170), new Vector2(360, 300));
            WWTheme.Backing(playersRow, WWTheme.Panel);
            var textRow = WWTheme.Rect(playersRow, "Pad", Vector2.zero, Vector2.one, new Vector2(18, 12), new Vector2(-18, -12));
            playersText = WWTheme.Label(textRow, "", 26, WWTheme.Parchment, TextAlignmentOptions.TopLeft);
            modeBtn[2] = WWTheme.MakeButton(WWTheme.Box(lobbyExtras, "ModeSpec", top, new Vector2(40, -596), new Vector2(380, 130)),
                                            "", 34, () => { selSpectate = true; waitingIn = false; PushChoice(); RefreshRole(); if (MatchManager.I.State == MatchState.Playing) pickOpen = false; });

            // options: anchored top-right under the title with generous space between the toggles
            optionsPanel = WWTheme.Box(selectRoot.transform, "Options", new Vector2(1, 1), new Vector2(-54, -170), new Vector2(360, 375));
            WWTheme.Backing(optionsPanel, WWTheme.Panel);
            var optT = WWTheme.Label(WWTheme.Box(optionsPanel, "OptT", new Vector2(0.5f, 1), new Vector2(0, -10), new Vector2(320, 40)),
                                     "OPTIONS", 30, WWTheme.Brass, TextAlignmentOptions.Left, FontStyles.Bold);
            eraSelObj = WWTheme.Box(optionsPanel, "EraSel", new Vector2(0.5f, 1), new Vector2(0, -56), new Vector2(320, 44)).gameObject;
            eraSelBtn = WWTheme.MakeButton(eraSelObj.GetComponent<RectTransform>(), "", 22, CycleEra, new Color(0.82f, 0.70f, 0.30f));
            RefreshEraTexts();
            MakeCheck(optionsPanel, new Vector2(0, -104), "INVERT DIVE / CLIMB", () => PlaneInput.InvertPitch, v => PlaneInput.InvertPitch = v);
            MakeCheck(optionsPanel, new Vector2(0, -152), "SHOW PLAYER NAMES", () => WorldMarkers.ShowNames, v => WorldMarkers.ShowNames = v);
            ffSelCheck = MakeCheck(optionsPanel, new Vector2(0, -200), "FRIENDLY FIRE", () => MatchRules.FriendlyFire, v => { MatchRules.FriendlyFire = v; MatchRules.SavePreferences(); RefreshFFTexts(); });
            MakeCheck(optionsPanel, new Vector2(0, -248), "HIT-POINT NUMBERS", () => DamageNumbers.Show, v => DamageNumbers.Show = v);
            Tips.Attach(WWTheme.MakeButton(WWTheme.Box(optionsPanel, "Settings", new Vector2(0.5f, 1), new Vector2(0, -302), new Vector2(320, 52)),
                        "SOUND / CONTROLLER", 22, () => settings.Open(null)).gameObject, "SOUND / CONTROLLER");
            Tips.Attach(eraSelBtn.gameObject, "Which war you fight: WWI or WWII aircraft, tanks and soldiers. RANDOM rolls one each round.", above: true);

            // game mode options (single player only)
            spModeRows = WWTheme.Rect(optionsPanel, "SpMode", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject;
            spModeBtn = WWTheme.MakeButton(WWTheme.Box(spModeRows.transform, "M", new Vector2(0.5f, 1), new Vector2(0, -366), new Vector2(320, 44)),
                                           "", 22, () => { CycleMode(); ApplyEscortToSelect(); }, new Color(0.82f, 0.70f, 0.30f));
            spFillBtn = WWTheme.MakeButton(WWTheme.Box(spModeRows.transform, "F", new Vector2(0.5f, 1), new Vector2(0, -418), new Vector2(320, 44)),
                                           "", 22, ToggleFill);
            spSlotsBtn = WWTheme.MakeButton(WWTheme.Box(spModeRows.transform, "S", new Vector2(0.5f, 1), new Vector2(0, -470), new Vector2(320, 44)),
                                            "", 22, CycleSlots);
            spNightBtn = WWTheme.MakeButton(WWTheme.Box(spModeRows.transform, "N", new Vector2(0.5f, 1), new Vector2(0, -522), new Vector2(320, 44)),
                                            "", 22, ToggleNight);
            Tips.Attach(spNightBtn.gameObject, "Bomber Escort: fly the raid at night - a dark sky, searchlights hunting the bombers and flak climbing as tracer.", above: true);
            Tips.Attach(spModeBtn.gameObject, "CLASSIC BATTLE: two sides, a ground war below. BOMBER ESCORT: everybody flies for the Allies, guarding bombers to a city.", above: true);
            Tips.Attach(spFillBtn.gameObject, "Bomber Escort: fill the empty escort seats with bot pilots, or fly with only the people in the game.", above: true);
            Tips.Attach(spSlotsBtn.gameObject, "Bomber Escort: how many escort pilots in all, people plus bots.", above: true);
            RefreshModeTexts();

            RefreshChecks();
        }

        static void FitPlate(RectTransform plate, TextMeshProUGUI t)
        {
            bool show = t.text.Length > 0;
            if (plate.gameObject.activeSelf != show) plate.gameObject.SetActive(show);
            if (!show) return;
            var p = t.GetPreferredValues(t.text, 1700f, 0);
            plate.sizeDelta = new Vector2(Mathf.Min(1700f, p.x) + 56f, p.y + 18f);
        }

        void RefreshMode()
        {
            bool hasNet = NetSession.I != null && NetSession.I.Mode != NetMode.Offline;
            int show = selSpectate && hasNet ? 2 : selRole == PlayerRole.Gunner ? 1 : selRole == PlayerRole.Soldier ? 3 : 0;
            string[] roleNames = { "PILOT", "CANNON GUNNER", "SPECTATE", "INFANTRY" };
            string[] roleDesc = { "fly a plane: dogfight and bomb", "man a field cannon, shell them", "just watch the battle", "fight on foot with a machine gun" };
            // bomber escort places people in planes only, so the ground roles are not offered
            bool escort = MatchRules.Mode == GameMode.Escort;
            if (modeBtn[3] != null && modeBtn[3].transform.parent.gameObject.activeSelf != !escort)
                modeBtn[3].transform.parent.gameObject.SetActive(!escort);
            if (escort && selRole == PlayerRole.Soldier) { selRole = PlayerRole.Pilot; show = selSpectate && hasNet ? 2 : 0; }
            for (int i = 0; i < modeBtn.Length; i++)
            {
                if (modeBtn[i] == null) continue;
                bool active = i == show;
                WWTheme.SetText(modeBtn[i], (active ? "<color=#8A1C10>» " : "") + roleNames[i] + (active ? " «</color>" : "")
                    + "\n<size=52%>" + roleDesc[i] + "</size>");
                WWTheme.SetButtonColor(modeBtn[i], active ? new Color(0.96f, 0.80f, 0.28f) : WWTheme.ParchmentDark);
            }
        }

        void OpenSelect(bool net)
        {
            selectRoot.SetActive(true);
            lobbyExtras.gameObject.SetActive(net);
            optionsPanel.anchoredPosition = new Vector2(-54, net ? -490 : -170);
            optionsPanel.sizeDelta = new Vector2(360, net ? 375 : 590);
            if (spModeRows != null) spModeRows.SetActive(!net);
            RefreshModeTexts();
            ApplyEscortToSelect();
            RefreshRole();
            ffSelCheck.SetActive(!net || (NetSession.I != null && NetSession.I.Mode == NetMode.Host));
            eraSelObj.SetActive(ffSelCheck.activeSelf);
            RefreshFFTexts();
            waitingIn = false;
            selSpectate = net && carrySpectate && MatchManager.I.State == MatchState.Lobby;
            selTeam = MatchManager.I.Local != null ? MatchManager.I.Local.team : Team.Allies;
            selPlane = 0; selTouched = false; selRandom = false;
            RebuildPlanes();
            RefreshPlayers();
            if (net) PushChoice();
        }

        void RefreshRole()
        {
            bool gunner = selRole == PlayerRole.Gunner;
            RefreshMode();
            if (planeListRoot != null) planeListRoot.gameObject.SetActive(!gunner);
            if (builtListFor != selRole) RebuildPlanes();
            RefreshSelection();
            if (NetSession.I == null || NetSession.I.Mode == NetMode.Offline)
                WWTheme.SetText(startBtn, selRole == PlayerRole.Gunner ? "MAN THE CANNON" :
                                             selRole == PlayerRole.Soldier ? "TO THE TRENCH" : "TAKE OFF");
        }

        void PickTeam(Team t)
        {
            selTeam = t; selPlane = 0; RebuildPlanes();
            PushChoice();
        }

        void PushChoice()
        {
            if (NetSession.I != null && NetSession.I.Mode != NetMode.Offline)
                NetSession.I.SetLobbyChoice(selTeam, selRandom ? 255 : selPlane, selSpectate, selRole);
            else if (MatchManager.I.Local != null)
            {
                MatchManager.I.Local.team = selTeam;
                MatchManager.I.Local.planeIdx = selPlane;
            }
        }

        void RebuildPlanes()
        {
            foreach (var b in planeButtons) Destroy(b.gameObject);
            planeButtons.Clear();
            builtListFor = selRole;

            if (selRole == PlayerRole.Soldier)
            {
                for (int i = 0; i < SoldierClasses.All.Length; i++)
                {
                    int idx = i;
                    var b = WWTheme.MakeButton(WWTheme.Box(planeListRoot, "C" + i, new Vector2(0.5f, 1),
                                     new Vector2(0, -i * 96), new Vector2(460, 84)),
                                     SoldierClasses.All[i].name, 34, () => {
                                         SoldierClasses.Chosen = (SoldierClass)idx;
                                         PushChoice(); RefreshSelection();
                                     }, WWTheme.ParchmentDark);
                    Tips.Attach(b.gameObject, SoldierClasses.All[i].blurb, above: true);
                    planeButtons.Add(b);
                }
                RefreshSelection();
                return;
            }

            var all = PlaneCatalog.I.ForTeam(selTeam);
            for (int i = 0; i < all.Length; i++)
            {
                int idx = i;
                var b = WWTheme.MakeButton(WWTheme.Box(planeListRoot, "P" + i, new Vector2(0.5f, 1),
                                 new Vector2(0, -i * 96), new Vector2(460, 84)),
                                 all[i].name, 36, () => { selPlane = idx; selTouched = true; selRandom = false; PushChoice(); RefreshSelection(); },
                                 WWTheme.ParchmentDark);
                planeButtons.Add(b);
            }
            RefreshSelection();
        }

        void RefreshSelection()
        {
            if (selRole == PlayerRole.Soldier && builtListFor == PlayerRole.Soldier)
            {
                int cur = (int)SoldierClasses.Chosen;
                for (int i = 0; i < planeButtons.Count; i++)
                    WWTheme.SetButtonColor(planeButtons[i], i == cur ? new Color(1f, 0.92f, 0.62f) : WWTheme.ParchmentDark);
            }
            var all = PlaneCatalog.I.ForTeam(selTeam);
            selPlane = Mathf.Clamp(selPlane, 0, all.Length - 1);
            if (builtListFor != PlayerRole.Soldier)
                for (int i = 0; i < planeButtons.Count; i++)
                    WWTheme.SetButtonColor(planeButtons[i], !selRandom && i == selPlane ? new Color(1f, 0.92f, 0.62f) : WWTheme.ParchmentDark);
            var def = all[selPlane];
            string teamHex = ColorUtility.ToHtmlStringRGB(WWTheme.TeamColor(selTeam));
            planeTitle.text = "<color=#" + teamHex + ">" + def.name + "</color>  <size=24><color=#C8A04A>" + TeamInfo.Name(selTeam) + "</color></size>";
            planeBlurb.text = def.blurb;
            if (selRandom)
            {
                planeTitle.text = "<color=#" + teamHex + ">Random plane</color>";
                planeBlurb.text = "Pick one of the aircraft on the left, or one is chosen for you when the round starts.";
            }
            float[] fills = { Mathf.InverseLerp(45, 80, def.maxSpeed), Mathf.InverseLerp(0.7f, 1.4f, def.agility),
                              Mathf.InverseLerp(50, 140, def.health), def.bombs / 8f };
            string[] values = { Mathf.RoundToInt(def.maxSpeed * 3.6f) + " km/h", def.agility.ToString("0.00") + "x",
                                Mathf.RoundToInt(def.health) + "", def.bombs + "" };
            string[] stat = { "Top speed", "Agility", "Armour", "Bombs" };
            for (int i = 0; i < 4; i++)
            {
                statFill[i].anchorMin = Vector2.zero;
                statFill[i].anchorMax = new Vector2(Mathf.Clamp01(fills[i]), 1);
                statValue[i].text = values[i];
                statLabel[i].text = stat[i];   // reset when Field Cannon has swapped the labels
            }
            if (preview != null)
            {
                if (selRole == PlayerRole.Gunner) preview.ShowCannon(selTeam);
                else if (selRole == PlayerRole.Soldier) preview.ShowSoldier(selTeam, SoldierClasses.Chosen);
                else preview.Show(def, def.skin);
            }
            if (selRole == PlayerRole.Gunner)
            {
                planeTitle.text = "<color=#" + teamHex + ">Field Cannon</color>  <size=24><color=#C8A04A>" + TeamInfo.Name(selTeam) + "</color></size>";
                planeBlurb.text = "Aim with mouse, keys or stick; fire to send a shell over the lines. The camera rides your shell to its impact.";
                string[] stats = { "1700 m", "4 s", "90", "26 m" };
                float[] cfill = { 1f, 0.6f, Mathf.InverseLerp(50f, 140f, 90f), 0.5f };
                string[] cstat = { "Reach", "Rate of fire", "Armour", "Blast" };
                for (int i = 0; i < 4; i++)
                {
                    statFill[i].anchorMax = new Vector2(Mathf.Clamp01(cfill[i]), 1);
                    statValue[i].text = stats[i];
                    statLabel[i].text = cstat[i];
                }
            }
            else if (selRole == PlayerRole.Soldier)
            {
                var c = SoldierClasses.Of(SoldierClasses.Chosen);
                planeTitle.text = "<color=#" + teamHex + ">" + c.name.Substring(0, 1) + c.name.Substring(1).ToLowerInvariant() + "</color>  <size=24><color=#C8A04A>" + TeamInfo.Name(selTeam) + "  -  " + c.gunName.ToLowerInvariant() + "</color></size>";
                planeBlurb.text = c.blurb + " Unlimited ammo.";
                string[] stats = { Mathf.RoundToInt(c.health) + "", c.sprint.ToString("0.0") + " m/s", Mathf.RoundToInt(c.fireRate * c.damage) + " / s", Mathf.RoundToInt(c.armour * 100) + "%" };
                float[] cfill = { c.health / 160f, c.sprint / 10f, c.fireRate * c.damage / 70f, c.armour };
                string[] cstat = { "Health", "Sprint", "Firepower", "Vs armour" };
                for (int i = 0; i < 4; i++)
                {
                    statFill[i].anchorMax = new Vector2(Mathf.Clamp01(cfill[i]), 1);
                    statValue[i].text = stats[i];
                    statLabel[i].text = cstat[i];
                }
            }
            RefreshMode();
        }

        static string Bar(float v, float lo, float hi)
        {
            int pips = Mathf.Clamp(Mathf.RoundToInt(Mathf.InverseLerp(lo, hi, v) * 8f) + 1, 1, 9);
            return "<color=#C8A04A>" + new string('|', pips) + "</color><color=#555>" + new string('|', 9 - pips) + "</color>";
        }

        void RefreshPlayers()
        {
            if (playersText == null || NetSession.I == null || NetSession.I.Mode == NetMode.Offline) return;
            var sb = new StringBuilder();
            sb.AppendLine("<b>PILOTS</b>\n");
            foreach (var lp in NetSession.I.GetLobbyPlayers())
            {
                string hex = ColorUtility.ToHtmlStringRGB(lp.spectate ? Color.gray : WWTheme.TeamColor((Team)lp.team));
                sb.AppendLine("<color=#" + hex + ">" + lp.name + "</color>" + (lp.host ? "  <size=20>(host)</size>" : "")
                              + (lp.spectate ? "  <size=20>watching</size>" : lp.role == 1 ? "  <size=20>gunner</size>" : lp.role == 2 ? "  <size=20>infantry</size>" : ""));
            }
            playersText.text = sb.ToString();
        }

        void OnStart()
        {
            NetMode net = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            var mm = MatchManager.I;

            if (net == NetMode.Offline)
            {
                selectRoot.SetActive(false);
                mm.StartMatch(selTeam, selPlane, selRole);
                return;
            }

            if (mm.State == MatchState.Lobby)
            {
                // host decides when the battle begins
                if (net == NetMode.Host) NetSession.I.HostStartMatch();
                else if (net == NetMode.Client && NetSession.I.ServerIsDedicated)
                {  // cloud lobby: the server runs rounds, so you wait for the next one
                    selSpectate = false;
                    waitingIn = true;
                    PushChoice();
                    NetSession.I.EnterBattle();
                }
            }
            else
            {
                NetSession.I.SetLobbyChoice(selTeam, selPlane, false, selRole);
                NetSession.I.EnterBattle();
                pickOpen = false;     // back to flying
            }
        }

        /// <summary>For the demo director: open the pick panel with a given role and team, show the
        /// team's plane roster, and start. Everything goes through the same code paths a player uses.</summary>
        public void DemoOpenSelect(PlayerRole role, Team team, GameMode mode = GameMode.Classic)
        {
            MatchRules.Mode = mode;
            titleRoot.SetActive(false);
            selRole = role; selTeam = team;
            OpenSelect(false);
            selTeam = team;
            RebuildPlanes();
            RefreshRole();
        }
        public void DemoPickPlane(int i) { selPlane = i; selTouched = true; RefreshSelection(); }
        public void DemoPickClass(int i) { SoldierClasses.Chosen = (SoldierClass)i; RefreshSelection(); }
        public void DemoStart() { OnStart(); }

        void OnSelectBack()
        {
            NetMode net = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            if (net == NetMode.Offline) { selectRoot.SetActive(false); titleRoot.SetActive(true); return; }
            if (MatchManager.I.State == MatchState.Playing) { pickOpen = false; return; }  // keep watching
            MatchManager.I.BackToMenu();
        }

        // ================= HUD =================
        void BuildHud()
        {
            hudRoot = WWTheme.Fill(canvas.transform, "HUD").gameObject;

            var scoreBox = WWTheme.Box(hudRoot.transform, "ScoreBar", new Vector2(0.5f, 1), new Vector2(0, -14), new Vector2(900, 64));
            WWTheme.Backing(scoreBox, WWTheme.Panel);
            scoreBar = WWTheme.Label(scoreBox, "", 34, WWTheme.Parchment, TextAlignmentOptions.Center);

            flightPanel = WWTheme.Box(hudRoot.transform, "Flight", new Vector2(0, 0), new Vector2(30, 30), new Vector2(460, 190));
            WWTheme.Backing(flightPanel, WWTheme.Panel);
            var fp = WWTheme.Rect(flightPanel, "Pad", Vector2.zero, Vector2.one, new Vector2(18, 10), new Vector2(-18, -10));
            flightText = WWTheme.Label(fp, "", 30, WWTheme.Parchment, TextAlignmentOptions.Left);

            var feedBox = WWTheme.Box(hudRoot.transform, "Feed", new Vector2(0, 1), new Vector2(30, -30), new Vector2(760, 240));
            feedText = WWTheme.Label(feedBox, "", 28, WWTheme.Parchment, TextAlignmentOptions.TopLeft);

            var centre = WWTheme.Box(hudRoot.transform, "Centre", new Vector2(0.5f, 0.5f), new Vector2(0, 160), new Vector2(1200, 160));
            centreText = WWTheme.Label(centre, "", 60, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);

            // input cheat sheet: small and out of the way at the bottom
            var hintBox = WWTheme.Box(hudRoot.transform, "Hint", new Vector2(0f, 0), new Vector2(510, 12), new Vector2(1020, 36));
            hintText = WWTheme.Label(hintBox, FlyHint, 20, WWTheme.ParchmentDark, TextAlignmentOptions.Center);

            // spectator HUD: shown while spectating so you can see how to get back in
            var specBox = WWTheme.Box(hudRoot.transform, "Spec", new Vector2(0.5f, 1), new Vector2(0, -112), new Vector2(1700, 110));
            specBack = WWTheme.Box(specBox, "Back", new Vector2(0.5f, 1), new Vector2(0, 8), new Vector2(1200, 96));
            WWTheme.Backing(specBack, new Color(0.04f, 0.05f, 0.07f, 0.72f)).raycastTarget = false;
            specText = WWTheme.Label(specBox, "", 34, new Color(1f, 0.87f, 0.25f), TextAlignmentOptions.Top, FontStyles.Bold);
            // name and hull readout: a second plate under the key strip, shown only while following someone
            var followBox = WWTheme.Box(hudRoot.transform, "Follow", new Vector2(0.5f, 1), new Vector2(0, -232), new Vector2(1700, 110));
            followBack = WWTheme.Box(followBox, "Back", new Vector2(0.5f, 1), new Vector2(0, 8), new Vector2(1400, 104));
            WWTheme.Backing(followBack, new Color(0.04f, 0.05f, 0.07f, 0.72f)).raycastTarget = false;
            followText = WWTheme.Label(followBox, "", 40, new Color(1f, 0.87f, 0.25f), TextAlignmentOptions.Top, FontStyles.Bold);
            // a black outline keeps the text readable over sky and ground
            foreach (var outlined in new[] { specText, followText })
            {
                outlined.outlineWidth = 0.22f;
                outlined.outlineColor = new Color32(0, 0, 0, 255);
            }
            popupText = WWTheme.Label(WWTheme.Box(hudRoot.transform, "Popup", new Vector2(0.5f, 0.5f), new Vector2(0, -190), new Vector2(900, 70)),
                                      "", 46, new Color(1f, 0.86f, 0.35f), TextAlignmentOptions.Center, FontStyles.Bold);

            // gun crosshair with target cue — red when an enemy is inside the line of fire
            crosshair = WWTheme.Box(hudRoot.transform, "Cross", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(34, 34));
            (string Name, Vector2 Size, Vector2 Off)[] ticks =
            {
                ("h", new Vector2(14, 2), new Vector2(-12, 0)),
                ("h2", new Vector2(14, 2), new Vector2(12, 0)),
                ("v", new Vector2(2, 14), new Vector2(0, 12)),
                ("v2", new Vector2(2, 14), new Vector2(0, -12)),
            };
            foreach (var t in ticks)
            {
                var r = WWTheme.Box(crosshair, t.Name, new Vector2(0.5f, 0.5f), t.Off, t.Size);
                crossImgs.Add(WWTheme.Backing(r, new Color(1f, 0.93f, 0.60f, 0.9f)));
            }
            WorldMarkers.Build(hudRoot.transform);
            MinimapUI.Build(hudRoot.transform);
        }

        void BuildPause()
        {
            pauseRoot = WWTheme.Img(canvas.transform, "Pause", new Color(0.04f, 0.03f, 0.02f, 0.75f)).gameObject;
            var win = WWTheme.Box(pauseRoot.transform, "Window", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(780, 800));
            pauseWindow = win;
            WWTheme.Backing(win, new Color(0.10f, 0.08f, 0.05f, 0.97f));
            var outline = win.gameObject.AddComponent<Outline>(); outline.effectColor = WWTheme.Brass; outline.effectDistance = new Vector2(4, -4);
            WWTheme.Label(WWTheme.Box(win, "Title", new Vector2(0.5f, 1), new Vector2(0, -22), new Vector2(700, 80)),
                          "WW FLYERS", 62, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
            enterGameBtn = WWTheme.MakeButton(WWTheme.Box(win, "Enter", new Vector2(0.5f, 1), new Vector2(0, -130), new Vector2(580, 92)),
                                              "ENTER GAME", 42, EnterGameFromPause, new Color(0.82f, 0.70f, 0.30f));
            // two buttons side by side: leave the game or spectate
            pauseLeaveBtn = WWTheme.MakeButton(WWTheme.Box(win, "Leave", new Vector2(0.5f, 1), new Vector2(-150, -240), new Vector2(270, 62)),
                                               "LEAVE GAME", 28, () => AskQuit(leave: true));
            pauseSpecBtn = WWTheme.MakeButton(WWTheme.Box(win, "Spec", new Vector2(0.5f, 1), new Vector2(150, -240), new Vector2(270, 62)),
                                              "SPECTATE", 28, () => { ClosePause(); SetSpectate(true); });
            quitPauseBtn = WWTheme.MakeButton(WWTheme.Box(win, "Quit", new Vector2(0.5f, 1), new Vector2(0, -318), new Vector2(330, 52)),
                                              "QUIT TO DESKTOP", 24, () => AskQuit());
            pauseHint = WWTheme.Label(WWTheme.Box(win, "Hint", new Vector2(0.5f, 1), new Vector2(0, -382), new Vector2(720, 36)),
                                      "You are spectating - click ENTER GAME to play, or ESC to keep watching",
                                      22, new Color(0.78f, 0.80f, 0.86f));
            Tips.Attach(WWTheme.MakeButton(WWTheme.Box(win, "SettingsBtn", new Vector2(0.5f, 1), new Vector2(0, -440), new Vector2(480, 62)),
                        "SOUND / CONTROLLER SETTINGS", 26, () => settings.Open(() => WWTheme.SetText(dispPauseBtn, DisplayMode.Label()))).gameObject,
                        "SOUND / CONTROLLER SETTINGS");

            MakeCheck(win, new Vector2(-185, -550), "SHOW PLAYER NAMES", () => WorldMarkers.ShowNames, v => WorldMarkers.ShowNames = v);
            MakeCheck(win, new Vector2(185, -550), "INVERT DIVE / CLIMB", () => PlaneInput.InvertPitch, v => PlaneInput.InvertPitch = v);
            ffCheckObj = MakeCheck(win, new Vector2(-185, -598), "FRIENDLY FIRE", () => MatchRules.FriendlyFire, v => { MatchRules.FriendlyFire = v; MatchRules.SavePreferences(); RefreshFFTexts(); });
            MakeCheck(win, new Vector2(185, -598), "HIT-POINT NUMBERS", () => DamageNumbers.Show, v => DamageNumbers.Show = v);

            // display mode toggle
            dispPauseBtn = WWTheme.MakeButton(WWTheme.Box(win, "Disp", new Vector2(0.5f, 1), new Vector2(0, -664), new Vector2(380, 50)),
                                              DisplayMode.Label(), 22, () => { DisplayMode.Toggle(); WWTheme.SetText(dispPauseBtn, DisplayMode.Label()); });
            WWTheme.Label(WWTheme.Box(win, "HelpHint", new Vector2(0.5f, 1), new Vector2(0, -736), new Vector2(720, 30)),
                          "H  all keys and rules", 20, WWTheme.ParchmentDark);
        }

        GameObject MakeCheck(RectTransform parent, Vector2 pos, string label, System.Func<bool> get, System.Action<bool> set)
        {
            var row = WWTheme.Box(parent, "Check", new Vector2(0.5f, 1), pos, new Vector2(340, 40));
            row.pivot = new Vector2(0.5f, 1);
            var rowBg = WWTheme.Backing(row, new Color(0, 0, 0, 0.01f));
            var btn = row.gameObject.AddComponent<Button>();
            btn.targetGraphic = rowBg;
            btn.transition = Selectable.Transition.None;

            System.Action refresh;
            var box = WWTheme.Box(row, "Box", new Vector2(0f, 0.5f), new Vector2(6, 0), new Vector2(26, 26));
            box.pivot = new Vector2(0f, 0.5f);
            WWTheme.Backing(box, new Color(0.15f, 0.15f, 0.17f, 0.95f)).raycastTarget = false;
            var boxOutline = box.gameObject.AddComponent<Outline>();
            boxOutline.effectColor = WWTheme.Brass;
            boxOutline.effectDistance = new Vector2(1.5f, -1.5f);
            var tick = WWTheme.Box(box, "Tick", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(16, 16));
            WWTheme.Backing(tick, new Color(0.85f, 0.42f, 0.12f)).raycastTarget = false;
            WWTheme.Label(WWTheme.Rect(row, "Lbl", Vector2.zero, Vector2.one,
                                       new Vector2(42, 0), Vector2.zero), label, 24, new Color(0.85f, 0.88f, 0.94f), TextAlignmentOptions.Left);
            Tips.Attach(row.gameObject, label);

            refresh = () => tick.gameObject.SetActive(get());
            btn.onClick.AddListener(() => { set(!get()); foreach (var r in pauseChecks) r(); });
            pauseChecks.Add(refresh);
            refresh();
            return row.gameObject;
        }

        void EnterGameFromPause()
        {
            var mm = MatchManager.I;
            NetMode nm = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            ClosePause();
            if (mm == null || !mm.IsSpectating) return;
            if (nm == NetMode.Offline) SetSpectate(false);
            else pickOpen = true;   // open plane selection again
        }

        void RefreshChecks()
        {
            foreach (var act in pauseChecks) act();
        }

        int escapeConsumedFrame = -1;

        void HandleMenuEscape(MatchManager mm)
        {
            var kb = Keyboard.current;
            if (!((kb != null && kb.escapeKey.wasPressedThisFrame) || Controls.Pressed(Act.Menu))
                || escapeConsumedFrame == Time.frameCount) return;
            if ((mm.State == MatchState.Playing || mm.State == MatchState.Ended) && !selectRoot.activeSelf) return;
            if (ChatBox.IsComposing || ChatBox.EscapeConsumedFrame == Time.frameCount
                || HelpCard.IsOpen || HelpCard.EscapeConsumedFrame == Time.frameCount) return;
            var focus = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            var typing = focus != null ? focus.GetComponent<TMP_InputField>() : null;
            if (typing != null && typing.isFocused) return;

            if (PauseOpen) { ClosePause(); return; }
            OpenMenuOptions(mm);
        }

        void OpenMenuOptions(MatchManager mm)
        {
            menuPause = true; PauseOpen = true; pauseRoot.SetActive(true); RefreshChecks();
            NetMode nm = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            bool inBattle = nm != NetMode.Offline || selectRoot.activeSelf;
            // same options as pause, but this choice does NOT pause and the leave button only returns to the menu
            enterGameBtn.gameObject.SetActive(true);
            enterGameBtn.interactable = true;
            WWTheme.SetText(enterGameBtn, "BACK");
            WWTheme.SetButtonColor(enterGameBtn, new Color(0.82f, 0.70f, 0.30f));
            pauseSpecBtn.gameObject.SetActive(false);
            pauseHint.gameObject.SetActive(false);
            pauseLeaveBtn.gameObject.SetActive(inBattle);
            var leaveRow = (RectTransform)pauseLeaveBtn.transform.parent;
            leaveRow.anchoredPosition = new Vector2(0, leaveRow.anchoredPosition.y);
            ffCheckObj.SetActive(nm == NetMode.Offline || nm == NetMode.Host);
        }

        void OpenPause()
        {
            var mm = MatchManager.I;
            if (mm == null || (mm.State != MatchState.Playing && mm.State != MatchState.Ended)) return;
            menuPause = false; PauseOpen = true;
            pauseRoot.SetActive(true);
            RefreshChecks();
            enterGameBtn.gameObject.SetActive(true);

            bool spectating = mm.IsSpectating;
            bool battle = mm.State == MatchState.Playing;
            NetMode nm = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            bool playing = battle && !spectating;
            enterGameBtn.interactable = battle;
            WWTheme.SetText(enterGameBtn, playing ? "RESUME" : "ENTER GAME");
            WWTheme.SetButtonColor(enterGameBtn, battle ? new Color(0.82f, 0.70f, 0.30f) : new Color(0.42f, 0.38f, 0.30f, 0.9f));
            pauseSpecBtn.gameObject.SetActive(!spectating && battle);
            pauseLeaveBtn.gameObject.SetActive(true);
            // centre the leave button while it is the only one in its row
            var leaveRow = (RectTransform)pauseLeaveBtn.transform.parent;
            leaveRow.anchoredPosition = new Vector2(spectating || !battle ? 0f : -150f, leaveRow.anchoredPosition.y);
            pauseHint.gameObject.SetActive(spectating && battle);
            ffCheckObj.SetActive(nm == NetMode.Offline || nm == NetMode.Host);

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            if (nm == NetMode.Offline) Time.timeScale = 0f;   // online matches keep running
        }

        void ClosePause()
        {
            PauseOpen = false; menuPause = false; pauseRoot.SetActive(false);
            Time.timeScale = 1f;
            var mm = MatchManager.I;
            if (mm != null && mm.PlayerControlled) { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }
        }

        void ToggleInvert() { PlaneInput.InvertPitch = !PlaneInput.InvertPitch; RefreshFFTexts(); }

        void ToggleFriendlyFire() { MatchRules.FriendlyFire = !MatchRules.FriendlyFire; MatchRules.SavePreferences(); RefreshFFTexts(); }

        void RefreshFFTexts()
        {
            string label = "FRIENDLY FIRE: " + (MatchRules.FriendlyFire ? "ON" : "OFF");
            if (ffHostBtn != null) WWTheme.SetText(ffHostBtn, label);
            if (ffSelBtn != null) WWTheme.SetText(ffSelBtn, label);
            string inv = (PlaneInput.InvertPitch ? "[X]" : "[  ]") + " INVERT DIVE / CLIMB";
            if (invSelBtn != null) WWTheme.SetText(invSelBtn, inv);
            foreach (var r in pauseChecks) r();
        }

        void SetSpectate(bool on)
        {
            var mm = MatchManager.I;
            NetMode net = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;
            if (mm.Local == null || mm.State != MatchState.Playing) return;
            if (net == NetMode.Client)
            {
                if (on)
                {
                    mm.ClientLeaveBattle();
                    mm.Local.spectate = true;
                    NetSession.I.SetLobbyChoice(mm.Local.team, mm.Local.planeIdx, true, mm.Local.role);
                }
                else { NetSession.I.SetLobbyChoice(mm.Local.team, mm.Local.planeIdx, false, mm.Local.role); NetSession.I.EnterBattle(); }
            }
            else { mm.SetLocalSpectate(on); if (net == NetMode.Host) NetSession.I.PushLobby(); }
        }

        // ================= scoreboard =================
        TextMeshProUGUI[] sbHead = new TextMeshProUGUI[2];
        TextMeshProUGUI[] sbName = new TextMeshProUGUI[2], sbKills = new TextMeshProUGUI[2],
                          sbGround = new TextMeshProUGUI[2], sbDeaths = new TextMeshProUGUI[2], sbScore = new TextMeshProUGUI[2];

        void BuildScoreboard()
        {
            scoreRoot = WWTheme.Box(canvas.transform, "Scoreboard", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1560, 840)).gameObject;
            var r = (RectTransform)scoreRoot.transform;
            WWTheme.Backing(r, new Color(0.10f, 0.08f, 0.05f, 0.95f));
            var outline = scoreRoot.AddComponent<Outline>(); outline.effectColor = WWTheme.Brass; outline.effectDistance = new Vector2(4, -4);

            sbTitle = WWTheme.Label(WWTheme.Box(r, "T", new Vector2(0.5f, 1), new Vector2(0, -14), new Vector2(1500, 70)),
                                    "SCOREBOARD", 50, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);

            for (int t = 0; t < 2; t++)
            {
                var panel = WWTheme.Box(r, "Team" + t, new Vector2(0, 1), new Vector2(30 + t * 760, -100), new Vector2(740, 640));
                WWTheme.Backing(panel, new Color(0f, 0f, 0f, 0.28f));
                sbHead[t] = WWTheme.Label(WWTheme.Box(panel, "H", new Vector2(0, 1), new Vector2(18, -8), new Vector2(704, 54)),
                                          "", 38, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
                float[] cx = { 18, 330, 420, 530, 620 };
                float[] cw = { 300, 80, 100, 90, 102 };
                string[] cols = { "PILOT", "KILLS", "ON FOOT", "DEATHS", "SCORE" };
                for (int i = 0; i < 5; i++)
                {
                    WWTheme.Label(WWTheme.Box(panel, "CH" + i, new Vector2(0, 1), new Vector2(cx[i], -66), new Vector2(cw[i], 30)),
                                  cols[i], 20, WWTheme.Brass, i == 0 ? TextAlignmentOptions.Left : TextAlignmentOptions.Right, FontStyles.Bold);
                    var column = WWTheme.Label(WWTheme.Box(panel, "C" + i, new Vector2(0, 1), new Vector2(cx[i], -100), new Vector2(cw[i], 520)),
                                               "", 30, WWTheme.Parchment, i == 0 ? TextAlignmentOptions.TopLeft : TextAlignmentOptions.TopRight);
                    column.richText = true; column.enableWordWrapping = false; column.overflowMode = TextOverflowModes.Truncate; column.lineSpacing = 8f;
                    if (i == 0) sbName[t] = column; else if (i == 1) sbKills[t] = column; else if (i == 2) sbGround[t] = column;
                    else if (i == 3) sbDeaths[t] = column; else sbScore[t] = column;
                }
            }

            sbFoot = WWTheme.Label(WWTheme.Box(r, "Foot", new Vector2(0.5f, 0), new Vector2(0, 14), new Vector2(1500, 70)),
                                   "", 24, WWTheme.Brass, TextAlignmentOptions.Center);
            scoreText = sbTitle;
        }

        // ================= end screen =================
        void BuildEnd()
        {
            endRoot = WWTheme.Fill(canvas.transform, "End").gameObject;
            // backing plate behind the result text; it has no buttons, so clicks fall through it
            var plate = WWTheme.Box(endRoot.transform, "T", new Vector2(0.5f, 1), new Vector2(0, -96), new Vector2(1100, 290));
            WWTheme.Backing(plate, new Color(0.05f, 0.04f, 0.03f, 0.62f)).raycastTarget = false;
            endText = WWTheme.Label(plate, "", 40, WWTheme.Parchment, TextAlignmentOptions.Center);
            WWTheme.MakeButton(WWTheme.Box(endRoot.transform, "Menu", new Vector2(0.5f, 0f), new Vector2(0, 50), new Vector2(420, 80)),
                               "BACK TO MENU", 38, () => MatchManager.I.BackToMenu(), new Color(0.82f, 0.70f, 0.30f));
        }


        void UpdateControllerText()
        {
            bool show = hudRoot != null && !hudRoot.activeSelf;
            controllerText.gameObject.SetActive(show);
            // over the title menu it sits above the version line
            ((RectTransform)controllerText.transform.parent).anchoredPosition = new Vector2(20,
                (titleRoot != null && titleRoot.activeInHierarchy) ? 56f : 8f);
            if (Time.unscaledTime < padTextAt) return;
            padTextAt = Time.unscaledTime + 0.5f;
            var names = new System.Collections.Generic.List<string>();
            foreach (var d in InputSystem.devices)
                if (d is Gamepad || d is Joystick) names.Add(d.displayName + (d is Gamepad ? "" : " (joystick)"));
            controllerText.text = names.Count > 0
                ? "Controller: " + string.Join(", ", names) + "   -   fly with the left stick, Start = menu"
                  + (PadInput.LastPressed.Length > 0 ? "\nLast button pressed: " + PadInput.LastPressed : "\nPress any button on the controller to see its name here")
                : "No controller detected. Xbox, PlayStation, Switch Pro and most USB pads work: plug in, then move a stick or press a button.";
        }

        // Keeps every menu reachable with a gamepad alone: when nothing usable is selected, select the
        // first interactable button of the topmost open panel.
        void EnsureUiSelection()
        {
            var es = EventSystem.current;
            if (es == null || !PadInput.Present) return;
            GameObject cur = es.currentSelectedGameObject;
            if (quitRoot != null && quitRoot.activeSelf && cur != null && !cur.transform.IsChildOf(quitRoot.transform))
                cur = null;   // still inside a panel the quit prompt now covers
            if (cur != null && cur.activeInHierarchy) return;
            foreach (var panel in new[] { quitRoot, settings.Root, pauseRoot, endRoot, connectingRoot,
                                          selectRoot, hostRoot, joinRoot, titleRoot })
            {
                if (panel == null || !panel.activeSelf) continue;
                foreach (var b in panel.GetComponentsInChildren<Button>())
                    if (b.interactable && b.gameObject.activeInHierarchy)
                    { es.SetSelectedGameObject(b.gameObject); return; }
            }
        }

        // ================= quit confirmation =================

        void BuildOrders()
        {
            orderRoot = WWTheme.Box(canvas.transform, "Orders", new Vector2(0.5f, 0f), new Vector2(0, 150), new Vector2(560, 470)).gameObject;
            WWTheme.Backing((RectTransform)orderRoot.transform, new Color(0.08f, 0.06f, 0.04f, 0.88f));
            var o = orderRoot.AddComponent<Outline>(); o.effectColor = WWTheme.Brass; o.effectDistance = new Vector2(3, -3);
            orderText = WWTheme.Label(orderRoot.transform, "", 30, WWTheme.Parchment, TextAlignmentOptions.Left);
            orderText.margin = new Vector4(30, 18, 20, 12);
            orderRoot.SetActive(false);
        }

        void BuildQuitConfirm()
        {
            quitRoot = WWTheme.Fill(canvas.transform, "QuitConfirm").gameObject;
            WWTheme.Backing((RectTransform)quitRoot.transform, new Color(0f, 0f, 0f, 0.6f));
            var win = WWTheme.Box(quitRoot.transform, "Window", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(760, 330));
            WWTheme.Backing(win, new Color(0.08f, 0.06f, 0.04f, 0.97f));
            var outline = win.gameObject.AddComponent<Outline>(); outline.effectColor = WWTheme.Brass; outline.effectDistance = new Vector2(3, -3);
            quitTitle = WWTheme.Label(WWTheme.Box(win, "Title", new Vector2(0.5f, 1), new Vector2(0, -70), new Vector2(700, 90)),
                                      "QUIT TO DESKTOP?", 56, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
            quitYes = WWTheme.MakeButton(WWTheme.Box(win, "Yes", new Vector2(0.5f, 0f), new Vector2(-165, 70), new Vector2(290, 80)),
                                         "YES, QUIT", 34, ConfirmQuit, new Color(0.82f, 0.70f, 0.30f));
            quitNo = WWTheme.MakeButton(WWTheme.Box(win, "No", new Vector2(0.5f, 0f), new Vector2(165, 70), new Vector2(290, 80)),
                                        "KEEP PLAYING", 34, CloseQuit);
            // no automatic navigation: HandleQuitConfirm moves between the two buttons
            foreach (var b in new[] { quitYes, quitNo })
            {
                var nav = b.navigation; nav.mode = Navigation.Mode.None; b.navigation = nav;
            }
            quitRoot.SetActive(false);
        }

        static void QuitGame()
        {
            Application.Quit();
            // in the editor, stop play mode
            #if UNITY_EDITOR
            UnityEditor.EditorApplication.isPlaying = false;
            #endif
        }

        // wording for the panel: unset quits to the desktop, the pause menu variant leaves the game instead
        void AskQuit(bool leave = false)
        {
            leaving = leave;
            if (quitTitle != null) quitTitle.text = leave ? "LEAVE THIS GAME?" : "QUIT TO DESKTOP?";
            if (quitYes != null) WWTheme.SetText(quitYes, leave ? "YES, LEAVE" : "YES, QUIT");
            quitRoot.SetActive(true);
            quitRoot.transform.SetAsLastSibling();
            quitSideHeld = true;   // ignore whatever stick position opened us
            var es = EventSystem.current;
            if (es != null)
            {
                // Keep where the pilot was, provided they were not already on this panel's buttons
                if (es.currentSelectedGameObject != null
                    && !es.currentSelectedGameObject.transform.IsChildOf(quitRoot.transform))
                    quitCameFrom = es.currentSelectedGameObject;
                if (quitYes != null) es.SetSelectedGameObject(quitYes.gameObject);
            }
        }

        void CloseQuit()
        {
            quitRoot.SetActive(false);
            // put the selection back where it came from, so a pad keeps something to move from
            var es = EventSystem.current;
            if (es != null)
                es.SetSelectedGameObject(quitCameFrom != null && quitCameFrom.activeInHierarchy ? quitCameFrom : null);
            quitCameFrom = null;
        }

        void ConfirmQuit()
        {
            if (!leaving) { QuitGame(); return; }
            quitRoot.SetActive(false);
            ClosePause();
            MatchManager.I.BackToMenu();
        }

        void HandleQuitConfirm()
        {
            if (quitRoot == null || !quitRoot.activeSelf) return;
            var kb = Keyboard.current;
            if (kb != null && kb.yKey.wasPressedThisFrame) { ConfirmQuit(); return; }
            if ((kb != null && (kb.nKey.wasPressedThisFrame || kb.escapeKey.wasPressedThisFrame)) || Controls.Pressed(Act.Back))
            {
                CloseQuit();
                // ESC belongs to this panel, not to the pause menu behind it: close only this and
                // do not let the same press close the pause as well
                escapeConsumedFrame = Time.frameCount;
                return;
            }
            // stick or d-pad across to move between the two buttons
            float side = PadInput.Stick().x + PadInput.Dpad().x;
            if (kb != null) side += (kb.rightArrowKey.isPressed ? 1f : 0f) - (kb.leftArrowKey.isPressed ? 1f : 0f);
            bool over = Mathf.Abs(side) > 0.5f;
            var es = EventSystem.current;
            if (over && !quitSideHeld && es != null && quitYes != null && quitNo != null)
                es.SetSelectedGameObject(es.currentSelectedGameObject == quitYes.gameObject ? quitNo.gameObject : quitYes.gameObject);
            quitSideHeld = over;
        }

        int hatX, hatY;

        // d-pad menu navigation for joysticks that are not gamepads: one move per press of the hat
        void HatNavigate()
        {
            if (Gamepad.current != null || Joystick.current == null) return;
            var h = PadInput.Dpad(); int x = h.x > 0.5f ? 1 : h.x < -0.5f ? -1 : 0, y = h.y > 0.5f ? 1 : h.y < -0.5f ? -1 : 0;
            bool edge = (x != 0 && x != hatX) || (y != 0 && y != hatY);
            hatX = x; hatY = y;
            var es = EventSystem.current; var cur = es != null ? es.currentSelectedGameObject : null;
            if (!edge || !ScreenCovered || PadInput.Listening || cur == null || !cur.activeInHierarchy) return;
            var data = new AxisEventData(es) { moveVector = new Vector2(x, y) };
            data.moveDir = x > 0 ? MoveDirection.Right : x < 0 ? MoveDirection.Left
                         : y > 0 ? MoveDirection.Up : MoveDirection.Down;
            ExecuteEvents.Execute(cur, data, ExecuteEvents.moveHandler);
        }


        public static bool ChatOpen => ChatBox.IsComposing;

        /// <summary>True while a menu page (title, host, join, connecting) is up.</summary>
        public static bool MenuUp { get; private set; }

        /// <summary>True while the player's attention is not on flying: the menus above, plus the
        /// pick screen, pause, settings and quit panels.</summary>
        public static bool ScreenCovered { get; private set; }

        // ================= live vote to skip a round =================
        GameObject voteRoot;
        TextMeshProUGUI voteText;
        int myBallot;

        // ================= live count to the next battle =================
        int lastCount = -1;

        AudioSource voiceSrc;
        AudioClip[] countClips;

        void CountdownVoice(MatchManager mm)
        {
            float left = mm.NextBattleIn;
            if (mm.State != MatchState.Ended || left < 0f) { lastCount = -1; return; }
            int count = Mathf.CeilToInt(left);
            if (count == lastCount || count > 3) return;
            lastCount = count;
            if (voiceSrc == null)
            {
                voiceSrc = gameObject.AddComponent<AudioSource>();
                voiceSrc.spatialBlend = 0f;            // the announcer is in your headphones, not in the cockpit
                voiceSrc.playOnAwake = false;
            }
            if (countClips == null)
                countClips = new[] { Resources.Load<AudioClip>("Voice/CountGo"), Resources.Load<AudioClip>("Voice/Count1"),
                                     Resources.Load<AudioClip>("Voice/Count2"), Resources.Load<AudioClip>("Voice/Count3") };
            var clip = countClips[Mathf.Clamp(count, 0, 3)];
            if (clip != null) voiceSrc.PlayOneShot(clip, 1f);
        }

        void BuildVote()
        {
            voteRoot = WWTheme.Box(canvas.transform, "Vote", new Vector2(0.5f, 0.5f), new Vector2(0, 90), new Vector2(980, 470)).gameObject;
            WWTheme.Backing((RectTransform)voteRoot.transform, new Color(0.08f, 0.06f, 0.04f, 0.92f));
            var o = voteRoot.AddComponent<Outline>(); o.effectColor = WWTheme.Brass; o.effectDistance = new Vector2(3, -3);
            voteText = WWTheme.Label(voteRoot.transform, "", 30, WWTheme.Parchment, TextAlignmentOptions.Center);
            voteText.margin = new Vector4(30, 18, 30, 12);
            voteText.richText = true;
            voteRoot.SetActive(false);
        }

        void HandleVote(MatchManager mm)
        {
            if (!mm.VoteActive) myBallot = 0;
            bool can = mm.CanVote && mm.Local != null && !selectRoot.activeSelf && !PauseOpen && !ChatOpen && !settings.IsOpen;
            voteRoot.SetActive(mm.VoteActive && mm.State == MatchState.Playing && !PauseOpen);
            if (voteRoot.activeSelf)
                voteText.text = "<size=44><b>SKIP TO THE NEXT ROUND?</b></size>\n<size=26>" + mm.VoteCaller + " called a vote</size>\n\n"
                    + "<size=24><color=#C8A04A>UP NEXT</color></size>\n<size=36><b>" + MatchRules.RoundTitle(MatchRules.NextMode, MatchRules.NextEra) + "</b></size>\n<size=22>" + MatchRules.Describe(MatchRules.NextMode, MatchRules.NextEra) + "</size>\n\n"
                    + "<size=32>" + (myBallot == 1 ? "<color=#9FE08A><b>YES</b></color>" : "<b>Y</b>  yes") + "   " + mm.VoteYes + "        "
                    + (myBallot == 2 ? "<color=#E08A7A><b>NO</b></color>" : "<b>N</b>  no") + "   " + mm.VoteNo + "</size>\n"
                    + "<size=22>" + (mm.VoteYes + mm.VoteNo) + " of " + mm.VoteExpected + " voted   -   "
                    + Mathf.CeilToInt(mm.VoteLeft) + " s left   -   most votes wins, a tie keeps playing</size>";

            var kb = Keyboard.current;
            if (kb == null || !can) return;
            if (!mm.VoteActive) { if (kb.vKey.wasPressedThisFrame) mm.RequestVote(0); return; }
            if (kb.yKey.wasPressedThisFrame) { myBallot = 1; mm.RequestVote(1); }
            else if (kb.nKey.wasPressedThisFrame) { myBallot = 2; mm.RequestVote(2); }
        }

        // ================= screenshot of a UI page, then quit =================
        System.Collections.IEnumerator UiShot(string path)
        {
            yield return new WaitForSecondsRealtime(4f);
            ScreenCapture.CaptureScreenshot(path);
            yield return new WaitForSecondsRealtime(1.5f);
            Application.Quit();
        }

        /// <summary>Screens narrower than 16:9 scale the UI by width so nothing runs off the sides;
        /// wider ones scale it by height.</summary>
        void FitScaler()
        {
            var scaler = canvas ? canvas.GetComponent<CanvasScaler>() : null;
            if (scaler != null)
                scaler.matchWidthOrHeight = Screen.width / (float)Mathf.Max(1, Screen.height) < 1.7778f ? 0f : 1f;
        }

        // ================= connection health =================
        // Warn on the HUD when the server has been silent for a while, well before the link times out.
        RectTransform linkBox; TextMeshProUGUI linkText;
        void UpdateLinkWarning()
        {
            bool stale = NetSession.I != null && NetSession.I.Mode == NetMode.Client && NetSession.I.Connected
                      && NetSession.SecondsSinceServer > 2.5f;
            if (stale && linkBox == null)
            {
                linkBox = WWTheme.Box(canvas.transform, "LinkWarning", new Vector2(0.5f, 1f), new Vector2(0, -150), new Vector2(1100, 70));
                WWTheme.Backing(linkBox, new Color(0.45f, 0.06f, 0.04f, 0.93f));
                linkText = WWTheme.Label(linkBox, "", 32, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
            }
            if (linkBox == null) return;
            linkBox.gameObject.SetActive(stale);
            if (stale)
                linkText.text = "NO WORD FROM THE SERVER FOR " + Mathf.FloorToInt(NetSession.SecondsSinceServer) + " s - waiting for it to answer...";
        }

        void Update()
        {
            var mm = MatchManager.I;
            if (mm == null || NetSession.CommandLineServer) return;
            FitScaler();
            EnsureUiSelection();
            UpdateControllerText();
            UpdateLinkWarning();
            if (settings.IsOpen && ((Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame) || Controls.Pressed(Act.Menu)))
                if (!PadInput.Listening) { escapeConsumedFrame = Time.frameCount; settings.Close(); }

            if (Controls.Pressed(Act.Confirm))
            {
                var es = EventSystem.current;
                var focus = es != null ? es.currentSelectedGameObject : null;
                if (focus != null && focus.activeInHierarchy)
                    ExecuteEvents.Execute(focus, new BaseEventData(es), ExecuteEvents.submitHandler);
            }
            HandleOrders(mm);
            HandleQuitConfirm();
            HatNavigate();
            HandleVote(mm);
            HandleMenuEscape(mm);

            var kb = Keyboard.current;
            if (kb != null && (kb.f11Key.wasPressedThisFrame || (kb.enterKey.wasPressedThisFrame && (kb.leftAltKey.isPressed || kb.rightAltKey.isPressed))))
            {
                DisplayMode.Toggle();
                if (dispPauseBtn != null) WWTheme.SetText(dispPauseBtn, DisplayMode.Label());
            }

            MenuUp = titleRoot.activeSelf || hostRoot.activeSelf || joinRoot.activeSelf || connectingRoot.activeSelf;
            ScreenCovered = MenuUp || selectRoot.activeSelf || PauseOpen || settings.IsOpen || (quitRoot != null && quitRoot.activeSelf);

            NetMode net = NetSession.I != null ? NetSession.I.Mode : NetMode.Offline;

            if (connectingRoot.activeSelf)
            {
                if (net == NetMode.Client && NetSession.I.Connected)
                {
                    connectingRoot.SetActive(false);
                    OpenSelect(true);
                }
                else if (Time.time - connectStart > 10f)
                {
                    // no answer: give up and go back to the menu
                    NetSession.I.Stop();
                    MatchManager.I.BackToMenu();
                }
                return;
            }

            // auto-enter battle when connected (test/launch helper)
            if (autoEnter && net == NetMode.Client && NetSession.I.Connected &&
                (mm.State == MatchState.Playing || (mm.State == MatchState.Lobby && NetSession.I.ServerIsDedicated)))
            {
                if (mm.Local != null && !mm.Local.inBattle)
                { autoEnter = false; selTeam = autoTeam; selRole = NetSession.ArgValue("-role") == "infantry" ? PlayerRole.Soldier : PlayerRole.Pilot; selTouched = true; NetSession.I.SetLobbyChoice(selTeam, 0, false, selRole); NetSession.I.EnterBattle(); }
            }
            // test helper: bail out of the plane a few seconds into each flight
            if (autoBail && mm.State == MatchState.Playing && mm.Local != null && mm.Local.inBattle && mm.Local.plane != null && !mm.OnFoot)
            {
                autoBailT += Time.deltaTime;
                if (autoBailT > 4f) { if (mm.BailOut(mm.Local, null)) autoBailT = 0f; }
            }
            else autoBailT = 0f;

            if (mm.State == MatchState.Playing) wasSpectating = mm.IsSpectating;
            else if (mm.State == MatchState.Ended) carrySpectate = wasSpectating;
            else if (mm.State == MatchState.Lobby) carrySpectate = false;

            // plane picker runs during the round too (choice takes effect next round)
            bool picking = net != NetMode.Offline && mm.Local != null &&
                           (mm.State == MatchState.Lobby || (mm.State == MatchState.Playing && pickOpen && !mm.Local.inBattle));
            if (mm.Local != null && mm.Local.inBattle) pickOpen = false;
            bool pickNow = net == NetMode.Offline && selectRoot.activeSelf;
            if (picking != selectRoot.activeSelf && net != NetMode.Offline)
            {
                if (picking) OpenSelect(true); else selectRoot.SetActive(false);
            }
            // keep the pick screen's texts and buttons current
            if (selectRoot.activeSelf && net != NetMode.Offline) UpdateSelectNet(mm, net);
            else if (selectRoot.activeSelf) ApplyEscortToSelect();

            if (preview != null) preview.gameObject.SetActive(selectRoot.activeSelf);

            bool inGame = (mm.State == MatchState.Playing || mm.State == MatchState.Ended);
            if (inGame) { titleRoot.SetActive(false); hostRoot.SetActive(false); joinRoot.SetActive(false); }
            bool showHud = inGame && !selectRoot.activeSelf;
            if (hudRoot.activeSelf != showHud) hudRoot.SetActive(showHud);
            endRoot.SetActive(mm.State == MatchState.Ended);
            CountdownVoice(mm);
            if (mm.State == MatchState.Lobby && !pickNow && net == NetMode.Offline && !hostRoot.activeSelf && !joinRoot.activeSelf && !titleRoot.activeSelf && !selectRoot.activeSelf)
                titleRoot.SetActive(true);

            if (!showHud)
            {
                scoreRoot.SetActive(false);
                if (PauseOpen && !menuPause) ClosePause();   // a host ending the match closes a client's pause panel
                return;
            }

            // scoreboard panel (held)
            // a key typed into chat must not open the panel
            bool boardHeld = Controls.Held(Act.Scoreboard) && !ChatOpen;
            scoreRoot.SetActive(boardHeld && mm.State == MatchState.Playing);
            if (scoreRoot.activeSelf) DrawScoreboard(mm);

            if ((kb != null && kb.escapeKey.wasPressedThisFrame) || Controls.Pressed(Act.Menu))
            {
                // ESC here opens the pause menu, unless this same frame already closed chat,
                // the key sheet or the settings page
                if (escapeConsumedFrame != Time.frameCount)
                {
                var escCam = Camera.main != null ? Camera.main.GetComponent<SpectatorCam>() : null;
                if (!ChatBox.IsComposing && ChatBox.EscapeConsumedFrame != Time.frameCount
                    && !HelpCard.IsOpen && HelpCard.EscapeConsumedFrame != Time.frameCount)
                {
                    if (PauseOpen) ClosePause();
                    // ESC watching another player unfollows them first instead of opening the pause menu
                    else if (mm.IsSpectating && escCam != null && escCam.Following != null) escCam.Unfollow();
                    else OpenPause();
                }
                }
            }

            // top bar
            int sec = Mathf.Max(0, Mathf.CeilToInt(mm.TimeLeft));
            Team view = mm.ViewTeam;
            Team mine = view == Team.Central ? Team.Central : Team.Allies;
            Team them = view == Team.Central ? Team.Allies : Team.Central;
            string yours = TeamInfo.Name(mine).ToUpper(), theirs = TeamInfo.Name(them).ToUpper();
            scoreBar.text = "<color=#" + ColorUtility.ToHtmlStringRGB(WWTheme.Rel(mine, view)) + ">" + yours + " " + mm.TeamScore(mine) + "</color>     "
                          + (sec / 60).ToString("0") + ":" + (sec % 60).ToString("00") + "     "
                          + "<color=#" + ColorUtility.ToHtmlStringRGB(WWTheme.Rel(them, view)) + ">" + mm.TeamScore(them) + " " + theirs + "</color>";
            DrawEscortHud(mm, sec);

            bool spectating = mm.IsSpectating;
            bool grounded = mm.IsGunner || mm.OnFoot || mm.IsInfantry;
            flightPanel.gameObject.SetActive(!spectating && !grounded);
            var cam = Camera.main != null ? Camera.main.GetComponent<SpectatorCam>() : null;
            var followed = spectating && cam != null ? cam.Following : null;
            if (!spectating)
            {
                specText.text = "";
                followText.text = "";
            }
            else
            {
                // top plate: WHERE YOU ARE, the exit, and what the keys do right now
                string where = followed != null
                    ? "SPECTATING  -  press ESC twice, then ENTER GAME to play"
                    : "SPECTATING  -  press ESC, then ENTER GAME to play";
                string view3d = PadInput.Present
                    ? (followed != null ? "Triggers zoom  -  A next player  -  B free camera  -  H all keys"
                                        : "Left stick pan  -  right stick look  -  triggers zoom  -  A follow a player  -  H all keys")
                    : (followed != null ? "Wheel zoom  -  drag to look  -  F next player  -  H all keys"
                                        : "WASD pan  -  wheel zoom  -  drag to look  -  F follow a player  -  H all keys");
                specText.text = where + "\n<size=62%><color=#FFFFFF><b>" + view3d + "</b></color></size>";
                // second plate: the name and hull of whoever the camera is riding on
                if (followed != null)
                {
                    var rec = SpectatorCam.RecordOf(followed);
                    string name = rec != null ? rec.name : followed.displayName.Length > 0 ? followed.displayName : "aircraft";
                    string teamHex = ColorUtility.ToHtmlStringRGB(WWTheme.Rel(followed.team, mm.ViewTeam));
                    int hull = Mathf.Clamp(Mathf.CeilToInt(followed.Health / Mathf.Max(1f, followed.maxHealth) * 100f), 0, 100);
                    string stats = rec != null ? rec.score + " pts  -  " + rec.kills + " kills  -  " + rec.deaths + " deaths" : "";
                    followText.text = "FOLLOWING: <color=#" + teamHex + ">" + name + "</color>  "
                                      + stats + "  -  hull " + hull + "%\n<size=70%><color=#FFFFFF>[drag] look   [F] next   [ESC] free look</color></size>";
                }
                else followText.text = "";
            }
            FitPlate(specBack, specText);
            FitPlate(followBack, followText);

            hintText.text = spectating || grounded ? "" : FlyHint;

            // cursor back for the scoreboard
            if (mm.State == MatchState.Ended && Cursor.lockState != CursorLockMode.None)
            { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

            var myPlane = mm.PlayerPlane;
            if (ScreenFx.Showing && (spectating || mm.State != MatchState.Playing || (mm.Local != null && mm.Local.diedAt < 0f)))
                ScreenFx.Hide();
            // Health arrives in steps, so hold the healing overlay a moment after each rise instead of
            // gating it on the raw value, and clear it when the body changes.
            var fdmg = !spectating && mm.State == MatchState.Playing && mm.OnFoot ? mm.Local.foot.GetComponent<Damageable>() : null;
            if (fdmg != healDmg) { healDmg = fdmg; healSeen = fdmg != null ? fdmg.Health : 0f; healUntil = -1f; }
            else if (fdmg != null)
            {
                if (fdmg.Health > healSeen + 0.01f && !fdmg.Dead)
                    healUntil = Time.time + (NetSession.IsClientMode ? 0.8f : 0.3f);
                healSeen = fdmg.Health;
            }
            ScreenFx.SetHealing(fdmg != null && !fdmg.Dead && Time.time < healUntil && !ScreenFx.Showing);
            if (!spectating && myPlane != null && !myPlane.GetComponent<Damageable>().Dead)
            {
                var pc = myPlane.GetComponent<PlaneController>();
                var bay = myPlane.GetComponent<BombBay>();
                var dmg = myPlane.GetComponent<Damageable>();
                float agl = myPlane.transform.position.y - BattleCatalog.TerrainHeight(myPlane.transform.position.x, myPlane.transform.position.z);
                flightText.text = "SPEED  " + (pc.speed * 3.6f).ToString("0") + " km/h\nALT    " + agl.ToString("0") + " m\nPOWER  "
                                  + (pc.throttle * 100f).ToString("0") + "%\n" + (Keyboard.current != null && Keyboard.current.f3Key.isPressed ? "<size=55%>" + PlaneInput.ThrottleDebug + "</size>\n" : "") + "BOMBS  " + bay.bombs
                                  + "     HULL  " + Mathf.CeilToInt(dmg.Health / dmg.maxHealth * 100f) + "%\nKILLS  " + mm.PlayerRec.kills
                                  + "   SCORE  " + mm.PlayerRec.score;

                Vector3 aimPoint = myPlane.transform.position + myPlane.transform.forward * 350f;
                Vector3 sp = Camera.main.WorldToScreenPoint(aimPoint);
                crosshair.gameObject.SetActive(sp.z > 0);
                crosshair.position = new Vector3(sp.x, sp.y, 0);

                // lock means an enemy sits inside the line of fire: in range and within a cone
                // of about one wingspan, at least 2 deg wide
                const float LockRange = 450f;
                bool locked = false;
                Transform airframe = myPlane.transform;
                foreach (var d in Damageable.All)
                {
                    if (d == null || d.Dead || d.team == Team.Neutral || d.team == mm.PlayerTeam) continue;
                    if (d.kind == TargetKind.Structure) continue;
                    Vector3 to = d.transform.position - airframe.position;
                    float range = to.magnitude;
                    if (range > LockRange || range < 8f) continue;
                    float half = Mathf.Clamp(Mathf.Atan2(14f, range) * Mathf.Rad2Deg, 2f, 9f);
                    if (Vector3.Angle(airframe.forward, to) < half) { locked = true; break; }
                }
                if (locked != crossRed)
                {
                    crossRed = locked;
                    Color tint = locked ? new Color(1f, 0.08f, 0.06f, 1f) : new Color(1f, 0.93f, 0.60f, 0.9f);
                    foreach (var img in crossImgs) img.color = tint;
                    crosshair.localScale = Vector3.one * (locked ? 1.7f : 1f);
                }

                centreText.text = mm.OutOfBoundsLeft >= 0f
                    ? "<color=#E8B04A>LEAVING THE BATTLEFIELD</color>\n<size=36>Turn back - " + Mathf.CeilToInt(mm.OutOfBoundsLeft) + "</size>"
                    : "";
            }
            else
            {
                crosshair.gameObject.SetActive(false);
                var you = mm.Local;
                // killed on foot after leaving a plane: the respawn text differs from a plane loss
                bool onResumeFoot = mm.State == MatchState.Playing && !spectating && you != null
                                    && you.lastOnFoot && !mm.OnFoot && you.diedAt >= 0f;
                bool waiting = mm.State == MatchState.Playing && !spectating && !grounded && !onResumeFoot;
                string why = you != null && !string.IsNullOrEmpty(you.deathCause)
                    ? "\n<size=34><color=#E8B54A>" + you.deathCause +
                      (you.killerName.Length > 0 ? "</color>  <color=#FFFFFF>by <b>" + you.killerName + "</b></color>" : "</color>") + "</size>"
                    : "";
                if (onResumeFoot)
                    centreText.text = "KILLED IN ACTION" + why + "\n<size=36>" + (mm.IsInfantry ? "Back at your line in " : "Back in a plane in ") + Mathf.CeilToInt(mm.RespawnIn) + "</size>";
                else if (waiting)
                    centreText.text = (you != null && you.deathCause == "CRASHED" ? "CRASHED" : "SHOT DOWN") + (you != null && you.deathCause == "CRASHED" ? "" : why) + "\n<size=36>Respawning in " + Mathf.CeilToInt(mm.RespawnIn) + "</size>";
                else centreText.text = "";
                // blood or fire overlay, once per recorded death
                if ((onResumeFoot || waiting) && you != null && you.diedAt >= 0f && you.diedAt != fxDeath)
                { fxDeath = you.diedAt; ScreenFx.Show(onResumeFoot ? ScreenFx.Blood : ScreenFx.Fire, Mathf.Max(2f, mm.RespawnIn + 0.3f)); }
            }

            // feed
            var sb = new StringBuilder();
            feed.RemoveAll(f => Time.time - f.t > 7f);
            foreach (var f in feed)
                sb.AppendLine("<color=#" + ColorUtility.ToHtmlStringRGB(WWTheme.Rel(f.team, view)) + ">" + f.text + "</color>");
            feedText.text = sb.ToString();

            float popAge = Time.time - popAt;
            popupText.text = popAge < 2.2f ? "+" + popPts + " " + popLabel + (popCount > 1 ? "  x" + popCount : "") : "";
            if (popAge < 2.2f) popupText.color = new Color(1f, 0.86f, 0.35f, Mathf.Clamp01(2.2f - popAge));

            if (mm.State == MatchState.Ended) DrawEnd(mm);
        }

        void ApplyEscortToSelect()
        {
            bool escort = MatchRules.Mode == GameMode.Escort;
            if (centralBtn != null && centralBtn.transform.parent.gameObject.activeSelf == escort)
                centralBtn.transform.parent.gameObject.SetActive(!escort);
            if (modeBtn[1] != null && modeBtn[1].transform.parent.gameObject.activeSelf == escort)
                modeBtn[1].transform.parent.gameObject.SetActive(!escort);
            if (escort && (selTeam != Team.Allies || selRole != PlayerRole.Pilot))
            {
                selRole = PlayerRole.Pilot;
                RefreshRole(); PickTeam(Team.Allies);
            }
        }

        void UpdateSelectNet(MatchManager mm, NetMode net)
        {
            bool battleNow = mm.State == MatchState.Playing;

            // fresh state every round: a player who backed out and changed their mind must still
            // land at random when the round begins, not on the plane they had half-picked
            float pickLeft = mm.PickRemaining;
            bool wantRandom = pickLeft > 0f && !selTouched && !selSpectate;
            if (wantRandom != selRandom)
            {
                selRandom = wantRandom;
                PushChoice();
                RefreshSelection();
            }

            if (pickBanner == null)
            {
                pickBannerBox = WWTheme.Box(selectRoot.transform, "PickBanner", new Vector2(0.5f, 1),
                                            new Vector2(0, -4), new Vector2(1160, 64));
                WWTheme.Backing(pickBannerBox, new Color(0.07f, 0.05f, 0.03f, 0.92f));
                pickBanner = WWTheme.Label(pickBannerBox, "", 28, WWTheme.Parchment, TextAlignmentOptions.Center);
            }
            pickBanner.richText = true;
            // A cloud-lobby client has told the server they are in and is waiting for the round:
            // tell them where they stand
            bool waitingInBattle = waitingIn && !battleNow && net == NetMode.Client && NetSession.I.ServerIsDedicated;
            pickBannerBox.gameObject.SetActive(pickLeft > 0f || waitingInBattle);
            if (waitingInBattle)
                pickBanner.text = "<size=26><color=#7CD67C>YOU'RE IN</color></size>  <b>" + MatchRules.RoundTitle(MatchRules.Mode, MatchRules.CurrentEra) + "</b>\n"
                    + "<size=22>" + (pickLeft > 0f ? "Waiting for the round to start - you take off in " + Mathf.CeilToInt(pickLeft) + " s"
                                                    : "Waiting for the next round on the server - you take off when it starts") + "</size>";
            else
                pickBanner.text = pickLeft > 0f ? "<size=26><color=#E0B85A>UP NEXT</color></size>  <b>" + MatchRules.RoundTitle(MatchRules.Mode, MatchRules.CurrentEra) + "</b>\n<size=22>Choose your plane - the round starts in " + Mathf.CeilToInt(pickLeft) + " s" + (selTouched ? "" : " (no choice: a random plane)") + "</size>" : "";

            bool escortMode = MatchRules.Mode == GameMode.Escort;
            if (centralBtn != null) centralBtn.transform.parent.gameObject.SetActive(!escortMode);
            if (modeBtn[1] != null) modeBtn[1].transform.parent.gameObject.SetActive(!escortMode);
            if (escortMode && (selTeam != Team.Allies || selRole != PlayerRole.Pilot))
            {
                selRole = PlayerRole.Pilot;
                RefreshRole();
                PickTeam(Team.Allies);
            }

            selHeader.text = battleNow ? "BATTLE IN PROGRESS" : net == NetMode.Host ? "YOUR LOBBY"
                : net == NetMode.Client && NetSession.I.ServerIsDedicated ? "CHOOSE YOUR SIDE AND AIRCRAFT" : "LOBBY";
            if (escortMode) selHeader.text = (battleNow ? "MISSION IN PROGRESS" : net == NetMode.Host ? "YOUR LOBBY" : "LOBBY") + "  -  BOMBER ESCORT";
            if (battleNow) { WWTheme.SetText(startBtn, "ENTER BATTLE"); startBtn.interactable = true; }
            else if (net == NetMode.Host) { WWTheme.SetText(startBtn, "START MATCH"); startBtn.interactable = true; }
            else if (net == NetMode.Client && NetSession.I.ServerIsDedicated)
            { WWTheme.SetText(startBtn, waitingIn ? "WAITING FOR ROUND" : "ENTER BATTLE"); startBtn.interactable = !waitingIn; }
            else { WWTheme.SetText(startBtn, "WAITING FOR HOST"); startBtn.interactable = false; }

            WWTheme.SetText(backBtn, battleNow ? "KEEP WATCHING" : "LEAVE");
        }

        void DrawScoreboard(MatchManager mm)
        {
            Team view = mm.ViewTeam;
            Team bottomTeam = view == Team.Central ? Team.Central : Team.Allies;   // (Neutral shows Allies/Central)
            Team topTeam = TeamInfo.Opposite(bottomTeam);

            string lossLine(Team t)
            {
                return TeamInfo.Name(t) + " lost  " + BattleStats.Count(t, TargetKind.Soldier) + " infantry  " + BattleStats.Count(t, TargetKind.Tank)
                    + " tanks  " + BattleStats.Count(t, TargetKind.Gun) + " guns  " + BattleStats.Count(t, TargetKind.Plane) + " aircraft";
            }

            int secs = Mathf.Max(0, Mathf.CeilToInt(mm.TimeLeft));
            // in bomber escort only the Allies fly, and the round has no clock:
            // it ends when the bombers are gone or the raid is done
            bool escort = MatchRules.Mode == GameMode.Escort && EscortDirector.Info.active;
            sbTitle.text = escort ? "SCOREBOARD" : "SCOREBOARD     <size=34><color=#C8A04A>" + (secs / 60).ToString("0") + ":" + (secs % 60).ToString("00") + " left</color></size>";
            for (int col = 0; col < 2; col++)
            {
                if (escort && col == 1)
                {
                    sbHead[1].text = ""; sbName[1].text = sbKills[1].text = sbGround[1].text = sbDeaths[1].text = sbScore[1].text = "";
                    continue;
                }
                var team = col == 0 ? bottomTeam : topTeam;
                string hex = ColorUtility.ToHtmlStringRGB(WWTheme.Rel(team, view));
                bool mine = view != Team.Neutral && team == view;
                sbHead[col].text = "<color=#" + hex + ">" + TeamInfo.Name(team).ToUpper() + "  " + mm.TeamScore(team) + "</color>"
                                   + (mine ? "   <size=24>YOUR SIDE</size>" : view == Team.Neutral ? "" : "   <size=24>ENEMY</size>");

                var list = mm.Records.Where(r => r.team == team).OrderByDescending(r => r.score).Take(14).ToList();
                var nm = new StringBuilder(); var kl = new StringBuilder(); var gr = new StringBuilder();
                var dt = new StringBuilder(); var sc = new StringBuilder();
                foreach (var pr in list)
                {
                    bool me = mm.PlayerRec != null && pr == mm.PlayerRec;
                    string c = me ? "<color=#FFF266>" : "<color=#" + hex + ">", e = "</color>";
                    nm.AppendLine(c + (me ? "> " : "") + (pr.isHuman ? "<b>" + pr.name + "</b>" : "<i>" + pr.name + "</i>") + e);
                    kl.AppendLine(c + pr.kills + e);
                    gr.AppendLine(c + pr.groundKills + e);
                    dt.AppendLine(c + pr.deaths + e);
                    sc.AppendLine(c + pr.score + e);
                }
                sbName[col].text = nm.ToString();
                sbKills[col].text = kl.ToString();
                sbGround[col].text = gr.ToString();
                sbDeaths[col].text = dt.ToString();
                sbScore[col].text = sc.ToString();
            }

            sbFoot.text = escort
                ? "Bombers still flying  " + EscortDirector.Info.bombersAlive + " / " + EscortDirector.Info.bombersTotal
                  + "      Buildings destroyed  " + EscortDirector.Info.buildingsDown + " / " + EscortDirector.Info.buildingsTotal
                  + "\nMission bonus  =  buildings destroyed  x  bombers surviving  =  "
                  + (EscortDirector.Info.buildingsDown * EscortDirector.Info.bombersAlive)
                  + "     (added to everybody's own points)"
                : lossLine(bottomTeam) + "\n" + lossLine(topTeam);
        }

        void DrawEscortHud(MatchManager mm, int secondsLeft)
        {
            var info = EscortDirector.Info;
            if (MatchRules.Mode != GameMode.Escort || !info.active) return;
            scoreBar.text = "<size=88%>POINTS  <color=#7FB2FF>" + mm.TeamScore(Team.Allies) + "</color>     "
                            + "BOMBERS  <color=#" + (info.bombersAlive < info.bombersTotal ? "F2C14E" : "BFE0FF")
                            + ">" + info.bombersAlive + "/" + info.bombersTotal + "</color>     "
                            + "BUILDINGS  <color=#F2C14E>" + info.buildingsDown + "/" + info.buildingsTotal + "</color></size>";
        }

        void DrawEscortEnd(MatchManager mm)
        {
            var info = EscortDirector.Info;
            int bonus = info.buildingsDown * info.bombersAlive;
            var rows = mm.Records.Where(r => r.team == Team.Allies).OrderByDescending(r => r.score).Take(8).ToList();
            int count = Mathf.Max(1, mm.Records.Count(r => r.team == Team.Allies));
            var sb = new StringBuilder();
            sb.Append("<align=center><size=64><b>MISSION RESULTS</b></size>\n<size=32>Allied total  <b><color=#7FB2FF>"
                      + mm.TeamScore(Team.Allies) + "</color></b> points</size></align>\n\n");
            sb.Append("<size=28><color=#C8A04A><pos=70>PILOT<pos=500>KILLS<pos=620>ON FOOT<pos=760>POINTS</color></size>\n");
            int n = 1;
            foreach (var pr in rows)
            {
                bool me = mm.PlayerRec != null && pr == mm.PlayerRec;
                string a = me ? "<color=#FFF266>" : "", z = me ? "</color>" : "";
                // highlight the pilot the victory camera featured
                if (pr == VictoryCam.Featured) { a = "<mark=#E8B54A66><b>" + a; z += "</b></mark>"; }
                sb.Append("<size=30>" + a + "<pos=24>" + n + ".<pos=70>"
                          + (pr.isHuman ? "<b>" + pr.name + "</b>" : "<i>" + pr.name + "</i>")
                          + "<pos=520>" + pr.kills + "<pos=650>" + pr.groundKills + "<pos=770>" + pr.score + z + "</size>\n");
                n++;
            }
            sb.Append("\n<align=center><size=26>Mission bonus  <b>" + info.buildingsDown + "</b> buildings destroyed  x  <b>"
                      + info.bombersAlive + "</b> bombers surviving  =  <b>" + bonus + "</b>,  shared evenly: about <b>"
                      + (bonus / count) + "</b> points each (already in the table)</size></align>");
            sb.Append("<align=center>" + RecordBlock(mm) + UpNextBlock(mm)
                      + (NetSession.I != null && NetSession.I.Mode != NetMode.Offline ? "\n" + NextBattleLine(mm).TrimStart('\n') : "")
                      + "</align>");
            endText.alignment = TextAlignmentOptions.TopLeft;
            endText.richText = true;
            endText.text = sb.ToString();
            ((RectTransform)endText.transform.parent).sizeDelta = new Vector2(1000, 150 + rows.Count * 42 + 420);
        }

        /// <summary>"Next battle ..." line for the end screen. Outside bomber escort the count is
        /// only shown for the last three seconds.</summary>
        static string NextBattleLine(MatchManager mm)
        {
            float left = mm.NextBattleIn;
            if (left < 0f) return "";
            int s = Mathf.CeilToInt(left);
            if (MatchRules.Mode != GameMode.Escort && s > 3f) return "\n<size=34> </size>";
            return s <= 0 ? "\n<size=34>Next battle starting...</size>"
                : "\n<size=34>Next battle in <b>" + s + "</b></size>";
        }

        void DrawEnd(MatchManager mm)
        {
            if (MatchRules.Mode == GameMode.Escort && EscortDirector.Info.active) { DrawEscortEnd(mm); return; }
            string outcome = mm.Winner == Team.Neutral ? "STALEMATE" : mm.Winner == mm.PlayerTeam ? "VICTORY" : "DEFEAT";
            string by = mm.Winner == Team.Neutral ? "The lines hold." : TeamInfo.Name(mm.Winner) + " carry the day.";
            var rows = mm.Records.OrderByDescending(r => r.score).Take(8).ToList();

            var sb = new StringBuilder();
            sb.Append("<align=center><size=72><b>" + outcome + "</b></size>\n<size=30>" + by + "   <color=#7FB2FF>" + mm.TeamScore(Team.Allies)
                      + "</color>  -  <color=#E08A7A>" + mm.TeamScore(Team.Central) + "</color></size></align>\n\n");
            sb.Append("<size=26><color=#C8A04A><pos=70>PILOT<pos=450>KILLS<pos=560>ON FOOT<pos=690>DEATHS<pos=820>SCORE</color></size>\n");
            int n = 1;
            foreach (var pr in rows)
            {
                string c = mm.PlayerRec != null && pr == mm.PlayerRec ? "<color=#FFF266>"
                         : pr.team == Team.Allies ? "<color=#BFD8FF>" : "<color=#F0B8AC>";
                string z = "</color>";
                if (pr == VictoryCam.Featured) { c = "<mark=#E8B54A66><b>" + c; z += "</b></mark>"; }
                sb.Append("<size=26>" + c + "<pos=24>" + n + ".<pos=70>"
                          + (pr.isHuman ? "<b>" + pr.name + "</b>" : "<i>" + pr.name + "</i>")
                          + "<pos=460>" + pr.kills + "<pos=580>" + pr.groundKills + "<pos=700>" + pr.deaths + "<pos=820>" + pr.score + z + "</size>\n");
                n++;
            }
            sb.Append("<align=center>" + RecordBlock(mm) + UpNextBlock(mm)
                      + (NetSession.I != null && NetSession.I.Mode != NetMode.Offline ? "\n" + NextBattleLine(mm).TrimStart('\n') : "")
                      + "</align>");
            endText.alignment = TextAlignmentOptions.TopLeft;
            endText.richText = true;
            endText.text = sb.ToString();
            ((RectTransform)endText.transform.parent).sizeDelta = new Vector2(1000, 190 + rows.Count * 36 + 400);
        }

        // the standings line under the result
        static string RecordBlock(MatchManager mm)
        {
            if (string.IsNullOrEmpty(mm.RecordLine)) return "";
            return "\n\n<size=26>" + mm.RecordLine + "</size>";
        }

        // what the next round will be. Online only, where the next round is already known.
        static string UpNextBlock(MatchManager mm)
        {
            if (NetSession.I == null || NetSession.I.Mode == NetMode.Offline) return "";
            return "\n\n<size=24><color=#C8A04A>UP NEXT</color></size>\n<size=34><b>"
                   + MatchRules.RoundTitle(MatchRules.NextMode, MatchRules.NextEra) + "</b></size>\n<size=22>"
                   + MatchRules.Describe(MatchRules.NextMode, MatchRules.NextEra) + "</size>";
        }
    }
}
