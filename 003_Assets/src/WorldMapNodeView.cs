/*
 * Contract for a map node that gives its sku string, Vector3 position and float radius.
 */
using UnityEngine;

public interface WorldMapNodeView
{
	string GetNodeSku();
	Vector3 GetPosition();
	float GetNodeRadius();
}
