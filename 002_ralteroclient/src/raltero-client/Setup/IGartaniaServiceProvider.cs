using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
	/// Provides service URLs and service instances by service relation.
	/// </summary>
	public interface IGartaniaServiceProvider
	{
		/// <summary>
		/// Returns the service URL associated with the service type.
		/// </summary>
		/// <param name="serviceRelation">A service type defined in service endpoints</param>
		/// <returns>The URL associated with the service endpoint</returns>
		string GetServiceUrl(string serviceRelation);

		/// <summary>
		/// Linq query for service lookup by name
		/// </summary>
		/// <returns>Service Name and URL</returns>
		IEnumerable<KeyValuePair<string, string>> Services { get; }

		/// <summary>
		/// Gets a service with the default URL
		/// </summary>
		/// <typeparam name="T">The service type</typeparam>
		/// <returns>The service instance</returns>
		/// <remarks>
		/// Make sure that the URL is present before requesting the service.
		/// </remarks>
		T GetService<T>();

		/// <summary>
		/// Gets a service with the specified serviceRelation URL
		/// </summary>
		/// <typeparam name="T">The service type</typeparam>
		/// <param name="serviceRelation">The service relation</param>
		/// <returns>The service instance</returns>
		/// <remarks>
		/// Make sure that the URL is present before requesting the service.
		/// </remarks>
		T GetService<T>(string serviceRelation);
	}
}
