using System.Collections.Generic;

namespace Ixviro.V1_0
{
	// A Dispatcher whose events are named at run time.
	public abstract class DynamicDispatcher : Dispatcher
	{
		public virtual IEnumerable<string> ListDynamicEvents()
		{
			yield break;
		}
	}
}
