/*
 * Colours a row of danger icons from the danger-level definition that matches the player's current
 * danger score, and recolours them whenever the UpdateDangerLevel event fires. StartBlinking works
 * out the definition the score would map to after adding or removing a mission of the given
 * difficulty, and Update then swaps the icons between that projected look and the current one
 * every half second until StopBlinking restores the current look.
 */
using UnityEngine;

/*
 * Usage:
 * StartBlinking(), passing the mission difficulty to blink.
 * StopBlinking().
 */
public class DangerLevelController : MonoBehaviour, EventListener
{	
	private const float TIME_TO_BLINK = 0.5f;

	public UISprite[] itemsDanger;
	public Color unactiveColor = Color.grey;

	// Blinking stuff
	private int currentIconsAmount;
	private DefinitionNode currentScoreDef;
	private DefinitionNode blinkingScoreDef;
	private bool isBlinking;
	private bool blinkingState = true;
	private int blinkingAmount;
	private float blinkingTimer;

	private void Start () 
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.UpdateDangerLevel, this, false);	

		UpdateDangerLevel();
	}
	
	private void OnDestroy()
	{
		// The manager may already be gone while the scene is torn down, so removal is skipped
		// then.
		if(EventManager.Instance != null){
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateDangerLevel, this);	
		}
	}

	public void OnCustomEvent (EventManager.EventName type, CustomEvent ev) 
	{
		switch(type)
		{
		case EventManager.EventName.UpdateDangerLevel:
			UpdateDangerLevel();
			break;
		}
	}

	private void UpdateDangerLevel()
	{
		MissionData missionData = InstanceManager.MyUserData.missionData;

		int score = missionData.GetDangerLevelScore();
		string scoreSku = RulesManager.Instance.DangerLevels_ScoreToSku(score);
		currentScoreDef = DefinitionsManager.Instance.GetDefinitionFromCategory("dangerLevelDefinitions", scoreSku);

		SetIconsColor(missionData.DangerLevels_GetIconAmountTotally(0), currentScoreDef);
	}

	/// <summary>
	/// Starts the blinking.
	/// </summary>
	/// <param name="difficulty">Mission difficulty.</param>
	/// <param name="add">
	/// If set to <c>true</c> it is a mission to add danger level points,
	/// else it is a mission to substract danger level points.
	/// </param>
	public void StartBlinking(Mission.EDifficulty difficulty, bool add)
	{
		MissionData missionData = InstanceManager.MyUserData.missionData;

		currentIconsAmount = missionData.DangerLevels_GetIconAmountTotally(0);
		blinkingAmount = missionData.DangerLevels_GetIconAmountByMissionDifficulty(difficulty);

		// Get the blinking def to use (the danger level that would include the new mission either added or substracted)
		int missionScore = RulesManager.Instance.DangerLevels_DifficultyToScore(difficulty);
		
		if (!add)
		{
			missionScore = -missionScore;
		}

		int score = missionData.GetDangerLevelScore() + missionScore;

		// Removing a mission can't take the projected score below zero.
		if (score < 0)
		{
			score = 0;
		}

		string scoreSku = RulesManager.Instance.DangerLevels_ScoreToSku(score);
		blinkingScoreDef = DefinitionsManager.Instance.GetDefinitionFromCategory("dangerLevelDefinitions", scoreSku);
		
		isBlinking = true;
	}
	
	public void StopBlinking()
	{
		isBlinking = false;
		SetBlinkState(false);
	}

	private void SetIconsColor(int amount, DefinitionNode def)
	{
		// The number of tinted icons comes from the definition; e.g. a definition giving 3 icons
		// over 5 sprites tints the first 3 and sets the last 2 to unactiveColor.
		int numberOfIcons = RulesManager.Instance.DangerLevels_GetIconAmount(def);
		Color color = MyUtils.HexToColor(RulesManager.Instance.DangerLevels_GetIconColor(def));

		for (int i = 0; i < itemsDanger.Length; i++) 
		{
			Color c;
			if (i < numberOfIcons)
			{
				c = color;
			}
			else
			{
				c = unactiveColor;
			}
			itemsDanger[i].color = c;
		}
	}

	private void SetBlinkState(bool state)
	{
		blinkingState = state;
		// Update flips this flag, so which look appears first depends on the state left by the
		// previous toggle or by StopBlinking.
		if (blinkingState)
		{
			SetIconsColor(blinkingAmount, blinkingScoreDef);
		}
		else
		{
			SetIconsColor(currentIconsAmount, currentScoreDef);
		}
	}

	private void Update()
	{
		if (isBlinking)
		{
			blinkingTimer += Time.deltaTime;
			if (blinkingTimer >= TIME_TO_BLINK)
			{
				// The timer restarts on each flip but is not cleared by StartBlinking or
				// StopBlinking.
				blinkingTimer = 0;
				SetBlinkState(!blinkingState);
			}
		}
	}

}
