// Stands in for NGUI's BetterList: a growable array with a public size.
using System;

public class BetterList<T>
{
    public T[] buffer;
    public int size = 0;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length)
        {
            Array.Resize(ref buffer, buffer == null ? 32 : buffer.Length * 2);
        }
        buffer[size++] = item;
    }

    public void Clear()
    {
        size = 0;
    }

    public void Release()
    {
        size = 0;
        buffer = null;
    }

    public T[] ToArray()
    {
        T[] list = new T[size];
        if (size > 0) Array.Copy(buffer, list, size);
        return list;
    }
}
