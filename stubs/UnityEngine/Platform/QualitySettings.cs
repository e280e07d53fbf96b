// Stand-in for the Unity engine (UnityEngine.dll): QualitySettings (keeps what it is given).
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int masterTextureLimit { get; set; }
        public static float shadowDistance { get; set; } = 150f;
    }
}
