/*
 * Gives an NGUI button visual feedback: colour tints on sprite and label targets chosen by a style
 * preset, a 1.05 scale while pressed, a click sound, and an optional glow, line animation and
 * collider fitting. Awake builds a ConfigVALLARAButton from effectType and records the starting
 * scale. When an option is on, Start adds a handler that turns the collider off for half a second
 * after each click. NGUI press, click and drag messages drive SetColorState and SetScaleState. The
 * isEnabled property ties the component's enabled flag to colliders, widgets, glow and tints.
 * Update rebuilds the config whenever effectType changes.
 */
using UnityEngine;

public class VALLARAButton : MonoBehaviour
{
    /// <summary>
    /// Update assigns None to mState as a reset marker, so the next SetColorState call differs from
    /// it and reapplies the colours.
    /// </summary>
    public enum ColorState
    {
        None,
        Normal,
        Hover,
        Pressed,
        Disabled
    }

    /// <summary>
    /// Picks a preset in PopulateConfig. NONE, which has no case there, yields a config with every
    /// effect flag false, so the button gets neither tints nor scaling.
    /// </summary>
    public enum EConfigs
    {
        NONE,
        ORANGE_POSITIVE,
        ORANGE_NEGATIVE,
        BLUE,
        ARENA_ORANGE,
        SPEECH_OPTION_DEFAULT,
        SPEECH_OPTION_OK,
        SPEECH_OPTION_PAY,
        SPEECH_OPTION_BATTLE,
        CLOSE_POPUP,
        TOGGLE_BUTTON,
        DEFAULT,
        ONLY_ALPHA,
        ORANGE_POSITIVE_DISABLED_IN_WHITE,
        STARTER_PACK,
    }

    public enum ECustomButton
    {
        NONE,
        ARENA,

    }

    /////////////////////////////////RRGGBB
    public class ConfigVALLARAButton
    {
        //scale
        public bool scaleEnabled;

        //alfa
        public bool onlyAlphaSpriteEnabled;

        //color
        public bool colorSpriteEnabled;
        /// <summary>
        /// Sprite colours are used by SetColorState only when colorSpriteEnabled is set. For the
        /// styles that allow it, EnableButtonWidgets also writes spriteDisabledColor over every
        /// child widget.
        /// </summary>
        public Color spriteNormalColor;
        public Color spriteHOverColor;
        public Color spriteDisabledColor;

        //color label
        public bool colorLabelEnabled;
        /// <summary>
        /// Label colours reach labelTargets only when colorLabelEnabled is set. GetColorValueState
        /// and SetColorValueState read and write these three.
        /// </summary>
        public Color labelNormalColor;
        public Color labelHOverColor;
        public Color labelDisabledColor;
    }
    
    /// <summary>
    /// Read in Awake and polled by Update; changing it at runtime rebuilds the config and reapplies
    /// the current enabled state.
    /// </summary>
    public EConfigs effectType;
    /// <summary>
    /// Starts as NONE, so for any other effectType the first Update rebuilds the config once and
    /// reapplies colours through isEnabled.
    /// </summary>
    private EConfigs prevEffectType = EConfigs.NONE;

    public GameObject[] spriteTargets;
    public GameObject[] labelTargets;

    public ECustomButton customButton;
    public Transform arrowAnchor;

    public bool autoFitCollisionBox;
    /// <summary>
    /// Largest widget width and height found among spriteTargets, recomputed on every
    /// CalculateButtonSize call.
    /// </summary>
    private int maxWidth;
    private int maxHeight;

    private ButtonLineAnimation lineAnim;

