using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// ----------------------------------------------
// MonoBehaviors live for a scene, so this class
// knows how to respond if a new scene are initialized
// from the current one.
// ----------------------------------------------
public class UIMonoBehaviour : MonoBehaviour, EventListener {
	//------------------------------------------------------------------------//

	#region FLOW UTILS
	private bool areFlowTasksPerformed = false;
	#endregion
	//------------------------------------------------------------------------//


	//------------------------------------------------------------------------//
	// UNITY EVENTS															  //
	//------------------------------------------------------------------------//
	private void Awake() {
		// ExtendedAwake runs before StartButtonsScene, which sets the button map back to null. Any
		// button registered from ExtendedAwake is therefore dropped, and only registrations made
		// from Start onwards survive.
		ExtendedAwake();

		// Let's start buttons scene
		StartButtonsScene();
	}

	protected void ForceUIRootActive(UIRoot _uiRoot) {
		// The root is left untouched in editor mode, when it is null, or when it is already
		// active.
		if(_uiRoot != null && !IsEditorModeEnabled() && !NGUITools.GetActive(_uiRoot.gameObject)) {
			NGUITools.SetActiveSelf(_uiRoot.gameObject, true);
		}
	}

	protected virtual void ExtendedAwake() {
	}

	private void Start () {
		// Listen to events
		EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechMissionStarted, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIButtonSceneEvent, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this, false);

