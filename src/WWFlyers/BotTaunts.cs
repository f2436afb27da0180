/*
 * Makes AI bots post canned chat lines on the server when a human joins, when an escort mission
 * reaches a stage, after a plane kill, or when a human types in chat. Each public hook returns
 * early unless Authority() holds. It then picks a bot from MatchManager's records and a line bank
 * through Pick/BankFor, which choose by era and then by team or nation. TryBot applies the shared
 * cooldown timers and a chance roll, fills in {name}, and starts the Say coroutine on NetSession,
 * which posts the line after a typing-like delay. The timers lastAny, lastByBot and lastBotVsBot
 * are static and shared by every hook, so a line from one hook can hold back a line from another.
 */
using System.Collections;
using System.Collections.Generic;
using FishNet.Connection;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// AI bots chatter in text chat: pilots mid-fight, and bots welcoming
    /// humans who join. They'll also answer a human who talks to them
    /// directly - by name, or at random after a chat message.
    /// Server-authoritative - it rides NetSession's ordinary chat relay.
    ///
    /// This is the canned-line set: fixed banks keyed on moments.
    ///
    /// Line banks are era-aware: a WW2 match speaks with an era-appropriate
    /// voice. Japanese bots get their own distinct bank keyed on nation
    /// rather than team.
    /// </summary>
    public static class BotTaunts
    {
        // global then per-bot cooldowns, so pilots don't spam the room
        static float lastAny = -99f;
        /// <summary>
        /// Time of the last bot-versus-bot exchange in OnPlaneKill. Starting at -99 means the first
        /// exchange is never blocked by this timer.
        /// </summary>
        static float lastBotVsBot = -99f;
        /// <summary>
        /// Time each bot last spoke, keyed by its name. TryBot writes to it on every accepted line,
        /// guaranteed or not. Entries are never removed, so one stays for every bot that has
        /// spoken.
        /// </summary>
        static readonly Dictionary<string, float> lastByBot = new Dictionary<string, float>();
        /// <summary>
        /// All three are in Time.time seconds. Only non-guaranteed TryBot calls check the global
        /// and per-bot values. For example, a bot that spoke at t=10 cannot speak again unprompted
        /// before t=25, and no other bot can before t=13.5.
        /// </summary>
        const float GlobalCooldown = 3.5f, PerBotCooldown = 15f, BotVsBotCooldown = 22f;

        // {name} = the human's callsign. Allied = RAF pilots, Central = Imperial German.
        static readonly string[] KilledYouAllied = {
            "Tally-ho, {name}! Another one for the squadron.",
            "Cheerio, {name} - mind the landing!",
            "Right in the Hun's bread basket, what?",
            "Better luck next sortie, old bean.",
            "Chocks away - and down you go!",
            "That's one for the mess tonight.",
            "Dreadfully sorry, {name}. Not.",
            "Your engine's cutting out, old sport. Permanently.",
            "Did you leave your goggles in the hangar, {name}?",
            "Jolly good shooting, if I say so myself.",
            "Not to worry, {name} - the Hun taught you nothing?",
        };
        /// <summary>
        /// WW1 kill lines for bots on the non-Allied team, chosen by the two-bank Pick overload.
        /// </summary>
        static readonly string[] KilledYouCentral = {
            "Achtung, {name}! Der Rote Baron sends his regards.",
            "Donnerwetter, what a shot!",
            "Down you go, Tommy - auf Wiedersehen!",
            "Ein weniger for the Kaiser's Luftstreitkrafte.",
            "Gott mit uns, {name} - but not with you.",
            "Zu langsam, {name}. Too slow!",
            "Mind the flak next time, Kamerad.",
            "Perhaps try the infantry, {name}?",
            "Direkt ins Ziel!",
            "Your kite is kindling, {name}.",
            "Ach, so easy. Is that all?",
        };
        /// <summary>
        /// WW1 lines a bot says after a human shoots it down; {name} becomes the attacker's player
        /// name.
        /// </summary>
        static readonly string[] YouKilledMeAllied = {
            "Well flown, {name}... damn your eyes.",
            "Blast! A lucky shot, old man.",
            "I'll be back with a fresh kite!",
            "Shot down by a human - how humiliating.",
            "Good show, {name}. Next time I'm at your six.",
            "My word, that stung.",
            "Back to the aerodrome for tea and a new wing.",
        };
        static readonly string[] YouKilledMeCentral = {
            "Verdammt! Well flown, {name}.",
            "Ach, a lucky shot, Tommy!",
            "I shall return in a new Fokker!",
            "Mein Motor! You will pay for that, {name}.",
            "Respekt, {name}. This time.",
            "Gott im Himmel, my wing!",
            "Back to the Feldflughafen - and then I find you.",
        };
        /// <summary>
        /// The bot-versus-bot banks have no {name} placeholder, because OnPlaneKill passes an empty
        /// human name for them.
        /// </summary>
        static readonly string[] BotWonAllied = { "Another Hun for the tally, chaps!", "Tally-ho!", "One more for the squadron log.", "Splendid! Anyone else care to try?" };
        static readonly string[] BotWonCentral = { "Ein Brite weniger!", "Kamerad, that was Meisterhaft!", "Fur den Kaiser!", "Donnerwetter - another one falls!" };
        static readonly string[] BotLostAllied = { "Curses! Foiled again.", "My wing! Dash it all.", "Blast the Hun!", "I say, that was a bit rich." };
        static readonly string[] BotLostCentral = { "Mein Gott, my wing!", "Verdammt - the Tommies got me.", "Ach nein!", "Back to the Staffel with my tail between my wheels." };

        /// <summary>
        /// These WW1 chat banks are shared by both teams; BankFor(Moment) maps each moment to one
        /// of them.
        /// </summary>
        static readonly string[] Hello = { "Chocks away, {name}! Welcome to the front.", "Guten Tag, {name} - mind the flak.", "Hello there, {name}! Keep your head down.", "Greetings, pilot. Good hunting." };
        static readonly string[] Gg = { "Splendid sport, all! gg.", "Good game - drinks in the mess!", "Well fought, Kamerad.", "gg, {name}. Same time tomorrow?" };
        static readonly string[] Laugh = { "Ha! Laugh while you can, {name}.", "Jolly good joke, old bean.", "Hah! I'll be laughing from your six.", "Ha ha - very droll, Kamerad." };
        static readonly string[] Compliment = { "Too kind, {name}. Do mention it in my dispatch.", "Danke, {name}! Flattery won't save you, though.", "Most generous, old sport.", "Careful - you'll make me blush under my goggles." };
        static readonly string[] Insult = { "Insolence! Meet me at five thousand feet.", "Say that over the trenches, {name}.", "Your mother flies a Zeppelin!", "Keep talking - the flak is listening.", "Bold words for a man in a canvas kite." };
        static readonly string[] Question = { "Ask the Colonel, {name}.", "Wish I knew, {name}. Probably the weather.", "Frightfully good question. No idea.", "Why not ask the ground crew?", "Hmm, ja... who can say?" };
        static readonly string[] Addressed = { "Yes, {name}? I'm a bit busy dodging flak.", "You called, {name}? Speak up, the engine's loud.", "At your service... from a safe altitude.", "Is that a challenge, {name}? I accept!" };
        static readonly string[] HowAreYou = { "Splendid, {name} - only half my wings are on fire.", "Can't complain - oil leak, but otherwise tip-top.", "Mustn't grumble, old bean. You?", "Bestens, Kamerad! And you?" };
        static readonly string[] Thanks = { "Don't mention it, {name}.", "Any time, Kamerad.", "Think nothing of it, old sport." };
        static readonly string[] Reply = { "Quite so, {name}.", "Hmm, ja. Carry on.", "Jolly interesting.", "I say!", "Right-o.", "Noted - over.", "Ach, indeed." };
        static readonly string[] Joined = { "Welcome to the squadron, {name}!", "A new pilot - {name}! Let's see what you're made of.", "Willkommen, {name}. Try to keep up." };

        // ---------------- WW2 banks: Allied and Axis keyed by team, Japanese by nation ----------------

        enum Moment { KilledYou, YouKilledMe, BotWon, BotLost,
                      /// <summary>
                      /// The chat-reply moments are what Classify can return, along with Addressed,
                      /// which OnHumanChat uses for named bots.
                      /// </summary>
                      Hello, Gg, Laugh, Compliment, Insult, Question, Addressed, HowAreYou, Thanks, Reply,
                      /// <summary>
                      /// Joined and JoinedGunner are used only by OnHumanJoined.
                      /// </summary>
                      Joined, JoinedGunner }
        /// <summary>
        /// This enum is public because callers pass a value to OnEscort. Both escort maps hold an
        /// entry for each of its five values, so the indexer in OnEscort finds every key.
        /// </summary>
        public enum EscortCall { Start, BombRun, BomberLost, DoneGood, DoneBad }

        // American voice for WW2 Allied bots.
        static readonly Dictionary<Moment, string[]> Allied2 = new Dictionary<Moment, string[]>
        {
            { Moment.KilledYou, new[]{ "Splash one, {name}! Got you in my sights.", "Bandit down! Thanks for playing, {name}.", "Better luck next mission, {name}.", "That's one for the scoreboard, pal.", "You're toast, {name}!", "Hit the silk, {name}!", "Nothing personal, {name} - just business." } },
            { Moment.YouKilledMe, new[]{ "Nice shooting, {name} - I'll get you next time.", "Mayday, mayday! I'm going down!", "Tell my mother I tried.", "Lucky shot, {name}!", "Bailing out! You win this round, {name}.", "Dang, that hurt." } },
            { Moment.BotWon, new[]{ "Splash one!", "Another bogey down, boys!", "Hot dog - that's one for the squadron!", "Tally one, boys!" } },
            { Moment.BotLost, new[]{ "I'm hit! Bailing out!", "Mayday, mayday!", "Tell the boys I'm going down!", "Aw, nuts." } },
            { Moment.Hello, new[]{ "Howdy, {name}! Welcome to the squadron.", "Good morning, {name}! Let's go hunting.", "Hey there, {name}! Keep your head on a swivel." } },
            { Moment.Gg, new[]{ "Good game, boys - first round's on me!", "gg, {name}. Same time tomorrow?", "That one's going in the books!" } },
            { Moment.Laugh, new[]{ "Ha! That's a good one, {name}.", "Heh - keep laughing, pal.", "Ha ha! I'll be laughing on your six." } },
            { Moment.Compliment, new[]{ "Aw shucks, {name}, thanks!", "Appreciate it, {name}. Don't let it go to your head.", "Thanks, pal. You're not so bad yourself." } },
            { Moment.Insult, new[]{ "Say that to my face at ten thousand feet, {name}!", "Big talk for a guy in a flying coffin.", "Keep yapping, {name} - I'll see you up there.", "Oh yeah? Meet me over the field!" } },
            { Moment.Question, new[]{ "Beats me, {name}. Ask the Colonel.", "Search me, {name}!", "Good question, pal. No idea.", "Ask the ground crew - they know everything." } },
            { Moment.Addressed, new[]{ "Yeah, {name}? I'm a little busy up here.", "You talking to me, {name}?", "Go ahead, {name} - I'm listening.", "Say again, {name}? Engine's loud." } },
            { Moment.HowAreYou, new[]{ "Swell, {name} - only one engine on fire.", "Can't complain, pal. You?", "Fit as a fiddle! How about you?" } },
            { Moment.Thanks, new[]{ "Don't mention it, {name}.", "Anytime, pal.", "Glad to help, {name}." } },
            { Moment.Reply, new[]{ "Roger that, {name}.", "Copy.", "Sounds good, pal.", "Wilco.", "You bet." } },
            { Moment.Joined, new[]{ "Welcome aboard, {name}! Let's see what you've got.", "New pilot on the roster - welcome, {name}!", "Glad to have you, {name}. Stay sharp." } },
            { Moment.JoinedGunner, new[]{ "Gunner {name} on the howitzers - give 'em hell!", "New gun crew - welcome, {name}! Don't hit us!", "Glad you're on the guns, {name}!" } },
        };
        /// <summary>
        /// The WW2 bank for non-Allied bots whose nation value is not 2, as chosen in Pick.
        /// </summary>
        static readonly Dictionary<Moment, string[]> Axis2 = new Dictionary<Moment, string[]>
        {
            { Moment.KilledYou, new[]{ "Abschuss! Horrido, {name}!", "Zu langsam, {name}!", "Achtung, {name} - der Himmel gehoert mir.", "Auf Wiedersehen, {name}!", "Direkt ins Ziel!", "Ein Gegner weniger.", "Too easy, {name}. Zu einfach!" } },
            { Moment.YouKilledMe, new[]{ "Verdammt! Gut geschossen, {name}.", "Ich springe ab! Mein Motor brennt!", "Notlandung! Well flown, {name}.", "Respekt, {name}. Beim naechsten Mal.", "Donnerwetter, my wing!", "Ach, ein Glueckstreffer!" } },
            { Moment.BotWon, new[]{ "Abschuss! Horrido!", "Ein Gegner weniger!", "Meisterhaft! Noch einer!", "Donnerwetter - another one falls!" } },
            { Moment.BotLost, new[]{ "Mein Motor! Ich stuerze ab!", "Verdammt - Treffer!", "Ach nein, I'm hit!", "Ich springe ab!" } },
            { Moment.Hello, new[]{ "Guten Tag, {name}! Welcome to the Staffel.", "Willkommen, {name}. Guten Flug!", "Hallo {name} - Hals- und Beinbruch!" } },
            { Moment.Gg, new[]{ "Gut gespielt, {name}! gg.", "Ein gutes Spiel, Kameraden.", "gg, {name}. Bis zum naechsten Mal!" } },
            { Moment.Laugh, new[]{ "Ha! Lach nur, {name}.", "Haha - sehr komisch, {name}.", "Ha ha! Wir sehen uns am Himmel." } },
            { Moment.Compliment, new[]{ "Danke, {name}! Sehr freundlich.", "Vielen Dank - aber Schmeicheln hilft nicht.", "Ach, zu guetig, {name}." } },
            { Moment.Insult, new[]{ "Freche Worte, {name}! Triff mich in der Luft.", "Sag das auf zehntausend Fuss, {name}.", "Grosse Worte fuer so einen kleinen Piloten.", "Wir werden sehen, wer zuletzt lacht." } },
            { Moment.Question, new[]{ "Keine Ahnung, {name}. Frag den Kommandeur.", "Gute Frage, {name} - wer weiss?", "Hmm, ja... das weiss nur der Wettergott." } },
            { Moment.Addressed, new[]{ "Ja, {name}? Ich bin gerade beschaeftigt.", "Sprich lauter, {name} - der Motor ist laut.", "Du rufst, {name}? Ich hoere.", "Is that a challenge, {name}? Gern!" } },
            { Moment.HowAreYou, new[]{ "Bestens, {name}! Nur ein Motor brennt.", "Kann nicht klagen. Und du?", "Es geht - und selbst?" } },
            { Moment.Thanks, new[]{ "Bitte schoen, {name}.", "Gern geschehen.", "Kein Problem, Kamerad." } },
            { Moment.Reply, new[]{ "Jawohl, {name}.", "Verstanden.", "Ja, ja. Weitermachen.", "Alles klar.", "Na gut." } },
            { Moment.Joined, new[]{ "Willkommen, {name}! Zeig, was du kannst.", "Ein neuer Pilot - willkommen, {name}!", "Guten Flug, {name}." } },
            { Moment.JoinedGunner, new[]{ "Kanonier {name} an der Haubitze - Feuer frei!", "Neue Geschuetzmannschaft - willkommen, {name}!", "Zeig uns, was du kannst, {name}." } },
        };
        /// <summary>
        /// The WW2 bank for non-Allied bots whose record has nation value 2.
        /// </summary>
        static readonly Dictionary<Moment, string[]> Japanese2 = new Dictionary<Moment, string[]>
        {
            { Moment.KilledYou, new[]{ "Yoshi! Another one falls, {name}!", "Gomen nasai, {name}. Not sorry.", "Too slow, {name}!", "Sayonara, {name}!", "Ichi! One more for the Zero.", "My Zero is faster, {name}!" } },
            { Moment.YouKilledMe, new[]{ "Sugoi, {name}! Well shot.", "Kuso! My plane!", "Itai! I will return, {name}.", "Next time, {name}. Ganbarimasu!" } },
            { Moment.BotWon, new[]{ "Yatta! Another one down!", "Ichi ban! One more!", "Sugoi! Hit!" } },
            { Moment.BotLost, new[]{ "Kuso! I am hit!", "Aa... my wing!", "Mada mada! Not finished!" } },
            { Moment.Hello, new[]{ "Konnichiwa, {name}! Good hunting.", "Yoroshiku, {name}.", "Ohayo, {name}! Ready to fly?" } },
            { Moment.Gg, new[]{ "Otsukare, {name}! gg.", "Good game, {name}. Arigato!", "Yoi shobu - good match!" } },
            { Moment.Laugh, new[]{ "Ha ha! Omoshiroi, {name}!", "Heh. Laugh now, {name}.", "Hahaha! Very funny." } },
            { Moment.Compliment, new[]{ "Arigato, {name}!", "Domo arigato. You fly well too.", "Kyoshuku desu, {name}." } },
            { Moment.Insult, new[]{ "Hmph! Say that in the sky, {name}.", "Baka! Meet me over the field.", "Big words, {name}. Show me in the air." } },
            { Moment.Question, new[]{ "Wakarimasen, {name}. I do not know.", "Hmm... ask the commander, {name}.", "Sa... who can say?" } },
            { Moment.Addressed, new[]{ "Hai, {name}?", "Yes, {name}? I am busy flying.", "Hai, hai - I am listening." } },
            { Moment.HowAreYou, new[]{ "Genki desu, {name}! You?", "Fine - only one wing on fire.", "Daijobu! And you?" } },
            { Moment.Thanks, new[]{ "Do itashimashite, {name}.", "Iie, iie. Anytime.", "My pleasure, {name}." } },
            { Moment.Reply, new[]{ "Hai, {name}.", "Wakarimashita.", "Sou desu ne.", "Ryokai!", "Understood." } },
            { Moment.Joined, new[]{ "Yokoso, {name}! Show us your skill.", "Welcome, {name}. Yoroshiku!", "A new pilot - welcome, {name}!" } },
            { Moment.JoinedGunner, new[]{ "Gunner {name}! Fire at will - ganbatte!", "Welcome to the guns, {name}. Yoroshiku!", "Show us your aim, {name}!" } },
        };

        // Bomber-run escort chatter when a human is present - the fighters above the formation call
        // warnings and advice. Sent via TryBot with guaranteed:true and a short extra delay past the
        // usual 0.7-2s say-time jitter.
        static readonly Dictionary<EscortCall, string[]> Escort1 = new Dictionary<EscortCall, string[]>
        {
            { EscortCall.Start, new[]{ "Airships away, chaps! Stay on their wingtips.", "Chocks away - guard the airships, {name}!", "Keep the Hun off our big ladies, what?", "Tally-ho! Stick close to the airships." } },
            { EscortCall.BombRun, new[]{ "Bombs away soon - keep those Huns off them!", "Here comes the town! Protect the airships!", "Flak ahead, chaps - steady now.", "The bomb run begins! Eyes open, {name}." } },
            { EscortCall.BomberLost, new[]{ "An airship is down! Dash it all!", "We've lost a big lady - close ranks!", "Blast! They got one of the airships.", "Hold the line, chaps - they're picking us off!" } },
            { EscortCall.DoneGood, new[]{ "Splendid show, chaps! The airships got through.", "Jolly good flying - drinks all round!", "Mission accomplished. Good show, {name}!" } },
            { EscortCall.DoneBad, new[]{ "Dreadful business. We lost the whole stream.", "No airships left... a sad day for the squadron.", "We'll do better next sortie, chaps." } },
        };
        /// <summary>
        /// Escort lines used in the WW2 era; OnEscort uses Escort1 for every other era.
        /// </summary>
        static readonly Dictionary<EscortCall, string[]> Escort2 = new Dictionary<EscortCall, string[]>
        {
            { EscortCall.Start, new[]{ "Bombers are away, boys! Stick to their wings.", "Little Friends on station - protect the Forts, {name}!", "Keep the bandits off the heavies, boys!", "Escort up! Stay tight on the bombers." } },
            { EscortCall.BombRun, new[]{ "Bomb run coming up - protect the bombers!", "Flak ahead, boys - stay sharp!", "Here comes the target! Keep 'em covered, {name}.", "IP in sight! Bombers need us now." } },
            { EscortCall.BomberLost, new[]{ "Fort going down! Anyone see chutes?", "We lost a bomber! Close it up, boys!", "Mayday on the heavies - get those bandits!", "Dang, they got one. Protect the rest!" } },
            { EscortCall.DoneGood, new[]{ "Bombs away and the Forts are heading home! Nice work, {name}.", "Mission complete, boys - first round's on me!", "Good job, everybody. The bombers made it." } },
            { EscortCall.DoneBad, new[]{ "No bombers left to bring home... rough day.", "We lost the whole stream. Tough one, boys.", "Next mission we do better, fellas." } },
        };
        /// <summary>
        /// The WW1 gunner welcome bank. It is passed directly as the fallback in OnHumanJoined
        /// because BankFor(Moment) has no case for JoinedGunner.
        /// </summary>
        static readonly string[] JoinedGunner = { "Gunner {name} on the guns - mind the counter-battery!", "A new gun crew - {name}! Try not to hit us.", "Kanonier {name}, ja? Zeig uns, was du kannst." };

        // ------------ public hooks ------------

        /// <summary>A human just joined (as a pilot or a gunner) - one of the bots may welcome them.</summary>
        public static void OnHumanJoined(string human, bool gunner = false)
        {
            // Only the host or server speaks for bots; clients return here so a line is not posted
            // twice.
            if (!Authority()) return;
            var mm = MatchManager.I;
            if (mm == null) return;
            var bots = new System.Collections.Generic.List<PilotRecord>();
            // Bots are every record whose isHuman is false.
            foreach (var r in mm.Records) if (!r.isHuman) bots.Add(r);
            // Random.value above 0.7 skips the welcome, so roughly seven joins in ten get one.
            if (bots.Count == 0 || Random.value > 0.7f) return;
            var bot = bots[Random.Range(0, bots.Count)];
            // The call is guaranteed, so it ignores the cooldowns but still resets them. The extra
            // 2s plus the 0.7-2s jitter puts the welcome 2.7-4s after the join.
            TryBot(bot.name, bot.team, gunner ? Pick(Moment.JoinedGunner, bot.name, bot.team, JoinedGunner)
                                              : Pick(Moment.Joined, bot.name, bot.team, Joined), human, 1f, true, 2f);
        }

        /// <summary>A bomber-escort moment - an Allied bot calls it out. The bank is picked by era only.</summary>
        public static void OnEscort(EscortCall call)
        {
            // Escort calls are skipped when no human would see them; HumansPresent decides that.
            if (!Authority() || !HumansPresent()) return;
            var mm = MatchManager.I; if (mm == null) return;
            // an allied-side bot to say it (these only matter when a human is listening)
            var alliedBots = new System.Collections.Generic.List<PilotRecord>();
            // Only Allied bots make escort calls, whatever the era.
            foreach (var r in mm.Records) if (!r.isHuman && r.team == Team.Allies) alliedBots.Add(r);
            if (alliedBots.Count == 0) return;
            // The bank is chosen by era alone, with no nation split; WW2 uses Escort2 and any
            // other era uses Escort1.
            string[] bank = (MatchRules.CurrentEra == Era.WW2 ? Escort2 : Escort1)[call];
            var bot = alliedBots[Random.Range(0, alliedBots.Count)];
            // The first human in AllHumans fills {name}. With no humans the name stays empty, and
            // TryBot then substitutes "old chap".
            string who = ""; foreach (var h in mm.AllHumans()) { who = h.name; break; }
            // Start waits an extra 3s, which is 3.7-5s in total, while later calls wait only 0.5s,
            // or 1.2-2.5s.
            TryBot(bot.name, bot.team, bank, who, 1f, true, call == EscortCall.Start ? 3f : 0.5f);
        }

        /// <summary>After a plane kill: bot pilot calls the shot on a human;
        /// or a bot a human just knocked down answers back.</summary>
        public static void OnPlaneKill(Owner attacker, Damageable victim)
        {
            // Only kills of planes take part; any other TargetKind, or a null victim, returns.
            if (!Authority() || victim == null || victim.kind != TargetKind.Plane) return;
            // Whether the victim is human is read from the Owner component on the victim's object,
            // not from the Damageable itself.
            bool victimHuman = IsHumanPilot(victim);
            bool attackerHuman = attacker != null && attacker.isHuman;
            // A bot counts as the attacker only when it is on a different team from the victim, so
            // kills on its own team fall through every branch.
            bool attackerBot = attacker != null && !attacker.isHuman && attacker.team != victim.team;

            // Case 1: a bot downs a human and taunts them, with a 0.8 chance after the cooldowns.
            if (attackerBot && victimHuman)
            {
                // The bot's own team chooses between the RAF and German WW1 banks; in WW2 Pick
                // overrides that choice by team and nation.
                TryBot(attacker.playerName, attacker.team, Pick(Moment.KilledYou, attacker.playerName, attacker.team, KilledYouAllied, KilledYouCentral), victim.displayName, 0.8f, false);
            }
            else if (attackerHuman && !victimHuman && attacker.team != victim.team)
            {
                // Case 2: a human downs an enemy bot, and the victim bot answers with a 0.9
                // chance, using the attacker's name.
                TryBot(victim.displayName, victim.team, Pick(Moment.YouKilledMe, victim.displayName, victim.team, YouKilledMeAllied, YouKilledMeCentral), attacker.playerName, 0.9f, false);
            }
            else if (attackerBot && !victimHuman && HumansPresent() && Time.time - lastBotVsBot > BotVsBotCooldown)
            {
                // bot vs bot with a human listening: occasional post-kill banter both ways
                lastBotVsBot = Time.time;
                // Case 3 needs a human to be listening and at least 22s since the last
                // bot-versus-bot exchange. The winner's line rolls at 0.6, with an empty name.
                TryBot(attacker.playerName, attacker.team, Pick(Moment.BotWon, attacker.playerName, attacker.team, BotWonAllied, BotWonCentral), "", 0.6f, false);
                // The loser's line gets an extra 1.4s delay so it arrives after the winner's line
                // if both are sent.
                TryBot(victim.displayName, victim.team, Pick(Moment.BotLost, victim.displayName, victim.team, BotLostAllied, BotLostCentral), "", 0.5f, false, extraDelay: 1.4f);
            }
        }

        /// <summary>A human chatted in text box: a message that names a bot
        /// gets a reply from that bot; otherwise maybe a random bot answers.</summary>
        public static void OnHumanChat(string human, string text)
        {
            // Blank or whitespace-only messages are ignored.
            if (!Authority() || string.IsNullOrWhiteSpace(text)) return;
            var mm = MatchManager.I; if (mm == null) return;
            var bots = new List<PilotRecord>();
            foreach (var r in mm.Records)
                if (!r.isHuman) bots.Add(r);
            if (bots.Count == 0) return;

            // The text is lowered once here; NamesBot and Classify both expect lowercase input.
            string low = text.ToLowerInvariant();
            PilotRecord named = null;
            // The first bot in record order whose name matches wins, so a message that names two
            // bots gets only one reply.
            foreach (var r in bots)
                if (NamesBot(low, r.name)) { named = r; break; }

            // The tone is classified before the named check, because a named bot replies in the
            // same tone as the message.
            Moment m = Classify(low);

            if (named != null)
            {
                // A named bot turns a plain reply or a question into an Addressed line; insults,
                // thanks and the other tones keep their own bank. For example, "wolfe, where are
                // you?" gets an Addressed line.
                string[] bank = BankFor((m == Moment.Reply || m == Moment.Question) ? Moment.Addressed : m, named.name, named.team);
                // Being named guarantees a reply, so this path ignores both cooldowns and the
                // chance roll.
                TryBot(named.name, named.team, bank, human, 1f, true);
                return;
            }

            // unprompted: mostly hold back, so the room isn't a wall of bot chatter
            if (Time.time - lastAny < GlobalCooldown) return;
            // After the global cooldown, about 35% of unprompted messages get no reply.
            if (Random.value > 0.65f) return;
            var pick = bots[Random.Range(0, bots.Count)];
            // A chance of 1 still passes through TryBot's global and per-bot cooldowns, so this
            // bot may stay silent if it spoke within 15s.
            TryBot(pick.name, pick.team, BankFor(m, pick.name, pick.team), human, 1f, false);
        }

        // ------------ helpers ------------

        static int NationOf(string bot)
        {
            // The nation is looked up by matching the record name. A null manager, an empty name
            // or no match all give 0, which Pick treats as not Japanese.
            var mm = MatchManager.I;
            if (mm == null || string.IsNullOrEmpty(bot)) return 0;
            // The first record with this name wins if names repeat.
            foreach (var r in mm.Records) if (r.name == bot) return r.nation;
            return 0;
        }

        /// <summary>Era- and nation-aware line pick. In WW2, Allied bots get Allied2; the other side
        /// splits on the bot's nation: Japanese bots get Japanese2, the rest Axis2.</summary>
        static string[] Pick(Moment m, string bot, Team team, string[] ww1)
        {
            // Any era other than WW2 uses the WW1 bank passed in.
            if (MatchRules.CurrentEra != Era.WW2) return ww1;
            // The Allied team always gets Allied2. Any other team gets Japanese2 when the bot's
            // record has nation value 2, and Axis2 otherwise.
            var map = team == Team.Allies ? Allied2 : (NationOf(bot) == 2 ? Japanese2 : Axis2);
            string[] wwii;
            // If a WW2 map has no entry for the moment, the WW1 bank is returned instead.
            return map.TryGetValue(m, out wwii) ? wwii : ww1;
        }

        // pick the right bank for this bot - Allied (RAF) vs Central (Imperial German), era picks the flavor
        static string[] Pick(Moment m, string bot, Team team, string[] ww1Allied, string[] ww1Central)
            => Pick(m, bot, team, team == Team.Allies ? ww1Allied : ww1Central);

        /// <summary>
        /// True when a NetSession exists and is not in Client mode. With no NetSession at all, no
        /// bot lines are produced.
        /// </summary>
        static bool Authority()
        {
            var ns = NetSession.I;
            return ns != null && ns.Mode != NetMode.Client;
        }

        /// <summary>
        /// This expects a non-null Damageable, which OnPlaneKill checks before calling it.
        /// </summary>
        static bool IsHumanPilot(Damageable d)
        {
            var o = d.GetComponent<Owner>();
            return o != null && o.isHuman;
        }

        /// <summary>
        /// A remote human always counts as present. A local human counts only while inBattle, so a
        /// host who is not in battle does not.
        /// </summary>
        static bool HumansPresent()
        {
            // A missing MatchManager counts as no humans present.
            var mm = MatchManager.I; if (mm == null) return false;
            foreach (var h in mm.AllHumans()) if (h.inBattle || !h.isLocal) return true;
            return false;
        }

        // name match: the full callsign, or its last word when that is at least 4 letters long
        static bool NamesBot(string lowMessage, string botName)
        {
            // The bot name is lowered to match the lowered message; a null botName would throw
            // here.
            string b = botName.ToLowerInvariant();
            // Containment, not whole-word matching: the name can appear anywhere inside the
            // message.
            if (lowMessage.Contains(b)) return true;
            int ws = b.LastIndexOf(' ');
            // The last word must have at least 4 characters. For example, "lt wolfe" has its last
            // space at 2, so 8-2-1=5 and "wolfe" alone matches. A last word of 2 characters, such
            // as "ek", needs the full name.
            return ws >= 0 && b.Length - ws - 1 >= 4 && lowMessage.Contains(b.Substring(ws + 1));
        }

        // crude tone read - first hit wins; rough is the point, these are canned lines
        static Moment Classify(string t)
        {
            // The banks are checked in a fixed order, and the first substring hit decides the
            // tone. Because "bad " has a trailing space, "bad" at the very end of a message does
            // not match.
            string[] insults = { "noob", "suck", "trash", "terrible", "stupid", "idiot", "lame", "bad ", "loser", "garbage" };
            string[] laughs = { "lol", "haha", "lmao", "hehe" };
            string[] praise = { "nice", "good shot", "well played", "wp", "great", "impressive", "good job" };
            // Insults are checked first, so "nice shot, idiot" is classed as an Insult rather than
            // a Compliment.
            foreach (var w in insults) if (t.Contains(w)) return Moment.Insult;
            if (t.Contains("how are you") || t.Contains("how r u") || t.Contains("how you doing")) return Moment.HowAreYou;
            // Thanks comes before Gg, so "thanks, gg" gets a Thanks line.
            if (t.Contains("thank") || t.Contains("thx")) return Moment.Thanks;
            if (t.Contains("gg") || t.Contains("good game")) return Moment.Gg;
            // Laughs come before praise, so "nice lol" gets a Laugh line.
            foreach (var w in laughs) if (t.Contains(w)) return Moment.Laugh;
            foreach (var w in praise) if (t.Contains(w)) return Moment.Compliment;
            // Greetings are matched only at the start of the message for hi/hello/hey, but
            // anywhere for the two phrases.
            if (t.StartsWith("hi") || t.StartsWith("hello") || t.StartsWith("hey") || t.Contains("greetings") || t.Contains("good morning")) return Moment.Hello;
            // A question mark is the last rule, so "hey, ready?" is a Hello and not a Question.
            if (t.Contains("?")) return Moment.Question;
            // Anything unmatched falls back to a generic Reply line.
            return Moment.Reply;
        }

        /// <summary>
        /// This gets the WW1 bank for the moment, then lets Pick swap in the WW2 era or nation
        /// bank.
        /// </summary>
        static string[] BankFor(Moment m, string bot, Team team) => Pick(m, bot, team, BankFor(m));

        static string[] BankFor(Moment m)
        {
            // Reply, and any moment not listed here such as the kill moments or JoinedGunner,
            // falls to the default Reply bank.
            switch (m)
            {
                case Moment.Hello: return Hello;
                case Moment.Gg: return Gg;
                case Moment.Laugh: return Laugh;
                case Moment.Compliment: return Compliment;
                case Moment.Insult: return Insult;
                case Moment.Question: return Question;
                case Moment.Addressed: return Addressed;
                case Moment.HowAreYou: return HowAreYou;
                case Moment.Thanks: return Thanks;
                case Moment.Joined: return Joined;
                default: return Reply;
            }
        }

        // send one bot line with cooldown + chance. Not a repeat-avoidance memory beyond per-bot cooldown -
        // good enough for canned banks of 7ish lines.
        static void TryBot(string bot, Team team, string[] bank, string humanName, float chance, bool guaranteed, float extraDelay = 0f)
        {
            // A missing bot name or an empty bank ends the call silently, without touching the
            // cooldowns.
            if (string.IsNullOrEmpty(bot) || bank == null || bank.Length == 0) return;
            if (!guaranteed)
            {
                // Non-guaranteed lines must pass, in order, the global cooldown, the per-bot
                // cooldown and a chance roll. Random.value above chance rejects, so a chance of
                // 0.8 speaks about 80% of the time.
                if (Time.time - lastAny < GlobalCooldown) return;
                if (lastByBot.TryGetValue(bot, out float t) && Time.time - t < PerBotCooldown) return;
                if (Random.value > chance) return;
            }
            // Both timers are reset even for guaranteed lines. A guaranteed welcome therefore
            // holds back unprompted chatter for 3.5s, and that bot's unprompted lines for 15s.
            lastAny = Time.time; lastByBot[bot] = Time.time;
            // Every {name} in the chosen line is replaced. A null or empty human name becomes "old
            // chap", which is why the bot-versus-bot and no-human calls still read naturally.
            string line = bank[Random.Range(0, bank.Length)].Replace("{name}", string.IsNullOrEmpty(humanName) ? "old chap" : humanName);
            // Random.Range on floats gives 0.7-2s, and extraDelay is added on top of that.
            float delay = extraDelay + Random.Range(0.7f, 2f);      // feels like someone typing
            // The coroutine runs on the NetSession object because this static class has no
            // MonoBehaviour. Without a NetSession the line is dropped, but the cooldowns have
            // already been reset.
            var ns = NetSession.I; if (ns != null) ns.StartCoroutine(Say(bot, team, line, delay));
        }

        /// <summary>
        /// This waits out the delay, then posts through NetSession's chat relay as if the bot had
        /// typed the line.
        /// </summary>
        static IEnumerator Say(string bot, Team team, string line, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The post happens after the wait, so a bot that has since left the match can still
            // have its line posted.
            NetSession.Post(bot, 1, team, line);
        }
    }
}
