/*
 * Swaps the materials of a game object's renderers for copies of a shared cloak material and back
 * again, and hides chosen particle objects while cloaked. Setup binds the object and marks the
 * renderer cache stale. The next switch of Cloaked to true scans the object's renderers, records
 * their current material arrays and builds a cloak copy for each slot. Switching to false writes
 * the recorded arrays back and reactivates the particles. SetEffectPercent scales the threshold on
 * the copies made from bump-mapped slots, relative to the threshold read from the shared material.
 * That material and its base threshold are static, so every instance shares them until
 * ClearSharedResources drops the material.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloakedView 
{
	/// <summary>
	/// Threshold read from the shared material when it is loaded; SetEffectPercent treats it as 100
	/// percent.
	/// </summary>
	private static float origEffectThreshold;
	private static string EFFECT_THRESHOLD_PARAM = "_EffectThreshold";

	/// <summary>
	/// Loaded on the first cloak and shared by all instances; each cloaked slot gets its own copy
	/// built from it.
	/// </summary>
	private static Material cloakedMaterial;

	private GameObject gameObject;
	/// <summary>
	/// Material arrays captured before cloaking so they can be restored; renderers left out of this
	/// map are neither cloaked nor restored.
	/// </summary>
	private Dictionary<Renderer, Material[]> originalMaterials;
	private List<GameObject> particlesToHide;
	private Renderer[] renderers;
	/// <summary>
	/// Set through Clear by Setup, so the renderer scan runs once on the next cloak rather than on
	/// every cloak.
	/// </summary>
	private bool renderersNeedToBeStored;
	/// <summary>
	/// Holds only the copies made from slots that had a _BumpMap, so SetEffectPercent leaves the
	/// plain copies untouched.
	/// </summary>
	private List<Material> materialsToApplyEffect;
	private bool cloaked;

	private Transform shieldParent;

	public static void ClearSharedResources()
	{
		// Only the material is dropped; origEffectThreshold keeps its value until the next load
		// overwrites it.
		if (cloakedMaterial != null)
		{
			cloakedMaterial = null;
		}
	}

	public void Destroy ( )
	{
		gameObject = null;
		if (originalMaterials != null)
		{
			originalMaterials = null;
		}
		if (particlesToHide != null)
		{
			particlesToHide = null;
		}
		if (renderers != null)
		{
			renderers = null;
		}
		if (materialsToApplyEffect != null)
		{
			materialsToApplyEffect = null;
		}
		shieldParent = null;
	}

	
	private void Clear ( )
	{
		renderersNeedToBeStored = true;
		cloaked = false;
	}

	public void Setup ( GameObject _gameObject )
	{
		Clear();
		gameObject = _gameObject;
	}

	public void AddParticleToHide(GameObject _gameObject)
	{
		if (particlesToHide == null)
		{
			particlesToHide = new List<GameObject>();
		}
		particlesToHide.Add(_gameObject);
	}

	public bool Cloaked
	{
		get { return cloaked; }
		set 
		{
			// Assigning the current value again does nothing, so cloaking twice does not rebuild
			// the materials.
			if (value != cloaked)
			{
				cloaked = value;
				if (cloaked)
				{
					EnableCloakEffect();
				}
				else
				{
					DisableCloakEffect();
				}
			}
		}
	}

	public void SetEffectPercent(float _value)
	{
		if (materialsToApplyEffect != null)
		{
			int i;
			int imax = materialsToApplyEffect.Count;

			// Percent of the base threshold: with a base of 0.8, a value of 50 gives 0.4 and 100
			// restores 0.8.
			float threshold = _value*origEffectThreshold/100; 

			for (i = 0; i < imax; i ++)
			{
				materialsToApplyEffect[i].SetFloat(EFFECT_THRESHOLD_PARAM,threshold);
			}
		}
	}

	private void EnableCloakEffect()
	{
		if (cloakedMaterial == null)
		{
			cloakedMaterial = Resources.Load("Materials/CloakedSteroidsMaterial") as Material;
			origEffectThreshold = cloakedMaterial.GetFloat(EFFECT_THRESHOLD_PARAM);
		}
		if (cloakedMaterial != null)
		{
			if (renderersNeedToBeStored)
			{
				StoreOriginalRenderers();
				renderersNeedToBeStored = false;
			}
			if (renderers != null)
			{
				if (materialsToApplyEffect == null)
				{
					materialsToApplyEffect = new List<Material>();
				}
				else
				{
					// Copies from an earlier cloak are dropped from the list, so only the current
					// set receives threshold updates.
					materialsToApplyEffect.Clear();
				}

				int i;
				int imax;
				int j;
				int jmax;
				Renderer r;
				imax = renderers.Length;
				for (i = 0; i < imax; i ++)
				{
					r = renderers[i];
					// Only renderers recorded by StoreOriginalRenderers are swapped, which matches
					// what ResetOriginalRenderers can restore.
					if ((originalMaterials != null) && (originalMaterials.ContainsKey(r)))
					{
						Material[] mats;
						// Renderer.materials returns an array, so edits to it take effect only
						// when the array is assigned back after the loop.
						mats = r.materials;
						if (mats != null)
						{
							for (j = 0, jmax = mats.Length; j < jmax; j ++)
							{
								// Bump-mapped slots keep their main texture, normal map and
								// shininess on the cloak copy; shininess is 0 when the source has
								// none.
								if (mats[j].HasProperty("_BumpMap"))
								{
									Texture mainTex,bumpMap;
									float shininess = 0;
									mainTex = mats[j].GetTexture("_MainTex");
									bumpMap = mats[j].GetTexture("_BumpMap");
									if (mats[j].HasProperty("_Shininess"))
									{
										shininess = mats[j].GetFloat("_Shininess");
									}
									Material cMat = new Material(cloakedMaterial);
									cMat.SetTexture("_MainTex",mainTex);
									cMat.SetTexture("_BumpMap",bumpMap);
									cMat.SetFloat("_Shininess",shininess);
									materialsToApplyEffect.Add(cMat);
									mats[j] = cMat;
								}
								else
								{
									mats[j] = new Material(cloakedMaterial);
								}
							}
							r.materials = mats;
						}
					}
				}
				if (particlesToHide != null)
				{
					imax = particlesToHide.Count;
					for (i = 0; i < imax; i ++)
					{
						particlesToHide[i].SetActive(false);
					}
				}
			}
		}
	}
	private void DisableCloakEffect()
	{
		ResetOriginalRenderers();
	}

	private void ResetOriginalRenderers()
	{
		if (renderers != null && originalMaterials != null)
		{
			foreach (Renderer r in renderers)
			{
				if (originalMaterials.ContainsKey(r))
				{
					r.materials = originalMaterials[r];
				}
			}
		}
		// Particles are reactivated even when no materials were recorded.
		if (particlesToHide != null)
		{
			int i;
			int imax = particlesToHide.Count;
			for (i = 0; i < imax; i ++)
			{
				particlesToHide[i].SetActive(true);
			}
		}
	}

	private void StoreOriginalRenderers()
	{
		if (originalMaterials == null)
		{
			originalMaterials = new Dictionary <Renderer, Material[]>();
		}
		else
		{
			originalMaterials.Clear();
		}

		// Cached here and reused by later cloak and uncloak calls until Setup marks it stale
		// again.
		renderers = gameObject.GetComponentsInChildren<Renderer>();

		shieldParent = null;
		ShieldView cameraFollow = gameObject.GetComponentInChildren<ShieldView>();
		if (cameraFollow != null)
		{
			shieldParent = cameraFollow.transform;
		}
		
		foreach (Renderer r in renderers)
		{	
			// Renderers whose direct parent is the ShieldView's transform, or that carry a
			// ParticleSystem, are not recorded. With no ShieldView, shieldParent is null, so this
			// test also leaves out a renderer with no parent.
			if (r.transform.parent != shieldParent && r.GetComponent<ParticleSystem>() == null)
			{
				originalMaterials.Add(r, r.materials);
			}
		}
	}
}
