/*
 * Shows one ship as a button with its icon, name and a timer for repair or upgrade. It listens for
 * slot-selection events, selecting itself when the ship sku matches and deselecting otherwise, and
 * reloads its data when an upgrade event carries its ship's sid. Update polls the ship state each
 * frame, and selection and lock state together decide the icon colour.
 */
using UnityEngine;

public class ShipButton : MonoBehaviour, EventListener {
	
	public GameObject root;
	public UITexture texture;
	public UILabel shipName;
	public GameObject infoSection;
	public UISprite timerIcon;
	public UILabel timerLabel;
	public GameObject timeSection;
	public GameObject selectionSection;
	
	public delegate void OnShipButtonClick(ShipData data);
	
	public ShipData ship;
	private bool selected;
	
	public bool isUnlocked = true;
	
	public ShipButton.OnShipButtonClick onShipButtonClick;
	
	public ShipData.EState lastKnownState;
	
	public Color labelWhenSelected;
	public Color labelWhenNotSelected;
	public Color textureWhenNotSelected;
	
	void Awake()
	{
		// Set to true first so the guard in Deselect passes and the deselected look is applied.
		selected = true;
		Deselect();
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this);
	}
	
	// Use this for initialization
	void Start () {
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this);
	}
	
	void OnDestroy()
	{
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);

		}
	}
	
	// Update is called once per frame
	void Update () {
		
		if(ship != null)
		{
			// Sections and icon change only when the state differs from the last one seen; the
			// timer text is refreshed every frame while the ship is not idle.
			if(lastKnownState != ship.CurrentState)
			{
				if(ship.CurrentState != ShipData.EState.IDLE)
				{
					timeSection.SetActive(true);             
					if(ship.CurrentState == ShipData.EState.REPAIRING)
					{
						timerIcon.spriteName = "icon_repair";
					}
					else
					{
						timerIcon.spriteName = "icon_upgrade";
					}
				}
				else
				{
					timeSection.SetActive(false);
					infoSection.transform.localPosition = Vector3.zero;
				}
				lastKnownState = ship.CurrentState;
			}
			
			if(lastKnownState != ShipData.EState.IDLE)
			{
				timerLabel.text = ship.GetTimeStrToChangeState();
			}
		}
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) 
	{
		switch(type)
		{
		case EventManager.EventName.ShipSlotSelected:
			ShipSlotSelected sss = ev as ShipSlotSelected;
			if(sss.ship.sku != ship.sku)
			{
				Deselect();
			}
			else
			{
				Select();
			}
			break;
		case EventManager.EventName.HangarUpgradeShip:
			HangarUpgradeShip hus = ev as HangarUpgradeShip;
			if(hus.upgrade.sid == ship.sid)
			{
				SetData(hus.upgrade);
			}
			break;
		}
	}
	
	public void SetData(ShipData s)
	{
		ship = s;
		shipName.Tid = s.shipDefinition.Get("tidName");
		
		string path = ship.shipDefinition.Get("iconName");
		Debug.Log("iconname: " + path);
		// When the icon is missing, the previous texture stays and only a log line is written.
		Texture2D tex = Resources.Load("Textures/ShipIcons/" + path) as Texture2D;
		if(tex!=null)
		{
			texture.mainTexture = tex;
			texture.MakePixelPerfect();
			texture.transform.localScale = Vector3.one * 0.7f;
		}
		else
		{
			Debug.Log(path + " not found");
		}
	}
	
	public void SetUnlocked(bool _isUnlocked)
	{
		isUnlocked = _isUnlocked;
		
		// A locked ship cannot be clicked and shows a black icon whatever its selection.
		GetComponent<Collider>().enabled = isUnlocked;
		
		if(isUnlocked)
		{
			if(selected)
			{
				texture.color = Color.white;
			}
			else
			{
				texture.color = textureWhenNotSelected;
			}
		}
		else
		{
			texture.color = Color.black;
		}
	}
	
	
	public void Select()
	{
		if(!selected)
		{
			selected = true;
			selectionSection.SetActive(true);
			shipName.color = labelWhenSelected;
			
			if(texture != null)
			{
				if(isUnlocked)
				{
					texture.color = Color.white;
				}
				else
				{
					texture.color = Color.black;
				}
			}
		}
	}
	
	public void Deselect()
	{
		if(selected)
		{
			selected = false;
			selectionSection.SetActive(false);
			shipName.color = labelWhenNotSelected;
			
			if(texture != null)
			{
				if(isUnlocked)
				{
					texture.color = textureWhenNotSelected;
				}
				else
				{
					texture.color = Color.black;
				}
			}
		}
	}
	
	void OnClick()
	{
		if(onShipButtonClick != null && isUnlocked)
		{
			onShipButtonClick(ship);
		}
	}
	
	public void SetIsEnabled(bool value)
	{
		// A disabled button dims its icon and name to half alpha without blocking clicks.
		float alpha = value ? 1 : 0.5f;
		texture.alpha = alpha;
		shipName.alpha = alpha;
	}
}
