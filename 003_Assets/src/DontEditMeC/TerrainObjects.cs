/*
 * Component holding an assigned list of GameObjects for other code to use.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainObjects : MonoBehaviour {
	public List<GameObject> objectsToDisappear = new List<GameObject>();
}
