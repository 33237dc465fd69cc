/*
 * Schedules callbacks to run after a delay by wrapping each in a timer item and adding it to a
 * TimerEventService. The timer service is created in OnStart, so every other member needs OnStart
 * to have run first. Each AddCallback overload picks an item type, and the matching Remove
 * overload finds items by that type and delegate equality.
 */
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Services;

namespace Raltero.Core.Services
{
	public class DispatchService : IDispatchService, IServiceExtender
    {
		#region Constructors

		public DispatchService() : this("dispatcher")
        {}

		public DispatchService(string name)
		{
			Validation.CheckString(name, "name");

			Name = name;
		}

		#endregion

		#region Properties

		public string Name
		{
			get;

			private set;
		}

		#endregion

		#region IServiceExtender Implementation

		public void OnStart(IServiceDiscovery serviceProvider)
		{
			// Each start creates a new timer service named after this dispatcher.
			TimerEventService = new TimerEventService(Name);
		}

		public void OnStop(IServiceDiscovery serviceProvider)
		{
			TimerEventService.Suspend();
			TimerEventService.Clear();
		}
        #endregion

        #region IDispatchService Implementation

        public void AddCallback(DispatchAction action, float waitTime)
        {
			Validation.CheckNotNull(action, "action");

			// waitTime is in seconds; 0.05f becomes a 50 ms TimeSpan.
			TimerEventService.Add(new ActionDispatchItem(action), System.TimeSpan.FromSeconds(waitTime));
        }

        public void AddCallback(System.Action<object[]> action, float waitTime, params object[] args)
        {
			Validation.CheckNotNull(action, "action"); Validation.CheckNotNull(args, "args");

			TimerEventService.Add(new ActionWithArgsDispatchItem(action, args), System.TimeSpan.FromSeconds(waitTime));
        }

		public void AddCallback(System.Delegate callbackList, float waitTime, params object[] args)
		{
			Validation.CheckNotNull(callbackList, "action"); Validation.CheckNotNull(args, "args");

			// Every method in the delegate's invocation list runs with the same args, each
			// shielded from the others' exceptions.
			TimerEventService.Add(new DelegateDispatchItem(callbackList, args), System.TimeSpan.FromSeconds(waitTime));
		}

        public void AddCallback(CoroutineDelegate coroutine, float waitTime)
        {
			Validation.CheckNotNull(coroutine, "coroutine");

			TimerEventService.Add(new TimerEventItem(coroutine), System.TimeSpan.FromSeconds(waitTime));
        }

        public void Remove(DispatchAction action)
        {
			// Delegate equality compares target and method, so a new delegate over the same method
			// matches; only ActionDispatchItem entries are checked.
			TimerEventService.Remove((timerEventItem) => {
				ActionDispatchItem item = timerEventItem as ActionDispatchItem;
				return item != null && item.Action == action;
			});
        }

        public void Remove(System.Action<object[]> action)
        {
			TimerEventService.Remove((timerEventItem) => {
				ActionWithArgsDispatchItem item = timerEventItem as ActionWithArgsDispatchItem;
				return item != null && item.Action == action;
			});
        }

        public void Remove(System.Delegate callback)
        {
			TimerEventService.Remove((timerEventItem) => {
				DelegateDispatchItem item = timerEventItem as DelegateDispatchItem;
				return item != null && item.CallbackList == callback;
			});
        }

        public void Remove(CoroutineDelegate coroutine)
        {
			// Unlike the other Remove overloads, this one does not filter by item type and
			// compares each item's TimerEvent.
			TimerEventService.Remove((timerEventItem) => {
				return timerEventItem.TimerEvent == coroutine;
			});
        }

        public void Clear()
        {
			TimerEventService.Clear();
        }

        public void Suspend()
        {
			TimerEventService.Suspend();
        }

        public void Resume()
        {
			TimerEventService.Resume();
        }

        public bool Suspended
        {
			get { return TimerEventService.Suspended; }
        }

		#endregion

		#region Implementation

		private ITimerEventService TimerEventService
		{
			get;

			set;
		}

        #endregion
	}
}
