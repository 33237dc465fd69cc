using System;
using System.Diagnostics;
using System.Reflection;

using UnityEngine;

namespace Ixviro.V1_1
{
	[Serializable]
	public class SerializedCall
	{
		public ObjectByPath target;
		public string methodName;
		public SerializablePrimitive[] args;
		public bool waitable;


		internal Delegates.ActionWithReturn<object> cachedFunc;
		internal Delegates.ActionWithReturn<object, object> cachedSenderArgFunc;



		public object Invoke()
		{
			if( cachedFunc == null )
			{
				if( !Init() )
					return null;
			}

			try
			{
				return cachedFunc();
			}
			catch( Exception ex )
			{
				LogException( ex );
				return null;
			}
		}


		public object Invoke<T>( T firstArgument )
		{
			if( cachedFunc != null )
			{
				// cached func doesn't take a sender argument. maybe we just want to call it, after all. we could try it, even if the semantics don't feel right. note that this will re-init it if the object was destroyed.
				Invoke();
				return null;
			}

			if( cachedSenderArgFunc == null )
			{
				if( !Init( typeof(T) ) )
				{
					return Invoke();
				}
			}

			try
			{
				return cachedSenderArgFunc( firstArgument );
			}
			catch( Exception ex )
			{
				LogException( ex );
				return null;
			}
		}



		public static void RegisterCacher<T>() where T : SerializedCallDelegateCacher, new()
		{
			if( cachers == null )
			{
				InitCacherList();
			}

			foreach( SerializedCallDelegateCacher c in cachers )
			{
				if( c.GetType() == typeof(T) )
					return; // already exists
			}

			cachers.Add( Activator.CreateInstance<T>() );
		}




		void LogException( Exception e )
		{
			UnityEngine.Object targetObject = target.obj;
			string message = "ERROR in event call to " + methodName + " on " + targetObject;
			UnityEngine.Debug.LogException( new Exception( message, e ), targetObject );     
		}



		public bool Init()
		{
			UnityEngine.Object targetObject = target.Obj;
			if( targetObject == null )
				return false;
			
			return InitWithTarget( targetObject );
		}


		bool InitWithTarget( object obj )
		{
			cachedFunc = null;
			cachedSenderArgFunc = null;
			MethodInfo method = null;
			
			Type type = null;
			
			if( obj != null )
			{
				type = obj.GetType();
				method = ReflectionUtil.GetMethodMatchingNameAndArgs( type, methodName, args, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
			}
			
			if( method == null )
			{
				// try to get the event calling method as a static function
				Type componentType = ReflectionUtil.GetType( target.componentName );
				if( componentType != null )
				{
					method = ReflectionUtil.GetMethodMatchingNameAndArgs( componentType, methodName, args, (BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy));
					if( method != null )
					{
						type = componentType;
						obj = null; // to mark it as static
					}
				}
			}
			
			if( method == null )
				return false;

			return CacheInit( method, obj );
		}



		public bool Init( Type typeOfSenderArgument )
		{
			UnityEngine.Object targetObject = target.Obj;
			if( targetObject == null )
				return false;
			
			return InitWithTarget( targetObject, typeOfSenderArgument );
		}

		bool InitWithTarget( object obj, Type typeOfSenderArgument )
		{
			cachedFunc = null;
			cachedSenderArgFunc = null;

			Type type = obj != null ? obj.GetType() : null;

			// first look for a method that takes a sender argument as the first argument. First try exact type, then a looser match
			MethodInfo method = type == null ? null : ReflectionUtil.GetMethodMatchingNameAndArgs( type, methodName, typeOfSenderArgument, false, args, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), false );
			if( method == null && type != null )
			{
				method = ReflectionUtil.GetMethodMatchingNameAndArgs( type, methodName, typeOfSenderArgument, true, args, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), false );
			}

