/*
 * Reads two settings from configurationData, which the base class is given along with a group key:
 * an app id string and an enabled flag.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;

namespace Raltero.Core.Services
{
	// Handles Crittercism configuration
	public class CrittercismConfigurationsService : AbstractConfiguration, ICrittercismConfigurationsService
	{
		// Constants
		private const string CrittercismGroupKeyName	= "crittercism";
		private const string CrittercismAppIDKeyName	= "app_id";
		private const string EnabledKeyName   		    = "enabled";

		public CrittercismConfigurationsService(Dictionary<string, object> configData) : base(CrittercismGroupKeyName, configData)
		{}
		
		// Properties

		public string CrittercismAppID
		{
			get
			{
				object value;
				// Returns null when the key is missing or its value is not a string.
				configurationData.TryGetValue(CrittercismAppIDKeyName, out value);
				return value as string;
			}
		}

		public Boolean Enabled 
		{
			get
			{	
				Object value = null;
				if(!configurationData.TryGetValue(EnabledKeyName, out value))
				{
					return false;
				}

				// A missing key gives false; otherwise Convert.ToBoolean applies, so a bool or the
				// string "true" works and an unparsable string throws FormatException.
				return Convert.ToBoolean(value);
			}
		}
	}
}
