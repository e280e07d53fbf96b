using UnityEngine;
public class WorldMap2DView : MonoBehaviour
{
}
