/*
 * Reads and writes the render queue of a particle system's renderer materials, using per-instance
 * materials while playing and shared materials otherwise.
 */
using UnityEngine;

public static class ParticleSystemExtension
{
    public static void SetRenderQueue(this ParticleSystem root, int renderQueue)
    {
        // Every non-null material slot gets the same queue value; null slots are skipped.
        Material[] materials = Application.isPlaying ? root.GetComponent<Renderer>().materials : root.GetComponent<Renderer>().sharedMaterials;

        foreach (Material material in materials)
        {
            if (material != null)
            {
                material.renderQueue = renderQueue;
            }
        }
    }

    public static int GetRenderQueue(this ParticleSystem root)
    {
        return Application.isPlaying ? root.GetComponent<Renderer>().material.renderQueue : root.GetComponent<Renderer>().sharedMaterial.renderQueue;
    }


}
