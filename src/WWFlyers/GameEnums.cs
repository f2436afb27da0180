namespace WWFlyers
{
    /// What a player does in battle; sent as a byte (the lobby list reads 1 = gunner, 2 = infantry).
    public enum PlayerRole { Pilot = 0, Gunner = 1, Soldier = 2 }

    /// Infantry class: an index into SoldierClasses.All (Support is the machine gunner).
    public enum SoldierClass { Assault = 0, Support = 1, Sniper = 2 }

    /// What a Damageable is, for targeting masks (1 << kind) and the loss counts. The name is shown.
    public enum TargetKind { Plane = 0, Tank = 1, Gun = 2, Soldier = 3, Structure = 4, VirtualSoldier = 5 }

    /// Phase of the match; the default (Menu) is the main menu, before any lobby.
    public enum MatchState { Menu = 0, Lobby = 1, Playing = 2, Ended = 3 }

    /// A bindable action (Controls). The name is part of the saved binding's key.
    public enum Act
    {
        /// <summary>
        /// Bindings are saved under the action's name, so renaming an entry loses its saved
        /// binding. Numeric values follow declaration order, so Climb is 0.
        /// </summary>
        Climb, Dive, TurnLeft, TurnRight, RudderLeft, RudderRight, ThrottleUp, ThrottleDown, PlaneFire, Bomb, Camera, BailOut,
        FootForward, FootBack, FootLeft, FootRight, FootFire, FootGrenade, FootJump, FootSprint,
        LookLeft, LookRight, LookUp, LookDown,
        GunLeft, GunRight, GunUp, GunDown, CannonFire, Binoculars, BinoRaise, Back, ZoomIn, ZoomOut,
        TrimLonger, TrimShorter, TrimReset, FineAim,
        Confirm, Menu, Scoreboard, Chat, Help, TeamOrder
    }
}
