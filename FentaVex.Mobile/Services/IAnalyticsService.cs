namespace FentaVex.Mobile.Services
{
    /// <summary>
    /// The platform's analytics, handed in by its initializer.
    /// </summary>
    public interface IAnalyticsService
    {
        void LogEvent(string eventName, string value = null);
    }
}
