/*
 * Drives one selectable row in an options set. Setup fills the label, icon and button from a
 * SpeechOption and stores the row's index and the GameObject of its owning set. SetDepth stacks
 * the row's widgets above a given depth, and OnSelect reports the choice. All rows share one
 * static SpeechClickOnOption and overwrite its fields before each dispatch, so a listener has to
 * read them during the dispatch. The stored container lets listeners tell which options set the
 * click came from.
 */
using UnityEngine;

public class SpeechBodyOptionView : MonoBehaviour {
	//------------------------------------------------------------------------------------------//
	// MEMBERS AND PROPERTIES																	//
	//------------------------------------------------------------------------------------------//
    private static SpeechClickOnOption clickOnOptionEvent;

    public UIWidget stripeBackground;
    public UIWidget stripeCorner;
    public UILabel label;
    public UISprite lineSprite;
	public UISprite icon;
	public GameObject iconRoot;
    public int minDepth = 15;

	private int optionId;
	private GameObject optionsContainer;

	public VALLARAButton vallaraButton = null;

	//------------------------------------------------------------------------------------------//
	// GENERIC METHODS																			//
	//------------------------------------------------------------------------------------------//
    public void Setup(int _optionId, SpeechOption _option, GameObject _optionsContainer) {
		SSString text = _option.Text;
		SpeechOption.EIconType type = _option.IconType;

        optionId = _optionId;

		if(label != null){
			label.ssString = text;
		}

		if(icon != null){
			string skuKey = null;

			switch(type){
				// With None the icon root is hidden and skuKey stays null, so no sprite is
				// assigned below.
				case SpeechOption.EIconType.None: if(iconRoot != null) NGUITools.SetActive(iconRoot, false ); break;
				// No shows the Ok sprite; the check further down mirrors it vertically by negating
				// the y scale.
				case SpeechOption.EIconType.No: skuKey = SpeechOption.EIconTypeToSku(SpeechOption.EIconType.Ok); break;
				default: skuKey = SpeechOption.EIconTypeToSku(type); break;
			}

			if(skuKey!=null){
				icon.spriteName = skuKey;
				icon.MakePixelPerfect();

				if(type == SpeechOption.EIconType.No){
					Transform t = icon.transform;
					Vector3 localScale = t.localScale;
					localScale.y *= -1.0f;
					icon.transform.localScale = localScale;
				}
			}
		}

		optionsContainer = _optionsContainer;//we need this to know which parent was this option clicked with
		
		if(vallaraButton!=null){
			// The sound is only replaced when the option has one; otherwise the button keeps the
			// sound it already has.
			if(_option.HasSfx()){
				vallaraButton.Sfx = _option.Sfx;
			}
			vallaraButton.effectType = SpeechOption.EIconTypeToVallaraButtonConfig(type);
		}
    }
	
	/// <summary>
	/// Values below minDepth are raised to it, and each stripe widget that exists takes the next
	/// depth. Example with minDepth 15: SetDepth(10) gives background 15, corner 16, and then
	/// label, icon root, icon and line all at 17.
	/// </summary>
	public void SetDepth(int _value) {
        if(_value < minDepth) {
            _value = minDepth;
        }

		if(stripeBackground != null) {
			stripeBackground.depth = _value;
            _value++;
		}

        if(stripeCorner != null) {
            stripeCorner.depth = _value;
            _value++;
        }

        if(label != null) {
            label.depth = _value;
        }

		if(iconRoot != null) {
			NGUITools.NormalizeWidgetDepths(iconRoot, _value);
		}

		if(icon != null) {
			icon.depth = _value;
		}

		if(lineSprite != null) {
			lineSprite.depth = _value;
		}
	}

    /// <summary>
    /// Reuses the static event, so only the latest optionId and container are carried. The tutorial
    /// funnel is notified after the dispatch.
    /// </summary>
    public void OnSelect() {
        if(clickOnOptionEvent == null) {
            clickOnOptionEvent = new SpeechClickOnOption();
        }

        clickOnOptionEvent.optionId = optionId;
		clickOnOptionEvent.optionsContainer = optionsContainer;
        EventManager.Instance.DispatchEvent(clickOnOptionEvent);

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.SpeechInfoClicked, null, TutorialFunnel.EChapter.None);
    }
	
	public int OptionId {
		get {
			return optionId;
		}
	}
}
