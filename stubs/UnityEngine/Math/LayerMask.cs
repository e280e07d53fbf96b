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

        private int mask;

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }

        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            int i = System.Array.IndexOf(names, name);
            return i;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < names.Length ? names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }
}
