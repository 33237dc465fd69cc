/*
 * Property attribute holding a key string, passed through Validation.CheckString before it is
 * stored.
 */
using System;

namespace Raltero.Utils.Json
{
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonAsKeyAttribute : Attribute
	{
		public JsonAsKeyAttribute(string key)
		{
			Validation.CheckString(key, "key");
			Key = key;
		}
		
		public string Key { get; private set; }
	}
}
