/*
 * Configurable welcome popup: a manager calls the setters to fill the title, text, button labels,
 * an optional remote icon and an item reward, and stores the button actions in popupParams. Each
 * button closes the popup and then runs its configured action. The cancel button is shown only if
 * SetButtonCancelText received non-empty text before Start runs.
 */
using UnityEngine;
using System.Collections;

public class PopupWelcomeUI : Popup 
{
	public 	WelcomePopupsManager.PopupParams	popupParams;

	public 	UILabel								popupTitle;
	public 	UILabel								popupText;
	public 	UILabel								buttonAcceptLabel;
	public 	UILabel								buttonCancelLabel;
	public 	UITexture							popupIcon;
	public 	UILabel								itemAmount;
	public 	UISprite							itemSprite;
	public 	UITexture							itemTexture;
	public	GameObject							buttonClosePopupGO;
	public 	GameObject							buttonAcceptGO;
	public 	GameObject							buttonCancelGO;

	bool buttonCancelPopulated = false;
	
	protected override void Start()
	{
		base.Start();
		buttonCancelGO.SetActive(buttonCancelPopulated);
	}

	#region VisualSetUp
    public void SetPopupTitle(string title)
    {
        popupTitle.SetText(title);
    }
    public void SetPopupText(string text)
    {
        popupText.SetText(text);
    }
    public void SetClosePopupButton(bool enabled)
    {
        buttonClosePopupGO.SetActive(enabled);
    }
    public void SetButtonAcceptText(string text)
    {
        buttonAcceptLabel.SetText(text);
    }
    
	public void SetButtonCancelText(string text) {
		if (!string.IsNullOrEmpty(text)) {
       		buttonCancelLabel.SetText(text);
       		buttonCancelPopulated = true;
		}
	}

    public void SetPopupIconURL(string iconURL)
    {
        Vector3 pos = popupText.transform.localPosition;
        pos.x += popupIcon.width;
        popupText.transform.localPosition = pos;
        // Makes room for the icon on the left: with a 100-pixel icon, text at x 0 and 500 wide
        // moves to x 100 and becomes 400 wide. Each call shifts it again.
        popupText.width -= popupIcon.width;

        StartCoroutine(LoadImage(iconURL));
    }
        public void SetItemSprite(long amount, string spritePath)
        {
	        if(!string.IsNullOrEmpty(spritePath))
	        {
		        // spritePath has the form atlasResource:spriteName; the first part is loaded from
		        // Resources and its UIAtlas used, and the second names the sprite.
		        string[] atlasAndSpritePath = spritePath.Split(':');
		        GameObject g = Resources.Load(atlasAndSpritePath[0]) as GameObject;
		        if(g != null)
		        {
                    itemSprite.enabled = true;
			        itemSprite.atlas = g.GetComponent<UIAtlas>();
			        itemSprite.spriteName = atlasAndSpritePath[1];	
		        }
	        }

	        // The text height shrinks by the sprite height even when no sprite was loaded; the
	        // amount reads like "5 x".
	        popupText.height -= itemSprite.height;
	        itemAmount.text = amount + " x";
	 
        }
	public void BuildPopupContents()
	{		
	}
	#endregion

	#region button actions
    public void OnClosePopupClicked()
    {
        Close(false);
    }

    public void OnButtonAcceptClicked()
    {
        Close(false);
        ApplyButtonAction(popupParams.buttonAccept);
    }

    public void OnButtonCancelClicked()
    {
        Close(false);
        ApplyButtonAction(popupParams.buttonCancel);
    }

    void ApplyButtonAction(WelcomePopupsManager.ButtonAction buttonAction)
    {
        switch (buttonAction.action)
        {
        case WelcomePopupsManager.EButtonAction.BUY_PRODUCT:
            break;
        case WelcomePopupsManager.EButtonAction.OPEN_SHOP:
            break;
        case WelcomePopupsManager.EButtonAction.OPEN_URL:
            Application.OpenURL(buttonAction.url);
            break;
        case WelcomePopupsManager.EButtonAction.REWARD:
            // A REWARD button notifies the server with the customizer code and popup type, then
            // requests pending transactions.
            InstanceManager.RequestNetwork.CustomizerPopupWithRewardNotified(buttonAction.customizerCode, buttonAction.customizerPopupType);
            InstanceManager.RequestNetwork.PendingTransactions(true);
            break;
        }
    }
	#endregion
	
	
    public IEnumerator LoadImage(string imageUrl)
    {
        WWW loader = new WWW(imageUrl);
        yield return loader;

        Texture2D texture = loader.texture;
        
        Shader shader = Shader.Find ("Unlit/Transparent Colored");
        // If the shader is not found, the downloaded texture is not applied.
        if (shader!= null)
        {
            // The target size is read before MakePixelPerfect resizes the widget to the downloaded
            // texture, and is then passed to OptimizeImageScale.
            Vector2 targetSize = new Vector2(popupIcon.width, popupIcon.height);

            Material material = new Material(shader);
            material.mainTexture = texture;
            popupIcon.material = material;
            popupIcon.color = new Color(1, 1, 1, 1);
            popupIcon.MakePixelPerfect();

            MyUtils.OptimizeImageScale(popupIcon, targetSize);
        }
    }
}
