/*
 * Empty component that WorldMapView only switches on or off through its enabled flag.
 */
using UnityEngine;

public class WorldMapEditor : MonoBehaviour
{
}
