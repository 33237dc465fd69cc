using System;

namespace Raltero.Utils.Json
{
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonEncodeAsStringAttribute : Attribute
	{
		public JsonEncodeAsStringAttribute()
		{
		}
	}
}
