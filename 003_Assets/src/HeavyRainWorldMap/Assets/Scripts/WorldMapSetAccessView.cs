public interface WorldMapSetAccessView
{
}