			if( method == null && type != null && args.Length > 1 )
			{
				// next, try a method without a sender argument, but do it with one less argument. It might be suppose to ignore the sender argument so it doesn't have to put "unused" in the name.
				// Note that this also catches methods that have no sender argument and no args. Though this might be flagged as an error if the caller sets a sender argument.

				SerializablePrimitive[] newArgs = args;
				ArrayHelper.RemoveAt<SerializablePrimitive>( ref newArgs, 0 );
				method = ReflectionUtil.GetMethodMatchingNameAndArgs( type, methodName, typeOfSenderArgument, false, newArgs , (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), false );

				if( method != null )
				{
					args = newArgs;
				}
			}

			if( method == null && type != null )
			{
				MethodInfo tempMethod = ReflectionUtil.GetMethodMatchingNameAndArgs( type, methodName, args, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
				if( tempMethod != null )
				{
					CacheInit( tempMethod, obj );
					return false;
				}
			}


			if( method == null )
			{
				// still didn't find it. Does it exist as a static method?
				Type componentType = ReflectionUtil.GetType( target.componentName );
				if( componentType != null )
				{
					// see if the method exists on the static type
					method = ReflectionUtil.GetMethodMatchingNameAndArgs( componentType, methodName, typeOfSenderArgument, false, args, (BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy), false );
					if( method == null )
					{
						method = ReflectionUtil.GetMethodMatchingNameAndArgs( componentType, methodName, typeOfSenderArgument, true, args, (BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy), false );
					}

					if( method != null )
					{
						type = componentType;
						obj = null; // to mark it as static
					}
				}
			}
			
			if( method == null ) 
			{
				Type componentType = ReflectionUtil.GetType( target.componentName );
				if( componentType != null )
				{
					MethodInfo tempMethod = ReflectionUtil.GetMethodMatchingNameAndArgs( componentType, methodName, args, (BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy));
					if( tempMethod != null )
					{
						type = componentType;
						obj = null;
						CacheInit( tempMethod, obj );
						return false;
					}
				}
			}

			if( method == null )
				return false;

			return CacheInitWithSenderArgs( method, obj, typeOfSenderArgument );
		}




		bool CacheInit( MethodInfo methodInfo, object obj )
		{
			ParameterInfo[] parameterInfos = methodInfo.GetParameters();

			if( args.Length != parameterInfos.Length )
				return false;

			if( cachers == null )
			{
				InitCacherList();
			}

			foreach( SerializedCallDelegateCacher cacher in cachers )
			{
				cacher.CacheDelegate( this, null, parameterInfos, obj, methodInfo );
			}

			if( cachedFunc == null )
			{
				object[] cachedArgs = new object[ parameterInfos.Length ];
				for( int i = 0; i < parameterInfos.Length; i++ )
				{
					cachedArgs[i] = args[i].GetAsType( parameterInfos[i].ParameterType );
				}

				cachedFunc = () =>
				{
					return methodInfo.Invoke( obj, cachedArgs );
				};
			}
			
			return true;
		}

