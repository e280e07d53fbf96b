/*
 * Shows how the current ship compares with an offered upgrade in the hangar. It listens for the
 * HangarShowUpgrade event and passes the player's current ship and the event's ship to
 * SetCompareShips. SetCompareShips hides the whole panel unless the upgrade has a higher level.
 * Otherwise it fills each stat section (health, energy, attack rooms, defense rooms and drones)
 * through CompareSection, which finds child widgets by their names.
 */
using UnityEngine;

public class CompareShipPanel : MonoBehaviour, EventListener
{
	public UILabel nameLabel;
	public UILabel tierLabel;
	public GameObject root;
	public GameObject healthSection;
	public GameObject energySection;
	public GameObject attackSection;
	public GameObject defenseSection;
	public GameObject dronesSection;

	private ShipData currentShip;


	// Use this for initialization
	void Awake ()
	{
		// Registered in Awake and removed in OnDestroy, so the panel reacts only while it exists.
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarShowUpgrade, this);
	}

	void OnDestroy()
	{
		if(EventManager.Instance != null)
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShowUpgrade, this);
	}

	/// <summary>
	/// Raises the custom event event.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="ev">Ev.</param>
	public void OnCustomEvent( EventManager.EventName type, CustomEvent ev )
	{
		switch(type)
		{
		case EventManager.EventName.HangarShowUpgrade:
			HangarShowUpgrade showEvent = ev as HangarShowUpgrade;
			currentShip =  InstanceManager.MyUserData.currentShip;
			SetCompareShips(currentShip, showEvent.shipUpgrade);
		break;
		}
	}

	public void SetCompareShips(ShipData current, ShipData upgrade)
	{
		// If the upgrade's level is equal or lower, only root is hidden and no section is updated.
		if(upgrade.level > current.level)
		{
			root.SetActive(true);
			
			if(nameLabel != null)
				nameLabel.Tid = current.shipDefinition.Get("tidName");

			if(tierLabel != null)
			{
				tierLabel.Tid = "TID_HANGAR_SHIP_LEVEL";
				// The tier label shows the current ship's levelId, not the upgrade's.
				tierLabel.SetUParamText(0, current.shipDefinition.Get("levelId"), true);
			}
				
			CompareSection(healthSection, current.GetMaxHP() ,upgrade.GetMaxHP());
			CompareSection(energySection, current.maxEnergy, upgrade.maxEnergy);
			CompareSection(attackSection, current.maxAttackRooms, upgrade.maxAttackRooms);
			CompareSection(defenseSection, current.maxDefenseRooms, upgrade.maxDefenseRooms);
			CompareSection(dronesSection, current.maxDrones, upgrade.maxDrones);
		}
		else
		{
			root.SetActive(false);
		}
	}

	
	void CompareSection(GameObject section, int currentValue, int upgradeValue)
	{
		Transform t = section.transform.FindChild("fill_value");
		if(t != null)
		{
			UISprite sprite = t.GetComponent<UISprite>();
			if(sprite != null)
			{
				// The bar shows the current value as a share of the upgraded one. For example, 800
				// HP against 1000 gives a fill of 0.8.
				sprite.fillAmount = (float)currentValue / (float)upgradeValue;
			}
		}
		
		t = section.transform.FindChild("current_value_label");
		if(t != null)
		{
			UILabel label = t.GetComponent<UILabel>();
			if (label != null)
			{
				label.text = currentValue.ToString("#.");
				
				// Upgrade label
				Transform ut = section.transform.FindChild("next_value_label");
				if (ut != null)
				{
					// With 800 against 1000, the next label reads " +200" and sits just right of
					// the current label, offset by that label's printed width. When there is no
					// gain, the next label is hidden.
					if (upgradeValue > currentValue)
					{
						ut.gameObject.SetActive(true);
						UILabel ulabel = ut.GetComponent<UILabel>();
						if (ulabel != null)
						{
							ulabel.text = " +" + (upgradeValue - currentValue).ToString("#."); 
							ut.transform.localPosition = t.localPosition + (Vector3.right * label.printedSize.x);
						}
					}
					else
					{
						ut.gameObject.SetActive(false);
					}
				}
			}
		}


	}
}
