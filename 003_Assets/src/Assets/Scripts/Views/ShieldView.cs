/*
 * Drives a ship's shield visual. Update polls the parent ship's model each frame and opens the
 * shield with a scale tween, collider and sound while the ship has both shield and HP, closing it
 * otherwise. Damage writes a hit position into a ring of three slots, which Update converts to
 * world space and ages for the material. NoDamage spikes wave size and speed, and Update eases
 * them back. Start disables one side depending on whether the ship belongs to the local user.
 */
using System.Collections.Generic;
using UnityEngine;
public class ShieldView : MonoBehaviour 
{
	private const float HIT_TIME = 0.5f;
	public enum Side {RIGHT, LEFT}
	
	#region Public Variables
	public ShipView parentShip;
	
	public GameObject renderObj;
	
	private Material mat;
	
	private bool isActive;
	
	private TweenScale ts;
	
	public AudioClip shieldOpens;
	
	public AudioClip shieldCloses;
	
	public Side side;
	
	private int currentIndex;
	#region Private/Protected Variables
	/// <summary>
	/// Hit points are kept in shield-local space so the spots follow the shield as it moves; Update
	/// converts them to world space each frame.
	/// </summary>
	private Vector3 [] localPositions = new Vector3[3];
	
	/// <summary>
	/// The w component is the hit's age times 8; the starting value of 10000 stands for no recent
	/// hit.
	/// </summary>
	private Vector4[] spots = new Vector4[3];
	
	public List<AudioClip> shieldHits = new List<AudioClip>();
	#endregion
	
	public Color defaultColor = Color.white;
	public Color hitColor = Color.red;
	private Vector3 startingScale = Vector3.one;
	private Vector3 hideScale = Vector3.zero;
	
	private float scaleTime = 0.25f;
	private float currentWaveSize = 1.52f;
	private float currentWaveSpeed = 4.3f;
	#endregion
	
	private void Start () 
	{
		// Reading .material gives this renderer its own material instance, so SetVector and
		// SetFloat affect only this shield.
		mat = renderObj.GetComponent<Renderer>().material;
		
		startingScale = renderObj.transform.localScale;
		// Only x collapses to 0, so the tween opens and closes the shield sideways.
		hideScale = new Vector3(0, startingScale.y, startingScale.z);
		renderObj.transform.localScale = hideScale;
		DisableRenderer();
		isActive = false;
		GetComponent<Collider>().enabled = false;
		
		for(int i = 0; i < 3; i++)
		{
			spots[i] = Vector4.zero;
			spots[i].w = 10000;
		}
		
		if(parentShip != null)
		{
			// The local player's ship keeps only its LEFT shield. Any other ship, or one without a
			// model, keeps only its RIGHT shield.
			if(parentShip.model != null && parentShip.model.owner == InstanceManager.RequestNetwork.i_uid)
			{
				if(side == Side.RIGHT)
				{
					gameObject.SetActive(false);
				}
			}
			else if(side == Side.LEFT)
			{
				gameObject.SetActive(false);
			}
		}
		
		if(GetComponent<Rigidbody>() == null)
		{
			Rigidbody body = gameObject.AddComponent<Rigidbody>();
			body.useGravity = false;
		}
	}
	
	private void OnDestroy()
	{
		parentShip=null;
		renderObj=null;
		mat=null;
		ts=null;
		shieldHits=null;
		shieldOpens=null;
		shieldCloses=null;
	}
	
	private void Update()
	{
		if(parentShip != null)
		{
			if(isActive)
			{
				// Losing shield or HP closes the shield from inside Update; regaining both reopens
				// it through the else branch.
				if(parentShip.model.currentShield > 0 && parentShip.model.currentHP > 0)
				{
					for(int i = 0; i < 3; i++)
					{
						Vector3 p = transform.TransformPoint(localPositions[i]);
						spots[i].x = p.x;
						spots[i].y = p.y;
						spots[i].z = p.z;
						spots[i].w += Time.deltaTime * 8;
					}		
					
					mat.SetVector("_Spot1", spots[0]);
					mat.SetVector("_Spot2", spots[1]);
					mat.SetVector("_Spot3", spots[2]);
				}
				else
				{
					Deactivate();
				}
				
				// A factor of deltaTime times 10 eases back toward the defaults; at 60 fps each
				// frame closes about a sixth of the gap.
				currentWaveSize =  Mathf.Lerp(currentWaveSize, 1.52f, Time.deltaTime * 10.0f);
				currentWaveSpeed =  Mathf.Lerp(currentWaveSpeed, 4.3f, Time.deltaTime * 10.0f);
				mat.SetFloat("_WaveSize", currentWaveSize);
				mat.SetFloat("_WaveSpeed", currentWaveSpeed);
			}
			else if(parentShip.model != null && parentShip.model.currentShield > 0 && parentShip.model.currentHP > 0)
			{
				Activate();
			}
		}
	}
	
	#region Public Methods
	#region Hit Effect
	public void Damage(Transform position)
	{
		if(isActive)
		{
			if(shieldHits.Count > 0)
			{
				InstanceManager.AudioManager.PlayClipAtPoint(shieldHits[Random.Range(0, shieldHits.Count)], position.position, 1f);
			}
			
			// The slot index cycles 0, 1, 2, so a fourth hit overwrites the first; resetting w to
			// 0 restarts that spot's age.
			localPositions[currentIndex] = transform.InverseTransformPoint(position.position);
			spots[currentIndex].w = 0;
			
			currentIndex++;
			if(currentIndex >= 3)
				currentIndex = 0;
		}
	}
	
	public void NoDamage(Transform position)
	{
		if(isActive)
		{
			currentWaveSize =  15;
			currentWaveSpeed = 40;
		}
	}
	#endregion
	
	/// <summary>
	/// A running tween is stopped and its pending DisableRenderer removed, so a close that is still
	/// in progress cannot hide the renderer after reopening.
	/// </summary>
	public void Activate()
	{
		if(!isActive)
		{
			isActive = true;
			GetComponent<Collider>().enabled = true;
			
			if(ts != null)
			{
				ts.StopCoroutine(ts.name);
				EventDelegate.Remove(ts.onFinished, DisableRenderer);
			}
			
			renderObj.SetActive (true);
			ts = TweenScale.Begin(renderObj, scaleTime, startingScale);
			
			if(shieldOpens != null)
			{
				InstanceManager.AudioManager.PlayClipAtPoint(shieldOpens, transform.position, 1f);
			}
		}
	}
	
	public void Deactivate()
	{
		if(isActive)
		{
			isActive = false;
			GetComponent<Collider>().enabled = false;
			
			if(ts != null)
			{
				ts.StopCoroutine(ts.name);
			}
			
			ts = TweenScale.Begin(renderObj, scaleTime, hideScale);
			// The completion callback is added as one-shot; DisableRenderer rechecks isActive, so
			// a reopen before the tween ends keeps the renderer visible.
			EventDelegate.Add(ts.onFinished, DisableRenderer, true);
			
			InstanceManager.AudioManager.PlayClipAtPoint(shieldCloses, transform.position, 1f);
		}
	}
	#endregion
	
	#region private Methods
	private void DisableRenderer()
	{
		if(!isActive)
			renderObj.SetActive(false);
	}
	#endregion
}