    /// <summary>
    /// Parallel to buttonsWidgetsOriginalColor: index i there holds the colour buttonWidgets[i] had
    /// in Awake, which is restored on re-enable.
    /// </summary>
    private UIWidget[] buttonWidgets;
    private Color[] buttonsWidgetsOriginalColor;
    /// <summary>
    /// Original effect colours of the labels whose effectStyle is not None, keyed by label. The
    /// dictionary is created only when such a label exists.
    /// </summary>
    private System.Collections.Generic.Dictionary<UILabel, Color> labelEffectColor;
    /// <summary>
    /// True only for ORANGE_POSITIVE and ARENA_ORANGE; it gates the greying of the whole hierarchy
    /// in EnableButtonWidgets.
    /// </summary>
    private bool canDisableAllSprites;
    /// <summary>
    /// Set in Awake after the glow setup; until then, the NGUI message handlers and the colour part
    /// of isEnabled do nothing.
    /// </summary>
    private bool initDone;

    private ConfigVALLARAButton config;

    public string nameId = "nonamed";

    /// <summary>
    /// Clip path played on click; setting it to null or empty through Sfx silences the button.
    /// </summary>
    private string sfx = "sfx/Click_A";
    /// <summary>
    /// Seconds for non-instant colour tweens; scale tweens use scaleDuration instead.
    /// </summary>
    private float duration = 0.2f;
    /// <summary>
    /// Shared by all instances and loaded from Resources on first need.
    /// </summary>
    private static GameObject mSpeechBubbleGlowEffectPrefab = null;
    private GameObject mSpeechBubbleGlowEffect;

    private BoxCollider buttonCollider;
    private UIEventTrigger trigger;
    private UIEventListener listener;
    private EventDelegate clickDelegate;
    /// <summary>
    /// Kept so that OnDestroy can stop the re-enable coroutine, which runs on
    /// InstanceManager.Instance rather than on this object.
    /// </summary>
    private System.Collections.IEnumerator enableButtonCoroutine;
    /// <summary>
    /// Set by OnPress; OnDragOut resets the visuals only while this is true, and it stays set until
    /// the next OnPress.
    /// </summary>
    private bool buttonIsPressed;

