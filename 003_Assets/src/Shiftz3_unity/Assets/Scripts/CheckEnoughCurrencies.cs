/*
 * Tints a price label or button red when the player cannot afford the amount it shows. The price
 * is read back from the UI text in Start and on every UpdateCurrencies event, then compared with
 * the player's soft or premium balance. The original colors captured in Start are restored before
 * each check, so a price that becomes affordable loses the tint.
 */
using UnityEngine;

public class CheckEnoughCurrencies : MonoBehaviour, EventListener {
  VALLARAButton button; 
  UILabel label;
  long value = 0;
  public bool softCurrencies = true;
  public Color colorNoMoneyEnough = new Color(180f/255, 41f/255, 38f/255);
  /// <summary>
  /// Grey is only a fallback, kept when the matching component is missing in Start.
  /// </summary>
  Color originalLabelColor = Color.grey;
  Color originalButtonColor = Color.grey;

  void Awake(){
    if( EventManager.Instance != null ){
        EventManager.Instance.AddEventListener(EventManager.EventName.UpdateCurrencies, this);
    }
  }

  void OnDestroy(){
    if(EventManager.Instance != null){
      EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateCurrencies, this);
    }
  }

	// Use this for initialization
	void Start () {
    button = GetComponent<VALLARAButton>();
    label = GetComponent<UILabel>();
    if (label != null)
      originalLabelColor = label.color;
    if (button != null)
      originalButtonColor = button.GetColorValueState(VALLARAButton.ColorState.Normal);
    CheckCurrencies();
	}

  public void OnCustomEvent( EventManager.EventName _type, CustomEvent _ev ){
    switch( _type ){
      case EventManager.EventName.UpdateCurrencies:
          CheckCurrencies();
        break;
    }
  }

  public void CheckCurrencies(){

    // An unparsable text leaves value at 0, because TryParse writes 0 on failure, so such a price
    // counts as affordable.
    value = 0;
    if (label != null)
    {
      long.TryParse(label.text, out value);
    }
    else if (button != null)
    {
      GameObject[] targets = button.labelTargets;
      // Takes the first target whose text parses as a whole number; targets without a UILabel or
      // with non-numeric text are skipped.
      foreach (GameObject l in targets)
      {
        UILabel ll = l.GetComponent<UILabel>();
        if (ll != null)
        {
          if (long.TryParse(ll.text, out value))
            break;
        }       
      }
    }
    
    ResetColors();
    // The comparison is strict: a price of 500 tints with a balance of 300 but not with exactly
    // 500.
    if((softCurrencies && InstanceManager.MyUserData.softCurrency < value) || (!softCurrencies && InstanceManager.MyUserData.premiumCurrency < value))
    {
      if (label != null)
        label.color = colorNoMoneyEnough;
      if (button != null)
        button.SetColorValueState(colorNoMoneyEnough, VALLARAButton.ColorState.Normal);
    }
    if (button != null)
    {
      button.SetColorState(VALLARAButton.ColorState.Hover, true);
      button.SetColorState(VALLARAButton.ColorState.Normal, true);
    }
  }

  public void ResetColors(){
    if (label != null)
      label.color = originalLabelColor;
    if (button != null)
      button.SetColorValueState(originalButtonColor, VALLARAButton.ColorState.Normal);
  }
}
