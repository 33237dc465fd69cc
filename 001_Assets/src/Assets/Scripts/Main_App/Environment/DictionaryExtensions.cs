using System.Collections.Generic;

namespace ExtensionMethods
{
	public static class DictionaryExtensions
	{
		// the value under the key as a T; default when it is missing or of another type
		public static T GetValueAs<T>(this Dictionary<string, object> dictionary, string key)
		{
			object value;
			if (dictionary.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return default(T);
		}
	}
}
