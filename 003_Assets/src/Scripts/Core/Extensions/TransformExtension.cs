using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class TransformExtension 
{
	/// <summary>
	/// Set the layer and all its children to given layer.
	/// </summary>
	/// <param name="onlyColliders">If true change only layer of objects with colliders</param>
	public static void MoveToLayer(this Transform root, int layer, bool onlyColliders = false) {
		// An explicit stack walks the hierarchy depth-first without recursion, and the root itself
		// is included.
		var children = new Stack<Transform>();
		children.Push(root);
		while (children.Count != 0) {
			var obj = children.Pop();
			// Children are still visited when their parent has no collider.
			if (!onlyColliders || (onlyColliders && obj.GetComponent<Collider>() != null)) {         
				obj.gameObject.layer = layer;
			}
			foreach (Transform child in obj) {
				children.Push(child);
			}
		}
	}
	
	/// <summary>
	/// Set the layer and all its children to given layer.
	/// </summary>
	/// <param name="onlyColliders">If true change only layer of objects with colliders</param>
	public static void MoveToLayer(this Transform root, string layerName, bool onlyColliders = false){
		// An unknown name yields -1, which is passed on unchanged.
		MoveToLayer(root, LayerMask.NameToLayer(layerName), onlyColliders);
	}
}
