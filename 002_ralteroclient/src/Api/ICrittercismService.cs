using System.Collections.Generic;

namespace Raltero.Api
{
	///<summary>
	/// The RALTERO game interface to Crittercism functionallity
	///</summary>
	public interface ICrittercismService 
	{
		bool Enabled { get; }

		/// <summary>
		/// Used to leave a breadcrumb in Crittercism's Dashboard
		/// </summary>
		/// <param name="breadcrumb"> The description that will show against this input action </param>
		void LeaveBreadcrumb(string breadcrumb);

		/// <summary>
		/// Used to initialize the Crittercism library, should only be called once
		///</summary>
		///<param name = "configuration">
		/// An implementation of  <see cref ="ICrittercismConfigurationsService"/>
		/// that provides the Crittercism APP ID and Enabled field
		///</param>
		void Init(ICrittercismConfigurationsService configuration);

		/// <summary>
		///  Used to add meta data to a crash report
		/// </summary>
		/// <param name ="metaData">
		/// metaData should be a Dictionary containing compatible types
		/// This acts as a setValueforKey
		///</param>
		void SetMetadata(Dictionary<string,object> metaData);

		/// <summary>
		/// Allows an application to identify an authenticated user for a given session
		/// that will be accociated with the report
		/// </summary>
		/// <param name ="username"> The name the app will use to identify the user</param>
		void SetUsername(string username);

	}
}