    #region Config
    /// <summary>
    /// Builds a new config object on each call. Edits made through SetColorValueState are therefore
    /// lost when Update rebuilds the config after an effectType change.
    /// </summary>
    static ConfigVALLARAButton PopulateConfig(EConfigs configType)
    {
        ConfigVALLARAButton config = new ConfigVALLARAButton();

        switch (configType)
        {
            case EConfigs.ORANGE_POSITIVE:
                
                config.scaleEnabled = true;

                config.colorSpriteEnabled = true;

                config.colorLabelEnabled = true;
                

                config.spriteNormalColor = MyUtils.HexToColor("ff9200");
                config.spriteHOverColor = MyUtils.HexToColor("ffbf34");
                config.spriteDisabledColor = MyUtils.HexToColor("93939380");

                config.labelNormalColor = MyUtils.HexToColor("fdc170");
                config.labelHOverColor = MyUtils.HexToColor("ffffff");
                config.labelDisabledColor = MyUtils.HexToColor("00000080");
                break;

            // Matches ORANGE_POSITIVE except for the disabled sprite and label colours.
            case EConfigs.ORANGE_POSITIVE_DISABLED_IN_WHITE:
                
                config.scaleEnabled = true;

                config.colorSpriteEnabled = true;

                config.colorLabelEnabled = true;
         

                config.spriteNormalColor = MyUtils.HexToColor("ff9200");
                config.spriteHOverColor = MyUtils.HexToColor("ffbf34");
                config.spriteDisabledColor = MyUtils.HexToColor("ffffff");  

                config.labelNormalColor = MyUtils.HexToColor("fdc170");
                config.labelHOverColor = MyUtils.HexToColor("ffffff");
                config.labelDisabledColor = MyUtils.HexToColor("ffffff");
                break;


            case EConfigs.ORANGE_NEGATIVE:
                
                config.scaleEnabled = true;

                config.colorSpriteEnabled = true;

                config.colorLabelEnabled = true;
            
                config.spriteNormalColor = MyUtils.HexToColor("ff5a00");
                config.spriteHOverColor = MyUtils.HexToColor("ff7800");
                config.spriteDisabledColor = MyUtils.HexToColor("93939380");  

                config.labelNormalColor = MyUtils.HexToColor("e67b41");
                config.labelHOverColor = MyUtils.HexToColor("ffffff");
                config.labelDisabledColor = MyUtils.HexToColor("47190880");
                break;

            case EConfigs.BLUE:
                
                config.scaleEnabled = true;

                config.colorSpriteEnabled = true;

                // BLUE tints sprites only; its label colours keep their default values and
                // labelTargets are left untouched.
                config.colorLabelEnabled = false;
            
                config.spriteNormalColor = MyUtils.HexToColor("00fffc");
                config.spriteHOverColor = MyUtils.HexToColor("ffffff");
                config.spriteDisabledColor = MyUtils.HexToColor("00fffc80");
                break;

            case EConfigs.ARENA_ORANGE:
                config.scaleEnabled = true;
                config.colorSpriteEnabled = true;
                config.colorLabelEnabled = true;


                config.spriteNormalColor = MyUtils.HexToColor("ffffff");
                config.spriteHOverColor = MyUtils.HexToColor("ffbf34");
                config.spriteDisabledColor = MyUtils.HexToColor("80808080");

                config.labelNormalColor = MyUtils.HexToColor("000000");
                config.labelHOverColor = MyUtils.HexToColor("ffffff");
                config.labelDisabledColor = MyUtils.HexToColor("00000080");

                break;

            // The four speech-option styles differ only in their sprite normal and hover colours;
            // the rest comes from SetSpeechOptionConfig.
            case EConfigs.SPEECH_OPTION_DEFAULT:
                SetSpeechOptionConfig(config, "ff9200", "ffbf34");
                break;
            case EConfigs.SPEECH_OPTION_OK:
                SetSpeechOptionConfig(config, "56c372", "86f3a2");
                break;
            case EConfigs.SPEECH_OPTION_PAY:
                SetSpeechOptionConfig(config, "b49e50", "f0d340");
                break;
            case EConfigs.SPEECH_OPTION_BATTLE:
                SetSpeechOptionConfig(config, "b4472a", "f06740");
                break;

            case EConfigs.CLOSE_POPUP:
                config.scaleEnabled = true;

                config.colorSpriteEnabled = true;

                config.colorLabelEnabled = false;
            
            
                config.spriteNormalColor = MyUtils.HexToColor("5e0000");
                config.spriteHOverColor = MyUtils.HexToColor("c55e48");
                config.spriteDisabledColor = MyUtils.HexToColor("93939380"); 
                break;

            case EConfigs.ONLY_ALPHA:
                
                config.scaleEnabled = true;

                config.colorSpriteEnabled = false;

                // ONLY_ALPHA fades sprites instead of tinting them: SetColorState tweens alpha to
                // 0.6 when disabled and to 1 otherwise.
                config.onlyAlphaSpriteEnabled = true;

                config.colorLabelEnabled = false;
                break;

            case EConfigs.TOGGLE_BUTTON:
                // TOGGLE_BUTTON is the only tinted style that does not scale when pressed.
                config.scaleEnabled = false;

                config.colorSpriteEnabled = true;

                config.colorLabelEnabled = true;       
                
                config.spriteNormalColor = MyUtils.HexToColor("ff9200");
                config.spriteHOverColor = MyUtils.HexToColor("ffe7c1");
                config.spriteDisabledColor = MyUtils.HexToColor("93939380");

                config.labelNormalColor = MyUtils.HexToColor("5e0000");
                config.labelHOverColor = MyUtils.HexToColor("ffffff");
                config.labelDisabledColor = MyUtils.HexToColor("00000080");
                break;

            case EConfigs.STARTER_PACK:
                
                config.scaleEnabled = true;

                config.colorSpriteEnabled = true;

                config.colorLabelEnabled = true;           
                
                config.spriteNormalColor = MyUtils.HexToColor("9500FF");
                config.spriteHOverColor = MyUtils.HexToColor("DFB3FF");
                config.spriteDisabledColor = MyUtils.HexToColor("93939380");

                config.labelNormalColor = MyUtils.HexToColor("ffffff");
                config.labelHOverColor = MyUtils.HexToColor("ffffff");
                config.labelDisabledColor = MyUtils.HexToColor("00000080");
                break;

            // DEFAULT only scales; its colour flags stay false, so SetColorState does nothing for
            // it.
            case EConfigs.DEFAULT:
                config.scaleEnabled = true;
                break;
        }

        return config;
    }
    
