/*
 * On click, dispatches a SlotSelected event carrying its slot and the owner of that slot's room
 * model; it also registers for SlotStart and unregisters when destroyed.
 */
using UnityEngine;

public class SlotIcon : MonoBehaviour, EventListener
{
	public int index;

	private SlotView slot;

	void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.SlotStart, this);
	}

	void Start () 
	{
	}

	void OnDestroy()
	{
		if(EventManager.Instance != null)
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SlotStart, this);
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		if(type == EventManager.EventName.SlotStart)
		{
		}
	}

  void OnClick()
  {
    SlotSelected ev = new SlotSelected();
    ev.slot = slot;
    // The owner is read through slot.roomView.model, so every link in that chain must be set when
    // the icon is clicked.
    ev.owner = slot.roomView.model.owner;
    EventManager.Instance.DispatchEvent(ev);
  }

  void UpdateHealth()
  {
  }
}
