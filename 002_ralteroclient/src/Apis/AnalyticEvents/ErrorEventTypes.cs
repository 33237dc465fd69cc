/*
 * Shared event types for error analytics; ErrorMessageAnalytic uses Message as its default.
 */
namespace Raltero.Api
{
    public static class ErrorEventTypes
    {
        public static readonly AnalyticEventType Exception = new AnalyticEventType("Exception");
        public static readonly AnalyticEventType Message = new AnalyticEventType("Message");
    }
}
