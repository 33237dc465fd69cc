/*
 * Shared event types for announcement analytics; the impression, click and close announcement
 * events each pass one of these three.
 */
namespace Raltero.Api
{
    public static class AnnouncementEventTypes
    {
        public static readonly AnalyticEventType Impression = new AnalyticEventType("Impression");
        public static readonly AnalyticEventType Click = new AnalyticEventType("Click");
        public static readonly AnalyticEventType Close = new AnalyticEventType("Close");
    }
}
