// Stand-in for the Unity engine (UnityEngine.dll): Profiler memory figures, read from the .NET runtime.
namespace UnityEngine
{
    public static class Profiler
    {
        public static uint usedHeapSize
        {
            get { return (uint)System.GC.GetTotalMemory(false); }
        }

        public static uint GetMonoUsedSize()
        {
            return (uint)System.GC.GetTotalMemory(false);
        }

        public static int GetRuntimeMemorySize(Object o)
        {
            return 0;
        }
    }
}
