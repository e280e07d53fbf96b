/*
 * Part of a room model that is shown or hidden by upgrade level and given a different material
 * while its tier is being upgraded. SetTierToUnlock must come before SetLevel. SetLevel compares
 * the tier with the current and future levels to choose among three states: visible with the
 * original material, visible with the upgrade material, or hidden. It turns on the upgrade
 * particle only for tiers that are being upgraded. Awake records the renderer's starting materials
 * and loads the shared upgrade material once for all pieces.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelPiece : MonoBehaviour {
	public Renderer rendererToUse;

	private ParticleSystem upgradingParticle;

	private bool inUpgradingLevels;
	private int tierToUnlock;

	public GameObject upgradedEffectGO;
	private List<Material> originalMaterials = new List<Material> ();
	/// <summary>
	/// Static, so it is loaded by the first piece to wake and reused by all the others.
	/// </summary>
	private static Material sMat = null;
	/// <summary>
	/// Records which set is applied, so the swap methods reassign materials only on a real change.
	/// </summary>
	private bool usingOriginalMaterial=true;

	public string onLevelUpParticleName = string.Empty;

	public void Awake ()
	{
		if (sMat == null)
		{
			sMat = Resources.Load ("Materials/UpgradeMaterial") as Material;
		}
		if (rendererToUse != null )
		{	
			foreach (Material material in rendererToUse.materials)
			{
				originalMaterials.Add(material as Material);
			}
		}
		// Looks for a direct child named upgradingParticle, which starts inactive.
		Transform t = this.transform.FindChild("upgradingParticle");
		if (t != null)
		{
			upgradingParticle = t.GetComponent<ParticleSystem>() as ParticleSystem;
			if (upgradingParticle != null)
			{
				SetParticleState(false);
			}
		}
	}


	public void SetTierToUnlock (int tier)
	{
		tierToUnlock = tier;
	}

	public void SetLevel (int currentLevel, int futureLevel, bool _upgrading)
	{
		// With tier 3, current level 2 and future level 3, the first test fails and the second
		// passes, so the piece shows the upgrade material and inUpgradingLevels is true. With
		// future level 2 the piece is hidden.
		if (tierToUnlock <= currentLevel)
		{
			this.gameObject.SetActive(true);
			SetOriginalMaterial();
		}
		else if (tierToUnlock <= futureLevel)
		{
			this.gameObject.SetActive(true);
			SetUpgradingMaterial();
		}
		else 
		{
			this.gameObject.SetActive(false);
		}
		inUpgradingLevels = tierToUnlock > currentLevel && !(tierToUnlock > futureLevel);
		// The particle plays only when the tier lies above the current level and at or below the
		// future level, and the caller passes _upgrading as true.
		SetParticleState(inUpgradingLevels && _upgrading);
	}

	public void OnLevelUpEffect()
	{
		// Prefab path built from onLevelUpParticleName; if nothing loads there, no effect is
		// spawned.
		GameObject go = Resources.Load("Prefabs/Particles/upgrade_finished/"+ onLevelUpParticleName) as GameObject; 
		if (go != null)
		{
			
			GameObject upgradeEffect = GameObject.Instantiate(go, this.transform.position,this.transform.rotation) as GameObject;
			upgradeEffect.transform.parent = this.transform;
			
			upgradeEffect.transform.localPosition = Vector3.zero;
			upgradeEffect.transform.localRotation = Quaternion.identity;
			upgradeEffect.transform.localScale = Vector3.one;
			if (upgradedEffectGO != null)
			{
				// When upgradedEffectGO is set, its local position replaces the zero position and
				// is applied within this transform's space.
				upgradeEffect.transform.localPosition = upgradedEffectGO.transform.localPosition;
			}
			
		}
	}
	public bool IsUpgradingLevels ()
	{
		return inUpgradingLevels;
	}

	public void SetParticleState (bool enabled)
	{
		if (upgradingParticle != null)
		{
			upgradingParticle.gameObject.SetActive(enabled);
			if (enabled)
			{
				upgradingParticle.Play();
			}
			else 
			{
				upgradingParticle.Stop();
			}
		}
	}

	public void SetOriginalMaterial()
	{
		if (!usingOriginalMaterial)
		{
			if (rendererToUse != null )
			{
				Material[] newSet = new Material[originalMaterials.Count];
				for (int i = 0; i < rendererToUse.materials.Length; i ++)
				{
					newSet[i] = originalMaterials[i];
				}
				rendererToUse.materials = newSet;
			}
			usingOriginalMaterial = true;
		}
	}
	public void SetUpgradingMaterial()
	{
		if (usingOriginalMaterial)
		{
			if (rendererToUse != null )
			{
				
				Material[] newSet = new Material[originalMaterials.Count];
				for (int i = 0; i < rendererToUse.materials.Length; i ++)
				{
					newSet[i] = sMat;
				}
				rendererToUse.materials = newSet;
			}
			usingOriginalMaterial=false;
		}
	}
}
