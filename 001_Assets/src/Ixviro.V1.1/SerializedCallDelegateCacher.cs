/*
 * Binds a reflected method to a serialized call as a strongly typed delegate, with one TryCacheR
 * overload for each parameter count from zero to four. Each overload has a TryCache shorthand that
 * fixes the return type to object. Subclasses implement CacheDelegate to choose which generic
 * instantiations to try and in what order. Each helper checks the parameter count, checks that its
 * generic types fit the method's parameters, and converts the stored args once. It then writes a
 * closure into call.cachedFunc when there is no sender, or into call.cachedSenderArgFunc when the
 * caller supplies the first parameter. Exceptions during binding are logged and reported as false,
 * so the caller moves on to its next candidate.
 */
using UnityEngine;
using System;
using System.Reflection;


namespace Ixviro.V1_1
{
	public abstract class SerializedCallDelegateCacher
	{
		/// <summary>
		/// methodInfo is already resolved on obj. firstArgType is null when every parameter comes
		/// from call.args; otherwise it is the type of the sender passed when the cached function
		/// runs.
		/// </summary>
		public abstract void CacheDelegate(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo);

		/// <summary>
		/// Shorthand that fixes R to object; each TryCache overload below does the same for its own
		/// arity.
		/// </summary>
		protected static bool TryCache(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			return TryCacheR<object>(call, firstArgType, paramInfos, obj, methodInfo);
		}

		protected static bool TryCacheR<R>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			// A sender needs a parameter to land in, so a sender or any parameter leaves nothing
			// for this zero-argument overload to bind.
			if(paramInfos.Length != 0 || firstArgType != null)
				return false;

