using System.Collections.Generic;

/// <summary>
/// A list whose calls each take its lock, so the voice engine's network thread and the audio thread
/// can share it.
/// </summary>
public class ThreadSafeList<T>
{
	private readonly List<T> list = new List<T>();

	public int Count { get { lock (list) return list.Count; } }

	public T this[int index] { get { lock (list) return list[index]; } }

	public void Add(T item) { lock (list) list.Add(item); }

	public void RemoveAt(int index) { lock (list) list.RemoveAt(index); }

	public void Clear() { lock (list) list.Clear(); }
}
