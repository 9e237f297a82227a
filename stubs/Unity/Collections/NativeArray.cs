// Stand-in for Unity.Collections.NativeArray<T> and Allocator: a fixed-size buffer of unmanaged values (managed
// memory here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] items;
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public int Length { get { return items?.Length ?? 0; } }
        public T this[int index] { get { return items[index]; } set { items[index] = value; } }
        public T[] ToArray() { return (T[])items.Clone(); }
        /// <summary>
        /// Unity throws ArgumentException when the lengths differ; this copies the first Length
        /// items of a longer array without complaint.
        /// </summary>
        public void CopyFrom(T[] array) { Array.Copy(array, items, items.Length); }
        public void CopyTo(T[] array) { Array.Copy(items, array, items.Length); }
        public void Dispose() { items = null; }
        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }
}
