// The world-map editing tool a map view carries; the view turns it on and off.
using UnityEngine;

public class WorldMapEditor : MonoBehaviour
{
}
