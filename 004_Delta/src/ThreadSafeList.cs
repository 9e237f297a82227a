using System.Collections.Generic;

/// <summary>
/// A list whose every member takes one lock, for buffers filled on one thread and read on another.
/// </summary>
public class ThreadSafeList<T>
{
	private readonly List<T> list = new List<T>();

	public int Count { get { lock (list) { return list.Count; } } }

	public T this[int index] { get { lock (list) { return list[index]; } } }

	public void Add(T item) { lock (list) { list.Add(item); } }

	public void RemoveAt(int index) { lock (list) { list.RemoveAt(index); } }

	public void Clear() { lock (list) { list.Clear(); } }
}
