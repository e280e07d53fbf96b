/// <summary>
/// Contract for views that restyle themselves from a node access value.
/// </summary>
public interface WorldMapSetAccessView
{
	void SetAccessType(WorldMapManager.ENodeAccess _access);
}
