// Stand-in for UnityEngine.Profiling.Profiler: memory figures read from the .NET runtime; samples are not recorded.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static long GetMonoHeapSizeLong() { return System.GC.GetGCMemoryInfo().HeapSizeBytes; }
        public static long GetMonoUsedSizeLong() { return System.GC.GetTotalMemory(false); }
        public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalAllocatedBytes(); }
        public static long GetTotalReservedMemoryLong() { return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64; }
        /// <summary>
        /// Estimated here (4 bytes per texel, else 64); Unity measures actual memory.
        /// </summary>
        public static long GetRuntimeMemorySizeLong(Object o) { return o is Texture2D t ? (long)t.width * t.height * 4 : o != null ? 64 : 0; }
    }
}
