/*
 * Base for configuration sections: the constructor looks up its group name in a shared
 * configuration dictionary and keeps the nested dictionary stored there for subclasses to read. If
 * the group is missing, or its value is not a Dictionary<string, object>, configurationData stays
 * null.
 */
using System.Collections.Generic;

using Raltero;

namespace Raltero.Core
{
	public abstract class AbstractConfiguration
	{
		protected Dictionary<string, object> configurationData;

		public AbstractConfiguration(string groupName, Dictionary<string, object> configData)
		{
            object o;
            if (configData.TryGetValue(groupName, out o))
            {
                Dictionary<string, object> dictionary = o as Dictionary<string, object>;
                configurationData = dictionary;
            }
		}
	}
}
