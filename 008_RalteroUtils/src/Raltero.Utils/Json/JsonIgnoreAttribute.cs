/*
 * Marker attribute for properties; it takes no arguments and carries no data.
 */
using System;

namespace Raltero.Utils.Json
{
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute
	{
		public JsonIgnoreAttribute()
		{
		}
	}
}
