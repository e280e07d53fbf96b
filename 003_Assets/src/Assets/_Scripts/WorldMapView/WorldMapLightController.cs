public class WorldMapLightController
{
}
