using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Ixviro.V1_1
{
	public static class ReflectionUtil
	{
		static Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		public static void StaticCleanup()
		{
			typeCache.Clear();
		}

		// a type by its full name (or plain name) from any loaded assembly
		public static Type GetType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				return null;
			Type type;
			if (typeCache.TryGetValue(typeName, out type))
				return type;
			// a generic type as Type.ToString writes it (SyncPrimitiveData`1[System.Boolean]): it and its arguments by name in turn
			if (typeName.IndexOf('[') > 0)
			{
				type = Type.GetType(typeName, null, (assembly, name, ignoreCase) => GetType(name));
				typeCache[typeName] = type;
				return type;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(typeName);
				if (type != null)
					break;
			}
			if (type == null)
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t != null && t.Name == typeName)
						{
							type = t;
							break;
						}
					}
					if (type != null)
						break;
				}
			}
			typeCache[typeName] = type;
			return type;
		}

		public static string GetTypeName(Type type)
		{
			return type.FullName;
		}

		public static bool HasAttribute<T>(Type type) where T : Attribute
		{
			return type.IsDefined(typeof(T), true);
		}

		// can a delegate or call that hands over a 'from' take a 'to' as it is: a reference conversion
		// (allowDowncast: or a cast down to it; allowBoxing: or a value type boxed)
		public static bool CanInvokeCastType(Type from, Type to, bool allowDowncast, bool allowBoxing = false)
		{
			if (from == null || to == null)
				return false;
			if (from == to)
				return true;
			if (to.IsAssignableFrom(from))
				return !from.IsValueType || allowBoxing;
			return allowDowncast && !to.IsValueType && from.IsAssignableFrom(to);
		}

		// can ConvertToType turn a value of type 'from' into 'to'
		public static bool CanConvertToType(Type from, Type to, bool allowDowncast = true)
		{
			if (CanInvokeCastType(from, to, allowDowncast, true))
				return true;
			if (IsNumeric(from) && IsNumeric(to))
				return true;
			if (to.IsEnum && IsNumeric(from))
				return true;
			if (to == typeof(string))
				return true;
			bool fromUnityObject = typeof(GameObject).IsAssignableFrom(from) || typeof(Component).IsAssignableFrom(from);
			bool toUnityObject = typeof(GameObject) == to || typeof(Component).IsAssignableFrom(to);
			return fromUnityObject && toUnityObject;
		}

		// converts the value in place; false when it can't be converted
		public static bool ConvertToType(ref object value, Type to)
		{
			if (value == null)
				return !to.IsValueType;
			if (to.IsInstanceOfType(value))
				return true;
			if (to.IsEnum && IsNumeric(value.GetType()))
			{
				value = Enum.ToObject(to, value);
				return true;
			}
			if (IsNumeric(value.GetType()) && IsNumeric(to))
			{
				value = Convert.ChangeType(value, to, CultureInfo.InvariantCulture);
				return true;
			}
			if (to == typeof(string))
			{
				value = value.ToString();
				return true;
			}
			GameObject go = value as GameObject;
			if (go == null && value is Component)
				go = ((Component)value).gameObject;
			if (go != null)
			{
				if (to == typeof(GameObject))
				{
					value = go;
					return true;
				}
				if (typeof(Component).IsAssignableFrom(to))
				{
					Component c = go.GetComponent(to);
					if (c != null)
					{
						value = c;
						return true;
					}
				}
			}
			return false;
		}

		public static MethodInfo GetMethodMatchingNameAndArgs(Type type, string methodName, SerializablePrimitive[] args, BindingFlags flags)
		{
			foreach (MethodInfo method in type.GetMethods(flags))
			{
				if (method.Name != methodName)
					continue;
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == args.Length && ArgsMatch(parameters, 0, args))
					return method;
			}
			return null;
		}

		// a method whose first parameter takes the sender (looseSender: or a type the sender may be cast down or converted to) and the rest the args
		public static MethodInfo GetMethodMatchingNameAndArgs(Type type, string methodName, Type senderType, bool looseSender, SerializablePrimitive[] args, BindingFlags flags, bool warnIfMissing)
		{
			foreach (MethodInfo method in type.GetMethods(flags))
			{
				if (method.Name != methodName)
					continue;
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length != args.Length + 1)
					continue;
				Type p0 = parameters[0].ParameterType;
				bool senderFits = looseSender ? (CanInvokeCastType(senderType, p0, true) || CanConvertToType(senderType, p0)) : CanInvokeCastType(senderType, p0, false);
				if (senderFits && ArgsMatch(parameters, 1, args))
					return method;
			}
			if (warnIfMissing)
			{
				Debug.LogWarning("no method " + methodName + " on " + type);
			}
			return null;
		}

		static bool ArgsMatch(ParameterInfo[] parameters, int offset, SerializablePrimitive[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (!args[i].CanCastToType(parameters[i + offset].ParameterType))
					return false;
			}
			return true;
		}

		static bool IsNumeric(Type t)
		{
			return NumericRank(t) >= 0;
		}

		static int NumericRank(Type t)
		{
			if (t == typeof(byte)) return 0;
			if (t == typeof(short)) return 1;
			if (t == typeof(int)) return 2;
			if (t == typeof(long)) return 3;
			if (t == typeof(float)) return 4;
			if (t == typeof(double)) return 5;
			return -1;
		}

		public static T Eval<T>(string code)
		{
			object value = Eval(code);
			if (ConvertToType(ref value, typeof(T)) && value != null)
				return (T)value;
			return default(T);
		}

		// Runs code of the form  Type.Member.Method("text", 1, true).Member ; statements apart by ';'
		// A leading name that is no type is looked up on the target. "this" is the target, "sender" the sender. Returns the last value.
		public static object Eval(string code, object target = null, object sender = null)
		{
			object result = null;
			if (string.IsNullOrEmpty(code))
				return null;
			foreach (string statement in code.Split(';'))
			{
				string s = statement.Trim();
				if (s.Length == 0)
					continue;
				bool negate = false;
				while (s.StartsWith("!"))
				{
					negate = !negate;
					s = s.Substring(1).Trim();
				}
				int pos = 0;
				result = EvalChain(s, ref pos, target, sender);
				if (negate)
					result = !(bool)result;
			}
			return result;
		}

		static object EvalChain(string s, ref int pos, object target, object sender)
		{
			SkipSpaces(s, ref pos);
			object literal;
			if (TryLiteral(s, ref pos, out literal))
				return literal;

			List<string> names = new List<string>();
			names.Add(ReadName(s, ref pos));
			while (pos < s.Length && s[pos] == '.')
			{
				pos++;
				names.Add(ReadName(s, ref pos));
			}

			// the longest leading names that form a type
			object current = null;
			Type currentType = null;
			int next = 0;
			if (names[0] == "this")
			{
				current = target;
				currentType = target != null ? target.GetType() : null;
				next = 1;
			}
			else if (names[0] == "sender")
			{
				current = sender;
				currentType = sender != null ? sender.GetType() : null;
				next = 1;
			}
			else
			{
				for (int n = names.Count; n > 0; n--)
				{
					Type t = GetType(string.Join(".", names.GetRange(0, n).ToArray()));
					if (t != null)
					{
						currentType = t;
						next = n;
						break;
					}
				}
				if (currentType == null)
				{
					if (target == null)
						throw new ArgumentException("Eval: unknown name " + names[0] + " in " + s);
					current = target;
					currentType = target.GetType();
				}
			}

			// the names were read up to a '(' or the end: replay them, calling where an argument list follows
			for (int i = next; i < names.Count; i++)
			{
				string name = names[i];
				bool isCall = i == names.Count - 1 && pos < s.Length && s[pos] == '(';
				if (isCall)
				{
					object[] args = ReadArgs(s, ref pos, target, sender);
					current = Invoke(currentType, current, name, args);
					currentType = current != null ? current.GetType() : null;
					SkipSpaces(s, ref pos);
					while (pos < s.Length && s[pos] == '.')
					{
						pos++;
						string member = ReadName(s, ref pos);
						if (pos < s.Length && s[pos] == '(')
						{
							object[] memberArgs = ReadArgs(s, ref pos, target, sender);
							current = Invoke(currentType, current, member, memberArgs);
						}
						else
						{
							current = GetMember(currentType, current, member);
						}
						currentType = current != null ? current.GetType() : null;
						SkipSpaces(s, ref pos);
					}
				}
				else
				{
					current = GetMember(currentType, current, name);
					currentType = current != null ? current.GetType() : null;
				}
			}
			return current;
		}

		static object GetMember(Type type, object obj, string name)
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (obj == null ? BindingFlags.Static : BindingFlags.Instance);
			PropertyInfo property = type.GetProperty(name, flags);
			if (property != null)
				return property.GetValue(obj, null);
			FieldInfo field = type.GetField(name, flags);
			if (field != null)
				return field.GetValue(obj);
			throw new ArgumentException("Eval: " + type + " has no member " + name);
		}

		static object Invoke(Type type, object obj, string name, object[] args)
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (obj == null ? BindingFlags.Static : BindingFlags.Instance);
			foreach (MethodInfo method in type.GetMethods(flags))
			{
				if (method.Name != name)
					continue;
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length < args.Length)
					continue;
				object[] callArgs = new object[parameters.Length];
				bool fits = true;
				for (int i = 0; i < parameters.Length && fits; i++)
				{
					if (i < args.Length)
					{
						object a = args[i];
						fits = ConvertToType(ref a, parameters[i].ParameterType);
						callArgs[i] = a;
					}
					else if (parameters[i].IsOptional)
					{
						callArgs[i] = parameters[i].DefaultValue;
					}
					else
					{
						fits = false;
					}
				}
				if (fits)
					return method.Invoke(obj, callArgs);
			}
			throw new ArgumentException("Eval: " + type + " has no method " + name + " for " + args.Length + " arguments");
		}

		static object[] ReadArgs(string s, ref int pos, object target, object sender)
		{
			List<object> args = new List<object>();
			pos++; // '('
			SkipSpaces(s, ref pos);
			if (pos < s.Length && s[pos] == ')')
			{
				pos++;
				return args.ToArray();
			}
			while (pos < s.Length)
			{
				args.Add(EvalChain(s, ref pos, target, sender));
				SkipSpaces(s, ref pos);
				char c = s[pos++];
				if (c == ')')
					break;
			}
			return args.ToArray();
		}

		static bool TryLiteral(string s, ref int pos, out object value)
		{
			value = null;
			char c = s[pos];
			if (c == '"')
			{
				int end = s.IndexOf('"', pos + 1);
				value = s.Substring(pos + 1, end - pos - 1);
				pos = end + 1;
				return true;
			}
			if (char.IsDigit(c) || c == '-')
			{
				int start = pos;
				pos++;
				while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.' || s[pos] == 'f'))
					pos++;
				string number = s.Substring(start, pos - start);
				if (number.EndsWith("f") || number.Contains("."))
					value = float.Parse(number.TrimEnd('f'), CultureInfo.InvariantCulture);
				else
					value = int.Parse(number, CultureInfo.InvariantCulture);
				return true;
			}
			foreach (string word in new[] { "true", "false", "null" })
			{
				if (string.CompareOrdinal(s, pos, word, 0, word.Length) == 0 && (pos + word.Length == s.Length || !char.IsLetterOrDigit(s[pos + word.Length])))
				{
					pos += word.Length;
					value = word == "null" ? null : (object)(word == "true");
					return true;
				}
			}
			return false;
		}

		static string ReadName(string s, ref int pos)
		{
			SkipSpaces(s, ref pos);
			int start = pos;
			while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_'))
				pos++;
			string name = s.Substring(start, pos - start);
			SkipSpaces(s, ref pos);
			return name;
		}

		static void SkipSpaces(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}
	}
}
