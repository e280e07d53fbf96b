// Stand-in for the Unity engine (UnityEngine.dll): Behaviour.
namespace UnityEngine
{
    public class Behaviour : Component
    {
    }
}
