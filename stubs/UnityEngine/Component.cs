// Stand-in for the Unity engine (UnityEngine.dll): Component.
namespace UnityEngine
{
    public class Component : Object
    {
    }
}
