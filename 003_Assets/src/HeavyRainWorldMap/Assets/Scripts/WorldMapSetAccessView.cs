// A widget of the world map that shows a node's or an edge's access.
public interface WorldMapSetAccessView
{
    void SetAccessType(WorldMapManager.ENodeAccess _access);
}
