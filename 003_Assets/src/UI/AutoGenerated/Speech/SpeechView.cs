/*
 * Plays a scripted conversation one SpeechStep at a time. SetupStep swaps in an optional body
 * prefab, plays the step's sound, then starts a coroutine for the step's action, and each
 * coroutine calls the stored onStepDone delegate when its part is done so the caller can feed the
 * next step. Entering and leaving are handed to a SpeechEnterExitStrategy on the same object,
 * which asks back for GetFromPosition and GetToPosition. Those positions come from the extents
 * measured in Awake, the offset set by SetScreenAnchors and the step's anchor. SetScreenAnchors
 * must run before a ShowBody step, since ShowBody reads the anchors it stores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SpeechView : MonoBehaviour
{
	/// <summary>
	/// Shared by every SpeechView and created by SpeechViewAnchors in its Awake; while it is null,
	/// SetCharacterProfile sets up the character with null prefab and skin.
	/// </summary>
	public static SpeechCharacterManager characterManager;
	
	public SpeechCharacterView character;
	public SpeechBubbleView bubbleView;
	public GameObject bodyParent;
	
	public Color bubbleTextColor = Color.black; 
	
	private SpeechBodyView bodyView;
	private SpeechEnterExitStrategy enterExitStrategy;
	private int depthBase;
	/// <summary>
	/// Pooled string taken from SSString on first use and handed back in OnDestroy.
	/// </summary>
	private SSString nameText;

	// Since this script is attached on a parent sibling, some properties are needed in order to make the animation work properly
	public bool center;
	/// <summary>
	/// Horizontal shift computed by SetScreenAnchors when center is set; added to the left and
	/// right extents.
	/// </summary>
	private float offsetX;
	
	private bool isShowingBody = false;

	public delegate void OnStepDone();
	private OnStepDone onStepDone;
	private SpeechStep speechStep;

	// Optional properties in order to calculate the correct starting and finishing positions
	public GameObject characterTopLeft;
	public GameObject characterBottomRight;
	
	// Anchors
	private GameObject screenAnchorRight;
	private GameObject screenAnchorLeft;
	
	// References
	private List<UIWidget> widgets;
	/// <summary>
	/// Extents of the character and bubble, used to place the view offscreen and onscreen; filled
	/// once in Awake.
	/// </summary>
	private float mostTop, mostBottom;
	private float mostLeft, mostRight;
	
	// Panel depth
	private int panelDepth;
	
	/// <summary>
	/// Keeps a panel's depth as first found, so SetPanelDepth offsets from it rather than from an
	/// already changed value.
	/// </summary>
	private struct PanelData
	{
		public UIPanel panel;
		public int origDepth;
		
		public void Reset()
		{
			panel = null;
			origDepth = 0;
		}
		
		public void Setup(UIPanel _panel, int _origDepth)
		{
			panel = _panel;
			origDepth = _origDepth;
		}
	}
	private List<PanelData> panels;
	
	public SpeechView()
	{
		Init();
	}
	
	private void Awake()
	{
		CalculateWidgetsList();
	}
	
	private void OnDestroy()
	{
		if (nameText != null)
		{
			SSString.ReturnSSString(nameText);
			nameText = null;
		}
	}
	
	public void Init()
	{
		isShowingBody = false;
		onStepDone = null;
		speechStep = null;
	}
	
	/// <summary>
	/// Coroutines are stopped first so none reports a step done after the state is reset; ClearBody
	/// still needs depthBase, so it is zeroed last.
	/// </summary>
	public void Clear()
	{
		// Stop any coroutine
		StopAllCoroutines();
		
		// Now clear all data
		if (enterExitStrategy != null)
		{
			enterExitStrategy.Clear();
		}
		if (bubbleView != null)
		{
			bubbleView.Clear();
		}
		Init();
		ClearBody();
		depthBase = 0;
	}
	
	private SpeechEnterExitStrategy GetEnterExitStrategy()
	{
		if (enterExitStrategy == null)
		{
			enterExitStrategy = GetComponent<SpeechEnterExitStrategy>();
		}
		return enterExitStrategy;
	}
	
	public void SetDepth(int _depth)
	{
		// Set depth to body view
		if (bodyView != null)
		{
			MyUtils.AddDepth(bodyView.gameObject, _depth, false);
		}
		depthBase = _depth;
	}
	
	private void ClearBody()
	{
		if (bodyView != null)
		{
			GameObject obj = bodyView.gameObject;
			// Takes back the depth added by SetDepth before the body is destroyed.
			MyUtils.AddDepth(obj, -depthBase, false);
			NGUITools.Destroy(obj);
			bodyView = null;
		}
	}
	
	public IEnumerator ShowBody()
	{
		// Show the body
		isShowingBody = true;
		if (bodyView != null)
		{
			// Calculate mostLeft and mostRight
			Vector3 _localPos  = bodyParent.transform.InverseTransformPoint(screenAnchorLeft.transform.position);
			float _mostLeft = _localPos.x;
			_localPos = bodyParent.transform.InverseTransformPoint(screenAnchorRight.transform.position);
			float _mostRight = _localPos.x;
			
			// Start the coroutine
			yield return StartCoroutine(bodyView.Enter(_mostLeft, _mostRight));
		}
	}
	
	public IEnumerator HideBody(bool _doStepDone)
	{
		// Hide the body
		isShowingBody = false;
		if (bodyView != null)
		{
			yield return StartCoroutine(bodyView.Exit());
		}
		
		// HideBody ends a step only when asked; SetupStep passes true for a HideBody action.
		if (_doStepDone && onStepDone != null)
		{
			onStepDone();
		}
	}
	
	private void SetCharacterProfile(string _profile)
	{
		if (character != null && _profile != null)
		{
			// The same pooled string is reused for every character change.
			if (nameText == null)
			{
				nameText = SSString.GetSSString();
			}
			string prefabName = null;
			string skinName = null;
			if (characterManager != null)
			{
				characterManager.profileToData(_profile, ref nameText, out prefabName, out skinName);
			}
			character.Setup(nameText, prefabName, skinName);	
		}
	}
	
	public void SetCharacter(string _prefabName, string _skin)
	{
		if (character != null)
		{
			if (nameText == null)
			{
				nameText = SSString.GetSSString();
			}
			nameText.Text = "Test";
			character.Setup(nameText, _prefabName, _skin);
		}
	}
	
	private void SetLabel(SSString _value)
	{
		if (_value != null && bubbleView != null)
		{
			bubbleView.SetLabel(_value);
		}
	}
	
	public void OnTap()
	{
		// Perform onTap on bodyView if assigned
		if (bodyView != null)
		{
			bodyView.OnTap();
		}
	}
	
	public void OnBack()
	{
		// Perform onBack on bodyView if assigned
		if (bodyView != null)
		{
			bodyView.OnBack();
		}
	}
	
	public void SetupStep(SpeechStep _speechStep, OnStepDone _onStepDone)
	{
		// Clear body?
		if (bodyView != null && _speechStep.action != SpeechStep.EAction.Exit && _speechStep.action != SpeechStep.EAction.HideBody)
		{
			ClearBody();
		}
		
		// Do we have body to load?
		SpeechBody speechBody = _speechStep.body;
		if (speechBody != null)
		{
			// Set zeroed depth
			SetDepth(-depthBase);
			
			GameObject obj = NGUITools.AddChild(bodyParent, _speechStep.body.GetBodyPrefab());
			bodyView = obj.GetComponent<SpeechBodyView>();
			
			// Setup body
			speechBody.SetupView(bodyView);
			
			// Restore depth
			SetDepth(-depthBase);
		}
		
		// Store new values
		speechStep = _speechStep;
		// All coroutines of the previous step are stopped next, so a step cut short, such as a
		// Wait replaced by a Talk, never calls onStepDone.
		onStepDone = _onStepDone;
		
		// Stop previous animations if any
		StopAllCoroutines();
		
		// Trigger action
		if (!string.IsNullOrEmpty(speechStep.sfx))
		{
			InstanceManager.AudioManager.PlayClip(speechStep.sfx);
		}
		switch (speechStep.action)
		{
			case SpeechStep.EAction.Enter:
				StartCoroutine(Enter(speechStep.character, speechStep.text));
				break;
			case SpeechStep.EAction.Talk:
				StartCoroutine(Talk(speechStep.character, speechStep.text));
				break;
			case SpeechStep.EAction.ShutUp:
				StartCoroutine(ShutUp());
				break;
			case SpeechStep.EAction.Wait:
				// A Wait step without waiting time starts nothing and does not call onStepDone
				// here.
				if (speechStep.IsWaitingTime())
				{
					StartCoroutine(Wait(speechStep.timeToWait));
				}
				break;
			case SpeechStep.EAction.ShowBody:
				StartCoroutine(ShowBody());
				break;
			case SpeechStep.EAction.HideBody:
				StartCoroutine(HideBody(true));
				break;
			case SpeechStep.EAction.Exit:
				StartCoroutine(Exit());
				break;
			case SpeechStep.EAction.ChangeCharacter:
				// ChangeCharacter is instant: the profile is applied and the step reported done in
				// the same call.
				SetCharacterProfile(speechStep.character);
				if (onStepDone != null)
				{
					onStepDone();
				}
				break;			
		}
	}
	
	/// <summary>
	/// Waits on the strategy's flag each frame before reporting done; with no strategy it reports
	/// done at once.
	/// </summary>
	protected IEnumerator Enter(string _character, SSString _text)
	{
		SetCharacterProfile(_character);
		SetLabel(_text);
		if (bubbleView != null)
		{
			bubbleView.PrepareToEnter();
		}
		SpeechEnterExitStrategy _enterExitStrategy = GetEnterExitStrategy();
		if (_enterExitStrategy != null)
		{
			_enterExitStrategy.Enter(this);
			while(_enterExitStrategy.IsPlayingAnimation())
			{
				yield return null;
			}
		}
		// Notify
		if (onStepDone != null)
		{
			onStepDone();
		}
	}
	
	/// <summary>
	/// Reports the step done as soon as the bubble is open, before the text has finished, and then
	/// keeps waiting while the bubble talks.
	/// </summary>
	private IEnumerator Talk(string _character, SSString _text)
	{
		SetCharacterProfile(_character);
		string colorHex = MyUtils.ColorToHex(bubbleTextColor);
		if (!string.IsNullOrEmpty(colorHex))
		{
			// Wraps the text in an NGUI color tag pair, the hex from ColorToHex and a closing [-];
			// this rewrites the step's own SSString, so running the same step twice wraps it
			// twice.
			_text.Text = "[" + colorHex + "]" + _text.Text + "[-] ";
		}
		SetLabel(_text);
		if (bubbleView != null)
		{
			bubbleView.Open();
			while(!bubbleView.IsOpen())
			{
				yield return null;
			}
			if (onStepDone != null)
			{
				onStepDone();	
			}
			bubbleView.Talk(_text);
			while(bubbleView.IsTalking())
			{
				yield return null;
			}
		}
		yield return null;
	}
	
	public bool CanShutUp()
	{
		return (bubbleView != null) && bubbleView.CanBeClosed();
	}
	
	public bool IsTalking()
	{
		return (bubbleView != null) && bubbleView.IsTalking();
	}
	
	public void SkipTalking()
	{
		if (IsTalking())
		{
			bubbleView.SkipTalking();
		}
	}
	
	public bool IsShowingBody()
	{
		return isShowingBody;
	}
	
	/// <summary>
	/// Exit passes false so that only its own final notification ends the step.
	/// </summary>
	private IEnumerator ShutUp(bool _notifyStepDone = true)
	{
		if (bubbleView != null)
		{
			// Destroy the speech bubble
			bubbleView.Close();
			while(!bubbleView.IsClosed())
			{
				yield return null;
			}
		}
		
		if (_notifyStepDone && onStepDone != null)
		{
			onStepDone();
		}
	}
	
	private IEnumerator Wait(float _timeToWait)
	{
		yield return new WaitForSeconds(_timeToWait);
		// Notify
		if (onStepDone != null)
		{
			onStepDone();
		}
	}
	
	/// <summary>
	/// Body exit, bubble close and the strategy's exit run in sequence, each awaited before the
	/// next, and the step is reported done once at the end.
	/// </summary>
	private IEnumerator Exit()
	{
		isShowingBody = false;
		
		if (bodyView != null)
		{
			yield return StartCoroutine(bodyView.Exit());
		}
		
		yield return StartCoroutine(ShutUp(false));

		SpeechEnterExitStrategy _enterExitStrategy = GetEnterExitStrategy();
		if (_enterExitStrategy != null)
		{
			_enterExitStrategy.Exit(this);
			while(_enterExitStrategy.IsPlayingAnimation())
			{
				yield return null;
			}
		}
		// Notify
		if (onStepDone != null)
		{
			onStepDone();			
		}
	}
	
	/// <summary>
	/// Example with center on, a screen 1000 wide and a bubble whose right edge is 200: offsetRight
	/// = 500 + 200 = 700 and offsetX = -(1000 - 700) / 2 = -150. A zero size or center off leaves
	/// offsetX at 0; bubbleView must be set when center is on.
	/// </summary>
	public void SetScreenAnchors(GameObject _anchorLeft, GameObject _anchorRight, float _screenWidth, float _screenHeight)
	{
		if (center && _screenWidth > 0f && _screenHeight > 0f)
		{
			float offsetRight = (_screenWidth / 2f) + bubbleView.GetMostRight();
			offsetX = -(_screenWidth - offsetRight) / 2;
		}
		else
		{
			offsetX = 0f;
		}
		screenAnchorLeft = _anchorLeft;
		screenAnchorRight = _anchorRight;
	}
	
	private void CalculateWidgetsList()
	{
		// When both marker objects are set, their world positions give the extents directly;
		// otherwise the extents come from the character picture and, when it does not animate open
		// and closed, the bubble.
		if (characterTopLeft != null && characterBottomRight != null)
		{
			Vector3 topLeftPosition = characterTopLeft.transform.position;
			Vector3 bottomRightPosition = characterBottomRight.transform.position;
			mostLeft = topLeftPosition.x;
			mostRight = bottomRightPosition.x;
			mostTop = topLeftPosition.y;
			mostBottom = bottomRightPosition.y;
		}
		else
		{
			if (widgets == null)
			{
				widgets = new List<UIWidget>();
				
				// Add children widgets to calculate corners
				if (character != null && character.picture != null)
				{
					widgets.Add(character.picture);
				}
				if (bubbleView != null && !bubbleView.useOpenCloseAnimation)
				{
					widgets.Add(bubbleView.bubble);
				}
			}
			
			CalculateMostLeft();
			CalculateMostRight();
			CalculateMostTop();
			CalculateMostBottom();
		}
	}
	
	private void CalculateMostLeft()
	{
		// An empty list yields 0; otherwise the search starts at float.MaxValue so the first
		// enabled widget sets it. Widgets are taken as centred, e.g. x 40 and width 100 give 40 -
		// 50 = -10.
		mostLeft = 0f;
		if (widgets != null && widgets.Count > 0)
		{
			mostLeft = float.MaxValue;
			int count = widgets.Count;
			for(int i = 0; i < count; ++i)
			{
				UIWidget widget = widgets[i];
				if (widget.enabled)
				{	
					float widgetMostLeft = widget.transform.localPosition.x - (widget.width/2);
					if (widgetMostLeft < mostLeft)
					{
						mostLeft = widgetMostLeft;
					}
				}
			}
		}
		mostLeft += offsetX;
	}

	private void CalculateMostRight()
	{
		mostRight = 0f;
		if (widgets != null && widgets.Count > 0)
		{
			mostRight = float.MinValue;
			int count = widgets.Count;
			for(int i = 0; i < count; ++i)
			{
				UIWidget widget = widgets[i];
				float widgetMostRight = widget.transform.localPosition.x + (widget.width/2);
				if (widgetMostRight > mostRight)
				{
					mostRight = widgetMostRight;
				}
			}
		}
		mostRight += offsetX;
	}
	
	private void CalculateMostTop()
	{
		float _mostTop = 0f;
		if (widgets != null && widgets.Count > 0)
		{
			_mostTop = float.MinValue;
			int count = widgets.Count;
			for(int i = 0; i < count; ++i)
			{
				UIWidget widget = widgets[i];
				// The top edge adds half of pivotOffset.y times height, e.g. y 20, pivot y 1 and
				// height 100 give 70.
				float widgetMostTop = widget.transform.localPosition.y +  ((widget.pivotOffset[1] * widget.height) / 2f);
				if (widgetMostTop > _mostTop)
				{
					_mostTop = widgetMostTop;
				}
			}
		}
		mostTop = _mostTop;
	}

	private void CalculateMostBottom()
	{
		mostBottom = 0f;
		if (widgets != null && widgets.Count > 0)
		{
			mostBottom = float.MaxValue;
			int count = widgets.Count;
			for(int i = 0; i < count; ++i)
			{
				UIWidget widget = widgets[i];
				// The bottom edge subtracts the full pivotOffset.y times height, so the same
				// widget gives 20 - 100 = -80.
				float widgetMostBottom = widget.transform.localPosition.y -  (widget.pivotOffset[1] * widget.height);
				if (widgetMostBottom < mostBottom)
				{
					mostBottom = widgetMostBottom;
				}
			}
		}
	}
	
	private float GetMostLeft()
	{
		return mostLeft + offsetX;
	}
	
	private float GetMostRight()
	{
		return mostRight + offsetX;
	}
	
	private float GetMostTop()
	{
		return mostTop;
	}
	
	private float GetMostBottom()
	{
		return mostBottom;
	}
	
	/// <summary>
	/// Left-side anchors start the view shifted by its right extent and end at its left extent, so
	/// it slides in from the left; right anchors mirror this. With left -100 and right 300 (offsetX
	/// 0), a Left anchor runs x from -300 to 100. Other anchors keep x at 0.
	/// </summary>
	private float GetFromX()
	{
		float fromX = 0f;
		switch(speechStep.anchor)
		{
		case SpeechStep.EAnchor.Left:
		case SpeechStep.EAnchor.TopLeft:
		case SpeechStep.EAnchor.BottomLeft:
			fromX = -GetMostRight();
			break;
		case SpeechStep.EAnchor.Right:
		case SpeechStep.EAnchor.BottomRight:
			fromX = -GetMostLeft();
			break;
		}
		return fromX;
	}
	
	private float GetToX()
	{
		float toX = 0f;
		switch(speechStep.anchor)
		{
		case SpeechStep.EAnchor.Left:
		case SpeechStep.EAnchor.TopLeft:
		case SpeechStep.EAnchor.BottomLeft:
			toX = -GetMostLeft();
			break;
		case SpeechStep.EAnchor.Right:
		case SpeechStep.EAnchor.BottomRight:
			toX = -GetMostRight();
			break;
		}
		return toX;
	}
	
	/// <summary>
	/// Only bottom anchors and TopLeft shift vertically, by the bottom or top extent; GetToY
	/// returns the same value, so the motion is horizontal only.
	/// </summary>
	private float GetFromY()
	{
		float fromY = 0f;
		switch(speechStep.anchor)
		{
		case SpeechStep.EAnchor.Bottom:
		case SpeechStep.EAnchor.BottomRight:
		case SpeechStep.EAnchor.BottomLeft:
			fromY = -GetMostBottom();
			break;
		case SpeechStep.EAnchor.TopLeft:
			fromY = -GetMostTop();
			break;
		}
		return fromY;
	}
	
	private float GetToY()
	{
		return GetFromY();
	}
	
	public Vector3 GetFromPosition()
	{
		float fromX = GetFromX();
		float fromY = GetFromY();
		return new Vector3(fromX, fromY, transform.localPosition.z);
	}
	
	public Vector3 GetToPosition()
	{
		float toX = GetToX();
		float toY= GetToY();
		return new Vector3(toX, toY, transform.localPosition.z);
	}
	
	/// <summary>
	/// A panel already in the list is skipped, so its first recorded depth stays the origin.
	/// </summary>
	private void RegisterPanel(UIPanel _panel)
	{
		bool canBeAdded = true;
		if (panels == null)
		{
			panels = new List<PanelData>();
		}
		else
		{
			int count = panels.Count;
			for(int i = 0; i < count; ++i)
			{
				if (panels[i].panel == _panel)
				{
					canBeAdded = false;
					break;
				}
			}
		}
		
		if (canBeAdded)
		{
			PanelData panelData;
			panelData = new PanelData();
			panelData.Setup(_panel, _panel.depth);
			panels.Add(panelData);
		}
	}
	
	/// <summary>
	/// Child panels are collected on the first call only; each call sets depth to the argument plus
	/// the recorded original, so with an original of 2, calls with 10 and then 20 give 12 and 22
	/// rather than adding up.
	/// </summary>
	public void SetPanelDepth(int _depth)
	{
		if (panels == null)
		{
			panels = new List<PanelData>();
			UIPanel [] childPanels = GetComponentsInChildren<UIPanel>();
			if (childPanels != null)
			{
				int count = childPanels.Length;
				for(int i = 0; i < count; ++i)
				{
					RegisterPanel(childPanels[i]);
				}
			}
		}
		if (panels != null)
		{
			int count = panels.Count;
			for(int i = 0; i < count; ++i)
			{
				panels[i].panel.depth = _depth + panels[i].origDepth;
			}
		}
	}
}
