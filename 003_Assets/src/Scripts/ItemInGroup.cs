using UnityEngine;

// This class is attached to each item as it is created in the list
// of items inside the group.

public class ItemInGroup : MonoBehaviour
{
	public delegate void OnItemClicked(GameObject _go);
	private OnItemClicked onItemClicked;
	private bool notifyOnlyOnce = true;

	public ItemInGroup()
	{
	}

	public void SetOnItemClicked(OnItemClicked _value, bool _notifyOnlyOnce = true)
	{
		this.onItemClicked = _value;
		this.notifyOnlyOnce = _notifyOnlyOnce;
	}

	/// <summary>
	/// The callback runs before it is cleared, so with notifyOnlyOnce later clicks are ignored
	/// until SetOnItemClicked is called again.
	/// </summary>
	public void OnClick()
	{
		if (this.onItemClicked != null)
		{
			this.onItemClicked(this.gameObject);
			if (this.notifyOnlyOnce)
			{
				this.onItemClicked = null;
			}
		}
	}
}
