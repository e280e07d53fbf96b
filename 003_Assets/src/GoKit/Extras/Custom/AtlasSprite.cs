using UnityEngine;

#pragma warning disable 0219

/// <summary>
/// Maps a pixel rectangle (x, y measured from the texture's top-left) onto the mesh UVs. UVs start
/// at the bottom-left, so y is flipped.
/// </summary>
public class AtlasSprite : MonoBehaviour {

	public int x;
	public int y;
	public int width;
	public int height;

	private void Start () {
		UpdateUVs();
	}

	public void UpdateUVs(){
		//get the texture across all changes
		Texture texture = GetComponent<Renderer>().sharedMaterial.mainTexture;

		//texture coords vector
		Vector2[] vectorsList = new Vector2[4];

		//initial coordenates in texture percentage
		Vector2 coordInPercentage = new Vector2((float)x / (float)texture.width, 1.0f - (float)y / (float)texture.height);

		//width in texture percentage
		float widthPercentage = (float) width / texture.width;
		//height in texture percentage
		float heightPercentage =  -((float)height / texture.height);

		// set UVs
		vectorsList[0] = coordInPercentage + new Vector2( widthPercentage * 0, heightPercentage * 1);
		// The order is bottom-left, top-right, bottom-right, top-left. It must match the mesh's
		// four vertices; e.g. a 512x512 texture with x=0, y=0, 128x64 gives bottom-left (0, 0.875)
		// and top-right (0.25, 1).
		vectorsList[1] = coordInPercentage + new Vector2( widthPercentage * 1, heightPercentage * 0);
		vectorsList[2] = coordInPercentage + new Vector2( widthPercentage * 1, heightPercentage * 1);
		vectorsList[3] = coordInPercentage + new Vector2( widthPercentage * 0, heightPercentage * 0);

		//assigning uv coords to mesh
		Mesh targetMesh = GetComponent<MeshFilter>().mesh;
		// MeshFilter.mesh gives this renderer its own mesh instance, so the shared mesh keeps its
		// UVs.
		targetMesh.uv = vectorsList;
	}
}
