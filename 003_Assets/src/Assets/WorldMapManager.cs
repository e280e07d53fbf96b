public class WorldMapManager
{
    public enum ENodeType { Spot, Town, City, Link }
    public enum ENodeAccess { None, Accessible, Inaccessible, Selected }
}
