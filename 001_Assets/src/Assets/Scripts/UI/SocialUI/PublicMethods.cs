using System.Collections;
using System.Collections.Generic;

public static class PublicMethods
{
	// calls action for each item, a frame's break after every itemsPerFrame items (0: all in one frame)
	public static IEnumerator InvokeOverTimeWithBreak<T>(IEnumerable<T> items, Delegates.Action<T, int> action, int itemsPerFrame)
	{
		int index = 0;
		foreach (T item in new List<T>(items))
		{
			action(item, index);
			index++;
			if (itemsPerFrame > 0 && index % itemsPerFrame == 0)
			{
				yield return null;
			}
		}
	}
}
