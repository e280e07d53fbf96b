// Stand-in for the Unity engine (UnityEngine.dll): GameObject.
namespace UnityEngine
{
    public class GameObject : Object
    {
    }
}
