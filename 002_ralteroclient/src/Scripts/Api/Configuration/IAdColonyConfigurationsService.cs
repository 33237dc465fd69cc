/*
 * Exposes read-only AdColony settings: app ID, V4VCSecretKey, zone ID and an enabled flag.
 */
namespace Raltero.Api
{
    public interface IAdColonyConfigurationsService
    {
        string AdColonyAppID { get; }
        string V4VCSecretKey { get; }
        string ZoneID { get; }
        bool Enabled { get; }
    }
}
