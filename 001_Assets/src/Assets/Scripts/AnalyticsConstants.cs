// The labels the game's analytics events carry (TripeaksAnalyticsV2): inventory items and sources, UI events,
// starter pack states and the reasons the store is shown.
public static class AnalyticsConstants
{
    public static class Inventory
    {
        public const string ITEM_GEM = "gem";
        public const string ITEM_WILD = "wild";
        public const string ITEM_VOLCANO = "volcano";
        public const string ITEM_REDSTAR_BOOSTER = "redstar_booster";
        public const string ITEM_BOOSTER = "booster";
        public const string ITEM_VIPPASS = "vip_pass";
        public const string ITEM_MEDALLION = "medallion";
        public const string ITEM_GIFTBOX = "giftbox";
        public const string ITEM_ENTRY_TICKET = "entry_ticket";
        public const string ITEM_FREEPLAY_TIMER = "freeplay_timer";
        public const string ITEM_TRIBUTE_TIMER = "tribute_timer";

        public const string SOURCE_INGAME_USE = "ingame_use";
        public const string SOURCE_QUESTS = "quests";
        public const string SOURCE_RECOVERED = "recovered";
        public const string SOURCE_POIS_TREASURE = "pois_treasure";
        public const string SOURCE_TOTEM = "totem";
        public const string SOURCE_SPECIAL_OFFER = "special_offer";
        public const string SOURCE_GIFTSHOP = "giftshop";
    }

    public static class UIEvent
    {
        public const string STARTER_PACK = "starter_pack";
        public const string DIALOG_SHOW = "dialog_show";
    }

    public static class StarterPack
    {
        public const string STATUS_ACTIVATE = "activate";
        public const string STATUS_COUNTDOWN = "countdown";
        public const string STATUS_REACTIVATE = "reactivate";
        public const string STATUS_AFTER_COUNTDOWN = "after_countdown";
    }

    public static class ShowStoreReason
    {
        public const string HUD = "hud";
    }
}
