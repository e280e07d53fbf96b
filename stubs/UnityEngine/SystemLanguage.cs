// Stand-in for the Unity engine (UnityEngine.dll): SystemLanguage.
namespace UnityEngine
{
    /// <summary>
    /// This holds only some of Unity's SystemLanguage members.
    /// </summary>
    public enum SystemLanguage
    {
        Catalan = 3,
        Chinese = 6,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Finnish = 13,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Norwegian = 25,
        Polish = 26,
        Portuguese = 27,
        Russian = 30,
        Spanish = 34,
        Swedish = 35,
        Unknown = 42
    }
}
