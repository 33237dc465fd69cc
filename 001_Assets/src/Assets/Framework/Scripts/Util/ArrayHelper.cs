using System;

public static class ArrayHelper
{
	public static void Add<T>(ref T[] array, T item)
	{
		Array.Resize(ref array, array == null ? 1 : array.Length + 1);
		array[array.Length - 1] = item;
	}

	public static void AddRange<T>(ref T[] array, T[] items)
	{
		int start = array == null ? 0 : array.Length;
		Array.Resize(ref array, start + items.Length);
		Array.Copy(items, 0, array, start, items.Length);
	}

	public static void Remove<T>(ref T[] array, T item)
	{
		int index = Array.IndexOf(array, item);
		if (index >= 0)
		{
			RemoveAt(ref array, index);
		}
	}

	public static void RemoveAt<T>(ref T[] array, int index)
	{
		T[] result = new T[array.Length - 1];
		Array.Copy(array, 0, result, 0, index);
		Array.Copy(array, index + 1, result, index, array.Length - index - 1);
		array = result;
	}
}
