/*
 * Each frame, in the editor as well, writes four colors as the rows of a 4x4 matrix to
 * _MatrixColor on every shared material of the renderer, which also changes other objects using
 * those materials.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetMatrixColor : MonoBehaviour {

	public Color redChannel = Color.red;

	public Color greenChannel = Color.green;

	public Color blueChannel = Color.blue;

	public Color offsetChannel = Color.black;

	Matrix4x4 colorMatrix = Matrix4x4.identity;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		colorMatrix.SetRow(0, redChannel);
		colorMatrix.SetRow(1, greenChannel);
		colorMatrix.SetRow(2, blueChannel);
		colorMatrix.SetRow(3, offsetChannel);


		Material[] materials = GetComponent<Renderer>().sharedMaterials;

		foreach (Material material in materials)
		{
			material.SetMatrix("_MatrixColor", colorMatrix);
		}
	}
}
