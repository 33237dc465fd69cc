/*
 * Shared event types for in-game analytics, built once when the class is first used.
 * ExitGameAnalytic pairs Play with verb End. GameStatsAnalyticEvent takes its type as a parameter,
 * so any of these can tag a stats summary.
 */
namespace Raltero.Api
{
    public static class GameEventTypes
    {
        public static readonly AnalyticEventType Play = new AnalyticEventType("Play");
        public static readonly AnalyticEventType Resume = new AnalyticEventType("Resume");
        public static readonly AnalyticEventType Wager = new AnalyticEventType("Wager");
        public static readonly AnalyticEventType Result = new AnalyticEventType("Result");
        public static readonly AnalyticEventType AutoSpin = new AnalyticEventType("AutoSpin");
        public static readonly AnalyticEventType MiniGame = new AnalyticEventType("MiniGame");
        public static readonly AnalyticEventType Custom = new AnalyticEventType("Custom");
        public static readonly AnalyticEventType UserSpinConfig = new AnalyticEventType("UserSpinConfig");
        public static readonly AnalyticEventType Paytable = new AnalyticEventType("Paytable");
        public static readonly AnalyticEventType PlayTime = new AnalyticEventType("PlayTime");
    }
}
