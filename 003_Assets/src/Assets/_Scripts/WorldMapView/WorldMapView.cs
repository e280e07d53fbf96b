using UnityEngine;
public class WorldMapView : MonoBehaviour
{
}
