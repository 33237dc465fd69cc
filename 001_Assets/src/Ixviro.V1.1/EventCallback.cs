using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Ixviro.V1_1
{
	[Serializable]
	public class EventCallback
	{
		public SerializedCall[] calls = new SerializedCall[0];


		public CoroutineHandle Invoke ()
		{
			var len = calls.Length;
			// invoke all the calls, until we find a call that says it's waitable, then wait on it.
			for (int i = 0; i < len; i++)
			{
				SerializedCall call = calls [i];
				GameObject target = call.target.GetGameObject();
				object yieldValue = call.Invoke ();
				// if we got an enumerator, we need to convert it to a coroutine handle, so we can wait on it.
				if ( yieldValue is IEnumerator )
				{
					EnumeratorToCoroutineHandle( ref yieldValue, target );
				}
				if (call.waitable)
				{
					return InvokeContinue (yieldValue, i, target);
				}
			}
			return null;
		}

		public CoroutineHandle Invoke<T> (T firstArgument)
		{
			var len = calls.Length;
			// invoke all the calls, until we find a call that says it's waitable, then wait on it.
			for (int i = 0; i < len; i++)
			{
				SerializedCall call = calls [i];
				GameObject target = call.target.GetGameObject();
				object yieldValue = call.Invoke(firstArgument);
				// if we got an enumerator, we need to convert it to a coroutine handle, so we can wait on it.
				if ( yieldValue is IEnumerator )
				{
					EnumeratorToCoroutineHandle( ref yieldValue, target );
				}
				if (call.waitable)
				{
					return InvokeContinue (firstArgument, yieldValue, i, target);
				}
			}
			return null;
		}

		/// <summary>
		/// Invoke the only call at the given index.
		/// </summary>
		public CoroutineHandle Invoke (int index)
		{
			var len = calls.Length;
			if( index < 0 || index + 1 > len )
				return null;

			SerializedCall call = calls [index];
			object yieldValue = call.Invoke ();
			// if we got an enumerator, we need to convert it to a coroutine handle, so we can wait on it.
			if( yieldValue is IEnumerator )
			{
				EnumeratorToCoroutineHandle( ref yieldValue, call.target.GetGameObject() );
			}
			return null;
		}

		static void EnumeratorToCoroutineHandle( ref object value, GameObject target )
		{
			value = UpdateMgr.Inst.StartSequence( target, (IEnumerator)value, SequenceType.Normal, true, true );
		}

		CoroutineHandle InvokeContinue (object yieldValue, int lastInvokedIndex, GameObject target)
		{
			return UpdateMgr.InstGuaranteed.StartSequence (target, DoInvokeContinue (yieldValue, lastInvokedIndex + 1 , target), SequenceType.Normal, true, true);
		}

		IEnumerator DoInvokeContinue (object yieldInstruction, int startIndex, GameObject target)
		{
			yield return yieldInstruction;
			// set to null so the yieldValue can be garbage collected, incase we had high memory usage.
			yieldInstruction = null;
			var len = calls.Length;
			for (int i = startIndex; i < len; i++) 
			{
				SerializedCall call = calls [i];
				object yieldValue = call.Invoke ();
				// if we got an enumerator, we need to convert it to a coroutine handle, so we can wait on it.
				if( yieldValue is IEnumerator )
				{
					EnumeratorToCoroutineHandle( ref yieldValue, target );
				}
				if (call.waitable)
				{
					yield return yieldValue;
				}
			}
		}

		// generic version
		CoroutineHandle InvokeContinue<T> (T firstArgument, object yieldValue, int lastInvokedIndex, GameObject target)
		{
			return UpdateMgr.InstGuaranteed.StartSequence (target, DoInvokeContinue (firstArgument, yieldValue, lastInvokedIndex + 1, target), SequenceType.Normal, true, true);
		}
		
		// generic version
		IEnumerator DoInvokeContinue<T> (T firstArgument, object yieldInstruction, int startIndex, GameObject target)
		{
			yield return yieldInstruction;
			// set to null so the yieldValue can be garbage collected, incase we had high memory usage.
			yieldInstruction = null;
			var len = calls.Length;
			for (int i = startIndex; i < len; i++) 
			{
				SerializedCall call = calls [i];
				object yieldValue = call.Invoke (firstArgument);
				// if we got an enumerator, we need to convert it to a coroutine handle, so we can wait on it.
				if( yieldValue is IEnumerator )
				{
					EnumeratorToCoroutineHandle( ref yieldValue, target );
				}
				if (call.waitable)
				{
					yield return yieldValue;
				}
			}
		}


		public void Add (SerializedCall serializedCall)
		{
			ArrayHelper.Add (ref calls, serializedCall);
		}

		public void Remove (SerializedCall serializedCall)
		{
			ArrayHelper.Remove (ref calls, serializedCall);
		}
	}

	[ExposeStaticMethodsAsEvents(false)]
	public class EventCallbackHelpers
	{
		public static void DebugPrint (string message)
		{
			// this one exists by default in unity. There's no need to have it, but it should exposed so people know that it exists..
			// this is so people know that it exists, and maybe know how to write their own function.
		}



		[Waitable(true)]
		public static object WaitForSeconds (float time = 1f)
		{
			return time;
		}

		[Waitable(false)]
		public static object Evaluate (string command, UnityEngine.Object target)
		{
			return ReflectionUtil.Eval (command, target);
		}


		[Waitable(true)]
		public static object WaitForEvaluate (string command, UnityEngine.Object target)
		{
			return ReflectionUtil.Eval (command, target);
		}



		[Waitable(true)]
		public static object WaitForNextFrame ()
		{
			return null;
		}

		[Waitable(true)]
		public static object WaitForRandomSeconds (float minTime = 0.0f, float maxTime = 0.5f)
		{
			return UnityEngine.Random.Range (minTime, maxTime);
		}

		public static void DebugPause ()
		{
			// this is a convenient function for debugging. 
			// Put it into an event, and you can set the breakpoint at the beginning,
			// and increment MoveNext() to step through the code.
		}


		public static void DestroyGameObject (GameObject go)
		{
			if (go)
			{
				GameObject.Destroy (go);
			}
		}
	}
}
