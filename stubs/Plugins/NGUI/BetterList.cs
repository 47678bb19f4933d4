// Stand-in for NGUI's BetterList<T>: a growable array with a public buffer and size.
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// NGUI's BetterList also has Release, Trim, ToArray and Sort, which this stub lacks.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer;
    public int size;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; i++)
            yield return buffer[i];
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    void Grow()
    {
        if (buffer == null)
            buffer = new T[32];
        else if (size == buffer.Length)
            System.Array.Resize(ref buffer, buffer.Length * 2);
    }

    public void Add(T item)
    {
        Grow();
        buffer[size++] = item;
    }

    public void AddRange(IEnumerable<T> items)
    {
        if (items == null)
            return;
        // Copied first so a list can be added to itself.
        foreach (T item in new List<T>(items))
            Add(item);
    }

    public void Insert(int index, T item)
    {
        Grow();
        if (index < 0 || index >= size)
        {
            buffer[size++] = item;
            return;
        }
        System.Array.Copy(buffer, index, buffer, index + 1, size - index);
        buffer[index] = item;
        size++;
    }

    public int IndexOf(T item)
    {
        EqualityComparer<T> eq = EqualityComparer<T>.Default;
        for (int i = 0; i < size; i++)
            if (eq.Equals(buffer[i], item))
                return i;
        return -1;
    }

    public bool Contains(T item) { return IndexOf(item) >= 0; }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0)
            return false;
        RemoveAt(i);
        return true;
    }

    public void RemoveAt(int index)
    {
        if (index < 0 || index >= size)
            return;
        size--;
        System.Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default(T);
    }

    public T Pop()
    {
        if (size == 0)
            return default(T);
        T item = buffer[--size];
        buffer[size] = default(T);
        return item;
    }

    public void Clear() { size = 0; }
}
