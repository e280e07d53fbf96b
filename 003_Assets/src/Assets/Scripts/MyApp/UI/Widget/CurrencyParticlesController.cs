/*
 * Plays the reward effect in which currency coins burst from a screen point and fly into the soft
 * or premium currency label of the top UI, counting that label up as each coin lands. Init must
 * supply the TopUI first; PlayAnimation or PlayAnimationFromTo then splits the amount over 10 to
 * 25 CurrencyParticle children. Update polls the particles, sends them all to the HUD once they
 * have finished bursting, and adds each arrived coin's amount to the label. When none remain it
 * invokes onFinishPartcilesAnimation and destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurrencyParticlesController : MonoBehaviour
{
	private const int MAX_PARTICLES = 25;
	private const int MIN_PARTICLES = 10;

	[HideInInspector] public bool animationFinished = false;
	private TopUI topUI;
	private bool playCurrencyAnimation = false;
	private Vector3 origin;
	private string rewardType;
	private long currencyAmount;
	private int particlesArrived = 0;
	private int totalParticles = 0;
	private List<CurrencyParticle> currencyParticles;
	private Vector3 destPos;
	private string animationName;
	private float delay = 0f;
	private UILabel labelToUpdate;
	private long currentCurrencyValue;
	private long fakeAmount;
	private bool substractAmount;
	public delegate void OnFinishParticleAnimationDelegate();
	public OnFinishParticleAnimationDelegate onFinishPartcilesAnimation;
	private GameObject currencyPrefab;
	[HideInInspector] public string layerName = "HUD";

	private void Start()
	{
		animationFinished = false;
	}

	public void Init(TopUI _top)
	{
		topUI = _top;
	}
	
	private void OnDestroy()
	{
		DestroyParticles();

        currencyPrefab = null;
        onFinishPartcilesAnimation = null;
        topUI = null;
	}
	
	private void Update()
	{
		if (playCurrencyAnimation)
		{
			int size = currencyParticles.Count;
			CurrencyParticle particle;
			bool aux = false;

			for (int i = 0; i < size; i++)
			{
				particle = currencyParticles[i];
				// Each frame every Waiting particle adds one to particlesArrived; the counter is
				// reset only when the coins are sent to the HUD.
				if (particle.state == CurrencyParticle.State.Waiting)
				{
					particlesArrived++;
					aux = true;
					continue;
				}
				if (particle.arrived)
				{
					fakeAmount += particle.amount;
					labelToUpdate.text = fakeAmount.ToString();
					particlesArrived++;
					// Removing shrinks the list, so i steps back to revisit the slot the next
					// particle moved into.
					currencyParticles.Remove(particle);
					i--;
					size = currencyParticles.Count;
				}
			}
			
			if (totalParticles <= particlesArrived)
			{
				if (aux)//there are particles in the waiting state
				{
					// delay is set to 0 when particles are created, so the coins leave for the HUD
					// on the first frame this branch runs.
					if (delay <= 0)
					{
						for (int i = 0; i < size; i++)
						{
							particle = currencyParticles[i];
							CurrencyParticle cp = particle.GetComponent<CurrencyParticle>();
							cp.ParticlesGoHud();
						}

						particlesArrived = 0;
					}
					delay -= Time.deltaTime;
				}
				else
				{
					OnAnimationDone();
				}
			}
		}
	}

	public void PlayAnimationFromTo(string _type, long _fromAmount, long _to, Vector3 _origin, float _delay = -1f)
	{
		DoPlayAnimation(_type, _fromAmount, _to, _origin, false, _delay);
	}

	public void PlayAnimation(string _type, long _amount, Vector3 _origin, bool _substractAmount = true, float _delay = -1f)
	{
		substractAmount = _substractAmount;
		if (_type == "sc")
		{
			currentCurrencyValue = InstanceManager.MyUserData.softCurrency;
		}
		else
		{
			currentCurrencyValue = InstanceManager.MyUserData.premiumCurrency;
		}
		if (_substractAmount)
		{
			// With subtraction the label counts up to the balance already stored: a balance of
			// 1000 and an amount of 200 runs from 800 to 1000; without it, from 1000 to 1200.
			fakeAmount = currentCurrencyValue - _amount;
		}
		else
		{
			fakeAmount = currentCurrencyValue;
		}

		DoPlayAnimation(_type, fakeAmount, fakeAmount + _amount, _origin, _substractAmount, _delay);
	}

	private void DoPlayAnimation(string _type, long _fromAmount, long _toAmount, Vector3 _origin, bool _substractAmount, float _delay = -1f)
	{
		if (topUI == null) {
			// OnAnimationDone sets animationFinished, so the check below returns before topUI is
			// read.
			OnAnimationDone();
		}

		long _amount = _toAmount - _fromAmount;

		substractAmount = _substractAmount;
		if (animationFinished)
		{
			return;
		}
		
		origin = transform.InverseTransformPoint(_origin);
		origin.z = 0;
		rewardType = _type;
		currencyAmount = _amount;
		playCurrencyAnimation = true;
		if (currencyParticles == null)
		{
			currencyParticles = new List<CurrencyParticle>();
		}


		float percentil = 0;
		if (rewardType == "sc")
		{
			labelToUpdate = topUI.softCurrencyLabel;
			percentil = (float)currencyAmount / (float)InstanceManager.PlunderManager.GetMaxSCReward();
			currentCurrencyValue = InstanceManager.MyUserData.softCurrency;

			InstanceManager.AudioManager.PlayClip("sfx/Coins_A", 1f);
		}
		else
		{
			labelToUpdate = topUI.premiumCurrencyLabel;
			percentil = (float)currencyAmount / (float)InstanceManager.ShopManager.GetMaxPackAmount();
			currentCurrencyValue = InstanceManager.MyUserData.premiumCurrency;

			InstanceManager.AudioManager.PlayClip("sfx/Comprar_PowerCells_D", 1f);
		}

		fakeAmount = _fromAmount;
		destPos = labelToUpdate.transform.position;
		destPos = transform.InverseTransformPoint(destPos);
		destPos.z = 0;

		
		percentil = Mathf.Min(percentil, 1f);
		// Example: 500 against a maximum of 1000 gives 0.5, so 17 particles; dividing by 16 gives
		// 32 each, the 16th takes the remaining 20 and the 17th gets 0, keeping the sum at 500.
		totalParticles = (int)Mathf.Lerp(MIN_PARTICLES, MAX_PARTICLES, percentil);
		int amount = (int)Mathf.Ceil((float)currencyAmount / (float)(totalParticles - 1));
		for (int i = 0; i < totalParticles; i++)
		{
			currencyAmount -= amount;
			if (currencyAmount < 0)
			{
				currencyAmount += amount;
				amount = (int)currencyAmount;
				currencyAmount = 0;
			}
			if (_delay < 0)
			{
				// Once drawn, the random delay of 0.1 to 0.9 seconds is non-negative, so every
				// particle in this batch shares it.
				_delay = UnityEngine.Random.Range(1, MIN_PARTICLES) * 0.1f;
			}
			CreateParticle(i, origin, amount, _delay);
		}
		
		delay = 0;
	}

	
	private void OnAnimationDone()
	{
		animationFinished = true;
		playCurrencyAnimation = false;
		if (onFinishPartcilesAnimation != null)
		{
			onFinishPartcilesAnimation();			
		}
		Destroy(gameObject);
	}

	private void CreateParticle(int particleIndex, Vector3 origin, int amount, float _delay = -1)
	{
		CurrencyParticle cp;
		// The prefab is loaded once and cached, so the first reward type chosen decides the coin
		// sprite for later calls on this controller.
		if(currencyPrefab==null)
		{
			string path = "Prefabs/Particles/";
			if (rewardType == "sc")
			{
				path += "SoftCurrency_up";
			}
			else
			{
				//premium
				path += "Premiumcurrency_up";
			}
			currencyPrefab = Resources.Load(path) as GameObject;
		}
		
		GameObject obj = NGUITools.AddChild(gameObject, currencyPrefab);
		cp = obj.GetComponent<CurrencyParticle>();
		cp.transform.localPosition = origin;
		cp.transform.localScale = new Vector3(CurrencyParticle.MIN_SCALE, CurrencyParticle.MIN_SCALE, 1);
		cp.transform.rotation = Quaternion.Euler(new Vector3(0, 0, (float)UnityEngine.Random.Range(1, 360)));
		
		NGUITools.SetLayer(cp.gameObject, LayerMask.NameToLayer("Darkener"), true);

		cp.Play(origin, destPos, amount, _delay);
		
		currencyParticles.Add(cp);
	}
	
	public void DestroyParticles()
	{
		if (currencyParticles != null)//destroy particles in escene
		{
			CurrencyParticle cp;
			foreach (CurrencyParticle MyParticles in currencyParticles)
			{
				cp = MyParticles;
				DestroyImmediate(cp.gameObject);
			}
			currencyParticles.Clear();
		}
		currencyParticles = null;
		
		// With subtraction the label is reset to the stored balance, so destroying the controller
		// mid-animation still shows the final value.
		if (labelToUpdate != null && substractAmount)
		{
			labelToUpdate.text = currentCurrencyValue.ToString();
		}
	}
}
