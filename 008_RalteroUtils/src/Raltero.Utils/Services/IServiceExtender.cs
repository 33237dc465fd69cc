namespace Raltero.Utils.Services
{
    /// <summary>
    /// Interface for providers to be hooked in/out of a running service provider environment.
    /// </summary>
    public interface IServiceExtender
    {
        /// <summary>
        /// Called on service attachment
        /// </summary>
        void OnStart(IServiceDiscovery serviceProvider);

        /// <summary>
        /// Called on service removal.
        /// </summary>
        void OnStop(IServiceDiscovery serviceProvider);
    }
}
