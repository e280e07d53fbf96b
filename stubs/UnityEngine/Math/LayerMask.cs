// Stand-in for the Unity engine (UnityEngine.dll): LayerMask and the project's layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Ship", "ShipRoom", "Floor", "Obstacle", "HUD", "Over2D", "Darkener"
        };

        public static int NameToLayer(string name)
        {
            return string.IsNullOrEmpty(name) ? -1 : System.Array.IndexOf(names, name);
        }
    }
}
