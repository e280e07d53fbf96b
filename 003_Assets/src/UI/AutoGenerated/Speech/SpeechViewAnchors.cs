/*
 * Places speech views on screen. It loads a SpeechView prefab by name from Resources, parents an
 * instance under the Transform chosen for the step's anchor, and hands it the left and
 * bottom-right anchors and the screen size in UI units. Awake also creates the character manager
 * shared by all SpeechViews, so this component must wake before any speech step sets a character.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class SpeechViewAnchors : MonoBehaviour
{
	public Transform bottomAnchor;
	public Transform bottomLeftAnchor;
	public Transform bottomRightAnchor;
	public Transform leftAnchor;
	public Transform rightAnchor;
	public Transform topLeftAnchor;
	
	// Hack: Getter/Setter from SpeechPopup
	private int depthPanel = 5;
	
	private void Awake()
	{
		SpeechView.characterManager = new SpeechCharacterManager();
	}
	
	/// <summary>
	/// Maps each anchor value to its Transform field; any other value gives null.
	/// </summary>
	private Transform GetTransformFromAnchor(SpeechStep.EAnchor _anchor)
	{
		Transform returnValue = null;
		switch(_anchor)
		{
		case SpeechStep.EAnchor.Left:
			returnValue = leftAnchor;
			break;
		case SpeechStep.EAnchor.Right:
			returnValue = rightAnchor;
			break;
		case SpeechStep.EAnchor.Bottom:
			returnValue = bottomAnchor;
			break;
		case SpeechStep.EAnchor.BottomLeft:
			returnValue = bottomLeftAnchor;
			break;
		case SpeechStep.EAnchor.BottomRight:
			returnValue = bottomRightAnchor;
			break;
		case SpeechStep.EAnchor.TopLeft:
			returnValue = topLeftAnchor;
			break;
		}
		return returnValue;
	}
	
	public SpeechView GetSpeechView(string _speechViewSku, SpeechStep.EAnchor _from)
	{
		SpeechView obj = Resources.Load("Prefabs/Speech/" + _speechViewSku, typeof(SpeechView)) as SpeechView;
		
		// Screen
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		// Converts pixels to UIRoot units through its active height: with activeHeight 768 on a
		// screen 1536 pixels tall the ratio is 0.5, so a width of 2048 pixels becomes 1024.
		float ratio = (float)root.activeHeight / (float)Screen.height;
		float screenWidth = Mathf.Ceil(Screen.width * ratio);
		float screenHeight = Mathf.Ceil(Screen.height * ratio);
		
		// From
		Transform _from_ = GetTransformFromAnchor(_from);
		
		// Add view
		GameObject speechView = NGUITools.AddChild(_from_.gameObject, obj.gameObject);
		
		// Set as child
		speechView.transform.parent = _from_.transform;
		speechView.transform.localPosition = transform.localPosition;
		
		// Assign screen anchors
		SpeechView speechViewComponent = speechView.GetComponent<SpeechView>();
		speechViewComponent.SetScreenAnchors(leftAnchor.gameObject, bottomRightAnchor.gameObject, screenWidth, screenHeight);
	
		// Start depth
		UIPanel widgetPanel = speechViewComponent.GetComponentInChildren<UIPanel>();
		if (widgetPanel != null)
		{
			widgetPanel.depth = depthPanel;
		}

		return speechViewComponent;
	}
	
	public void ReturnSpeechView(SpeechView _value)
	{
		// Destroy GO
		if (_value != null)
		{
			GameObject gameObject = _value.gameObject;
			if (gameObject != null)
			{
				// Destroy takes effect at the end of the frame, so Clear can still run on the
				// component afterwards.
				Destroy(gameObject);
			}
			// Clear unused references
			_value.Clear();
		}
	}
	
	public void SetSpeechZ(float _value)
	{
		// Get local position
		Transform thisTransform = transform;
		Vector3 localPosition = thisTransform.localPosition;
		
		// Update Z value
		localPosition.z = _value;
		
		// Assign to local position of object
		thisTransform.localPosition = localPosition;
	}
	
	public void SetDepthPanel(int depth)
	{
		depthPanel = depth;
	}
}