			try
			{
				// A void method is wrapped so the cached function still yields a value,
				// default(R), e.g. null for object or 0 for float.
				if(methodInfo.ReturnType == typeof(void))
				{
					var del = (Delegates.Action)Delegate.CreateDelegate(typeof(Delegates.Action), obj, methodInfo);
					call.cachedFunc = () => { del(); return default(R); };
					return true;
				}
				else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
				{
					var del = (Delegates.ActionWithReturn<R>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R>), obj, methodInfo);
					call.cachedFunc = () => del();
					return true;
				}
			}
			catch(Exception ex)
			{
				// Delegate.CreateDelegate throws when the method's signature does not fit the
				// requested delegate type. The error is logged, and the false result lets
				// CacheDelegate try its next candidate.
				Debug.LogError(ex);
			}
			return false;
		}

		protected static bool TryCache<T0>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			return TryCacheR<object, T0>(call, firstArgType, paramInfos, obj, methodInfo);
		}
		
		protected static bool TryCacheR<R, T0>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			// A count mismatch returns false before any arg is converted or any delegate is
			// created.
			if(paramInfos.Length != 1)
				return false;
			
			Type p0Type;
			bool nonSender;
			try
			{
				p0Type = paramInfos[0].ParameterType;
				var t0Type = typeof(T0);
				// nonSender decides which field is written: cachedFunc for a fully stored call,
				// cachedSenderArgFunc otherwise.
				nonSender = (firstArgType == null);
				if(ReflectionUtil.CanInvokeCastType(t0Type, p0Type, !nonSender))
				{
					// Non-sender
					if(nonSender)
					{
						// The stored arg is converted once here and captured by the closure, so
						// later edits to call.args don't reach the cached delegate. A failed
						// conversion captures default(T0).
						var p0 = ConvertArg<T0>(call.args[0], p0Type, call);
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0>)Delegate.CreateDelegate(typeof(Delegates.Action<T0>), obj, methodInfo);
							call.cachedFunc = () => { del(p0); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0>), obj, methodInfo);
							call.cachedFunc = () => del(p0);
							return true;
						}
					}
					// Sender -- assume it is of type T0 -- make sure types are super serializable (e.g. object!)
					else if(ReflectionUtil.CanInvokeCastType(t0Type, firstArgType, true))
					{
						// When the sender type passes the direct cast check, the sender is only
						// cast to T0 on each invoke, with no conversion step.
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0>)Delegate.CreateDelegate(typeof(Delegates.Action<T0>), obj, methodInfo);
							// The cast happens when the delegate runs, outside this try block, so
							// a sender of an incompatible type throws at invoke time rather than
							// being logged here.
							call.cachedSenderArgFunc = (sender) => { del((T0)sender); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) => del((T0)sender);
							return true;
						}
					}
					// Sender -- assume it is castable to type T0, usually using the runtime cast method
					else if(ReflectionUtil.CanConvertToType(firstArgType, t0Type))
					{
						// This fallback converts the sender on every invoke before casting it. If
						// neither sender check passes, nothing is cached and false is returned.
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0>)Delegate.CreateDelegate(typeof(Delegates.Action<T0>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								// ref rewrites only the lambda's own sender parameter, so the
								// value held by whoever invoked the function is left unchanged.
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								del((T0)sender);
								return default(R);
							};
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								return del((T0)sender);
							};
							return true;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Debug.LogError(ex);
			}
			return false;
		}

		protected static bool TryCache<T0, T1>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			return TryCacheR<object, T0, T1>(call, firstArgType, paramInfos, obj, methodInfo);
		}
		
		protected static bool TryCacheR<R, T0, T1>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			if(paramInfos.Length != 2)
				return false;
			
			Type p0Type, p1Type;
			bool nonSender;
			try
			{
				p0Type = paramInfos[0].ParameterType;
				p1Type = paramInfos[1].ParameterType;
				var t0Type = typeof(T0);
				nonSender = (firstArgType == null);
				// Only T0 uses the sender-aware form of the check; T1 is always checked as a
				// stored argument.
				if(ReflectionUtil.CanInvokeCastType(t0Type, p0Type, !nonSender) && ReflectionUtil.CanInvokeCastType(typeof(T1), p1Type, false))
				{
					// With a sender, call.args has one entry fewer than the method has parameters,
					// so stored args shift down and p1 reads args[0] instead of args[1]. p1 is
					// converted before the branch because every path captures it.
					var argOffset = (nonSender ? 0 : -1);
					var p1 = ConvertArg<T1>(call.args[1 + argOffset], p1Type, call);
					// Non-sender
					if(nonSender)
					{
						// p0 is converted only without a sender; in sender mode the first
						// parameter comes from the invoke argument instead.
						var p0 = ConvertArg<T0>(call.args[0], p0Type, call);
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1>), obj, methodInfo);
							call.cachedFunc = () => { del(p0, p1); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1>), obj, methodInfo);
							call.cachedFunc = () => del(p0, p1);
							return true;
						}
					}
					// Sender -- assume it is of type T0 -- make sure types are super serializable (e.g. object!)
					else if(ReflectionUtil.CanInvokeCastType(t0Type, firstArgType, true))
					{
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1>), obj, methodInfo);
							// The stored p1 stays fixed for every invoke; only the first argument
							// varies per call.
							call.cachedSenderArgFunc = (sender) => { del((T0)sender, p1); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) => del((T0)sender, p1);
							return true;
						}
					}
					// Sender -- assume it is castable to type T0, usually using the runtime cast method
					else if(ReflectionUtil.CanConvertToType(firstArgType, t0Type))
					{
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								del((T0)sender, p1);
								return default(R);
							};
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								return del((T0)sender, p1);
							};
							return true;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Debug.LogError(ex);
			}
			return false;
		}

		protected static bool TryCache<T0, T1, T2>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			return TryCacheR<object, T0, T1, T2>(call, firstArgType, paramInfos, obj, methodInfo);
		}
		
		protected static bool TryCacheR<R, T0, T1, T2>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			if(paramInfos.Length != 3)
				return false;
			
			Type p0Type, p1Type, p2Type;
			bool nonSender;
			try
			{
				p0Type = paramInfos[0].ParameterType;
				p1Type = paramInfos[1].ParameterType;
				p2Type = paramInfos[2].ParameterType;
				var t0Type = typeof(T0);
				nonSender = (firstArgType == null);
				if(ReflectionUtil.CanInvokeCastType(t0Type, p0Type, !nonSender) && ReflectionUtil.CanInvokeCastType(typeof(T1), p1Type, false) && ReflectionUtil.CanInvokeCastType(typeof(T2), p2Type, false))
				{
					// Example with a sender: a three-parameter method has two stored args, so p1
					// reads args[0] and p2 reads args[1].
					var argOffset = (nonSender ? 0 : -1);
					var p1 = ConvertArg<T1>(call.args[1 + argOffset], p1Type, call);
					var p2 = ConvertArg<T2>(call.args[2 + argOffset], p2Type, call);
					// Non-sender
					if(nonSender)
					{
						var p0 = ConvertArg<T0>(call.args[0], p0Type, call);
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1, T2>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1, T2>), obj, methodInfo);
							call.cachedFunc = () => { del(p0, p1, p2); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1, T2>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1, T2>), obj, methodInfo);
							call.cachedFunc = () => del(p0, p1, p2);
							return true;
						}
					}
					// Sender -- assume it is of type T0 -- make sure types are super serializable (e.g. object!)
					else if(ReflectionUtil.CanInvokeCastType(t0Type, firstArgType, true))
					{
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1, T2>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1, T2>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) => { del((T0)sender, p1, p2); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1, T2>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1, T2>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) => del((T0)sender, p1, p2);
							return true;
						}
					}
					// Sender -- assume it is castable to type T0, usually using the runtime cast method
					else if(ReflectionUtil.CanConvertToType(firstArgType, t0Type))
					{
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1, T2>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1, T2>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								del((T0)sender, p1, p2);
								return default(R);
							};
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1, T2>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1, T2>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								return del((T0)sender, p1, p2);
							};
							return true;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Debug.LogError(ex);
			}
			return false;
		}

		protected static bool TryCache<T0, T1, T2, T3>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			return TryCacheR<object, T0, T1, T2, T3>(call, firstArgType, paramInfos, obj, methodInfo);
		}
		
		protected static bool TryCacheR<R, T0, T1, T2, T3>(SerializedCall call, Type firstArgType, ParameterInfo[] paramInfos, object obj, MethodInfo methodInfo)
		{
			if(paramInfos.Length != 4)
				return false;
			
			Type p0Type, p1Type, p2Type, p3Type;
			bool nonSender;
			try
			{
				p0Type = paramInfos[0].ParameterType;
				p1Type = paramInfos[1].ParameterType;
				p2Type = paramInfos[2].ParameterType;
				p3Type = paramInfos[3].ParameterType;
				var t0Type = typeof(T0);
				nonSender = (firstArgType == null);
				// All four generic types must pass the cast check before any stored arg is
				// converted.
				if(ReflectionUtil.CanInvokeCastType(t0Type, p0Type, !nonSender) && ReflectionUtil.CanInvokeCastType(typeof(T1), p1Type, false) && 
				   ReflectionUtil.CanInvokeCastType(typeof(T2), p2Type, false) && ReflectionUtil.CanInvokeCastType(typeof(T3), p3Type, false))
				{
					// Example with a sender: four parameters and three stored args, so p1, p2 and
					// p3 read args[0], args[1] and args[2].
					var argOffset = (nonSender ? 0 : -1);
					var p1 = ConvertArg<T1>(call.args[1 + argOffset], p1Type, call);
					var p2 = ConvertArg<T2>(call.args[2 + argOffset], p2Type, call);
					var p3 = ConvertArg<T3>(call.args[3 + argOffset], p3Type, call);
					// Non-sender
					if(nonSender)
					{
						var p0 = ConvertArg<T0>(call.args[0], p0Type, call);
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1, T2, T3>), obj, methodInfo);
							call.cachedFunc = () => { del(p0, p1, p2, p3); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1, T2, T3>), obj, methodInfo);
							call.cachedFunc = () => del(p0, p1, p2, p3);
							return true;
						}
					}
					// Sender -- assume it is of type T0 -- make sure types are super serializable (e.g. object!)
					else if(ReflectionUtil.CanInvokeCastType(t0Type, firstArgType, true))
					{
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1, T2, T3>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) => { del((T0)sender, p1, p2, p3); return default(R); };
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1, T2, T3>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) => del((T0)sender, p1, p2, p3);
							return true;
						}
					}
					// Sender -- assume it is castable to type T0, usually using the runtime cast method
					else if(ReflectionUtil.CanConvertToType(firstArgType, t0Type))
					{
						if(methodInfo.ReturnType == typeof(void))
						{
							var del = (Delegates.Action<T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(Delegates.Action<T0, T1, T2, T3>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								del((T0)sender, p1, p2, p3);
								return default(R);
							};
							return true;
						}
						else if(ReflectionUtil.CanInvokeCastType(methodInfo.ReturnType, typeof(R), false))
						{
							var del = (Delegates.ActionWithReturn<R, T0, T1, T2, T3>)Delegate.CreateDelegate(typeof(Delegates.ActionWithReturn<R, T0, T1, T2, T3>), obj, methodInfo);
							call.cachedSenderArgFunc = (sender) =>
							{
								ReflectionUtil.ConvertToType(ref sender, t0Type);
								return del((T0)sender, p1, p2, p3);
							};
							return true;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Debug.LogError(ex);
			}
			return false;
		}

		/// <summary>
		/// Works in two steps: the serialized primitive is first read as the method's declared
		/// parameter type, then converted to the delegate's generic type T. For example, an Int arg
		/// feeding a long parameter is read as long with T = long. If the cast check fails or the
		/// conversion reports false, the result is default(T), such as 0 or null, and no error is
		/// raised here.
		/// </summary>
		protected static T ConvertArg<T>(SerializablePrimitive sp, Type paramType, SerializedCall call)
		{
			if(sp.CanCastToType(paramType))
			{
				var cast = sp.GetAsType(paramType);
				// ConvertToType updates cast through ref, and its bool result decides whether that
				// value is returned or default(T) is used instead.
				if(ReflectionUtil.ConvertToType(ref cast, typeof(T)))
					return (T)cast;
			}
			return default(T);
		}
	}
}
