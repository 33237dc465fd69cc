using System;
using UnityEngine;

namespace Ixviro.V1_1
{
	// One serialized argument of a SerializedCall.
	[Serializable]
	public class SerializablePrimitive
	{
		public enum Type
		{
			Invalid,
			Unknown,
			Bool,
			Int,
			Float,
			String,
			Vector3,
			Quaternion,
			Object,
			Enum,
		}

		public Type type = Type.Invalid;
		public bool boolValue;
		public long intValue;
		public double floatValue;
		public string stringValue;
		public Vector3 vector3Value;
		public Quaternion quaternionValue;
		public UnityEngine.Object objectValue;

		public static Type ConvertType(System.Type t)
		{
			if (t == null)
				return Type.Invalid;
			if (t == typeof(bool))
				return Type.Bool;
			if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong))
				return Type.Int;
			if (t == typeof(float) || t == typeof(double))
				return Type.Float;
			if (t == typeof(string))
				return Type.String;
			if (t == typeof(Vector3))
				return Type.Vector3;
			if (t == typeof(Quaternion))
				return Type.Quaternion;
			if (t.IsEnum)
				return Type.Enum;
			if (typeof(UnityEngine.Object).IsAssignableFrom(t))
				return Type.Object;
			return Type.Unknown;
		}

		public void SetType(System.Type t)
		{
			type = ConvertType(t);
		}

		public bool CanCastToType(System.Type t)
		{
			switch (type)
			{
				case Type.Bool:
				case Type.Int:
				case Type.Float:
				case Type.String:
				case Type.Vector3:
				case Type.Quaternion:
				case Type.Enum:
					return ConvertType(t) == type || (t.IsEnum && type == Type.Int) || t == typeof(object);
				case Type.Object:
					return ReflectionUtil.CanConvertToType(objectValue != null ? objectValue.GetType() : typeof(UnityEngine.Object), t);
				default:
					return false;
			}
		}

		public object GetAsType(System.Type t)
		{
			object value;
			switch (type)
			{
				case Type.Bool:
					value = boolValue;
					break;
				case Type.Int:
				case Type.Enum:
					if (t.IsEnum)
						return System.Enum.ToObject(t, intValue);
					value = intValue;
					break;
				case Type.Float:
					value = floatValue;
					break;
				case Type.String:
					value = stringValue;
					break;
				case Type.Vector3:
					value = vector3Value;
					break;
				case Type.Quaternion:
					value = quaternionValue;
					break;
				case Type.Object:
					value = objectValue;
					break;
				default:
					return null;
			}
			if (value != null && t != typeof(object) && !t.IsInstanceOfType(value))
			{
				ReflectionUtil.ConvertToType(ref value, t);
			}
			return value;
		}
	}
}
