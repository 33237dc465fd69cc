/*
 * Shared event types for application-level analytics, covering lifecycle steps, sound, app rating
 * and views. Each field is one instance built when the class is first used. AppRatingAnalytic
 * takes AppRating from here and pairs it with the Application class.
 */
namespace Raltero.Api
{
    public static class ApplicationEventTypes
    {
        public static readonly AnalyticEventType Install = new AnalyticEventType("Install");
        public static readonly AnalyticEventType InstallAttribution = new AnalyticEventType("InstallAttribution");
        public static readonly AnalyticEventType Upgrade = new AnalyticEventType("Upgrade");
        public static readonly AnalyticEventType Launch = new AnalyticEventType("Launch");
        public static readonly AnalyticEventType Pause = new AnalyticEventType("Pause");
        public static readonly AnalyticEventType Resume = new AnalyticEventType("Resume");
        public static readonly AnalyticEventType Sound = new AnalyticEventType("Sound");
        public static readonly AnalyticEventType AppRating = new AnalyticEventType("AppRating");

        public static readonly AnalyticEventType View = new AnalyticEventType("View");
    }
}
