/*
 * Generic popup whose inspector-assigned parts are all optional; each setter skips a missing
 * reference, and SetMessage writes the same text to both the top and the centred label, so a
 * prefab normally provides only one of them.
 */
using UnityEngine;

public class PopupImpl_1 : Popup 
{
  public const float FADE_DURATION = 0.1f;

  public UISprite         fade;
  public Transform        elementsRoot;
  public ButtonsBox       buttons;
  public ResourcesBox     resources;
  public GameObject       closeButton;

  public UILabel          title;
  public UILabel          topText;
  public UILabel          centeredText; 

  void OnClose()
  {
    Close(false);
  }

  public void SetTitle(SSString text)
  {
    if (title != null)
    {
      title.ssString = text;
    }
  }

  public void SetMessage(SSString text)
  {
    if (topText != null)
    {
      topText.ssString = text;
    }

    if (centeredText != null)
    {
      centeredText.ssString = text;
    }
  }

  public void ShowCloseButton(bool visible)
  {
    if (closeButton != null)
    {
      closeButton.SetActive(visible);
    }
  }
}
