// Stand-in for the Unity engine (UnityEngine.dll): Object.
namespace UnityEngine
{
    public class Object
    {
    }
}
