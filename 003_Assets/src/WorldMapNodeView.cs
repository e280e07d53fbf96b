// A node of the world map as its views show it.
using UnityEngine;

public interface WorldMapNodeView
{
    string GetNodeSku();
    Vector3 GetPosition();
    float GetNodeRadius();
}
