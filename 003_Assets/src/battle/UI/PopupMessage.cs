/*
 * A general message popup whose layout is chosen by its setup methods: a plain info message with
 * only a close button, or an update message with a reward amount and a centre button. Yes and no
 * callbacks run only after the close animation ends. The choice is decided by whether OnYes was
 * the path that closed it, so every other close counts as no.
 */
using System;
using UnityEngine;

public class PopupMessage : Popup
{
    public delegate void ResponseYes();
    public delegate void ResponseNo();
    public UISprite fade;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public const float FADE_DURATION = 0.1f;
    public UILabel title;
    public GameObject backgroundTitle;
    public UILabel text;
    public UILabel greenText;
    public UILabel redText;
    public GameObject yesButton;
    public GameObject noButton;
    public GameObject closeButton;
    public GameObject resourcesRoot;
    public UILabel scLabel;
    public GameObject pcButton;
    public UILabel pcLabelButton;
    public GameObject centerButton;
    public UILabel centerButtonLabel;
    public ResponseYes onResponseYes;
    public ResponseNo onResponseNo;
    private bool yesWasClicked;

    /// <summary>
    /// Optional buttons are hidden before base.Awake runs, and setup methods turn the centre button
    /// back on when needed.
    /// </summary>
    protected override void Awake()
    {
        if (this.pcButton != null)
            this.pcButton.SetActive(false);

        if (this.centerButton != null)
            this.centerButton.SetActive(false);

        base.Awake();
    }

    public GameObject resourcesAnchorGO;  
    public void OnClose()
    {
        // Closing through this handler counts as a "no" answer.
        this.OnNo();
    }

    public override void OnBackPressed()
	{
        // Back presses are ignored while back closing is disabled.
        if(m_bCanBeClosedWIthBackButton)
            OnClose();
		return;
	}

    void OnNo()
    {
        this.Close();
    }

    void OnYes()
    {
        // The flag is set before Close so OnCloseAnimationDone picks the yes callback.
        this.yesWasClicked = true;
        this.Close();
    }

    public void SetupMessage(SSString _title, SSString _text)
    {
        SetTitle(_title);
        SetText(_text);

        // Info layout: the answer buttons are hidden and only the close button remains.
        yesButton.SetActive(false);
        noButton.SetActive(false);
        closeButton.SetActive(true);
        
        if (this.resourcesRoot != null )
        {
            this.resourcesRoot.SetActive( false);
        }
    }

    public void SetupNewVersionMessage( SSString _text, string reward, SSString _openMessage)
    {
        SetText( _text);

        yesButton.SetActive(false);
        noButton.SetActive(false);

		if( this.resourcesRoot != null)
		{
			this.resourcesRoot.SetActive( true);
            if( this.scLabel != null)
            {
                // The reward string is shown as given, next to the currency icon.
                this.scLabel.text = reward.ToString();
            }

            UISprite sprite = GetResourcesIcon();
            if(sprite != null)
            {
                sprite.spriteName = "icon_currency";
            }
		}

        EnableCenterButton(_openMessage);
    }

    public UISprite GetResourcesIcon()
    {
        // Finds a direct child named "icon" under resourcesRoot. Returns null when it is absent or
        // has no UISprite.
        Transform t = this.resourcesRoot.transform.FindChild( "icon");
        if( t != null)
        {
            UISprite s = t.GetComponent<UISprite>();
            return s;
        }
        return null;
    }

    public void SetTitle( SSString _title)
    {
        this.title.ssString = _title;

        // An empty title hides the title background. A non-empty one never re-shows a background
        // that was hidden earlier.
        if ( this.backgroundTitle != null && String.IsNullOrEmpty(_title.Text))
        {
            this.backgroundTitle.SetActive(false);
        }
    }

    public void SetText(SSString _text)
    {
        text.ssString = _text;
    }

    public void EnableCenterButton(SSString _label)
    {
        if (this.centerButton != null)
        {
            this.centerButton.SetActive(true);
            if (this.centerButtonLabel != null)
            {
                this.centerButtonLabel.ssString = _label;
            }
        }
    }

    public void SetCloseButtonIsLocked(bool _value)
    {
        if (this.closeButton != null)
        {
            VALLARAButton vallaraButton = this.closeButton.GetComponent<VALLARAButton>();
            if (vallaraButton != null)
            {
                // Passing true locks the button by disabling it.
                vallaraButton.isEnabled = !_value;
            }
        }
    }

    protected override void OnCloseAnimationDone()
    {
        // Runs after the close animation, so callbacks fire once the popup has visually gone.
        if (yesWasClicked)
        {
            if (this.onResponseYes != null)
            {
                this.onResponseYes();
            }
        }
        else
        {
            if (this.onResponseNo != null)
            {
                this.onResponseNo();
            }
        }

        base.OnCloseAnimationDone();
    }

}
