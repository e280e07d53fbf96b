// Stand-in for the Unity engine (UnityEngine.dll): Handheld (movies are not played; reports success).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Handheld
    {
        public static readonly List<string> PlayedMovies = new List<string>();

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            PlayedMovies.Add(path);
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
