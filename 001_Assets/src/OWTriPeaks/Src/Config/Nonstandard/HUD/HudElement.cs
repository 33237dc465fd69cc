// The parts of the HUD that each screen shows or hides; the value is the index into HudState.state.
public enum HudElement
{
    FREE,
    CLUBS,
    QUESTS,
    VIP,
    COIN_METER,
    BUY,
    MENU,
    LEADERBOARD,
    EXPERT,
    WORLD,
    MAP,
    EXIT,
    INBOX,
    SHARE,
    CHAT,
}

// The screens that have a HUD state; the value is the index into HudCfg.hudStates.
public enum UIScreen
{
    ISLAND,
    TREASURE_SHRINE,
    CLUB_MAIN,
    CLUB_PERK,
}
