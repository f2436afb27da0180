/*
 * The code builds and runs the in-game help card. Boot creates one persistent object after the
 * first scene loads, and its Awake builds a hidden canvas holding a single rich-text label. Update
 * watches the keyboard: the help action opens the card unless chat or a text field has focus, and
 * while it is open, Esc or the help action closes it and the arrow, PageUp/PageDown or digit keys
 * change the page. Each page change calls Render, which rebuilds the whole text from a tab strip,
 * the body text that Page returns for the current index, and a footer. IsOpen and
 * EscapeConsumedFrame are static so other code can read the card's state.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    // The in-game quick guide: H (or the ESC menu) opens a divided card, ESC or H closes it.
    // Tabbed like the classic air combat games, and built entirely in code at boot like the
    // rest of the UI, over the shared theme.
    public class HelpCard : MonoBehaviour
    {
        // The quick guide, one tab per topic - laid out screenful by screenful with colour
        // tags; the text auto-sizes so it stays readable on every screen size.
        static string H(string s) => "<b><color=" + Head + ">" + s + "</color></b>\n";
        /// <summary>
        /// Builds one key/action row. The key is coloured and the description starts at an indent
        /// of 30% of the line width, so descriptions line up in a column. An empty key gives a
        /// continuation line that sits under the previous description.
        /// </summary>
        static string Row(string key, string what)
            => "<color=" + KeyCol + ">" + key + "</color><indent=30%>" + what + "</indent>\n";

        /// <summary>
        /// These are TextMeshPro colour tags shared by H, Row and Render: Head for section titles,
        /// KeyCol for key names, and Dim for the subtitle and footer.
        /// </summary>
        const string Head = "#FFB84A", KeyCol = "#FFD37A", Dim = "#9FB0C0";

        /// <summary>
        /// This is the single instance created by Boot. Boot checks it so that a second load does
        /// not add another card.
        /// </summary>
        static HelpCard instance;
        /// <summary>
        /// The canvas object that Awake builds. Opening and closing the card only toggles whether
        /// it is active.
        /// </summary>
        GameObject root;
        /// <summary>
        /// The one label that holds the whole card. Render replaces its text completely on every
        /// call.
        /// </summary>
        TextMeshProUGUI body;
        /// <summary>
        /// The current tab index, kept in the range 0 to Tabs.Length-1 by the wrap arithmetic in
        /// Update. Close does not reset it, so the card reopens on the last page viewed.
        /// </summary>
        int page;
        /// <summary>
        /// Set to true only when Update opens the card. Close and OnDisable clear it.
        /// </summary>
        public static bool IsOpen { get; private set; }

        // Frame on which ESC last closed the card. Escape doubles as "hold to leave the live
        // game", so the holder must ignore the same press that closed any card.
        public static int EscapeConsumedFrame { get; private set; } = -1;

        /// <summary>
        /// The position in this array is the page index, matching the cases of Page: indexes 0 to 5
        /// have their own case and index 6 falls to the default branch. The number printed on each
        /// tab is its index plus one, and that is also the digit key that jumps to it.
        /// </summary>
        static readonly string[] Tabs = { "THIS MATCH", "GETTING IN", "KEYS", "CANNON GUNNER", "ON FOOT", "ARMIES & SCORING", "SERVER & CHAT" };

        /// <summary>
        /// Unity calls this static method once after the first scene has loaded, with no scene
        /// object needed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Skips creation when a card already exists or when the player runs in batch mode,
            // where no UI is needed.
            if (instance != null || Application.isBatchMode) return;
            var go = new GameObject("HelpCard");
            // Keeps the card and its canvas alive across scene loads, so the card is built only
            // once per run.
            Object.DontDestroyOnLoad(go);
            // AddComponent runs Awake at once, so the canvas exists before the instance field is
            // assigned.
            instance = go.AddComponent<HelpCard>();
        }

        void Awake()
        {
            var canvas = WWTheme.MakeCanvas("HelpCardCanvas", 31000);
            // Passing false keeps the canvas's own local layout instead of recomputing it to keep
            // its world position under the new parent.
            canvas.transform.SetParent(transform, false);
            // A second GraphicRaycaster under the root Canvas makes the EventSystem warn
            // ("multiple blocking Raycasters found") - keep one.
            var own = canvas.GetComponent<GraphicRaycaster>();
            // Destroy is deferred to the end of the frame, but the raycaster is gone before the
            // card can first be opened.
            if (own != null) Destroy(own);
            root = canvas.gameObject;

            // A fixed 1560 by 960 plate, anchored at the centre of the screen with no offset.
            var plate = WWTheme.Box(canvas.transform, "Plate", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1560f, 960f));
            var backing = WWTheme.Backing(plate, new Color(0.02f, 0.03f, 0.04f, 0.92f));
            // The backing takes no pointer hits, and neither does the label further down.
            if (backing != null) backing.raycastTarget = false;
            var frame = plate.gameObject.AddComponent<Outline>();
            frame.effectColor = WWTheme.Brass;
            // The 3/-3 offset draws the brass outline down and to the right of the plate.
            frame.effectDistance = new Vector2(3f, -3f);

            // Stretches the text area across the whole plate, inset by 36 units left and right and
            // 28 units top and bottom.
            var pad = WWTheme.Rect(plate, "Pad", Vector2.zero, Vector2.one, new Vector2(36f, 28f), new Vector2(-36f, -28f));
            body = WWTheme.Label(pad, "", 26f, new Color(0.92f, 0.93f, 0.96f), TextAlignmentOptions.TopLeft, FontStyles.Normal);
            body.richText = true;
            body.raycastTarget = false;
            body.enableWordWrapping = true;
            // Auto-size so the longest page still fits the card.
            body.enableAutoSizing = true;
            // With auto-size on, the 26 passed to Label only applies until TextMeshPro picks a
            // size between these limits that fits the text. Below 17 the text is no longer shrunk.
            body.fontSizeMin = 17f;
            body.fontSizeMax = 27f;
            // The card starts hidden. Only Update shows it.
            root.SetActive(false);
        }

        void Update()
        {
            var kb = Keyboard.current;
            // Without a keyboard the card can neither open nor close, because every key check
            // below reads kb.
            if (kb == null) return;
            if (IsOpen)
            {
                // Esc closes the card and records the current frame before returning. Other code
                // reading EscapeConsumedFrame can compare it with Time.frameCount and ignore that
                // same press. The return also skips the page keys for this frame.
                if (kb.escapeKey.wasPressedThisFrame) { Close(); EscapeConsumedFrame = Time.frameCount; return; }
                // The help action works as a toggle while the card is open. Returning here stops
                // the same press from turning a page.
                if (Controls.Pressed(Act.Help)) { Close(); return; }
                int n = Tabs.Length;
                // The page wraps forward. With 7 tabs, page 6 becomes (6+1)%7 = 0.
                if (kb.rightArrowKey.wasPressedThisFrame || kb.pageDownKey.wasPressedThisFrame) { page = (page + 1) % n; Render(); }
                // Adding n before subtracting keeps the value from going negative. From page 0:
                // (0+7-1)%7 = 6.
                if (kb.leftArrowKey.wasPressedThisFrame || kb.pageUpKey.wasPressedThisFrame) { page = (page + n - 1) % n; Render(); }
                // Only digits 1 to 9 are checked, and only up to the tab count. Key.Digit1 + i
                // relies on the Input System's Digit1 to Digit9 keys being consecutive. If several
                // keys are pressed in one frame, each one renders again and the last one wins.
                for (int i = 0; i < n && i < 9; i++)
                    if (kb[Key.Digit1 + i].wasPressedThisFrame) { page = i; Render(); }
                // While the card is open, this return stops the opening code below from running.
                return;
            }
            if (!Controls.Pressed(Act.Help)) return;
            // Does not open while a chat message or a focused text field is taking the keystrokes,
            // so typing the help key into text does not pop the card up.
            if (ChatBox.IsComposing || TypingInField()) return;
            IsOpen = true;
            root.SetActive(true);
            // Render runs after activation, so the card shows the page kept in the page field.
            Render();
        }

        static bool TypingInField()
        {
            var es = EventSystem.current;
            var g = es != null ? es.currentSelectedGameObject : null;
            // Returns true only when the selected UI object carries a TMP_InputField that has
            // keyboard focus. A selected but unfocused field does not count.
            return g != null && g.GetComponent<TMP_InputField>() != null && g.GetComponent<TMP_InputField>().isFocused;
        }

        /// <summary>
        /// Hides the card but keeps page, so reopening shows the same tab.
        /// </summary>
        void Close() { IsOpen = false; root.SetActive(false); }
        /// <summary>
        /// Clears the flag if the component is disabled or destroyed, so other code does not see a
        /// card reported open after it has gone.
        /// </summary>
        void OnDisable() { IsOpen = false; }

        /// <summary>
        /// Rebuilds the full card text every call: a title line, the tab strip, the current page,
        /// and a footer with the page counter.
        /// </summary>
        void Render()
        {
            // Kept well inside the card: two title lines, a centred tab strip in one or two
            // lines for both aspects, then a rule, the page and the footer.
            var sb = new StringBuilder();
            sb.Append("<size=130%><b><color=" + Head + ">HELP</color></b></size>   <color=" + Dim + ">WW Flyers</color>\n");
            var tabs = new StringBuilder("<size=76%>");
            for (int i = 0; i < Tabs.Length; i++)
            {
                string t = (i + 1) + " " + Tabs[i];
                // Each tab reads as its number and name, for example "1 THIS MATCH". The current
                // page is bold, underlined and white, and the others are grey.
                tabs.Append(i == page ? "<b><u><color=#FFFFFF>" + t + "</color></u></b>" : "<color=#7F8E9C>" + t + "</color>");
                // A dot separator goes between tabs only, never after the last one.
                if (i < Tabs.Length - 1) tabs.Append("  <color=#50606E>·</color>  ");
            }
            // The whole tab strip sits inside one size tag at 76%. It is closed here and followed
            // by a blank line before the page text.
            sb.Append(tabs).Append("</size>\n\n");
            // The page text is passed through Controls.KeyNames before it is appended.
            sb.Append(Controls.KeyNames(Page(page)));
            // On Mac the footer leaves out the PageUp / PageDown hint and only names the arrows
            // and the page numbers. The page counter is one-based, for example "page 3 of 7".
            sb.Append("\n\n<size=85%><color=" + Dim + ">← → (or " + (Controls.Mac ? "" : "PageUp / PageDown, or ") +
                      "a page's number) turn the page   ·   page " + (page + 1) + " of " + Tabs.Length + "   ·   H or Esc closes</color></size>");
            // Assigning text makes TextMeshPro lay the card out again and auto-size it for the new
            // page.
            body.text = sb.ToString();
        }

        /// <summary>
        /// Returns the body text for one tab index. Cases 0 to 5 follow the order of Tabs, and any
        /// other value, including index 6, gives the server and chat page. Each section starts with
        /// an H title, and key lists use Row so the descriptions line up.
        /// </summary>
        static string Page(int p)
        {
            var sb = new StringBuilder();
            switch (p)
            {
                // Matches Tabs[0]: the match rules, the Esc menu, flight controls and the minimap
                // legend.
                case 0:
                    sb.Append(H("TEAM AIR BATTLE"));
                    sb.Append("Two armies fight across no man's land and you fight for one of them - in the air as a pilot, on the ground behind a field cannon (see CANNON GUNNER), or on foot with a machine gun (see ON FOOT). Shoot down aircraft, strafe infantry, bomb tanks and guns. Infantry lob grenades in close fights, shells and bombs leave scorched craters, and when a round ends the winners salute while the camera drifts across the field.\n");
                    sb.Append("First side to 4000 points - or the higher score when the 10:00 clock runs out - wins.\n\n");
                    sb.Append(H("ESC MENU"));
                    sb.Append("RESUME to get straight back in  ·  ENTER GAME to fly (when you are spectating)  ·  SPECTATE to watch  ·  LEAVE GAME  ·  QUIT TO DESKTOP\n");
                    sb.Append("SOUND and MUSIC sliders  ·  MUTE MUSIC  ·  SHOW PLAYER NAMES  ·  INVERT DIVE / CLIMB  ·  rest the mouse on any option to see what it does\n\n");
                    sb.Append(H("FLYING YOUR PLANE"));
                    sb.Append(Row("Mouse  or  W A S D", "Steer (forward / W = dive, back / S = climb; invertible in the Esc menu)"));
                    sb.Append(Row("Left Shift / Left Ctrl", "Speed up / slow down (R and F do the same). The POWER figure shows where you are"));
                    sb.Append(Row("Pad: R trigger / L trigger", "Hold for full speed / to slow down (D-pad up and down or the right stick also work)"));
                    // The empty key makes this a continuation note under the throttle rows instead
                    // of a new control.
                    sb.Append(Row("", "You start at full power: throttle back only to keep pace with the bombers in Bomber Escort (they cruise at 55-70 km/h, a fighter can slow to about 50), then open up again to defend"));
                    sb.Append(Row("Q / E", "Rudder"));
                    sb.Append(Row("Left Mouse / Space", "Machine guns"));
                    sb.Append(Row("Right Mouse / B", "Drop a bomb (it falls forward of where you let go - release early, and listen for the whistle). Your belly must face the ground: no bombs while inverted or on your side"));
                    sb.Append(Row("Hold P / hold B pad", "Bail out (at least 35 m up): parachute down and fight on foot - see ON FOOT"));
                    sb.Append(Row("Z", "Switch between the view from behind and the cockpit"));
                    sb.Append(Row("Mouse wheel", "Zoom the view in and out"));
                    sb.Append("\n" + H("MINIMAP"));
                    sb.Append("Yellow triangle = you  ·  blue = your side  ·  red = the enemy. Big squares are aircraft and armour, dots are infantry.\n");
                    break;
                // Matches Tabs[1]: the menus, choosing a plane and role, and joining a running
                // game.
                case 1:
                    sb.Append(H("THE MAIN MENU"));
                    sb.Append(Row("Single Player", "You against the enemy air force and army, with bots on both sides."));
                    sb.Append(Row("Host Game", "Run a game for friends on your own machine (UDP port 7778). Set friendly fire here."));
                    sb.Append(Row("Join Game", "Type a name and a server address, e.g. game-server.example. The public server is always running."));
                    sb.Append("\n" + H("CHOOSING A PLANE"));
                    sb.Append("Pick ALLIES or CENTRAL POWERS (AXIS in World War II), then an aircraft - the preview turns and the bars compare speed, agility, armour and bomb load. ENTER BATTLE / TAKE OFF to fly.\n");
                    sb.Append("Under CHOOSE HOW YOU FIGHT pick PILOT, CANNON GUNNER (a field cannon instead of a plane, single player and online) or INFANTRY (the whole round on foot, single player and when you host). Online there is also SPECTATE.\n");
                    sb.Append("Your pilot name is set in SETTINGS (title screen or Esc menu). When you host or join you can type a different name for that one game.\n\n");
                    sb.Append(H("ONCE YOU ARE IN"));
                    sb.Append("Joining a game that is already running drops you in as a SPECTATOR. Press ESC, then ENTER GAME, choose a side and aircraft, and you are in.\n");
                    sb.Append("Shot down or killed? You respawn after a few seconds (in a plane, or back at your line as infantry). Choosing SPECTATE takes effect straight away, and if you are watching when a battle ends you start the next one watching.\n");
                    sb.Append("F11 or Alt+Enter switches between full screen and a window.\n");
                    break;
                // Matches Tabs[2]: key lists grouped by the situation the player is in.
                case 2:
                    sb.Append(H("IN THE COCKPIT"));
                    sb.Append(Row("Mouse / W A S D / stick", "Steer"));
                    sb.Append(Row("Left Shift / Left Ctrl", "Speed up / slow down (also R / F; you start at full power)"));
                    sb.Append(Row("Pad: R trigger / L trigger", "Speed up / slow down (also D-pad up / down, right stick)"));
                    sb.Append(Row("Q / E", "Rudder"));
                    sb.Append(Row("Left Mouse / Space / Pad X", "Guns"));
                    sb.Append(Row("Right Mouse / B / A pad", "Bomb"));
                    sb.Append(Row("Hold P / hold B pad", "Bail out: parachute down and fight on foot"));
                    sb.Append(Row("Z (or C)", "Behind / cockpit view"));
                    sb.Append(Row("Mouse wheel", "Zoom in and out - zooming in on open ground also drops the camera down to soldier level"));
                    sb.Append("\n" + H("ON FOOT (AFTER BAILING OUT)"));
                    sb.Append(Row("W A S D / left stick", "Steer the parachute (hold S to drop faster), then walk; Shift sprints, Space jumps"));
                    sb.Append(Row("Mouse", "Look and aim - also under the parachute"));
                    sb.Append(Row("Left Mouse / R trigger", "Machine gun, unlimited ammunition (it barely scratches armour)"));
                    sb.Append(Row("Right Mouse / G / L trigger", "Grenade: lands where the crosshair points, up to 40 m"));
                    sb.Append(Row("Space under the parachute", "Back to your plane (after a bail-out)"));
                    sb.Append("\n" + H("ON THE CANNON"));
                    sb.Append(Row("Mouse / W A S D / stick", "Traverse and elevate (Shift = fine)"));
                    sb.Append(Row("Left Mouse / Space / Pad X", "Fire"));
                    sb.Append(Row("Right Mouse / C / B pad", "Back to the cannon from the shell camera"));
                    sb.Append("\n" + H("SPECTATING"));
                    sb.Append(Row("F", "Follow a player - the best score first, then the next each press"));
                    sb.Append(Row("Esc", "Stop following (free camera); press Esc again for the menu"));
                    sb.Append(Row("W A S D", "Fly the camera around (Shift = faster)"));
                    sb.Append(Row("Space / Left Ctrl", "Optional: fly the camera straight up / down"));
                    sb.Append(Row("Pad: left stick / right stick", "Pan / look; right and left triggers zoom in and out"));
                    sb.Append(Row("Pad: A / B", "Follow the next player / back to the free camera"));
                    sb.Append(Row("Drag Left Mouse", "Look around"));
                    sb.Append(Row("Mouse wheel", "Zoom in and out - zooming in on open ground also drops the camera down to soldier level"));
                    sb.Append("\n" + H("ANY TIME"));
                    sb.Append(Row("Tab (hold)", "Scoreboard"));
                    sb.Append(Row("Y", "Chat (Enter sends, Esc cancels, Tab completes an @name)"));
                    sb.Append(Row("H", "This card"));
                    sb.Append(Row("Esc", "Menu"));
                    sb.Append(Row("F11 / Alt+Enter", "Full screen / window"));
                    break;
                // Matches Tabs[3]: playing as a field cannon instead of a pilot.
                case 3:
                    sb.Append(H("CANNON GUNNER"));
                    sb.Append("Choose ROLE: CANNON GUNNER on the side screen (single player, host or join) and you man a field cannon on your side's artillery line instead of flying. Your kills score for your side like anyone's. If your cannon is destroyed you respawn at a fresh one after a few seconds.\n\n");
                    sb.Append(H("AIMING AND FIRING"));
                    sb.Append(Row("Mouse / W A S D / arrows", "Traverse left-right and raise or lower the barrel (Shift = fine aim)"));
                    sb.Append(Row("Left stick / D-pad", "The same on a gamepad"));
                    sb.Append(Row("Left Mouse / Space", "Fire (R trigger or A on a gamepad). The cannon reloads for 4 seconds"));
                    sb.Append(Row("Right Mouse / C", "Leave the shell camera and go back to the cannon (B on a gamepad)"));
                    sb.Append(Row("Scroll wheel / Z X", "Zoom the view in on far targets (the aim gets finer as you zoom in)"));
                    sb.Append(Row("B / Y or X on a gamepad", "Raise the binoculars (range finder); press again to lower them"));
                    sb.Append("\n" + H("BINOCULARS AND RANGE FINDING"));
                    sb.Append("Press B and the view changes to a pair of binoculars. Look around with the mouse (or arrow keys / left stick), zoom with the scroll wheel or W and S, and hold Shift for fine movement. The cannon stays where it is and cannot fire while you look.\n");
                    sb.Append("If the cross-hair is on a soldier, tank or gun, the cannon tracks how fast it is walking and leads the shot (the readout shows LEAD); hold the cross-hair on it for a second before firing. Aircraft can be locked and shot at too: the cannon leads them for their speed and height, and a shell bursts when it passes within about 16 m of an enemy plane, so a close shot is enough. Whatever sits under the cross-hair is measured: RANGE in metres from your cannon, and its BEARING in degrees left (-) or right (+) of where the barrel points. CLICK (or Space) and the cannon lays itself on that heading and range and fires, switching to the shell camera. Nudge the shot first with Q (shorter) and E (longer), 25 m a press or 5 m with Shift, and R resets the trim. You can still aim by hand any time: the barrel stays where it was laid, so lower the binoculars (B, right-click or C) and fine-tune with the normal aim controls. Binocular look is deliberately slow and gets finer as you zoom in; if the cannon is still reloading, the click only lays the barrel.\n\n");
                    sb.Append(H("THE SHELL CAMERA"));
                    sb.Append("Fire and the camera rides your shell all the way down, then stays at the crater for a few seconds so you can see what it hit. You can keep aiming the next shot meanwhile; firing again follows the new shell.\n\n");
                    sb.Append(H("HITTING THINGS"));
                    sb.Append("The yellow arc shows where the shot will land, and the panel shows traverse, elevation, range and reload. The shell has a fixed power, so range comes from elevation: about 1700 m at 45 degrees. The barrel moves 5 to 80 degrees up and 85 degrees either side of straight ahead.\n");
                    sb.Append("A shell's blast kills every soldier within about 26 m and hurts tanks, guns and aircraft near it - lead moving targets, since a shell takes many seconds to land. Enemy tanks and guns will shoot back at your cannon.\n");
                    break;
                // Matches Tabs[4]: bailing out, the infantry role and health on foot.
                case 4:
                    sb.Append(H("BAILING OUT"));
                    sb.Append("Hold P (or click a controller stick) for half a second, at least 35 m above the ground, in any kind of round. Your plane flies on empty and crashes - that is not counted as a death. After a moment's free fall the canopy opens.\n");
                    sb.Append(Row("Under the canopy", "Steer with W A S D, hold S to come down faster. Nobody can shoot a man under a parachute - but you can shoot: aim with the mouse at the crosshair and fire. The canopy turns see-through while the crosshair is over it."));
                    sb.Append(Row("Space (pad A)", "Changed your mind? The screen fades and you are back in a plane at your own lines."));
                    sb.Append(Row("On the ground", "First person, a machine gun that never runs dry, grenades. Enemy soldiers and guns in range carry small red diamonds."));
                    sb.Append("\n" + H("INFANTRY"));
                    sb.Append("Pick INFANTRY on the side screen (single player or host, classic battles) and you play the whole round on foot, starting just in front of your own trench. Killed, you are back at your line a few seconds later. Choose your soldier from the list (a pilot who bails out comes down as the last one chosen):\n");
                    sb.Append(Row("ASSAULT", "Submachine gun, fast on his feet, a grenade every 2 s. For rushing trenches"));
                    sb.Append(Row("MACHINE GUNNER", "Heavy machine gun, 150 health, slower; twice the damage to armour"));
                    sb.Append(Row("SNIPER", "Scoped rifle: one shot kills a soldier. Right Mouse looks through the scope, G throws. Only 80 health"));
                    sb.Append("\n");
                    sb.Append(H("STAYING ALIVE ON FOOT"));
                    sb.Append(Row("Health", "100. Stay out of fire for about 6 seconds and stand still, and it comes back on its own, quickly - so duck behind a rock to heal. It does not come back while you walk or run."));
                    sb.Append(Row("Grenades", "Right Mouse / G, one every 3.5 s. They land where the crosshair points (up to 40 m), kill the soldiers round them and dent tanks and guns."));
                    sb.Append(Row("Armour", "The machine gun only scratches tanks and guns (a third of its damage) - use grenades, or bail out over them with bombs first."));
                    sb.Append(Row("Your side", "Your own soldiers advance with you: listen for their charge and their shouts across the field."));
                    sb.Append("\nKilled on foot counts as a death; the screen runs with blood instead of flames. Kills on foot score exactly like kills from the air and are counted in the scoreboard's ON FOOT column.\n");
                    break;
                // Matches Tabs[5]: the point values and how the armies and aircraft behave.
                case 5:
                    sb.Append(H("SCORING"));
                    sb.Append(Row("Enemy aircraft", "100"));
                    sb.Append(Row("Tank", "150"));
                    sb.Append(Row("Artillery gun", "120"));
                    sb.Append(Row("Infantry", "10"));
                    sb.Append(Row("A friendly (friendly fire on)", "-5"));
                    sb.Append("The same points whether you are flying or on foot. The scoreboard's KILLS column counts kills from the air, ON FOOT the kills on foot, and the high scores are kept separately for the points earned in the air and on foot.\n");
                    sb.Append("\n" + H("THE ARMIES"));
                    sb.Append("Infantry advance toward the enemy trench and fight where they meet. Tanks creep forward and shell infantry clusters - and each other. Artillery never moves and never respawns; it prefers tanks and guns.\n");
                    sb.Append("A shell kills every soldier in its blast and throws them into the air. Plane bombs, tank shells and artillery shells each have their own explosion.\n\n");
                    sb.Append(H("AIRCRAFT"));
                    sb.Append("Planes smoke more and more as they are hit, then burn, then go down. Tanks do the same before a huge explosion. Two aircraft that touch are both destroyed.\n");
                    sb.Append("Bot pilots hunt planes, strafe, and bomb tanks and guns - the same rules as you.\n");
                    sb.Append("Leave the battlefield and you have a few seconds to turn back before you are shot down.\n");
                    break;
                // Covers the last tab, SERVER & CHAT, and catches any index without its own case.
                default:
                    sb.Append(H("THE PUBLIC SERVER"));
                    sb.Append("game-server.example (port 7778). Join any time; bots fill the empty seats, so there is always a fight. Up to the server's team size per side.\n\n");
                    sb.Append(H("CHAT"));
                    sb.Append("Y opens chat anywhere in a match or the lobby. Messages fade slowly. @name talks to one player and their screen shows it in gold. Bot pilots trash-talk and answer back.\n\n");
                    sb.Append(H("HOSTING YOUR OWN"));
                    sb.Append("Host Game opens a lobby; friends join with your IP address (open UDP 7778). For a dedicated server run WWFlyers.exe -batchmode -nographics -server and edit server.cfg (team size, match length, score limit, friendly fire).\n\n");
                    sb.Append(H("UPDATES"));
                    sb.Append("The game checks for a newer version when it starts and before you join a server, and updates itself with one click.\n");
                    sb.Append("Quick start guide and installers: game-server.example/wwflyers\n");
                    break;
            }
            // The text always ends with the last appended section. Render adds its own blank lines
            // before the footer.
            return sb.ToString();
        }
    }
}
