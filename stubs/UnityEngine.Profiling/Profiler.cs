// Stand-in for Unity (UnityEngine.Profiling.Profiler): the memory figures, taken from this process
// (managed heap in use, and memory the process holds) as there is no native engine heap.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemoryLong() { return Environment.WorkingSet; }
    }
}
