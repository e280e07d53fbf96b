// Stand-in for the Unity engine (UnityEngine.dll): Transform.
namespace UnityEngine
{
    public class Transform : Component
    {
    }
}
