// Stand-in for the Unity engine (UnityEngine.dll): ScriptableObject.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
