public interface WorldMapNodeView
{
}