		bool CacheInitWithSenderArgs( MethodInfo methodInfo, object obj, Type typeOfSenderArgument )
		{
			ParameterInfo[] parameterInfos = methodInfo.GetParameters();

			if( args.Length + 1 != parameterInfos.Length )
				return false;
			
			if( cachers == null )
			{
				InitCacherList();
			}

			foreach( SerializedCallDelegateCacher cacher in cachers )
			{
				cacher.CacheDelegate( this, typeOfSenderArgument, parameterInfos, obj, methodInfo );
			}

			if( cachedSenderArgFunc == null )
			{
				// cache a func that has the event's serialized args, plus any extra arguments provided inside the delegate
				// (delegates usually supply one, a pointer to the sender, but we support methods with less arguments, so we don't tend to use it)

				object[] cachedArgs = new object[ parameterInfos.Length ];
				for( int i = 1; i < parameterInfos.Length; i++ )
				{
					cachedArgs[i] = args[i-1].GetAsType( parameterInfos[i].ParameterType ); // we're taking into account the extra arg at position 0
				}

				// is the first arg the delegate (sender) arg type?
				if( ReflectionUtil.CanInvokeCastType(typeOfSenderArgument, parameterInfos[0].ParameterType, true, false) )
				{
					cachedSenderArgFunc = (object firstArg) =>
					{
						cachedArgs[0] = firstArg;
						return methodInfo.Invoke( obj, cachedArgs );
					};
				}
				else if( ReflectionUtil.CanConvertToType( typeOfSenderArgument, parameterInfos[0].ParameterType, false ) )
				{
					// because a class arg might take a game object
					Type param0Type = parameterInfos[0].ParameterType;
					cachedSenderArgFunc = (object firstArg) =>
					{
						ReflectionUtil.ConvertToType( ref firstArg, param0Type );
						cachedArgs[0] = firstArg;
						return methodInfo.Invoke( obj, cachedArgs );
					};
				}
				else
				{
					return false;
				}
			}
			
			return true;
		}







		protected static FastList<SerializedCallDelegateCacher> cachers;
		static void InitCacherList()
		{
			cachers = new FastList<SerializedCallDelegateCacher>( 1 ); // could be more
			RegisterCacher<DefaultSerializedCallDelegateCacher>();
		}



		// for programmatically building the event callback handler, as easily as possible
		public static SerializedCall CreateFromDelegate( Delegate d, Type typeOfSenderArgument = null )
		{
			object delegateTarget = d.Target;
			if( delegateTarget is UnityEngine.Object )
			{
				UnityEngine.Object obj = (UnityEngine.Object)delegateTarget;
				if( obj == null )
					delegateTarget = null;
			}

			ParameterInfo[] methodArgs = d.Method.GetParameters();

			// we are actually excluding this first argument of sender. we will save the delegate target here.
			// all our serialized events have a SenderArgument which will come from the calling context
			if( typeOfSenderArgument != null )
			{
				if( methodArgs.Length > 0 )
				{
					// make sure the first argument matches type that will be supplied from the event call that calls this event handler
					if( ReflectionUtil.CanConvertToType( typeOfSenderArgument, methodArgs[0].ParameterType, false ) )
					{
						ArrayHelper.RemoveAt<ParameterInfo>( ref methodArgs, 0 );
					}
				}
			}

			int countMethodArgs = methodArgs.Length;

			SerializablePrimitive[] serializablePrimitives = new SerializablePrimitive[countMethodArgs];
			for( int i = 0; i < countMethodArgs; i++ )
			{
				SerializablePrimitive serializablePrimitive = new SerializablePrimitive();
				serializablePrimitives[i] = serializablePrimitive;
				serializablePrimitive.SetType( methodArgs[i].ParameterType );
			}

			SerializedCall serializedCall = new SerializedCall()
			{
				methodName = d.Method.Name,
				args = serializablePrimitives,
				target = new ObjectByPath()
				{
					componentName = ReflectionUtil.GetTypeName( (delegateTarget == null ? d.Method.DeclaringType : delegateTarget.GetType()) ),
				}
			};

			if( delegateTarget is UnityEngine.Object )
			{
				// This is needed for saving and loading SerializedCall, as well as runtime use. When it's destroyed, it will lazy init on next use at runtime.
				serializedCall.target.obj = (UnityEngine.Object)delegateTarget;
			}
			else
			{
				if( typeOfSenderArgument == null )
					serializedCall.InitWithTarget( delegateTarget );
				else
					serializedCall.InitWithTarget( delegateTarget, typeOfSenderArgument );
			}

			return serializedCall;
		}
		
		
		public override string ToString()
		{
			return "SerializedCall(\"" + methodName + "\")";
		}
		
		public static implicit operator SerializedCall( Delegate d )
		{
			return CreateFromDelegate( d );
		}
	}
}
