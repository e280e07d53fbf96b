/*
 * Shows a state label and fill bar for one ship while it is not IDLE, hiding its root once the
 * ship is IDLE again. Update changes label and visibility once per state transition and refreshes
 * the fill every frame. The panel destroys itself when the object its Follow3D follows is
 * destroyed, and hides under a blur curtain only if it is currently showing.
 */
using UnityEngine;

public class ShipStatePanel : MonoBehaviour, EventListener {

	public GameObject root = null;
	public UILabel stateLabel;
	public UISprite fill;
	public GameObject fillBarSection;
	
	private ShipData ship;
	private Follow3D follower;
	
	public ShipData.EState lastKnownState;

	private bool isActive = true;

	void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.GameObjectDestroyed, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);

		follower = GetComponent<Follow3D>();
	}

	void OnDestroy()
	{
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.GameObjectDestroyed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);
		}
	}
	
	void Update()
	{	
		if (ship != null)
		{
			// Any non-IDLE state other than REPAIRING, including the speed-up animation state, is
			// labelled UPGRADING.
			if (lastKnownState != ship.CurrentState)
			{
				if (ship.CurrentState != ShipData.EState.IDLE)
				{
					SetActive(true);
					if (ship.CurrentState == ShipData.EState.REPAIRING) {
						stateLabel.text = "REPAIRING";
						fillBarSection.SetActive(true);
					} else {
						stateLabel.text = "UPGRADING";
						fillBarSection.SetActive(true);
					}
				}
				else 
				{
					SetActive(false);
				}
				lastKnownState = ship.CurrentState;
			}
			// The fill follows the ship's repair or upgrade delta, which UISprite.fillAmount
			// treats as a fraction.
			if (ship.CurrentState == ShipData.EState.REPAIRING) {
				fill.fillAmount = (float) ship.GetRepairDelta();
			} else if (ship.CurrentState == ShipData.EState.UPGRADING) { 
				fill.fillAmount = (float) ship.GetUpgradeDelta();
			}
				
		}
	}
	
	public void SetShip(ShipData _ship)
	{
		ship = _ship;
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		case EventManager.EventName.GameObjectDestroyed:
			GameObjectDestroyed go = ev as GameObjectDestroyed;
			if (follower.follow == go.go.transform)
			{
				follower.follow = null;
				Destroy(gameObject);
			}
			break;
		// isActive records whether the panel should show, so hiding the curtain restores only
		// panels that were visible.
		case EventManager.EventName.UIShowBlurFrom3DCurtain:
			if (isActive) {
				SetRootActive(false);
			}
			break;
		case EventManager.EventName.UIHideBlurFrom3DCurtain:
			if (isActive) {
				SetRootActive(true);
			}
			break;
		}
	}

	void SetActive(bool _value) {
		isActive = _value;
		SetRootActive(isActive);
	}

	void SetRootActive(bool _value) {
		if (root != null) {
			root.SetActive(_value);
		}
	}
}
