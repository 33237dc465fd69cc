using System.Collections.Generic;
using Ixviro.V1_1;

namespace Ixviro.V1_0
{
	// A Dispatcher whose events are named at run time (ListDynamicEvents); each is wired in the scene to an event
	// callback whose calls get the dispatcher as their sender.
	public abstract class DynamicDispatcher : Dispatcher
	{
		[System.Serializable]
		public class DynamicEvent
		{
			public string name;
			public EventCallback callback;
		}

		public DynamicEvent[] dynamicEvents = new DynamicEvent[0];

		public virtual IEnumerable<string> ListDynamicEvents()
		{
			yield break;
		}

		protected void Raise(string eventName)
		{
			foreach (DynamicEvent e in dynamicEvents)
			{
				if (e.name == eventName && e.callback != null)
				{
					e.callback.Invoke<Dispatcher>(this);
				}
			}
		}
	}
}
