/*
 * Turns a delegate and its arguments into a timer coroutine that yields once, then invokes each
 * delegate of the invocation list separately, logging a warning for any that throws so the rest
 * still run.
 */
using System;
using System.Collections;

using Raltero.Api;

namespace Raltero.Core.Services
{
	internal class DelegateDispatchItem : TimerEventItem
	{
		public DelegateDispatchItem(Delegate callbackList, object[] args)
		{
			CallbackList = callbackList;
			Args = args;

			TimerEvent = new CoroutineDelegate(DispatchRoutine);
		}

		public Delegate CallbackList
		{
			get;
			private set;
		}

		public object[] Args
		{
			get;
			private set;
		}

		private IEnumerator DispatchRoutine()
		{
			yield return null;

			foreach (Delegate dlg in CallbackList.GetInvocationList())
			{
				try
				{
					dlg.DynamicInvoke(Args);
				}
				catch (Exception ex)
				{
					RalteroApplication.LogWarning("Dispatch Item Exception: ", ex);
				}
			}
		}
	}
}
