// Stand-in for NGUI's BetterList<T>: a growable array whose public size counts the used slots of buffer.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	/// <summary>
	/// This stub starts the buffer with eight slots, while NGUI's BetterList starts with a null
	/// buffer that its first Add allocates.
	/// </summary>
	public T[] buffer = new T[8];
	public int size = 0;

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

	public void Add(T item)
	{
		if (size == buffer.Length)
			Array.Resize(ref buffer, size * 2);
		buffer[size++] = item;
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	int IndexOf(T item)
	{
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < size; i++)
			if (comparer.Equals(buffer[i], item))
				return i;
		return -1;
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0)
			return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size)
			return;
		size--;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	public void Clear()
	{
		Array.Clear(buffer, 0, size);
		size = 0;
	}

	public T[] ToArray()
	{
		T[] result = new T[size];
		Array.Copy(buffer, result, size);
		return result;
	}

	/// <summary>Stable sort of the used slots (equal items keep their order).</summary>
	public void Sort(Comparison<T> comparer)
	{
		for (int i = 1; i < size; i++)
		{
			T item = buffer[i];
			int j = i - 1;
			for (; j >= 0 && comparer(buffer[j], item) > 0; j--)
				buffer[j + 1] = buffer[j];
			buffer[j + 1] = item;
		}
	}
}
