using UnityEngine;
public class DroneView : MonoBehaviour
{
}
