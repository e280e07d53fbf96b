// Stand-in for the Unity engine (UnityEngine.dll): Random (System.Random underneath).
namespace UnityEngine
{
    /// <summary>
    /// Int Range returns min whenever max is below min, unlike Unity.
    /// </summary>
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)Next01();
        }

        private static double Next01()
        {
            return rng.Next(0, 0x1000001) / (double)0x1000000;
        }

        public static int RandomRange(int min, int max) { return Range(min, max); }
        public static float RandomRange(float min, float max) { return Range(min, max); }
    }
}
