public class WorldMapEvent
{
}
