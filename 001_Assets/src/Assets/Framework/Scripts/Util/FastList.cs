using System.Collections.Generic;

// A list made with room for a given number of items.
public class FastList<T> : List<T>
{
	public FastList()
	{
	}

	public FastList(int capacity) : base(capacity)
	{
	}
}