		// Exclusive for implementations
		ExtendedStart();
	}

	protected virtual void ExtendedStart() { }

	private void OnDestroy() {
		// Stop listening to events
		if(EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechMissionStarted, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIButtonSceneEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.TutorialEvent, this);
		}

		// User Data UI
		if(userDataUI != null) {
			userDataUI.Destroy();
			// Clearing the reference keeps Update from ticking a destroyed UserDataUI.
			userDataUI = null;
		}

		// Exclusive for implementations
		ExtendedOnDestroy();
	}

	protected virtual void ExtendedOnDestroy() { }

	//------------------------------------------------------------------------//
	// CUSTOM EVENTS														  //
	//------------------------------------------------------------------------//
	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {
		switch(_type) {
			case EventManager.EventName.UIFadeEvent: {
				UIFadeEvent evt = _ev as UIFadeEvent;
				if(evt != null) OnCustomFadeEvent(evt);
			} break;

			case EventManager.EventName.SpeechMissionStarted: {
				OnSpeechOn();
			} break;

			case EventManager.EventName.SpeechExitSequenceDone: {
				OnSpeechOff();
			} break;

			case EventManager.EventName.UIButtonSceneEvent: {
				UIButtonSceneEvent evt = _ev as UIButtonSceneEvent;
				if(evt != null) OnCustomButtonSceneEvent(evt);
			} break;

			case EventManager.EventName.TutorialEvent: {
				// Get tutorial data
				TutorialEvent evt = _ev as TutorialEvent;
				FlowManager.ETutorialType tType = evt.tutorialType;

				// Depending on action
				switch(evt.action) {
					case TutorialEvent.EAction.Start: {
						OnTutorialStarted(tType);
					} break;

					case TutorialEvent.EAction.Finish: {
						OnTutorialFinished(tType);
					} break;
				}
			} break;
		}

		// Exclusive for implementations
		ExtendedOnCustomEvent(_type, _ev);
	}

	protected virtual void ExtendedOnCustomEvent(EventManager.EventName _type, CustomEvent _ev) { }

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//
	private void Update() {
		// User data UI
		if(userDataUI != null) {
			userDataUI.Update();
		}

		// Exclusive for implementations
		ExtendedUpdate();
	}

	protected virtual void ExtendedUpdate() { }

	/// <summary>
	/// Returns whether the editor mode is enabled for this scene (either it's not set properly or has been forced).
	/// </summary>
	protected virtual bool IsEditorModeEnabled() {
		// This is true when FlowManager has no scene set or the scene was forced, unless the
		// subclass asks for normal flow. While it is true, ForceUIRootActive leaves the root
		// alone.
		return (InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.NONE || InstanceManager.FlowManager.HasCurrentSceneBeenForced) && !NeedsToForceNormalFlow();
	}

	/// <summary>
	/// Method to be overriden by children MonoBehaviours wishing to override the default force scene behaviour.
	/// </summary>
	/// <returns>Specifying whether current scene should be forced or not.</returns>
	protected virtual bool NeedsToForceNormalFlow() {
		return false;
	}

	/// <summary>
	/// Setup the current scene flow task, using whatever scene has been setup in Flow Manager.
	/// Register the FadeOut as this screens end action.
	/// </summary>
	/// <param name="_scene">Fallback FlowManager.EScene value.</param>
	protected void SetupFlowTask(FlowManager.EScene _scene) {
		// Maybe we need to force a scene that we have not specified in Flow Manager?
		if(InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.NONE && NeedsToForceNormalFlow()) {
			InstanceManager.FlowManager.ForceCurrentScene(_scene);
		}

		// Fetch current scene and setup Flow Task
		_scene = InstanceManager.FlowManager.GetCurrentScene();
		UISceneController c = UISceneController.Instance;
		if(c != null) {
			c.SetupFlowTask(_scene, OnFlowTasksDone);
		}
	}

	/// <summary>
	/// Executed when flow action tasks are done.
	/// This includes scene loading and fade in to the current view.
	/// </summary>
	protected virtual void OnFlowTasksDone() {
		// Subclasses read this through AreFlowTasksPerformed.
		areFlowTasksPerformed = true;

		// User data UI should now be visible
		if(userDataUI != null) {
			// IsEnabled is set only here, so a UserDataUI created after the flow tasks finish is
			// not enabled by this class.
			userDataUI.IsEnabled = true;
		}
	}

	/// <summary>
	/// Indicates the system to allow flow task to finish.
	/// Fade in according to previous Flow Task will be enabled.
	/// </summary>
	/// <param name="_value">Is enabled?</param>
	protected void SetFlowTaskIsEnabled(bool _value) {
		UISceneController c = UISceneController.Instance;
		if(c != null) {
			c.SetFlowTaskIsEnabled(_value);
		}
	}

	protected bool AreFlowTasksPerformed { get { return areFlowTasksPerformed; }}

	/// <summary>
	/// This instance also listens to UIFadeEvent, so its own OnStartFadeOut is reached through the
	/// dispatched event rather than by a direct call.
	/// </summary>
	public void StartFadeOut(bool _showLoading) {
		// Dispatch an event to start fade out sequence: will call OnStartFadeOut()
		UIFadeEvent fadeEvent = UISceneController.GetUIFadeEvent();
		fadeEvent.SetupStartOut(this, _showLoading);
		EventManager.Instance.DispatchEvent(fadeEvent);
	}

	/// <summary>
	/// Method called when fade out starts. MAY be called by other scripts, so be sure to use StartFadeOut().
	/// </summary>
	protected virtual void OnStartFadeOut() { }

	/// <summary>
	/// Method called when fade out is done. Use this to change scenes or whatever action you want.
	/// </summary>
	/// <param name="_dispatchedByThis">Whether this UIMonoBehaviour dispatched the event or not.</param>
	protected virtual void OnEndFadeOut(bool _dispatchedByThis) { }

	protected void HideFade() {
		// Just in case any other UI is using the UIFade as a background, hide it.
		UISceneController.Instance.HideFade();
	}

	/// <summary>
	/// Use UIFadeEvents to determine whether this scene is about to fade out to change scenes or not.
	/// </summary>
	/// <param name="_ev">UIFadeEvent.</param>
	private void OnCustomFadeEvent(UIFadeEvent _ev) {
		switch(_ev.action) {
			case UIFadeEvent.EAction.StartOut: {
				OnStartFadeOut();
			} break;

			case UIFadeEvent.EAction.FinishOut: {
				// Every listening UIMonoBehaviour receives FinishOut, but only the one passed to
				// SetupStartOut gets true.
				OnEndFadeOut(_ev.dispatcher == this);
			} break;
		}
	}

	/// <summary>
	/// To be used in sub-classes to determine their behaviour if speeches are active.
	/// </summary>
	protected virtual void OnSpeechOn() { }
	protected virtual void OnSpeechOff() { }

	protected void ResetDelayBeforeSpeech() {
		UISceneController c = UISceneController.Instance;
		if(c != null) {
			c.ResetDelayBeforeSpeech();
		}
	}

	//------------------------------------------------------------------------//
	// BUTTONS SCENE														  //
	//------------------------------------------------------------------------//
	// EButtonSceneId values
	public enum EButtonSceneId {
		None = 0,
		Map,
		Tavern,
		Hangar,
		Arena,
		RunningLogMissions,
		Exit,
		Back
	}

	/// <summary>
	/// Each sku's index equals the EButtonSceneId value it stands for, so this order must match the
	/// enum. For example, "HANGAR" sits at index 3, and Hangar is 3. Back (7) has no entry.
	/// </summary>
	private static List<string> buttonSceneSkus = new List<string> {
		"NONE",
		"MAP",
		"TAVERN",
		"HANGAR",
		"ARENA",
		"RUNNING_LOG_MISSIONS",
		"EXIT"
	};

	// Action to take in a ButtonScene Teach task
	private enum EButtonSceneTeachStep {
		None = 0,
		OpeningButton,
		WaitingToBeClicked,
		Done
	}

	public static EButtonSceneId SkuToEButtonSceneId(string _value) {
		if(_value != null) { _value = _value.ToUpper();}
		// A null or unknown sku gives IndexOf -1, which maps to None. Input is upper-cased first,
		// so "map" and "MAP" both give Map.
		int valueAsInt = buttonSceneSkus.IndexOf(_value);
		return valueAsInt == -1 ? EButtonSceneId.None : (EButtonSceneId)valueAsInt;
	}

	public static string EButtonSceneIdToSku(EButtonSceneId _value) {
		int valueAsInt = (int)_value;
		// Back is 7, equal to Count, so it falls back to None's sku. The recursive call always
		// ends because None is 0, which is within range.
		return valueAsInt < 0 || valueAsInt >= buttonSceneSkus.Count ? EButtonSceneIdToSku(EButtonSceneId.None) : buttonSceneSkus[valueAsInt];
	}

	// Dictionary of buttons
	private Dictionary<EButtonSceneId, SSButtonScene> buttonsScene = null;

	// Teach the user about a button
	private UIButtonSceneEvent buttonsSceneEventOn = null;
	/// <summary>
	/// This is None while no teach is running, and it is always reset together with
	/// buttonsSceneEventOn.
	/// </summary>
	private EButtonSceneTeachStep buttonSceneEventOnStep = EButtonSceneTeachStep.None;

	/// <summary>
	/// Method in charge of starting Button Scene: it'll be executed in the Awake.
	/// </summary>
	private void StartButtonsScene() {
		// Init Buttons Scene
		ClearButtonsScene();
	}

	/// <summary>
	/// Execute this final process to clear useless references.
	/// </summary>
	private void ClearButtonsScene() {
		// Clear map of buttons
		buttonsScene = null;

		// Clear teaching event
		ClearButtonsSceneEvent();
	}

	/// <summary>
	/// Clear references to the current buttton being taught.
	/// </summary>
	private void ClearButtonsSceneEvent() {
		// Clear teaching event
		buttonsSceneEventOn = null;
		buttonSceneEventOnStep = EButtonSceneTeachStep.None;
	}

	/// <summary>
	/// Register the given button in order to interact with it.
	/// </summary>
	/// <param name="_id">Button Id.</param>
	/// <param name="_buttonScene">SSButtonScene instance.</param>
	protected void RegisterButtonScene(EButtonSceneId _id, SSButtonScene _buttonScene) {
		// Initialize Buttons Scene map if it was not initialized yet
		if(buttonsScene == null) {
			buttonsScene = new Dictionary<EButtonSceneId, SSButtonScene>();
		}

		// Register new button
		if(buttonsScene.ContainsKey(_id)) {
			// There is one button per id, so re-registering an id replaces the old button.
			buttonsScene[_id] = _buttonScene;
		} else {
			buttonsScene.Add(_id, _buttonScene);
		}
	}

	/// <summary>
	/// Unregister the given button so it won't be interactable via code.
	/// </summary>
	/// <param name="_id">Button Id.</param>
	protected void UnregisterButtonScene(EButtonSceneId _id) {
		// Remove button
		if(buttonsScene != null && buttonsScene.ContainsKey(_id)) {
			buttonsScene.Remove(_id);
		}
	}

	/// <summary>
	/// Gets the SSButtonScene related to the given EButtonSceneId.
	/// </summary>
	/// <returns>The button scene.</returns>
	/// <param name="_id">Button Id.</param>
	protected SSButtonScene GetButtonScene(EButtonSceneId _id) {
		return ContainsButtonScene(_id) ? buttonsScene[_id] : null;
	}

	/// <summary>
	/// Gets the EButtonSceneId given an SSButtonScene instance.
	/// </summary>
	/// <returns>The button scene Id.</returns>
	/// <param name="_button">Button SSButtonScene instance.</param>
	protected EButtonSceneId GetButtonSceneId(SSButtonScene _button) {
		EButtonSceneId id = EButtonSceneId.None;
		if(buttonsScene != null && buttonsScene.ContainsValue(_button)) {
			// If one instance is registered under several ids, which id is returned depends on
			// dictionary enumeration order. A null map or an unregistered button gives None.
			id = buttonsScene.First(x => x.Value == _button).Key;
		}
		return id; 
	}

	/// <summary>
	/// Determines whether the specified button is registered or not.
	/// </summary>
	/// <returns><c>true</c> if contains button; otherwise, <c>false</c>.</returns>
	/// <param name="_id">Button Id.</param>
	protected bool ContainsButtonScene(EButtonSceneId _id) {
		return buttonsScene != null && buttonsScene.ContainsKey(_id);
	}

	/// <summary>
	/// Use UIButtonSceneEvents to determine whether this scene is about to perform a different action with a button or not.
	/// </summary>
	/// <param name="_event">UIButtonSceneEvent.</param>
	private void OnCustomButtonSceneEvent(UIButtonSceneEvent _event) {
		// Get needed data
		EButtonSceneId buttonId = _event.buttonId;

		// Depending on action
		switch(_event.action) {
			case UIButtonSceneEvent.EAction.Teach: {
				TeachButtonEvent(_event);
			} break;

			// Unlike Teach, onDone fires right away here, without waiting for a click.
			case UIButtonSceneEvent.EAction.Unlock: {	// It'll unlock and set button visible
				// Unlock button
				UnlockButton(buttonId);

				// Call callback
				if(_event.onDone != null) _event.onDone();
			} break;

			case UIButtonSceneEvent.EAction.SetActive: {
				SetButtonSceneIsActive(buttonId, true);
			} break;

			case UIButtonSceneEvent.EAction.SetInactive: {
				SetButtonSceneIsActive(buttonId, false);
			} break;

			case UIButtonSceneEvent.EAction.SetVisible: {
				SetButtonSceneIsVisible(buttonId, true, false, null);
			} break;

			case UIButtonSceneEvent.EAction.SetInvisible: {
				SetButtonSceneIsVisible(buttonId, false, false, null);
			} break;

			case UIButtonSceneEvent.EAction.SetVisibleAll: {
				SetAllButtonsSceneAreVisible(true);
			} break;

			case UIButtonSceneEvent.EAction.SetInvisibleAll: {
				SetAllButtonsSceneAreVisible(false);
			} break;
		}
	}

	/// <summary>
	/// Teach the user about an specific button, building an UIButtonSceneEvent and executing it directly.
	/// </summary>
	/// <param name="_buttonId">Button identifier.</param>
	protected void TeachButton(EButtonSceneId _buttonId, EventDelegate.Callback _onDone = null, bool _disableOtherButtons = true) {
		UIButtonSceneEvent evt = UISceneController.GetUIButtonSceneEvent();
		evt.Setup(UIButtonSceneEvent.EAction.Teach, _buttonId, _onDone, _disableOtherButtons);
		TeachButtonEvent(evt);
	}

	/// <summary>
	/// Execute the given UIButtonSceneEvent.
	/// </summary>
	/// <param name="_event">_event.</param>
	private void TeachButtonEvent(UIButtonSceneEvent _event) {
		// Basic checks
		if(_event == null) return;

		// Get needed data
		EButtonSceneId buttonId = _event.buttonId;

		// Only if the button is registered
		if(ContainsButtonScene(buttonId)) {
			// Save references, start steps
			buttonsSceneEventOn = _event;

			// Disable interaction with the rest of the buttons
			if(_event.disableOtherButtons) {
				// Order matters here. All buttons are disabled first and the taught one is
				// re-enabled afterwards; swapping these steps would leave the taught button
				// disabled too.
				SetAllButtonsSceneAreEnabled(false);
			}

			// Enable the button being taught
			SetButtonSceneIsEnabled(buttonId, true);

			// Let's start first step
			SetTeachStep(EButtonSceneTeachStep.OpeningButton);
		}
	}

	/// <summary>
	/// Sets the button as visible, so user can interact with it. Can be overrided by child classes
	/// to personalize the behavior on unlock event.
	/// </summary>
	/// <param name="_buttonId">Button to unlock.</param>
	protected virtual void UnlockButton(EButtonSceneId _buttonId) {
		// Get Button
		SSButtonScene button = GetButtonScene(_buttonId);
		if(button != null) {
			// Show button
			button.SetIsVisible(true, true, null);
		}
	}

	/// <summary>
	/// Modify Teach step.
	/// </summary>
	/// <param name="_step">Step.</param>
	private void SetTeachStep(EButtonSceneTeachStep _step) {
		// Save current state
		if(buttonsSceneEventOn != null) {
			// Get needed data
			EButtonSceneId buttonId = buttonsSceneEventOn.buttonId;
			buttonSceneEventOnStep = _step;

			// Depending on step
			switch(_step) {
				case EButtonSceneTeachStep.OpeningButton: {
					// Show button with animation
					SetButtonSceneIsVisible(buttonId, true, true, OnButtonSceneStepDone);
				} break;

				case EButtonSceneTeachStep.WaitingToBeClicked: {
					// Show arrow in place
					SetTutorialArrowInButtonScene(buttonId, true);
				} break;

				// Reaching Done does not re-enable the buttons that were disabled when the teach
				// began.
				case EButtonSceneTeachStep.Done: {
					// Hide arrow and do callback
					SetTutorialArrowInButtonScene(buttonId, false);
					if(buttonsSceneEventOn.onDone != null) buttonsSceneEventOn.onDone();

					// Clear references
					ClearButtonsSceneEvent();
				} break;
			}
		}
	}

	/// <summary>
	/// Sets all the buttons as enabled or disabled depending on the given parameter.
	/// </summary>
	/// <param name="_value">Value.</param>
	protected void SetAllButtonsSceneAreEnabled(bool _value) {
		// Set all buttons
		if(buttonsScene != null) {
			// The loop is skipped when nothing is registered, but the child hook below still runs.
			foreach(KeyValuePair<EButtonSceneId, SSButtonScene> bkp in buttonsScene) {
				SetButtonSceneIsEnabled(bkp.Key, _value);
			}
		}

		// Also notify child scenes
		ExtendedSetAllButtonsSceneAreEnabled(_value);
	}

	/// <summary>
	/// To be overrided by children scenes to inform them about all buttons being setted as enabled or 
	/// disabled in the scene.
	/// </summary>
	/// <param name="_value">Whether all buttons must be enabled or not.</param>
	protected virtual void ExtendedSetAllButtonsSceneAreEnabled(bool _value) { }

	/// <summary>
	/// Sets all the buttons as active or inactive depending on the given parameter.
	/// </summary>
	/// <param name="_value">Value.</param>
	protected void SetAllButtonsSceneAreActive(bool _value) {
		// Set all buttons
		if(buttonsScene != null) {
			foreach(KeyValuePair<EButtonSceneId, SSButtonScene> bkp in buttonsScene) {
				SetButtonSceneIsActive(bkp.Key, _value);
			}
		}

		// Also notify child scenes
		ExtendedSetAllButtonsSceneAreActive(_value);
	}

	/// <summary>
	/// To be overrided by children scenes to inform them about all buttons being setted as active or 
	/// inactive in the scene.
	/// </summary>
	/// <param name="_value">Whether all buttons must be active or not.</param>
	protected virtual void ExtendedSetAllButtonsSceneAreActive(bool _value) { }

	/// <summary>
	/// Sets all the buttons as visible or invisible depending on the given parameter.
	/// </summary>
	/// <param name="_value">Value.</param>
	protected void SetAllButtonsSceneAreVisible(bool _value) {
		// Set all buttons
		if(buttonsScene != null) {
			foreach(KeyValuePair<EButtonSceneId, SSButtonScene> bkp in buttonsScene) {
				SetButtonSceneIsVisible(bkp.Key, _value, false, null);
			}
		}

		// Also notify child scenes
		ExtendedSetAllButtonsSceneAreVisible(_value);
	}

	/// <summary>
	/// To be overrided by children scenes to inform them about all buttons being setted as visible or 
	/// invisible in the scene.
	/// </summary>
	/// <param name="_value">Whether all a button must be visible or not.</param>
	protected virtual void ExtendedSetAllButtonsSceneAreVisible(bool _value) { }

	/// <summary>
	/// Sets the given button as enabled or disabled depending on the given parameter.
	/// </summary>
	/// <param name="_id">Button Id.</param>
	/// <param name="_value">Value.</param>
	protected void SetButtonSceneIsEnabled(EButtonSceneId _id, bool _value) {
		SSButtonScene button = GetButtonScene(_id);
		if(button != null) {
			button.IsEnabled = _value;
		}
	}

	/// <summary>
	/// Sets the given button as active or inactive depending on the given parameter.
	/// </summary>
	/// <param name="_id">Button Id.</param>
	/// <param name="_value">Value.</param>
	protected void SetButtonSceneIsActive(EButtonSceneId _id, bool _value) {
		SSButtonScene button = GetButtonScene(_id);
		if(button != null) {
			button.IsActive = _value;
		}
	}

	/// <summary>
	/// Sets the given button as visible or invisible depending on the given parameter.
	/// </summary>
	/// <param name="_id">Button Id.</param>
	/// <param name="_value">Value.</param>
	/// <param name="_anim">Apply animations to transition?</param>
	/// <param name="_onAnimDone">On transition done.</param>
	protected void SetButtonSceneIsVisible(EButtonSceneId _id, bool _value, bool _anim, EventDelegate.Callback _onAnimDone) {
		SSButtonScene button = GetButtonScene(_id);
		if(button != null) {
			button.SetIsVisible(_value, _anim, _onAnimDone);
		}
	}

	/// <summary>
	/// To slide to the next step after current one completes.
	/// </summary>
	private void OnButtonSceneStepDone() {
		// Get next step from current one
		EButtonSceneTeachStep nextStep = EButtonSceneTeachStep.None;
		// There is no next step from None or Done, so calls that arrive after a teach has ended do
		// nothing.
		switch(buttonSceneEventOnStep) {
			case EButtonSceneTeachStep.OpeningButton: {
				nextStep = EButtonSceneTeachStep.WaitingToBeClicked;
			} break;

			case EButtonSceneTeachStep.WaitingToBeClicked: {
				nextStep = EButtonSceneTeachStep.Done;
			} break;
		}

		// Do next step
		if(nextStep != EButtonSceneTeachStep.None) {
			SetTeachStep(nextStep);
		}
	}

	/// <summary>
	/// Processes the OnClick callback for the given button.
	/// </summary>
	/// <param name="_button">Button that has been clicked.</param>
	protected void NotifyButtonSceneClicked(SSButtonScene _button) {
		// Get adapter button Id
		EButtonSceneId buttonId = GetButtonSceneId(_button);
		// Clicks on unregistered buttons are ignored.
		if(buttonId != EButtonSceneId.None) {
			OnButtonSceneClicked(buttonId);
		}
	}

	/// <summary>
	/// Will close arrow behaviour. To be overrided by any screen willing to do something with clicked button.
	/// </summary>
	/// <param name="_id">The identifier.</param>
	protected virtual void OnButtonSceneClicked(EButtonSceneId _id) {
		// Only a click on the button currently being taught, under a Teach event, advances the
		// teach. Other clicks only reach overrides.
		if(buttonsSceneEventOn != null && buttonsSceneEventOn.buttonId == _id && buttonsSceneEventOn.action == UIButtonSceneEvent.EAction.Teach) {
			OnButtonSceneStepDone();
		}
	}

	/// <summary>
	/// Sets the tutorial arrow parented to the given button.
	/// </summary>
	/// <param name="_id">Button Id.</param>
	/// <param name="_on">Whether to turn on the arrow or not.</param>
	private void SetTutorialArrowInButtonScene(EButtonSceneId _id, bool _on) {
		// Get button instance
		SSButtonScene button = GetButtonScene(_id);
		if(button != null) {
			// Set arrow status
			SetTutorialArrowIsActive(_on);

			// Just in case it's on, position it where required
			if(_on) {
				// Init vars
				Follow3D follow3D = button.Follow3D;
				// When Follow3D is present, the arrow tracks the followed world transform;
				// otherwise the button's own transform position is used.
				if(follow3D != null) {	// 2.5D button
					SetTutorialArrowTransform(follow3D.follow, button.arrowAnchor);
				} else {		// Regular 2D button
					SetTutorialArrowScreenPos(button.transform.position, button.arrowAnchor);
				}
			}
		}
	}

	/// <summary>
	/// Sets the tutorial arrow active or inactive.
	/// </summary>
	/// <param name="_on">Whether to show it or not.</param>
	private void SetTutorialArrowIsActive(bool _on) {
		UISceneController c = UISceneController.Instance;
		if(c != null) {
			if(_on) {
				c.ShowTutorialArrow(0);
			} else {
				c.HideTutorialArrow();
			}
		}
	}

	/// <summary>
	/// Sets the tutorial arrow parented to the given screen position (pointing to world position).
	/// </summary>
	/// <param name="_screenPos">Screen position.</param>
	/// <param name="_anchor">Arrow anchor transform.</param>
	private void SetTutorialArrowScreenPos(Vector3 _screenPos, Transform _anchor) {
		UISceneController c = UISceneController.Instance;
		if(c != null) {
			c.SetTutorialArrowAtWorldPosition(_screenPos, _anchor, true);
		}
	}

	/// <summary>
	/// Sets the tutorial arrow parented to the given world transform.
	/// </summary>
	/// <param name="_where">Transform position.</param>
	/// <param name="_anchor">Arrow anchor transform.</param>
	private void SetTutorialArrowTransform(Transform _where, Transform _anchor) {
		UISceneController c = UISceneController.Instance;
		if(c != null) {
			c.SetTutorialArrowAtTransform(_where, _anchor);
		}
	}

	//------------------------------------------------------------------------//
	// TUTORIAL  															  //
	//------------------------------------------------------------------------//
	protected virtual void OnTutorialStarted(FlowManager.ETutorialType _tutorialType) { }

	/// <summary>
	/// Finishes the selected tutorial: only dispatch an EventManager event.
	/// </summary>
	/// <param name="_tutorialType">Tutorial type.</param>
	protected void FinishTutorial(FlowManager.ETutorialType _tutorialType) {
		// Dispatch a tutorial finish event
		TutorialEvent evt = UISceneController.GetTutorialEvent();
		// This class listens to TutorialEvent, so once Start has registered it, its own
		// OnTutorialFinished also runs through this dispatch.
		evt.Setup(TutorialEvent.EAction.Finish, _tutorialType);
		EventManager.Instance.DispatchEvent(evt);
	}

	/// <summary>
	/// Called when a tutorial has finished.
	/// </summary>
	/// <param name="_tutorialType">Tutorial type.</param>
	protected virtual void OnTutorialFinished(FlowManager.ETutorialType _tutorialType) { }

	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Setup UserDataUI with MyUserDataController as data provider.
	/// </summary>
	protected void SetupDefaultUserDataUI() {
		userDataUI = new UserDataUI();
		userDataUI.Setup(InstanceManager.MyUserDataController);
	}
	
	//------------------------------------------------------------------------//
	// GETTERS AND SETTERS													  //
	//------------------------------------------------------------------------//
	protected UserDataUI userDataUI = null;
}
