/*
 * Shows a room's icon and pops a floating damage number whenever a ShipDamageImpact event hits
 * that room. Start subscribes and OnDestroy unsubscribes; SetRoom must assign the room before any
 * hit can match.
 */
using UnityEngine;


public class ExternalRoomInfo : MonoBehaviour, EventListener {

	public GameObject roomAnchor;
	public UISprite roomIcon;
	public GameObject slotHealth;
	public UISprite roomFillBar;
	public GameObject damageNumber;

	RoomView room;

	// Use this for initialization
	void Start () {
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this, false);
	}
	void OnDestroy () {
		if(EventManager.Instance!=null) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact, this);
		} 	
	}

	// Update is called once per frame
	void LateUpdate () {
		if(room!=null) 
		{}	
	}
	
		public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch (type) {
		case EventManager.EventName.ShipDamageImpact:
				ShipDamageImpact d = (ev as ShipDamageImpact);
				// Compares by reference against the room given to SetRoom, so impacts on other
				// rooms are ignored.
				if(room == d.to) {
						SpawnDamageSign(-10);
				}
				break;
		}
	}
	
	public void SetRoom(RoomView r) {
		room = r;
		roomIcon.spriteName = room.model.roomData.definition.Get("iconName");
		// Resizes the sprite to the icon's native pixel size.
		roomIcon.MakePixelPerfect();
	}
	
	public void SpawnDamageSign(int val) {
		GameObject go = NGUITools.AddChild(this.gameObject, damageNumber);
		go.transform.parent = this.gameObject.transform;
	    go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		// The damageNumber prefab must carry a RaisingText component, which receives the value to
		// display.
		RaisingText raisingText = go.GetComponent<RaisingText>();
		raisingText.SetValue(val);
	}
}
