// Stand-in for the Unity engine (UnityEngine.dll): Handheld (movies are not played; reports success).
namespace UnityEngine
{
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            return true;
        }
    }

    public enum FullScreenMovieControlMode
    {
        Full,
        Minimal,
        CancelOnInput,
        Hidden
    }
}
