/*
 * Maps teams to display names, opposites and colours, and keeps each team's standing bot order
 * together with the pilot who gave a defend order. TeamOrders holds its state in static arrays
 * indexed by the team's integer value. Issue writes both arrays and posts the order text,
 * Commander reads the giver back, and SetDefault and Reset clear it.
 */
using UnityEngine;

namespace WWFlyers
{
    public static class TeamInfo
    {
        public static string Name(Team t)
        {
            switch (t)
            {
                // The Central team's name follows the current era, so it changes when
                // MatchRules.SetEra runs.
                case Team.Central: return MatchRules.CurrentEra == Era.WW2 ? "Axis" : "Central Powers";
                case Team.Allies:  return "Allies";
                default:           return "Neutral";
            }
        }

        public static Team Opposite(Team t)
        {
            if (t == Team.Central) return Team.Allies;
            if (t == Team.Allies)  return Team.Central;
            // Any team other than Central or Allies maps to None.
            return Team.None;
        }

        public static Color Colour(Team t)
        {
            switch (t)
            {
                case Team.Central: return new Color(0.8f, 0.25f, 0.2f);
                case Team.Allies:  return new Color(0.25f, 0.45f, 0.85f);
                default:           return Color.gray;
            }
        }
    }

    /// <summary>A team's standing order for its bots, and the pilot who gave a "defend me" order.</summary>
    public static class TeamOrders
    {
        static readonly BotOrder[] order = new BotOrder[3];     // indexed by team
        static readonly global::WWFlyers.Human[] giver = new global::WWFlyers.Human[3];   // the pilot behind each order

        public static BotOrder Get(Team t) { return order[(int)t]; }

        /// <summary>The pilot an order is held behind, while he is in battle and alive, or null.</summary>
        public static Damageable Commander(Team t)
        {
            var h = giver[(int)t];
            // Returns the giver's Damageable only while he is in battle and his dmg is present and
            // not dead; otherwise null, while the order itself stays in place.
            return h == null || !h.inBattle || h.dmg == null || h.dmg.Dead ? null : h.dmg;
        }

        /// <summary>
        /// Clears the giver, so a Defend set here has no commander.
        /// </summary>
        public static void SetDefault(Team t, BotOrder o) { order[(int)t] = o; giver[(int)t] = null; }

        public static void Reset() { for (int i = 0; i < order.Length; i++) { order[i] = BotOrder.Free; giver[i] = null; } }

        public static string Text(BotOrder o)
        {
            switch (o)
            {
                case BotOrder.Planes:     return "All pilots: attack the enemy planes!";
                case BotOrder.Tanks:      return "All pilots: attack the enemy tanks!";
                case BotOrder.Cannons:    return "All pilots: attack the enemy cannons!";
                case BotOrder.Troops:     return "All pilots: attack the enemy troops!";
                case BotOrder.Transports: return "All pilots: attack the enemy transports on the road!";
                case BotOrder.Defend:     return "All pilots: defend me!";
                case BotOrder.DefendBombers: return "All pilots: defend the bombers! Stay in formation.";
                default:                  return "All pilots: hunt at will.";
            }
        }

        public static void Issue(global::WWFlyers.Human h, BotOrder o)
        {
            if (h == null || h.team == Team.None) return;
            order[(int)h.team] = o;
            // Only a Defend order keeps its giver; any other order drops the previous one.
            giver[(int)h.team] = o == BotOrder.Defend ? h : null;
            // Announces the order under the pilot's name and team, using the same text that Text
            // returns.
            global::WWFlyers.Net.NetSession.Post(h.name, 0, h.team, Text(o));
        }
    }
}
