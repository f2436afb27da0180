namespace WWFlyers
{
    /// A side. Cast to an index (0..2) and sent as a byte; None = 0 is an untouched, neutral unit.
    public enum Team { None = 0, Allies = 1, Central = 2, Neutral = None }

    /// The war being fought. The name is part of the high-score key (high_scores.json).
    public enum Era { WW1 = 0, WW2 = 1 }

    /// The kind of round. The name is part of the high-score key (high_scores.json).
    public enum GameMode { Classic = 0, Escort = 1 }

    /// A team's standing order for its bots; the values match the order menu's digits 0..7.
    public enum BotOrder { Free = 0, Planes, Tanks, Cannons, Defend, Troops, Transports, DefendBombers }
}
