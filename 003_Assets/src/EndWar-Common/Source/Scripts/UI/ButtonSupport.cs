using UnityEngine;

/// <summary>
/// Adds support for different number of icons, labels an even back sprites
/// depending
/// </summary>
public class ButtonSupport : MonoBehaviour {
	
	#region members
	private UILabel label;
	private UISprite icon;
	private UISprite back;
	[HideInInspector]
	public UIButtonMessage message;
	[HideInInspector]
	public GameObject parameter;
	public int minSize = 40;
	public int backAdd = 20;
	#endregion
	
	#region public methods
	/// <summary>
	/// Looks up the "Label", "Icon" and "Back" children by exact name. A missing child leaves its
	/// field null, and the setters below then do nothing.
	/// </summary>
	public void Awake() {
		message = GetComponent<UIButtonMessage>();
		
		Transform t = transform.FindChild("Label");
		if(t != null) {
			label = t.GetComponent<UILabel>();
		}
			
		t = transform.FindChild("Icon");
		if(t != null) {
			icon = t.GetComponent<UISprite>();
		}
		
		t = transform.FindChild("Back");
		if(t != null) {
			back = t.GetComponent<UISprite>();
		}
	}
	
	
		
	public void SetTextText(string text) {
		if(label != null)
			label.text = text;
	}

	public void SetTextTid(string tid) {
		if(label != null)
			label.Tid = tid;
	}

	public string GetLabelTid()
	{
		if(label != null) {
			return label.Tid;
		}
		return null;
	}

	public UISprite GetIcon() {
		return icon;
	}

	private UILabel GetTitleLabel() {
		UILabel label = null;
		Transform t = transform.FindChild("Title");
		if (t != null) {
			label = t.GetComponent<UILabel>();
		}
		return label;
	}
	
	public void SetTitleText(string text) {
		UILabel label = GetTitleLabel();
		if(label != null)
			label.text = text;
	}

	public void SetTitleTid(string tid) {
		UILabel label = GetTitleLabel();
		if(label != null)
			label.Tid = tid;
	}
	
	public void SetIcon(string sprite_name, UIAtlas atlas = null) {
		if(icon == null) {
			return;
		}
		
		if(atlas != null) {
			icon.atlas = atlas;
		}
		
		icon.spriteName = sprite_name;
		icon.MakePixelPerfect();
		
	}
	
	public void SetIconScale(float scale) {
		if(icon != null) {
			icon.transform.localScale = Vector3.one * scale;
		}
	}
	
	/// <summary>
	/// Needs a "Back" child sprite found in Awake, because this reads it without a null check.
	/// </summary>
	public int GetSize() {
		return back.width;
	}

	/// <summary>
	/// Heu de reajustar la mida de les diferents peces del boto per adaptarne la forma
	/// respecte el interior del text i del sprite(icon).
	/// </summary>
	public void Reshape() 
	{
		// Get text text size in pixels
		Vector2 textSize = Vector2.zero;
		if (label != null) {
			textSize = label.printedSize;
		}

		// Calculate the available space by computing the size of the icon if any
		int available_space = 0;
		if(icon != null) {
			// Icon width in pixels after its X scale. An inactive icon counts as 0 but is still
			// positioned.
			available_space = (int) ((float)icon.width * icon.transform.localScale.x);
			
			if(!icon.gameObject.activeSelf) {
				available_space = 0;
			}
			
			// Centres icon and label as one block. Text 100 and icon 40 give all_width 70, icon x
			// -50 and label x 20, so the block spans -70..70.
			int all_width = (int)(textSize.x + available_space);
			all_width /= 2;
			icon.transform.localPosition = Vector3.left * (all_width - (available_space/2));
			if (label != null) {
				label.transform.localPosition = Vector3.right * (all_width - (textSize.x/2.0f));
			}
		
		}
		
		
		if(back != null) {
			// Calculate the back size so it sourrounds the icon, if any, and the label
			back.width = (int)Mathf.Max(minSize, textSize.x + available_space) + backAdd;
			BoxCollider bcollider = GetComponent<BoxCollider>();
			if(bcollider != null) {
				Vector3 newSize = bcollider.size;
				newSize.x = back.width;
				bcollider.size = newSize;
			}
		}
		
		
	}
    #endregion
}