    /// <summary>
    /// Fills the common speech-option preset: scaling and both tints on, fixed label and disabled
    /// colours, and only the sprite normal and hover colours supplied by the caller.
    /// </summary>
    static void SetSpeechOptionConfig(ConfigVALLARAButton config, string spriteNormalColorHex, string spriteHoverColorHex)
    {
        config.scaleEnabled = true;

        config.colorSpriteEnabled = true;

        config.colorLabelEnabled = true;
    
        config.spriteNormalColor = MyUtils.HexToColor(spriteNormalColorHex);
        config.spriteHOverColor = MyUtils.HexToColor(spriteHoverColorHex);
        config.spriteDisabledColor = MyUtils.HexToColor("93939380");

        config.labelNormalColor = MyUtils.HexToColor("cbc5a3");
        config.labelHOverColor = MyUtils.HexToColor("ffffff");
        config.labelDisabledColor = MyUtils.HexToColor("93939380");
    }
    #endregion

    #region Monobehaviour
    void Awake()
    {
        // config has to exist before ColorStart and ScaleStart, because both check it. ScaleStart
        // records the scale that the later hover and normal tweens work from.
        config = PopulateConfig(effectType);
        ColorStart();
        ScaleStart();

        // BLUE and ARENA_ORANGE get a glow child cloned from a Resources prefab. It is drawn below
        // the button at depth -10 and copies the button's sprite name and size when the button has
        // a UISprite.
        if (effectType == EConfigs.BLUE || effectType == EConfigs.ARENA_ORANGE)
        {
            UISprite targetSprite = this.gameObject.GetComponent<UISprite>();

            GameObject prefab = getSpeechBubbleGlowEffectPrefab();
            mSpeechBubbleGlowEffect = NGUITools.AddChild(this.gameObject, prefab);
            UISprite glowSprite = mSpeechBubbleGlowEffect.GetComponent<UISprite>();
            glowSprite.depth = -10;
        
            if(targetSprite != null)
            {
                glowSprite.spriteName = targetSprite.spriteName;
                glowSprite.width = targetSprite.width;
                glowSprite.height = targetSprite.height;
            }

            mSpeechBubbleGlowEffect.GetComponent<SpeechBubbleGlowEffect>().vallaraButton = this;

            // A zero-length tween sets the glow colour at once. In Awake mState is still Normal,
            // so spriteNormalColor is the one applied.
            switch (mState)
            {
                case ColorState.Hover:
                    TweenColor.Begin(mSpeechBubbleGlowEffect, 0f, config.spriteHOverColor);
                    break;
                case ColorState.Disabled:
                    TweenColor.Begin(mSpeechBubbleGlowEffect, 0f, config.spriteDisabledColor);
                    break;
                default:
                    TweenColor.Begin(mSpeechBubbleGlowEffect, 0f, config.spriteNormalColor);
                    break;
            }
        }
        initDone = true;

        lineAnim = GetComponentInChildren<ButtonLineAnimation>();

        buttonCollider = GetComponentInChildren<BoxCollider>();
        canDisableAllSprites = (effectType == EConfigs.ARENA_ORANGE || effectType == EConfigs.ORANGE_POSITIVE);
        if (canDisableAllSprites)
        {
            // Inactive children are included, so widgets that are hidden now are still greyed and
            // restored later.
            buttonWidgets = GetComponentsInChildren<UIWidget>(true);
            if (buttonWidgets != null)
            {
                buttonsWidgetsOriginalColor = new Color[buttonWidgets.Length];
                for (int i = 0; i < buttonWidgets.Length; i++)
                {
                    buttonsWidgetsOriginalColor[i] = buttonWidgets[i].color;
                    UILabel label = buttonWidgets[i] as UILabel;
                    if (label != null && label.effectStyle != UILabel.Effect.None)
                    {
                        if (labelEffectColor == null)
                        {
                            labelEffectColor = new System.Collections.Generic.Dictionary<UILabel, Color>();
                        }
                        // Add would throw on a repeated key, but each component appears once in
                        // the array, so each label gets one entry.
                        labelEffectColor.Add(label, label.effectColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For the two styles that allow it, false greys every cached widget to spriteDisabledColor and
    /// sets label colour and effect colour to labelDisabledColor. True restores the colours
    /// captured in Awake, so widget colour changes made after Awake are overwritten on re-enable.
    /// </summary>
    private void EnableButtonWidgets(bool value)
    {
        if (canDisableAllSprites && buttonWidgets != null)
        {
            for (int i = 0; i < buttonWidgets.Length; i++)
            {
                UILabel label = buttonWidgets[i] as UILabel;
                if (value)
                {
                    buttonWidgets[i].color = buttonsWidgetsOriginalColor[i];
                    Color effectColor;
                    // Labels without a text effect were not recorded, so their effect colour is
                    // not restored here.
                    if(label != null && labelEffectColor != null && labelEffectColor.TryGetValue(label, out effectColor)) {
                        label.effectColor = effectColor;
                    }
                }
                else
                {
                    buttonWidgets[i].color = config.spriteDisabledColor;
                    if (label != null) 
                    {
                        label.color = config.labelDisabledColor;
                        label.effectColor = config.labelDisabledColor;
                    }
                }
            }
        }
    }

    void Start()
    {
        // Handles a component that is not enabled when Start runs: its targets snap to the
        // disabled colour and the normal scale.
        if(initDone && !enabled)
        {
            SetColorState(ColorState.Disabled, true);
            SetScaleState(ScaleState.Normal, true);
        }

        // When the anti-spam option is on, a click handler that briefly disables the collider is
        // attached. An existing UIEventListener is used first; otherwise a UIEventTrigger is
        // reused or added.
        if(InstanceManager.Config.UseAntispamButton())
        {
            listener = GetComponentInChildren<UIEventListener>();//maybe it was merged, then UIEventListener exists.
            if(listener != null)
            {
                listener.onClick += DisableButtonWhenClickedGameObject;
            }
            else
            {
                // The delegate is stored so that OnDestroy can remove the same instance from the
                // trigger's list.
                clickDelegate = new EventDelegate(DisableButtonWhenClicked);
                trigger = GetComponentInChildren<UIEventTrigger>();//maybe it was merged, then UIEventTrigger exists.
                if(trigger == null)
                {
                    trigger = this.gameObject.AddComponent<UIEventTrigger>();
                }
                trigger.onClick.Add(clickDelegate);
            }
        }
    }

    void OnDestroy()
    {
            // Undoes the subscriptions made in Start and stops a pending re-enable coroutine,
            // which lives on InstanceManager and would otherwise still run after this object is
            // gone.
            if(enableButtonCoroutine != null && InstanceManager.Instance != null) 
            {
                InstanceManager.Instance.StopCoroutine(enableButtonCoroutine);
            }
            enableButtonCoroutine = null;

            if(listener != null)
            {
                listener.onClick -= DisableButtonWhenClickedGameObject;
            }

            if(trigger != null)
            {
                trigger.onClick.Remove(clickDelegate);
            }
            clickDelegate = null;
            trigger = null;
    }

    void DisableButtonWhenClickedGameObject(GameObject go)
    {
        DisableButtonWhenClicked();
    }

    /// <summary>
    /// Turns the collider off and starts EnableButtonWhenClicked on InstanceManager.Instance, so
    /// the timer keeps running even if this object is deactivated meanwhile. It acts only for an
    /// enabled button that has a BoxCollider and an active GameObject.
    /// </summary>
    void DisableButtonWhenClicked()
    {
        if (isEnabled && buttonCollider != null)
        {
            if (gameObject.activeSelf || gameObject.activeInHierarchy)
            {
                buttonCollider.enabled = false;
                enableButtonCoroutine = EnableButtonWhenClicked();
                InstanceManager.Instance.StartCoroutine(enableButtonCoroutine);
            }
        }
    }
    /// <summary>
    /// After 0.5 seconds the collider is switched back on, but only if the button is still enabled.
    /// </summary>
    System.Collections.IEnumerator EnableButtonWhenClicked()
    {
        yield return new WaitForSeconds(0.5f);
        if (buttonCollider != null && isEnabled)
        {
            buttonCollider.enabled = true;
        }
    }

    /// <summary>
    /// Sizes this object's BoxCollider to the largest width and height among the spriteTargets
    /// widgets. For example, targets of 200x80 and 160x100 give 200x100. The z size is kept, and
    /// the entries of spriteTargets have to be non-null here.
    /// </summary>
    void CalculateButtonSize() 
    {
        //Get with/height from targetsprite
        maxWidth = 0;
        maxHeight = 0;

        if(spriteTargets != null) 
        {
            foreach(GameObject go in spriteTargets)
            {
                UIWidget widgetInfo = go.GetComponent<UIWidget>();
                if(widgetInfo != null)
                {
                    if(maxWidth < widgetInfo.width)
                    {
                        maxWidth = widgetInfo.width;
                    }
                    
                    if(maxHeight < widgetInfo.height)
                    {
                        maxHeight = widgetInfo.height;
                    }
                }
            }
        }

        //Fit the collider size
        BoxCollider collider = gameObject.GetComponent<Collider>() as BoxCollider;
        // The as-cast yields null for collider shapes other than a box, and those are left
        // unchanged.
        if(collider != null)
        {
            Vector3 r = collider.size;
            if(r.x != maxWidth || r.y != maxHeight)
            {
                r.x = maxWidth;
                r.y = maxHeight;
                collider.size = r;
            }
        }
    }

    #endregion 

    #region UI Listeners
    public string Sfx { set { sfx = value; } }

    /// <summary>
    /// NGUI passes true on press and false on release. Pressing snaps instantly to the hover colour
    /// and 1.05 scale, and releasing tweens back to normal over the set durations.
    /// </summary>
    protected virtual void OnPress(bool isOver)
    {
        if (!initDone || !enabled)
        {
            return;
        }

        SetColorState(isOver ? ColorState.Hover : ColorState.Normal, isOver);
        SetScaleState(isOver ? ScaleState.Hover : ScaleState.Normal, isOver);
        buttonIsPressed = isOver;
    }

    /// <summary>
    /// Plays the click clip at volume 1 when a clip is set and AudioManager exists.
    /// </summary>
    protected virtual void OnClick()
    {
        if (!string.IsNullOrEmpty(sfx) && InstanceManager.AudioManager != null)
        {
            InstanceManager.AudioManager.PlayClip(sfx, 1f);
        }
    }

    /// <summary>
    /// Dragging off a pressed button tweens its colour and scale back to normal.
    /// </summary>
    protected virtual void OnDragOut()
    {
        if (!initDone || !enabled || !buttonIsPressed)
        {
            return;
        }
        SetColorState(ColorState.Normal, false);
        SetScaleState(ScaleState.Normal, false);
    }

    /// <summary>
    /// Re-enabling tweens the colours to normal but snaps the scale, so a button disabled while
    /// pressed comes back at its normal size.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (!initDone || !enabled)
        {
            return;
        }
        SetColorState(ColorState.Normal, false);
        SetScaleState(ScaleState.Normal, true);
    }

    protected virtual void OnDisable()
    {
        if (!initDone || !enabled)
        {
            return;
        }
    }

    /// <summary>
    /// The full enable and disable path. It toggles the component itself, greys or restores widgets
    /// for the styles that allow it, and shows or hides the line animation. It toggles this
    /// object's 3D collider or, without one, its 2D collider, plus the shop glow. It then applies
    /// Normal or Disabled colours and toggles the glow child, and gives any MessageToUnlock child
    /// the opposite state.
    /// </summary>
    public virtual bool isEnabled
    {
        get
        {
            return enabled;
        }
        set
        {
            // Assigning enabled runs OnEnable right away when the component turns on, so
            // OnEnable's colour and scale reset happens before the lines below.
            enabled = value;
            EnableButtonWidgets(enabled);
            if(lineAnim != null)
            {
                lineAnim.gameObject.SetActive(enabled);
            }

            Collider collider = GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = enabled;
            }
            else
            {
                Collider2D collider2D = GetComponent<Collider2D>();
                if (collider2D != null)
                {
                    collider2D.enabled = enabled;
                }
            }

            ButtonShopGlow buttonShopGlow = GetComponent<ButtonShopGlow>();
            if(buttonShopGlow != null)
            {
                buttonShopGlow.enabled = enabled;
            }

            if (initDone)
            {
                if (enabled)
                {
                    // enabled is already updated at this point, which matters because
                    // SetColorState refuses any state other than Disabled while the button is
                    // disabled.
                    SetColorState(ColorState.Normal, false);
                }
                else
                {
                    SetColorState(ColorState.Disabled, true);
                    SetScaleState(ScaleState.Normal, true);
                }

                if (effectType == EConfigs.BLUE || effectType == EConfigs.ARENA_ORANGE)
                {
                    if(mSpeechBubbleGlowEffect != null)
                    {
                        mSpeechBubbleGlowEffect.SetActive(enabled);
                    }
                }
            }

            MessageToUnlock messageToUnlock = GetComponentInChildren<MessageToUnlock>();
            if(messageToUnlock != null)
            {
                messageToUnlock.SetEnabled(!enabled);
            }
        }
    }
    #endregion

    #region Animations
    /// <summary>
    /// Polls effectType every frame. A change rebuilds the config, resets mState so the current
    /// state is reapplied, and runs the isEnabled setter with its own value to push colours,
    /// colliders and glow again. With autoFitCollisionBox on, the collider is resized every frame.
    /// </summary>
    void Update()
    {
        if (prevEffectType != effectType)
        {
            prevEffectType = effectType;

            config = PopulateConfig(effectType);

            mState = ColorState.None;
            isEnabled = isEnabled;
        }

        if(autoFitCollisionBox)
        {
            CalculateButtonSize();
        }
    }

    //to be called before the button was enabled
    public void ForceUpdate()
    {
        // Runs the same per-frame check on demand.
        Update();
    }

    private enum ScaleState
    {
        Normal,
        Hover
    }

    #region ColorEffect

    void ColorStart()
    {
        if (config != null)
        {
            if (config.colorSpriteEnabled || config.colorLabelEnabled)
            {
                SetColorState(ColorState.Normal, true);
            }
        }
    }

    /// <summary>
    /// Returns the label colour for a state; Normal, None and Pressed all map to labelNormalColor.
    /// </summary>
    public Color GetColorValueState(ColorState state)
    {
        switch (state)
        {
            case ColorState.Disabled:               return config.labelDisabledColor;
            case ColorState.Hover:                  return config.labelHOverColor;
            default:                                return config.labelNormalColor;
        }
    }

    /// <summary>
    /// Edits the label colour in the current config object. It shows only at the next SetColorState
    /// call with a different state, and is lost when Update builds a new config.
    /// </summary>
    public void SetColorValueState(Color color, ColorState state)
    {
        switch (state)
        {
            case ColorState.Disabled:               config.labelDisabledColor = color; break;
            case ColorState.Hover:                  config.labelHOverColor = color; break;
            default:                                config.labelNormalColor = color; break;
        }

    }

    /// <summary>
    /// Last state applied. A request for the same state returns early, so passing instant=true for
    /// a state that is already shown does nothing.
    /// </summary>
    ColorState mState = ColorState.Normal;
    /// <summary>
    /// Tweens every non-null sprite target to the state's sprite colour (or, for alpha-only
    /// configs, to alpha 0.6 when disabled and 1 otherwise) and every label target to the state's
    /// label colour. instant uses a zero-length tween; otherwise the tween takes duration.
    /// </summary>
    public void SetColorState(ColorState state, bool instant)
    {
        if (config != null)
        {
            if ((config.colorSpriteEnabled || config.colorLabelEnabled || config.onlyAlphaSpriteEnabled) )
            {
                if (mState != state)
                {
                    // While the button is disabled, only the Disabled state is accepted; other
                    // requests are dropped and mState is left as it is.
                    if (!isEnabled && state != ColorState.Disabled)
                    {
                        return;
                    }
                
                    mState = state;

                    if (config.colorSpriteEnabled || config.onlyAlphaSpriteEnabled)
                    {
                        if (spriteTargets != null)
                        {
                            foreach (GameObject g in spriteTargets)
                            {
                                if (g != null)
                                {
                                    if(config.colorSpriteEnabled)
                                    {
                                        switch (state)
                                        {
                                            case ColorState.Hover:                          TweenColor.Begin(g, (instant == true) ? 0.0f : duration, config.spriteHOverColor); break;
                                            case ColorState.Disabled:                       TweenColor.Begin(g, (instant == true) ? 0.0f : duration, config.spriteDisabledColor); break;
                                            default:                                        TweenColor.Begin(g, (instant == true) ? 0.0f : duration, config.spriteNormalColor); break;
                                        }
                                    }
                                    else
                                    {
                                        float finalAlphaState = state == ColorState.Disabled? 0.6f : 1f;
                                        TweenAlpha.Begin(g, (instant == true) ? 0.0f : duration, finalAlphaState);   
                                    }
                                }
                            }
                        }
                    }

                    if (config.colorLabelEnabled && labelTargets != null)
                    {
                        foreach (GameObject g in labelTargets)
                        {
                            if (g != null)
                            {
                                switch (state)
                                {
                                    case ColorState.Hover:                          TweenColor.Begin(g, (instant == true) ? 0.0f : duration, config.labelHOverColor); break;
                                    case ColorState.Disabled:                       TweenColor.Begin(g, (instant == true) ? 0.0f : duration, config.labelDisabledColor); break;
                                    default:                                        TweenColor.Begin(g, (instant == true) ? 0.0f : duration, config.labelNormalColor); break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region ScaleEffect

    /// <summary>
    /// Captured in Awake. The hover scale is this value times 1.05 per axis, e.g. 2 becomes 2.1,
    /// and any localScale change made after Awake is undone by the next normal-state tween.
    /// </summary>
    Vector3 initialScale;
    private Vector3 scaleHover = new Vector3(1.05f, 1.05f, 1.05f);
    private float scaleDuration = 0.2f;


    void ScaleStart()
    {
        initialScale = transform.localScale;
        if (config != null)
        {
            if (config.scaleEnabled)
            {
                initialScale = transform.localScale;
            }
        }
    }

    /// <summary>
    /// Does nothing unless the config enables scaling. Each scale tween eases in and out over
    /// scaleDuration, or takes zero time when instant.
    /// </summary>
    void SetScaleState(ScaleState state, bool instant)
    {
        if (config != null)
        {
            if (config.scaleEnabled)
            {
                switch (state)
                {
                    case ScaleState.Hover: TweenScale.Begin(transform.gameObject, (instant == true) ? 0.0f : scaleDuration, Vector3.Scale(initialScale, scaleHover)).method = UITweener.Method.EaseInOut;  break;
                    default:               TweenScale.Begin(transform.gameObject, (instant == true) ? 0.0f : scaleDuration, initialScale).method = UITweener.Method.EaseInOut;  break;
                }

                
            }
        }
    }

    #endregion

    #endregion

    #region Prefab Managers
    /// <summary>
    /// Loads the glow prefab once into the static field, then renames that shared loaded object.
    /// </summary>
    private GameObject getSpeechBubbleGlowEffectPrefab()
    {
        if(mSpeechBubbleGlowEffectPrefab == null)
        {
            mSpeechBubbleGlowEffectPrefab = Resources.Load("Prefabs/Speech/SpeechBubbleGlowEffect") as GameObject;
            mSpeechBubbleGlowEffectPrefab.name = "GlowEffect";
        }
        return mSpeechBubbleGlowEffectPrefab;
    }
    #endregion
}
