namespace Raltero.Api
{
	/// <summary>
	/// A service allowing configuration of the Crittercism
	/// </summary>
	public interface ICrittercismConfigurationsService
	{
		/// <summary>
		/// Gets the Crittercism App ID
		/// </summary>
		string CrittercismAppID {get;}

		/// <summary>
		/// Determines whether Crittercism is enabled in the configuration
		/// </summary>
		bool Enabled {get;}
	}
}
