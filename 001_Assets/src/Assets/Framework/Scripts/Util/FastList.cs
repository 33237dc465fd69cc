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

	// adds the items of a list, none for no list (a track without tribute levels hands none)
	public new void AddRange(IEnumerable<T> items)
	{
		if (items != null)
		{
			base.AddRange(items);
		}
	}

	// removes the item by moving the last one into its place: the order is not kept
	public void RemoveAtFast(int index)
	{
		int last = Count - 1;
		this[index] = this[last];
		RemoveAt(last);
	}

	// walks the items by index, as the array-backed list does: a sequence that yields inside its foreach
	// while others add to the list goes on
	public new IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < Count; i++)
		{
			yield return this[i];
		}
	}

	// keeps the first of equal items
	public void RemoveDuplicates()
	{
		HashSet<T> seen = new HashSet<T>();
		RemoveAll(item => !seen.Add(item));
	}
}
