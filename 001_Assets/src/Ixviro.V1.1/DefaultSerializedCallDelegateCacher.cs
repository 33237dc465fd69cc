/*
 * Picks which typed delegate shapes to try for a serialized call, based on the method's parameter
 * count and the kinds of its serialized arguments. It then calls the base class helpers in
 * priority order and stops at the first one that succeeds. A non-null firstArgType means a sender
 * fills the first parameter at invoke time, so it counts as one extra parameter and the stored
 * args shift down by one. If no shape fits, both cached delegates on the call stay null.
 */
using UnityEngine;
using System;
using System.Reflection;
using Ixviro.V1_0;
using SV1_0 = Ixviro.V1_0;

namespace Ixviro.V1_1
{
	/// <summary>
	/// Default cacher just tries to match all instances of a method name on the target object
	/// prioritized by the number of args, arg types, and return types in a catch all type method
	/// way.
	/// </summary>
	public class DefaultSerializedCallDelegateCacher : SerializedCallDelegateCacher
	{
		public DefaultSerializedCallDelegateCacher() {}

		public override void CacheDelegate(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			var numArgs = call.args.Length;
			var actualNumParams = paramInfos.Length;
			// Bails out when the stored args plus the optional sender don't match the method's
			// arity. For example, two args with a sender against a two-parameter method gives 3 !=
			// 2. It also bails out when the call already holds either delegate, so a call is bound
			// only once.
			if(numArgs + (firstArgType == null ? 0 : 1) != actualNumParams || call.cachedFunc != null || call.cachedSenderArgFunc != null)
				return;
			// Zero parameters rules out a sender, since a sender would make the count at least 1.
			// Return types are tried as object, float, bool, int, then Vector3.
			if(actualNumParams == 0)
			{
				#region No parameters
				if(TryCache(call, firstArgType, paramInfos, obj, methodInfo))
					return;
				if(TryCacheR<float>(call, firstArgType, paramInfos, obj, methodInfo))
					return;
				if(TryCacheR<bool>(call, firstArgType, paramInfos, obj, methodInfo))
					return;
				if(TryCacheR<int>(call, firstArgType, paramInfos, obj, methodInfo))
					return;
				if(TryCacheR<Vector3>(call, firstArgType, paramInfos, obj, methodInfo))
					return;
				
				#endregion // No parameters
			}
			else
			{
				// The first parameter's kind comes from the sender type when there is one,
				// otherwise from the first stored arg.
				var firstArgParamType = (firstArgType != null ? SerializablePrimitive.ConvertType(firstArgType) : call.args[0].type);
				if(actualNumParams == 1)
				{
					SerializablePrimitive.Type type = firstArgParamType;
					// Each kind tries its closest type before a wider one, e.g. Int tries int then
					// long, and Enum tries euClickBehavior then int.
					switch(type)
					{
						case SerializablePrimitive.Type.Vector3:
							if(TryCache<Vector3>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.Bool:
							if(TryCache<bool>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.String:
							if(TryCache<string>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.Int:
							if(TryCache<int>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							if(TryCache<long>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.Float:
							if(TryCache<float>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							if(TryCache<double>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.Object:
							if(TryCache<Transform>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							if(TryCache<GameObject>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							if(TryCache<UnityEngine.Object>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.Quaternion:
							if(TryCache<Quaternion>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						case SerializablePrimitive.Type.Enum:
							if(TryCache<SV1_0.euClickBehavior>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							if(TryCache<int>(call, firstArgType, paramInfos, obj, methodInfo))
								return;
							break;
						// Unknown and Invalid try no typed shape and fall to the object attempt
						// below. Any one-parameter case also reaches that attempt when its typed
						// attempts fail.
						case SerializablePrimitive.Type.Unknown:
						case SerializablePrimitive.Type.Invalid:
						default:
							break;
					}
					// Call with object
					if(TryCache<object>(call, firstArgType, paramInfos, obj, methodInfo))
						return;
				}
				else
				{
					// With a sender, args[0] already holds the second parameter, so the index
					// becomes 1 - 1 = 0.
					var secondArgParamType = call.args[1-(firstArgType != null ? 1 : 0)].type;
					if(actualNumParams == 2)
					{
						// Only a string first parameter is matched. A string or float second arg
						// tries that exact pair, and any second kind then falls back to (string,
						// UnityEngine.Object).
						switch(firstArgParamType)
						{
							case SerializablePrimitive.Type.String:
								switch(secondArgParamType)
								{
									case SerializablePrimitive.Type.String:
										if(TryCache<string, string>(call, firstArgType, paramInfos, obj, methodInfo))
											return;
										break;
									case SerializablePrimitive.Type.Float:
										if(TryCache<string, float>(call, firstArgType, paramInfos, obj, methodInfo))
											return;
										break;
									default:
										break;
								}
								if(TryCache<string, UnityEngine.Object>(call, firstArgType, paramInfos, obj, methodInfo))
									return;
								break;
							default:
								break;
						}
					}
					else if(actualNumParams == 3)
					{
						// The same shift applies: with a sender, the third parameter is read from
						// args[1].
						var thirdArgParamType = call.args[2-(firstArgType != null ? 1 : 0)].type;
						// Only (string, bool, euView) is matched here, and methods with four or
						// more parameters get no attempt at all.
						switch(firstArgParamType)
						{
							case SerializablePrimitive.Type.String:
								switch(secondArgParamType)
								{
									case SerializablePrimitive.Type.Bool:
										switch(thirdArgParamType)
										{
											case SerializablePrimitive.Type.Object:
												if(TryCache<string, bool, SV1_0.euView>(call, firstArgType, paramInfos, obj, methodInfo))
													return;
												break;
											default:
												break;
										}
										break;
									default:
										break;
								}
								break;
							default:
								break;
						}
					}
				}
			}
		}
	}
}
