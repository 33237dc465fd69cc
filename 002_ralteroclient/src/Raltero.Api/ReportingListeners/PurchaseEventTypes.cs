namespace Raltero.Api 
{
    /// <summary>
    /// This class provides values for commonly used purchase event types.
    /// </summary>
    public static class PurchaseEventTypes
    {
        public static readonly AnalyticEventType Bundle = new AnalyticEventType("Bundle");
        public static readonly AnalyticEventType Boost = new AnalyticEventType("Boost");
    }
}
