namespace Raltero.Api {
 /// <summary>
 /// The configuration read from the config assets: another IRalteroConfiguration.
 /// </summary>
 public interface IConfigAssetService : IRalteroConfiguration {
 }
}
