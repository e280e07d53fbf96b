// Stand-in for the Unity engine (UnityEngine.dll): MonoBehaviour.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }
}
