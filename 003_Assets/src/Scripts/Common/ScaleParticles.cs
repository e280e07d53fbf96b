/*
 * Scales child particle systems with the object's local scale. Awake stores each system's start
 * size, plus renderer length and velocity scales where present, in one flat list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScaleParticles : MonoBehaviour
{

	List<float> initialSizes = new List<float>();

	void Awake()
	{
		ParticleSystem[] pSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

		foreach (ParticleSystem ps in pSystems)
		{
			initialSizes.Add(ps.startSize);
			ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
			if (renderer)
			{
				initialSizes.Add(renderer.lengthScale);
				initialSizes.Add(renderer.velocityScale);
			}
		}

		UpdateScale();
	}

	public void UpdateScale()
	{

		int counter = 0;
		ParticleSystem[] pSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in pSystems)
		{
			// Scaled by localScale.magnitude over √3; a uniform scale of 2 gives 2√3/√3 = 2. The
			// list is read in Awake's order, so the child systems must stay the same.
			ps.startSize = initialSizes[counter++] * gameObject.transform.localScale.magnitude / Vector3.one.magnitude;
			ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
			if (renderer)
			{
				renderer.lengthScale = initialSizes[counter++] * gameObject.transform.localScale.magnitude / Vector3.one.magnitude;
				renderer.velocityScale = initialSizes[counter++] * gameObject.transform.localScale.magnitude / Vector3.one.magnitude;
			}
		}

	}
}
